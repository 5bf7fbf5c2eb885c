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
            // Column 346 divides the total in column 178 by the days in that year. Stepping back
            // one millisecond from the following January 1 gives Dec 31, whose DayOfYear is 365 or
            // 366. This holds only when currentDate is a year start.
            SetExcelFormula(worksheet, 4, 346,
                $"={GetRangeAddress(worksheet, 178, 4)}/{currentDate.AddYears(-1).AddMilliseconds(-1).DayOfYear}");
            SetData(worksheet, 5, currentDate.AddYears(-1).Year,
                TypeOfWellInfo.FACT);
            SetExcelFormula(worksheet, 5, 346,
                $"={GetRangeAddress(worksheet, 178, 5)}/{currentDate.AddMilliseconds(-1).DayOfYear}");
            var row = 6;

            // Twelve monthly steps starting at currentDate, each using its own month's length.
            for (var month = currentDate;
                 month < currentDate.AddYears(1);
                 month = month.AddMonths(1))
            {
                object[,] values = new object[1, 2];
                values[0, 0] =
                    $"={GetRangeAddress(worksheet, 178, row)}/{DateTime.DaysInMonth(month.Year, month.Month)}";
                values[0, 1] =
                    $"={GetRangeAddress(worksheet, 178, row + 1)}/{DateTime.DaysInMonth(month.Year, month.Month)}";
                SetExcelFormulaValues(worksheet, row, 346, row + 1, 346, values);
                SetData(worksheet, row, month.Year,
                    TypeOfWellInfo.BP,
                    month.Month);
                // The second row compares only month numbers with startDateInclusive, ignoring the
                // year.
                SetData(worksheet, row + 1, month.Year,
                    month.Month > startDateInclusive.Month
                        ? TypeOfWellInfo.PLAN
                        : TypeOfWellInfo.FACT,
                    month.Month);
                // Each month takes three rows, three more after each quarter-end month, and three
                // more after December.
                row += 3;
                if (month.Month % 3 == 0) row += 3;
                if (month.Month == 12) row += 3;
            }

            SetData(worksheet, row, currentDate.AddYears(1).Year,
                TypeOfWellInfo.BP);
            SetExcelFormula(worksheet, row, 346,
                $"={GetRangeAddress(worksheet, 178, row)}/{currentDate.AddYears(2).AddMilliseconds(-1).DayOfYear}");
            row++;
            SetData(worksheet, row, currentDate.AddYears(2).Year,
                TypeOfWellInfo.BP);
            SetExcelFormula(worksheet, row, 346,
                $"={GetRangeAddress(worksheet, 178, row)}/{currentDate.AddYears(3).AddMilliseconds(-1).DayOfYear}");
        }
    }
}
