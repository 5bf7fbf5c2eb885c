/*
 * A report row pairs a group value with its columns; the constructor starts Columns as an empty
 * list.
 */
using System.Collections.Generic;

namespace crs.reports.FactReports
{
    public class OperativeReportDataRow
    {
        public OperativeReportDataRow()
        {
            Columns = new List<OperativeReportDataCol>();
        }

        public OperativeReportDataRowGroups Group { get; set; }
        public List<OperativeReportDataCol> Columns { get; set; }
    }
}
