/*
 * Excel report builder tagged with a fixed report Guid, naming its template file and building
 * workbooks through CrsOpenXmlExcelHelper.
 */
using System;
using System.Linq;
using Crs.Db;
using crs.model.Reports;

namespace crs.reports.PlanReports
{
    [ReportGuid("{322FD066-09C9-4404-BDC6-58410FD8C260}")]
    internal sealed class ТЗ_и_КТЧ : CrsExcelReportBuilderBase
    {
        public ТЗ_и_КТЧ()
        {
            // The factory creates a new helper on each call instead of sharing one instance.
            BuilderCtor = () => new CrsOpenXmlExcelHelper();
        }

        public override string GetReportTemplate() => "ТЗ и КТЧ.xlsx";

        protected override void DoBuildReport(CrsContext ctx, object workbook, DateTime startDateInclusive,
            DateTime finalDateExclusive, IQueryable<Guid> objects, Guid objectsType, ReportBuilderArg stages)
        {
        }
    }
}
