/*
 * Applies vertical text alignment, a sheet tab colour and cell values to an OpenXml spreadsheet,
 * and parses A1-style cell and range references. Reference strings go through ParseNamedRange,
 * ParseNamedCell or ParseRange, and each of these relies on ParseCell to split a column from a
 * row. Column letters then become numbers through GetNumberByColumn, and each cell is reached
 * through GetOrCreateCell or GetCellMatrix. The value writers share one set of conversions: a
 * string starting with '=' becomes a formula, other strings become text, booleans become 1 or 0,
 * DateTime becomes a day count, and numbers are written with a dot as the decimal separator. The
 * workbook in _excel and the current sheet in _sheet are shared with the rest of the class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using crs.model;
using LinqToDB.Common;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

// ReSharper disable PossibleMultipleEnumeration
namespace crs.reports
{
    using GridCoordinate = KeyValuePair<int, int>; //Можно y (row), x (column) - координата таблицы 
    using GridArea = List<KeyValuePair<KeyValuePair<int, int>, string>>;
    using GridBorders = KeyValuePair<KeyValuePair<int, int>, KeyValuePair<int, int>>; //Левый верхний угол, правый нижний
    ///<summary>
    ///Помощник для работы с xlsx документами через DocumentFormat.OpenXml.<para/>
    ///</summary>
    internal partial class CrsOpenXmlExcelHelper : CrsExcelHelperBase, IDisposable
    {
        public override void TextAligmentY(object worksheet, string range, AligmentY aligment = AligmentY.EmptyValue)
        {
            string colFrom;
            int rowFrom;
            string colTo;
            int rowTo;
            // The two-reference form is tried first, so "A1:C3" is handled as a range. A single
            // reference such as "B5" finds only one match there and falls through to the
            // single-cell branch. A string that fits neither form changes nothing.
            if (ParseNamedRange(range, out colFrom, out rowFrom, out colTo, out rowTo))
            {
                int colFromInt = GetNumberByColumn(colFrom);
                int colToInt = GetNumberByColumn(colTo);
                // Both bounds are inclusive, so "A1:C3" visits the nine cells from rows 1 to 3 and
                // columns A to C.
                for (int currentRowInt = rowFrom; currentRowInt <= rowTo; currentRowInt++)
                {
                    for (int currentColInt = colFromInt; currentColInt <= colToInt; currentColInt++)
                    {
                        TextAligmentY(worksheet, currentRowInt, currentColInt, aligment);
                    }
                }
                return;
            }
            if (ParseNamedCell(range, out colFrom, out rowFrom))
            {
                TextAligmentY(worksheet, rowFrom, GetNumberByColumn(colFrom), aligment);
            }
         
        }

        public override void TextAligmentY(object worksheet, int row, int col, AligmentY aligment = AligmentY.EmptyValue)
        {
            Cell cell;
            GetOrCreateCell(worksheet, GetColumnByNumber(col), row, out cell);
            // The alignment is changed on the format behind the index returned by
            // GetNewCellStyleIndex, not on the cell's current index, and that index is then stored
            // on the cell.
            var styleIndexOffset = GetNewCellStyleIndex(cell?.StyleIndex);
            var cF = GetCellFormat(styleIndexOffset);
            // The Alignment element is created even for EmptyValue, so such a call still leaves an
            // Alignment element on the format and re-points the cell's style index.
            if (cF.Alignment == null)
            {
                cF.Alignment = new Alignment();
            }
            // Any other enum member is cast numerically to VerticalAlignmentValues. SwitchOff
            // removes the vertical setting, and EmptyValue leaves it as it was.
            if (aligment != AligmentY.EmptyValue && aligment != AligmentY.SwitchOff)
            {
                cF.Alignment.Vertical = (VerticalAlignmentValues)aligment;
            }
            else if (aligment == AligmentY.SwitchOff)
            {
                cF.Alignment.Vertical = null;
            }
            cell.StyleIndex = styleIndexOffset;
        }

        public override void SetLastSheetTabColor(object worksheet, string hexColor)
        {
            // The target is the last WorksheetPart in the workbook part's enumeration order.
            var sheet = _excel.WorkbookPart.WorksheetParts.Last();
            if (sheet != null)
            {
                // SheetProperties and TabColor are created only when absent, so existing sheet
                // properties are kept and only Rgb is replaced.
                if (sheet.Worksheet.SheetProperties == null)
                    sheet.Worksheet.SheetProperties = new SheetProperties();

                if (sheet.Worksheet.SheetProperties.TabColor == null)
                    sheet.Worksheet.SheetProperties.TabColor = new TabColor();

                // hexColor is stored as hex binary, in the form Excel uses for ARGB colours.
                sheet.Worksheet.SheetProperties.TabColor.Rgb = HexBinaryValue.FromString(hexColor);
            }
      }
       
        private static WorksheetPart GetWorksheetPartByName(SpreadsheetDocument document, string sheetName)
        {
            // Sheets are matched by exact name, and only the first match is used.
            IEnumerable<Sheet> sheets =
               document.WorkbookPart.Workbook.GetFirstChild<Sheets>().
               Elements<Sheet>().Where(s => s.Name == sheetName);
            if (sheets.Count() == 0)
            {
                return null;
            }
            string relationshipId = sheets.First().Id.Value;
            // The Sheet's Id is a relationship id that resolves to its WorksheetPart through the
            // workbook part.
            return (WorksheetPart)document.WorkbookPart.GetPartById(relationshipId);
        }

        public string GetUpdatedFormula(string formula, int columnOffset, int rowOffset)
        {
            // Each letters-then-digits token is shifted by both offsets. For example, "B2" with
            // columnOffset 1 and rowOffset 2 becomes the column after B, in row 4. Tokens that
            // ParseCell rejects stay as they are.
            var resultFormula = Regex.Replace(formula, @"[A-Za-z]+\d+", match =>
            {
                string col;
                int row;
                if (ParseCell(match.Value, out col, out row))
                {
                    int newRow = row + rowOffset;
                    return GetColumnByNumber(GetNumberByColumn(col) + columnOffset) + newRow;
                }
                return match.Value;
            });
            return resultFormula;
        }

        /// <summary>
        /// 9525 is the number of EMUs in one pixel at 96 DPI, so 10 pixels give 95250.
        /// </summary>
        private static int PixelsToEmu(int pixels)
        {
            return (int)Math.Round(pixels * 9525m);
        }

        private bool ParseNamedRange(string range, out string colFrom, out int rowFrom, out string colTo, out int rowTo)
        {
            colFrom = "";
            rowFrom = 0;
            colTo = "";
            rowTo = 0;
            if (string.IsNullOrEmpty(range))
            {
                return false;
            }
            // Optional '$' anchors are accepted. Exactly two references must be found, so
            // "$A$1:$C$3" parses as from A1 to C3, while a single cell returns false.
            var regex = new Regex(@"(\$?[a-zA-Z]+\$?[0-9]+)+");
            if (regex.IsMatch(range))
            {
                var matches = regex.Matches(range);
                if (matches.Count == 2)
                {
                    string fromCell = matches[0].Value;
                    string toCell = matches[1].Value;
                    if (ParseCell(fromCell, out colFrom, out rowFrom) && ParseCell(toCell, out colTo, out rowTo))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private bool ParseNamedCell(string cell, out string col, out int row)
        {
            col = "";
            row = 0;
            if (string.IsNullOrEmpty(cell))
            {
                return false;
            }
            // Only uppercase letters count as a column. "$B$7" yields column "B" and row 7, and a
            // row of 0 is rejected.
            var colMatches = Regex.Matches(cell, @"\$?[A-Z]+");
            var rowMatches = Regex.Matches(cell, @"\$?\d+");
            if (colMatches.Count == 1 && rowMatches.Count == 1 && int.TryParse(rowMatches[0].Value.Trim('$'), out row))
            {
                col = colMatches[0].Value.Trim('$');
                if (col.Length > 0 && row > 0)
                {
                    return true;
                }
            }
            return false;
        }

        private bool ParseRange(string range, out string colFrom, out int rowFrom, out string colTo, out int rowTo)
        {
            colFrom = "";
            rowFrom = 0;
            colTo = "";
            rowTo = 0;
            // Unlike ParseNamedRange, this method has no empty-string check, so callers must pass
            // a non-null range. CheckCellInRange checks for that first.
            var regex = new Regex("([a-zA-Z]+[0-9]+)+");
            if (regex.IsMatch(range))
            {
                var matches = regex.Matches(range);
                if (matches.Count == 2)
                {
                    string fromCell = matches[0].Value;
                    string toCell = matches[1].Value;
                    if (ParseCell(fromCell, out colFrom, out rowFrom) && ParseCell(toCell, out colTo, out rowTo))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private bool ParseCell(string cell, out string col, out int row)
        {
            col = "";
            row = 0;
            // The input must hold exactly one run of uppercase letters and exactly one run of
            // digits. "AB12" gives "AB" and 12, while "A0" fails because the row must be positive.
            var colMatches = Regex.Matches(cell, "[A-Z]+");
            var rowMatches = Regex.Matches(cell, @"\d+");
            if (colMatches.Count == 1 && rowMatches.Count == 1 && int.TryParse(rowMatches[0].Value, out row))
            {
                col = colMatches[0].Value;
                if (col.Length > 0 && row > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// For the range "B2:D4", the cell B2 returns First, C3 and D4 return Inrange, and E3
        /// returns Outofrange. First is checked before the bounds, so the top-left cell never
        /// reports Inrange.
        /// </summary>
        private CellInRange CheckCellInRange(string range, string col, int row)
        {
            string colFrom;
            int rowFrom;
            string colTo;
            int rowTo;
            if (!string.IsNullOrEmpty(range) && !string.IsNullOrEmpty(col) && row > 0 && ParseRange(range, out colFrom, out rowFrom, out colTo, out rowTo))
            {
                if (colFrom == col && rowFrom == row)
                {
                    return CellInRange.First;
                }
                if (GetNumberByColumn(col) >= GetNumberByColumn(colFrom) && GetNumberByColumn(col) <= GetNumberByColumn(colTo) && row >= rowFrom && row <= rowTo)
                {
                    return CellInRange.Inrange;
                }
            }
            return CellInRange.Outofrange;
        }

        private void SetValue(object worksheet, string cellName, int cellRow, object value)
        {
            if (cellRow <= 0 || string.IsNullOrEmpty(cellName))
            {
                return;
            }
            Cell cell;
            dynamic cellResult = GetOrCreateCell(worksheet, cellName, cellRow, out cell);
            if (cell == null)
            {
                return;
            }
            if (value == null)
            {
                // A null value clears the formula and value only when GetOrCreateCell returns
                // true. DataType and StyleIndex are left unchanged.
                if (cellResult)
                {
                    cell.CellValue = null;
                    cell.CellFormula = null;
                }
                return;
            }
            try
            {
                if (value is string)
                {
                    var text = value.ToString();
                    // The '=' is removed before the text is stored as a formula. The cached value
                    // is dropped so that Excel recalculates the cell.
                    if (text.Length > 0 && text[0] == '=')
                    {
                        cell.CellFormula = new CellFormula(text.Substring(1));
                        cell.CellValue = null;
                        return;
                    }
                    cell.CellFormula = null;
                    cell.DataType = CellValues.String;
                    cell.CellValue = new CellValue(text);
                    // Writing text into the first row of a table also renames the matching
                    // TableColumn. The index is the cell's column number minus the table's first
                    // column number, so a cell in column C of a table starting at B renames the
                    // second column.
                    if (_sheet.TableDefinitionParts != null && _sheet.TableDefinitionParts.Any())
                    {
                        foreach (var tablePart in _sheet.TableDefinitionParts)
                        {
                            var table = tablePart.Table;
                            string tableColFrom;
                            int tableRowFrom;
                            string tableColTo;
                            int tableRowTo;
                            if (ParseNamedRange(table.Reference.Value, out tableColFrom, out tableRowFrom, out tableColTo, out tableRowTo))
                            {
                                int colNumber = GetNumberByColumn(cellName);
                                int colFromNumber = GetNumberByColumn(tableColFrom);
                                int colToNumber = GetNumberByColumn(tableColTo);
                                if (cellRow == tableRowFrom && colNumber <= colToNumber && colNumber >= colFromNumber)
                                {
                                    var tableColumn = table.TableColumns.ElementAt(colNumber - colFromNumber) as TableColumn;
                                    if (tableColumn != null)
                                    {
                                        tableColumn.Name = text;
                                    }
                                }
                            }
                        }
                    }
                    return;
                }
                // DataType is reset so that a cell which used to hold a string or boolean becomes
                // numeric, unless the value is a bool.
                cell.DataType = null;
                if (value is DateTime)
                {
                    // The result is a day count offset by 2. For example, 2000-01-01 is 36524 days
                    // after 1900-01-01, so the stored value is 36526.
                    value = ((DateTime)value - new DateTime(1900, 1, 1)).TotalDays + 2d;
                }
                if (value is bool)
                {
                    cell.DataType = CellValues.Boolean;
                    value = (bool)value ? "1" : "0";
                }
                // A NaN double or float is written as 0.
                if (value is double && double.IsNaN((double)value))
                {
                    value = 0;
                }
                if (value is float && float.IsNaN((float)value))
                {
                    value = 0;
                }
                // A comma decimal separator produced by the current culture is changed to a dot.
                // Any other comma in the text is changed as well.
                cell.CellValue = new CellValue(value.ToString().Replace(",", "."));
                cell.CellFormula = null;
            }
            catch (Exception ex)
            {
                Logger.Debug("ExcelDocumentHelper.SetValue - " + ex.Message);
            }
        }

        private bool SetValuesOptimized(object[,] obj, int colFrom, int rowFrom, int colTo = 0, int rowTo = 0)
        {
            // obj is indexed [row, column] and must match the inclusive range exactly. Rows 3 to 5
            // and columns 2 to 4 need a 3-by-3 array, and any mismatch writes nothing and returns
            // false.
            if (obj.GetLength(0) != rowTo - rowFrom + 1 || obj.GetLength(1) != colTo - colFrom + 1)
            {
                return false;
            }
            // cellMatrix is indexed by the absolute row and then the absolute column, while obj is
            // indexed from zero relative to rowFrom and colFrom.
            var cellMatrix = GetCellMatrix(colFrom, colTo, rowFrom, rowTo);
            for (int currentRow = rowFrom; currentRow <= rowTo; currentRow++)
            {
                for (int currentCol = colFrom; currentCol <= colTo; currentCol++)
                {
                    var value = obj[currentRow - rowFrom, currentCol - colFrom];
                    SetValue(value, cellMatrix[currentRow][currentCol]);
                }
            }
            return true;
        }

        private void SetValue(object value, Cell cell)
        {
            // Value, formula and type are all cleared first, so nothing from the cell's earlier
            // content survives. A null value leaves the cell empty.
            cell.CellValue = null;
            cell.CellFormula = null;
            cell.DataType = null;
            if (value == null)
            {
                return;
            }
            // This overload does not rename table header columns, unlike the string branch of the
            // named-cell overload.
            if (value is string)
            {
                var text = value.ToString();
                if (text.Length > 0 && text[0] == '=')
                {
                    cell.CellFormula = new CellFormula(text.Substring(1));
                    return;
                }
                cell.DataType = CellValues.String;
                cell.CellValue = new CellValue(text);
                return;
            }
            // A boolean returns here, before the DateTime and NaN handling, with its type set to
            // Boolean and the value written as 1 or 0.
            if (value is bool)
            {
                cell.DataType = CellValues.Boolean;
                cell.CellValue = new CellValue((bool)value ? "1" : "0");
                return;
            }
            if (value is DateTime)
            {
                value = ((DateTime)value - new DateTime(1900, 1, 1)).TotalDays + 2d;
            }
            if (value is double && double.IsNaN((double)value))
            {
                value = 0;
            }
            if (value is float && float.IsNaN((float)value))
            {
                value = 0;
            }
            // The decimal separator is normalised in the same way as in the named-cell overload.
            cell.CellValue = new CellValue(value.ToString().Replace(",", "."));
        }
    }
}
