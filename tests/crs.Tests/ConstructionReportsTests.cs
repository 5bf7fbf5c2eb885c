/*
 * Builds CRS construction report workbooks from rows seeded for the test and checks their cells
 * and formulas. The nested Rows class inserts three companies when it is created. Its helpers add
 * wells with daily footage, business-plan wells and lost-time incidents. It records the ids it
 * inserts and deletes those rows on Dispose. Build runs the report over all three companies,
 * stores the workbook bytes in Body for formula checks, and returns each sheet's cell texts keyed
 * by sheet name. The third test writes drilling-database rows directly and removes them in a
 * finally block.
 */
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
	/// <summary>
	/// The "db" collection runs these tests one at a time, because each one inserts into and
	/// deletes from the same databases as the other tests in the collection.
	/// </summary>
	[Collection("db")]
	public class ConstructionReportsTests
	{
		/// <summary>Rows of two companies (operator id = company id = SMB company id) and one company with no wells.</summary>
		sealed class Rows : IDisposable
		{
			/// <summary>
			/// Each company's dbid also serves as its operator id, so one Guid can be both a well's
			/// uidOperator and its uidSmbCompany. Empty gets no wells and is passed to Build to
			/// show that a company with no data gets no sheet.
			/// </summary>
			public readonly Guid A = Guid.NewGuid(), B = Guid.NewGuid(), Empty = Guid.NewGuid();
			/// <summary>
			/// Every work id made by Well, so Dispose can delete that work's penetration, SMB-well
			/// and work rows.
			/// </summary>
			readonly List<Guid> gtms = new List<Guid>();
			/// <summary>
			/// One id of each kind per instance, so every PlanWell call fills the same plan, and
			/// Npv always uses the same reason, complex and stage.
			/// </summary>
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

			/// <summary>
			/// Inserts a work, its SMB-well row, and one penetration row for each footage tuple. It
			/// returns the work id so Npv can attach lost time to it. Wells are named "W" plus the
			/// running count, so the first well is W1, as the ТЭП test's C10 text expects.
			/// </summary>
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
					// Each footage tuple is split into year, month and day columns. For example,
					// M(3, 5, 300) becomes 2024/3/5 with 300 m.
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
					// The plan row is inserted only on the first call, so its year and dzo come
					// from that call. Wells from later calls join the same plan.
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
					// The report names the root reason, so the incident text reads "Аварии" rather
					// than the child reason "Прихват".
					ctx.Insert(new REF_losttime_reason { dbid = root, value = "Аварии" });
					ctx.Insert(new REF_losttime_reason { dbid = reason, value = "Прихват", uidParent = root });
					// The chain incident → stage → complex → uidWellPhase is what ties the lost
					// time to the work gtm.
					ctx.GetTable<wsr_complex>().Insert(() => new wsr_complex { dbid = complex, uidWellPhase = gtm });
					ctx.GetTable<wsr_stage>().Insert(() => new wsr_stage { dbid = stage, uidComplex = complex });
					ctx.Insert(new wsr_losttime_incident { dbid = Guid.NewGuid(), uidStage = stage, uidReason = reason, timeBegin = begin, timeEnd = end });
				}
			}

			/// <summary>
			/// The MD5 hash of the UTF-8 name is exactly 16 bytes. The same locality name therefore
			/// always yields the same Guid in both Well and PlanWell, which lets fact rows and plan
			/// rows meet on one locality.
			/// </summary>
			static Guid LocalityId(string name) => new Guid(System.Security.Cryptography.MD5.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(name)));

			/// <summary>
			/// Bytes of the last workbook Build produced. Xlsx.Formulas reads it.
			/// </summary>
			public byte[] Body;

			/// <summary>
			/// Runs the report for A, B and Empty with an inclusive end date, and asserts that the
			/// result is .xlsx. It counts the sheets with the OpenXml SDK, then reads each sheet's
			/// cells by position.
			/// </summary>
			public Dictionary<string, Dictionary<string, string>> Build(Guid report, DateTime from, DateTime to)
			{
				var info = CrsReportHelper.CreateCrsReport(new ReportData
				{
					ReportID = report, DateFrom = from, InclusiveDateTo = to, ObjectsType = v_company_structure.company, Objects = new[] { A, B, Empty },
				}, "tester");
				Assert.Equal(".xlsx", info.Format);
				Body = info.Body;
				int count;
				using (var doc = DocumentFormat.OpenXml.Packaging.SpreadsheetDocument.Open(new System.IO.MemoryStream(info.Body), false))
					count = doc.WorkbookPart.Workbook.Sheets.ChildElements.Count;
				var sheets = new Dictionary<string, Dictionary<string, string>>();
				// Sheet indexes start at 1, because Xlsx.Cells takes ElementAt(sheetIndex - 1).
				for (var i = 1; i <= count; i++)
				{
					var cells = Xlsx.Cells(info.Body, i, out var name);
					sheets[name] = cells;
				}
				return sheets;
			}

			/// <summary>
			/// Deletes only the tracked ids, child rows before the rows they refer to. Ids that
			/// were never inserted (no plan, no Npv call) match nothing.
			/// </summary>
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

		/// <summary>
		/// A footage tuple for the given day in 2024 unless another year is passed.
		/// </summary>
		static Tuple<DateTime, double> M(int month, int day, double metres, int year = 2024) => Tuple.Create(new DateTime(year, month, day), metres);

		/// <summary>
		/// Xlsx.Cells returns the raw stored number with a '.' separator. The module initializer
		/// sets the ru-RU culture, so a culture-dependent parse would misread it.
		/// </summary>
		static double Number(string text) => double.Parse(text, System.Globalization.CultureInfo.InvariantCulture);

		[Fact]
		public void ZbsAndDeepeningReportFillsASheetPerCompanyWithItsThreeTables()
		{
			using (var rows = new Rows())
			{
				// ЗБС well of A, drilled 20 Feb – 10 Mar: 300 m in March and 500 m in the year,
				// and finished in March. That gives G17 = 300, S17 = 500 and one well drilled in
				// the month.
				rows.Well(rows.A, DrillTypeEnum.Zbs, Dn7WellTypeEnum.Sea, "Южное", "БК-1", new DateTime(2024, 2, 20), new DateTime(2024, 3, 10), M(2, 25, 200), M(3, 5, 300));
				// A deepening well with 100 m in March fills the deepening table from row 29: 100
				// m for both the month and the year.
				rows.Well(rows.A, DrillTypeEnum.Ugl, Dn7WellTypeEnum.Sea, "Южное", "БК-2", new DateTime(2024, 3, 12), new DateTime(2024, 3, 20), M(3, 15, 100));
				// B's well is ground-profile and has no end date. Its 150 m lands in H17 and F44,
				// one column right of A's sea well in G17 and E44.
				rows.Well(rows.B, DrillTypeEnum.Zbs, Dn7WellTypeEnum.Ground, "Северное", "БК-1", new DateTime(2024, 3, 1), null, M(3, 2, 150));
				// 1000 m planned over March.
				rows.PlanWell(rows.A, DrillTypeEnum.Zbs, Dn7WellTypeEnum.Sea, "Южное", "БК-1", 1000, new DateTime(2024, 3, 1), new DateTime(2024, 3, 31));

				// The report covers March 2024, so February footage counts only toward the year
				// totals.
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
				// Its Итого (45), Всего (47) and contractor (48) rows take the body's blocks of 8 columns: I is G/D*100, AN:AW the last block.
				var x = Xlsx.Formulas(rows.Body, "ДО Север");
				Assert.Equal(new[] { x["I44"], x["AN44"], "SUM(AP44:AP44)", x["AW44"], "AU45", x["AW44"], "AU44" },
					new[] { x["I45"], x["AN45"], x["AP45"], x["AW47"], x["AU47"], x["AW48"], x["AU48"] });

				// The Южное plan of A does not reach B's sheet, which shows only B's own locality.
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
				// 00:00–12:00 on 6 March is the 12 h shown in C10.
				rows.Npv(eb, new DateTime(2024, 3, 6), new DateTime(2024, 3, 6, 12, 0, 0));
				// Last year's March well: 20 days and 2000 m, giving C4 = 2000 and C6 = 20.
				rows.Well(rows.A, DrillTypeEnum.Eb, Dn7WellTypeEnum.Sea, "Южное", "БК-1", new DateTime(2023, 3, 1), new DateTime(2023, 3, 21), M(3, 10, 2000, 2023));
				// The ЗБС well goes to its own sheet: 400 m over 10–15 March, i.e. 5 days.
				rows.Well(rows.A, DrillTypeEnum.Zbs, Dn7WellTypeEnum.Sea, "Южное", "БК-1", new DateTime(2024, 3, 10), new DateTime(2024, 3, 15), M(3, 12, 400));
				// The plan runs 1–31 March, 30 days by date difference, which gives D6 = 30.
				rows.PlanWell(rows.A, DrillTypeEnum.Eb, Dn7WellTypeEnum.Sea, "Южное", "БК-1", 3000, new DateTime(2024, 3, 1), new DateTime(2024, 3, 31));
				// Still drilling: all of February and March.
				rows.Well(rows.B, DrillTypeEnum.Eb, Dn7WellTypeEnum.Ground, "Северное", "БК-2", new DateTime(2024, 2, 1), null, M(2, 10, 700), M(3, 3, 300));

				var sheets = rows.Build(CrsReportHelper.RefactТэп, new DateTime(2024, 3, 1), new DateTime(2024, 3, 31));

				// One sheet per drill type per company that has wells, in ordinal order. Empty has
				// none.
				Assert.Equal(new[] { "ТЭП ЗБС -ДО Север", "ТЭП ЗБС -ДО Юг", "ТЭП Угл. -ДО Север", "ТЭП Угл. -ДО Юг", "ТЭП ЭБ -ДО Север", "ТЭП ЭБ -ДО Юг" },
					sheets.Keys.OrderBy(f => f, StringComparer.Ordinal));
				var a = sheets["ТЭП ЭБ -ДО Север"];
				// N1 holds last year, O1 the current year, and D2 the month name.
				Assert.Equal(new[] { "2023", "2024", "Март" }, new[] { a["N1"], a["O1"], a["D2"] });
				// Last year's March, the plan and the fact: footage, wells drilled, drilling days, commercial speed.
				Assert.Equal(new[] { "2000", "3000", "1500", "2000", "3000", "1500" }, new[] { a["C4"], a["D4"], a["E4"], a["F4"], a["G4"], a["H4"] });
				Assert.Equal(new[] { "1", "1", "1" }, new[] { a["C5"], a["D5"], a["E5"] });
				Assert.Equal(new[] { "20", "30", "10" }, new[] { a["C6"], a["D6"], a["E6"] });
				// Commercial speed is footage per day scaled to 30 days: 2000/20*30 = 3000,
				// 3000/30*30 = 3000 and 1500/10*30 = 4500.
				Assert.Equal(new[] { "3000", "3000", "4500" }, new[] { a["C7"], a["D7"], a["E7"] });
				// The share of March's 31 days spent drilling is 10/31, compared to 9 decimal
				// places.
				Assert.Equal(10 / 31.0, Number(a["E9"]), 9);
				Assert.Equal("W1/К1/Южное - Аварии - 12ч.\n", a["C10"]);
				Assert.Equal(new[] { "400", "5" }, new[] { sheets["ТЭП ЗБС -ДО Север"]["E4"], sheets["ТЭП ЗБС -ДО Север"]["E6"] });

				var b = sheets["ТЭП ЭБ -ДО Юг"];
				Assert.Equal(new[] { "300", "1000", "31", "60", "1" }, new[] { b["E4"], b["H4"], b["E6"], b["H6"], b["E9"] });
				// Year share for B: 60 drilling days out of 31 + 29 + 31 = 91 days from January to
				// March 2024.
				Assert.Equal(60 / 91.0, Number(b["H9"]), 9);
			}
		}

		[Fact]
		public void OperativeFootageWritesAColumnPerSubsidiaryUpToTheLastSurveyLoaded()
		{
			// d1 and d2 are the subsidiaries, the pads group wells, tbu is the contractor org
			// "БК-1" under d1, and plan is d1's business plan.
			Guid d1 = Guid.NewGuid(), d2 = Guid.NewGuid(), pad1 = Guid.NewGuid(), pad2 = Guid.NewGuid(), pad3 = Guid.NewGuid(), tbu = Guid.NewGuid(), plan = Guid.NewGuid();
			Guid w1 = Guid.NewGuid(), w2 = Guid.NewGuid(), w3 = Guid.NewGuid(), w4 = Guid.NewGuid();
			var pads = new[] { pad1, pad2, pad3 };
			var wells = new[] { w1, w2, w3, w4 };
			using (var ctx = new DrillingDataContext())
			{
				foreach (var o in new[] { Tuple.Create(d1, "ДО-Т1"), Tuple.Create(d2, "ДО-Т2"), Tuple.Create(tbu, "БК-1") })
					ctx.Insert(new DrillingOrg { ORG_MODIF_ID = o.Item1, NAME = o.Item2 });
				// Every pad and the contractor is linked to a subsidiary through UPPER_ORG.
				// Cleanup removes them by that column.
				foreach (var o in new[] { Tuple.Create(pad1, d1), Tuple.Create(pad2, d1), Tuple.Create(tbu, d1), Tuple.Create(pad3, d2) })
					ctx.Insert(new DrillingUpperOrg { ORG_MODIF_ID = o.Item1, UPPER_ORG = o.Item2 });
				// Well types: 3 ЭБ, 1 ЗБС, 12 ПРБ, 7 not drilled.
				foreach (var w in new[] { Tuple.Create(w1, 3), Tuple.Create(w2, 1), Tuple.Create(w3, 12), Tuple.Create(w4, 7) })
				{
					ctx.Insert(new DrillingWell { ID = w.Item1 });
					ctx.Insert(new WELL_TEMPLATE { ID = w.Item1, WELL_TYPE = w.Item2 });
				}
				// The latest survey time, 15 March 18:00, is what the footer at B120 reports as
				// the end of the day.
				foreach (var a in new[]
				{
					Tuple.Create(w1, pad1, d1, new DateTime(2024, 3, 15, 18, 0, 0)),
					// An older survey of the same well, under the other subsidiary: not the actual one.
					Tuple.Create(w1, pad1, d2, new DateTime(2024, 3, 14, 18, 0, 0)),
					Tuple.Create(w2, pad2, d1, new DateTime(2024, 3, 15, 12, 0, 0)),
					Tuple.Create(w3, pad3, d2, new DateTime(2024, 3, 15, 10, 0, 0)),
					Tuple.Create(w4, pad3, d2, new DateTime(2024, 3, 15, 10, 0, 0)),
				})
					ctx.Insert(new AzimuthSurveyInfo { AZIMUTH_SURVEY_ID = Guid.NewGuid(), WellID = a.Item1, PAD_ID = a.Item2, DZO_ID = a.Item3, TBU_ID = tbu, WELL_DEPTH = 2500, ROW_TIME = a.Item4 });
				// Penetration rows use the pad id as uidSmbGtm. For 15 March, pad1's 120 m is d1's
				// ЭБ fact and pad2's 40 m is its ЗБС fact. Pad3's 25 m with an empty drillReason
				// is d2's ПРБ fact, while the 60 m with a reason is re-drilling and is left out.
				// Pad1's 90 m on the 14th falls outside the day.
				foreach (var p in new[] { Tuple.Create(pad1, 15, 120.0, Guid.Empty), Tuple.Create(pad1, 14, 90.0, Guid.Empty), Tuple.Create(pad2, 15, 40.0, Guid.Empty),
					Tuple.Create(pad3, 15, 25.0, Guid.Empty), Tuple.Create(pad3, 15, 60.0, Guid.NewGuid()) })
					ctx.Insert(new CRS_smb_well_penetration { uidBaseWork = Guid.NewGuid(), uidSmbGtm = p.Item1, year = 2024, month = 3, day = p.Item2, penetration = p.Item3, drillReason = p.Item4 });
				ctx.Insert(new CRS_drill_plan { dbid = plan, planYear = 2024, uidDzo = d1, planType = (int) DrillPlanType.BusinessPlan, planStatus = (int) DrillPlanStatus.Approved });
				// 3100 m over March, finished in March; and a well deleted from the plan.
				foreach (var deleted in new[] { 0, 1 })
					ctx.Insert(new CRS_drill_plan_well
					{
						dbid = Guid.NewGuid(), uidPlan = plan, uidSmbGtm = Guid.NewGuid(), drillType = (int) DrillTypeEnum.Eb, drillCompany = "БК-1", depth = 3100,
						drillBegin = new DateTime(2024, 3, 1), drillEnd = new DateTime(2024, 4, 1), explorationEnd = new DateTime(2024, 3, 10), isDeleted = deleted,
					});
			}
			// The finally block removes the rows even when an assertion fails, so they do not leak
			// into other tests.
			try
			{
				var info = CrsReportHelper.CreateCrsReport(new ReportData
				{
					ReportID = CrsReportHelper.RefactОперативнаяИнформацияПоБурениюПроходка, DateFrom = new DateTime(2024, 3, 1), InclusiveDateTo = new DateTime(2024, 3, 15),
					ObjectsType = v_company_structure.company, Objects = new[] { d1, d2 },
				}, "tester");
				var cells = Xlsx.Cells(info.Body, 1, out var sheetName);
				Assert.Equal("Производственное бурение", sheetName);
				// Each subsidiary's name sits in row 9. Trimming the trailing '9' from its
				// reference leaves its column letters.
				var a = cells.Single(f => f.Value == "ДО-Т1").Key.TrimEnd('9');
				var b = cells.Single(f => f.Value == "ДО-Т2").Key.TrimEnd('9');
				// Reads the cell at the given column letters and row number.
				Func<string, int, string> cell = (col, row) => cells[col + row];
				// Wells finished (plan), ЗБС fact of the day, ПРБ fact of the day (the re-drilling left out),
				// ЭБ plan and fact of the day, plan of the month and year, contractors.
				Assert.Equal(new[] { "1", "40", "0", "100", "120", "3100", "3100", "БК-1" },
					new[] { cell(a, 10), cell(a, 13), cell(a, 19), cell(a, 24), cell(a, 25), cell(a, 26), cell(a, 28), cell(a, 30) });
				Assert.Equal(new[] { "0", "25", "0" }, new[] { cell(b, 10), cell(b, 19), cell(b, 25) });
				Assert.Contains("Конец отчётного (текущего) дня: 2024-03-15 18:00", cells["B120"]);
			}
			finally
			{
				using (var ctx = new DrillingDataContext())
				{
					ctx.Org.Where(f => f.ORG_MODIF_ID == d1 || f.ORG_MODIF_ID == d2 || f.ORG_MODIF_ID == tbu).Delete();
					ctx.UpperOrgs.Where(f => f.UPPER_ORG == d1 || f.UPPER_ORG == d2).Delete();
					ctx.AzimuthSurveyInfo.Where(f => wells.Contains(f.WellID)).Delete();
					ctx.Well.Where(f => wells.Contains(f.ID)).Delete();
					ctx.WELL_TEMPLATE.Where(f => wells.Contains(f.ID)).Delete();
					ctx.CRS_smb_well_penetration.Where(f => pads.Contains(f.uidSmbGtm)).Delete();
					ctx.CRS_drill_plan_well.Where(f => f.uidPlan == plan).Delete();
					ctx.CRS_drill_plan.Where(f => f.dbid == plan).Delete();
				}
			}
		}
	}
}
