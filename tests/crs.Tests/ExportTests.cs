/*
 * Runs CRS exports and checks the workbooks they produce. Some go through Program.Main with
 * command-line arguments, writing to a temporary file; others call CrsReportHelper directly.
 * Results are read back with Xls.Sheets, or with the OpenXml SDK for chart series. Tests that need
 * database rows insert them first and delete them in a finally block. WithCardRows shares one
 * well, contractor and transaction set between the two card tests through the static ids. Json
 * writes export input to a temporary file that is passed as an argument.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using crs.Api;
using crs.Helpers;
using crs.reports;
using Crs.Db;
using DocumentFormat.OpenXml.Packaging;
using LinqToDB;
using Newtonsoft.Json;
using Xunit;
using C = DocumentFormat.OpenXml.Drawing.Charts;

namespace crs.Tests
{
	/// <summary>The exports of CrsReportHelper, run as crs.exe runs them.</summary>
	[Collection("db")]
	public class ExportTests
	{
		/// <summary>
		/// These static ids keep the same values for every test in a run. Both card tests insert
		/// rows under them, so each test's cleanup has to finish before the other test starts.
		/// </summary>
		static readonly Guid Contractor = Guid.NewGuid(), Gtm = Guid.NewGuid(), Drilling = Guid.NewGuid(), Bits = Guid.NewGuid();

		/// <summary>
		/// Each null argument is replaced by a new temporary file's path, which the export writes
		/// to. The method asserts an exit code of 0 and returns that path. For example,
		/// Run("agreements", json, null) passes the output path as the second argument.
		/// </summary>
		static string Run(params string[] args)
		{
			var outFile = Path.GetTempFileName();
			Assert.Equal(0, Program.Main(args.Select(f => f ?? outFile).ToArray()));
			return outFile;
		}

		static string Json(object value)
		{
			var file = Path.GetTempFileName();
			File.WriteAllText(file, JsonConvert.SerializeObject(value));
			return file;
		}

		/// <summary>
		/// Xls.Sheets writes numeric cells invariantly, and dates are stored as OLE automation
		/// dates. So an expected date is that number's text: Oa(2024, 2, 1) is "45323".
		/// </summary>
		static string Oa(int y, int m, int d) => new DateTime(y, m, d).ToOADate().ToString(System.Globalization.CultureInfo.InvariantCulture);

		/// <summary>
		/// A well (ГТМ) with a 12-hour NPV incident and its SPP element; the contractor's SAP vendor code; two
		/// transactions on the well (150 000 for bits in February, 350 000 for drilling in March) and one on an
		/// element linked to no well.
		/// </summary>
		static void WithCardRows(Action test)
		{
			Guid cluster = Guid.NewGuid(), well = Guid.NewGuid(), complex = Guid.NewGuid(), stage = Guid.NewGuid();
			// The vendor code is derived from Gtm, so transactions carrying it reach the
			// Contractor company through CRS_SapVendor. Cleanup also finds them by this code.
			var code = "V" + Gtm.ToString("N").Substring(0, 8);
			var spp = "SPP-" + Gtm;
			// February transactions get the Долота subcategory under Бурение, and others only the
			// category. Each one is dated the 10th of its month.
			Func<decimal, int, string, TblSapTransaction> tr = (sum, month, wbs) => new TblSapTransaction
			{
				dbid = Guid.NewGuid(), WorkBreakdownStructure = wbs, Contractor = code, ContractorName = "Бурсервис", InternalContract = "Д-17",
				calculatedCategory = Drilling, calculatedSubCategory = month == 2 ? Bits : (Guid?)null, Ammount = sum, TransactionDate = new DateTime(2024, month, 10),
			};
			using (var ctx = CrsDataHelper.CreateWellsiteContext())
			{
				ctx.Insert(new REF_company { dbid = Contractor, name = "ООО Бурсервис", abbrName = "БС" });
				ctx.Insert(new REF_well_cluster { dbid = cluster, uidLocality = Guid.NewGuid() });
				ctx.Insert(new REF_well { dbid = well, uidCluster = cluster });
				ctx.Insert(new wsr_well_work { dbid = Gtm, uidWell = well });
				ctx.Insert(new CRS_smb_well
				{
					uidSmbGtm = Gtm, localityName = "Северное", clusterName = "К-5", wellName = "1201", drillRig = "БУ-3000",
					drillBeginActual = new DateTime(2024, 2, 1), drillEndActual = new DateTime(2024, 2, 21), measuredDepthActual = 2500,
				});
				ctx.Insert(new CRS_sap_spp { dbid = Guid.NewGuid(), uidSmbGtm = Gtm, uidSpp = spp });
				ctx.Insert(new TblSapCalculationSet { dbid = Drilling, name = "Бурение" });
				ctx.Insert(new TblSapCalculationSet { dbid = Bits, uidParent = Drilling, name = "Долота", isMto = true });
				ctx.Insert(new CRS_SapVendor { code = code, uidSmbCompany = Contractor });
				ctx.Insert(tr(150000, 2, spp));
				ctx.Insert(tr(350000, 3, spp));
				// This WBS has no CRS_sap_spp row, so the 999 transaction is tied to no well.
				ctx.Insert(tr(999, 2, spp + "-unlinked"));
				ctx.Insert(new wsr_complex { dbid = complex, uidWellPhase = Gtm });
				ctx.Insert(new wsr_stage { dbid = stage, uidComplex = complex });
				// 08:00–20:00 is 12 hours, which the НПВ sheet shows in D2.
				ctx.Insert(new wsr_losttime_incident
				{
					dbid = Guid.NewGuid(), uidStage = stage, uidReason = Guid.NewGuid(),
					timeBegin = new DateTime(2024, 2, 5, 8, 0, 0), timeEnd = new DateTime(2024, 2, 5, 20, 0, 0),
				});
			}
			try
			{
				test();
			}
			finally
			{
				using (var ctx = CrsDataHelper.CreateWellsiteContext())
				{
					ctx.REF_company.Where(f => f.dbid == Contractor).Delete();
					ctx.GetTable<REF_well_cluster>().Where(f => f.dbid == cluster).Delete();
					ctx.GetTable<REF_well>().Where(f => f.dbid == well).Delete();
					ctx.wsr_well_work.Where(f => f.dbid == Gtm).Delete();
					ctx.CRS_smb_well.Where(f => f.uidSmbGtm == Gtm).Delete();
					ctx.CRS_sap_spp.Where(f => f.uidSmbGtm == Gtm).Delete();
					ctx.TblSapCalculationSet.Where(f => f.dbid == Drilling || f.dbid == Bits).Delete();
					ctx.CRS_SapVendor.Where(f => f.code == code).Delete();
					ctx.CRS_SapTransaction.Where(f => f.Contractor == code).Delete();
					ctx.GetTable<wsr_complex>().Where(f => f.dbid == complex).Delete();
					ctx.GetTable<wsr_stage>().Where(f => f.dbid == stage).Delete();
					ctx.wsr_losttime_incident.Where(f => f.uidStage == stage).Delete();
				}
			}
		}

		[Fact]
		public void WellCardShowsTheWellItsCostsTransactionsAndNpv()
		{
			WithCardRows(() =>
			{
				var book = Xls.Sheets(File.ReadAllBytes(Run("well-card", Gtm.ToString(), null, "tester")));
				Assert.Equal(new[] { "Сводка", "Договоры", "Затраты", "Проводки", "ПСД", "РД", "ЭДС", "НПВ" }, book.Keys);
				var summary = book["Сводка"];
				Assert.Equal("1201", summary["B3"]);
				Assert.Equal(Oa(2024, 2, 1), summary["B4"]);
				Assert.Equal(new[] { "Бурение", "БС" }, new[] { summary["F1"], summary["G1"] });
				// (150 000 + 350 000) / 1000 = 500 thousand roubles, without the unlinked 999.
				Assert.Equal(new[] { "Затраты, тыс. руб.", "500" }, new[] { summary["A18"], summary["B18"] });
				// The transaction on an element linked to no well is left out.
				var transactions = book["Проводки"];
				// The transactions come in no set order.
				var rowOf = new[] { 2, 3 }.ToDictionary(r => transactions["C" + r]);
				Assert.Equal(new[] { "150000", "350000" }, rowOf.Keys.OrderBy(f => f));
				Assert.Equal("Долота", transactions["B" + rowOf["150000"]]);
				Assert.False(transactions.ContainsKey("C4"));
				Assert.Equal("12", book["НПВ"]["D2"]);
			});
		}

		[Fact]
		public void ContractorCardCountsOnlyTheTransactionsOfThePeriod()
		{
			WithCardRows(() =>
			{
				// A February 2024 period: only the 150 000 transaction falls in it. That gives 150
				// thousand in B2, and no F3 row for the March transaction.
				var book = Xls.Sheets(File.ReadAllBytes(Run("contractor-card", Contractor.ToString(), "2024-02-01", "2024-02-29", null, "tester")));
				Assert.Equal(new[] { "Бурение ЭБ", "ЭБ Бурение НПВ", "ЭБ Бурение Оборудование", "Договоры", "Договоры2", "Проводки", "Затраты", "Затраты по скважинам" },
					book.Keys);
				Assert.Equal(new[] { "Затраты, тыс. руб.", "150" }, new[] { book["Бурение ЭБ"]["A2"], book["Бурение ЭБ"]["B2"] });
				Assert.Equal(new[] { "1201", "Бурение", "Долота", "150000" },
					new[] { "C2", "D2", "E2", "F2" }.Select(f => book["Затраты по скважинам"][f]));
				Assert.False(book["Затраты по скважинам"].ContainsKey("F3"));
			});
		}

		/// <summary>
		/// Builds a parameter in metres with contractor values 10 and 90. The contractor sheet
		/// lists "Большой" (90) before "Малый", though it is given second.
		/// </summary>
		static ParameterOut Par(string code, string name, params ParameterOut.ObjectValue[] objects) => new ParameterOut
		{
			Parameter = code, DisplayName = name, Uom = "м", Objects = objects,
			Contractors = new[]
			{
				new ParameterOut.ContractorValue { DisplayName = "Малый", Value = 10, LineName = "Бурение" },
				new ParameterOut.ContractorValue { DisplayName = "Большой", Value = 90, LineName = "Бурение" },
			},
		};

		/// <summary>
		/// One object's value and previous value for a quarter of 2024.
		/// </summary>
		static ParameterOut.ObjectValue Obj(string name, int quarter, double value, double prev) =>
			new ParameterOut.ObjectValue { DisplayName = name, Year = 2024, Quarter = quarter, Value = value, PrevValue = prev };

		[Fact]
		public void ChartOfObjectsHasAColumnPerObjectAndAContractorSheetPerParameter()
		{
			// The export reads a JSON array of parameter arrays, with one chart per inner array.
			var json = Json(new[] { new[] { Par("penetrationGs", "Проходка", Obj("НД", 1, 1200, 900), Obj("БН", 1, 800, 700)) } });
			var book = Xls.Sheets(File.ReadAllBytes(Run("chart", "1", "Year", "Company", json, null)));
			Assert.Equal(new[] { "Диаграмма 1", "Проходка (по подр.) ГС" }, book.Keys);
			// Objects become columns B, C, and the parameter row is labelled with its unit,
			// "Проходка, м".
			Assert.Equal(new[] { "НД", "БН", "Проходка, м", "1200", "800" }, new[] { "B1", "C1", "A2", "B2", "C2" }.Select(f => book["Диаграмма 1"][f]));
			Assert.Equal(new[] { "Большой", "90", "Малый" }, new[] { "A2", "B2", "A3" }.Select(f => book["Проходка (по подр.) ГС"][f]));
		}

		[Fact]
		public void ChartByQuarterTakesTwoRowsPerParameterAndOneChartPerGsNnsPair()
		{
			// In quarter mode each parameter takes two rows, previous values above current ones,
			// and quarters become columns.
			var body = CrsReportHelper.CreateAnalylicChart(0, ParameterOut.PeriodGroupModeEnum.Quarter, ParameterOut.ObjectGroupModeEnum.None,
				new[] { new[] { Par("penetrationGs", "Проходка ГС", Obj("НД", 1, 1200, 900), Obj("НД", 2, 1500, 1200)), Par("penetrationNns", "Проходка ННС", Obj("НД", 2, 800, 600)) } });
			var cells = Xls.Sheets(body)["Диаграмма 1"];
			Assert.Equal(new[] { "1 кв. 2024", "2 кв. 2024" }, new[] { cells["B1"], cells["C1"] });
			Assert.Equal(new[] { "Проходка ГС, м (пред.)", "900", "1200" }, new[] { "A2", "B2", "C2" }.Select(f => cells[f]));
			Assert.Equal(new[] { "Проходка ГС, м", "1200", "1500" }, new[] { "A3", "B3", "C3" }.Select(f => cells[f]));
			// ННС has only a 2nd-quarter object, so rows 4 and 5 fill only column C: 600 previous,
			// 800 current. B4 stays empty.
			Assert.Equal(new[] { "Проходка ННС, м (пред.)", "600", "800" }, new[] { "A4", "C4", "C5" }.Select(f => cells[f]));
			Assert.False(cells.ContainsKey("B4"));
			using (var doc = SpreadsheetDocument.Open(new MemoryStream(body), false))
			{
				var chart = doc.WorkbookPart.WorksheetParts.Single().DrawingsPart.ChartParts.Single();
				// The ГС and ННС parameters share one chart. Each contributes a previous-value
				// series and a current series.
				Assert.Equal(new[] { "ГС (пред.)", "ГС", "ННС (пред.)", "ННС" },
					chart.ChartSpace.Descendants<C.BarChartSeries>().Select(f => f.SeriesText.InnerText));
			}
		}

		[Fact]
		public void AgreementsAreNumberedWithTheirLinkedDocumentsBySignatureDate()
		{
			// Linked documents are given out of date order. Sorting by signature date numbers ДС-1
			// (February) 1-1 and ДС-2 (March) 1-2, under Д-17's number 1.
			var json = Json(new[]
			{
				new AgreementItem
				{
					number = "Д-17", signatureDate = new DateTime(2024, 1, 10),
					LinkedDocs = new[] { new AgreementItemBase { number = "ДС-2", signatureDate = new DateTime(2024, 3, 1) }, new AgreementItemBase { number = "ДС-1", signatureDate = new DateTime(2024, 2, 1) } },
				},
				new AgreementItem { number = "Д-18" },
			});
			var cells = Xls.Sheets(File.ReadAllBytes(Run("agreements", json, null)))["Договоры"];
			// Maps each document number in column B to its numbering in column A over rows 2–5.
			var numbers = Enumerable.Range(2, 4).ToDictionary(r => cells["B" + r], r => cells["A" + r]);
			Assert.Equal(new[] { "1", "1-1", "1-2", "2" }, new[] { "Д-17", "ДС-1", "ДС-2", "Д-18" }.Select(f => numbers[f]));
			Assert.Equal(Oa(2024, 1, 10), cells["C2"]);
		}

		/// <summary>
		/// Each member tries one header rule: a short name, a hidden field, no Display attribute, a
		/// null value, and an int.
		/// </summary>
		public class Row
		{
			[Display(Name = "Полное", ShortName = "Кратко", Order = 1)] public string A { get; set; }
			[Display(Name = "Скрыто", AutoGenerateField = false, Order = 0)] public string Hidden { get; set; }
			public string NoDisplay { get; set; }
			[Display(Name = "Пусто", Order = 2)] public double? Empty { get; set; }
			[Display(Name = "Число", Order = 3)] public int Number { get; set; }
		}

		[Fact]
		public void SheetHeaderTakesShortNameBeforeNameAndLeavesOutHiddenMembersAndNulls()
		{
			var body = CrsReportHelper.GetSimpleExcelSheet(new CrsReportHelper.ReportContextBase(), "Лист",
				new[] { new Row { A = "a", Hidden = "h", NoDisplay = "n", Number = 7 } });
			var cells = Xls.Sheets(body)["Лист"];
			// Columns follow Order. Hidden (AutoGenerateField = false) and NoDisplay (no
			// attribute) get no column. The null Empty leaves B2 unwritten, while its header
			// stays.
			Assert.Equal(new[] { "A1", "B1", "C1", "A2", "C2" }, cells.Keys);
			Assert.Equal(new[] { "Кратко", "Пусто", "Число", "a", "7" }, cells.Values);
		}

		[Fact]
		public void SheetNamesAreCutToThirtyOneCharactersAndStayUnique()
		{
			// A second 40-character name would collide after the cut to 31, so it gets 30
			// characters plus "1".
			var book = new NPOI.HSSF.UserModel.HSSFWorkbook();
			var name = new string('Б', 40);
			Assert.Equal(new[] { new string('Б', 31), new string('Б', 30) + "1" },
				new[] { CrsReportHelper.CreateSheet(book, name), CrsReportHelper.CreateSheet(book, name) }.Select(f => f.SheetName));
			// The chart export's contractor sheets: the same long parameter in two arrays.
			var par = Par("commercialSpeedGs", "Коммерческая скорость ГС", Obj("НД", 1, 40, 30));
			var chart = CrsReportHelper.CreateAnalylicChart(1, ParameterOut.PeriodGroupModeEnum.Quarter, ParameterOut.ObjectGroupModeEnum.Well, new[] { new[] { par }, new[] { par } });
			name = "Коммерческая скорость ГС (по подр.) ГС";
			// The chart export resolves the same clash differently: 29 characters plus " 1", still
			// 31 in all.
			Assert.Equal(new[] { name.Substring(0, 31), name.Substring(0, 29) + " 1" }, Xls.Sheets(chart).Keys.Where(f => f.StartsWith("Ком")));
		}

		[Theory]
		[InlineData("Проходка", "Проходка", "Проходка(1)")]
		// A name longer than a sheet name may be is cut, and the quarter sheet's "(1)" still fits.
		[InlineData("Проходка горизонтальных стволов скважин", "Проходка_горизонтальных_стволов", "Проходка горизонтальных ство(1)")]
		public void DrillProjectShowsThePlanYearByMonthAndByQuarter(string displayName, string monthChart, string quarterChart)
		{
			Guid plan = Guid.NewGuid(), dzo = Guid.NewGuid();
			var parameter = "p" + plan.ToString("N");
			// Plan values are keyed by year, month and wellType. Type 0 fills row 3 and type 1 row
			// 4.
			Func<int, int, int, double, CRS_drill_plan_value> value = (year, month, wellType, v) => new CRS_drill_plan_value
				{ dbid = Guid.NewGuid(), uidPlan = plan, parameter = parameter, year = year, month = month, wellType = wellType, value = v };
			using (var ctx = CrsDataHelper.CreateWellsiteContext())
			{
				ctx.Insert(new REF_company { dbid = dzo, name = "АО Нефтедобыча", abbrName = "НД" });
				ctx.Insert(new CRS_drill_plan { dbid = plan, planYear = 2024, uidDzo = dzo, drillType = (int)DrillTypeEnum.Zbs, planTypeName = "Бизнес-план" });
				ctx.Insert(new CRS_drill_plan_parameter { id = parameter, displayName = displayName, uom = "м" });
				ctx.Insert(value(2024, 1, 0, 1000));
				ctx.Insert(value(2024, 2, 0, 1500));
				ctx.Insert(value(2024, 2, 1, 700));
				// A 2023 value in a 2024 plan: it must not reach the December column N.
				ctx.Insert(value(2023, 12, 0, 5));
			}
			try
			{
				var book = Xls.Sheets(File.ReadAllBytes(Run("drill-project", plan.ToString(), null, "tester")));
				Assert.Equal(new[] { "По месяцам", monthChart, "По кварталам", quarterChart }, book.Keys);
				var months = book["По месяцам"];
				Assert.Equal(new[] { "НД, ЗБС, Бизнес-план, 2024", displayName + ", м", "1000", "1500", "700" }, new[] { "C2", "A3", "C3", "D3", "D4" }.Select(f => months[f]));
				Assert.False(months.ContainsKey("N3"));
				// The first quarter sums January and February: 1000 + 1500 = 2500 for type 0, and
				// 700 for type 1.
				Assert.Equal(new[] { "2500", "700" }, new[] { "C3", "C4" }.Select(f => book["По кварталам"][f]));
			}
			finally
			{
				using (var ctx = CrsDataHelper.CreateWellsiteContext())
				{
					ctx.REF_company.Where(f => f.dbid == dzo).Delete();
					ctx.CRS_drill_plan.Where(f => f.dbid == plan).Delete();
					ctx.CRS_drill_plan_parameter.Where(f => f.id == parameter).Delete();
					ctx.CRS_drill_plan_value.Where(f => f.uidPlan == plan).Delete();
				}
			}
		}

		[Fact]
		public void ExcelNameNamesTheCompanyOrTheOperatorAndLocalityAndThePreviousMonthOfAFirstDay()
		{
			Guid company = Guid.NewGuid(), op = Guid.NewGuid(), locality = Guid.NewGuid();
			using (var ctx = CrsDataHelper.CreateWellsiteContext())
			{
				ctx.Insert(new REF_v_company { dbid = company, name = "АО Нефтедобыча", abbrName = "НД" });
				ctx.Insert(new REF_company { dbid = company, name = "АО Нефтедобыча", abbrName = "НД" });
				ctx.Insert(new REF_operator { dbid = op, uidCompany = company });
				ctx.Insert(new REF_locality { dbid = locality, name = "Северное месторождение", reducedName = "Северное" });
				ctx.Insert(new REF_operator2locality { uidOperator = op, uidLocality = locality });
			}
			try
			{
				// Both names end with the day they are built on.
				var today = DateTime.Now.ToString("yyyy-MM-dd");
				// On 1 January 2024 the name carries 2023, the previous month's year. Company
				// grouping adds the company's abbrName "НД".
				Assert.Equal("Церера_Аналитика_Проходка_ГС_НД_ЭБ_2023_КП_" + today, CrsReportHelper.GetExcelName(0, DrillTypeEnum.Eb, WellStateEnum.P_Drill,
					new DateTime(2024, 1, 1), new string[0], ParameterOut.PeriodGroupModeEnum.Year, ParameterOut.ObjectGroupModeEnum.Company, company, "Аналитика", "Проходка ГС"));
				// 31 May is not a first day, so the name keeps 2024. Field grouping resolves the
				// locality through REF_operator2locality to the operator's company "НД", and adds
				// the locality's reducedName.
				Assert.Equal("Церера_Проходка_НД_Северное_ЗБС_2024_ЗС_" + today, CrsReportHelper.GetExcelName(1, DrillTypeEnum.Zbs, WellStateEnum.P_Gst,
					new DateTime(2024, 5, 31), new string[0], ParameterOut.PeriodGroupModeEnum.Year, ParameterOut.ObjectGroupModeEnum.Field, locality, "Аналитика", "Проходка"));
			}
			finally
			{
				using (var ctx = CrsDataHelper.CreateWellsiteContext())
				{
					ctx.REF_v_company.Where(f => f.dbid == company).Delete();
					ctx.REF_company.Where(f => f.dbid == company).Delete();
					ctx.REF_operator.Where(f => f.dbid == op).Delete();
					ctx.REF_locality.Where(f => f.dbid == locality).Delete();
					ctx.REF_operator2locality.Where(f => f.uidOperator == op).Delete();
				}
			}
		}
	}
}
