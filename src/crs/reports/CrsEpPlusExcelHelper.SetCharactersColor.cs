/*
 * Colours part of a cell's text by rebuilding it as rich-text runs: prefix, coloured slice,
 * remainder.
 */
using System;
using System.Drawing;
using OfficeOpenXml;
using OfficeOpenXml.Drawing;
using OfficeOpenXml.Style;

namespace crs.reports
{
    partial class CrsEpPlusExcelHelper : CrsExcelHelperBase
    {
        public override void SetCharactersColor(dynamic worksheet, string cell, int charFrom, int count, Color color)
        {
            var text = GetExcelValue(worksheet, cell).ToString();
            if (text != null)
            {
                worksheet.Cells[cell].IsRichText = true;
                // Throws once the range passes the text end, after the cell is already marked rich
                // text.
                if (charFrom + count > text.Length)
                    throw new ArgumentException();
                if (charFrom > 0)
                    worksheet.Cells[cell].RichText.Add(text.Substring(0, charFrom));
                // For "Hello" with charFrom 1 and count 3, the runs are "H", coloured "ell", then
                // "o".
                var slice = worksheet.Cells[cell].RichText.Add(text.Substring(charFrom, count));
                slice.Color = color;
                // True whenever the check above passed, so the remainder may be empty.
                if (charFrom + count - 1 < text.Length)
                    worksheet.Cells[cell].RichText.Add(text.Substring(charFrom + count));
            }
        }
    }
}
