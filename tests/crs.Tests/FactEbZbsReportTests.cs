/*
 * Builds the fact report for one operator from rows each test inserts, then reads cells of the
 * returned workbook to check where wells, footage, drilling time and SAP postings land. The
 * constructor inserts a company, its operator and a balance unit code unique to the instance, then
 * clears the cached balance unit map so postings carrying that code resolve to the operator. Well,
 * Spp and Cost insert rows and record their ids, and Dispose deletes everything by those ids.
 * Build runs a report over a period, and SheetNames and Xlsx.Cells read the bytes it returns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using crs.Api;
using crs.Helpers;
using crs.model.Reports;
using crs.reports;
using Crs.Db;
using LinqToDB;
using OfficeOpenXml;
using Xunit;

namespace crs.Tests
{
	/// <summary>
	/// Sharing the "db" collection keeps these tests from running in parallel with the other
	/// classes that write the same tables.
	/// </summary>
	[Collection("db")]
	public class FactEbZbsReportTests : IDisposable
	{
		/// <summary>
		/// Report ids passed to Build: a Universal run adds one sheet per month of the period,
		/// while a Year run has none and eight sheets in all.
		/// </summary>
		static readonly Guid Universal = Guid.Parse("E09BE6FD-90CC-4BAD-9CF0-DB099D53E704");
		static readonly Guid Year = Guid.Parse("B3513B79-921C-474F-A3A7-4C31D1F9ED3F");

		readonly Guid _company = Guid.NewGuid(), _operator = Guid.NewGuid();
		/// <summary>
		/// A fresh random balance unit code per instance, so this run's postings and its CRS_SapBe
		/// row can be found and deleted by code.
		/// </summary>
		readonly string _be = "BE" + Guid.NewGuid().ToString("N").Substring(0, 8);
		/// <summary>
		/// Ids read by Dispose; _gtms also reaches the penetration, well and well work rows, which
		/// are keyed by GTM id.
		/// </summary>
		readonly List<Guid> _gtms = new List<Guid>();
		readonly List<Guid> _transactions = new List<Guid>();
		readonly List<Guid> _spps = new List<Guid>();

		public FactEbZbsReportTests()
		{
			using (var ctx = CrsDataHelper.CreateWellsiteContext())
			{
				ctx.Insert(new REF_company { dbid = _company, name = "ДО Север" });
				ctx.Insert(new REF_operator { dbid = _operator, uidCompany = _company });
				// Cost stamps this code on every posting, which is what ties the postings to the
				// operator.
				ctx.Insert(new CRS_SapBe { code = _be, uidSmbCompany = _operator });
			}
			// The balance unit map is cached for five minutes; read it again with this test's unit.
			typeof(CrsIntegrationHelper).GetField("_sapBeMap", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		}

		/// <summary>
		/// Deletes in the reverse of insertion: postings and SPP elements first, then the rows
		/// keyed by each GTM, and the operator before its company.
		/// </summary>
		public void Dispose()
		{
			using (var ctx = CrsDataHelper.CreateWellsiteContext())
			{
				ctx.CRS_SapTransaction.Where(f => _transactions.Contains(f.dbid)).Delete();
				ctx.CRS_sap_spp.Where(f => _spps.Contains(f.dbid)).Delete();
				ctx.CRS_smb_well_penetration.Where(f => _gtms.Contains(f.uidSmbGtm)).Delete();
				ctx.CRS_smb_well.Where(f => _gtms.Contains(f.uidSmbGtm)).Delete();
				ctx.wsr_well_work.Where(f => _gtms.Contains(f.dbid)).Delete();
				ctx.CRS_SapBe.Where(f => f.code == _be).Delete();
				ctx.REF_operator.Where(f => f.dbid == _operator).Delete();
				ctx.REF_company.Where(f => f.dbid == _company).Delete();
			}
		}

		/// <summary>
		/// Parses ISO text with the invariant culture, so "2024-01-05" is 5 January 2024 on any
		/// machine.
		/// </summary>
		static DateTime D(string s) => DateTime.Parse(s, CultureInfo.InvariantCulture);

		/// <summary>A well of the operator with its drilling dates and, if given, its January penetration (its SPP element is SPP-name).</summary>
		Guid Well(CrsContext ctx, string name, string begin, string end, double penetration)
		{
			// One id serves as the well work dbid and the SMB GTM id, which joins the well, its
			// penetration and its SPP element.
			var gtm = Guid.NewGuid();
			ctx.Insert(new wsr_well_work { dbid = gtm, uidWell = Guid.NewGuid(), uidOperator = _operator });
			ctx.Insert(new CRS_smb_well
			{
				uidSmbGtm = gtm, uidSmbWell = Guid.NewGuid(), uidSmbCompany = _operator, dzoName = "ДО Север", localityName = "Южное",
				clusterName = "12", wellName = name, drillBeginActual = D(begin), drillEndActual = end == null ? (DateTime?)null : D(end),
			});
			// Zero inserts no penetration row; any penetration given is dated 10 January 2024,
			// whatever the drilling dates.
			if (penetration > 0)
				ctx.Insert(new CRS_smb_well_penetration { uidBaseWork = Guid.NewGuid(), uidSmbGtm = gtm, recVersion = Guid.NewGuid(), year = 2024, month = 1, day = 10, penetration = penetration });
			Spp(ctx, gtm, "SPP-" + name, null);
			_gtms.Add(gtm);
			return gtm;
		}

		/// <summary>
		/// A null gtm makes an SPP element that belongs to no well; designSolution is stored as
		/// given.
		/// </summary>
		void Spp(CrsContext ctx, Guid? gtm, string spp, string designSolution)
		{
			var id = Guid.NewGuid();
			ctx.Insert(new CRS_sap_spp { dbid = id, uidSmbGtm = gtm, uidSpp = spp, designSolution = designSolution });
			_spps.Add(id);
		}

		/// <summary>
		/// Posts one SAP transaction under this test's balance unit; set and subSet are its
		/// calculated category and subcategory, and a negative amount reverses an earlier one.
		/// </summary>
		void Cost(CrsContext ctx, string spp, Guid set, Guid? subSet, string contractor, decimal amount, string date)
		{
			var id = Guid.NewGuid();
			ctx.Insert(new TblSapTransaction
			{
				dbid = id, DzoCode = _be, WorkBreakdownStructure = spp, ContractorName = contractor, calculatedCategory = set,
				calculatedSubCategory = subSet, Ammount = amount, TransactionDate = D(date),
			});
			_transactions.Add(id);
		}

		/// <summary>
		/// Runs the report for this operator alone over an inclusive period as user "tester";
		/// callers read the workbook bytes from Body.
		/// </summary>
		ReportInfo Build(Guid report, string from, string to)
		{
			return CrsReportHelper.CreateCrsReport(new ReportData
			{
				ReportID = report, DateFrom = D(from), InclusiveDateTo = D(to),
				ObjectsType = v_company_structure.company, Objects = new[] { _operator },
			}, "tester");
		}

		/// <summary>
		/// Tries sheet indices 1 to 20; Xlsx.Cells throws ArgumentOutOfRangeException past the last
		/// sheet, which becomes null and ends TakeWhile, so at most 20 names come back.
		/// </summary>
		static string[] SheetNames(byte[] body) =>
			Enumerable.Range(1, 20).Select(i => { try { Xlsx.Cells(body, i, out var n); return n; } catch (ArgumentOutOfRangeException) { return null; } })
				.TakeWhile(f => f != null).ToArray();

		[Fact]
		public void UniversalWritesTheWellsOfThePeriodOnTheYearMonthAndUnfinishedSheets()
		{
			using (var ctx = CrsDataHelper.CreateWellsiteContext())
			{
				// Well 101 begins and ends in January with 1500 of penetration, 102 starts on 20
				// January and is still drilling, and 100 was drilled in 2023 with no penetration
				// row.
				Well(ctx, "101", "2024-01-05", "2024-01-25", 1500);
				Well(ctx, "102", "2024-01-20", null, 700);
				Well(ctx, "100", "2023-05-01", "2023-06-01", 0);
				// SPP-101 gets one posting inside the period and one from December 2023, before
				// it.
				Cost(ctx, "SPP-101", TblSapCalculationSet.Бурение, TblSapCalculationSet.БурениеПодрядчикПоБурению, "БурСервис", 1000000, "2024-01-20");
				Cost(ctx, "SPP-101", TblSapCalculationSet.Бурение, TblSapCalculationSet.БурениеПодрядчикПоБурению, "БурСервис", 200000, "2023-12-10");
				// An SPP element of no well whose costs were reversed.
				Spp(ctx, null, "SPP-9", "затраты куста 12");
				// The +500 and −500 postings cancel out, which makes SPP-9 a reversed element.
				Cost(ctx, "SPP-9", TblSapCalculationSet.Вмр, null, "Подрядчик", 500, "2024-01-15");
				Cost(ctx, "SPP-9", TblSapCalculationSet.Вмр, null, "Подрядчик", -500, "2024-01-16");
			}

			// The period spans January and February 2024, giving two month sheets.
			var body = Build(Universal, "2024-01-01", "2024-02-29").Body;

			// After the first five sheets come the prior-years sheet (index 6), the current-year
			// sheet (7), a full-cost sheet (8) and one sheet per month from index 9.
			Assert.Equal(new[] { "НЗС пр.лет", "Текущий год", "Полная ст-ть с уч.НЗС (Авто)", "январь 2024", "февраль 2024" }, SheetNames(body).Skip(5));
			var year = Xlsx.Cells(body, 7, out _);
			// Wells start at row 11: 101 and 102 are listed, well 100, drilled in 2023, is not,
			// and row 13 holds no well name.
			Assert.Equal(new[] { "101", "102", null }, new[] { year["D11"], year["D12"], year.CrsGetValueOrDefault("D13", null) });
			Assert.Equal(new[] { "1500", "700" }, new[] { year["R11"], year["R12"] });
			// BM11 is 20, the number of days between well 101's drilling begin and end.
			Assert.Equal("20", year["BM11"]);
			// Row 13 goes to the element with no well, its SPP in C and the reversal mark in B.
			Assert.Equal(new[] { "SPP-9", " (Сторнирована)" }, new[] { year["C13"], year["B13"] });
			var january = Xlsx.Cells(body, 9, out _);
			// On the January sheet the contractor's name heads column AA in row 7, and its January
			// posting sits in row 11.
			Assert.Equal(new[] { "БурСервис", "1000000" }, new[] { january["AA7"], january["AA11"] });
			var february = Xlsx.Cells(body, 10, out _);
			// February has no postings, so AA11 is empty, while B2 still carries the sheet's
			// month.
			Assert.Equal(new[] { "февраль 2024", null }, new[] { february["B2"], february.CrsGetValueOrDefault("AA11", null) });
			// The December 2023 posting lands on the prior-years sheet.
			Assert.Equal("200000", Xlsx.Cells(body, 6, out _)["AA11"]);
			// The first sheet names the last month of the period in A42.
			Assert.Equal("февраль 2024", Xlsx.Cells(body, 1, out _)["A42"]);
		}

		[Fact]
		public void UniversalMonthSheetTakesItsCalendarMonthAndLinksToItsColumnsOfTheYearSheet()
		{
			using (var ctx = CrsDataHelper.CreateWellsiteContext())
			{
				// Well and posting both fall in March, the only month of the period.
				Well(ctx, "101", "2024-03-01", "2024-03-25", 0);
				Cost(ctx, "SPP-101", TblSapCalculationSet.Бурение, TblSapCalculationSet.БурениеПодрядчикПоБурению, "БурСервис", 3000000, "2024-03-20");
			}

			var body = Build(Universal, "2024-03-01", "2024-03-31").Body;

			// A March run: "март 2024" has March's postings and links to March's footage (T) and time (BS).
			Assert.Equal("3000000", Xlsx.Cells(body, 9, out var name)["AA11"]);
			// Month sheets start at index 9 whichever month the period begins with.
			Assert.Equal("март 2024", name);
			using (var p = new ExcelPackage(new MemoryStream(body)))
			{
				var march = p.Workbook.Worksheets["март 2024"];
				// ROW() makes one formula read the year sheet's row it sits in, so March's row 11
				// pulls T11 and BS11.
				Assert.Equal("INDIRECT(\"'Текущий год'!T\"&ROW())", march.Cells["K11"].Formula);
				Assert.Equal("INDIRECT(\"'Текущий год'!BS\"&ROW())", march.Cells["L11"].Formula);
			}
		}

		[Fact]
		public void YearPutsEachContractorsCostsUnderItsNameAndHasNoMonthSheets()
		{
			using (var ctx = CrsDataHelper.CreateWellsiteContext())
			{
				// The well gets no January penetration; its only penetration row, 900 in March, is
				// added directly and Dispose removes it through the well's GTM id.
				var gtm = Well(ctx, "101", "2024-03-01", "2024-04-01", 0);
				ctx.Insert(new CRS_smb_well_penetration { uidBaseWork = Guid.NewGuid(), uidSmbGtm = gtm, recVersion = Guid.NewGuid(), year = 2024, month = 3, day = 10, penetration = 900 });
				// Two postings of different categories, in March and February, both inside the
				// year.
				Cost(ctx, "SPP-101", TblSapCalculationSet.Бурение, TblSapCalculationSet.БурениеПодрядчикПоБурению, "БурСервис", 1000000, "2024-03-20");
				Cost(ctx, "SPP-101", TblSapCalculationSet.ПодготовкаПлощадки, null, "Отсыпка", 300, "2024-02-10");
			}

			var body = Build(Year, "2024-01-01", "2024-12-31").Body;

			// Eight sheets means no month sheets follow the full-cost sheet.
			Assert.Equal(8, SheetNames(body).Length);
			var year = Xlsx.Cells(body, 7, out _);
			// Each contractor's costs get their own year-sheet column: name in row 7, amount in
			// row 11, with БурСервис in FK and Отсыпка in ZM.
			Assert.Equal(new[] { "БурСервис", "1000000" }, new[] { year["FK7"], year["FK11"] });
			Assert.Equal(new[] { "Отсыпка", "300" }, new[] { year["ZM7"], year["ZM11"] });
			// A year run keeps the footage of every month of the year: March's in T.
			Assert.Equal("900", year["T11"]);
		}
	}
}
