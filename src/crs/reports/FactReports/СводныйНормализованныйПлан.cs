/*
 * Excel report builder, tied to a fixed report GUID, that names its workbook template and, when
 * building, moves the end date back one day, collects the drill types of the well-work records for
 * the chosen objects, and writes a completion entry to the log.
 */
using Crs.Db;
using crs.model.Reports;
using crs.Helpers;
using Newtonsoft.Json;
using System;
using System.Linq;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using OfficeOpenXml.Table;
using System.Linq.Expressions;
using System.Windows.Forms;

namespace crs.reports.FactReports
{
    [ReportGuid("{EFAC9D2D-55C2-4FE9-B698-88B093F9D4B8}")]
    sealed class СводныйНормализованныйПлан : CrsExcelReportBuilderBase
    {
        public override string GetReportTemplate()
        {
            return "Сводный нормализованный план.xlsx";
        }

        protected override void DoBuildReport(CrsContext ctx, object workbook, DateTime startDateInclusive, DateTime finalDateExclusive, IQueryable<Guid> objects,
            Guid objectsType, ReportBuilderArg stages)
        {
            TraceInformation("DoBuildReport Сводный нормализованный план");
            try
            {
                // Turns the exclusive end bound into the last included day, e.g. an end of the 1st
                // becomes the 31st of the month before.
                finalDateExclusive = finalDateExclusive.AddDays(-1);
                var drillTypes = CRS_ReportHelper.GetWellWorkQuery(ctx, Identity, objects, objectsType)
                                .Select(f => f.well_phase.uidType).ToArray();
                var isPrb = drillTypes.Where(f => f == REF_drill_type.ПРБ).ToArray();
                var isEb = drillTypes.Where(f => f == REF_drill_type.ЭБ).ToArray();
                CrsHelper.WriteEntry(CrsExcelReportBuilderBase.Log, "Сводный нормализованный построен" );
                CrsHelper.FlushLog();
            }
            catch (Exception ex)
            {
                CrsHelper.WriteEntry(CrsExcelReportBuilderBase.Log, "Сводный нормализованный план ошибка:"+ex.Message);
                CrsHelper.FlushLog();
                // The exception is logged and traced but not rethrown, so the caller returns
                // normally.
                TraceError(ex);
            }
            return;

        }

    }

}
