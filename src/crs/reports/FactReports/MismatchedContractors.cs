/*
 * Writes an Excel report from a template, listing the companies whose ids arrive as the selected
 * objects. Each company gets one numbered row with its name, starting at row 3 of the first
 * worksheet.
 */
using System;
using System.Linq;
using Crs.Db;

namespace crs.reports.FactReports
{
    using model.Reports;

    [ReportGuidAttribute("39D5DE7B-0785-49ED-97F4-1C7A860BDEA9")]
    internal sealed class MismatchedContractors : CrsExcelReportBuilderBase
    {
        public override string GetReportTemplate() => "Несопоставленные подрядчики.xlsx";

        protected override void DoBuildReport(CrsContext ctx,
            object workbook,
            DateTime startDateInclusive,
            DateTime finalDateExclusive,
            IQueryable<Guid> objects,
            Guid objectsType,
            ReportBuilderArg stages)
        {
            TraceInformation("DoBuildReport Несопоставленные подрядчики");
            try
            {
                // Materializes the ids first, so the company query filters against a fixed array.
                var mismatchedContractorsIds = objects.ToArray();

                var mismatchedContractors = ctx.REF_company.Where(t => mismatchedContractorsIds.Contains(t.dbid)).ToArray();
                SetExcelSheetName(GetWorksheet(1), "Подрядчики");
                // The sheet is renamed even when no company matches, and the template rows are
                // then left empty.
                if (!mismatchedContractors.Any()) return;

                const int rowIndex = 3;

                for (var i = 0; i < mismatchedContractors.Length; i++)
                {
                    SetExcelValue(GetWorksheet(1), 1, rowIndex + i, i + 1);
                    SetExcelValue(GetWorksheet(1), 2, rowIndex + i, mismatchedContractors[i].name);

                    // Except after the last company, the current row is copied via CopyExcelRows2
                    // to prepare the next one. For example, three companies fill rows 3 to 5 with
                    // two copies.
                    if (i != mismatchedContractors.Length - 1)
                        CopyExcelRows2(GetWorksheet(1), (rowIndex + i), (rowIndex + i), 1);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                // Rethrows after logging, keeping the original stack trace.
                throw;
            }
        }
    }
}
