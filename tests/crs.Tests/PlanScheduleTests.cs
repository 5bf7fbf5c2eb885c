using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using crs.Api;
using crs.Helpers;
using crs.model.Reports;
using crs.reports;
using Crs.Db;
using DocumentFormat.OpenXml.Packaging;
using S = DocumentFormat.OpenXml.Spreadsheet;
using Xdr = DocumentFormat.OpenXml.Drawing.Spreadsheet;
using DrillProject.Data.Reference;
using LinqToDB;
using Xunit;

namespace crs.Tests
{
	/// <summary>
	/// A DZO's plans of a year: each plan's wells (one cluster, contractor БК, brigade Бр-1) with their
	/// works; the references of the works and a colour of drilling; an SMB well for a plan well's fact.
	/// Dispose deletes every row made.
	/// </summary>
	sealed class PlanRows : IDisposable
	{
		public readonly Guid Dzo = Guid.NewGuid(), Cluster = Guid.NewGuid();
		readonly List<Guid> _plans = new List<Guid>(), _wells = new List<Guid>(), _smb = new List<Guid>(), _signs = new List<Guid>();
		readonly CrsContext _ctx = CrsDataHelper.CreateWellsiteContext();

		public PlanRows()
		{
			_ctx.Insert(new REF_company { dbid = Dzo, name = "ДО Север", abbrName = "ДОС" });
			_ctx.Insert(new REF_v_well_owner { dbid = Dzo, name = "ДО Север" });
			foreach (var work in new[] { Tuple.Create(RefWork.Бурение, "Бурение"), Tuple.Create(RefWork.Освоение, "Освоение"), Tuple.Create(RefWork.Передвижка, "Передвижка") })
				_ctx.Insert(new CRS_ref_work { dbid = work.Item1, value = work.Item2 });
			_ctx.Insert(new CRS_ui_work_settings { dbid = RefWork.Бурение, uidWork = RefWork.Бурение, isBase = true, backgroundColorARGB = -65536 });
		}

		static DateTime D(string s) => DateTime.Parse(s, CultureInfo.InvariantCulture);

		public Guid Plan(int year)
		{
			var id = Guid.NewGuid();
			_ctx.Insert(new CRS_drill_plan { dbid = id, planYear = year, uidDzo = Dzo, drillType = 2, planTypeName = "Бизнес-план", planStatus = 1 });
			_plans.Add(id);
			return id;
		}

		/// <summary>A plan well drilled from begin to end (depth m, GRP count) with its works: (work, begin, end).</summary>
		public Guid Well(Guid plan, string name, string begin, string end, double depth, int grp, Guid? fact, params Tuple<Guid, string, string>[] works)
		{
			var id = Guid.NewGuid();
			_ctx.Insert(new CRS_drill_plan_well
			{
				dbid = id, uidPlan = plan, uidSmbGtm = Guid.NewGuid(), uidDrillWell = Guid.NewGuid(), uidSmbCluster = Cluster, uidActualSmbWell = fact,
				localityName = "Южное", clusterName = "12", wellName = name, drillCompany = "БК", drillBrigade = "Бр-1", drillRig = "БУ-1",
				depth = depth, grpCount = grp, drillBegin = D(begin), drillEnd = D(end),
			});
			foreach (var w in works)
				_ctx.Insert(new CRS_drill_plan_work { dbid = Guid.NewGuid(), uidPlanWell = id, uidWork = w.Item1, beginDate = D(w.Item2), endDate = D(w.Item3) });
			_wells.Add(id);
			return id;
		}

		/// <summary>An SMB well drilled from begin to end, with penetration (m) on the given days.</summary>
		public Guid Smb(string name, string begin, string end, params Tuple<string, double>[] penetration)
		{
			var id = Guid.NewGuid();
			_ctx.Insert(new CRS_smb_well { uidSmbGtm = id, wellName = name, localityName = "Южное", drillRig = "БУ-7", uidSmbCluster = Cluster, drillBeginActual = D(begin), drillEndActual = D(end) });
			foreach (var p in penetration)
				_ctx.Insert(new CRS_smb_well_penetration { uidBaseWork = Guid.NewGuid(), uidSmbGtm = id, year = D(p.Item1).Year, month = D(p.Item1).Month, day = D(p.Item1).Day, penetration = p.Item2 });
			_smb.Add(id);
			return id;
		}

		/// <summary>A signature of the DZO's reports (horizontal: 1 left, 2 right; vertical: 1 top, 0 bottom).</summary>
		public void Signature(string name, int horizontal, int vertical)
		{
			var id = Guid.NewGuid();
			_ctx.Insert(new CRS_ui_report_signature_settings { dbid = id, uidOwner = Dzo, name = name, num = _signs.Count, horizontalAlignment = horizontal, verticalAlignment = vertical });
			_signs.Add(id);
		}

		public static Tuple<Guid, string, string> W(Guid work, string begin, string end) => Tuple.Create(work, begin, end);

		/// <summary>A delay of the plan's well of that name, with its coring metres.</summary>
		public void Delay(Guid plan, string well, Guid reason, double coring) => _ctx.Insert(new CRS_drill_plan_delay
			{ dbid = Guid.NewGuid(), uidPlanWell = _ctx.CRS_drill_plan_well.Single(f => f.uidPlan == plan && f.wellName == well).dbid, uidReason = reason, countCoring = coring });

		public void Dispose()
		{
			_ctx.CRS_drill_plan_work.Where(f => _wells.Contains(f.uidPlanWell)).Delete();
			_ctx.CRS_drill_plan_delay.Where(f => _wells.Contains(f.uidPlanWell)).Delete();
			_ctx.CRS_drill_plan_well.Where(f => _wells.Contains(f.dbid)).Delete();
			_ctx.CRS_drill_plan.Where(f => _plans.Contains(f.dbid)).Delete();
			_ctx.CRS_smb_well_penetration.Where(f => _smb.Contains(f.uidSmbGtm)).Delete();
			_ctx.CRS_smb_well.Where(f => _smb.Contains(f.uidSmbGtm)).Delete();
			_ctx.CRS_ui_report_signature_settings.Where(f => _signs.Contains(f.dbid)).Delete();
			_ctx.CRS_ui_work_settings.Where(f => f.dbid == RefWork.Бурение).Delete();
			_ctx.CRS_ref_work.Where(f => f.dbid == RefWork.Бурение || f.dbid == RefWork.Освоение || f.dbid == RefWork.Передвижка).Delete();
			_ctx.REF_v_well_owner.Where(f => f.dbid == Dzo).Delete();
			_ctx.REF_company.Where(f => f.dbid == Dzo).Delete();
			_ctx.Dispose();
		}
	}

	[Collection("db")]
	public class PlanScheduleTests
	{
		static ReportInfo Build(string reportId, Guid[] plans, int year, string args) => CrsReportHelper.CreateCrsReport(new ReportData
		{
			ReportID = new Guid(reportId), DateFrom = new DateTime(year, 1, 1), InclusiveDateTo = new DateTime(year, 12, 31),
			ObjectsType = ReportData.DrillPlan, Objects = plans, Args = args,
		}, "tester");

		/// <summary>The report queued by crs.exe with its ARGS and built by build-queued.</summary>
		static ReportInfo Queued(string reportId, Guid plan, int year, string args)
		{
			var id = Guid.Parse(ReportServiceTests.Run("queue", reportId, year + "-01-01", year + "-12-31", ReportData.DrillPlan.ToString(), plan.ToString(), "tester", args).Item2);
			ReportServiceTests.Run("build-queued");
			using (var ctx = CrsDataHelper.CreateWellsiteContext())
			{
				var body = ctx.CRS_report.Single(f => f.dbid == id).reportBytes;
				ctx.CRS_report.Delete(f => f.dbid == id);
				return new ReportInfo { Body = body };
			}
		}

		static Dictionary<string, string> Sheet(ReportInfo info, int index, out string name) => Xlsx.Cells(info.Body, index, out name);

		static int Sheets(ReportInfo info)
		{
			using (var doc = SpreadsheetDocument.Open(new MemoryStream(info.Body), false))
				return doc.WorkbookPart.Workbook.Sheets.Count();
		}

		/// <summary>Two wells of 2024: 101 (drilled 01.02-15.03, 3000 m; in fact 03.02-20.03 with 1200 m in February and 800 m in March) and 102 (01.04-10.05).</summary>
		static Guid TwoWells(PlanRows rows, int year = 2024)
		{
			var plan = rows.Plan(year);
			var fact = rows.Smb("101", year + "-02-03", year + "-03-20", Tuple.Create(year + "-02-10", 1200d), Tuple.Create(year + "-03-05", 800d));
			rows.Well(plan, "101", year + "-02-01", year + "-03-15", 3000, 1, fact,
				PlanRows.W(RefWork.Бурение, year + "-02-01", year + "-03-15"), PlanRows.W(RefWork.Освоение, year + "-03-20", year + "-04-05"));
			rows.Well(plan, "102", year + "-04-01", year + "-05-10", 2500, 0, null,
				PlanRows.W(RefWork.Передвижка, year + "-03-15", year + "-03-20"), PlanRows.W(RefWork.Бурение, year + "-04-01", year + "-05-10"));
			return plan;
		}

		[Fact]
		public void ГрафикПрбWritesAYearSheetWithPlanAndFactPenetrationAndTheYearsCounts()
		{
			using (var rows = new PlanRows())
			{
				var plan = TwoWells(rows);
				// 2025 is asked for too but has neither plan works nor fact: no sheet for it.
				var info = Build("CE7019E2-BC91-431A-8B1A-A2EAFA32C849", new[] { plan }, 2024, "{\"Years\":[2024,2025],\"ActualizationDate\":\"2024-06-30\"}");
				Assert.Equal(1, Sheets(info));
				var cells = Sheet(info, 1, out var name);
				Assert.Equal("2024", name);
				Assert.Equal("БК", cells["A17"]);
				Assert.Equal("101 Южное", cells["B17"]);
				Assert.Equal("/БУ-7", cells["C17"]);
				// Fact penetration by month (E = January) on the block's 6th row, plan's on the 7th.
				Assert.Equal(new[] { "1200", "800" }, new[] { cells["F22"], cells["G22"] });
				Assert.True(cells.ContainsKey("F23") && cells.ContainsKey("G23"));
				Assert.Equal("102 Южное", cells["B24"]);
				Assert.Equal("/БУ-1", cells["C24"]);
				// Legend after the blocks and totals, then the counts: fact penetration, wells in
				// drilling by plan / started by 30.06 / in fact, wells to finish / by 30.06 / finished.
				Assert.Equal(new[] { "Бурение", "Освоение", "Передвижка" }, new[] { cells["C37"], cells["J37"], cells["Q37"] });
				Assert.Equal(new[] { "2000", "2", "2", "1", "2", "2", "1" },
					new[] { "F42", "K42", "L42", "M42", "R42", "S42", "T42" }.Select(f => cells[f]));

				// A plan work across the year end: its bar ends at December's right edge (114 px) and
				// its caption gives December's plan footage.
				var yearEnd = rows.Plan(2024);
				rows.Well(yearEnd, "Р-3", "2024-12-10", "2025-01-20", 2000, 0, null, PlanRows.W(RefWork.Бурение, "2024-12-10", "2025-01-20"));
				var caption = new CRS_ui_graphic_params_settings { dbid = Guid.NewGuid(), uidUser = "tester", uidTypeReport = 1, uidWork = RefWork.Бурение, penetration = true };
				using (var ctx = CrsDataHelper.CreateWellsiteContext())
					ctx.Insert(caption);
				try
				{
					info = Build("CE7019E2-BC91-431A-8B1A-A2EAFA32C849", new[] { yearEnd }, 2024, "{\"Years\":[2024],\"ActualizationDate\":\"2025-03-31\"}");
					cells = Sheet(info, 1, out _);
					using (var doc = SpreadsheetDocument.Open(new MemoryStream(info.Body), false))
					{
						var sheet = (WorksheetPart)doc.WorkbookPart.GetPartById(doc.WorkbookPart.Workbook.Sheets.Elements<S.Sheet>().First().Id);
						var bar = sheet.DrawingsPart.WorksheetDrawing.Elements<Xdr.TwoCellAnchor>().Single(f => f.InnerText.EndsWith("м "));
						Assert.Equal(new[] { "15", "36", "15", "114" }, new[] { bar.FromMarker.ColumnId.Text, (int.Parse(bar.FromMarker.ColumnOffset.Text) / 9525).ToString(),
							bar.ToMarker.ColumnId.Text, (int.Parse(bar.ToMarker.ColumnOffset.Text) / 9525).ToString() });
						Assert.Equal(double.Parse(cells["P23"], CultureInfo.InvariantCulture) + "м ", string.Concat(bar.Descendants<DocumentFormat.OpenXml.Drawing.Text>().Select(f => f.Text)));
					}
				}
				finally
				{
					using (var ctx = CrsDataHelper.CreateWellsiteContext())
						ctx.Delete(caption);
				}
			}
		}

		[Fact]
		public void ГрафикПрбCountsOnlyWhatIsDueByTheActualizationDate()
		{
			using (var rows = new PlanRows())
			{
				var plan = TwoWells(rows);
				var cells = Sheet(Queued("CE7019E2-BC91-431A-8B1A-A2EAFA32C849", plan, 2024, "{\"Years\":[2024],\"ActualizationDate\":\"2024-03-01\"}"), 1, out _);
				// By 01.03: 101 started by plan (102 starts in April) and in fact, none finished by plan
				// or in fact; the March fact penetration comes after the date.
				Assert.Equal(new[] { "1200", "2", "1", "1", "2", "0", "0" },
					new[] { "F42", "K42", "L42", "M42", "R42", "S42", "T42" }.Select(f => cells[f]));
				Assert.False(cells.ContainsKey("G22"));
			}
		}

		[Fact]
		public void ГрафикПрбTakesTheCoringDelayOfAWellNotRiggedUpYet()
		{
			using (var rows = new PlanRows())
			{
				var plan = TwoWells(rows);
				rows.Delay(plan, "102", RefDelayReason.ОтборКерна, 30);
				var cells = Sheet(Build("CE7019E2-BC91-431A-8B1A-A2EAFA32C849", new[] { plan }, 2024, "{\"Years\":[2024],\"ActualizationDate\":\"2024-06-30\"}"), 1, out _);
				Assert.Equal("102 Южное", cells["B24"]);
			}
		}

		[Fact]
		public void ОперативныйГрафикDrawsTheGroupsDaysAndTheCycleSheet()
		{
			using (var rows = new PlanRows())
			{
				var plan = TwoWells(rows);
				rows.Signature("Иванов И.И.", 1, 1);
				var info = Build("62FC84E2-DAF2-4DD5-A57B-0529F909DE6C", new[] { plan }, 2024, "{\"WithFact\":false}");
				// Without facts the business-plan sheet is removed.
				Assert.Equal(3, Sheets(info));
				var chart = Sheet(info, 1, out var chartName);
				Assert.Equal("Оперативный график", chartName);
				Assert.Equal(new[] { "2024", "ДОС" }, new[] { chart["B1"], chart["C1"] });
				Assert.Equal("БК Бр-1", chart["B16"]);
				Assert.Equal("Южное", chart["E16"]);
				// Days from J (01.01): 101's drilling from 01.02 (AO), 102's from 01.04 (CW); ГРП under 101.
				Assert.Equal(new[] { "101", "102", "ГРП" }, new[] { chart["AO15"], chart["CW15"], chart["AO17"] });
				Assert.Equal(new[] { "Бурение", "Передвижка", "Освоение" }, new[] { chart["AC20"], chart["AC22"], chart["AC24"] });
				// The top signature block, moved down by the legend's rows.
				Assert.Equal(new[] { "УТВЕРЖДАЮ", "Филиала ДОС", "_________________Иванов И.И." }, new[] { chart["F34"], chart["F36"], chart["F38"] });
				var cycle = Sheet(info, 2, out _);
				Assert.Equal(new[] { "101", "102", "3000", "2500", "ГРП" }, new[] { cycle["H6"], cycle["H7"], cycle["L6"], cycle["L7"], cycle["Q6"] });
				Assert.Equal(new[] { "101", "102" }, new[] { Sheet(info, 3, out _)["AM5"], Sheet(info, 3, out _)["CU5"] });
			}
		}

		[Fact]
		public void ОперативныйГрафикLinesNonLeapYearsUpWithTheLeapYearsDays()
		{
			using (var rows = new PlanRows())
			{
				var plan = rows.Plan(2023);
				rows.Well(plan, "201", "2023-03-01", "2023-03-20", 1000, 0, null, PlanRows.W(RefWork.Бурение, "2023-03-01", "2023-03-20"));
				var info = Build("62FC84E2-DAF2-4DD5-A57B-0529F909DE6C", new[] { plan }, 2023, "{\"WithFact\":false}");
				var chart = Sheet(info, 1, out _);
				// 01.03 is in the column of 01.03 of a leap year (day 61 from J): BR.
				Assert.Equal("201", chart["BR15"]);
				// 29.02 (BQ) is hidden by a column list that stands before the sheet data, as the schema orders it.
				using (var doc = SpreadsheetDocument.Open(new MemoryStream(info.Body), false))
				{
					var sheet = ((WorksheetPart)doc.WorkbookPart.GetPartById(doc.WorkbookPart.Workbook.Sheets.Elements<S.Sheet>().First().Id)).Worksheet;
					Assert.Contains(sheet.GetFirstChild<S.SheetData>().ElementsBefore().OfType<S.Columns>().SelectMany(f => f.Elements<S.Column>()), f => f.Min <= 69 && f.Max >= 69 && f.Hidden?.Value == true);
				}
			}
		}

		[Fact]
		public void ГрафикСтроительстваЭбWritesAWellPerRowSignaturesAndLegend()
		{
			using (var rows = new PlanRows())
			{
				var plan = TwoWells(rows);
				rows.Signature("Петров П.П.", 2, 0);
				var cells = Sheet(Build("0E3340BD-B794-4824-9588-AF747319D3F9", new[] { plan }, 2024, null), 1, out _);
				Assert.Equal(new[] { "Южное", "12", "101", "БК", "БУ-1" }, new[] { "B10", "C10", "D10", "E10", "F10" }.Select(f => cells[f]));
				Assert.Equal("102", cells["D11"]);
				// The bottom signature on the right (U), position unknown.
				Assert.Equal(new[] { "Неизвестно", "Петров П.П." }, new[] { cells["U3"], cells["U5"] });
				Assert.Equal(new[] { "Бурение", "Освоение", "Передвижка" }, new[] { cells["C13"], cells["C14"], cells["C15"] });
			}
		}

		[Fact]
		public void СравнениеГрафиковWritesASheetPerPlanWithTheClusterBlock()
		{
			using (var rows = new PlanRows())
			{
				var plan = TwoWells(rows);
				var other = rows.Plan(2024);
				rows.Well(other, "101", "2024-06-01", "2024-07-01", 3000, 0, null, PlanRows.W(RefWork.Бурение, "2024-06-01", "2024-07-01"));
				var info = Build("15F159FF-D58E-4468-8FE8-8CB9337464E1", new[] { plan }, 2024, "{\"CompareWithPlan\":\"" + other + "\"}");
				Assert.Equal(2, Sheets(info));
				var first = Sheet(info, 1, out _);
				// The cluster: field, name, wells, drilled in the year, first and last work's dates, the work rows.
				Assert.Equal(new[] { "Южное", "12", "2", "2" }, new[] { first["B10"], first["D10"], first["E10"], first["F10"] });
				Assert.Equal(new[] { "бурение", "осв.с ГРП", "обустройство", "запуск скв" }, new[] { first["I10"], first["I11"], first["I12"], first["I13"] });
				// Wells in drilling, moves in the year, ГРП; the contractor and the brigade.
				Assert.Equal(new[] { "2", "1", "1" }, new[] { first["W10"], first["W11"], first["W12"] });
				Assert.Equal(new[] { "БК", "Бр-1" }, new[] { first["E11"], first["E13"] });
				var second = Sheet(info, 2, out _);
				Assert.Equal(new[] { "1", "1" }, new[] { second["E10"], second["W10"] });

				// By contractor with the rig's works only: БК's group, then СБ's, whose contractor, rig
				// and brigade rows start below БК's.
				var sb = rows.Well(plan, "103", "2024-09-01", "2024-10-01", 2000, 0, null, PlanRows.W(RefWork.Бурение, "2024-09-01", "2024-10-01"));
				using (var ctx = CrsDataHelper.CreateWellsiteContext())
					ctx.CRS_drill_plan_well.Where(f => f.dbid == sb).Set(f => f.drillCompany, "СБ").Update();
				var cells = Sheet(Build("15F159FF-D58E-4468-8FE8-8CB9337464E1", new[] { plan }, 2024, "{\"VisibleWorks\":\"ForecastWorks\",\"GroupMode\":\"ByDrillCompany\"}"), 1, out _);
				Assert.Equal(new[] { "бурение", "запуск скв", "бурение", "запуск скв" }, new[] { cells["I10"], cells["I11"], cells["I14"], cells["I15"] });
				Assert.Equal(new[] { "Подрядчик", "БУ", "бур. бригада", "Подрядчик", "БУ", "бур. бригада" },
					new[] { "D11", "D12", "D13", "D14", "D15", "D16" }.Select(f => cells[f]));
			}
		}

		[Fact]
		public void ТзИКтчReturnsItsTemplate()
		{
			var info = Build("322FD066-09C9-4404-BDC6-58410FD8C260", new[] { Guid.NewGuid() }, 2024, null);
			Assert.Equal("ТЗ и КТЧ", Sheet(info, 1, out var name)["A1"]);
			Assert.Equal("ТЗ и КТЧ", name);
		}
	}
}
