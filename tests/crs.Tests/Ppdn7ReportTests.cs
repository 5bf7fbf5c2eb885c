/*
 * Integration tests of the ППДН-7 drilling and ЗБС reports against the database. Each test calls
 * Insert, which writes a company with two fields, five SMB wells with penetration, SAP
 * transactions and two SOK plans. It then builds a February 2024 report with
 * CrsReportHelper.CreateCrsReport and reads every sheet into a cell map with its tab colour. The
 * checks pick single cells by address. CleanUp runs in finally and deletes the rows, children
 * before parents. The ids are fresh per test instance, so the rows of one test can't be matched by
 * another's cleanup.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using crs.Api;
using crs.DrillPlan;
using crs.Helpers;
using crs.reports;
using Crs.Db;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Tuple = System.Tuple;
using LinqToDB;
using Xunit;

namespace crs.Tests
{
	/// <summary>
	/// ППДН-7 бурение and ЗБС on one company with two fields: Южное with two ЭБ wells (ННС and a Jurassic
	/// exploration pilot, code 2) and a ЗБС well (ГС without a code: МГРП), Северное with an ЭБ well not yet
	/// started and a ЗБС ННС well; SAP costs, a business plan and a February month plan, both SOK.
	/// </summary>
	[Collection("db")]
	public class Ppdn7ReportTests
	{
		/// <summary>
		/// The company id is reused as the structure company id, and each field id is reused as its
		/// cluster id.
		/// </summary>
		readonly Guid _company = Guid.NewGuid(), _south = Guid.NewGuid(), _north = Guid.NewGuid();
		/// <summary>
		/// Each work id serves at once as a REF_well id, a wsr_well_work id and an SMB well's
		/// uidSmbGtm.
		/// </summary>
		readonly Guid _w1 = Guid.NewGuid(), _w2 = Guid.NewGuid(), _w3 = Guid.NewGuid(), _w4 = Guid.NewGuid(), _w5 = Guid.NewGuid();
		readonly Guid _bench = Guid.NewGuid(), _monthPlan = Guid.NewGuid();
		/// <summary>
		/// Random codes let CleanUp find the SAP rows by exact code or by prefix; a well's SPP code
		/// is _spp followed by its gtm Guid.
		/// </summary>
		readonly string _be = "BE-" + Guid.NewGuid().ToString("N").Substring(0, 8), _spp = "SPP-" + Guid.NewGuid().ToString("N");
		/// <summary>
		/// Builds a new array on each read, always in the order W1 to W5.
		/// </summary>
		Guid[] Works => new[] { _w1, _w2, _w3, _w4, _w5 };

		/// <summary>
		/// Parses the ISO dates with the invariant culture, so the machine's locale has no effect.
		/// </summary>
		static DateTime D(string s) => DateTime.Parse(s, CultureInfo.InvariantCulture);

		void Insert()
		{
			using (var ctx = CrsDataHelper.CreateWellsiteContext())
			{
				ctx.Insert(new REF_company { dbid = _company, name = "ТестНефть", abbrName = "ТН" });
				ctx.Insert(new CRS_ref_structure_company { dbid = _company, reducedName = "ТестНефть" });
				ctx.Insert(new CRS_ref_field { dbid = _south, uidOwner = _company, reducedValue = "Южное" });
				ctx.Insert(new CRS_ref_field { dbid = _north, uidOwner = _company, reducedValue = "Северное" });
				foreach (var field in new[] { _south, _north })
					ctx.Insert(new REF_well_cluster { dbid = field, uidLocality = field });
				foreach (var work in Works)
				{
					// W3 and W5 are in Северное's cluster; W1, W2 and W4 are in Южное's.
					ctx.Insert(new REF_well { dbid = work, uidCluster = work == _w3 || work == _w5 ? _north : _south });
					ctx.Insert(new wsr_well_work { dbid = work, uidWell = work, uidOperator = _company });
				}
				// A null begin or end leaves the actual date unset. Only W1 gets a VMR end and a
				// mobilisation count of 1, which the summary reads as G237 = 1.
				void Well(Guid gtm, Guid field, DrillTypeEnum drillType, int profileType, int? dn7Code, string begin, string end)
				{
					ctx.Insert(new CRS_smb_well
					{
						uidSmbGtm = gtm, uidSmbCompany = _company, uidSmbLocality = field, drillType = (int) drillType, profileType = profileType,
						dn7CodeActual = dn7Code, drillBeginActual = begin == null ? (DateTime?) null : D(begin), drillEndActual = end == null ? (DateTime?) null : D(end),
						vmrEndActual = gtm == _w1 ? D("2024-01-04") : (DateTime?) null, vmrMobilizationCountActual = gtm == _w1 ? 1 : (int?) null,
					});
				}
				// Penetration is always booked on day 10 of the given 2024 month.
				void Penetration(Guid gtm, int month, double metres) => ctx.Insert(new CRS_smb_well_penetration
					{ uidBaseWork = Guid.NewGuid(), uidSmbGtm = gtm, year = 2024, month = month, day = 10, penetration = metres });
				// W1 ends at midnight of 1 February: a well finished in January.
				Well(_w1, _south, DrillTypeEnum.Eb, (int) Dn7WellTypeEnum.WORKED, null, "2024-01-05", "2024-02-01");
				Penetration(_w1, 1, 1500);
				// The exploration well with code 2 drilled 800 m in February, which the summary
				// expects at J21.
				Well(_w2, _south, DrillTypeEnum.Eb, (int) Dn7WellTypeEnum.RAZV, 2, "2024-02-01", "2024-02-21");
				Penetration(_w2, 2, 800);
				// W3 has no dates and no penetration, which gives Северное a well with nothing
				// drilled.
				Well(_w3, _north, DrillTypeEnum.Eb, (int) Dn7WellTypeEnum.WORKED, null, null, null);
				// The horizontal ЗБС well without a code is expected in the МГРП row of the ЗБС
				// summary: G12 = 600.
				Well(_w4, _south, DrillTypeEnum.Zbs, (int) Dn7WellTypeEnum.Horizontal, null, "2024-01-10", "2024-01-20");
				Penetration(_w4, 1, 600);
				Well(_w5, _north, DrillTypeEnum.Zbs, (int) Dn7WellTypeEnum.Vertical, null, "2024-02-10", "2024-02-15");
				Penetration(_w5, 2, 300);

				// Ties the balance unit code to the company; every transaction below carries this
				// code as DzoCode.
				ctx.Insert(new CRS_SapBe { code = _be, uidSmbCompany = _company });
				// Inserts the well's SPP row only the first time, so W1's two costs share one SPP;
				// the transaction is linked by that SPP string.
				void Cost(Guid gtm, Guid set, Guid? subSet, decimal amount, string date)
				{
					var spp = _spp + gtm;
					if (!ctx.GetTable<CRS_sap_spp>().Any(f => f.uidSpp == spp))
						ctx.Insert(new CRS_sap_spp { dbid = Guid.NewGuid(), uidSmbGtm = gtm, uidSpp = spp });
					ctx.Insert(new TblSapTransaction
					{
						dbid = Guid.NewGuid(), DzoCode = _be, WorkBreakdownStructure = spp, calculatedCategory = set, calculatedSubCategory = subSet,
						Ammount = amount, TransactionDate = D(date),
					});
				}
				Cost(_w1, TblSapCalculationSet.Бурение, null, 1234567.891m, "2024-01-20");
				// 5000 of VMR mobilisation becomes 5 in thousands, checked at G244 and G273.
				Cost(_w1, TblSapCalculationSet.Вмр, TblSapCalculationSet.ВмрМобилизация, 5000, "2024-01-10");
				// 2000 of turnkey work on W5 becomes 2 in thousands, checked at J93 of the ЗБС
				// summary.
				Cost(_w5, TblSapCalculationSet.ПодКлюч, null, 2000, "2024-02-12");

				// The plan header is inserted only for a new id, so both month-plan wells share
				// one plan. Every plan well gets one drilling cost.
				void Plan(Guid plan, DrillPlanType type, Guid field, DrillTypeEnum drillType, double depth, string begin, string end, double cost)
				{
					if (!ctx.GetTable<CRS_drill_plan>().Any(f => f.dbid == plan))
						ctx.Insert(new CRS_drill_plan { dbid = plan, planYear = 2024, uidDzo = _company, planType = (int) type, planStatus = (int) DrillPlanStatus.Sok });
					var well = Guid.NewGuid();
					ctx.Insert(new CRS_drill_plan_well
					{
						dbid = well, uidPlan = plan, uidSmbGtm = Guid.NewGuid(), uidDrillWell = Guid.NewGuid(), uidSmbCluster = field, uidSmbLocality = field,
						drillType = (int) drillType, profileType = (int) Dn7WellTypeEnum.WORKED, dn7Code = 0, depth = depth, drillBegin = D(begin), drillEnd = D(end),
					});
					ctx.Insert(new CRS_drill_plan_well_cost { dbid = Guid.NewGuid(), uidPlanWell = well, uidSet = TblSapCalculationSet.Бурение, cost = cost });
				}
				// The March business plan gives L10 = 3000 m, and its cost of 3 000 000 gives L280
				// = 3000 thousands.
				Plan(_bench, DrillPlanType.Bench, _south, DrillTypeEnum.Eb, 3000, "2024-03-01", "2024-03-31", 3000000);
				// The plan of a February report is the month plan May + 2.
				Plan(_monthPlan, DrillPlanType.May + 2, _south, DrillTypeEnum.Eb, 1000, "2024-04-01", "2024-04-11", 0);
				// A ЗБС well of 700 m in April on Северное is the forecast expected at S10 of the
				// ЗБС summary and of Северное's sheet.
				Plan(_monthPlan, DrillPlanType.May + 2, _north, DrillTypeEnum.Zbs, 700, "2024-04-01", "2024-04-11", 0);
			}
			// The SAP balance unit map is read once in five minutes: read it again with this company.
			typeof(CrsIntegrationHelper).GetField("_sapBeMap", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		}

		/// <summary>
		/// Deletes by the test's own keys, so it also runs after a partial Insert; rows that were
		/// never written just match nothing.
		/// </summary>
		void CleanUp()
		{
			using (var ctx = CrsDataHelper.CreateWellsiteContext())
			{
				// The plan well ids are read into an array first, because their costs must be
				// deleted before the wells themselves.
				var planWells = ctx.CRS_drill_plan_well.Where(f => f.uidPlan == _bench || f.uidPlan == _monthPlan).Select(f => f.dbid).ToArray();
				ctx.CRS_drill_plan_well_cost.Where(f => planWells.Contains(f.uidPlanWell)).Delete();
				ctx.CRS_drill_plan_well.Where(f => planWells.Contains(f.dbid)).Delete();
				ctx.GetTable<CRS_drill_plan>().Where(f => f.dbid == _bench || f.dbid == _monthPlan).Delete();
				ctx.GetTable<TblSapTransaction>().Where(f => f.DzoCode == _be).Delete();
				ctx.GetTable<CRS_sap_spp>().Where(f => f.uidSpp.StartsWith(_spp)).Delete();
				ctx.GetTable<CRS_SapBe>().Where(f => f.code == _be).Delete();
				// One array is used by the four deletes below.
				var works = Works;
				ctx.GetTable<CRS_smb_well_penetration>().Where(f => works.Contains(f.uidSmbGtm)).Delete();
				ctx.CRS_smb_well.Where(f => works.Contains(f.uidSmbGtm)).Delete();
				ctx.GetTable<wsr_well_work>().Where(f => works.Contains(f.dbid)).Delete();
				ctx.GetTable<REF_well>().Where(f => works.Contains(f.dbid)).Delete();
				ctx.GetTable<REF_well_cluster>().Where(f => f.dbid == _south || f.dbid == _north).Delete();
				ctx.CRS_ref_field.Where(f => f.uidOwner == _company).Delete();
				ctx.GetTable<CRS_ref_structure_company>().Where(f => f.dbid == _company).Delete();
				ctx.REF_company.Where(f => f.dbid == _company).Delete();
			}
		}

		/// <summary>The cells and the tab colour of every sheet, by sheet name.</summary>
		static Dictionary<string, System.Tuple<Dictionary<string, string>, string>> Sheets(byte[] body)
		{
			// Opens the workbook once for the tab colours; Xlsx.Cells reads each sheet by its
			// 1-based index and returns the name used as the key. Two sheets with the same name
			// would make ToDictionary throw. The colour is null when a sheet has no properties or
			// tab colour.
			using (var doc = SpreadsheetDocument.Open(new MemoryStream(body), false))
			{
				var sheets = doc.WorkbookPart.Workbook.Sheets.Elements<Sheet>().ToArray();
				return sheets.Select((s, i) => Tuple.Create(Xlsx.Cells(body, i + 1, out var name), name,
						((WorksheetPart) doc.WorkbookPart.GetPartById(s.Id)).Worksheet.SheetProperties?.TabColor?.Rgb?.Value))
					.ToDictionary(f => f.Item2, f => Tuple.Create(f.Item1, f.Item3));
			}
		}

		/// <summary>
		/// A cell that is missing counts as 0, so empty cells can be compared with zero.
		/// </summary>
		static double Num(Dictionary<string, string> cells, string cell) =>
			cells.TryGetValue(cell, out var text) ? double.Parse(text, CultureInfo.InvariantCulture) : 0;

		/// <summary>
		/// Always covers February 2024, up to the 29th inclusive, since 2024 is a leap year.
		/// </summary>
		byte[] Build(Guid report, Guid objectsType, params Guid[] objects) =>
			CrsReportHelper.CreateCrsReport(new ReportData
			{
				ReportID = report, DateFrom = new DateTime(2024, 2, 1), InclusiveDateTo = new DateTime(2024, 2, 29),
				ObjectsType = objectsType, Objects = objects,
			}, "tester").Body;

		[Fact]
		public void БурениеWritesTheSummaryAndASheetPerFieldByWellGroupAndMonth()
		{
			// Insert is inside try, so CleanUp also runs when Insert fails part-way.
			try
			{
				Insert();
				// Builds the drilling report for the whole company.
				var sheets = Sheets(Build(CrsReportHelper.RefactПпдн7Бур, v_company_structure.company, _company));

				// Sorts the keys so the check doesn't depend on dictionary order.
				Assert.Equal(new[] { "Свод", "ТН-Северное", "ТН-Южное" }, sheets.Keys.OrderBy(f => f));
				var total = sheets["Свод"].Item1;
				Assert.Equal(new[] { "ТестНефть", "2024" }, new[] { total["B3"], total["F5"] });
				// Columns: G January fact, J February fact, L March business plan, M March forecast,
				// S April forecast (the month plan). Rows from 10: the groups; ННС (row 10), Jurassic
				// exploration pilot (row 21).
				Assert.Equal(new[] { 1500, 800, 3000, 1000.0 }, new[] { Num(total, "G10"), Num(total, "J21"), Num(total, "L10"), Num(total, "S10") });
				Assert.Equal("Прогноз", total["M7"]);
				// W1, finished at midnight of 1 February, is a January well: 27 drilling days.
				Assert.Equal(new[] { 1, 0, 1.0 }, new[] { Num(total, "G68"), Num(total, "J68"), Num(total, "L68") });
				// From 05.01 to midnight of 01.02 is 27 days.
				Assert.Equal(new[] { 27, 27.0 }, new[] { Num(total, "G179"), Num(total, "G208") });
				// Rig moves and costs in thousands: mobilisation count, ВМР, by service, drilling (fact, plan).
				Assert.Equal(new[] { 1, 5, 5, 1234.56789, 3000 }, new[] { Num(total, "G237"), Num(total, "G244"), Num(total, "G273"), Num(total, "G280"), Num(total, "L280") });

				Assert.Equal(1500, Num(sheets["ТН-Южное"].Item1, "G10"));
				// Южное drilled something, so its sheet has no tab colour.
				Assert.Null(sheets["ТН-Южное"].Item2);
				// Северное has a well but nothing drilled: its tab is red.
				Assert.Equal("ТестНефть", sheets["ТН-Северное"].Item1["B3"]);
				Assert.Equal(0, Num(sheets["ТН-Северное"].Item1, "G10"));
				// A red tab, given as the RGB text ff0000.
				Assert.Equal("ff0000", sheets["ТН-Северное"].Item2);
			}
			finally
			{
				CleanUp();
			}
		}

		[Fact]
		public void ЗбсWritesTheSummaryAndASheetPerFieldWithFactsThenTheForecast()
		{
			try
			{
				Insert();
				// Builds the ЗБС report with the two fields as its objects.
				var sheets = Sheets(Build(CrsReportHelper.RefactПпдн7Збс, v_company_structure.Field, _south, _north));

				Assert.Equal(new[] { "Свод", "ТН-Северное", "ТН-Южное" }, sheets.Keys.OrderBy(f => f));
				var total = sheets["Свод"].Item1;
				// Rows 10 ННС, 12 МГРП (ГС without a code): January fact W4, February fact W5, April
				// forecast (month plan) on Северное.
				Assert.Equal(new[] { 600, 300, 700.0 }, new[] { Num(total, "G12"), Num(total, "J10"), Num(total, "S10") });
				Assert.Equal(new[] { 1, 1.0 }, new[] { Num(total, "G22"), Num(total, "J20") });
				Assert.Equal("Прогноз", total["S7"]);
				// Turnkey drilling of the ННС well, thousands.
				Assert.Equal(2, Num(total, "J93"));

				// Each field's sheet holds only its own wells: Южное has W4's January 600 m and
				// nothing in February.
				Assert.Equal(new[] { 600, 0.0 }, new[] { Num(sheets["ТН-Южное"].Item1, "G12"), Num(sheets["ТН-Южное"].Item1, "J10") });
				Assert.Equal(new[] { 0, 300, 700.0 }, new[] { Num(sheets["ТН-Северное"].Item1, "G12"), Num(sheets["ТН-Северное"].Item1, "J10"), Num(sheets["ТН-Северное"].Item1, "S10") });
			}
			finally
			{
				CleanUp();
			}
		}
	}
}
