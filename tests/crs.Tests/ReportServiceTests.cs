/*
 * Tests the report service against a shared database: which reports are offered, queueing a
 * request and reading its status back, building a report directly or through the command line, and
 * how the command-line entry point answers bad input. Each test that writes rows removes them
 * again in a finally block or a using block. Tests in the "db" collection run one after another,
 * so they never share rows mid-test. Run redirects the console so a test can check what
 * Program.Main printed.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Principal;
using crs.Api;
using crs.Helpers;
using crs.reports;
using Crs.Db;
using LinqToDB;
using Xunit;

namespace crs.Tests
{
	[Collection("db")]
	public class ReportServiceTests
	{
		/// <summary>
		/// The report id used by most tests here; the first test asserts it is not among the
		/// allowed builders.
		/// </summary>
		static readonly Guid Mismatched = CrsReportHelper.MismatchedContractors;

		/// <summary>crs.exe with these arguments: its exit code and what it printed.</summary>
		internal static (int, string) Run(params string[] args)
		{
			// Output and error go into the same writer, so the returned text holds both in the
			// order they were printed. The original writers are kept so the finally block can put
			// them back; otherwise later tests would keep writing into this StringWriter.
			TextWriter @out = Console.Out, error = Console.Error, printed = new StringWriter();
			Console.SetOut(printed);
			Console.SetError(printed);
			try { return (Program.Main(args), printed.ToString().Trim()); }
			finally { Console.SetOut(@out); Console.SetError(error); }
		}

		[Fact]
		public void AllowedReportsLeaveOutHiddenAndUnbuiltReports()
		{
			var ids = CrsReportHelper.GetAllowedReports(new GenericIdentity("tester")).Select(f => f.ReportId).ToArray();
			// ДН-17 has a builder but is hidden; the balance report is allowed but has no builder.
			Assert.DoesNotContain(CrsReportHelper.СводныйНормализованныйПлан, ids);
			Assert.DoesNotContain(CrsReportHelper.БалансПвНпвПоПодрядчикам, ids);
			// A builder that is not in the allowed list is not offered either.
			Assert.DoesNotContain(Mismatched, CrsReportHelper.GetAllowedBuilders());
		}

		[Fact]
		public void QueueThenStatusRoundTripsTheRequestAndClearsOldBodies()
		{
			var user = new GenericIdentity("tester");
			// The objects are passed as b, a, b, so the status check at the end proves duplicates
			// are dropped and the ids come back sorted.
			Guid a = Guid.NewGuid(), b = Guid.NewGuid(), old = Guid.NewGuid();
			// A request created eight days ago that still has a body; after the new request is
			// queued, its reportBytes must read back as null.
			using (var ctx = CrsDataHelper.CreateWellsiteContext())
				ctx.Insert(new CRS_report
				{
					dbid = old, uidReport = Mismatched, objects = "", timeCreation = DateTime.Now, timeEditing = DateTime.Now,
					timeCreationBegin = DateTime.Today.AddDays(-8), timeCreationEnd = DateTime.Today.AddDays(-8), reportBytes = new byte[] { 1 },
				});
			try
			{
				// DateFrom carries a 10:00 time, and the status is expected to return it cut to
				// midnight, 15 Jan.
				var queued = CrsReportHelper.BeginCreateReport(user, new ReportData
				{
					ReportID = Mismatched, DateFrom = new DateTime(2024, 1, 15, 10, 0, 0), InclusiveDateTo = new DateTime(2024, 1, 31),
					ObjectsType = v_company_structure.company, Objects = new[] { b, a, b },
				});
				var status = CrsReportHelper.GetReport(queued.Dbid);
				Assert.Equal(Mismatched, status.ReportID);
				Assert.Equal(new DateTime(2024, 1, 15), status.DateFrom);
				Assert.Equal(new DateTime(2024, 1, 31), status.InclusiveDateTo);
				Assert.Equal(new[] { a, b }.OrderBy(f => f), status.Objects);
				Assert.False(status.IsReady);
				using (var ctx = CrsDataHelper.CreateWellsiteContext())
					Assert.Null(ctx.CRS_report.Single(f => f.dbid == old).reportBytes);
				// An id with no stored request gives null rather than throwing.
				Assert.Null(CrsReportHelper.GetReport(Guid.NewGuid()));
			}
			finally
			{
				// Removes both the old row and the queued one, since both use the Mismatched
				// report id.
				using (var ctx = CrsDataHelper.CreateWellsiteContext())
					ctx.CRS_report.Where(f => f.uidReport == Mismatched).Delete();
			}
		}

		[Fact]
		public void BuildOfMismatchedContractorsWritesTheCompanyNamesFromRow3()
		{
			// The third object gets no REF_company row, so only two names are expected and cell B5
			// must be absent.
			Guid c1 = Guid.NewGuid(), c2 = Guid.NewGuid();
			using (var ctx = CrsDataHelper.CreateWellsiteContext())
			{
				ctx.Insert(new REF_company { dbid = c1, name = "Буровик" });
				ctx.Insert(new REF_company { dbid = c2, name = "Сервис" });
			}
			try
			{
				var info = CrsReportHelper.CreateCrsReport(new ReportData
				{
					ReportID = Mismatched, DateFrom = new DateTime(2024, 1, 1), InclusiveDateTo = new DateTime(2024, 1, 31),
					ObjectsType = v_company_structure.company, Objects = new[] { c1, c2, Guid.NewGuid() },
				}, "tester");
				Assert.Equal(".xlsx", info.Format);
				// Sheet 1 holds the list: data starts on row 3, column A numbers the rows 1 and 2,
				// and column B holds the names. The names are sorted before comparing because the
				// test does not fix their row order.
				var cells = Xlsx.Cells(info.Body, 1, out var sheetName);
				Assert.Equal("Подрядчики", sheetName);
				Assert.Equal(new[] { "1", "2" }, new[] { cells["A3"], cells["A4"] });
				Assert.Equal(new[] { "Буровик", "Сервис" }, new[] { cells["B3"], cells["B4"] }.OrderBy(f => f));
				Assert.False(cells.ContainsKey("B5"));
			}
			finally
			{
				using (var ctx = CrsDataHelper.CreateWellsiteContext())
					ctx.REF_company.Where(f => f.dbid == c1 || f.dbid == c2).Delete();
			}
		}

		[Fact]
		public void BuildQueuedMakesAQueuedRequestReady()
		{
			var queued = CrsReportHelper.BeginCreateReport(new GenericIdentity("tester"), new ReportData
			{
				ReportID = Mismatched, DateFrom = new DateTime(2024, 1, 1), InclusiveDateTo = new DateTime(2024, 1, 31),
				ObjectsType = v_company_structure.company, Objects = new[] { Guid.NewGuid() },
			});
			try
			{
				// The build-queued command must build the pending request and exit with 0; the
				// stored row then has a name ending in .xlsx and a non-empty body.
				Assert.Equal(0, Program.Main(new[] { "build-queued" }));
				var status = CrsReportHelper.GetReport(queued.Dbid);
				Assert.True(status.IsReady);
				Assert.EndsWith(".xlsx", status.ReportName);
				using (var ctx = CrsDataHelper.CreateWellsiteContext())
					Assert.NotEmpty(ctx.CRS_report.Single(f => f.dbid == queued.Dbid).reportBytes);
			}
			finally
			{
				using (var ctx = CrsDataHelper.CreateWellsiteContext())
					ctx.CRS_report.Where(f => f.dbid == queued.Dbid).Delete();
			}
		}

		[Fact]
		public void BuildPrintsWhatTheBuilderLogs()
		{
			using (var rows = new InsertedRows())
			{
				// Динамика начислений catches and logs the missing operator of a work.
				var op = Guid.NewGuid();
				rows.Add(new wsr_well_work { dbid = Guid.NewGuid(), uidWell = Guid.NewGuid(), uidOperator = op });
				// Positional build arguments as used here: report id, first day, last day, objects
				// type, object ids, output file, user name.
				var (_, printed) = Run("build", CrsReportHelper.ДинамикаНачислений.ToString(), "2024-03-01", "2024-03-31",
					v_company_structure.company.ToString(), op.ToString(), Path.GetTempFileName(), "tester");
				Assert.Contains("ERROR:", printed);
				Assert.Contains("KeyNotFoundException", printed);
			}
		}

		[Fact]
		public void StartRejectsUnknownCommandsReportsAndMalformedArguments()
		{
			// No arguments exits with 0, while an unknown command exits with non-zero.
			Assert.Equal(0, Program.Main(new string[0]));
			Assert.NotEqual(0, Program.Main(new[] { "no-such-command" }));
			var outFile = Path.GetTempFileName();
			var unknown = Guid.NewGuid().ToString();
			// An unknown report id exits with 1 and prints exactly this message.
			Assert.Equal((1, $"Нет построителя отчета {unknown}"), Run("build", unknown, "2024-01-01", "2024-01-31", Guid.Empty.ToString(), "", outFile));
			// A builder that refuses its input says why: Выгрузка SAP takes companies only.
			var (code, printed) = Run("build", CrsReportHelper.SapRawData.ToString(), "2024-01-01", "2024-03-31", v_company_structure.Field.ToString(), unknown, outFile);
			// The expected text is taken from a new ArgumentOutOfRangeException for "args", so the
			// comparison holds whatever wording the runtime uses for that message.
			Assert.Equal((1, new ArgumentOutOfRangeException("args").Message), (code, printed));
			Assert.NotEqual(0, Program.Main(new[] { "status", "not-a-guid" }));
			// The first date is written as 01.01.2024 rather than yyyy-MM-dd like the others, and
			// the command must fail.
			Assert.NotEqual(0, Program.Main(new[] { "queue", Mismatched.ToString(), "01.01.2024", "2024-01-31", Guid.Empty.ToString(), "" }));
		}
	}
}
