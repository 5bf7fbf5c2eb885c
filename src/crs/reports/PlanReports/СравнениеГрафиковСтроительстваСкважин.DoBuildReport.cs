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
	internal sealed partial class СравнениеГрафиковСтроительстваСкважин : CrsExcelReportBuilderBase
	{
		/// <summary>A sheet: the plan's name, the first cluster's 4-row block, the legend row below it.</summary>
		private const int TitleRow = 8;
		private const int ClusterRow = 10;

		/// <summary>
		/// A sheet per plan (the report's plans, then Args' CompareWithPlan), each with the plan's
		/// wells by cluster (ClusterGroupDataSet: a block per cluster, its works of the year drawn by
		/// month) and the legend. The signatures are written first, at their fixed rows, so every
		/// sheet copied from the first carries them. The year is the first of Args' Years, else the
		/// period's first.
		/// </summary>
		protected override void DoBuildReport(CrsContext ctx, object workbook, DateTime startDateInclusive, DateTime finalDateExclusive,
			IQueryable<Guid> objects, Guid objectsType, ReportBuilderArg stages)
		{
			var args = stages.Args != null ? JsonConvert.DeserializeObject<ReportData.DrillPlanReportArgs>(stages.Args) : null;
			var year = args?.Years != null && args.Years.Any() ? args.Years.Min() : startDateInclusive.Year;
			var planIds = objects.ToArray();
			if (args?.CompareWithPlan != null && !planIds.Contains(args.CompareWithPlan.Value))
				planIds = planIds.Concat(new[] { args.CompareWithPlan.Value }).ToArray();
			var plans = planIds.Select(id => CrsPlanHelperEx.GetDrillPlan(Identity, id)).ToArray();

			_settingsWorkColors.AddRange(PlanScheduleSettings.WorkColors(ctx));
			foreach (var param in PlanScheduleSettings.GraphicParams(ctx, Identity.Name, PlanScheduleSettings.СравнениеГрафиков))
				_settingGraphicParam[param.Key] = param.Value;
			_refPositionDictionary = PlanScheduleSettings.Positions(ctx);
			_refWorkDictionary = ctx.CRS_ref_work.ToDictionary(f => f.dbid);
			_refWellKindDictionary = ctx.CRS_ref_well_kind.ToDictionary(f => f.dbid);
			_refFormationDictionary = ctx.CRS_ref_formation.ToDictionary(f => f.dbid);

			var shift = AddSignatures(PlanScheduleSettings.Signatures(ctx, plans.Select(f => Guid.Parse(f.PlanDzoId)).Take(1).ToArray()));
			if (plans.Length > 1)
				CopyExcelSheet(1, plans.Length - 1);

			for (var sheet = 1; sheet <= plans.Length; sheet++)
			{
				var plan = plans[sheet - 1];
				SetExcelValue(GetWorksheet(sheet), "B" + (TitleRow + shift), plan.DzoShortName + " " + plan.PlanTypeName + " " + plan.PlanYear);
				var clusters = ctx.GetPlannedWellInfos(Identity, planId: plan.PlanId)
					.Where(f => f.Works.Any(w => w.BeginDate.Year <= year && w.EndDate.Year >= year))
					.GroupBy(f => f.SmbClusterId)
					.OrderBy(f => f.SelectMany(w => w.Works).Min(w => (DateTime?) w.BeginDate))
					.ToArray();
				var row = ClusterRow + shift;
				if (clusters.Length > 1)
					CopyExcelRows(GetWorksheet(sheet), row, row + 3, clusters.Length - 1);
				var legend = new List<Tuple<Guid, SettingWorkColor>>();
				foreach (var cluster in clusters)
					legend.AddRange(ClusterGroupDataSet(cluster.ToArray(), sheet, year,
						args?.VisibleWorks ?? ReportData.DrillPlanReportArgs.VisibleWorksEnum.Plan,
						args?.GroupMode ?? ReportData.DrillPlanReportArgs.GroupModeEnum.DrillingWzByDrillingWz, ref row));
				DrawLegendSquare(sheet, legend.Distinct().ToList(), clusters.Any() ? row + 1 : row + 5);
			}
		}
	}
}
