/*
 * Applies borders and other cell styles to rectangular blocks of worksheet cells. The string form
 * of SetBordersInner splits its range on semicolons and turns each piece into 1-based row and
 * column bounds. It then hands them to the numeric overload, which checks the bounds before
 * calling SetNewCellStyles. SetCellStyle styles one cell addressed by column letters and row,
 * going through that same call.
 */
using crs.model;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.Formula.Functions;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using NPOI.XSSF.UserModel;
using NPOI.XSSF.Util;
using System;
using System.Drawing;
using System.Windows.Forms;



namespace crs.reports
{
    ///EPPlus地址 --  https://epplussoftware.com/en/LibraryDocumentation/GettingStarted
   
    internal partial class CrsOpenXmlExcelHelper : CrsExcelHelperBase, IDisposable
    {
        public override void SetBordersInner(dynamic worksheet, string range, BorderPosition bType,
            LineType type, int? color = null)
        {
            // Each semicolon-separated piece is handled on its own, so "A1:C3;E5" borders the
            // block of rows 1–3 and columns 1–3, then cell E5. A piece that parses as neither a
            // range nor a cell is skipped without error.
            foreach (var r in range.Split(';'))
            {
                var colFrom = "";
                var colTo = "";
                var rowFrom = 0;
                var rowTo = 0;
                // The range form is tried first. A piece is read as a single cell only when it
                // does not parse as a range.
                if (ParseRange(r, out colFrom, out rowFrom, out colTo, out rowTo))
                {
                    SetBordersInner(worksheet, rowFrom, GetNumberByColumn(colFrom), rowTo, GetNumberByColumn(colTo), bType, type, color);
                }
                else if (ParseCell(r, out colFrom, out rowFrom))
                {
                    // A single cell becomes a one-by-one block, with the same row and column
                    // passed as both corners.
                    SetBordersInner(worksheet, rowFrom, GetNumberByColumn(colFrom), rowFrom, GetNumberByColumn(colFrom), bType, type, color);
                }

            }
        }
        public override void SetBordersInner(dynamic worksheet, int row, int col,
            BorderPosition bType, LineType type, int? color = null)
        {

            // Passing the same row and column as both corners styles exactly one cell.
            SetBordersInner(worksheet, row, col, row,col, bType, type, color);
        }
        public override void SetBordersInner(dynamic worksheet, int rowFrom, int colFrom, int rowTo, int colTo,
            BorderPosition bType, LineType type, int? color = null)
        {
            // Rows and columns are 1-based and must run from low to high. A zero, negative or
            // reversed block is silently ignored. Every cell takes the given position, so Around
            // gives each cell all four borders.
            if (rowFrom > 0 && rowTo >= rowFrom && colFrom > 0 && colTo >= colFrom)
                SetNewCellStyles(worksheet, rowFrom, colFrom, rowTo, colTo, borderPositions: new[] {bType},
                    borderLineType: type, borderColor: color);
        }

        public override void SetCellStyle(dynamic worksheet, string col, int row, int? backGroundColor = null,
            bool? wrapText = null,
            int? newFontColor = null, string nNewFontType = default,
            double? newFontSize = default,
            FontStyle[] fontStyle = null,
            PatternTypes patternType = PatternTypes.DntRead,
            int? patternColor = null,
            BorderPosition[] borderPositions = null,
            LineType borderLineType = LineType.None,
            int? borderColor = null)
        {
            // The column letters are converted to a number once for each corner. Every optional
            // style argument, defaults included, is forwarded unchanged.
            SetNewCellStyles(worksheet, row, GetNumberByColumn(col), row, GetNumberByColumn(col),
                    backGroundColor, wrapText, newFontColor, nNewFontType, newFontSize, fontStyle, patternType,
                    patternColor, borderPositions, borderLineType, borderColor);
        }
    }
}
