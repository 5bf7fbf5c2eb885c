/*
 * Column kinds: Common source columns, plus inserted Month and Quarter summary columns.
 */
namespace crs.reports.FactReports.OperativeReportPrimitives
{
    public enum OperativeReportColumnType
    {
        Undefined = 0,
        Common,
        Month,
        Quarter
    }
}
