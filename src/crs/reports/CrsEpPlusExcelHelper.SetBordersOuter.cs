/*
 * Applies one border setting to an EPPlus worksheet range, picking the edge from BorderPosition
 * and converting LineType to an EPPlus style through ConverLineStyle.
 */
using OfficeOpenXml;
using OfficeOpenXml.Style;
using System;

namespace crs.reports
{
    partial class CrsEpPlusExcelHelper : CrsExcelHelperBase
    {
        /// <summary>
        /// Because worksheet is dynamic, Cells and Style resolve at run time.
        /// </summary>
        public override void SetBordersOuter(dynamic worksheet, string range, BorderPosition bType, LineType line, int? color = null)
        {
            try
            {
                switch (bType)
                {
                    // On a multi-cell range, this styles the top edge of every cell, not just the
                    // outline.
                    case BorderPosition.Top:
                        worksheet.Cells[range].Style.Border.Top.Style = ConverLineStyle(line); break;
                    case BorderPosition.Bottom:
                        worksheet.Cells[range].Style.Border.Bottom.Style = ConverLineStyle(line); break;
                    case BorderPosition.Left:
                        worksheet.Cells[range].Style.Border.Left.Style = ConverLineStyle(line); break;
                    case BorderPosition.Right:
                        worksheet.Cells[range].Style.Border.Right.Style = ConverLineStyle(line); break;
                    // Diagonals take only an on/off flag: the default LineType clears it, and any
                    // other value sets it.
                    case BorderPosition.DiagonalUp:
                        worksheet.Cells[range].Style.Border.DiagonalUp = line != default(LineType); break;
                    case BorderPosition.DiagonalDown:
                        worksheet.Cells[range].Style.Border.DiagonalDown = line != default(LineType); break;
                    // For A1:C3, BorderAround draws one box around all nine cells.
                    case BorderPosition.Around:
                        worksheet.Cells[range].Style.Border.BorderAround(ConverLineStyle(line)); break;
                    case BorderPosition.Diagonal:
                        worksheet.Cells[range].Style.Border.Diagonal.Style = ConverLineStyle(line); break;
                }
            }
            catch (Exception)
            { }
        }
    }
}
