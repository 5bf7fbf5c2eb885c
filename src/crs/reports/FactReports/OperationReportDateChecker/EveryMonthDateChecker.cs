/*
 * Inserts running-total Month columns into a copy of the column list. After each Common column
 * except the first, it adds a Month column that aggregates every Common column up to and including
 * that one. The new column is named by that column's position among the Common columns.
 */
using crs.reports.FactReports.OperativeReportPrimitives;
using System;
using System.Linq;
using System.Collections.Generic;

namespace crs.reports.FactReports.OperationReportDateChecker
{
    public class EveryMonthDateChecker : DateCheckerBase
    {
        protected override string Label
        {
            get
            {
                return "мес";
            }
        }

        public override List<OperativeReportDataColumn> CheckAndUpdate(List<OperativeReportDataColumn> columns)
        {
            List<OperativeReportDataColumn> resultCols = columns.ToList();
            // Offsets positions in resultCols by the columns already inserted. For Common columns
            // A, B, C the result is A, B, "2 мес", C, "3 мес".
            int insertIndex = 1;
            for (int i = 0; i < columns.Count; i++)
            {
                var currentMonth = columns[i];
                if (i > 0 && currentMonth.ColumnType == OperativeReportColumnType.Common)
                {
                    var diapasonOfMonthes = columns.Take(i + 1).Where(col => col.ColumnType == OperativeReportColumnType.Common).ToList();
                    var monthColumn = new OperativeReportDataColumn(currentMonth.Date, OperativeReportColumnType.Month) { Name = string.Format("{0} {1}", diapasonOfMonthes.IndexOf(currentMonth) + 1, Label) };
                    CalculateAggregatedData(monthColumn, diapasonOfMonthes);
                    resultCols.Insert(i + insertIndex, monthColumn);
                    insertIndex++;
                }
            }
            return resultCols;
        }
    }
}
