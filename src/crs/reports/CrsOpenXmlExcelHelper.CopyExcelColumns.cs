/*
 * Copies a block of worksheet columns to the right a given number of times in an Open XML
 * spreadsheet, and converts between column letters and 1-based column numbers. CopyExcelColumns
 * does this in a fixed order. First it moves every cell right of the block by the block width
 * times the repeat count, keeping shared-formula ranges and masters in step. Then it clones the
 * column definitions and the block's cells into the freed columns, rebasing each copied formula
 * from its master cell. It also adjusts merged areas and sheet-scoped defined names. Shifting must
 * come first so the copies land in emptied columns and the later column tests match only the
 * block's own cells.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;

namespace crs.reports
{


	partial class CrsOpenXmlExcelHelper : CrsExcelHelperBase, IDisposable
    {
        /// <summary>
        /// Column names become 1-based numbers through GetColumnIndex, so "B" and "B7" both give 2.
        /// Nothing happens unless both names parse, the first is at least 1, the second is not left
        /// of the first, and count is positive. The width is second - first + 1. With block B:C and
        /// count 2 the width is 2: copies fill D:E and F:G, and a cell that sat in D moves to H.
        /// </summary>
        public override void CopyExcelColumns(object worksheet, string firsCol, string secondCol, int count)
        {
            int? firstIndex = GetColumnIndex(firsCol);
            int? secondIndex = GetColumnIndex(secondCol);
            if(firstIndex.HasValue && secondIndex.HasValue && firstIndex > 0 && secondIndex >= firstIndex && count > 0)
            {
                int firstColIndexValue = firstIndex.Value, secondColIndexValue = secondIndex.Value;


                // Data from sheet
                var cells = _sheet.Worksheet.Descendants<Cell>();
                // Collects the cells that act as shared-formula masters: shared formulas whose
                // text has no "RC", plus normal formulas that still carry a shared index.
                var mergeCells = cells.Where(c => ((c.CellFormula != null && c.CellFormula.Text != null && c.CellFormula.FormulaType?.Value == CellFormulaValues.Shared && !c.CellFormula.Text.Contains("RC"))) ||
                        (c.CellFormula != null && c.CellFormula.FormulaType?.Value == CellFormulaValues.Normal && c.CellFormula.SharedIndex != null)).ToList();

                // Keys the masters by shared index. A duplicate index makes ToDictionary throw,
                // and so does a shared master with text but no index.
                var sharedFormulaCells = mergeCells.ToDictionary(c => c.CellFormula.SharedIndex, c => c);

                // Shift cells to right in all sheet
                foreach (Cell cell in cells)
                {
                    // GetColumnIndex returns null for a missing reference, so Value throws for a
                    // cell without one.
                    int? cindex = GetColumnIndex(cell.CellReference);
                    int colNum = cindex.Value;
                    // Only cells past the block move; the block and everything left of it keep
                    // their places.
                    if (colNum >= secondColIndexValue + 1)
                    {
                        // For block B:C and count 2 the shift is 4, so a cell at D5 (column 4)
                        // becomes H5 (column 8).
                        var shift_Col = GetExcelColumnName(colNum + (secondColIndexValue - firstColIndexValue + 1) * count);
                        ParseCell(cell.CellReference, out var curCol, out var curRow);
                        cell.CellReference = new StringValue(shift_Col + curRow);

                        if (cell.CellFormula?.FormulaType?.Value == CellFormulaValues.Shared)
                        {
                            if (cell.CellFormula.Reference != null && cell.CellFormula.SharedIndex != null)
                            {
                                // Each end of a master's range moves only when it lies past the
                                // block. For block B:C copied twice, D1:F1 becomes H1:J1, while
                                // A1:F1 becomes A1:J1.
                                if (ParseRange(cell.CellFormula.Reference, out var firstRef, out var fRow, out var secondRef, out var sRow))
                                {
                                    int fC = GetNumberByColumn(firstRef), sC = GetNumberByColumn(secondRef);

                                    string newFirstRef = fC > secondColIndexValue ? GetColumnByNumber(fC + (secondColIndexValue - firstColIndexValue + 1) * count) + fRow.ToString() : firstRef + fRow.ToString();
                                    string newSecondRef = sC > secondColIndexValue ? GetColumnByNumber(sC + (secondColIndexValue - firstColIndexValue + 1) * count) + sRow.ToString() : secondRef + sRow.ToString();

                                    cell.CellFormula.Reference = newFirstRef + ":" + newSecondRef;
                                }
                            }

                            else if (cell.CellFormula.Reference == null && cell.CellFormula.SharedIndex != null)
                            {
                                // A dependent holds only a shared index, so its master's range
                                // decides what happens to it.
                                if (sharedFormulaCells.TryGetValue(cell.CellFormula.SharedIndex, out var value) && value != null)
                                {
                                    if (ParseRange(value.CellFormula.Reference, out var mergeFirstRef, out var mergeFRow, out var mergeSecondRef, out var mergeSRow))
                                    {
                                        int fC = GetNumberByColumn(mergeFirstRef), sC = GetNumberByColumn(mergeSecondRef);
                               
                                        if(ParseCell(cell.CellReference, out var fa1, out var fa2))
                                        {
                                            // After the shift, the dependent may sit left of its
                                            // master's first column. It then takes over as master:
                                            // it gets a copy of the master's formula, with a range
                                            // from itself to the old range end. The old master
                                            // keeps only the shared index, and the list and the
                                            // map both point at the new master.
                                            if (GetNumberByColumn(fa1) < fC)
                                            {
                                                cell.CellFormula = (CellFormula)value.CellFormula.CloneNode(true);
                                                cell.CellFormula.Reference = String.Format("{0}{1}:{2}{3}", fa1, fa2, mergeSecondRef, mergeSRow);
                                                value.CellFormula = new CellFormula { FormulaType = CellFormulaValues.Shared, SharedIndex = new UInt32Value(cell.CellFormula.SharedIndex.Value) };

                                                // The list and the map of masters are kept current so
                                                // that later lookups by shared index find the new master.
                                                mergeCells.Remove(value);
                                                mergeCells.Add(cell);
                                                sharedFormulaCells[cell.CellFormula.SharedIndex] = cell;
                                            }
                                            else if (GetNumberByColumn(fa1) > sC)
                                            {
                                                // A dependent right of the range keeps the range's
                                                // columns but sets the range's end row to its own
                                                // row.
                                                value.CellFormula.Reference = String.Format("{0}{1}:{2}{3}", mergeFirstRef, mergeFRow, mergeSecondRef, fa2);
                                            }
                                        }
                                        else
                                        {
                                            // An unparsable cell reference, an unparsable master
                                            // range or an unknown index is only logged, and the
                                            // cell keeps its shifted reference.
                                            Logger.Error("CrsOpenXmlExcelHelper->CopyExcelRows:Некорректная ссылка на ячейку " + cell.CellReference.Value + " !");
                                        }
                                    }
                                    else
                                    {
                                        Logger.Error($"{nameof(CrsOpenXmlExcelHelper)}->CopyExcelRows:В ячейке {value.CellReference.Value} некорректная ссылка на диапазон {value.CellFormula.Reference}!");
                                    }
                                }
                                else
                                {
                                    Logger.Error("CrsOpenXmlExcelHelper->CopyExcelRows:В ячейке " + cell.CellReference.Value + " ссылка на несуществующую формулу!");
                                }
                            }
                        }

                    }
                }
                //Insert new columns
                Columns columns = _sheet.Worksheet.Descendants<Columns>().FirstOrDefault();
                // Column definitions touching the block are copied once per repeat with Min and
                // Max moved by the block width times the repeat number. A sheet without column
                // definitions has none to copy.
                var newCols = columns?.Elements<Column>().Where(c => c.Max >= firstColIndexValue && c.Min <= secondColIndexValue) ?? Enumerable.Empty<Column>();
                // Last throws unless some definition ends by the block's end; copies go in after
                // it, each after the one before, so they stay in order.
                Column lastCol = columns?.Elements<Column>().Last(c => c.Max <= secondColIndexValue);
                // With Min 2, Max 3, block B:C and count 2, repeat 1 gives 4..5 and repeat 2 gives
                // 6..7.
                for (int i = 1; i <= count; i++)
                {
                    foreach (var col in newCols)
                    {
                        var newCol = (Column)col.CloneNode(true);
                        long newMin = col.Min + (secondColIndexValue - firstColIndexValue + 1) * i;
                        long newMax = col.Max + (secondColIndexValue - firstColIndexValue + 1) * i;
                        newCol.Min = UInt32Value.FromUInt32((uint)newMin);
                        newCol.Max = UInt32Value.FromUInt32((uint)newMax);

                        columns.InsertAfter(newCol, lastCol);
                        lastCol = newCol;
                    }
                }

                // Insert new cells in needed row
                var rows = _sheet.Worksheet.Descendants<Cell>().Where(c => 
                        (c.CellReference != null && c.CellReference.Value != null && 
                            ((ParseCell(c.CellReference.Value, out var part, out var row) && GetNumberByColumn(part) >= firstColIndexValue &&
                            GetNumberByColumn(part) <= secondColIndexValue) || c.CellReference.Value.Contains("!"))) ||
                        (c.CellFormula != null && c.CellFormula.Text != null &&
                            (ParseCell(c.CellFormula.Text, out var fPart, out var fRow) && GetNumberByColumn(fPart) >= firstColIndexValue &&
                            GetNumberByColumn(fPart) <= secondColIndexValue)))
                    .GroupBy(c => ParseCell(c.CellReference, out var keyPart, out var keyRow) ? keyRow : 0);
                // Shifting already ran, so cells right of the block now sit past the space the
                // copies fill, and the column test matches just the block's cells. Groups are
                // keyed by the row number parsed from each cell reference.
                foreach (var gRows in rows)
                {
                    var rowNum = gRows.Key;
                    // First throws if the sheet has no row with this index.
                    Row row = _sheet.Worksheet.Descendants<Row>().First(r => r.RowIndex == rowNum);
                    for (int i = 1; i <= count; i++)
                    {
                        foreach (var cell in gRows)
                        {
                            int? columnNumber = GetColumnIndex(cell.CellReference);
                            int colNum = columnNumber.Value;
                            var newCell = (Cell)cell.CloneNode(true);
                            // With width 2, a cell at B5 goes to D5 on repeat 1 and to F5 on
                            // repeat 2.
                            int newColNum = colNum + ((secondColIndexValue - firstColIndexValue + 1) * i);
                            newCell.CellReference = new StringValue(GetColumnByNumber(newColNum) + rowNum);
                            if (cell.CellFormula != null)
                            {
                                Cell masterCell = cell;
                                if (string.IsNullOrWhiteSpace(cell.CellFormula.Text) && cell.CellFormula.FormulaType?.Value == CellFormulaValues.Shared
                                    && cell.CellFormula.SharedIndex != null)
                                {
                                    // A dependent has no text of its own, so the master's text is
                                    // rebased instead. First throws when no collected master has
                                    // the index.
                                    masterCell = mergeCells.First(c => c.CellFormula.SharedIndex?.Value == cell.CellFormula.SharedIndex.Value);
                                }

                                // If the master reference does not parse, the copy keeps the
                                // formula it was cloned with.
                                if (ParseCell(masterCell.CellReference.Value, out var part, out var row1))
                                {
                                    int col1 = GetNumberByColumn(part);

                                    // Offsets run from the master to the copy: a master at B2 for
                                    // a cell copied to D5 gives addCol 2 and addRow 3.
                                    int addCol = (newColNum - col1);
                                    int addRow = rowNum - row1;

                                    // The copy gets a normal formula with no shared index, so it
                                    // joins no shared group and stands alone.
                                    var newFormula = new CellFormula(GetUpdatedFormula(masterCell.CellFormula.Text, addCol, addRow)) { FormulaType = new EnumValue<CellFormulaValues>(CellFormulaValues.Normal) };
                                    // The setter keeps the formula in its place in front of the value.
                                    newCell.CellFormula = newFormula;
                                }
                            }
                            
                            // The copy goes after the last cell of the row whose column is left
                            // of the new column; Last throws when there is none.
                            Cell refCell = row.Elements<Cell>().Last(c => GetColumnIndex(c.CellReference) < newColNum);
                            row.InsertAfter(newCell, refCell);
                        }
                    }
                    var mergeCellsList = _sheet.Worksheet.Descendants<MergeCells>().FirstOrDefault();
                    if (mergeCellsList != null)
                    {
                        var newMerges = new List<MergeCell>();
                        // Each merged area is matched against the block in order. Areas wholly
                        // inside the block gain a copy per repeat. Areas spanning the whole block
                        // widen. Areas ending inside it gain clipped copies. Areas starting inside
                        // it and running past the block move, with copies left behind that are
                        // clipped at the block's end. Areas right of the block move.
                        foreach (var merge in mergeCellsList.Descendants<MergeCell>())
                        {
                            if (ParseRange(merge.Reference.Value, out var fPart, out var fRow, out var lPart, out var lRow))
                            {
                                int fPartNum = GetNumberByColumn(fPart), lPartNum = GetNumberByColumn(lPart);
                                if (fPartNum >= firstColIndexValue && lPartNum <= secondColIndexValue)
                                {
                                    for (int i = 1; i <= count; i++)
                                    {
                                        // B4:C4 with block B:C and count 2 gains D4:E4 and F4:G4.
                                        newMerges.Add(new MergeCell() { Reference = GetColumnByNumber(fPartNum + (secondColIndexValue - firstColIndexValue + 1) * i) + fRow + ":" + GetColumnByNumber(lPartNum + (secondColIndexValue - firstColIndexValue + 1) * i) + lRow });
                                    }
                                }
                                if (fPartNum <= firstColIndexValue && lPartNum > secondColIndexValue)
                                {
                                    // A1:D1 reaches past the block and becomes A1:H1 for count 2.
                                    merge.Reference = fPart + fRow + ":" + GetColumnByNumber(lPartNum + ((secondColIndexValue - firstColIndexValue + 1) * count)) + lRow;
                                }
                                if (fPartNum < firstColIndexValue && lPartNum <= secondColIndexValue && lPartNum >= firstColIndexValue)
                                {
                                    for (int i = 1; i <= count; i++)
                                    {
                                        // A3:B3 gains D3:D3 and F3:F3. Each copy starts at the
                                        // block's first column moved by the width times the
                                        // repeat.
                                        newMerges.Add(new MergeCell() { Reference = GetColumnByNumber(firstColIndexValue + (secondColIndexValue - firstColIndexValue + 1) * i) + fRow + ":" + GetColumnByNumber(lPartNum + (secondColIndexValue - firstColIndexValue + 1) * i) + lRow });
                                    }
                                }
                                if (fPartNum > firstColIndexValue && fPartNum <= secondColIndexValue && lPartNum > secondColIndexValue)
                                {
                                    // C6:E6 moves to G6:I6 and leaves C6:C6 and E6:E6 behind,
                                    // repeat 0 being the block's own place.
                                    merge.Reference = GetColumnByNumber(fPartNum + (secondColIndexValue - firstColIndexValue + 1) * count) + fRow + ":" + GetColumnByNumber(lPartNum + (secondColIndexValue - firstColIndexValue + 1) * count) + lRow;
                                    for (int i = 0; i < count; i++)
                                    {
                                        newMerges.Add(new MergeCell() { Reference = GetColumnByNumber(fPartNum + (secondColIndexValue - firstColIndexValue + 1) * i) + fRow + ":" + GetColumnByNumber(secondColIndexValue + (secondColIndexValue - firstColIndexValue + 1) * i) + lRow });
                                    }
                                }
                                if (fPartNum > secondColIndexValue)
                                {
                                    // E2:F2 lies wholly right of the block and moves to I2:J2 for
                                    // count 2.
                                    merge.Reference = (GetColumnByNumber(fPartNum + (secondColIndexValue - firstColIndexValue + 1) * count) + fRow) + ":" + (GetColumnByNumber(lPartNum + (secondColIndexValue - firstColIndexValue + 1) * count) + lRow);
                                }
                            }
                        }
                        if (newMerges.Any())
                        {
                            foreach (var newMergeCell in newMerges)
                            {
                                mergeCellsList.AppendChild(newMergeCell);
                            }
                            // Count is reset to the number of MergeCell elements now in the list.
                            mergeCellsList.Count = new UInt32Value((uint)mergeCellsList.Descendants<MergeCell>().Count());
                        }
                    }
                    if (_excel.WorkbookPart.Workbook.DefinedNames != null)
                    {
                        var dNames = _excel.WorkbookPart.Workbook.DefinedNames.Descendants<DefinedName>();
                        // Names are matched by the sheet part's name followed by "!"; a name whose
                        // text lacks it is left alone.
                        string sheetRef = _sheetPart.Name + "!";
                        foreach (var dName in dNames)
                        {
                            if (dName.Text.Contains(sheetRef))
                            {
                                // The text after the prefix is taken as the cell part, for example
                                // "$B$10".
                                string col = dName.Text.Substring(dName.Text.IndexOf(sheetRef) + sheetRef.Length);
                                if (ParseNamedCell(col, out var part, out var namedRow))
                                {
                                    int partNum = GetNumberByColumn(part);
                                    // Only names pointing right of the block change. They are
                                    // rewritten with the column moved by the same shift and both
                                    // parts made absolute, so "$E$10" becomes "$I$10" for block
                                    // B:C copied twice.
                                    if (partNum > secondColIndexValue)
                                    {
                                        dName.Text = sheetRef + "$" + GetColumnByNumber(partNum + (secondColIndexValue - firstColIndexValue + 1) * count) + "$" + namedRow;
                                    }
                                }
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Converts a 1-based column number to letters in bijective base 26. For 28, the modulo is
        /// 1, giving "B", and the dividend drops to 1, which gives "A", so the result is "AB". Zero
        /// or a negative number gives an empty string.
        /// </summary>
        public static string GetExcelColumnName(int columnNumber)
        {
            int dividend = columnNumber;
            string columnName = String.Empty;
            while (dividend > 0)
            {
                int modulo = (dividend - 1) % 26;

                columnName = Convert.ToChar(65 + modulo).ToString() + columnName;
                dividend = (int)((dividend - modulo) / 26);
            }

            return columnName;
        }

        /// <summary>
        /// Strips digits, upper-cases, and reads the letters right to left in base 26 with A as 1:
        /// "ab12" gives B as 2 plus A as 26, so 28. The -1 start and the +1 at the end cancel, so a
        /// reference with no letters yields 0, while null or empty yields null.
        /// </summary>
        static int? GetColumnIndex(string cellReference)
        {
            if (String.IsNullOrEmpty(cellReference))
            {
                return null;
            }
            string columnReference = Regex.Replace(cellReference.ToUpper(), @"[\d]", string.Empty);

            int columnNumber = -1;
            int mulitplier = 1;
            foreach (char c in columnReference.ToCharArray().Reverse())
            {
                columnNumber += mulitplier * ((int)c - 64);

                mulitplier = mulitplier * 26;
            }
            return columnNumber + 1;
        }

        public override void CopyExcelRows2(object worksheet, int firstRow, int secondRow, int count)
        {
            // The cast to dynamic picks the CopyExcelRows overload at run time from the
            // worksheet's actual type, with true passed as the last argument.
            CopyExcelRows((dynamic)worksheet, firstRow, secondRow, count, true);

        }

        public override void SetPrintArea(object worksheet, string pArea)
        {
            int f = 0, s = 0;
            // The range is split into its two column parts and two row numbers, and the columns
            // are turned into numbers for the four-number overload. A range that does not parse
            // sets nothing.
            if (ParseRange(pArea, out var firstCol, out f, out var secondCol, out s))
                SetPrintArea(GetNumberByColumn(firstCol), f, GetNumberByColumn(secondCol), s);
        }
    }
}
