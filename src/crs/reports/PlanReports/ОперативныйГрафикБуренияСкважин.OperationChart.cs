using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using crs.Api;
using crs.Helpers;
using DrillProject.Data.Reference;
using DrillProject.Data.Setting;
using static crs.Api.ReportData;
using static crs.reports.CrsExcelHelperBase;

namespace crs.reports.PlanReports
{
	internal sealed partial class ОперативныйГрафикБуренияСкважин : CrsExcelReportBuilderBase
	{
		/// <summary>Sheet 3: the first group's block (the header is the row above).</summary>
		private const int ChartSheet3Row = 5;

		/// <summary>
		/// Sheets 1 and 3, the day-by-day chart of the plan year: the signatures on sheet 1 (they set
		/// where its chart starts: AddSignatures gives the row after the title, the header follows),
		/// then a 3-row block per group of wells, grouped as on the cycle sheet (by contractor and
		/// brigade, or by field): the group in B and the other of field/contractor in E of its middle
		/// row; the wells' names over their drilling (bold, underlined italic when drilling starts
		/// after the plan month), the rig's works (DrawRigWorks) on the middle row, ГРП/МГРП and the
		/// other operations (DrawOperations) on the last row; then the legend of the works drawn.
		/// </summary>
		private void SetDataOperationChartSheet(PlanWellInfo[] wells, PlanWellInfo[] techWells, SettingReportSignature[] signatures,
			DrillPlanItem dzo, int planMonth, DrillPlanReportArgs.GroupModeEnumSecond groupBy)
		{
			var firstRow = AddSignatures(1, signatures, dzo.DzoShortName) + 2;
			var groups = wells
				.GroupBy(f => groupBy == DrillPlanReportArgs.GroupModeEnumSecond.ByLocality ? f.LocalityName : f.DrillCompanyName + " " + f.DrillBrigade)
				.OrderBy(f => f.Key)
				.ToArray();
			var legend = new List<Tuple<Guid, SettingWorkColor>>();
			foreach (var sheet in new[] { 1, 3 })
			{
				var row = sheet == 1 ? firstRow : ChartSheet3Row;
				if (groups.Length > 1)
					CopyExcelRows(GetWorksheet(sheet), row, row + 2, groups.Length - 1);
				foreach (var group in groups)
				{
					var other = group.Select(f => groupBy == DrillPlanReportArgs.GroupModeEnumSecond.ByLocality ? f.DrillCompanyName : f.LocalityName)
						.FirstOrDefault(f => !string.IsNullOrEmpty(f));
					SetExcelValue(GetWorksheet(sheet), "B" + (row + 1), string.IsNullOrWhiteSpace(group.Key) ? "(нет информации)" : group.Key);
					SetExcelValue(GetWorksheet(sheet), "E" + (row + 1), other ?? "(нет информации)");
					var drawn = DrawRigWorks(sheet, group.ToArray(), row + 1, dzo.PlanYear, planMonth);
					drawn.AddRange(DrawOperations(sheet, group.ToArray(), row + 2, dzo.PlanYear, planMonth));
					if (sheet == 1)
						legend.AddRange(drawn);
					row += 3;
				}
				if (sheet == 1)
					DrawLegendSquare(1, legend, row + 2);
			}
		}

		/// <summary>
		/// The works of the drilling rig (RefWork.RigWorks) of the wells within the year, as cell
		/// fills over the day columns (the first day column is J on sheet 1, H on the others; rounded
		/// to the nearest midnight, a non-leap year skipping 29 February's column), the well's name
		/// over its drilling and ГРП/МГРП under it.
		/// </summary>
		private List<Tuple<Guid, SettingWorkColor>> DrawRigWorks(int sheetNum, PlanWellInfo[] wells, int row, int year, int planMonth)
		{
			var startOfYear = new DateTime(year, 1, 1);
			var firstColumn = sheetNum > 1 ? 8 : 10;
			int Day(DateTime date)
			{
				var day = date.TimeOfDay.Hours < 12 ? date.StartOfDay() : date.StartOfDay().AddDays(1);
				day = day < startOfYear ? startOfYear : day > startOfYear.AddYears(1) ? startOfYear.AddYears(1) : day;
				return (day - startOfYear).Days + (year % 4 == 0 || day <= new DateTime(year, 2, 28) ? 0 : 1);
			}

			var list = new List<Tuple<Guid, SettingWorkColor>>();
			var works = wells.SelectMany(well => well.Works.Select(work => new { work, well }))
				.Where(f => f.work.RefWorkId != null && RefWork.RigWorks.Contains(f.work.RefWorkId.Value))
				.Where(f => f.work.BeginDate < startOfYear.AddYears(1) && f.work.EndDate > startOfYear)
				.OrderBy(f => f.work.BeginDate);
			foreach (var f in works)
			{
				var columnFrom = firstColumn + Day(f.work.BeginDate);
				var columnTo = firstColumn + Day(f.work.EndDate) - 1;
				if (columnTo < columnFrom)
					continue;
				var workSetting = GetWorkSetting(f.work, f.well);
				list.Add(new Tuple<Guid, SettingWorkColor>(f.work.RefWorkId.Value, workSetting));
				SetCellStyle(GetWorksheet(sheetNum), columnFrom, row, columnTo, row,
					backGroundColor: workSetting.BackgroundColorArgb,
					patternType: _patternsCell.ContainsKey(workSetting.HatchStyle) ? _patternsCell[workSetting.HatchStyle] : PatternTypes.Solid,
					patternColor: workSetting.HatchStyle > 0 ? workSetting.ForegroundColorArgb : (int?) null,
					borderPositions: new[] { BorderPosition.Around },
					borderLineType: LineType.Thin,
					borderColor: workSetting.BorderColorArgb);
				if (f.work.RefWorkId == RefWork.Бурение)
				{
					SetExcelValue(GetWorksheet(sheetNum), columnFrom, row - 1, f.well.WellName);
					SetCellStyle(GetWorksheet(sheetNum), Help.GetColumnByNumber(columnFrom), row - 1,
						fontStyle: f.work.BeginDate.Year == year && f.work.BeginDate.Month > planMonth
							? new[] { FontStyle.Underline, FontStyle.Italic, FontStyle.Bold }
							: new[] { FontStyle.Bold });
					if (f.well.GrpCount > 0)
						SetExcelValue(GetWorksheet(sheetNum), columnFrom, row + 1, f.well.GrpCount == 1 ? "ГРП" : "МГРП");
				}
			}
			return list;
		}
	}
}
