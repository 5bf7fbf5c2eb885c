/*
 * Protected forwarding wrappers let derived report builders read cell values, draw outer and inner
 * borders, and color or embolden part of a cell's text. Each wrapper passes its arguments
 * unchanged to the matching method on Builder. Every operation has overloads that name the target
 * by a range string or by a row and column, and the border methods also accept a rectangle from
 * rowFrom/colFrom to rowTo/colTo. The worksheet and the values read back are dynamic, so a wrong
 * argument or member shows up only at run time, not at compile time.
 */
using crs.model.Reports;
using System.Drawing;

namespace crs.reports
{
    internal abstract partial class CrsExcelReportBuilderBase : ReportBuilderBase
    {
        /// <summary>
        /// Returns exactly what Builder yields, typed dynamic, so the caller must know the cell's
        /// actual value type before using it.
        /// </summary>
        protected dynamic GetExcelValue(dynamic worksheet, string range)
        {
            return Builder.GetExcelValue(worksheet, range);
        }

        protected dynamic GetExcelValue(dynamic worksheet, int row, int col)
        {
            return Builder.GetExcelValue(worksheet, row, col);
        }

        /// <summary>
        /// The color is optional; when it is omitted, null is forwarded, so Builder decides what
        /// color to use.
        /// </summary>
        protected void SetBordersOuter(dynamic worksheet, string range, CrsExcelHelperBase.BorderPosition bType,
            CrsExcelHelperBase.LineType type, int? color = null)
        {
            Builder.SetBordersOuter(worksheet, range, bType, type, color);
        }

        protected void SetBordersOuter(dynamic worksheet, int row, int col, CrsExcelHelperBase.BorderPosition bType,
            CrsExcelHelperBase.LineType type, int? color = null)
        {
            Builder.SetBordersOuter(worksheet, row, col, bType, type, color);
        }

        /// <summary>
        /// The rectangle overload takes both corners, so one call covers a whole block instead of
        /// one cell.
        /// </summary>
        protected void SetBordersOuter(dynamic worksheet, int rowFrom, int colFrom, int rowTo, int colTo, 
                CrsExcelHelperBase.BorderPosition bType, CrsExcelHelperBase.LineType type, int? color = null)
        {
            Builder.SetBordersOuter(worksheet, rowFrom, colFrom, rowTo, colTo, bType, type, color);
        }

        protected void SetBordersInner(dynamic worksheet, string range, CrsExcelHelperBase.BorderPosition bType,
            CrsExcelHelperBase.LineType type, int? color = null)
        {
            Builder.SetBordersInner(worksheet, range, bType, type, color);
        }

        protected void SetBordersInner(dynamic worksheet, int row, int col, CrsExcelHelperBase.BorderPosition bType,
            CrsExcelHelperBase.LineType type, int? color = null)
        {
            Builder.SetBordersInner(worksheet, row, col, bType, type, color);
        }

        protected void SetBordersInner(dynamic worksheet, int rowFrom, int colFrom, int rowTo, int colTo,
                CrsExcelHelperBase.BorderPosition bType, CrsExcelHelperBase.LineType type, int? color = null)
        {
            Builder.SetBordersInner(worksheet, rowFrom, colFrom, rowTo, colTo, bType, type, color);
        }

        /// <summary>
        /// Colors count characters starting at charFrom within the cell's text. It takes a
        /// System.Drawing.Color, unlike the int? color of the border methods.
        /// </summary>
        protected void SetCharactersColor(dynamic worksheet, string cell, int charFrom, int count, Color color)
        {
            Builder.SetCharactersColor(worksheet, cell, charFrom, count, color);
        }

        protected void SetCharactersColor(dynamic worksheet, int rowCell, int colCell, int charFrom, int count, Color color)
        {
            Builder.SetCharactersColor(worksheet, rowCell, colCell, charFrom, count, color);
        }

        /// <summary>
        /// bold defaults to true, and false is forwarded as given for the same character span.
        /// </summary>
        protected void SetCharactersBold(dynamic worksheet, string cell, int charFrom, int count, bool bold = true)
        {
            Builder.SetCharactersBold(worksheet, cell, charFrom, count, bold);
        }

        protected void SetCharactersBold(dynamic worksheet, int rowCell, int colCell, int charFrom, int count, bool bold = true)
        {
            Builder.SetCharactersBold(worksheet, rowCell, colCell, charFrom, count, bold);
        }
    }
}
