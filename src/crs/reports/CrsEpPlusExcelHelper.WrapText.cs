/*
 * Turns text wrapping on or off for an EPPlus worksheet range or single cell, setting a solid fill
 * pattern first and ignoring errors.
 */
using System;
using OfficeOpenXml;
using OfficeOpenXml.Drawing;
using OfficeOpenXml.Style;

namespace crs.reports
{
    partial class CrsEpPlusExcelHelper : CrsExcelHelperBase
    {
        public override void SetWrapText(dynamic worksheet, string range, bool set)
        {
            // Exceptions, such as from a malformed address, are swallowed; if the wrap step fails,
            // the solid fill already set remains.
            try
            {
                worksheet.Cells[range].Style.Fill.PatternType = ExcelFillStyle.Solid;
                worksheet.Cells[range].Style.WrapText = set;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Single-cell form, where EPPlus rows and columns start at 1.
        /// </summary>
        public override void SetWrapText(dynamic worksheet, int row, int col, bool set)
        {
            try
            {
                worksheet.Cells[row, col].Style.Fill.PatternType = ExcelFillStyle.Solid;
                worksheet.Cells[row, col].Style.WrapText = set;
            }
            catch (Exception)
            {
            }
        }
    }

}
