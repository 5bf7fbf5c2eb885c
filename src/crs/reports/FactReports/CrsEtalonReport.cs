using System.Globalization;
using System.IO;
using System.Linq;
using crs.Helpers;
using crs.model.Reports;
using Crs.Db;
using LinqToDB;
using LinqToDB.Linq;
using OfficeOpenXml;
using OfficeOpenXml.Style;

namespace crs.reports.FactReports
{
    [ReportGuid("5934E40B-D335-43ED-99A7-5F698B426EFB")]
    partial class CrsEtalonReport:CrsReportBase
    {
        public override ReportInfo BuildReport(ReportBuilderArg args)
        {
            // Russian culture drives the number and date formats written into the month-by-month
            // and summary sheets.
            var cultureInfo = CultureInfo.GetCultureInfo("ru-RU");
            using (var ctx=CrsDataHelper.CreateWellsiteContext(null))
            using (var package = new ExcelPackage())
            {
                // The three sheets query the wellsite database over the whole date range, so the
                // timeout is raised fivefold from whatever the context was created with (linq2db 6
                // keeps -1 until one is set: the provider's default, 30 s for Npgsql).
                ctx.CommandTimeout = (ctx.CommandTimeout < 0 ? 30 : ctx.CommandTimeout) * 5;
                var workbook = package.Workbook;
               
                // Sheets are added in call order, which fixes their tab order in the workbook:
                // month-by-month, then plan data, then summary.
                CreateMonthByMonthSheet(args.DtMinInclusive, args.DtMaxExclusive, args.Objects, args.ObjectType, ctx,
                    workbook, cultureInfo);
                CreatePlanDataSheet(args.DtMinInclusive, args.DtMaxExclusive, args.Objects, args.ObjectType, ctx,
                    workbook);
                CreateSummarySheet(args.DtMinInclusive, args.DtMaxExclusive, args.Objects, args.ObjectType, ctx, 
                    workbook, cultureInfo);
                            

                // The workbook is serialized before the package is disposed.
                var memoryStream = new MemoryStream();
                package.SaveAs(memoryStream);
                return new ReportInfo
                {
                    Body = memoryStream.ToArray(),
                    Format = ".xlsx",                  
                };
                

            }
        }

        private const string GrpWellInfo = "Общие";
        private const string GrpПрочееInfo = "Прочее";
    }
}
