/*
 * Records merged cell ranges in the worksheet's merge list and defines a small position type and a
 * column lookup for the partial helper class. MergeUnmergeCells skips any range with a coordinate
 * below 1. On its first call it creates the MergeCells element and keeps it in _mergedCells, and
 * later calls append to that same element. Only those later calls also remove cells inside the
 * range.
 */
using System;
using System.Collections.Generic;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml.Drawing.Spreadsheet;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace crs.reports
{
    internal partial class CrsOpenXmlExcelHelper : CrsExcelHelperBase, IDisposable
    {

        #region MergeUnmergeCells

        public CrsOpenXmlExcelHelper()
        {
        }

        /// <summary>
        /// Preset fill pattern values from the DrawingML namespace, held in a fixed order in one
        /// static array that every instance shares.
        /// </summary>
        private static readonly PresetPatternValues[] PlanPatterns =
        {
            PresetPatternValues.Horizontal,
            PresetPatternValues.Vertical,
            PresetPatternValues.DownwardDiagonal,
            PresetPatternValues.UpwardDiagonal,
            PresetPatternValues.LargeGrid,
            PresetPatternValues.DiagonalCross,
            PresetPatternValues.Percent5,
            PresetPatternValues.Percent10,
            PresetPatternValues.Percent20,
            PresetPatternValues.Percent25,
            PresetPatternValues.Percent30,
            PresetPatternValues.Percent40,
            PresetPatternValues.Percent50,
            PresetPatternValues.Percent60,
            PresetPatternValues.Percent70,
            PresetPatternValues.Percent75,
            PresetPatternValues.Percent80,
            PresetPatternValues.Percent90,
            PresetPatternValues.LightDownwardDiagonal,
            PresetPatternValues.LightUpwardDiagonal,
            PresetPatternValues.DarkDownwardDiagonal,
            PresetPatternValues.DarkUpwardDiagonal,
            PresetPatternValues.WideDownwardDiagonal,
            PresetPatternValues.WideUpwardDiagonal,
            PresetPatternValues.LightVertical,
            PresetPatternValues.LightHorizontal,
            PresetPatternValues.NarrowVertical,
            PresetPatternValues.NarrowHorizontal,
            PresetPatternValues.DarkVertical,
            PresetPatternValues.DarkHorizontal,
            PresetPatternValues.DashedDownwardDiagonal,
            PresetPatternValues.DashedUpwardDiagonal,
            PresetPatternValues.DarkHorizontal,
            PresetPatternValues.DashedVertical,
            PresetPatternValues.SmallConfetti,
            PresetPatternValues.LargeConfetti,
            PresetPatternValues.ZigZag,
            PresetPatternValues.Wave,
            PresetPatternValues.DiagonalBrick,
            PresetPatternValues.HorizontalBrick,
            PresetPatternValues.Weave,
            PresetPatternValues.Plaid,
            PresetPatternValues.Divot,
            PresetPatternValues.DotGrid,
            PresetPatternValues.DottedDiamond,
            PresetPatternValues.Shingle,
            PresetPatternValues.Trellis,
            PresetPatternValues.Sphere,
            PresetPatternValues.SmallGrid,
            PresetPatternValues.SmallCheck,
            PresetPatternValues.LargeCheck,
            PresetPatternValues.OpenDiamond,
            PresetPatternValues.SolidDiamond
        };
        
        
        private void MergeUnmergeCells(dynamic worksheet, int colFrom, int rowFrom, int colTo, int rowTo)
        {
            // A zero or negative column or row makes the whole call do nothing, so 1 is the lowest
            // coordinate accepted.
            if (colFrom > 0 && rowFrom > 0 && colTo > 0 && rowTo > 0)
            {
                if (_mergedCells != null)
                {
                    // The range reference joins the start and end cell names with a colon; if
                    // GetColumnByNumber maps 2 to B and 4 to D, columns 2 to 4 over rows 1 to 3
                    // give B1:D3.
                    _mergedCells.AppendChild(new MergeCell { Reference = new StringValue(GetColumnByNumber(colFrom) + rowFrom + ":" + GetColumnByNumber(colTo) + rowTo) });
                    for (var i = rowFrom; i <= rowTo; i++)
                    {
                        for (var j = colFrom; j <= colTo; j++)
                        {
                            // Only cells that lie in neither the range's first row nor its first
                            // column pass this test; for A1:C3 these are B2, C2, B3 and C3, while
                            // A1 to C1 and A2 to A3 are kept.
                            if (i != rowFrom && j != colFrom)
                            {
                                // A cell is removed only when GetOrCreateCell returns true with
                                // its last argument false; otherwise the position is skipped.
                                if (GetOrCreateCell(worksheet, GetColumnByNumber(j), i, out Cell cell, false))
                                {
                                    cell.Remove();
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The first merge creates the merge list on the worksheet and adds its range to it.
                    _sheet.Worksheet.AddChild(_mergedCells = new MergeCells());
                    // In this branch the range is recorded but no cells inside it are removed.
                    _mergedCells.AppendChild(new MergeCell { Reference = new StringValue(GetColumnByNumber(colFrom) + rowFrom + ":" + GetColumnByNumber(colTo) + rowTo) });
                }
            }
        }
        
        #endregion
        
        /// <summary>
        /// An immutable position with a column, a row and two offsets, all fixed at construction.
        /// </summary>
        public class FromToElement
        {
            public FromToElement(int Column, int Row, int ColumnOffset = 0, int RowOffset = 0)
            {
                // A negative column or row is stored as 0, so new FromToElement(-3, 5) gives Col 0
                // and Row 5.
                Col = Column >= 0 ? Column : 0;
                this.Row = Row >= 0 ? Row : 0;
                // The offsets are stored as given, with no clamping, so they can be negative.
                this.ColOffset = ColumnOffset;
                this.RowOffset = RowOffset;
            }

            public int Col { get; }
            public int Row { get; }
            public int ColOffset { get; }
            public int RowOffset { get; }

        }


        /// <summary>
        /// Returns the value that ParseCell writes to its columnIndex argument for the cell's
        /// reference; the column name it also returns is not used.
        /// </summary>
        private int GetCurrentCellIndex(Cell c)
        {
            ParseCell(c.CellReference, out var columnName, out var columnIndex);
            return columnIndex;
        }

    }
}
