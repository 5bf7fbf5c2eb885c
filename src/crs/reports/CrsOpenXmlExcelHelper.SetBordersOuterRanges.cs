using System;
using EPPlus = OfficeOpenXml;
using OfficeOpenXml.Table;
using OfficeOpenXml;
using System.ComponentModel.DataAnnotations;

namespace crs.reports
{
    partial class CrsOpenXmlExcelHelper : CrsExcelHelperBase, IDisposable
    {
        /// <summary>
        /// Make border with custom line style as one
        /// </summary>
        /// <param name="worksheet">The worksheet</param>
        /// <param name="range">Ranges in format  [column_number1][row_number1]:[column_number2][row_number2] separated with ';'.
        /// Example: "D7:H15;D31:H45;D17:F27". A single cell such as "D7" is also accepted</param>
        /// <param name="bType">Border type</param>
        /// <param name="type">Line type</param>
        /// <param name="color">Border color in format RRGGBB</param>
        public override void SetBordersOuter(dynamic worksheet, string range, BorderPosition bType, LineType type, int? color = null)
        {

            // Each semicolon-separated item is handled on its own, so one call draws a separate
            // outer border per range. An item that parses neither as a range nor as a cell is
            // skipped without error.
            foreach (string item in range.Split(';'))
            {
                string startColumn, endColumn;
                int startRow, endRow;
                if (ParseRange(item, out startColumn, out startRow, out endColumn, out endRow))
                {
                    // Column letters are converted to column numbers before calling the overload
                    // that takes row and column bounds.
                    SetBordersOuter(worksheet, startRow, GetNumberByColumn(startColumn), endRow, GetNumberByColumn(endColumn), bType, type, color);
                }
                else 
                {
                    if (ParseCell(item, out startColumn, out startRow))
                    {
                        // A single cell is drawn as a one-cell range, with the same row and column
                        // at both corners.
                        SetBordersOuter(worksheet, startRow, GetNumberByColumn(startColumn), startRow, GetNumberByColumn(startColumn), bType, type, color);
                    }
                }
            }
        }

    }
}
