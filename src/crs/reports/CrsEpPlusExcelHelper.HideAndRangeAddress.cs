/*
 * Sets tab colour, hides rows or columns, and turns row and column numbers or A1 references into
 * address strings on EPPlus worksheets passed in as dynamic. The methods act directly on the given
 * worksheet and keep no state of their own, so they can be called in any order.
 */
using System;
using System.Drawing;
using OfficeOpenXml;

namespace crs.reports
{
    internal partial class CrsEpPlusExcelHelper : CrsExcelHelperBase
    {
        public override void SetExcelFormulaValues(object worksheet, int col1, int row1, int col2, int row2,
            object[,] values)
        {

        }

        public override void SetSheetColor(dynamic worksheet, Color color)
        {
            worksheet.TabColor = color;
        }

        public override void HideExcelRows(dynamic worksheet, int[] rows, bool hide)
        {
            foreach (var row in rows)
                worksheet.Row(row).Hidden = hide;
        }

        /// <summary>
        /// Both bounds are inclusive, so 3 to 5 sets rows 3, 4 and 5; if startRow exceeds endRow,
        /// no row changes.
        /// </summary>
        public override void HideExcelRows(dynamic worksheet, int startRow, int endRow, bool hide)
        {
            for (var row = startRow; row <= endRow; row++)
                worksheet.Row(row).Hidden = hide;
        }

        public override void HideExcelColumns(dynamic worksheet, string[] cols, bool hide)
        {
            // Each column letter, such as "C", gets "1" appended to form a cell address, and that
            // cell's starting column number (3 here) picks the column.
            foreach (var c in cols)
                worksheet.Column(worksheet.Cells[c + "1"].Start.Column).Hidden = hide;
        }

        public override string GetRangeAddress(dynamic worksheet, string range)
        {
            // Any failure while resolving the range yields an empty string instead of an
            // exception, so callers must check for "".
            try
            {
                return worksheet.Cells[range].Address;
            }
            catch (Exception)
            {
                //skip
            }

            return "";
        }

        public override string GetRangeAddress(dynamic worksheet, int row, int col)
        {
            try
            {
                // For example, row 2 and column 3 give "C2".
                return worksheet.Cells[row, col].Address;
            }
            catch (Exception)
            {
                //skip
            }

            return "";
        }

        public override string GetRangeAddress(dynamic worksheet, int rowFrom, int colFrom, int rowTo, int colTo)
        {
            try
            {
                // For example, (2, 1, 4, 3) gives the rectangle "A2:C4".
                return worksheet.Cells[rowFrom, colFrom, rowTo, colTo].Address;
            }
            catch (Exception)
            {
                //skip
            }

            return "";
        }       
    }
}
