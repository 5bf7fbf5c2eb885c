/*
 * Contract for taking the report's columns and returning the list to show, with summary columns
 * added by the implementations.
 */
using crs.reports.FactReports.OperativeReportPrimitives;
using System.Collections.Generic;

namespace crs.reports.FactReports.OperationReportDateChecker
{
    public interface IDateChecker
    {
        List<OperativeReportDataColumn> CheckAndUpdate(List<OperativeReportDataColumn> columns);
    }
}
