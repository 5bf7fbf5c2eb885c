/*
 * Fills a yearly worksheet with two past-year FACT columns, then a BP and a PLAN-or-FACT column
 * pair for each month from currentDate, then two BP columns for the next two years. Each filled
 * column gets a row 71 formula that divides its row 39 by the days in its period.
 */
using System;
using System.Linq;

namespace crs.reports.FactReports
{
        // ReSharper disable once InconsistentNaming
    internal sealed partial class RefactПпдн7Збс : CrsExcelReportBuilderBase
    {
        private void FillWorksheet(DateTime startDateInclusive, dynamic worksheet, DateTime currentDate)
        {
            // With no _gtmsInfos entries the sheet is left unfilled.
            if (!_gtmsInfos.Any())
                return;

            SetData(worksheet, 4, currentDate.AddYears(-2).Year, TypeOfWellInfo.FACT);
            // When currentDate is midnight on 1 January, stepping back a millisecond lands on 31
            // December of the prior year, so DayOfYear is that year's length, 365 or 366.
            SetExcelFormula(worksheet, 4, 71,
                $"={GetRangeAddress(worksheet, 39, 4)}/{currentDate.AddYears(-1).AddMilliseconds(-1).DayOfYear}");
            SetData(worksheet, 5, currentDate.AddYears(-1).Year, TypeOfWellInfo.FACT);
            SetExcelFormula(worksheet, 5, 71,
                $"={GetRangeAddress(worksheet, 39, 5)}/{currentDate.AddMilliseconds(-1).DayOfYear}");

            var gtmLine = 6;
            for (var date = currentDate; date < currentDate.AddYears(1); date = date.AddMonths(1))
            {
                // Row 71 of both columns is row 39 divided by that month's days.
                var ff = new object[1, 2];

                ff[0, 0] =
                    $"={GetRangeAddress(worksheet, 39, gtmLine)}/{DateTime.DaysInMonth(date.Year, date.Month)}";

                ff[0, 1] =
                    $"={GetRangeAddress(worksheet, 39, gtmLine + 1)}/{DateTime.DaysInMonth(date.Year, date.Month)}";

                // Both row 71 cells of the pair are written in one call from the 1x2 array.
                SetExcelFormulaValues(worksheet, gtmLine, 71, gtmLine + 1, 71, ff);

                SetData(worksheet, gtmLine, date.Year, TypeOfWellInfo.BP, date.Month);
                // Months numbered above the start month get PLAN and the rest get FACT. With a
                // start month of 4, May to December are PLAN.
                SetData(worksheet, gtmLine + 1, date.Year, (date.Month > startDateInclusive.Month) ? TypeOfWellInfo.PLAN : TypeOfWellInfo.FACT, date.Month);

                gtmLine += 3;

                // Each month takes three columns. Three more are skipped after each quarter end, and
                // three more again after December. March ends six columns on, December nine.
                if (date.Month % 3 == 0)
                {
                    gtmLine += 3;
                }

                if (date.Month == 12)
                {
                    gtmLine += 3;
                }
            }

            // Twelve passes covering each month once leave gtmLine at 6 + 36 + 12 + 3 = 57.
            SetData(worksheet, gtmLine, currentDate.AddYears(1).Year, TypeOfWellInfo.BP);
            SetExcelFormula(worksheet, gtmLine, 71,
                $"={GetRangeAddress(worksheet, 39, gtmLine)}/{currentDate.AddYears(2).AddMilliseconds(-1).DayOfYear}");

            // The two future-year BP columns sit side by side, with no gap.
            gtmLine++;

            SetData(worksheet, gtmLine, currentDate.AddYears(2).Year, TypeOfWellInfo.BP);
            SetExcelFormula(worksheet, gtmLine, 71,
                $"={GetRangeAddress(worksheet, 39, gtmLine)}/{currentDate.AddYears(3).AddMilliseconds(-1).DayOfYear}");
        }
    }
}
