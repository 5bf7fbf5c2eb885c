/*
 * Ties an abstract partial Excel report builder, marked with a fixed report GUID, to one template
 * workbook.
 */
using crs.model.Reports;

namespace crs.reports.FactReports
{
    [ReportGuid("{CEF9D3CF-A1ED-48F8-BFCB-FB8755307EC2}")]
    abstract partial class RefactФормаEжемесячнойОтчетностиБурение : CrsExcelReportBuilderBase
    {
        /// <summary>
        /// Returns a constant workbook file name with no directory path.
        /// </summary>
        public override string GetReportTemplate() => "Форма ежемесячной отчетности Бурение.xlsx";
    }
}
