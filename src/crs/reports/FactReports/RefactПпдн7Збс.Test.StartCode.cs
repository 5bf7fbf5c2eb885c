namespace crs.reports.FactReports
{
    internal sealed partial class RefactПпдн7Збс : CrsExcelReportBuilderBase
    {
    }
}
