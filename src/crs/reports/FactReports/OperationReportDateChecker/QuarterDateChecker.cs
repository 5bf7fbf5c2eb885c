/*
 * Inserts Quarter summary columns into a copy of the column list, each placed right after the
 * Common column that triggers it.
 */
using DrillProject.Chart.Base;

using crs.reports.FactReports.OperativeReportPrimitives;
using crs.Helpers;
using System.Linq;
using System.Collections.Generic;

namespace crs.reports.FactReports.OperationReportDateChecker
{
    public class QuarterDateChecker : DateCheckerBase
    {
        protected override string Label
        {
            get
            {
                return "кв";
            }
        }

        public override List<OperativeReportDataColumn> CheckAndUpdate(List<OperativeReportDataColumn> columns)
        {
            List<OperativeReportDataColumn> resultCols = columns.ToList();
            int insertIndex = 1;
            for (int i = 0; i < columns.Count; i++)
            {
                var currentMonth = columns[i];
                var quarterNumber = DateUtils.OnlyLastMonthQuarter(currentMonth.Date);
                // A Common column triggers a summary only when DateUtils.OnlyLastMonthQuarter
                // returns a value for its date. The index 0 column is not skipped, unlike in the
                // monthly checker.
                if (quarterNumber.HasValue && currentMonth.ColumnType == OperativeReportColumnType.Common)
                {
                    // Gathers Common columns from the whole input, not only those before i, that
                    // share the column's year and whose DateUtils.Quarter matches the returned
                    // value.
                    var diapazonOfMonthes = columns
                        .Where(col => col.ColumnType == OperativeReportColumnType.Common)
                        .Where(col => col.Date.Year == currentMonth.Date.Year && DateUtils.Quarter(col.Date) == quarterNumber)
                        .ToList();
                    var monthColumn = new OperativeReportDataColumn(currentMonth.Date, OperativeReportColumnType.Quarter) { Name = string.Format("{0} {1}", DateUtils.Quarter(currentMonth.Date), Label) };
                    CalculateAggregatedData(monthColumn, diapazonOfMonthes);
                    // insertIndex shifts each insert past the summary columns already added, so
                    // every summary column lands directly after its trigger.
                    resultCols.Insert(i + insertIndex, monthColumn);
                    insertIndex++;
                }
            }
            return resultCols;
        }
    }
}
