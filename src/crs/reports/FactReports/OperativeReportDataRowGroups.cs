/*
 * Row keys of each mark group; Undefined is the zero default.
 */
namespace crs.reports.FactReports
{
    public enum OperativeReportDataRowGroups
    {
        Undefined = 0,
        NNS,
        GS,
        BNNS,

        BGS
    }
}
