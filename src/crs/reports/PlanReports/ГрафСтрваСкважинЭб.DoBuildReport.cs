using System;
using System.Collections.Generic;
using System.Linq;
using Crs.Db;
using crs.Api;
using crs.Helpers;
using crs.model.Reports;
using DrillProject.Data.Setting;
using Newtonsoft.Json;

namespace crs.reports.PlanReports
{
	internal sealed partial class ГрафСтрваСкважинЭб : CrsExcelReportBuilderBase
	{
		/// <summary>Sheet 1: the wells' row (B..H, months I..T), the legend row below it.</summary>
		private const int WellRow = 10;
		private const int LegendRow = 12;

		/// <summary>
		/// The schedule of the wells of the plans (objects of type ReportData.DrillPlan): signatures
		/// first (they sit at fixed rows), then a row per well with its works of the year drawn by
		/// month, then the legend.
		/// The year is the first of Args' Years, else the period's first.
		/// </summary>
		protected override void DoBuildReport(CrsContext ctx, object workbook, DateTime startDateInclusive, DateTime finalDateExclusive,
			IQueryable<Guid> objects, Guid objectsType, ReportBuilderArg stages)
		{
			var args = stages.Args != null ? JsonConvert.DeserializeObject<ReportData.DrillPlanReportArgs>(stages.Args) : null;
			var year = args?.Years != null && args.Years.Any() ? args.Years.Min() : startDateInclusive.Year;
			var wells = objects.ToArray().SelectMany(id => ctx.GetPlannedWellInfos(Identity, planId: id))
				.Where(f => f.Works.Any(w => w.BeginDate.Year <= year && w.EndDate.Year >= year))
				.OrderBy(f => f.LocalityName).ThenBy(f => f.ClusterName).ThenBy(f => f.DrillBegin).ThenBy(f => f.WellName)
				.ToArray();

			_settingsWorkColors = PlanScheduleSettings.WorkColors(ctx);
			_settingGraphicParam = PlanScheduleSettings.GraphicParams(ctx, Identity.Name, PlanScheduleSettings.ГрафСтрваСкважинЭб);
			_refPositionDictionary = PlanScheduleSettings.Positions(ctx);
			_refWorkDictionary = ctx.CRS_ref_work.ToDictionary(f => f.dbid);
			_refWellKindDictionary = ctx.CRS_ref_well_kind.ToDictionary(f => f.dbid);
			_refFormationDictionary = ctx.CRS_ref_formation.ToDictionary(f => f.dbid);

			var shift = AddSignatures(PlanScheduleSettings.Signatures(ctx, wells.Select(f => f.SmbDzoId).Distinct().ToArray()));
			SetExcelValue(GetWorksheet(1), "B8", "График строительства скважин на " + year + " г.");

			var row = WellRow + shift;
			if (wells.Length > 1)
				CopyExcelRows(GetWorksheet(1), row, row, wells.Length - 1);
			var legend = new List<Tuple<Guid, SettingWorkColor>>();
			foreach (var well in wells)
			{
				SetExcelValue(GetWorksheet(1), "B" + row, well.LocalityName);
				SetExcelValue(GetWorksheet(1), "C" + row, well.ClusterName);
				SetExcelValue(GetWorksheet(1), "D" + row, well.WellName);
				SetExcelValue(GetWorksheet(1), "E" + row, well.DrillCompanyName);
				SetExcelValue(GetWorksheet(1), "F" + row, well.DrillRig);
				SetExcelValue(GetWorksheet(1), "G" + row, well.DrillBegin);
				SetExcelValue(GetWorksheet(1), "H" + row, well.DrillEnd);
				foreach (var work in well.Works.Where(w => w.BeginDate.Year <= year && w.EndDate.Year >= year))
				{
					var setting = GetWorkSetting(work, well);
					DrawShape(1, work, row, year, setting, GetTextForShape(work, well, year));
					if (work.RefWorkId.HasValue)
						legend.Add(Tuple.Create(work.RefWorkId.Value, setting));
				}
				row++;
			}
			DrawLegendSquare(1, legend, LegendRow + shift + Math.Max(wells.Length - 1, 0));
		}
	}
}
