/*
 * Turns plan and fact timed items into drilling-rig report rows, one row per profile type and one
 * column per month from the start date up to the final date. Plan and fact items are tagged,
 * merged and grouped by profile type. For each month the items overlapping it are split back into
 * plan and fact. Each side's rig count is the peak daily total of item values in that month. Calc
 * is the public entry point.
 */
using crs.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace crs.reports.FactReports.OperativeReportPrimitives
{
    public class DrillingRigRowAggregator
    {
        public IEnumerable<OperativeReportDataRow> Calc(PlanFactData planFactData, DateTime startDateInclusive, DateTime finalDateExclusive)
        {
            return CalcMonthlyBenchCountDataRows(planFactData, startDateInclusive, finalDateExclusive);
        }

        private IEnumerable<OperativeReportDataRow> CalcMonthlyBenchCountDataRows(PlanFactData planFact, DateTime startDateInclusive, DateTime finalDateExclusive)
        {
            // The flag lets plan and fact items share one grouping by profile type and be
            // separated again per month.
            var planData = planFact.Plan.EmptyIfNull().Select(x => new {x, fact = false});
            var factData = planFact.Fact.EmptyIfNull().Select(x => new {x, fact = true});

            // A type present only on one side still gets a row; the other side then counts 0 on
            // every day, so its monthly value is 0.
            var itemsTypeGroupedList = planData
                .Concat(factData)
                .GroupBy(npvDataItem => npvDataItem.x.ProfileType)
                .Select(g => g);

            var result = new List<OperativeReportDataRow>();
            foreach (var dataGroup in itemsTypeGroupedList)
            {
                var drillingRigRow = new OperativeReportDataRow {Group = OperativeReportHelper.GetGroupByWellType(dataGroup.Key)};
                result.Add(drillingRigRow);

                // The first column's Time is the start date itself, which may fall mid-month;
                // later months step by GetNextMonthDate.
                for (var currentDate = startDateInclusive; currentDate < finalDateExclusive; currentDate = OperativeReportHelper.GetNextMonthDate(currentDate))
                {
                    var currentMonthStart = currentDate.StartOfMonth();
                    DateTime nonfixedEnd = currentDate.EndOfMonthFixed();
                    // The last month is cut at the range end, so a range ending mid-month yields a
                    // short final period.
                    DateTime currentMonthEnd = nonfixedEnd < finalDateExclusive ? nonfixedEnd : finalDateExclusive;

                    // A missing Begin or End is widened to the earliest or latest date, so an
                    // open-ended item overlaps every month on that side. Example: an item from 10
                    // March to 20 April passes for both March and April.
                    var timedDatas = dataGroup
                        .Where(dataGroupItem =>
                            DateTimeHelper.IsOverlap(currentMonthStart, currentMonthEnd, dataGroupItem.x.Begin.GetValueOrDefault(DateTime.MinValue), dataGroupItem.x.End.GetValueOrDefault(DateTime.MaxValue)));

                    // Example: rig A (value 1) on days 1–10 and rig B (value 1) on days 5–20 give
                    // daily totals of 1, 2 and 1, so the month counts 2, not 3.
                    var factMaxSum = CalcDrillRigCount(currentMonthStart, currentMonthEnd, timedDatas
                        .Where(x => x.fact)
                        .Select(x => x.x));
                    var planMaxSum = CalcDrillRigCount(currentMonthStart, currentMonthEnd, timedDatas
                        .Where(x => !x.fact)
                        .Select(x => x.x));

                    var currentCol = new OperativeReportDataCol
                    {
                        Time = currentDate,
                        Plan = planMaxSum,
                        Fact = factMaxSum
                    };

                    drillingRigRow.Columns.Add(currentCol);
                }
            }
            return result;
        }

        private int CalcDrillRigCount(DateTime currentMonthStart, DateTime currentMonthEnd, IEnumerable<ITimedData> dataList)
        {
            var sums = new List<int>();
            // Walks the period day by day, both ends inclusive, and records the total value of the
            // items active on each day.
            for (var currentTime = currentMonthStart;
                currentTime <= currentMonthEnd;
                currentTime = OperativeReportHelper.GetNextDayDate(currentTime))
            {
                var dailySum = dataList
                    .Where(dataItem => dataItem.Begin <= currentTime && currentTime <= dataItem.End)
                    .Sum(x => x.Value);
                // The cast drops any fractional part of a daily total, so 1.5 becomes 1.
                sums.Add((int) dailySum);
            }
            // The month's figure is the largest daily total, the peak number of rigs working at
            // once.
            return sums.Max();
        }
    }
}
