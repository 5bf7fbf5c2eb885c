/*
 * Sets one edge's line style on every cell of an EPPlus worksheet range, so the line appears
 * between neighbouring cells inside the range as well as on its outer edge. The edge is picked by
 * the BorderPosition and the style is converted by ConverLineStyle.
 */
using System;
using OfficeOpenXml;
using OfficeOpenXml.Style;

namespace crs.reports
{
    partial class CrsEpPlusExcelHelper : CrsExcelHelperBase

    {
        public override void SetBordersInner(dynamic worksheet, string range, BorderPosition bType, LineType line, int? color = null)
        {
            try
            {
                // A BorderPosition with no case here leaves the range unchanged.
                switch (bType)
                {
                    case BorderPosition.Top:
                        // Because worksheet is dynamic, Cells[range] is resolved at run time;
                        // enumerating it yields each single cell, so "A1:B2" gives four cells.
                        foreach (var i in worksheet.Cells[range])
                        {
                            i.Style.Border.Top.Style = ConverLineStyle(line);
                        }
                        break;
                    case BorderPosition.Bottom:
                        foreach (var i in worksheet.Cells[range])
                        {
                            i.Style.Border.Bottom.Style = ConverLineStyle(line);
                        }
                        break;
                    case BorderPosition.Left:
                        foreach (var i in worksheet.Cells[range])
                        {
                            i.Style.Border.Left.Style = ConverLineStyle(line);
                        }
                        break;
                    case BorderPosition.Right:
                        foreach (var i in worksheet.Cells[range])
                        {
                            i.Style.Border.Right.Style = ConverLineStyle(line);
                        }
                        break;
                    // Diagonal gives the same result as DiagonalUp: both set the diagonal style
                    // and raise the DiagonalUp flag.
                    case BorderPosition.Diagonal:
                        foreach (var i in worksheet.Cells[range])
                        {
                            i.Style.Border.Diagonal.Style = ConverLineStyle(line);
                            i.Style.Border.DiagonalUp = true;
                        }
                        break;
                    case BorderPosition.DiagonalDown:
                        foreach (var i in worksheet.Cells[range])
                        {
                            i.Style.Border.Diagonal.Style = ConverLineStyle(line);
                            // Only this flag is raised, so a DiagonalUp flag set earlier stays
                            // true, and both diagonals share the one Diagonal style.
                            i.Style.Border.DiagonalDown = true;
                        }
                        break;
                    case BorderPosition.Around:
                        foreach (var i in worksheet.Cells[range])
                        {
                            // BorderAround is called on each cell rather than on the whole range,
                            // so every cell gets all four sides and the range shows a full grid.
                            i.Style.Border.BorderAround(ConverLineStyle(line));
                        }
                        break;
                    case BorderPosition.DiagonalUp:
                        foreach (var i in worksheet.Cells[range])
                        {
                            i.Style.Border.Diagonal.Style = ConverLineStyle(line);
                            i.Style.Border.DiagonalUp = true;
                        }
                        break;

                }
            }
            catch (Exception ex) { }

        }




       
    }
}
