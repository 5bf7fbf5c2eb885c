/*
 * Builds drilling-time report rows from plan and fact items grouped by well type through
 * OperativeReportHelper. Each fact group gives one row, matched by key to its plan group. Each
 * month where the fact group has items gives one column. In each column, summed item values are
 * the plan and fact drilling days and item counts are the well counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace crs.reports.FactReports.OperativeReportPrimitives
{
    public class DrillingTimeAggregator
    {
        public IEnumerable<OperativeReportDataRow> Calc(PlanFactData planFactData, DateTime startDateInclusive, DateTime finalDateExclusive)
        {
            return CalcMonthlyDataRows(planFactData, startDateInclusive, finalDateExclusive);
        }

        private static IEnumerable<OperativeReportDataRow> CalcMonthlyDataRows(
            PlanFactData planFactData,
            DateTime startDateInclusive,
            DateTime finalDateExclusive)
        {
            // Both groupings are listed once, so the plan lookup inside the loop does not rebuild
            // them.
            var itemsTypeGroupedFact = OperativeReportHelper.GetItemsFactDataGroupedByType(planFactData.Fact).ToList();
            var itemsTypeGroupedPlan = OperativeReportHelper.GetItemsFactDataGroupedByType(planFactData.Plan).ToList();

            var result = new List<OperativeReportDataRow>();
            // Rows come only from fact groups, so a well type with plan data and no fact data gets
            // no row.
            foreach (var drillingTimeFact in itemsTypeGroupedFact)
            {
                var drillingTimeRow = new OperativeReportDataRow {Group = OperativeReportHelper.GetGroupByWellType(drillingTimeFact.Key)};
                result.Add(drillingTimeRow);

                // At most one plan group may carry a given key; SingleOrDefault throws if two do,
                // and gives null if none matches.
                var correspondingPlanTimeGroup = itemsTypeGroupedPlan.SingleOrDefault(x => x.Key == drillingTimeFact.Key);

                for (var currentMonthStart = startDateInclusive; currentMonthStart < finalDateExclusive;
                    currentMonthStart = OperativeReportHelper.GetNextMonthDate(currentMonthStart))
                {
                    var currentDrillingTimeFact = OperativeReportHelper.GetCurrentItems(drillingTimeFact, currentMonthStart).ToList();
                    var currentDrillingTimePlan = OperativeReportHelper.GetCurrentItems(correspondingPlanTimeGroup, currentMonthStart).ToList();
                    // A month without fact items gets no column even if plan items exist, so a
                    // row's columns can skip months.
                    if (currentDrillingTimeFact.Any())
                    {
                        // Example: fact items of 12, 15 and 20 days give Fact 47 with a well count
                        // of 3; the same sums fill both the Plan/Fact fields and the day fields.
                        var sumFact = currentDrillingTimeFact.Sum(x => x.Value);
                        var sumPlan = currentDrillingTimePlan.Sum(x => x.Value);

                        var currentCol = new OperativeReportDataCol
                        {
                            Time = currentMonthStart,
                            Plan = sumPlan,
                            Fact = sumFact,
                            FactDrillingTimeDays = sumFact,
                            FactDrillingTimeWellCount = currentDrillingTimeFact.Count,
                            PlanDrillingTimeDays = sumPlan,
                            PlanDrillingTimeWellCount = currentDrillingTimePlan.Count,
                        };

                        drillingTimeRow.Columns.Add(currentCol);
                    }
                }
            }
            return result;
        }
    }
}
