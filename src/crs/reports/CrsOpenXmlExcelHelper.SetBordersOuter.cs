/*
 * Draws an outer border around a rectangular cell range. It splits the perimeter into corner cells
 * and edge runs, and passes each piece to SetNewCellStyles with only its outward-facing sides plus
 * the shared line type and color. A single cell, a single row and a single column each get their
 * own split. Interior cells are never passed.
 */
using System;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Color = DocumentFormat.OpenXml.Spreadsheet.Color;
using ColorNpoi = NPOI.SS.UserModel.IndexedColors;

namespace crs.reports
{
    internal partial class CrsOpenXmlExcelHelper : CrsExcelHelperBase, IDisposable
    {
        /// <summary>
        /// Rows and columns count from 1, and both ends of the range are included. The color is
        /// forwarded as given.
        /// </summary>
        public override void SetBordersOuter(object worksheet, int rowFrom, int colFrom, int rowTo, int colTo, BorderPosition bType, LineType type, int? color = null)
        {
            // A start of zero or less, or an end before its start, falls through and changes
            // nothing, without an error.
            if (rowFrom > 0 && rowTo >= rowFrom && colFrom > 0 && colTo >= colFrom)
            {
                // A lone cell is all four corners at once, so it gets every side in one call.
                if (rowFrom == rowTo && colFrom == colTo)
                {
                    SetNewCellStyles(worksheet, rowFrom, colFrom, rowTo, colTo, borderPositions: new[] { BorderPosition.Top, BorderPosition.Left, BorderPosition.Right, BorderPosition.Bottom }, borderLineType: type, borderColor: color);
                }
                else if (rowFrom == rowTo)
                {
                    // Every cell in a single row touches top and bottom, and only the end cells
                    // add left or right. For columns 3..6, cell 3 gets top/left/bottom, 4..5 get
                    // top/bottom, and 6 gets top/right/bottom.
                    SetNewCellStyles(worksheet, rowFrom, colFrom, rowTo, colFrom, borderPositions: new[] { BorderPosition.Top, BorderPosition.Left, BorderPosition.Bottom }, borderLineType: type, borderColor: color);
                    SetNewCellStyles(worksheet, rowFrom, colFrom + 1, rowTo, colTo - 1, borderPositions: new[] { BorderPosition.Top, BorderPosition.Bottom }, borderLineType: type, borderColor: color);
                    SetNewCellStyles(worksheet, rowFrom, colTo, rowTo, colTo, borderPositions: new[] { BorderPosition.Top, BorderPosition.Right, BorderPosition.Bottom }, borderLineType: type, borderColor: color);
                }
                else if (colFrom == colTo)
                {
                    // This mirrors the single-row case: every cell keeps left and right, and the
                    // end cells add top or bottom.
                    SetNewCellStyles(worksheet, rowFrom, colFrom, rowFrom, colFrom, borderPositions: new[] { BorderPosition.Top, BorderPosition.Left, BorderPosition.Right }, borderLineType: type, borderColor: color);
                    SetNewCellStyles(worksheet, rowFrom + 1, colFrom, rowTo - 1, colFrom, borderPositions: new[] { BorderPosition.Left, BorderPosition.Right }, borderLineType: type, borderColor: color);
                    SetNewCellStyles(worksheet, rowTo, colTo, rowTo, colTo, borderPositions: new[] { BorderPosition.Left, BorderPosition.Right, BorderPosition.Bottom }, borderLineType: type, borderColor: color);
                }
                else
                {
                    // A full rectangle is walked clockwise from the top-left corner, with two
                    // sides for each corner and one for each edge run. For rows 2..5 and columns
                    // 3..6, the corners are (2,3), (2,6), (5,6) and (5,3).
                    SetNewCellStyles(worksheet, rowFrom, colFrom, rowFrom, colFrom, borderPositions: new[] { BorderPosition.Top, BorderPosition.Left }, borderLineType: type, borderColor: color);
                    SetNewCellStyles(worksheet, rowFrom, colFrom + 1, rowFrom, colTo - 1, borderPositions: new[] { BorderPosition.Top }, borderLineType: type, borderColor: color);
                    SetNewCellStyles(worksheet, rowFrom, colTo, rowFrom, colTo, borderPositions: new[] { BorderPosition.Top, BorderPosition.Right }, borderLineType: type, borderColor: color);
                    SetNewCellStyles(worksheet, rowFrom + 1, colTo, rowTo - 1, colTo, borderPositions: new[] { BorderPosition.Right }, borderLineType: type, borderColor: color);
                    SetNewCellStyles(worksheet, rowTo, colTo, rowTo, colTo, borderPositions: new[] { BorderPosition.Right, BorderPosition.Bottom }, borderLineType: type, borderColor: color);
                    SetNewCellStyles(worksheet, rowTo, colFrom + 1, rowTo, colTo - 1, borderPositions: new[] { BorderPosition.Bottom }, borderLineType: type, borderColor: color);
                    SetNewCellStyles(worksheet, rowTo, colFrom, rowTo, colFrom, borderPositions: new[] { BorderPosition.Left, BorderPosition.Bottom }, borderLineType: type, borderColor: color);
                    SetNewCellStyles(worksheet, rowFrom + 1, colFrom, rowTo - 1, colFrom, borderPositions: new[] { BorderPosition.Left }, borderLineType: type, borderColor: color);
                }
            }
        }
    }
}
