/*
 * Holds the cells of one mark group type inside a column, keyed by row group so that each row
 * group has at most one cell.
 */
using System.Collections.Generic;

namespace crs.reports.FactReports.OperativeReportPrimitives
{
    public class OperativeReportMarkGroup
    {
        public OperativeReportMarkGroup(OperativeReportMarkGroupType type)
        {
            Type = type;
            Rows = new Dictionary<OperativeReportDataRowGroups, OperativeReportDataCol>();
        }
        
        public OperativeReportMarkGroupType Type { get; }
        public IDictionary<OperativeReportDataRowGroups, OperativeReportDataCol> Rows { get; set; }
    }
}
