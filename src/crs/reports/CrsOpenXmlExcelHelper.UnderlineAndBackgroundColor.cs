/*
 * Applies font colour, underline and background fill to rectangular blocks of worksheet cells.
 * Address strings such as "B2:D3" or "C5" are parsed into row numbers and column letters. The
 * letters become column numbers, and the work passes to the overloads that take a start and end
 * row and column. Font colour and underline build new cell styles through SetNewCellStyles. The
 * Color overloads pack the colour into an ARGB int and reuse the int-index path.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DocumentFormat.OpenXml.Spreadsheet;
using LinqToDB.Common;

    namespace crs.reports
    {
        internal partial class CrsOpenXmlExcelHelper : CrsExcelHelperBase, IDisposable
        {
            /// <summary>
            /// The index is passed through unchanged as the new font colour for every cell in the
            /// inclusive block.
            /// </summary>
            public override void SetFontColor(dynamic worksheet, int rowFrom, int colFrom, int rowTo, int colTo, int index)
            {
                SetNewCellStyles(worksheet, rowFrom, colFrom, rowTo, colTo, newFontColor: index);
            }

            /// <summary>
            /// Treats the whole string as one address and does not split it on ';', unlike the
            /// background-colour overload below.
            /// </summary>
            public override void SetTextUnderline(dynamic worksheet, string range, bool underline = true)
            {
                // A null or empty address changes nothing.
                if (string.IsNullOrEmpty(range))
                {
                    return;
                }

                string first;
                string last;
                int firstRow, lastRow;
                // A range is tried first; if the text is a single cell it becomes a one-by-one
                // block, and text that fits neither form is ignored.
                if (ParseRange(range, out first, out firstRow, out last, out lastRow))
                {
                    SetTextUnderline(worksheet, firstRow, GetNumberByColumn(first), lastRow, GetNumberByColumn(last), underline);
                }
                else if (ParseCell(range, out first, out firstRow))
                {
                    SetTextUnderline(worksheet, firstRow, GetNumberByColumn(first), firstRow, GetNumberByColumn(first), underline);
                }
            }

            /// <summary>
            /// A single cell is a block whose start and end coincide.
            /// </summary>
            public override void SetTextUnderline(dynamic worksheet, int row, int col, bool underline = true)
            {
                SetTextUnderline(worksheet, row, col, row, col, underline);
            }

            public override void SetTextUnderline(dynamic worksheet, int rowFrom, int colFrom, int rowTo, int colTo, bool underline = true)
            {
                // When underline is false, Regular is passed rather than nothing, so existing
                // underlining is cleared as well.
                SetNewCellStyles(worksheet, rowFrom, colFrom, rowTo, colTo, fontStyle: new[] { underline ? FontStyle.Underline : FontStyle.Regular });
            }

            /// <summary>
            /// Several addresses may be joined with ';', as in "A1:B2;D4", and each one is coloured
            /// on its own.
            /// </summary>
            public override void SetBackgroundColor(dynamic worksheet, string range, int index)
            {
                if (string.IsNullOrEmpty(range))
                {
                    return;
                }

                // Each piece is parsed separately, so an unparsable piece is skipped without
                // affecting the others.
                foreach (var rg in range.Split(';'))
                {
                    string first;
                    string last;
                    int firstRow, lastRow;
                    if (ParseRange(rg, out first, out firstRow, out last, out lastRow))
                    {
                        SetBackgroundColor(worksheet, firstRow, GetNumberByColumn(first), lastRow, GetNumberByColumn(last), index);
                    }
                    else if (ParseCell(rg, out first, out firstRow))
                    {
                        SetBackgroundColor(worksheet, firstRow, GetNumberByColumn(first), firstRow, GetNumberByColumn(first), index);
                    }
                }
            }

            /// <summary>
            /// Collects the cells named by all the addresses and styles them in one call, without
            /// needing a worksheet argument.
            /// </summary>
            private void SetBackgroundColor(IEnumerable<string> ranges, int index)
            {
                // Maps each row number to the set of its column numbers. For example, "B2:C2" and
                // "C2" name C2 twice, but the HashSet keeps it once.
                var dictionary = new Dictionary<int, HashSet<int>>();
                foreach (var range in ranges)
                {
                    string first;
                    string last;
                    int firstRow, lastRow;
                    if (ParseRange(range, out first, out firstRow, out last, out lastRow))
                    {
                        var firstCol = GetNumberByColumn(first);
                        var lastCol = GetNumberByColumn(last);
                        for (var row = firstRow; row <= lastRow; row++)
                        {
                            for (var col = firstCol; col <= lastCol; col++)
                            {
                                // A row's column set is created the first time a cell in that row
                                // is met.
                                if (!dictionary.ContainsKey(row))
                                {
                                    dictionary[row] = new HashSet<int>();
                                }
                                dictionary[row].Add(col);
                            }
                        }
                    }
                    else if (ParseCell(range, out first, out firstRow))
                    {
                        var firstCol = GetNumberByColumn(first);

                        if (!dictionary.ContainsKey(firstRow))
                        {
                            dictionary[firstRow] = new HashSet<int>();
                        }
                        dictionary[firstRow].Add(firstCol);
                    }
                }

                // The row-to-column map is turned into cell objects and flattened into one list,
                // so SetCellStyles gets every cell exactly once.
                var cells = GetCellMatrix(dictionary)
                    .SelectMany(x => x.Value.Values)
                    .ToList();
                SetCellStyles(cells, index);
            }
            public override void SetBackgroundColor(dynamic worksheet, int row, int col, int index)
            {
                SetBackgroundColor(worksheet, row, col, row, col, index);
            }

            /// <summary>
            /// ToArgb packs alpha, red, green and blue into one int. Opaque colours come out
            /// negative (Color.Red gives -65536) and travel through the same int parameter as an
            /// index.
            /// </summary>
            public override void SetBackgroundColor(dynamic worksheet, string range, System.Drawing.Color color)
            {
                SetBackgroundColor(worksheet, range, color.ToArgb());
            }
            /// <summary>
            /// The single-cell Color form converts in the same way and then uses the int
            /// single-cell overload.
            /// </summary>
            public override void SetBackgroundColor(dynamic worksheet, int row, int col, System.Drawing.Color color)
            {
                SetBackgroundColor(worksheet, row, col, color.ToArgb());
            }
        }
    }
