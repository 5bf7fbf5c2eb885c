/*
 * Fills or strips the monthly row blocks on three worksheets of the report. When the bench has
 * month data, each sheet's prototype block (rows 26–41 on sheets 1 and 2, rows 42–73 on sheet 3)
 * is copied so there is one block per month, and the first row of each block is labelled. With no
 * data, those prototype rows are deleted instead, so no empty template rows remain.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using LinqToDB;

namespace crs.reports.FactReports
{
	internal partial class ReportФактЭбЗбсBuilder
    {
        private static void RemovePrototypeMonthsInAllotments(CrsExcelHelperBase builder)
        {
            RemovePrototypeMonthsInAllotmentsInner(
                builder, 1, 26, 41);
            RemovePrototypeMonthsInAllotmentsInner(
                builder, 2, 26, 41);
            RemovePrototypeMonthsInAllotmentsInner(
                builder, 3, 42, 73);
        }

        private static void ProcessMonthsInAllotments(
            CrsExcelHelperBase builder, BenchData bench)
        {
            List<DataUnit> data = bench.GetDataMonthes();

            if (data.Any())
            {
                CopyPrototypeMonthsInAllotmentsInner(
                    builder, bench, data, 26, 41, 1);
                CopyPrototypeMonthsInAllotmentsInner(
                    builder, bench, data, 26, 41, 2);
                CopyPrototypeMonthsInAllotmentsInner(
                    builder, bench, data, 42, 73, 3);
            }
            else
            {
                RemovePrototypeMonthsInAllotments(builder);
            }
        }

        private static void RemovePrototypeMonthsInAllotmentsInner(
            CrsExcelHelperBase builder,
            int sheetIndex,
            int monthStartIndex,
            int monthEndIndex)
        {
            var sheet = builder.GetWorksheet(sheetIndex);

            // The range is inclusive, so rows 26–41 delete 16 rows.
            builder.DeleteExcelRows(sheet, firstRow: monthStartIndex, count: monthEndIndex - monthStartIndex + 1);
        }

        private static void CopyPrototypeMonthsInAllotmentsInner(
            CrsExcelHelperBase builder,
            BenchData bench,
            List<DataUnit> data,
            int monthStartIndex,
            int monthEndIndex,
            int sheetIndex)
        {
            var sheet = builder.GetWorksheet(sheetIndex);

            // The prototype block already serves as the first month, so only Count − 1 more copies
            // are made; three months give two copies.
            builder.CopyExcelRows(sheet, monthStartIndex, monthEndIndex, data.Count() - 1, true);

            var culture = CultureInfo.GetCultureInfo("ru-RU");
            for (int dateIndex = 0; dateIndex < data.Count(); ++dateIndex)
            {
                // Dates come only from the start date and the position in the list, so only the
                // number of data items matters here.
                DateTime date = bench.StartDateInclusive.AddMonths(dateIndex);

                int blockHeight = monthEndIndex - monthStartIndex + 1;

                int blockShift = dateIndex * blockHeight;
                // The arithmetic assumes the copies sit back to back below the prototype. On sheet
                // 3 the block height is 32, so the third month (dateIndex 2) starts at row 42 + 64
                // = 106.
                int rowIndex = monthStartIndex + blockShift;

                // Column A gets the month name and year in Russian, and column B gets the 1-based
                // month number.
                builder.SetExcelValue(sheet, $"A{rowIndex}", date.ToString("MMMM yyyy", culture));
                builder.SetExcelValue(sheet, $"B{rowIndex}", $"{dateIndex + 1}");
            }
        }
    }
}
