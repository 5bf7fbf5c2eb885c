/*
 * Holds one dated report column: its date and type are fixed at construction, while the display
 * name and the mark group list, which starts empty, can be changed.
 */
using System;
using System.Collections.Generic;

namespace crs.reports.FactReports.OperativeReportPrimitives
{
    public class OperativeReportDataColumn
    {
        public OperativeReportDataColumn(DateTime date, OperativeReportColumnType columnType)
        {
            Date = date;
            ColumnType = columnType;
            MarkGroups = new List<OperativeReportMarkGroup>();
        }

        public DateTime Date { get; }
        public string Name { get; set; }
        public OperativeReportColumnType ColumnType { get; }
        public List<OperativeReportMarkGroup> MarkGroups { get; set; }
    }
}
