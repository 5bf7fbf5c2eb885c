/*
 * Names the Excel template file that this abstract report builder, tagged with a report GUID,
 * uses.
 */
using crs.model;
using crs.model.Reports;

namespace crs.reports.FactReports
{
    [ReportGuid("{CE6C52BC-C79C-4AF9-9569-20F83E36AB04}")]
    abstract partial class RefactНпз : CrsExcelReportBuilderBase
    {
        public override string GetReportTemplate()
        {
            // Returns only a bare file name with its extension, with no directory part.
            return "НПЗ.xlsx";
        }
    }
}
