using crs.model.Reports;

namespace crs.reports.PlanReports
{
    sealed partial class ГрафСтрваСкважинЭб : CrsExcelReportBuilderBase
    {
    }
}
