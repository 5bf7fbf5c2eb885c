using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using crs.Api;
using crs.Helpers;
using crs.model.Reports;
using crs.reports;
using Crs.Db;
using Crs.Db.Integration.Smb;
using DocumentFormat.OpenXml.Packaging;
using LinqToDB;
using Xunit;
using C = DocumentFormat.OpenXml.Drawing.Charts;
using D = DocumentFormat.OpenXml.Drawing;
using P = DocumentFormat.OpenXml.Presentation;

namespace crs.Tests
{
	/// <summary>Reads back a saved presentation: shape texts, table cells, chart caches and chart workbooks.</summary>
	public static class Pptx
	{
		static SlidePart Slide(PresentationDocument doc, int number) =>
			(SlidePart)doc.PresentationPart.GetPartById(doc.PresentationPart.Presentation.SlideIdList.Elements<P.SlideId>().ElementAt(number - 1).RelationshipId);

		/// <summary>Paragraph texts of the named shapes of a slide (1-based), joined by newlines.</summary>
		public static string Text(byte[] body, int slide, string shape)
		{
			using (var doc = PresentationDocument.Open(new MemoryStream(body), false))
				return string.Join("\n", Slide(doc, slide).Slide.Descendants<P.Shape>()
					.Single(f => f.NonVisualShapeProperties.NonVisualDrawingProperties.Name == shape)
					.TextBody.Elements<D.Paragraph>().Select(p => string.Concat(p.ChildElements.Select(e => e is D.Break ? "\n" : e is D.Run ? e.InnerText : ""))));
		}

		/// <summary>Cell texts of the named table, by row.</summary>
		public static string[][] Table(byte[] body, int slide, string table)
		{
			using (var doc = PresentationDocument.Open(new MemoryStream(body), false))
				return Frame(doc, slide, table).Descendants<D.TableRow>()
					.Select(r => r.Elements<D.TableCell>().Select(c => c.InnerText).ToArray()).ToArray();
		}

		/// <summary>The cached values of the chart's first series whose name is given, by point index.</summary>
		public static string[] Series(byte[] body, int slide, string chart, string series)
		{
			using (var doc = PresentationDocument.Open(new MemoryStream(body), false))
			{
				return Chart(doc, slide, chart).ChartSpace.Descendants<C.SeriesText>().First(f => f.Descendants<C.NumericValue>().Single().Text == series).Parent
					.Descendants<C.NumberingCache>().Single().Elements<C.NumericPoint>()
					.OrderBy(f => f.Index.Value).Select(f => f.NumericValue.Text).ToArray();
			}
		}

		/// <summary>Cell texts of the first sheet of the chart's embedded workbook.</summary>
		public static Dictionary<string, string> Workbook(byte[] body, int slide, string chart)
		{
			using (var doc = PresentationDocument.Open(new MemoryStream(body), false))
			using (var stream = Chart(doc, slide, chart).EmbeddedPackagePart.GetStream())
			{
				var copy = new MemoryStream();
				stream.CopyTo(copy);
				return Xlsx.Cells(copy.ToArray(), 1, out _);
			}
		}

		static P.GraphicFrame Frame(PresentationDocument doc, int slide, string name) =>
			Slide(doc, slide).Slide.Descendants<P.GraphicFrame>().Single(f => f.NonVisualGraphicFrameProperties.NonVisualDrawingProperties.Name == name);

		static ChartPart Chart(PresentationDocument doc, int slide, string name) =>
			(ChartPart)Slide(doc, slide).GetPartById(Frame(doc, slide, name).Descendants<C.ChartReference>().Single().Id);
	}

	[Collection("db")]
	public class PresentationReportTests
	{
		static double N(string value) => Math.Round(double.Parse(value, System.Globalization.CultureInfo.InvariantCulture), 3);

		static ReportInfo Build(string reportId, DateTime from, DateTime to) =>
			CrsReportHelper.CreateCrsReport(new ReportData
			{
				ReportID = Guid.Parse(reportId), DateFrom = from, InclusiveDateTo = to,
				ObjectsType = Guid.Parse("0a6e7c40-5b1f-4e3a-8c11-000000000001"), Objects = new Guid[0],
			}, "tester");

		[Fact]
		public void RatingRanksTheCompaniesWithABalanceUnitByTheirSummaryData()
		{
			Guid first = Guid.NewGuid(), second = Guid.NewGuid(), noBe = Guid.NewGuid();
			var param = Rating.Params;
			using (var udp = CrsDataHelper.CreateUdpsysContext())
			{
				udp.Insert(new udp_Profiles { userName = "rating-1", uidCompany = first, Be = "1000" });
				udp.Insert(new udp_Profiles { userName = "rating-2", uidCompany = second, Be = "2000" });
				// A company without a balance unit is no subsidiary of the rating.
				udp.Insert(new udp_Profiles { userName = "rating-3", uidCompany = noBe });
			}
			using (var ctx = CrsDataHelper.CreateWellsiteContext())
			{
				ctx.Insert(new REF_company { dbid = first, name = "ДО Первое" });
				ctx.Insert(new REF_company { dbid = second, name = "ДО Второе" });
				ctx.Insert(new REF_company { dbid = noBe, name = "ДО без БЕ" });
				// LTIF of the first: (1 + 2) lost-time cases per 1 000 000 hours = 3 (January and February sum up).
				ctx.Insert(new CRS_summary_data { uidCompany = first, uidParam = param.LostTime, year = 2024, month = 1, value = 1 });
				ctx.Insert(new CRS_summary_data { uidCompany = first, uidParam = param.LostTime, year = 2024, month = 2, value = 2 });
				ctx.Insert(new CRS_summary_data { uidCompany = first, uidParam = param.WorkedTime, year = 2024, month = 2, value = 1000000 });
				// March is after the report's month: not counted.
				ctx.Insert(new CRS_summary_data { uidCompany = first, uidParam = param.LostTime, year = 2024, month = 3, value = 50 });
				ctx.Insert(new CRS_summary_data { uidCompany = second, uidParam = param.WorkedTime, year = 2024, month = 1, value = 500000 });
				ctx.Insert(new CRS_summary_data { uidCompany = second, uidParam = param.ImplementedIdeas, year = 2024, month = 2, value = 250 });
			}
			try
			{
				var body = Build("91E44618-3301-42A3-96A1-43C45D578344", new DateTime(2024, 2, 1), new DateTime(2024, 2, 29)).Body;
				Assert.Equal("Рейтинг ДО по бурению за\nЯнварь – Февраль 2024 год", Pptx.Text(body, 1, "ReportName"));
				var table = Pptx.Table(body, 3, "table3");
				// Two subsidiaries, the better (no lost time, more ideas) first.
				Assert.Equal(new[] { "", "ДО Второе", "ДО Первое" }, table[0]);
				Assert.Equal(new[] { "1", "2" }, table[1].Skip(1));
				Assert.Equal(new[] { "0", "3" }, table[3].Skip(1));
				Assert.Equal(new[] { "2,5", "0" }, table[11].Skip(1));
			}
			finally
			{
				using (var udp = CrsDataHelper.CreateUdpsysContext())
					udp.udp_Profiles.Where(f => f.userName.StartsWith("rating-")).Delete();
				using (var ctx = CrsDataHelper.CreateWellsiteContext())
				{
					var ids = new[] { first, second, noBe };
					ctx.REF_company.Where(f => ids.Contains(f.dbid)).Delete();
					ctx.CRS_summary_data.Where(f => ids.Contains(f.uidCompany)).Delete();
				}
			}
		}

		[Fact]
		public void KpiShowsDaysPer1000mOfTheWellsDrilledAndTheirLostTimeAgainstThePlan()
		{
			Guid dzo = Guid.NewGuid(), gs = Guid.NewGuid(), nns = Guid.NewGuid(), reason = Guid.NewGuid(), complex = Guid.NewGuid(), stage = Guid.NewGuid(), plan = Guid.NewGuid();
			using (var ctx = CrsDataHelper.CreateWellsiteContext())
			{
				// A horizontal well: 20 days of drilling in January, 1 day of it an accident, 2000 m.
				ctx.Insert(new CRS_smb_well { uidSmbGtm = gs, uidSmbCompany = dzo, dzoShortName = "ДО-К", wellName = "1", drillType = (int) DrillTypeEnum.Eb, profileType = (int) Dn7WellTypeEnum.Horizontal,
					drillBeginActual = new DateTime(2024, 1, 1), drillEndActual = new DateTime(2024, 1, 21) });
				ctx.Insert(new CRS_smb_well_penetration { uidBaseWork = Guid.NewGuid(), uidSmbGtm = gs, year = 2024, month = 1, day = 10, penetration = 2000 });
				// A directional well: 31 Jan - 10 Feb, 1000 m in February.
				ctx.Insert(new CRS_smb_well { uidSmbGtm = nns, uidSmbCompany = dzo, dzoShortName = "ДО-К", wellName = "2", drillType = (int) DrillTypeEnum.Eb, profileType = (int) Dn7WellTypeEnum.NaklonnayaScvazhina,
					drillBeginActual = new DateTime(2024, 1, 31), drillEndActual = new DateTime(2024, 2, 10) });
				ctx.Insert(new CRS_smb_well_penetration { uidBaseWork = Guid.NewGuid(), uidSmbGtm = nns, year = 2024, month = 2, day = 5, penetration = 1000 });
				ctx.Insert(new REF_losttime_reason { dbid = ref_losttime_reason.Аварии, value = "Аварии" });
				ctx.Insert(new REF_losttime_reason { dbid = reason, value = "Прихват", uidParent = ref_losttime_reason.Аварии });
				ctx.GetTable<wsr_complex>().Insert(() => new wsr_complex { dbid = complex, uidWellPhase = gs });
				ctx.GetTable<wsr_stage>().Insert(() => new wsr_stage { dbid = stage, uidComplex = complex });
				ctx.Insert(new wsr_losttime_incident { dbid = Guid.NewGuid(), uidStage = stage, uidReason = reason, timeBegin = new DateTime(2024, 1, 10), timeEnd = new DateTime(2024, 1, 11) });
				// The plan: the horizontal well in 30 days, 2000 m.
				ctx.Insert(new CRS_drill_plan { dbid = plan, planYear = 2024, uidDzo = dzo, planType = (int) crs.DrillPlan.DrillPlanType.Master, planStatus = (int) crs.DrillPlan.DrillPlanStatus.Approved });
				ctx.Insert(new CRS_drill_plan_well { dbid = Guid.NewGuid(), uidPlan = plan, uidSmbGtm = Guid.NewGuid(), drillType = (int) DrillTypeEnum.Eb, profileType = (int) Dn7WellTypeEnum.Horizontal,
					depth = 2000, drillBegin = new DateTime(2024, 1, 1), drillEnd = new DateTime(2024, 1, 31) });
			}
			try
			{
				var body = Build("53D31F93-B26D-48E1-AE52-7CA179D67E48", new DateTime(2024, 2, 1), new DateTime(2024, 2, 29)).Body;
				// January, then the year to date (column 14) and the plan (column 15): 19 days of drilling, 1 day lost per 2000 m.
				var drill = Pptx.Series(body, 1, "Chart_GS", "Бурение").Select(N).ToArray();
				Assert.Equal(new[] { 9.5, 9.5, 15 }, new[] { drill[0], drill[14], drill[15] });
				Assert.Equal(0.5, N(Pptx.Series(body, 1, "Chart_GS", "НПВ")[0]));
				Assert.Equal(10, N(Pptx.Series(body, 1, "Chart_GS", "Всего")[14]));
				Assert.Equal(9, N(Pptx.Series(body, 1, "Chart_NNS", "Бурение")[1]));
				Assert.Equal("Ухудшение сут./1000м по ГС относительно БП связан с бурением.", Pptx.Text(body, 1, "comments"));
				// 1 day of accidents in 30 days of the year's time; none a year ago.
				Assert.Equal(new[] { "Аварии", "1", "3,3", "+3,3" }, Pptx.Table(body, 2, "NPV_table")[1]);
				Assert.Equal("2000", Pptx.Workbook(body, 1, "Chart_GS")["G2"]);
				// The NPV chart's workbook: the causes under their own headers, the time in all under the line series (B).
				var npv = Pptx.Workbook(body, 2, "Chart_NPV");
				Assert.Equal(new[] { "НПВ", "Аварии", "1", "30" }, new[] { npv["B1"], npv["C1"], npv["C16"], npv["B16"] });
				// No sidetracks: their slides keep zeros and say the plan is met.
				Assert.Equal("0", Pptx.Series(body, 3, "Chart_GS", "Бурение")[0]);
			}
			finally
			{
				using (var ctx = CrsDataHelper.CreateWellsiteContext())
				{
					ctx.CRS_smb_well.Where(f => f.uidSmbGtm == gs || f.uidSmbGtm == nns).Delete();
					ctx.CRS_smb_well_penetration.Where(f => f.uidSmbGtm == gs || f.uidSmbGtm == nns).Delete();
					ctx.REF_losttime_reason.Where(f => f.dbid == reason || f.dbid == ref_losttime_reason.Аварии).Delete();
					ctx.wsr_losttime_incident.Where(f => f.uidStage == stage).Delete();
					ctx.GetTable<wsr_stage>().Where(f => f.dbid == stage).Delete();
					ctx.GetTable<wsr_complex>().Where(f => f.dbid == complex).Delete();
					ctx.CRS_drill_plan_well.Where(f => f.uidPlan == plan).Delete();
					ctx.CRS_drill_plan.Where(f => f.dbid == plan).Delete();
				}
			}
		}

		[Fact]
		public void DbivrShowsTheWellsOfTheSubsidiariesByMonth()
		{
			Guid drilled = Guid.NewGuid(), sidetrack = Guid.NewGuid(), other = Guid.NewGuid(), major = Guid.NewGuid(), portLast = Guid.NewGuid(), portCur = Guid.NewGuid();
			var spp = "DBIVR-" + Guid.NewGuid().ToString("N");
			using (var ctx = CrsDataHelper.CreateWellsiteContext())
			{
				// A new well of PELDEREN-МН drilled in January, in operation from February.
				ctx.Insert(new CRS_smb_well { uidSmbGtm = drilled, uidSmbCompany = company.PeldaniaМуравленко, dzoShortName = "МН", wellName = "1", drillType = (int) DrillTypeEnum.Eb,
					drillBeginActual = new DateTime(2024, 1, 1), drillEndActual = new DateTime(2024, 1, 21), exploitationBeginActual = new DateTime(2024, 2, 5) });
				ctx.Insert(new CRS_smb_well_penetration { uidBaseWork = Guid.NewGuid(), uidSmbGtm = drilled, year = 2024, month = 1, day = 10, penetration = 2000 });
				// A sidetrack of PELDEREN-ННГ finished in February, 1000 m.
				ctx.Insert(new CRS_smb_well { uidSmbGtm = sidetrack, uidSmbCompany = company.PeldaniaRenvanex, dzoShortName = "ННГ", wellName = "2", drillType = (int) DrillTypeEnum.Zbs,
					drillBeginActual = new DateTime(2024, 2, 1), drillEndActual = new DateTime(2024, 2, 11) });
				ctx.Insert(new CRS_smb_well_penetration { uidBaseWork = Guid.NewGuid(), uidSmbGtm = sidetrack, year = 2024, month = 2, day = 5, penetration = 1000 });
				// A well of a company that is no subsidiary of the report.
				ctx.Insert(new CRS_smb_well { uidSmbGtm = other, uidSmbCompany = Guid.NewGuid(), wellName = "3", drillType = (int) DrillTypeEnum.Eb,
					drillBeginActual = new DateTime(2024, 1, 1), drillEndActual = new DateTime(2024, 1, 21) });
				// A major work of PELDEREN-МН with 48 h of Аварии and 12 h of Ремонты lost in February.
				ctx.Insert(new CRS_smb_well { uidSmbGtm = major, uidSmbCompany = company.PeldaniaМуравленко, dzoShortName = "МН", wellName = "4", drillType = (int) DrillTypeEnum.Kapital,
					drillBeginActual = new DateTime(2024, 2, 1), drillEndActual = new DateTime(2024, 2, 25) });
				ctx.Insert(new wsr_complex { dbid = major, uidWellPhase = major });
				ctx.Insert(new wsr_stage { dbid = major, uidComplex = major });
				ctx.Insert(new wsr_losttime_incident { dbid = Guid.NewGuid(), uidStage = major, uidReason = ref_losttime_reason.Аварии, timeBegin = new DateTime(2024, 2, 5), timeEnd = new DateTime(2024, 2, 7) });
				ctx.Insert(new wsr_losttime_incident { dbid = Guid.NewGuid(), uidStage = major, uidReason = ref_losttime_reason.Ремонты, timeBegin = new DateTime(2024, 2, 10), timeEnd = new DateTime(2024, 2, 10, 12, 0, 0) });
				// A day lost by the drilling contractor on the new well in January.
				ctx.Insert(new wsr_complex { dbid = drilled, uidWellPhase = drilled });
				ctx.Insert(new wsr_stage { dbid = drilled, uidComplex = drilled });
				ctx.Insert(new wsr_losttime_incident { dbid = Guid.NewGuid(), uidStage = drilled, uidReason = ref_losttime_reason.Ремонты, uidCauserCompanyLine = ref_company_line.бурение_скважин,
					timeBegin = new DateTime(2024, 1, 15), timeEnd = new DateTime(2024, 1, 16) });
				// Two injection wells of PELDEREN-Новый порт finished in February, a year ago (3 mln) and now (2 mln).
				foreach (var w in new[] { Tuple.Create(portLast, 2023, 3000000m), Tuple.Create(portCur, 2024, 2000000m) })
				{
					ctx.Insert(new CRS_smb_well { uidSmbGtm = w.Item1, uidSmbCompany = company.PeldaniaНовыйПорт, wellName = "5", drillType = (int) DrillTypeEnum.Eb, profileType = (int) Dn7WellTypeEnum.NAG,
						drillBeginActual = new DateTime(w.Item2, 2, 1), drillEndActual = new DateTime(w.Item2, 2, 20) });
					ctx.Insert(new CRS_sap_spp { dbid = Guid.NewGuid(), uidSmbGtm = w.Item1, uidSpp = spp + w.Item2 });
					ctx.Insert(new TblSapTransaction { dbid = Guid.NewGuid(), DzoCode = spp, WorkBreakdownStructure = spp + w.Item2, calculatedCategory = TblSapCalculationSet.Бурение,
						Ammount = w.Item3, TransactionDate = new DateTime(2024, 2, 10) });
				}
			}
			try
			{
				var body = Build("B0C5EC79-910B-4652-ABFF-013B8148F2E0", new DateTime(2024, 2, 1), new DateTime(2024, 2, 29)).Body;
				Assert.Equal("За 2 месяца 2024 года", Pptx.Text(body, 1, "Headline"));
				Assert.Equal("2023", Pptx.Text(body, 3, "TreLast"));
				var newWells = Pptx.Text(body, 5, "SquareInfo1");
				Assert.Contains("PELDEREN-МН: +1  скв.;", newWells);
				Assert.Equal(new[] { "0", "1", "1" }, Pptx.Series(body, 5, "Chart1", "Ввод скв. Факт/Прогноз").Take(3));
				Assert.Equal(new[] { "1", "1", "1" }, Pptx.Series(body, 5, "Chart2", "Зак. бурением Факт/Прогноз").Take(3));
				// In a January report February is still forecast: the February entry is not counted.
				Assert.Equal(new[] { "0", "0", "0" }, Pptx.Series(Build("B0C5EC79-910B-4652-ABFF-013B8148F2E0", new DateTime(2024, 1, 1), new DateTime(2024, 1, 31)).Body,
					5, "Chart1", "Ввод скв. Факт/Прогноз").Take(3));
				// The chart workbook: wells finished in January (row 11, from column B).
				Assert.Equal("1", Pptx.Workbook(body, 5, "Chart2")["B11"]);
				Assert.Contains("PELDEREN-ННГ: +1  скв.;", Pptx.Text(body, 6, "SquareInfo2"));
				// Days per 1000 m of the (vertical) wells drilled in the year up to the report month: 20 days for 2000 m in
				// January (slide 7), 10 days for 1000 m of the sidetrack in February (slide 8); the workbook has the month's
				// fact metres and days (row 11 and 12, January in C, February in F).
				Assert.Equal("10", Pptx.Series(body, 7, "ChartGS", "ННС Факт")[13]);
				var days = Pptx.Workbook(body, 7, "ChartGS");
				Assert.Equal(new[] { "2000", "20" }, new[] { days["C11"], days["C12"] });
				Assert.Equal("10", Pptx.Series(body, 8, "ChartGS", "ННС Факт")[13]);
				days = Pptx.Workbook(body, 8, "ChartGS");
				Assert.Equal(new[] { "1000", "10" }, new[] { days["F11"], days["F12"] });
				// Slide 18: each cause's February hours under its own series and workbook header.
				Assert.Equal(new[] { "48", "12" }, new[] { "Аварии, час", "Ремонт, час" }.Select(f => Pptx.Series(body, 18, "Chart1", f)[1]));
				var causes = Pptx.Workbook(body, 18, "Chart1");
				Assert.Equal(new[] { "Аварии, час", "48", "Ремонт, час", "12" }, new[] { "E1", "E3", "B1", "B3" }.Select(f => causes[f]));
				// Slide 15: the costs of the wells finished a year before the period, then in the period.
				Assert.Equal(new[] { "3", "2" }, new[] { "Факт 2023", "Факт/Прогноз 2024" }.Select(f => Pptx.Series(body, 15, "PELDEREN-Новый порт_NNS", f)[0]));
				// Slide 22: each month's column holds that month's lost days.
				Assert.Equal(new[] { "1", "0" }, Pptx.Series(body, 22, "Chart_Eb", "по вине буровых подрядчиков").Skip(1).Take(2));
			}
			finally
			{
				using (var ctx = CrsDataHelper.CreateWellsiteContext())
				{
					ctx.CRS_smb_well.Where(f => f.uidSmbGtm == major || f.uidSmbGtm == portLast || f.uidSmbGtm == portCur).Delete();
					ctx.CRS_sap_spp.Where(f => f.uidSmbGtm == portLast || f.uidSmbGtm == portCur).Delete();
					ctx.CRS_SapTransaction.Where(f => f.DzoCode == spp).Delete();
					ctx.wsr_losttime_incident.Where(f => f.uidStage == drilled).Delete();
					ctx.GetTable<wsr_stage>().Where(f => f.dbid == drilled).Delete();
					ctx.GetTable<wsr_complex>().Where(f => f.dbid == drilled).Delete();
					ctx.wsr_losttime_incident.Where(f => f.uidStage == major).Delete();
					ctx.GetTable<wsr_stage>().Where(f => f.dbid == major).Delete();
					ctx.GetTable<wsr_complex>().Where(f => f.dbid == major).Delete();
					ctx.CRS_smb_well.Where(f => f.uidSmbGtm == drilled || f.uidSmbGtm == sidetrack || f.uidSmbGtm == other).Delete();
					ctx.CRS_smb_well_penetration.Where(f => f.uidSmbGtm == drilled || f.uidSmbGtm == sidetrack).Delete();
				}
			}
		}

		static class Rating
		{
			public static readonly (Guid LostTime, Guid WorkedTime, Guid ImplementedIdeas) Params =
				(Guid.Parse("30D389F8-1445-4965-8ACA-FBA9D8FF9017"), Guid.Parse("147711E5-2969-4244-996A-157A67518214"), Guid.Parse("826DE463-D101-4AFA-B8B7-3C638BDFB1A8"));
		}
	}
}
