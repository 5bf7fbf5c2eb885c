/*
 * Applies italic and font colour styling to EPPlus worksheet cells, reaching the worksheet through
 * dynamic because it arrives as object. Every setter swallows any exception, so a wrong worksheet
 * type, null or invalid address leaves the cells unchanged without notice.
 */
using System;
using System.Drawing;
using Epplus = OfficeOpenXml;
using EpplusTable = OfficeOpenXml.Table;

namespace crs.reports
{
    internal partial class CrsEpPlusExcelHelper : CrsExcelHelperBase
    {
        /// <summary>
        /// The four bounds select one inclusive rectangle of cells, counted from 1 as EPPlus does.
        /// </summary>
        public override void SetFontItalic(object worksheet, int rowFrom, int colFrom, int rowTo, int colTo, bool set)
        {
            try
            {
                (((dynamic)worksheet).Cells[rowFrom, colFrom, rowTo, colTo].Style.Font.Italic) = set;
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// The range is an address string such as "A1:C3".
        /// </summary>
        public override void SetFontColor(object worksheet, string range, Color color)
        {
            try
            {
                (((dynamic)worksheet).Cells[range].Style.Font.Color).SetColor(color);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Targets a single cell by row and column.
        /// </summary>
        public override void SetFontColor(object worksheet, int row, int col, Color color)
        {
            try
            {
                (((dynamic)worksheet).Cells[row, col].Style.Font.Color).SetColor(color);
            }
            catch (Exception)
            {

            }
        }
    }
}
