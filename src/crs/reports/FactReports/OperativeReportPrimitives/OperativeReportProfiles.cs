/*
 * Profile name constants, one for each OperativeReportDataRowGroups member of the same name except
 * Undefined.
 */
namespace crs.reports.FactReports.OperativeReportPrimitives
{
    public static class OperativeReportProfiles
    {
        public const string GS = "ГС";
        public const string NNS = "ННС";
        public const string BNNS = "БННС";
        public const string BGS = "БГС";
    }
}
