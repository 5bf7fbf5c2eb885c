/*
 * Fills the ФактЭБиЗБС2017.xlsx template through an OpenXml builder by delegating the calculation
 * and writing to ReportФактЭбЗбсBuilder. It logs the text that call returns and activates the
 * second sheet. Any exception is logged and traced, not rethrown.
 */
using System;
using System.Linq;
using Crs.Db;

namespace crs.reports.FactReports
{
    using model.Reports;

    [ReportGuidAttribute("{B3513B79-921C-474F-A3A7-4C31D1F9ED3F}")]
    internal sealed class RefactФактЭбЗбсShort : CrsExcelReportBuilderBase
    {
        public RefactФактЭбЗбсShort()
        {
            // This builder instance is the Builder later handed to CalcAndWriteBenchData.
            BuilderCtor = () => new CrsOpenXmlExcelHelper();
        }

        public override string GetReportTemplate() => "ФактЭБиЗБС2017.xlsx";

        protected override void DoBuildReport(CrsContext ctx,
            object workbook,
            DateTime startDateInclusive,
            DateTime finalDateExclusive,
            IQueryable<Guid> objects,
            Guid objectsType,
            ReportBuilderArg stages)
        {
            Console.WriteLine("DoBuildReport Факт ЭБ");
            try
            {
                var b = new ReportФактЭбЗбсBuilder();
                var log = b.CalcAndWriteBenchData(Builder, ctx, objects, objectsType, Identity, startDateInclusive, finalDateExclusive, true);

                // The returned text is flushed to the log before the sheet is activated.
                crs.Helpers.CrsHelper.WriteEntry(Log, log);
                crs.Helpers.CrsHelper.FlushLog();

                SetActiveSheet(1);
                crs.Helpers.CrsHelper.WriteEntry(Log, "Факт Эб и Збс построен");
                crs.Helpers.CrsHelper.FlushLog();
            }
            catch (Exception e)
            {
                // The caller gets no exception, so the workbook keeps whatever was written before
                // the failure.
                crs.Helpers.CrsHelper.WriteEntry(Log, "Факт Эб и Збс ОШИБКА:" + e.Message);
                crs.Helpers.CrsHelper.FlushLog();

                TraceError(e);
            }
        }
    }
}
