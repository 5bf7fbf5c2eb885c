/*
 * Turns background colour, pattern fill and bold-font requests into calls to SetNewCellStyles,
 * which receives a rectangle given by two row and column corners plus one named style argument.
 * Single-cell and range-string overloads reduce to the rectangle overload. A single cell passes
 * its row and column as both corners. A range string is tried first as a two-corner range and then
 * as a single cell, with column names converted to numbers by GetNumberByColumn.
 */
using System;
using System.Drawing;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using LinqToDB.Common;

namespace crs.reports
{
    internal partial class CrsOpenXmlExcelHelper : CrsExcelHelperBase, IDisposable
    {
        public override void SetBackgroundColor(object worksheet, int rowFrom, int colFrom, int rowTo, int colTo, Color color)
        {
            // ToArgb packs the colour into one int, so this goes through the int overload.
            SetBackgroundColor(worksheet, rowFrom, colFrom, rowTo, colTo, color.ToArgb());
        }

        public override void SetBackgroundColor(object worksheet, int rowFrom, int colFrom, int rowTo, int colTo,
            int index)
        {
            // The int is forwarded unchanged as the backGroundColor argument.
            SetNewCellStyles(worksheet, rowFrom, colFrom, rowTo, colTo, backGroundColor: index);
        }

        public override void SetBackgroundPatternFill(object worksheet, int row, int col, PatternTypes patternType, int? patternColor = null)
        {
            SetBackgroundPatternFill(worksheet, row, col, row, col, patternType, patternColor);
        }

        public override void SetBackgroundPatternFill(object worksheet, string range, PatternTypes patternType, int? patternColor = null)
        {
            // A null or empty range changes nothing.
            if (string.IsNullOrEmpty(range))
                return;

            if (ParseRange(range, out string colNameFrom, out int rowFrom, out string colNameTo, out int rowTo))
            {
                SetBackgroundPatternFill(worksheet, rowFrom, GetNumberByColumn(colNameFrom), rowTo,
                    GetNumberByColumn(colNameTo), patternType, patternColor);
                return;
            }

            // Reached only when the two-corner parse fails; if this also fails, nothing is styled.
            if (ParseCell(range, out colNameFrom, out rowFrom))
            {
                // The one parsed cell is used as both corners, so the rectangle covers just that
                // cell.
                SetBackgroundPatternFill(worksheet, rowFrom,
                    GetNumberByColumn(colNameFrom), rowFrom,
                    GetNumberByColumn(colNameFrom), patternType, patternColor);
            }
        }

        public override void SetBackgroundPatternFill(object worksheet, int rowFrom, int colFrom, int rowTo, int colTo, PatternTypes patternType, int? patternColor = null)
        {
            SetNewCellStyles(worksheet, rowFrom, colFrom, rowTo, colTo, patternType: patternType,
                patternColor: patternColor);
        }

        public override void SetFontBold(object worksheet, string range, bool set)
        {
            // As with pattern fill, a range string that parses neither way leaves styles
            // unchanged.
            if (ParseRange(range, out string colNameFrom, out int rowFrom, out string colNameTo, out int rowTo))
            {
                SetFontBold(worksheet, rowFrom, GetNumberByColumn(colNameFrom), rowTo,
                    GetNumberByColumn(colNameTo), set);
                return;
            }

            if (ParseCell(range, out colNameFrom, out rowFrom))
            {
                SetFontBold(worksheet, rowFrom, GetNumberByColumn(colNameFrom), rowFrom,
                    GetNumberByColumn(colNameFrom), set);
            }
        }

        public override void SetFontBold(object worksheet, int row, int col, bool set)
        {
            SetFontBold(worksheet, row, col, row, col, set);
        }

        public override void SetFontBold(object worksheet, int rowFrom, int colFrom, int rowTo, int colTo, bool set)
        {
            // Passing false applies FontStyle.Regular explicitly, so it resets bold rather than
            // skipping the font.
            SetNewCellStyles(worksheet, rowFrom, colFrom, rowTo, colTo, fontStyle: new[] { set ? FontStyle.Bold : FontStyle.Regular });
        }

    }
}
