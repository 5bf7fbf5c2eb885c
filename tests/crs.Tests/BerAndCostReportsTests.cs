/*
 * Builds a small world of wells, plans, incidents and SAP transactions for two companies in the
 * wellsite database, then runs one report per test through CrsReportHelper.CreateCrsReport for
 * March 2024 and checks the workbook it returns: sheet names, cell values, merged ranges and
 * charts. A test first calls AddWells, AddTransactions or both, and then builds its report. Every
 * row goes in through Add, which queues a delete. Dispose runs those deletes newest first, then
 * clears the cached SAP balance-unit map and closes the context. The "db" collection keeps these
 * tests from running alongside the collection's other tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using crs.Api;
using crs.Helpers;
using crs.reports;
using Crs.Db;
using Crs.Db.Integration.Smb;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using LinqToDB;
using Xunit;
using C = DocumentFormat.OpenXml.Drawing.Charts;
using Xdr = DocumentFormat.OpenXml.Drawing.Spreadsheet;

namespace crs.Tests
{
	/// <summary>БЭР-1, БЭР-2, БЭР-4, Итоги кап. вложений, Штрафы и претензии, Динамика начислений for March 2024.</summary>
	[Collection("db")]
	public class BerAndCostReportsTests : IDisposable
	{
		/// <summary>
		/// Each company id is also the id of its operator (AddWells inserts both with the same
		/// dbid), so a well work's uidOperator names its company directly.
		/// </summary>
		static readonly Guid Khantos = company.PeldaniaХантос, Nng = company.PeldaniaRenvanex;
		/// <summary>
		/// Inserts and cleanup deletes both go through this one context, so it stays open until
		/// Dispose has run every delete.
		/// </summary>
		readonly CrsContext _ctx = CrsDataHelper.CreateWellsiteContext();
		/// <summary>
		/// Holds one delete per inserted row, in insertion order.
		/// </summary>
		readonly List<Action> _cleanUp = new List<Action>();
		/// <summary>
		/// GTM ids of wells 101, 102 and 201, set by AddWells. They stay Guid.Empty when a test
		/// calls only AddTransactions, which checks _g1 before linking an SPP element.
		/// </summary>
		Guid _g1, _g2, _g3;

		/// <summary>
		/// Returns the row it inserted, so a caller can take its dbid in the same expression.
		/// </summary>
		T Add<T>(T row) where T : class
		{
			_ctx.Insert(row);
			_cleanUp.Add(() => _ctx.Delete(row));
			return row;
		}

		public void Dispose()
		{
			// Reversing the list deletes dependent rows (penetrations, well records, plan wells)
			// before the wells, clusters, companies and plans they point to.
			_cleanUp.Reverse();
			_cleanUp.ForEach(f => f());
			// Cleared after the deletes as well, so the next test never reads this test's balance
			// units from the cache.
			ForgetSapBeMap();
			_ctx.Dispose();
		}

		/// <summary>The SAP balance units are read once per 5 minutes: forget them after inserting ours.</summary>
		static void ForgetSapBeMap() => typeof(CrsIntegrationHelper).GetField("_sapBeMap", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);

		/// <summary>
		/// Period 1–31 March 2024, with both companies as company-level objects; the user is
		/// "tester". The tests check only the workbook bytes in Body.
		/// </summary>
		static byte[] Build(Guid reportId) => CrsReportHelper.CreateCrsReport(new ReportData
		{
			ReportID = reportId, DateFrom = new DateTime(2024, 3, 1), InclusiveDateTo = new DateTime(2024, 3, 31),
			ObjectsType = v_company_structure.company, Objects = new[] { Khantos, Nng },
		}, "tester").Body;

		/// <summary>
		/// Two companies (their operators have the same ids). Хантос: 101 (ЭБ, БурСервис, 500 m in February and 800 m in March,
		/// finished 10.03) and 102 (ПРБ, ННС, Бурение-Север, 1200 m, finished 25.03) on cluster К-1 of Южное, 103 finished in April
		/// and a plan well of 3000 m in March; ННГ: 201 (ЭБ, 1500 m and 100 m re-drilled, finished 20.03) and 202 (water supply,
		/// 300 m, finished 15.03) on К-2 of Северное.
		/// </summary>
		void AddWells()
		{
			// Each company gets a REF_company named with a fixed prefix before its short name, and
			// a REF_operator with the same id.
			foreach (var dzo in new[] { System.Tuple.Create(Khantos, "Хантос"), System.Tuple.Create(Nng, "ННГ") })
			{
				Add(new REF_company { dbid = dzo.Item1, name = "PELDEREN-" + dzo.Item2, abbrName = dzo.Item2 });
				Add(new REF_operator { dbid = dzo.Item1, uidCompany = dzo.Item1 });
			}
			var south = Add(new REF_locality { dbid = Guid.NewGuid(), name = "Южное" });
			var north = Add(new REF_locality { dbid = Guid.NewGuid(), name = "Северное" });
			var k1 = Add(new REF_well_cluster { dbid = Guid.NewGuid(), uidLocality = south.dbid, name = "К-1" });
			var k2 = Add(new REF_well_cluster { dbid = Guid.NewGuid(), uidLocality = north.dbid, name = "К-2" });

			// Inserts the well, a well work whose id serves as the GTM id, and its CRS_smb_well
			// record. Each value of marchAprilRedrill becomes a penetration on day 10: index 1
			// falls in April and every other index in March, and index 2 gets a non-empty
			// drillReason (re-drilled). Zero values are skipped. Example: 201 with (1500, 0, 100)
			// gives 1500 m in March, nothing in April and 100 m re-drilled in March.
			Guid Well(Guid dzo, REF_well_cluster cluster, string name, DrillTypeEnum type, int profile, string drillCompany, DateTime begin, DateTime end, params double[] marchAprilRedrill)
			{
				var well = Add(new REF_well { dbid = Guid.NewGuid(), uidCluster = cluster.dbid, name = name });
				var gtm = Add(new wsr_well_work { dbid = Guid.NewGuid(), uidWell = well.dbid, uidOperator = dzo }).dbid;
				Add(new CRS_smb_well
				{
					uidSmbGtm = gtm, uidSmbCompany = dzo, dzoShortName = dzo == Khantos ? "Хантос" : "ННГ", uidSmbLocality = cluster.uidLocality,
					uidSmbCluster = cluster.dbid, uidSmbWell = well.dbid, localityName = cluster.uidLocality == south.dbid ? "Южное" : "Северное",
					clusterName = cluster.name, wellName = name, drillType = (int) type, profileType = profile, drillBeginActual = begin,
					drillEndActual = end, drillCompany = drillCompany,
				});
				for (var i = 0; i < marchAprilRedrill.Length; i++)
					if (marchAprilRedrill[i] > 0)
						Add(new CRS_smb_well_penetration
						{
							uidBaseWork = Guid.NewGuid(), recVersion = Guid.NewGuid(), uidSmbGtm = gtm, year = 2024, month = i == 1 ? 4 : 3, day = 10,
							penetration = marchAprilRedrill[i], drillReason = i == 2 ? Guid.NewGuid() : Guid.Empty,
						});
				return gtm;
			}

			// Well 101's February 500 m is added on its own, with month 2, so it lies outside the
			// March period.
			_g1 = Well(Khantos, k1, "101", DrillTypeEnum.Eb, 0, "БурСервис", new DateTime(2024, 2, 20), new DateTime(2024, 3, 10), 800);
			Add(new CRS_smb_well_penetration { uidBaseWork = Guid.NewGuid(), recVersion = Guid.NewGuid(), uidSmbGtm = _g1, year = 2024, month = 2, day = 25, penetration = 500 });
			_g2 = Well(Khantos, k1, "102", DrillTypeEnum.Prb, 1, "Бурение-Север", new DateTime(2024, 3, 5), new DateTime(2024, 3, 25), 1200);
			// Well 103 drills only 400 m, in April, and finishes on 2 April, so it stays out of
			// March's finished wells.
			Well(Khantos, k1, "103", DrillTypeEnum.Eb, 0, "БурСервис", new DateTime(2024, 3, 25), new DateTime(2024, 4, 2), 0, 400);
			_g3 = Well(Nng, k2, "201", DrillTypeEnum.Eb, 0, "БурСервис", new DateTime(2024, 3, 1), new DateTime(2024, 3, 20), 1500, 0, 100);
			Well(Nng, k2, "202", DrillTypeEnum.WaterSupply, 0, "БурСервис", new DateTime(2024, 3, 5), new DateTime(2024, 3, 15), 300);

			// The first company's 2024 plan (planType 0, planStatus 1). Its one well plans 3000 m
			// across March on К-1, the plan figure of БЭР-1.
			var plan = Add(new CRS_drill_plan { dbid = Guid.NewGuid(), planYear = 2024, uidDzo = Khantos, planType = 0, planStatus = 1 });
			Add(new CRS_drill_plan_well
			{
				dbid = Guid.NewGuid(), uidPlan = plan.dbid, uidSmbGtm = Guid.NewGuid(), uidDrillWell = Guid.NewGuid(), uidSmbCluster = k1.dbid,
				depth = 3000, drillBegin = new DateTime(2024, 3, 1), drillEnd = new DateTime(2024, 3, 31), drillCompany = "БурСервис",
			});
		}

		/// <summary>
		/// SAP transactions of the balance units of both companies (amount, sub-set, SPP, charge and act dates): drilling
		/// contractors of ЭБ and ЗБС, cementing, one in April; 101 is linked to its SPP element.
		/// </summary>
		void AddTransactions(string be1, string be2)
		{
			// The balance-unit codes come from the caller, so each test uses its own codes.
			Add(new CRS_SapBe { code = be1, uidSmbCompany = Khantos });
			Add(new CRS_SapBe { code = be2, uidSmbCompany = Nng });
			// Cleared after the insert so that the report reads the new codes rather than a cached
			// map.
			ForgetSapBeMap();
			// Category tree: Бурение with two children. Every transaction names Бурение as its
			// category and one of the children as its sub-category.
			Add(new TblSapCalculationSet { dbid = TblSapCalculationSet.Бурение, name = "Бурение" });
			Add(new TblSapCalculationSet { dbid = TblSapCalculationSet.БурениеПодрядчикПоБурению, uidParent = TblSapCalculationSet.Бурение, name = "Подрядчик по бурению" });
			Add(new TblSapCalculationSet { dbid = TblSapCalculationSet.БурениеЦементирование, uidParent = TblSapCalculationSet.Бурение, name = "Цементирование" });
			// SPP element of well 101. It is linked to the GTM only when AddWells has already set
			// _g1.
			var spp = be1 + "-ЭБ-1";
			if (_g1 != Guid.Empty)
				Add(new CRS_sap_spp { dbid = Guid.NewGuid(), uidSmbGtm = _g1, uidSpp = spp });

			// Charge and act dates may be null. Ammount is the column name as the table spells it.
			void Transaction(string be, string wbs, string contractor, string contract, Guid sub, decimal amount, DateTime date, DateTime? charge, DateTime? act) =>
				Add(new TblSapTransaction
				{
					dbid = Guid.NewGuid(), DzoCode = be, WorkBreakdownStructure = wbs, ContractorName = contractor, InternalContract = contract,
					calculatedCategory = TblSapCalculationSet.Бурение, calculatedSubCategory = sub, Ammount = amount, TransactionDate = date,
					ChargeDate = charge, ActDate = act,
				});

			// March transactions: the first company's SPP charge of 15 March; the second company's
			// charge of 20 January; an uncharged side-track (ЗБС) charge; and cementing charged on
			// 10 February with an act of 5 April.
			Transaction(be1, spp, "БурСервис", "Д-17", TblSapCalculationSet.БурениеПодрядчикПоБурению, 1500000, new DateTime(2024, 3, 10), new DateTime(2024, 3, 15), null);
			Transaction(be2, be2 + "-ЭБ-2", "Бурение-Север", "Д-18", TblSapCalculationSet.БурениеПодрядчикПоБурению, 2500000, new DateTime(2024, 3, 12), new DateTime(2024, 1, 20), null);
			Transaction(be1, be1 + "-ЗБС-1", "БурСервис", "Д-17", TblSapCalculationSet.БурениеПодрядчикПоБурению, 700000, new DateTime(2024, 3, 14), null, null);
			Transaction(be2, be2 + "-ЭБ-2", "Цементсервис", "Д-19", TblSapCalculationSet.БурениеЦементирование, 300000, new DateTime(2024, 3, 16), new DateTime(2024, 2, 10), new DateTime(2024, 4, 5));
			// April: out of the cost period; charged on 1 March but confirmed by the act of 20 March.
			Transaction(be1, spp, "БурСервис", "Д-17", TblSapCalculationSet.БурениеПодрядчикПоБурению, 999000, new DateTime(2024, 4, 2), new DateTime(2024, 3, 1), new DateTime(2024, 3, 20));
			// Charged last year and charged after the report date.
			Transaction(be1, spp, "БурСервис", "Д-17", TblSapCalculationSet.БурениеПодрядчикПоБурению, 11000, new DateTime(2023, 12, 20), new DateTime(2023, 12, 20), null);
			// A transaction dated 3 April and charged on 2 April, after the report date.
			Transaction(be2, be2 + "-ЭБ-2", "Бурение-Север", "Д-18", TblSapCalculationSet.БурениеПодрядчикПоБурению, 12000, new DateTime(2024, 4, 3), new DateTime(2024, 4, 2), null);
		}

		/// <summary>
		/// Maps each sheet name to its non-empty cells, keyed like "C4". Sheets are passed to
		/// Xlsx.Cells by 1-based position, matching the workbook's sheet order.
		/// </summary>
		static Dictionary<string, Dictionary<string, string>> Sheets(byte[] body)
		{
			using (var doc = SpreadsheetDocument.Open(new MemoryStream(body), false))
				return Enumerable.Range(1, doc.WorkbookPart.Workbook.Sheets.Count()).ToDictionary(
					i => doc.WorkbookPart.Workbook.Sheets.Elements<Sheet>().ElementAt(i - 1).Name.Value,
					i => Xlsx.Cells(body, i, out _).Where(f => f.Value != null).ToDictionary(f => f.Key, f => f.Value));
		}

		/// <summary>The column whose cell in the row holds the header.</summary>
		static string Col(Dictionary<string, string> cells, int row, string header) =>
			cells.Single(f => f.Value == header && Regex.IsMatch(f.Key, "^[A-Z]+" + row + "$")).Key.TrimEnd("0123456789".ToCharArray());

		[Fact]
		public void Ber1WritesEffectiveFootageOfPlanAndFactInThousandsPerCompanyAndContractor()
		{
			// The test leaves out AddTransactions, because БЭР-1 is checked only on footage.
			AddWells();
			var sheets = Sheets(Build(CrsReportHelper.RefactБэр1));
			// One summary sheet plus one sheet per company, compared sorted because the test
			// asserts no sheet order.
			Assert.Equal(new[] { "БЭР-1", "Хантос", "ННГ" }.OrderBy(f => f), sheets.Keys.OrderBy(f => f));

			var s = sheets["БЭР-1"];
			// Company columns are found by their headers in row 3, with no fixed letters. Col
			// requires each header exactly once in that row. With header cell F3 it returns "F";
			// the anchored pattern keeps F13 from matching row 3.
			string kh = Col(s, 3, "Хантос"), nng = Col(s, 3, "ННГ");
			// Plan ГС 3000 m, fact ГС 800 m (February's 500 m are out), ПРБ 1200 m; the re-drilled 100 m of 201 are not effective.
			Assert.Equal(new[] { "3", "0.8", "0.8", "1.2" }, new[] { 5, 6, 7, 10 }.Select(r => s[kh + r]));
			// Second company: 201's 1500 m shows as 1.5. Its re-drilled 100 m and well 202's 300 m
			// add nothing to these rows.
			Assert.Equal(new[] { "0", "1.5", "1.5", "0" }, new[] { 5, 6, 7, 10 }.Select(r => s[nng + r]));
			Assert.Equal("Итого:", s["D3"]);

			var k = sheets["Хантос"];
			// The per-company sheet splits the same figures by contractor: 101's contractor
			// carries the plan's 3000 m and the fact's 800 m, while 102's 1200 m (ПРБ) sits under
			// its own contractor in row 10.
			Assert.Equal(new[] { "3", "0.8", "0" }, new[] { 5, 6, 10 }.Select(r => k[Col(k, 3, "БурСервис") + r]));
			Assert.Equal("1.2", k[Col(k, 3, "Бурение-Север") + "10"]);
		}

		[Fact]
		public void Ber2CountsWellsFinishedInTheMonthByLicenceAndContractor()
		{
			AddWells();
			// The raw bytes are kept because Xlsx.Merges reads the merges from the file itself.
			var body = Build(CrsReportHelper.RefactБэр2);
			var sheets = Sheets(body);
			var s = sheets["БЭР-2"];
			// The four header rows of each contractor and total column are merged.
			Assert.Equal(new[] { "C4:C7", "D4:D7", "C18:C21", "D18:D21", "E18:E21" }, Xlsx.Merges(body, "БЭР-2"));
			// Blocks of 14 rows sorted by company: ННГ (one contractor) from row 4, Хантос from row 18; 103 finished in April.
			Assert.Equal(new[] { "БурСервис", "ННГ", "1", "1600", "1", "300" }, new[] { "C4", "D4", "C9", "C11", "C14", "C15" }.Select(f => s[f]));
			Assert.Equal("Хантос", s["E18"]);
			Assert.Equal(new[] { "1", "1" }, new[] { "C23", "D23" }.Select(f => s[f]));
			// Sorted because the order of the contractor columns is not fixed. 1300 is 101's whole
			// depth (500 + 800), so a finished well counts its February footage too. Likewise 1600
			// above is 201's 1500 + 100.
			Assert.Equal(new[] { "1300", "1200" }, new[] { "C25", "D25" }.Select(f => s[f]).OrderByDescending(f => f));

			var t = sheets["Свод"];
			Assert.Equal(new[] { "ННГ", "1", "1600", "1", "300" }, Enumerable.Range(4, 5).Select(r => t["D" + r]));
			// 2 wells and 2500 m is 101 plus 102 (1300 + 1200).
			Assert.Equal(new[] { "Хантос", "2", "2500", "0", "0", "1", "1300" }, Enumerable.Range(4, 7).Select(r => t["E" + r]));
		}

		[Fact]
		public void Ber4HeadsASheetPerCompanyWithItsDrillingContractors()
		{
			AddWells();
			var sheets = Sheets(Build(CrsReportHelper.RefactБэр4));
			var s = sheets["БЭР-4"];
			// Company columns in either order; D8 holds the group total.
			Assert.Equal(new[] { "ННГ", "Хантос" }, new[] { s["B8"], s["C8"] }.OrderBy(f => f));
			Assert.Equal("ИТОГО ПАО \"Северный Альянс\"", s["D8"]);
			Assert.Equal(new[] { "БурСервис", "Бурение-Север" }.OrderBy(f => f), new[] { sheets["Хантос"]["B8"], sheets["Хантос"]["C8"] }.OrderBy(f => f));
			// The second company has one contractor, so C8 holds a fixed header for drilling
			// crews.
			Assert.Equal(new[] { "БурСервис", "Бригады бурения" }, new[] { sheets["ННГ"]["B8"], sheets["ННГ"]["C8"] });
			Assert.StartsWith("Учет скважин по балансу буровых предприятий по ННГ за Март 2024", sheets["ННГ"]["A6"]);
		}

		[Fact]
		public void CapitalInvestmentsSumContractorCostsOfTheMonthByServiceAndKeepTheChartsOfCompaniesWithCosts()
		{
			// This test needs no wells; only 101's SPP link is skipped.
			AddTransactions("T11-1", "T11-2");
			// An exploration (ПРБ) cost of 400 thousand for the second company, with no charge or
			// act date.
			Add(new TblSapTransaction
			{
				dbid = Guid.NewGuid(), DzoCode = "T11-2", WorkBreakdownStructure = "T11-2-ПРБ-3", ContractorName = "Геосервис", InternalContract = "Д-20",
				calculatedCategory = TblSapCalculationSet.Бурение, calculatedSubCategory = TblSapCalculationSet.БурениеПодрядчикПоБурению, Ammount = 400000,
				TransactionDate = new DateTime(2024, 3, 18),
			});
			var body = Build(CrsReportHelper.ИтогиКапВложений);
			var sheets = Sheets(body);
			var drill = sheets["Бурение"];
			// ЭБ: Хантос 1 500 (the April 999 is out), ННГ 2 500 thousand; ЗБС: Хантос 700.
			Assert.Equal(new[] { "1", "Valdefen", "БурСервис", "1500", "2", "ННГ", "Бурение-Север", "2500" },
				new[] { "N3", "O3", "P3", "R3", "N4", "O4", "P4", "R4" }.Select(f => drill[f]));
			// The ЭБ total is 1500 + 2500 = 4000 thousand; X3 holds the side-track's 700.
			Assert.Equal(new[] { "ИТОГО", "4000", "700" }, new[] { "O6", "R6", "X3" }.Select(f => drill[f]));
			// ПРБ: ННГ 400 under the exploration block (Z:AD), side-track rows under their own (T:X) alone.
			Assert.Equal(new[] { "БурСервис", "Геосервис", "400" }, new[] { "V3", "AB3", "AD3" }.Select(f => drill[f]));
			Assert.Equal(new[] { "ННГ", "Цементсервис", "300" }, new[] { "H3", "I3", "K3" }.Select(f => sheets["Цементирование"][f]));

			using (var doc = SpreadsheetDocument.Open(new MemoryStream(body), false))
			{
				// Worksheet parts in sheet order, so parts[0] is Бурение and parts[2] is
				// Цементирование, as the series formulas show.
				var parts = doc.WorkbookPart.Workbook.Sheets.Elements<Sheet>().Select(f => (WorksheetPart) doc.WorkbookPart.GetPartById(f.Id)).ToArray();
				string[] Names(WorksheetPart p) => p.DrawingsPart.WorksheetDrawing.Descendants<Xdr.NonVisualDrawingProperties>().Select(f => f.Name.Value).ToArray();
				string Series(WorksheetPart p, string chart) => p.DrawingsPart.WorksheetDrawing.Elements<Xdr.TwoCellAnchor>()
					.Where(a => a.Descendants<Xdr.NonVisualDrawingProperties>().First().Name == chart)
					.Select(a => ((ChartPart) p.DrawingsPart.GetPartById(a.Descendants<C.ChartReference>().First().Id)).ChartSpace.Descendants<C.Values>().Single().InnerText)
					.Single();
				// The charts of the four companies without costs are gone; the second company's charts are "2", "12", "22".
				Assert.Equal(new[] { "1", "2", "11", "12", "21", "22" }, Names(parts[1]));
				// The single-cell series range points at the one cementing row.
				Assert.Equal("'Цементирование'!$K$3:$K$3", Series(parts[2], "2"));
				Assert.Equal("'Бурение'!$R$8:$R$9", Series(parts[0], "Drill"));
			}
		}

		[Fact]
		public void ClaimsListTheMonthsIncidentsByFieldAndWell()
		{
			AddWells();
			// Two incident reasons; an index of 0 or 1 in Incident picks one.
			var reasons = new[] { "Прихват", "Поглощение" }.Select(f => Add(new REF_losttime_reason { dbid = Guid.NewGuid(), value = f }).dbid).ToArray();
			// Complex, stage and incident share one new id and chain up to the GTM. Each incident
			// lasts four hours.
			void Incident(Guid gtm, int reason, DateTime begin)
			{
				var id = Guid.NewGuid();
				Add(new wsr_complex { dbid = id, uidWellPhase = gtm });
				Add(new wsr_stage { dbid = id, uidComplex = id });
				Add(new wsr_losttime_incident { dbid = id, uidStage = id, uidReason = reasons[reason], timeBegin = begin, timeEnd = begin.AddHours(4) });
			}
			Incident(_g1, 1, new DateTime(2024, 3, 12));
			Incident(_g1, 0, new DateTime(2024, 3, 5));
			Incident(_g2, 0, new DateTime(2024, 3, 20));
			Incident(_g3, 1, new DateTime(2024, 3, 8));
			// This April incident lies outside the month and must not be listed.
			Incident(_g1, 0, new DateTime(2024, 4, 2));

			var sheets = Sheets(Build(CrsReportHelper.ШтрафыПретензии));
			var s = sheets["Претензии -март- -2024"];
			Assert.Equal("Март", s["K1"]);
			// One block per field: Южное has three incidents on two wells (in no set order), each well's in time order.
			var r = int.Parse(s.Single(f => f.Value == "Южное").Key.Substring(1));
			Assert.Equal("К-1", s["C" + r]);
			// Both wells of К-1 make one cluster group: the cluster is named once.
			Assert.Equal(1, new[] { r, r + 1, r + 2 }.Count(i => s.TryGetValue("C" + i, out var c) && c == "К-1"));
			// Finds the row of a well among the block's three rows. Its incidents follow on the
			// next rows in time order, so 5 March comes before 12 March.
			int WellRow(string well) => new[] { r, r + 1, r + 2 }.Single(i => s.TryGetValue("D" + i, out var d) && d == well);
			Assert.Equal(new[] { "Прихват", "Поглощение" }, new[] { s["E" + WellRow("101")], s["E" + (WellRow("101") + 1)] });
			Assert.Equal("Прихват", s["E" + WellRow("102")]);
			var n = int.Parse(s.Single(f => f.Value == "Северное").Key.Substring(1));
			Assert.Equal(new[] { "201", "Поглощение" }, new[] { "D" + n, "E" + n }.Select(f => s[f]));
			// Four March incidents in column E, besides E7; the April one is absent.
			Assert.Equal(4, s.Count(f => f.Key.StartsWith("E") && f.Key != "E7"));
			// Fields are numbered 1 and 2 in the order their blocks appear.
			Assert.Equal(new[] { "1", "2" }, new[] { s["A" + Math.Min(r, n)], s["A" + Math.Max(r, n)] });
		}

		[Fact]
		public void AccrualsListTheDocumentsChargedThisYearAndNotConfirmedByTheDate()
		{
			AddWells();
			AddTransactions("T11-3", "T11-4");
			var sheets = Sheets(Build(CrsReportHelper.ДинамикаНачислений));
			// One sheet per company, named with the company's full name and the month. Ordering by
			// length makes the test independent of sheet order.
			Assert.Equal(new[] { "PELDEREN-Хантос Март", "PELDEREN-ННГ Март" }, sheets.Keys.OrderByDescending(f => f.Length));

			// Хантос: only the document of 15 March (confirmed, last year's and uncharged ones are out), on well 101.
			var k = sheets["PELDEREN-Хантос Март"];
			Assert.Equal(new[] { "1", "Бурение\nПодрядчик по бурению", "БурСервис", "Д-17", "Южное", "101", "1500000", "Итого:" },
				new[] { "A7", "B7", "C7", "D7", "E7", "G7", "H7", "B8" }.Select(f => k[f]));
			// No second document row follows the total line.
			Assert.False(k.ContainsKey("A9"));
			// ННГ: the cementing act of 5 April is after the date, the document charged on 2 April is out.
			var n = sheets["PELDEREN-ННГ Март"];
			// The cementing act of 5 April is after the report date, so the document is still
			// unconfirmed and listed.
			Assert.Equal(new[] { "2500000", "300000", "Цементсервис" }, new[] { "H7", "H9", "C9" }.Select(f => n[f]));
			// Exactly two documents for the second company; the one charged on 2 April is
			// excluded.
			Assert.False(n.ContainsKey("A11"));
		}
	}
}
