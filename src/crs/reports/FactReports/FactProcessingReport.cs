/*
 * Fills the ФактЭБиЗБС2017.xlsx template by handing the inherited Builder, context, object query,
 * object type, Identity and date range to a ReportФактЭбЗбсBuilder, which computes and writes the
 * data and returns log text. The text is logged and flushed, then sheet 1 is made active. Any
 * exception is caught, logged with its message and traced.
 */
using System;
using System.Linq;
using Crs.Db;
using crs.Helpers;
using crs.model.Reports;

namespace crs.reports.FactReports
{
    [ReportGuid("{E09BE6FD-90CC-4BAD-9CF0-DB099D53E704}")]
    sealed class RefactФактЭбИЗбсУниверс : CrsExcelReportBuilderBase
    {
        public RefactФактЭбИЗбсУниверс()
        {
            this.BuilderCtor = () => {
                return new CrsOpenXmlExcelHelper();
            };
        }

        public override string GetReportTemplate()
        {
            return "ФактЭБиЗБС2017.xlsx";
        }
        protected override void DoBuildReport(CrsContext ctx, dynamic workbook, DateTime startDateInclusive, DateTime finalDateExclusive, IQueryable<Guid> objects, Guid objectsType, crs.model.Reports.ReportBuilderArg stages)
        {
            Console.WriteLine("DoBuildReport Факт ЭБ");
            try
            {
                var Report = new ReportФактЭбЗбсBuilder();
                string bench_log = Report.CalcAndWriteBenchData(Builder, ctx, objects, objectsType, Identity, startDateInclusive, finalDateExclusive, false);

                CrsHelper.WriteEntry(Log, bench_log);
                CrsHelper.FlushLog();
                // This runs only if writing the data succeeded, because a throw skips straight to
                // the catch.
                SetActiveSheet(1);
                CrsHelper.WriteEntry(Log, "Факт Эб и Збс построен");
                CrsHelper.FlushLog();
            }
            catch (Exception ex)
            {
                // The exception is not rethrown, so the caller sees a normal return and the
                // failure appears only in this log entry and the trace.
                CrsHelper.WriteEntry(Log, "Факт Эб и Збс ОШИБКА:"+ ex.Message);
                CrsHelper.FlushLog();
                TraceError(ex);
            }
        }
    }
}
