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
			readonly Guid plan = Guid.NewGuid(), root = Guid.NewGuid(), reason = Guid.NewGuid(), complex = Guid.NewGuid(), stage = Guid.NewGuid();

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

			/// <summary>Lost time of the work gtm, for a reason under the root reason Аварии.</summary>
			public void Npv(Guid gtm, DateTime begin, DateTime end)
			{
				using (var ctx = CrsDataHelper.CreateWellsiteContext())
				{
					ctx.Insert(new REF_losttime_reason { dbid = root, value = "Аварии" });
					ctx.Insert(new REF_losttime_reason { dbid = reason, value = "Прихват", uidParent = root });
					ctx.GetTable<wsr_complex>().Insert(() => new wsr_complex { dbid = complex, uidWellPhase = gtm });
					ctx.GetTable<wsr_stage>().Insert(() => new wsr_stage { dbid = stage, uidComplex = complex });
					ctx.Insert(new wsr_losttime_incident { dbid = Guid.NewGuid(), uidStage = stage, uidReason = reason, timeBegin = begin, timeEnd = end });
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
					ctx.wsr_losttime_incident.Where(f => f.uidStage == stage).Delete();
					ctx.GetTable<wsr_stage>().Where(f => f.dbid == stage).Delete();
					ctx.GetTable<wsr_complex>().Where(f => f.dbid == complex).Delete();
					ctx.REF_losttime_reason.Where(f => f.dbid == reason || f.dbid == root).Delete();
					var ids = new[] { A, B, Empty };
					ctx.REF_operator.Where(f => ids.Contains(f.dbid)).Delete();
					ctx.REF_company.Where(f => ids.Contains(f.dbid)).Delete();
				}
			}
		}

		static Tuple<DateTime, double> M(int month, int day, double metres, int year = 2024) => Tuple.Create(new DateTime(year, month, day), metres);

		static double Number(string text) => double.Parse(text, System.Globalization.CultureInfo.InvariantCulture);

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
				Assert.Equal(new[] { "ДО Север", "ДО Юг" }, sheets.Keys.OrderBy(f => f, StringComparer.Ordinal));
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

		[Fact]
		public void TepReportComparesMonthAndYearWithPlanAndLastYearOnThreeSheetsPerCompany()
		{
			using (var rows = new Rows())
			{
				// 10 days of drilling, 12 h of them lost, 1500 m.
				var eb = rows.Well(rows.A, DrillTypeEnum.Eb, Dn7WellTypeEnum.Sea, "Южное", "БК-1", new DateTime(2024, 3, 1), new DateTime(2024, 3, 11), M(3, 5, 1500));
				rows.Npv(eb, new DateTime(2024, 3, 6), new DateTime(2024, 3, 6, 12, 0, 0));
				rows.Well(rows.A, DrillTypeEnum.Eb, Dn7WellTypeEnum.Sea, "Южное", "БК-1", new DateTime(2023, 3, 1), new DateTime(2023, 3, 21), M(3, 10, 2000, 2023));
				rows.Well(rows.A, DrillTypeEnum.Zbs, Dn7WellTypeEnum.Sea, "Южное", "БК-1", new DateTime(2024, 3, 10), new DateTime(2024, 3, 15), M(3, 12, 400));
				rows.PlanWell(rows.A, DrillTypeEnum.Eb, Dn7WellTypeEnum.Sea, "Южное", "БК-1", 3000, new DateTime(2024, 3, 1), new DateTime(2024, 3, 31));
				// Still drilling: all of February and March.
				rows.Well(rows.B, DrillTypeEnum.Eb, Dn7WellTypeEnum.Ground, "Северное", "БК-2", new DateTime(2024, 2, 1), null, M(2, 10, 700), M(3, 3, 300));

				var sheets = rows.Build(CrsReportHelper.RefactТэп, new DateTime(2024, 3, 1), new DateTime(2024, 3, 31));

				Assert.Equal(new[] { "ТЭП ЗБС -ДО Север", "ТЭП ЗБС -ДО Юг", "ТЭП Угл. -ДО Север", "ТЭП Угл. -ДО Юг", "ТЭП ЭБ -ДО Север", "ТЭП ЭБ -ДО Юг" },
					sheets.Keys.OrderBy(f => f, StringComparer.Ordinal));
				var a = sheets["ТЭП ЭБ -ДО Север"];
				Assert.Equal(new[] { "2023", "2024", "Март" }, new[] { a["N1"], a["O1"], a["D2"] });
				// Last year's March, the plan and the fact: footage, wells drilled, drilling days, commercial speed.
				Assert.Equal(new[] { "2000", "3000", "1500", "2000", "3000", "1500" }, new[] { a["C4"], a["D4"], a["E4"], a["F4"], a["G4"], a["H4"] });
				Assert.Equal(new[] { "1", "1", "1" }, new[] { a["C5"], a["D5"], a["E5"] });
				Assert.Equal(new[] { "20", "30", "10" }, new[] { a["C6"], a["D6"], a["E6"] });
				Assert.Equal(new[] { "3000", "3000", "4500" }, new[] { a["C7"], a["D7"], a["E7"] });
				Assert.Equal(10 / 31.0, Number(a["E9"]), 9);
				Assert.Equal("W1/К1/Южное - Аварии - 12ч.\n", a["C10"]);
				Assert.Equal(new[] { "400", "5" }, new[] { sheets["ТЭП ЗБС -ДО Север"]["E4"], sheets["ТЭП ЗБС -ДО Север"]["E6"] });

				var b = sheets["ТЭП ЭБ -ДО Юг"];
				Assert.Equal(new[] { "300", "1000", "31", "60", "1" }, new[] { b["E4"], b["H4"], b["E6"], b["H6"], b["E9"] });
				Assert.Equal(60 / 91.0, Number(b["H9"]), 9);
			}
		}
	}
}
