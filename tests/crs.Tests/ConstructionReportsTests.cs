using System;
using System.Collections.Generic;
using System.Linq;
using crs.Api;
using crs.DrillPlan;
using crs.Helpers;
using crs.reports;
using Crs.Db;
using LinqToDB;
using Xunit;

namespace crs.Tests
{
	[Collection("db")]
	public class ConstructionReportsTests
	{
		/// <summary>Rows of two companies (operator id = company id = SMB company id) and one company with no wells.</summary>
		sealed class Rows : IDisposable
		{
			public readonly Guid A = Guid.NewGuid(), B = Guid.NewGuid(), Empty = Guid.NewGuid();
			readonly List<Guid> gtms = new List<Guid>();
			readonly Guid plan = Guid.NewGuid();

			public Rows()
			{
				using (var ctx = CrsDataHelper.CreateWellsiteContext())
					foreach (var c in new[] { Tuple.Create(A, "ДО Север"), Tuple.Create(B, "ДО Юг"), Tuple.Create(Empty, "ДО Пустой") })
					{
						ctx.Insert(new REF_company { dbid = c.Item1, name = c.Item2 });
						ctx.Insert(new REF_operator { dbid = c.Item1, uidCompany = c.Item1 });
					}
			}

			public Guid Well(Guid dzo, DrillTypeEnum type, Dn7WellTypeEnum profile, string locality, string contractor,
				DateTime begin, DateTime? end, params Tuple<DateTime, double>[] footage)
			{
				var gtm = Guid.NewGuid();
				gtms.Add(gtm);
				using (var ctx = CrsDataHelper.CreateWellsiteContext())
				{
					ctx.Insert(new wsr_well_work { dbid = gtm, uidWell = Guid.NewGuid(), uidOperator = dzo });
					ctx.Insert(new CRS_smb_well
					{
						uidSmbGtm = gtm, uidSmbCompany = dzo, wellName = "W" + gtms.Count, clusterName = "К1", drillType = (int) type, profileType = (int) profile,
						uidSmbLocality = LocalityId(locality), localityName = locality, drillCompany = contractor, drillBeginActual = begin, drillEndActual = end,
					});
					foreach (var f in footage)
						ctx.Insert(new CRS_smb_well_penetration { uidBaseWork = Guid.NewGuid(), uidSmbGtm = gtm, year = f.Item1.Year, month = f.Item1.Month, day = f.Item1.Day, penetration = f.Item2 });
				}
				return gtm;
			}

			/// <summary>A well of the dzo's approved business plan of the year of begin.</summary>
			public void PlanWell(Guid dzo, DrillTypeEnum type, Dn7WellTypeEnum profile, string locality, string contractor, double depth, DateTime begin, DateTime end)
			{
				using (var ctx = CrsDataHelper.CreateWellsiteContext())
				{
					if (!ctx.CRS_drill_plan.Any(f => f.dbid == plan))
						ctx.Insert(new CRS_drill_plan { dbid = plan, planYear = begin.Year, uidDzo = dzo, planType = (int) DrillPlanType.BusinessPlan, planStatus = (int) DrillPlanStatus.Approved });
					ctx.Insert(new CRS_drill_plan_well
					{
						dbid = Guid.NewGuid(), uidPlan = plan, uidSmbGtm = Guid.NewGuid(), wellName = "P1", drillType = (int) type, profileType = (int) profile,
						uidSmbLocality = LocalityId(locality), localityName = locality, drillCompany = contractor, depth = depth, drillBegin = begin, drillEnd = end,
					});
				}
			}

			static Guid LocalityId(string name) => new Guid(System.Security.Cryptography.MD5.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(name)));

			public Dictionary<string, Dictionary<string, string>> Build(Guid report, DateTime from, DateTime to)
			{
				var info = CrsReportHelper.CreateCrsReport(new ReportData
				{
					ReportID = report, DateFrom = from, InclusiveDateTo = to, ObjectsType = v_company_structure.company, Objects = new[] { A, B, Empty },
				}, "tester");
				Assert.Equal(".xlsx", info.Format);
				int count;
				using (var doc = DocumentFormat.OpenXml.Packaging.SpreadsheetDocument.Open(new System.IO.MemoryStream(info.Body), false))
					count = doc.WorkbookPart.Workbook.Sheets.ChildElements.Count;
				var sheets = new Dictionary<string, Dictionary<string, string>>();
				for (var i = 1; i <= count; i++)
				{
					var cells = Xlsx.Cells(info.Body, i, out var name);
					sheets[name] = cells;
				}
				return sheets;
			}

			public void Dispose()
			{
				using (var ctx = CrsDataHelper.CreateWellsiteContext())
				{
					ctx.CRS_smb_well_penetration.Where(f => gtms.Contains(f.uidSmbGtm)).Delete();
					ctx.CRS_smb_well.Where(f => gtms.Contains(f.uidSmbGtm)).Delete();
					ctx.wsr_well_work.Where(f => gtms.Contains(f.dbid)).Delete();
					ctx.CRS_drill_plan_well.Where(f => f.uidPlan == plan).Delete();
					ctx.CRS_drill_plan.Where(f => f.dbid == plan).Delete();
					var ids = new[] { A, B, Empty };
					ctx.REF_operator.Where(f => ids.Contains(f.dbid)).Delete();
					ctx.REF_company.Where(f => ids.Contains(f.dbid)).Delete();
				}
			}
		}

		static Tuple<DateTime, double> M(int month, int day, double metres) => Tuple.Create(new DateTime(2024, month, day), metres);

		[Fact]
		public void ZbsAndDeepeningReportFillsASheetPerCompanyWithItsThreeTables()
		{
			using (var rows = new Rows())
			{
				rows.Well(rows.A, DrillTypeEnum.Zbs, Dn7WellTypeEnum.Sea, "Южное", "БК-1", new DateTime(2024, 2, 20), new DateTime(2024, 3, 10), M(2, 25, 200), M(3, 5, 300));
				rows.Well(rows.A, DrillTypeEnum.Ugl, Dn7WellTypeEnum.Sea, "Южное", "БК-2", new DateTime(2024, 3, 12), new DateTime(2024, 3, 20), M(3, 15, 100));
				rows.Well(rows.B, DrillTypeEnum.Zbs, Dn7WellTypeEnum.Ground, "Северное", "БК-1", new DateTime(2024, 3, 1), null, M(3, 2, 150));
				// 1000 m planned over March.
				rows.PlanWell(rows.A, DrillTypeEnum.Zbs, Dn7WellTypeEnum.Sea, "Южное", "БК-1", 1000, new DateTime(2024, 3, 1), new DateTime(2024, 3, 31));

				var sheets = rows.Build(CrsReportHelper.RefactОтчетПоСтроительствуСкважинЗбсИУглублениям, new DateTime(2024, 3, 1), new DateTime(2024, 3, 31));

				// The company with no wells gets no sheet.
				Assert.Equal(new[] { "ДО Север", "ДО Юг" }, sheets.Keys.OrderBy(f => f));
				var a = sheets["ДО Север"];
				Assert.Equal("Март", a["B12"]);
				Assert.Equal("По ДО Север за Март месяц и с начала 2024 года ", a["A5"]);
				// ЗБС from row 16: plan and fact of the month (ННС), of the year, wells drilled in the month.
				Assert.Equal(new[] { "Южное", "БК-1", "1000", "300", "1000", "500", "1", "1" },
					new[] { a["A16"], a["A17"], a["B17"], a["G17"], a["N17"], a["S17"], a["Z17"], a["AE17"] });
				// Deepening from row 29: fact of the month and of the year, one well drilled.
				Assert.Equal(new[] { "БК-2", "0", "100", "100", "1" }, new[] { a["A30"], a["B30"], a["C30"], a["G30"], a["K30"] });
				// ЗБС by ГС/ННС from row 43.
				Assert.Equal(new[] { "БК-1", "1000", "300", "500" }, new[] { a["A44"], a["B44"], a["E44"], a["M44"] });

				var b = sheets["ДО Юг"];
				Assert.Equal(new[] { "Северное", "150", "150" }, new[] { b["A16"], b["H17"], b["F44"] });
			}
		}
	}
}
