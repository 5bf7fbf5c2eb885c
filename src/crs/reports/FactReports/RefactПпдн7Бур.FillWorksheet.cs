using System;
using System.Linq;
using crs.Api;

namespace crs.reports.FactReports
{
    internal sealed partial class RefactПпдн7Бур : CrsExcelReportBuilderBase
    {
        private void FillWorksheet(DateTime startDateInclusive, dynamic worksheet, DateTime currentDate)
        {
            if (!_wellsInfos.Any()) return;
            // With no wells nothing is written, not even the per-day formulas.
            SetData(worksheet, 4, currentDate.AddYears(-2).Year,
                TypeOfWellInfo.FACT);
            // Row 346 divides the total in row 178 by the days in that year. Stepping back
            // one millisecond from the following January 1 gives Dec 31, whose DayOfYear is 365 or
            // 366. This holds only when currentDate is a year start.
            SetExcelFormula(worksheet, 4, 346,
                $"={GetRangeAddress(worksheet, 178, 4)}/{currentDate.AddYears(-1).AddMilliseconds(-1).DayOfYear}");
            SetData(worksheet, 5, currentDate.AddYears(-1).Year,
                TypeOfWellInfo.FACT);
            SetExcelFormula(worksheet, 5, 346,
                $"={GetRangeAddress(worksheet, 178, 5)}/{currentDate.AddMilliseconds(-1).DayOfYear}");
            var column = 6;

            // Twelve monthly steps starting at currentDate, each using its own month's length.
            for (var month = currentDate;
                 month < currentDate.AddYears(1);
                 month = month.AddMonths(1))
            {
                object[,] values = new object[1, 2];
                values[0, 0] =
                    $"={GetRangeAddress(worksheet, 178, column)}/{DateTime.DaysInMonth(month.Year, month.Month)}";
                values[0, 1] =
                    $"={GetRangeAddress(worksheet, 178, column + 1)}/{DateTime.DaysInMonth(month.Year, month.Month)}";
                SetExcelFormulaValues(worksheet, column, 346, column + 1, 346, values);
                SetData(worksheet, column, month.Year,
                    TypeOfWellInfo.BP,
                    month.Month);
                // The second column compares only month numbers with startDateInclusive, ignoring the
                // year.
                SetData(worksheet, column + 1, month.Year,
                    month.Month > startDateInclusive.Month
                        ? TypeOfWellInfo.PLAN
                        : TypeOfWellInfo.FACT,
                    month.Month);
                // Each month takes three columns, three more after each quarter-end month, and three
                // more after December.
                column += 3;
                if (month.Month % 3 == 0) column += 3;
                if (month.Month == 12) column += 3;
            }

            SetData(worksheet, column, currentDate.AddYears(1).Year,
                TypeOfWellInfo.BP);
            SetExcelFormula(worksheet, column, 346,
                $"={GetRangeAddress(worksheet, 178, column)}/{currentDate.AddYears(2).AddMilliseconds(-1).DayOfYear}");
            column++;
            SetData(worksheet, column, currentDate.AddYears(2).Year,
                TypeOfWellInfo.BP);
            SetExcelFormula(worksheet, column, 346,
                $"={GetRangeAddress(worksheet, 178, column)}/{currentDate.AddYears(3).AddMilliseconds(-1).DayOfYear}");
        }
    }
}
