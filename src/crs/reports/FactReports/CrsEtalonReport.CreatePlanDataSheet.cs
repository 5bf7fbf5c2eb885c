/*
 * Adds one Excel worksheet of planned drilling indicators for each approved annual-distribution
 * drill plan whose year falls in the report period. Plans are selected and filtered by the
 * requested objects first. One wellsite context is then opened and shared by every plan's well
 * query. For each plan, its planned wells are split by drill type, and each type gets a block of
 * labelled counts and totals in columns 1 and 2.
 */
using crs.Api;
using crs.DrillPlan;
using crs.Helpers;
using crs.model.Reports;
using Crs.Db;
using Crs.Db.Integration.Smb;
using DrillProject.Common.Helper;
using NLog;
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.Linq;
using WellInfoCalculator = crs.Helpers.WellInfoCalculator;

namespace crs.reports.FactReports
{
    internal partial class CrsEtalonReport : CrsReportBase
    {
        static readonly ILogger Log = LogManager.GetCurrentClassLogger();
        private void CreatePlanDataSheet(DateTime tMinInclusive, DateTime tMaxExclusive, Guid[] objects, Guid objectType, CrsContext ctx, ExcelWorkbook workbook)
        {
            // The last year uses the instant just before the exclusive end, so a period ending
            // 2024-01-01 covers plans up to 2023. Plans are deduplicated on the same two fields
            // that build the worksheet name, since EPPlus rejects duplicate sheet names.
            var plans = CrsPlanHelperEx.GetDrillPlans(ctx, Identity)
                .Where(f => f.PlanTypeId == DrillPlanType.AnnualDistribution)
                .Where(f => f.PlanStatus == DrillPlanStatus.Approved)
                .Where(f => MathHelper.InRange(f.PlanYear, tMinInclusive.Year, tMaxExclusive.AddTicks(-1).Year))
                .Distinct(f => new { f.DzoShortName, f.PlanDrillType })
                .ToArray();

            // Narrowing happens after deduplication, so it only drops plans and cannot bring back
            // a removed duplicate.
            plans = FilterByObjects(plans, objects, objectType).ToArray();
            CrsHelper.WriteEntry(Log, "Отчет Эталон, планы для отчета:" + string.Join(", ", plans.Select(f => f.PlanName).ToArray()));
            CrsHelper.FlushLog();

            // The context is disposed only after all plans are written.
            using (var wellsiteCtx = CrsDataHelper.CreateWellsiteContext(null))
            {
                foreach (var plan in plans)
                {
                    var wsName = "Плановые показатели " + plan.DzoShortName + " (" + CrsHelper.GetEnumDisplayName(plan.PlanDrillType, true) + ")";
                    var workSheet = workbook.Worksheets.Add(wsName);

                    var planWells = CrsDataHelper.GetPlannedWellInfos(
                        wellsiteCtx,
                        Identity,
                        tMinInclusive.Year,
                        tMaxExclusive.Year,
                        null,
                        DrillPlanType.AnnualDistribution,
                        DrillPlanStatus.Approved,
                        null,
                        plan.PlanId,
                        null);
                    CrsHelper.WriteEntry(Log, "Отчет Эталон, данных для плана:" + plan.PlanName + " найдено:" + planWells.Length.ToString());
                    CrsHelper.FlushLog();

                    // Each drill type writes seven rows and then skips one, so the three blocks
                    // occupy rows 1–7, 9–15 and 17–23.
                    int row = 1;
                    var drillTypes = new[] { DrillTypeEnum.Production, DrillTypeEnum.Exploration, DrillTypeEnum.Sidetrack };
                    foreach (var drillType in drillTypes)
                    {
                        var drillTypeName = CrsHelper.GetEnumDisplayName(drillType, true);
                        var typeWells = planWells.Where(f => f.DrillType == drillType).ToArray();
                        // These month records are restricted to the period, so the time and
                        // penetration totals below cover only the period.
                        var periodData = typeWells.SelectMany(f => f.MonthData(tMinInclusive, tMaxExclusive)).ToArray();
                        // The end date must fall in the half-open interval [tMinInclusive,
                        // tMaxExclusive); wells with no end date are excluded.
                        var drilledWells = typeWells
                            .Where(f => f.DrillEnd.HasValue && f.DrillEnd.Value >= tMinInclusive && f.DrillEnd.Value < tMaxExclusive)
                            .ToArray();

                        workSheet.Cells[row, 1].Value = "Кол-во законченных бурением скважин, шт. (" + drillTypeName + ")";
                        workSheet.Cells[row++, 2].Value = drilledWells.Length;
                        workSheet.Cells[row, 1].Value = "Сдача скважин, шт. (" + drillTypeName + ")";
                        workSheet.Cells[row++, 2].Value = typeWells.Count(f => f.ExplorationEnd.HasValue && f.ExplorationEnd.Value >= tMinInclusive && f.ExplorationEnd.Value < tMaxExclusive);
                        workSheet.Cells[row, 1].Value = "Ввод скважин, шт. (" + drillTypeName + ")";
                        workSheet.Cells[row++, 2].Value = typeWells.Count(f => f.ExploitationBegin.HasValue && f.ExploitationBegin.Value >= tMinInclusive && f.ExploitationBegin.Value < tMaxExclusive);
                        workSheet.Cells[row, 1].Value = "Т общее за период, сут. (" + drillTypeName + ")";
                        // DrillingDuration is summed as seconds and converted to days, so 172800
                        // seconds gives 2.00.
                        workSheet.Cells[row++, 2].Value = FloatHelper.Round(TimeSpan.FromSeconds(periodData.Sum(f => f.DrillingDuration)).TotalDays, 2);
                        workSheet.Cells[row, 1].Value = "Проходка за период, м. (" + drillTypeName + ")";
                        workSheet.Cells[row++, 2].Value = FloatHelper.Round(periodData.Sum(f => WellInfoCalculator.GetEffectivePenetration(f)), 2);

                        // MonthData is called here without the period bounds, unlike periodData.
                        var drilledData = drilledWells.SelectMany(f => f.MonthData()).ToArray();
                        CrsHelper.WriteEntry(Log, "Отчет Эталон, drilledData:" + plan.PlanName + " найдено:" + drilledData.Length.ToString());
                        CrsHelper.FlushLog();

                        workSheet.Cells[row, 1].Value = "Т общее по законченным бурением, сут. (" + drillTypeName + ")";
                        workSheet.Cells[row++, 2].Value = FloatHelper.Round(TimeSpan.FromSeconds(drilledData.Sum(f => f.DrillingDuration)).TotalDays, 2);
                        workSheet.Cells[row, 1].Value = "Проходка по законченным бурением, м. (" + drillTypeName + ")";
                        workSheet.Cells[row++, 2].Value = FloatHelper.Round(drilledData.Sum(f => WellInfoCalculator.GetEffectivePenetration(f)), 2);
                        row++;
                    }

                    // Dimension is never empty here because every drill type writes cells.
                    workSheet.Cells[workSheet.Dimension.Address].AutoFitColumns();
                }
            }
        }

        /// <summary>
        /// Returns the input unchanged when objects is null or the type is not company. Otherwise
        /// it keeps plans whose PlanDzoId, parsed as a Guid, is in objects. Guid.Parse throws on an
        /// id that is not a valid Guid.
        /// </summary>
        private static IEnumerable<DrillPlanItem> FilterByObjects(
                     IEnumerable<DrillPlanItem> query, 
                     Guid[] objects, 
                     Guid? objectType)
        {
            if (objects == null)
                return query;

            if (objectType == v_company_structure.company)
                query = query.Where(f => objects.Contains(Guid.Parse(f.PlanDzoId)));

            return query;
        }
    }
}
