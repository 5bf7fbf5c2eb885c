/*
 * Builds the contents of a summary column from the source columns it covers.
 * CalculateAggregatedData pulls the mark groups of each of four types out of the given columns and
 * gives the summary column one new group per type. CreateMarkGroup fills each new group with one
 * row per well group (NNS, GS, BNNS, BGS) through AddToRowDictSafe. CreateDataCol computes each
 * row's plan and fact with a formula chosen by metric type. Subclasses decide which columns to
 * combine and where the summary column goes.
 */
using crs.reports.FactReports.OperativeReportPrimitives;
using System;
using System.Linq;
using System.Collections.Generic;


namespace crs.reports.FactReports.OperationReportDateChecker
{
    public abstract class DateCheckerBase : IDateChecker
    {
        /// <summary>
        /// Text placed after the number in the names of the summary columns that subclasses insert.
        /// </summary>
        protected abstract string Label { get; }

        public abstract List<OperativeReportDataColumn> CheckAndUpdate(List<OperativeReportDataColumn> columns);

        /// <summary>
        /// Overwrites any mark groups already on monthColumn. Each new group is built only from
        /// groups of its own type, so a type absent from every column still yields a group whose
        /// rows carry only the time.
        /// </summary>
        protected void CalculateAggregatedData(OperativeReportDataColumn monthColumn, IList<OperativeReportDataColumn> prevMonth)
        {
            var npvGroups = prevMonth.SelectMany(t => t.MarkGroups).Where(t => t.Type == OperativeReportMarkGroupType.Npv).ToList();
            var drillingTimeGroups = prevMonth.SelectMany(t => t.MarkGroups).Where(t => t.Type == OperativeReportMarkGroupType.DrillingTime).ToList();
            var finishedWells = prevMonth.SelectMany(t => t.MarkGroups).Where(t => t.Type == OperativeReportMarkGroupType.FinishedWells).ToList();
            var drillingCount = prevMonth.SelectMany(t => t.MarkGroups).Where(t => t.Type == OperativeReportMarkGroupType.DrillingCount).ToList();

            monthColumn.MarkGroups =
                new List<OperativeReportMarkGroup>()
                {
                    CreateMarkGroup(monthColumn, OperativeReportMarkGroupType.Npv, npvGroups),
                    CreateMarkGroup(monthColumn, OperativeReportMarkGroupType.DrillingTime, drillingTimeGroups),
                    CreateMarkGroup(monthColumn, OperativeReportMarkGroupType.FinishedWells, finishedWells),
                    CreateMarkGroup(monthColumn, OperativeReportMarkGroupType.DrillingCount, drillingCount),
                };
        }

        protected static OperativeReportMarkGroup CreateMarkGroup(OperativeReportDataColumn monthColumn, OperativeReportMarkGroupType groupType, IList<OperativeReportMarkGroup> markGroups)
        {
            var markGroup = new OperativeReportMarkGroup(groupType);
            AddToRowDictSafe(OperativeReportDataRowGroups.NNS, markGroup, markGroups, monthColumn.Date);
            AddToRowDictSafe(OperativeReportDataRowGroups.GS, markGroup, markGroups, monthColumn.Date);
            AddToRowDictSafe(OperativeReportDataRowGroups.BNNS, markGroup, markGroups, monthColumn.Date);
            AddToRowDictSafe(OperativeReportDataRowGroups.BGS, markGroup, markGroups, monthColumn.Date);
            return markGroup;
        }

        static void AddToRowDictSafe(OperativeReportDataRowGroups groupType, OperativeReportMarkGroup markGroup, IList<OperativeReportMarkGroup> markGroups, DateTime monthColumnDate)
        {
            var dataCol = CreateDataCol(markGroups, groupType, monthColumnDate);
            markGroup.Rows.Add(groupType, dataCol);
        }

        static OperativeReportDataCol CreateDataCol(IList<OperativeReportMarkGroup> markGroups, OperativeReportDataRowGroups groupType, DateTime date)
        {
            OperativeReportDataCol dataCol = new OperativeReportDataCol { Time = date };
            var filteredGroups = markGroups.Where(t => t.Rows.ContainsKey(groupType)).ToList();
            // When no source group has this row, the column keeps only Time, with Fact and Plan
            // left at their defaults.
            if (!filteredGroups.Any())
                return dataCol;
            var cols = filteredGroups.Select(t => t.Rows[groupType]).ToList();
            // The formula follows the first matching group's type; callers pass groups of a single
            // type, so it applies to all of them. FinishedWells and any other type fall through to
            // plain sums.
            if (filteredGroups[0].Type == OperativeReportMarkGroupType.Npv)
            {
                dataCol.Fact = CalcFactNpv(cols);
                dataCol.Plan = CalcPlanNpv(cols);
            }
            else if (filteredGroups[0].Type == OperativeReportMarkGroupType.DrillingTime)
            {
                dataCol.Fact = CalcFactDrillingTime(cols);
                dataCol.Plan = CalcPlanDrilingTime(cols);
            }
            else if (filteredGroups[0].Type == OperativeReportMarkGroupType.DrillingCount)
            {
                // Average and Sum over nullable values skip nulls: Average gives null when all
                // values are null, and Sum gives 0.
                dataCol.Fact = cols.Average(t => t.Fact);
                dataCol.Plan = cols.Average(t => t.Plan);
            }
            else
            {
                dataCol.Fact = cols.Sum(t => t.Fact);
                dataCol.Plan = cols.Sum(t => t.Plan);
            }

            return dataCol;
        }

        /// <summary>
        /// Plan days per well is total days divided by total well count. For example, 30 and 20
        /// days with 2 and 3 wells give 50/5 = 10. The result is 0 when there are no wells.
        /// </summary>
        static float? CalcPlanDrilingTime(List<OperativeReportDataCol> cols)
        {
            float summ = 0;
            float counter = 0;
            foreach (var col in cols)
            {
                summ += col.PlanDrillingTimeDays;
                counter += col.PlanDrillingTimeWellCount;
            }

            if (counter == 0)
                return 0;

            return summ / counter;
        }

        /// <summary>
        /// Same days-per-well ratio, computed from the fact fields.
        /// </summary>
        static float? CalcFactDrillingTime(List<OperativeReportDataCol> cols)
        {
            float summ = 0;
            float counter = 0;
            foreach (var col in cols)
            {
                summ += col.FactDrillingTimeDays;
                counter += col.FactDrillingTimeWellCount;
            }

            if (counter == 0)
                return 0;

            return summ / counter;
        }

        /// <summary>
        /// Delay as a percentage of delay plus work. For example, delays 2 and 3 with work 8 and 7
        /// give 5/20*100 = 25. The result is 0 when the total is zero.
        /// </summary>
        static float? CalcFactNpv(List<OperativeReportDataCol> cols)
        {
            float summValue = 0f;
            float summBase = 0f;
            foreach (var col in cols)
            {
                summValue += col.FactNpvDelay;
                summBase += col.FactNpvDelay + col.FactNpvWork;
            }

            if (summBase == 0f)
                return 0;

            return (summValue / summBase) * 100;
        }

        /// <summary>
        /// Each column's plan percentage, weighted by that column's fact delay-plus-work time; a
        /// null Plan counts as 0. For example, totals of 10 at 20% and 10 at 40% give (2+4)/20*100
        /// = 30.
        /// </summary>
        static float? CalcPlanNpv(List<OperativeReportDataCol> cols)
        {
            float summValue = 0f;
            float summBase = 0f;
            foreach (var col in cols)
            {
                summValue += (col.FactNpvDelay + col.FactNpvWork) * (col.Plan.GetValueOrDefault() / 100);
                summBase += col.FactNpvDelay + col.FactNpvWork;
            }

            if (summBase == 0f)
                return 0;

            return (summValue / summBase) * 100;
        }

    }
}
