/*
 * Applies fill, font, wrap, pattern and border settings to a rectangular block of worksheet cells,
 * with 1-based row and column numbers. The work is handed to SetNewCellStyles, which is called
 * with the worksheet cast to dynamic so that its overload is chosen at run time from the
 * worksheet's actual type. An "Around" request is split into several calls, each giving cells only
 * the sides that lie on the block's outer edge, so one outline encloses the block instead of a box
 * round every cell. A "None" request builds one style from the top-left cell and copies its index
 * onto every cell.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Drawing;
using System.Linq;

namespace crs.reports
{
    partial class CrsOpenXmlExcelHelper : CrsExcelHelperBase, IDisposable
    {
        /// <summary>
        /// Coordinates are 1-based and inclusive at both ends; the caller's worksheet object is
        /// passed on unchanged, so whatever SetNewCellStyles and GetOrCreateCell accept decides
        /// what may be given here.
        /// </summary>
        public override void SetCellStyle(object worksheet, int colFrom, int rowFrom, int colTo, int rowTo,
            int? backGroundColor = null, bool? wrapText = null, int? newFontColor = null, string nNewFontType = null,
            double? newFontSize = null, FontStyle[] fontStyle = null, PatternTypes patternType = PatternTypes.DntRead, int? patternColor = null,
            BorderPosition[] borderPositions = null, LineType borderLineType = LineType.None, int? borderColor = null)
        {
            // Any zero or negative coordinate, or a range whose end comes before its start, makes
            // the whole call do nothing, with no exception.
            if (rowFrom > 0 && rowTo > 0 && colFrom > 0 && colTo > 0 && rowTo >= rowFrom && colTo >= colFrom)
            {
                // A null array skips all position handling and falls to the call at the end, which
                // passes no border positions at all.
                if (borderPositions != null)
                {
                    // None is checked first, so an array holding both None and Around is treated
                    // as None.
                    if (borderPositions.Contains(BorderPosition.None))
                    {
                        // Only the top-left cell is styled here, and the line type and colour are
                        // not passed; the returned value is used as the style index for the whole
                        // block.
                        var styleIndex = SetNewCellStyles((dynamic)worksheet, rowFrom, colFrom, rowFrom, colFrom, backGroundColor, wrapText, newFontColor, nNewFontType, newFontSize, fontStyle, patternType,
                            patternColor, new[] { BorderPosition.None });
                        for (int rowNum = rowFrom; rowNum <= rowTo; rowNum++)
                        {
                            for (int colNum = colFrom; colNum <= colTo; colNum++)
                            {
                                Cell tmpCell;
                                // Cells for which GetOrCreateCell returns false keep whatever
                                // style they had.
                                if (GetOrCreateCell((dynamic)worksheet, GetColumnByNumber(colNum), rowNum, out tmpCell))
                                {
                                    tmpCell.StyleIndex = styleIndex;
                                }
                            }
                        }
                    }
                    else if (borderPositions.Contains(BorderPosition.Around))
                    {
                        //Single Cell
                        if (colFrom == colTo && rowTo == rowFrom)
                        {
                            // A one-cell range takes the caller's array as given, so all its
                            // requested sides are drawn.
                            SetNewCellStyles((dynamic)worksheet, rowFrom, colFrom, rowFrom, colFrom, backGroundColor, wrapText, newFontColor, nNewFontType, newFontSize, fontStyle, patternType,
                                patternColor, borderPositions, borderLineType, borderColor);
                        }
                        //One row cell range
                        else if (colTo - colFrom > 0 && rowTo == rowFrom)
                        {
                            // For row 3, columns 2 to 5: cell 2 gets Top, Left and Bottom, cell 5
                            // gets Top, Right and Bottom, and cells 3 to 4 below get only Top and
                            // Bottom.
                            SetNewCellStyles((dynamic)worksheet, rowFrom, colFrom, rowFrom, colFrom, backGroundColor, wrapText, newFontColor, nNewFontType, newFontSize, fontStyle, patternType,
                                patternColor, new[] { BorderPosition.Top, BorderPosition.Left, BorderPosition.Bottom }, borderLineType, borderColor);
                            SetNewCellStyles((dynamic)worksheet, rowFrom, colTo, rowFrom, colTo, backGroundColor, wrapText, newFontColor, nNewFontType, newFontSize, fontStyle, patternType,
                                patternColor, new[] { BorderPosition.Top, BorderPosition.Right, BorderPosition.Bottom }, borderLineType, borderColor);
                            SetNewCellStyles((dynamic)worksheet, rowFrom, colFrom + 1, rowFrom, colTo - 1, backGroundColor, wrapText, newFontColor, nNewFontType, newFontSize, fontStyle, patternType,
                                patternColor, new[] { BorderPosition.Top, BorderPosition.Bottom }, borderLineType, borderColor);
                        }
                        //One col cell range
                        else if (colFrom == colTo && rowTo - rowFrom > 0)
                        {
                            // The vertical case mirrors the row case: the top cell gets Top, Left
                            // and Right, the bottom cell Bottom, Left and Right, and the cells
                            // between only Left and Right.
                            SetNewCellStyles((dynamic)worksheet, rowFrom, colFrom, rowFrom, colFrom, backGroundColor, wrapText, newFontColor, nNewFontType, newFontSize, fontStyle, patternType,
                                patternColor, new[] { BorderPosition.Top, BorderPosition.Left, BorderPosition.Right }, borderLineType, borderColor);
                            SetNewCellStyles((dynamic)worksheet, rowTo, colFrom, rowTo, colFrom, backGroundColor, wrapText, newFontColor, nNewFontType, newFontSize, fontStyle, patternType,
                                patternColor, new[] { BorderPosition.Bottom, BorderPosition.Left, BorderPosition.Right }, borderLineType, borderColor);
                            SetNewCellStyles((dynamic)worksheet, rowFrom + 1, colFrom, rowTo - 1, colFrom, backGroundColor, wrapText, newFontColor, nNewFontType, newFontSize, fontStyle, patternType,
                                patternColor, new[] { BorderPosition.Right, BorderPosition.Left }, borderLineType, borderColor);
                        }
                        //Several row and cols range
                        else
                        {
                            // The four corner cells each get the two sides that meet at that
                            // corner, for example the top-left cell gets Top and Left.
                            SetNewCellStyles((dynamic)worksheet, rowFrom, colFrom, rowFrom, colFrom, backGroundColor, wrapText, newFontColor, nNewFontType, newFontSize, fontStyle, patternType,
                                patternColor, new[] { BorderPosition.Top, BorderPosition.Left }, borderLineType, borderColor);
                            SetNewCellStyles((dynamic)worksheet, rowFrom, colTo, rowFrom, colTo, backGroundColor, wrapText, newFontColor, nNewFontType, newFontSize, fontStyle, patternType,
                                patternColor, new[] { BorderPosition.Top, BorderPosition.Right }, borderLineType, borderColor);
                            SetNewCellStyles((dynamic)worksheet, rowTo, colFrom, rowTo, colFrom, backGroundColor, wrapText, newFontColor, nNewFontType, newFontSize, fontStyle, patternType,
                                patternColor, new[] { BorderPosition.Bottom, BorderPosition.Left }, borderLineType, borderColor);
                            SetNewCellStyles((dynamic)worksheet, rowTo, colTo, rowTo, colTo, backGroundColor, wrapText, newFontColor, nNewFontType, newFontSize, fontStyle, patternType,
                                patternColor, new[] { BorderPosition.Bottom, BorderPosition.Right }, borderLineType, borderColor);
                            // Left and right edge cells between the corners get one side each,
                            // over rows rowFrom + 1 to rowTo - 1.
                            SetNewCellStyles((dynamic)worksheet, rowFrom + 1, colFrom, rowTo - 1, colFrom, backGroundColor, wrapText, newFontColor, nNewFontType, newFontSize, fontStyle, patternType,
                                patternColor, new[] { BorderPosition.Left }, borderLineType, borderColor);
                            SetNewCellStyles((dynamic)worksheet, rowFrom + 1, colTo, rowTo - 1, colTo, backGroundColor, wrapText, newFontColor, nNewFontType, newFontSize, fontStyle, patternType,
                                patternColor, new[] { BorderPosition.Right }, borderLineType, borderColor);
                            // The loop body does not use i; it styles the top row's inner cells
                            // with Top and the bottom row's inner cells with Bottom. For columns 1
                            // to 2 there are no inner columns, the loop runs zero times, and only
                            // the corners carry the top and bottom sides.
                            for (int i = colFrom + 1; i < colTo; i++)
                            {
                                SetNewCellStyles((dynamic)worksheet, rowFrom, colFrom + 1, rowFrom, colTo - 1, backGroundColor, wrapText, newFontColor, nNewFontType, newFontSize, fontStyle, patternType,
                                    patternColor, new[] { BorderPosition.Top }, borderLineType, borderColor);
                                SetNewCellStyles((dynamic)worksheet, rowTo, colFrom + 1, rowTo, colTo - 1, backGroundColor, wrapText, newFontColor, nNewFontType, newFontSize, fontStyle, patternType,
                                    patternColor, new[] { BorderPosition.Bottom }, borderLineType, borderColor);
                            }
                        }
                    }
                    else
                    {
                        // Other positions, such as Top or Bottom alone, are given to every cell of
                        // the range, as the range-address overload does.
                        SetNewCellStyles((dynamic)worksheet, rowFrom, colFrom, rowTo, colTo, backGroundColor, wrapText, newFontColor, nNewFontType, newFontSize, fontStyle, patternType,
                            patternColor, borderPositions, borderLineType, borderColor);
                    }
                }
                else
                {
                    // Named arguments skip the border-position parameter, so the line type and
                    // colour are passed without any positions to apply them to.
                    SetNewCellStyles((dynamic)worksheet, rowFrom, colFrom, rowTo, colTo,
                     backGroundColor, wrapText, newFontColor, nNewFontType,
                     newFontSize, fontStyle, patternType, patternColor,
                     borderLineType: borderLineType, borderColor: borderColor);
                }
            }
        }
    }
}
