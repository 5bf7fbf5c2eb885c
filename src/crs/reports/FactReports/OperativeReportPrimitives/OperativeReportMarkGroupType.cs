/*
 * Metrics of a mark group; DateCheckerBase chooses an aggregation formula for each.
 */
namespace crs.reports.FactReports.OperativeReportPrimitives
{
    public enum OperativeReportMarkGroupType
    {
        Undefined = 0,
        Npv,
        DrillingTime,
        FinishedWells,
        DrillingCount
    }
}
