/*
 * Gives this partial report builder class a public parameterless constructor with an empty body.
 */
namespace crs.reports.FactReports
{
    sealed partial class RefactОтчетПоСтроительствуСкважинЗбсУглубл : CrsExcelReportBuilderBase
    {
        /// <summary>
        /// The implicit base() call still runs before this empty body.
        /// </summary>
        public RefactОтчетПоСтроительствуСкважинЗбсУглубл()
        {
        }
    }
}
