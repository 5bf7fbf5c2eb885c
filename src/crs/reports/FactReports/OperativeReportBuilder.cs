/*
 * Fills the OperativeReport.xlsx template by handing the inherited Builder, context, object query,
 * object type, Identity and date range to an OperativeReportBench, then logs the text it returns
 * and activates sheet 1. Exceptions are not caught here and propagate to the caller.
 */
using System;
using Crs.Db;
using crs.Helpers;
using System.Linq;
using crs.model.Reports;

namespace crs.reports.FactReports
{
    [ReportGuid("1B648CAC-3494-4B1A-B6F8-ED948B8F33E7")]
    sealed class OperativeReportBuilder : CrsExcelReportBuilderBase
    {
        public override string GetReportTemplate()
        {
            return "OperativeReport.xlsx";
        }


        protected override void DoBuildReport(CrsContext ctx, dynamic workbook, DateTime startDateInclusive, DateTime finalDateExclusive, IQueryable<Guid> objects, Guid objectsType, crs.model.Reports.ReportBuilderArg stages)
        {
            {
                // 1 этап
                var bench = new OperativeReportBench();
                // построение Excel
                var log = bench.CalcAndWriteBenchData(Builder, ctx, objects, objectsType, Identity, startDateInclusive, finalDateExclusive);
                // The log is flushed right after the bench finishes, before the sheet is
                // activated.
                CrsHelper.WriteEntry(Log, log);
                CrsHelper.FlushLog();

            }

            // This is skipped if the bench throws.
            SetActiveSheet(1);
        }

    }
}
