/*
 * Seeds one company's wells, footage, contractors, incidents, SAP postings and annual plan under
 * fresh keys, then builds each code-defined report as a cost-reading user and checks cells of the
 * saved workbook. WithRows inserts the rows, grants the user a role, runs the test body and
 * deletes the rows in a finally block. Build clears the cached SAP balance-unit map before each
 * build, because the seeded unit is new. The report spans January and February 2024 for the seeded
 * company alone. The results are read back with the Xlsx or Xls helpers, so the tests check saved
 * output rather than builder state.
 */
using System;
using System.Linq;
using crs.Api;
using crs.Helpers;
using crs.reports;
using Crs.Db;
using Crs.Db.Integration.Smb;
using LinqToDB;
using Xunit;

namespace crs.Tests
{
	/// <summary>The reports built in code (CrsReportBase), run as `crs build` runs them, for January-February 2024.</summary>
	[Collection("db")]
	public class CodeReportsTests
	{
		/// <summary>
		/// Reports are built under this name; WithRows inserts its role row before the test and
		/// deletes every role row of this name afterwards.
		/// </summary>
		const string FinUser = "codereports-fin";

		/// <summary>
		/// Every key is fresh on each WithRows call, so the cleanup deletes only the rows this run
		/// inserted.
		/// </summary>
		class Rows
		{
			public Guid Company = Guid.NewGuid(), Other = Guid.NewGuid(), Plan = Guid.NewGuid();
			public Guid Gtm1 = Guid.NewGuid(), Gtm2 = Guid.NewGuid(), Gtm3 = Guid.NewGuid(), Gtm4 = Guid.NewGuid(), Gtm5 = Guid.NewGuid();
			public Guid Complex = Guid.NewGuid(), Stage = Guid.NewGuid();
			/// <summary>
			/// The balance-unit and SPP codes take random hex suffixes so they cannot match
			/// existing SAP data; the cleanup finds postings by this unit code.
			/// </summary>
			public string Be = "BE-" + Guid.NewGuid().ToString("N").Substring(0, 8), Spp = "SPP-" + Guid.NewGuid().ToString("N");
			/// <summary>
			/// Returns a new array on each read and includes Gtm5, which only the Jalbetix test
			/// fills, so the cleanup removes that well and its footage too.
			/// </summary>
			public Guid[] Gtms => new[] { Gtm1, Gtm2, Gtm3, Gtm4, Gtm5 };
		}

		/// <summary>
		/// Company ДО-С with three works on one cluster: 101 (ЭБ, ГС with ДН-7 code 1) drilled 10.01-05.02.2024, 1500 m in
		/// January and 1000 m in February, a 12-hour accident on 20.01, a supervising contractor, a cemented conductor string and
		/// 1 200 000 of drilling costs on 10.02; 102 (ЗБС) drilling from 01.02; 103 (ЭБ) drilled 10.02-01.03. Work 201 of another
		/// company was drilled in January. Another posting of the company (300 000 on 15.01, ЗБС) is on an SPP element linked
		/// to no well. An approved annual plan of ДО-С holds one ЭБ well of 2000 m drilled 05.01-10.02. The user reads costs.
		/// </summary>
		static void WithRows(Action<Rows> test)
		{
			var r = new Rows();
			// Each flag records whether the fixed-id reference row was missing and inserted here,
			// so the cleanup deletes only rows this run added and leaves any that existed before.
			bool addReason, addSet, addLine;
			using (var ctx = CrsDataHelper.CreateWellsiteContext())
			{
				ctx.Insert(new REF_company { dbid = r.Company, name = "ДО Север", abbrName = "ДО-С" });
				ctx.Insert(new CRS_SapBe { code = r.Be, uidSmbCompany = r.Company });
				// Every seeded well gets the same locality and cluster name; the company short
				// name follows the owner, so work 201 reads as another company's.
				Func<Guid, Guid, string, DrillTypeEnum, int, int?, DateTime, DateTime?, double?, CRS_smb_well> well = (gtm, company, name, type, profile, dn7, begin, end, depth) =>
					new CRS_smb_well
					{
						uidSmbGtm = gtm, uidSmbCompany = company, dzoShortName = company == r.Company ? "ДО-С" : "ДО-Ю", localityName = "Южное",
						clusterName = "12", wellName = name, drillType = (int) type, profileType = profile, dn7CodeActual = dn7,
						drillBeginActual = begin, drillEndActual = end, measuredDepthActual = depth, uidSmbWell = Guid.NewGuid(), uidSmbCluster = Guid.NewGuid(),
					};
				ctx.Insert(well(r.Gtm1, r.Company, "101", DrillTypeEnum.Eb, 0, 1, new DateTime(2024, 1, 10), new DateTime(2024, 2, 5), 2500));
				ctx.Insert(well(r.Gtm2, r.Company, "102", DrillTypeEnum.Zbs, 1, null, new DateTime(2024, 2, 1), null, null));
				ctx.Insert(well(r.Gtm3, r.Company, "103", DrillTypeEnum.Eb, 1, null, new DateTime(2024, 2, 10), new DateTime(2024, 3, 1), 1800));
				ctx.Insert(well(r.Gtm4, r.Other, "201", DrillTypeEnum.Eb, 1, null, new DateTime(2024, 1, 5), new DateTime(2024, 1, 25), 900));
				// Each tuple is (work, month, day, metres). Work 101 gets 1500 in January and 1000
				// in February, summing to its 2500 m measured depth.
				foreach (var p in new[] { Tuple.Create(r.Gtm1, 1, 15, 1500.0), Tuple.Create(r.Gtm1, 2, 2, 1000.0), Tuple.Create(r.Gtm2, 2, 10, 700.0),
					Tuple.Create(r.Gtm3, 2, 20, 1800.0), Tuple.Create(r.Gtm4, 1, 10, 900.0) })
					ctx.Insert(new CRS_smb_well_penetration { uidBaseWork = Guid.NewGuid(), uidSmbGtm = p.Item1, year = 2024, month = p.Item2, day = p.Item3, penetration = p.Item4 });
				ctx.Insert(new CRS_smb_well_contractor
				{
					dbid = Guid.NewGuid(), uidSmbGtm = r.Gtm1, uidContractor = Guid.NewGuid(), uidContractorLine = ref_company_line.супервайзинг, contractorName = "Супервайзер-1",
				});
				ctx.Insert(new CRS_smb_well_stage
				{
					dbid = Guid.NewGuid(), uidSmbGtm = r.Gtm1, uidStageKind = ref_stage_kind.StageNapravlenie, cementContractorName = "Цемент-1",
					casingShoeDepthActual = 50, casingDiameterActual = 0.324,
				});
				// The accident reason has a fixed id shared with other data, so it is inserted
				// only if absent.
				addReason = !ctx.REF_losttime_reason.Any(f => f.dbid == ref_losttime_reason.Аварии);
				if (addReason)
					ctx.Insert(new REF_losttime_reason { dbid = ref_losttime_reason.Аварии, value = "Аварии" });
				addSet = !ctx.TblSapCalculationSet.Any(f => f.dbid == TblSapCalculationSet.Бурение);
				if (addSet)
					ctx.Insert(new TblSapCalculationSet { dbid = TblSapCalculationSet.Бурение, name = "Бурение" });
				addLine = !ctx.REF_company_line.Any(f => f.dbid == ref_company_line.супервайзинг);
				if (addLine)
					ctx.Insert(new REF_company_line { dbid = ref_company_line.супервайзинг, value = "Супервайзинг", abbrValue = "СВ" });
				// The incident reaches work 101 through this chain: the complex's uidWellPhase is
				// Gtm1, the stage hangs on the complex and the incident on the stage.
				ctx.GetTable<wsr_complex>().Insert(() => new wsr_complex { dbid = r.Complex, uidWellPhase = r.Gtm1 });
				ctx.GetTable<wsr_stage>().Insert(() => new wsr_stage { dbid = r.Stage, uidComplex = r.Complex });
				// The incident runs from midnight to noon of one January day, giving the 12 hours
				// the reports show.
				ctx.Insert(new wsr_losttime_incident
				{
					dbid = Guid.NewGuid(), uidStage = r.Stage, uidReason = ref_losttime_reason.Аварии,
					timeBegin = new DateTime(2024, 1, 20), timeEnd = new DateTime(2024, 1, 20, 12, 0, 0),
				});
				// Only this link ties r.Spp to work 101; the second posting's element is r.Spp
				// with "-X" appended, so it has no linked well.
				ctx.Insert(new CRS_sap_spp { dbid = Guid.NewGuid(), uidSmbGtm = r.Gtm1, uidSpp = r.Spp });
				ctx.Insert(new TblSapTransaction
				{
					dbid = Guid.NewGuid(), DzoCode = r.Be, DzoName = "ДО Север", WorkBreakdownStructure = r.Spp, WorkBreakdownStructureName = "Скв 101",
					ContractorName = "Бурсервис", calculatedCategory = TblSapCalculationSet.Бурение, Ammount = 1200000, TransactionDate = new DateTime(2024, 2, 10),
					uidSmbGtm = r.Gtm1, DrillType = (int) DrillTypeEnum.Eb,
				});
				// This posting sets no uidSmbGtm, so the reports must take its company from the
				// balance-unit code and its name from the element.
				ctx.Insert(new TblSapTransaction
				{
					dbid = Guid.NewGuid(), DzoCode = r.Be, DzoName = "ДО Север", WorkBreakdownStructure = r.Spp + "-X", WorkBreakdownStructureName = "Обустройство",
					calculatedCategory = TblSapCalculationSet.Бурение, Ammount = 300000, TransactionDate = new DateTime(2024, 1, 15), DrillType = (int) DrillTypeEnum.Zbs,
				});
				ctx.Insert(new CRS_drill_plan { dbid = r.Plan, planYear = 2024, uidDzo = r.Company, planType = 1, planStatus = 1, planTypeName = "Годовой" });
				// The plan well gets a GTM key of its own, so the footage and cost rows never
				// match it; it is deleted through its plan.
				ctx.Insert(new CRS_drill_plan_well
				{
					dbid = Guid.NewGuid(), uidPlan = r.Plan, uidSmbGtm = Guid.NewGuid(), wellName = "П-1", drillType = (int) DrillTypeEnum.Eb,
					drillBegin = new DateTime(2024, 1, 5), drillEnd = new DateTime(2024, 2, 10), depth = 2000,
				});
			}
			// The user gets the first FinReaders role in the udp database, which is what lets the
			// built reports show costs.
			using (var udp = CrsDataHelper.CreateUdpsysContext())
				udp.Insert(new udp_UserRoles { userName = FinUser, roleName = MidanoRoles.FinReaders[0] });
			// The finally block runs the cleanup even when an assertion in the test body throws.
			try
			{
				test(r);
			}
			finally
			{
				// Children are deleted before their parents: incidents before the stage, the stage
				// before the complex, plan wells before the plan.
				using (var udp = CrsDataHelper.CreateUdpsysContext())
					udp.udp_UserRoles.Where(f => f.userName == FinUser).Delete();
				using (var ctx = CrsDataHelper.CreateWellsiteContext())
				{
					// Copied to a local once, because Gtms builds a new array on each read.
					var gtms = r.Gtms;
					ctx.REF_company.Where(f => f.dbid == r.Company).Delete();
					ctx.CRS_SapBe.Where(f => f.code == r.Be).Delete();
					ctx.CRS_smb_well.Where(f => gtms.Contains(f.uidSmbGtm)).Delete();
					ctx.CRS_smb_well_penetration.Where(f => gtms.Contains(f.uidSmbGtm)).Delete();
					ctx.CRS_smb_well_contractor.Where(f => gtms.Contains(f.uidSmbGtm)).Delete();
					ctx.CRS_smb_well_stage.Where(f => gtms.Contains(f.uidSmbGtm)).Delete();
					if (addReason)
						ctx.REF_losttime_reason.Where(f => f.dbid == ref_losttime_reason.Аварии).Delete();
					if (addSet)
						ctx.TblSapCalculationSet.Where(f => f.dbid == TblSapCalculationSet.Бурение).Delete();
					if (addLine)
						ctx.REF_company_line.Where(f => f.dbid == ref_company_line.супервайзинг).Delete();
					ctx.wsr_losttime_incident.Where(f => f.uidStage == r.Stage).Delete();
					ctx.GetTable<wsr_stage>().Where(f => f.dbid == r.Stage).Delete();
					ctx.GetTable<wsr_complex>().Where(f => f.dbid == r.Complex).Delete();
					ctx.CRS_sap_spp.Where(f => f.uidSmbGtm == r.Gtm1).Delete();
					ctx.CRS_SapTransaction.Where(f => f.DzoCode == r.Be).Delete();
					ctx.CRS_drill_plan_well.Where(f => f.uidPlan == r.Plan).Delete();
					ctx.CRS_drill_plan.Where(f => f.dbid == r.Plan).Delete();
				}
			}
		}

		/// <summary>A cell's text; a cell with no value (or none at all) gives null.</summary>
		static string At(System.Collections.Generic.Dictionary<string, string> cells, string reference)
		{
			// Used where a test expects a cell to be empty, because indexing the dictionary for a
			// cell the sheet lacks would throw.
			string value;
			return cells.TryGetValue(reference, out value) ? value : null;
		}

		/// <summary>
		/// Clears the static map by reflection before building. If the field name changes, GetField
		/// returns null and SetValue throws. The period ends on the last day of February of a leap
		/// year.
		/// </summary>
		static byte[] Build(Guid reportId, Rows r)
		{
			// The SAP balance-unit map is kept for 5 minutes: read it again with this test's code.
			typeof(CrsIntegrationHelper).GetField("_sapBeMap", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
			return CrsReportHelper.CreateCrsReport(new ReportData
			{
				ReportID = reportId, DateFrom = new DateTime(2024, 1, 1), InclusiveDateTo = new DateTime(2024, 2, 29),
				ObjectsType = v_company_structure.company, Objects = new[] { r.Company },
			}, FinUser).Body;
		}

		[Fact]
		public void EtalonReportHasMonthRowsPlanFiguresAndAWellSummary()
		{
			WithRows(r =>
			{
				// Sheet 1 holds one row per work and month, starting at row 3; row 3 is January,
				// rows 4 to 6 are February.
				var body = Build(CrsReportHelper.ЭталонныйОтчет, r);
				string name;

				var data = Xlsx.Cells(body, 1, out name);
				Assert.Equal("Данные", name);
				// January: only 101 works; February: 101, 102, 103. 201 belongs to another company.
				Assert.Equal(new[] { "101", "101", "102", "103" }, new[] { "F3", "F4", "F5", "F6" }.Select(f => data[f]));
				Assert.True(string.IsNullOrEmpty(At(data, "F7")));
				Assert.Equal("январь", data["B3"]);
				Assert.Equal("ГС без пилотного ствола", data["I3"]);
				// W3 is the month's footage: 101's January rows sum to 1500.
				Assert.Equal("1500", data["W3"]);
				// Totals since the drilling began only in the month the drilling ended.
				Assert.True(string.IsNullOrEmpty(At(data, "X3")));
				// X4 is the cumulative footage in the month 101 ended: 1500 plus 1000 gives 2500.
				Assert.Equal("2500", data["X4"]);
				// The accident: 12 h and one incident in January; in February only in the totals.
				Assert.Equal("12", data["BC3"]);
				Assert.Equal("1", data["BO3"]);
				Assert.Equal("0", data["BO4"]);
				Assert.Equal("1", data["BP4"]);
				Assert.Equal("Супервайзер-1", data["AL4"]);
				Assert.Equal("Цемент-1", data["AR4"]);
				Assert.Equal("1200000", data["BJ4"]);
				Assert.Equal(r.Spp, data["BN4"]);
				// The specific downtime per 1000 m is the month's downtime (AB) over its footage (W).
				using (var p = new OfficeOpenXml.ExcelPackage(new System.IO.MemoryStream(body)))
					Assert.Equal("IFERROR(AB3/W3*1000, NA())", p.Workbook.Worksheets[1].Cells["AG3"].Formula);

				// Plan sheets are named by the company abbreviation and drill type; the plan holds
				// one well of 2000 m.
				var plan = Xlsx.Cells(body, 2, out name);
				Assert.Equal("Плановые показатели ДО-С (ЭБ)", name);
				Assert.Equal("1", plan["B9"]);
				Assert.Equal("2000", plan["B13"]);

				// The summary has one row per work, so 101's footage, costs and conductor shoe
				// depth of 50 m all land in row 3.
				var summary = Xlsx.Cells(body, 3, out name);
				Assert.Equal("Свод по скважинам", name);
				Assert.Equal(new[] { "101", "102", "103" }, new[] { "D3", "D4", "D5" }.Select(f => summary[f]));
				Assert.Equal("2500", summary["W3"]);
				Assert.Equal("1200000", summary["BL3"]);
				Assert.Equal("50", summary["BV3"]);
				Assert.Equal("Цемент-1", summary["AR3"]);
			});
		}

		[Fact]
		public void CostItemsListThePostingsOfEachMonthWithTheirWells()
		{
			WithRows(r =>
			{
				string name;
				// The cost-items report has one row per posting; the January posting comes first,
				// so the no-well posting is row 3.
				var cells = Xlsx.Cells(Build(CrsReportHelper.СтатьиЗатратЦерера, r), 1, out name);
				Assert.Equal("Затраты", name);
				// January: the posting on an element with no well: the company from the SAP code, the element's name.
				Assert.Equal("январь", cells["B3"]);
				Assert.Equal("ДО Север", cells["C3"]);
				Assert.Equal("Обустройство", cells["F3"]);
				Assert.Equal("300000", cells["AB3"]);
				// February: the well's posting, in ДН-7.
				Assert.Equal("февраль", cells["B4"]);
				Assert.Equal("101", cells["F4"]);
				Assert.Equal(r.Spp, cells["G4"]);
				Assert.Equal("Бурение", cells["V4"]);
				// X4 is work 101's ДН-7 code, seeded as 1.
				Assert.Equal("1", cells["X4"]);
				Assert.Equal("1200000", cells["AB4"]);
				// Only two postings are seeded, so row 5 is empty.
				Assert.True(string.IsNullOrEmpty(At(cells, "A5")));
			});
		}

		[Fact]
		public void SapExportListsThePostingsAndSumsDn7ByMonthAndDrillType()
		{
			WithRows(r =>
			{
				var body = Build(CrsReportHelper.SapRawData, r);
				string name;
				// The postings sheet starts at row 2: the January posting with no well, then the
				// well's posting.
				var postings = Xlsx.Cells(body, 1, out name);
				Assert.Equal("Проводки", name);
				Assert.Equal("Обустройство", postings["C2"]);
				Assert.True(string.IsNullOrEmpty(At(postings, "X2")));
				Assert.Equal("Скв 101", postings["C3"]);
				Assert.Equal("ДО-С", postings["U3"]);
				Assert.Equal("101", postings["X3"]);
				Assert.Equal("1200000", postings["T3"]);

				// The ДН-7 sheet has a column per month from B and a row per drill type: row 2
				// holds the ЭБ posting of February, row 3 the ЗБС one of January, and empty pairs
				// read 0.
				var dn7 = Xlsx.Cells(body, 2, out name);
				Assert.Equal("ДН-7", name);
				Assert.Equal("январь 2024", dn7["B1"]);
				Assert.Equal("февраль 2024", dn7["C1"]);
				Assert.Equal(new[] { "0", "1200000" }, new[] { "B2", "C2" }.Select(f => dn7[f]));
				Assert.Equal(new[] { "300000", "0" }, new[] { "B3", "C3" }.Select(f => dn7[f]));
			});
		}

		[Fact]
		public void JalbetixReportListsTheWellsFinishedInThePeriodByDrillType()
		{
			WithRows(r =>
			{
				// ПРБ 301 drilled in February only: its year header is one cell.
				using (var ctx = CrsDataHelper.CreateWellsiteContext())
				{
					ctx.Insert(new CRS_smb_well { uidSmbGtm = r.Gtm5, uidSmbCompany = r.Company, wellName = "301", drillType = (int) DrillTypeEnum.Prb,
						drillBeginActual = new DateTime(2024, 2, 3), drillEndActual = new DateTime(2024, 2, 20) });
					ctx.Insert(new CRS_smb_well_penetration { uidBaseWork = Guid.NewGuid(), uidSmbGtm = r.Gtm5, year = 2024, month = 2, day = 10, penetration = 600 });
				}
				// This report is read with NPOI's Xls helper, which also reads .xls files, and
				// gives one sheet per drill type in the order asserted below.
				var sheets = Xls.Sheets(Build(CrsReportHelper.ЕрофеевЦерера, r));
				Assert.Equal(new[] { "ЭБ", "ЗБС", "ПРБ" }, sheets.Keys.ToArray());
				var eb = sheets["ЭБ"];
				// 101 finished on 05.02; 103 on 01.03, the day after the period.
				Assert.Equal("101", eb["E3"]);
				Assert.True(string.IsNullOrEmpty(At(eb, "A4")));
				Assert.Equal("ГС без пилотного ствола", eb["G3"]);
				Assert.Equal("2500", eb["J3"]);
				// The contractor cell joins the name with the abbreviation of its company line in
				// brackets.
				Assert.Equal("Супервайзер-1 (СВ)", eb["L3"]);
				Assert.Equal("Цемент-1 (сервис не указан)", eb["R3"]);
				Assert.Equal("12", eb["V3"]);
				// The year header spans as many month columns as the work has footage months: two
				// for 101, one for 301.
				Assert.Equal("2024 Проходка, м", eb["AC1"]);
				Assert.Equal(new[] { "январь", "февраль" }, new[] { "AC2", "AD2" }.Select(f => eb[f]));
				Assert.Equal(new[] { "1500", "1000" }, new[] { "AC3", "AD3" }.Select(f => eb[f]));
				Assert.Equal("1200000", eb["AE3"]);
				// 102 (ЗБС) is still drilling.
				Assert.True(string.IsNullOrEmpty(At(sheets["ЗБС"], "A3")));
				Assert.Equal(new[] { "301", "2024 Проходка, м", "февраль", "600" }, new[] { "E3", "AC1", "AC2", "AC3" }.Select(f => sheets["ПРБ"][f]));
			});
		}
	}
}
