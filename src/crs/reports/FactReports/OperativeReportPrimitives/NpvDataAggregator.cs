/*
 * Builds one report row per profile type found in the fact NPV items, with a column for each month
 * step at which a fact item is current. Each column holds the summed fact delay values, the summed
 * base work values of the same type, the delay share as a percentage, and the average of the plan
 * values current at that step. Items are selected through OperativeReportHelper.GetCurrentItems,
 * so an item counts from the first day of the month it begins in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using crs.reports.FactReports.OperationReportDateChecker;
using DrillProject.Chart.Base;

namespace crs.reports.FactReports.OperativeReportPrimitives
{
    public class NpvDataAggregator
    {
        public IEnumerable<OperativeReportDataRow> Calc(
            PlanFactData planFactData,
            DateTime startDateInclusive,
            DateTime finalDateExclusive)
        {
            return CalcMonthlyDataRows(planFactData, startDateInclusive, finalDateExclusive);
        }

        private IEnumerable<OperativeReportDataRow> CalcMonthlyDataRows(
            PlanFactData planFactData,
            DateTime startDateInclusive,
            DateTime finalDateExclusive)
        {
            var npvItemsEnumerator =
                OperativeReportHelper.GetItemsFactDataGroupedByType(planFactData.Fact);

            var npvBaseItemsEnumerator =
                OperativeReportHelper.GetItemsFactDataGroupedByType(planFactData.FactBase);

            var planTimeNpvItemsEnumerator =
                OperativeReportHelper.GetItemsFactDataGroupedByType(planFactData.Plan);

            var result = new List<OperativeReportDataRow>();
            foreach (var npvDataGroup in npvItemsEnumerator)
            {
                var operativeReportDataRow = new OperativeReportDataRow
                {
                    Group = OperativeReportHelper.GetGroupByWellType(npvDataGroup.Key)
                };
                result.Add(operativeReportDataRow);

                // Base and plan groups are matched by the fact group's key; GroupBy keys are
                // distinct, so SingleOrDefault finds at most one, and a missing group becomes an
                // empty sequence in GetCurrentItems.
                var npvBaseDataGroup =
                    npvBaseItemsEnumerator.SingleOrDefault(x => x.Key == npvDataGroup.Key);

                var planTimeNpvDataGroup =
                    planTimeNpvItemsEnumerator.SingleOrDefault(x => x.Key == npvDataGroup.Key);

                for (var currentMonthDate = startDateInclusive;
                    currentMonthDate < finalDateExclusive;
                    currentMonthDate = OperativeReportHelper.GetNextMonthDate(currentMonthDate))
                {
                    var monthStart = CrsWellsiteReportHelper.StartOfMonth(currentMonthDate);
                    var monthEnd = CrsWellsiteReportHelper.EndOfMonth(currentMonthDate);

                    var endTime = monthEnd < finalDateExclusive
                        ? monthEnd
                        : finalDateExclusive;

                    var currentNpvGroupItems =
                        OperativeReportHelper.GetCurrentItems(npvDataGroup, currentMonthDate);

                    var currentNpvBaseGroupItems =
                        OperativeReportHelper.GetCurrentItems(npvBaseDataGroup, currentMonthDate);

                    var currentPlanTimeNpvGroupItems =
                        OperativeReportHelper.GetCurrentItems(planTimeNpvDataGroup, currentMonthDate);

                    // Months without current fact items get no column; base and plan items alone
                    // never create one.
                    if (currentNpvGroupItems.Any())
                    {
                        var factNpvDelay =
                            currentNpvGroupItems.Sum(x => x.Value);

                        var factNpvWork =
                            currentNpvBaseGroupItems.Sum(x => x.Value);

                        var planNpv =
                            CalcPlanNpv(currentPlanTimeNpvGroupItems);

                        // Fact is the share of delay in total time: a delay of 20 and work of 80
                        // give 20 / (80 + 20) * 100 = 20. When the summed work is zero or
                        // negative, the share is fixed at 100, which also avoids dividing by zero
                        // when both sums are 0.
                        var column = new OperativeReportDataCol
                        {
                            Time = currentMonthDate,
                            Plan = planNpv,
                            Fact = factNpvWork > 0 ? factNpvDelay / (factNpvWork + factNpvDelay) * 100 : 100,
                            FactNpvWork = factNpvWork,
                            FactNpvDelay = factNpvDelay
                        };

                        operativeReportDataRow.Columns.Add(column);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns 0 for an empty set because Average throws on an empty sequence; otherwise it
        /// returns the mean, so values 10 and 30 give 20.
        /// </summary>
        private static float CalcPlanNpv(IEnumerable<ITimedData> currentPlanTimeNpvs)
        {
            if (!currentPlanTimeNpvs.Any())
            {
                return 0;
            }

            return currentPlanTimeNpvs.Average(x => x.Value);
        }
    }
}
