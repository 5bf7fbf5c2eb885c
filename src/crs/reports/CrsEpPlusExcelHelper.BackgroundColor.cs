/*
 * Gives EPPlus worksheet cells a solid background colour, either one cell or a rectangle, reaching
 * the worksheet's Cells indexer at run time through dynamic.
 */
using System;
using System.Drawing;
using OfficeOpenXml;
using OfficeOpenXml.Style;

namespace crs.reports
{
    internal partial class CrsEpPlusExcelHelper : CrsExcelHelperBase
    {
        #region Methods

        public override void SetBackgroundColor(object worksheet, int row, int col, Color color)
        {
            // The pattern is set before the colour because EPPlus rejects a fill colour while the
            // pattern is none; any exception is discarded, so callers get no failure signal.
            try
            {
                ((dynamic)worksheet).Cells[row, col].Style.Fill.PatternType = ExcelFillStyle.Solid;
                ((dynamic)worksheet).Cells[row, col].Style.Fill.BackgroundColor.SetColor(color);
            }
            catch (Exception)
            {

            }
        }

        public override void SetBackgroundColor(object worksheet, int rowFrom, int colFrom, int rowTo, int colTo, Color color)
        {
            // Bounds are inclusive and 1-based, so (2, 1, 4, 3) fills A2:C4, nine cells.
            try
            {
                ((dynamic)worksheet).Cells[rowFrom, colFrom, rowTo, colTo].Style.Fill.PatternType = ExcelFillStyle.Solid;
                ((dynamic)worksheet).Cells[rowFrom, colFrom, rowTo, colTo].Style.Fill.BackgroundColor.SetColor(color);
            }
            catch (Exception)
            {

            }
        }

        #endregion
    }
}
