/*
 * Turns plan and fact timed items into one report row per profile type found in the fact data,
 * with a column for each month step at which a fact item is active. Each column holds the peak
 * daily count of overlapping items, for fact and for plan, from the month date to the smaller of
 * the month end and the window end. Plan items only count for types that also exist in the fact
 * data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using crs.reports.FactReports.OperationReportDateChecker;
using DrillProject.Chart.Base;

namespace crs.reports.FactReports.OperativeReportPrimitives
{
    public class FinishedWellRowAggregator
    {
        public IReadOnlyCollection<OperativeReportDataRow> Calc(
            PlanFactData planFactData,
            DateTime startDateInclusive,
            DateTime finalDateExclusive)
        {
            return CalcMonthlyDataRows(planFactData, startDateInclusive, finalDateExclusive);
        }

        /// <summary>
        /// Month steps start at startDateInclusive and advance with AddMonths, so they keep its day
        /// of month: a start of 15 Jan and an end of 10 Mar give steps on 15 Jan and 15 Feb only.
        /// </summary>
        private IReadOnlyCollection<OperativeReportDataRow> CalcMonthlyDataRows(
            PlanFactData planFactData,
            DateTime startDateInclusive,
            DateTime finalDateExclusive)
        {
            var factItemsGroupedByWellType =
                GetItemsFactDataGroupedByType(planFactData.Fact);

            var planTimeNpvItemsEnumerator =
                GetItemsFactDataGroupedByType(planFactData.Plan);

            var result = new List<OperativeReportDataRow>();
            foreach (var factDataGroup in factItemsGroupedByWellType)
            {
                var operativeReportDataRow = new OperativeReportDataRow
                {
                    Group = OperativeReportHelper.GetGroupByWellType(factDataGroup.Key)
                };
                result.Add(operativeReportDataRow);

                // GroupBy yields distinct keys, so at most one plan group matches; when none does,
                // the value is null and GetCurrentItems turns it into an empty sequence.
                var factItemsCorrespondingToPlanDataGroup =
                    planTimeNpvItemsEnumerator.SingleOrDefault(x => x.Key == factDataGroup.Key);

                for (var currentMonthDate = startDateInclusive;
                    currentMonthDate < finalDateExclusive;
                    currentMonthDate = OperativeReportHelper.GetNextMonthDate(currentMonthDate))
                {
                    var monthStart = CrsWellsiteReportHelper.StartOfMonth(currentMonthDate);
                    var monthEnd = CrsWellsiteReportHelper.EndOfMonth(currentMonthDate);

                    // Clamps the counting window so that a partial last month stops at the
                    // exclusive end date.
                    var endTime = monthEnd < finalDateExclusive
                        ? monthEnd
                        : finalDateExclusive;

                    var currentFactGroupItems =
                        GetCurrentItems(factDataGroup, currentMonthDate).ToArray();

                    var currentPlanItems =
                        GetCurrentItems(factItemsCorrespondingToPlanDataGroup, currentMonthDate).ToArray();

                    // A month with no active fact item gets no column at all, even when plan items
                    // are active then.
                    if (currentFactGroupItems.Any())
                    {
                        var finishedWells =
                            GetFinishedWells(currentFactGroupItems, currentMonthDate, endTime);

                        var finishedWellsPlan =
                            GetFinishedWells(currentPlanItems, currentMonthDate, endTime);

                        var column = new OperativeReportDataCol
                        {
                            Time = currentMonthDate,
                            Plan = finishedWellsPlan,
                            Fact = finishedWells
                        };

                        operativeReportDataRow.Columns.Add(column);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Steps one day at a time from beginTime up to but not including endTime and keeps the
        /// highest number of items whose Begin..End range, both ends inclusive, contains that
        /// instant; an empty range or no items gives 0. Example: items spanning days 1–10 and 5–20
        /// overlap on days 5 to 10, so 2 is returned.
        /// </summary>
        private int GetFinishedWells(
            IEnumerable<ITimedData> items,
            DateTime beginTime,
            DateTime endTime)
        {
            var maxItemsCount = 0;
            for (var currentTime = beginTime;
                currentTime < endTime;
                currentTime = currentTime.AddDays(1))
            {
                var itemsCount =
                    items.Where(item =>
                            item.Begin <= currentTime &&
                            currentTime <= item.End)
                        .Count();

                if (maxItemsCount < itemsCount)
                {
                    maxItemsCount = itemsCount;
                }
            }

            return maxItemsCount;
        }

        private static IEnumerable<IGrouping<string, ITimedData>> GetItemsFactDataGroupedByType(
            IEnumerable<ITimedData> items)
        {
            return (items ?? Enumerable.Empty<ITimedData>())
                .GroupBy(npvDataItem => npvDataItem.ProfileType)
                .Select(g => g);
        }

        /// <summary>
        /// Unlike OperativeReportHelper.GetCurrentItems, this compares the raw Begin, so an item
        /// counts only if it has begun by the month date itself; a null Begin compares false and
        /// the item is skipped.
        /// </summary>
        private static IEnumerable<ITimedData> GetCurrentItems(
            IGrouping<string, ITimedData> npvDataGroup, DateTime currentTime)
        {
            return npvDataGroup == null
                ? Enumerable.Empty<ITimedData>()
                : npvDataGroup
                    .Where(npvDataGroupItem => npvDataGroupItem.Begin <= currentTime &&
                                               currentTime < npvDataGroupItem.End);
        }
    }
}
