/*
 * Fills a slide presentation for the report: it rewrites text in DrawingML table cells and writes
 * values into the workbook embedded behind a chart. SetValueInTableCell rebuilds a cell's text,
 * keeping the cell's first paragraph as a formatting template that GetDrawParagraph clones for
 * each new paragraph. Chart data is reached through GetChartByName, which reads the slide chosen
 * by GetSlideByNumber, and then GetWorksheetFromChart, which opens the embedded package into the
 * shared excel field. SetExcelValue writes into that worksheet, using GetOrCreateCell and the
 * static reference parsers to find cells or insert them in ascending order.
 */
using crs.Helpers;
using crs.model;
using crs.model.Reports;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml.Drawing.Charts;
using DocumentFormat.OpenXml.Office.Excel;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Presentation;
using DocumentFormat.OpenXml.Spreadsheet;
using LinqToDB;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using Paragraph = DocumentFormat.OpenXml.Drawing.Paragraph;
using Run = DocumentFormat.OpenXml.Drawing.Run;
using Table = DocumentFormat.OpenXml.Drawing.Table;
using TableRow = DocumentFormat.OpenXml.Drawing.TableRow;
using TableCell = DocumentFormat.OpenXml.Drawing.TableCell;
using TextBody = DocumentFormat.OpenXml.Drawing.TextBody;
using GraphicFrame = DocumentFormat.OpenXml.Presentation.GraphicFrame;
using TableColumn = DocumentFormat.OpenXml.Spreadsheet.TableColumn;
using Cell = DocumentFormat.OpenXml.Spreadsheet.Cell;
using Row = DocumentFormat.OpenXml.Spreadsheet.Row;
using Column = DocumentFormat.OpenXml.Spreadsheet.Column;
using Sheet = DocumentFormat.OpenXml.Spreadsheet.Sheet;
using SheetData = DocumentFormat.OpenXml.Spreadsheet.SheetData;

namespace crs.reports.FactReports
{
    sealed partial class КПЭ_По_Бурению_И_ЗБС : CrsExcelReportBuilderBase
    {
        /// <summary>
        /// Формируем свой параграф (по аналогии выше)
        /// </summary>
        private Paragraph GetDrawParagraph(RunElement[] newRuns, Paragraph clonedPar = null)
        {
            // Without a template the result is a bare paragraph; with one, it is replaced below by
            // a deep clone so the template paragraph's own properties carry over.
            var newParagraph = new Paragraph();
            Run modelRun = null;
            EndParagraphRunProperties modelRunProperties = null;

            //клонирование существующего параграфа и выделение из него прототипа рана и прототипа рун-паттерна
            if (clonedPar != null)
            {
                // Only the clone is edited and clonedPar is left unchanged, so one template can
                // serve several calls, as SetValueInTableCell does in its one-paragraph-per-run
                // mode.
                newParagraph = (Paragraph)clonedPar.CloneNode(true);
                var runs = newParagraph.Descendants<Run>();
                // The end-of-paragraph run properties hold the paragraph's default text
                // formatting; they are copied onto each new run below.
                modelRunProperties = newParagraph.Descendants<EndParagraphRunProperties>().FirstOrDefault();
                if (runs.Any())
                {
                    // The first run is cloned before the runs are removed, so GetDrawRun can build
                    // new runs from it; null is passed when the template has no runs.
                    modelRun = (Run)runs.First().CloneNode(true);
                    // Descendants is lazy and is re-evaluated on each Any and First, so this loop
                    // removes runs one at a time until none remain.
                    while (runs.Any())
                        runs.First().Remove();
                }
            }

            if (newRuns != null)
            {
                foreach (var newRunElement in newRuns)
                {
                    var newRun = GetDrawRun(newRunElement, modelRun);
                    // Each attribute is assigned even when the template leaves it unset, which
                    // clears that attribute on the new run, so the end-paragraph formatting
                    // overrides what GetDrawRun set.
                    if (modelRunProperties != null)
                    {
                        newRun.RunProperties.Language = modelRunProperties.Language;
                        newRun.RunProperties.FontSize = modelRunProperties.FontSize;
                        newRun.RunProperties.Bold = modelRunProperties.Bold;
                        newRun.RunProperties.Underline = modelRunProperties.Underline;
                        newRun.RunProperties.Italic = modelRunProperties.Italic;
                        newRun.RunProperties.Strike = modelRunProperties.Strike;
                        newRun.RunProperties.Dirty = modelRunProperties.Dirty;

                    }
                    newParagraph.Append(newRun);
                }
                // The end-paragraph element is dropped only when runs were added; with null runs
                // it stays beside the single empty run.
                if (modelRunProperties != null)
                    modelRunProperties.Remove();
            }
            else
            {
                // With no run elements the paragraph still gets one empty run.
                newParagraph.Append(new Run());
            }
            return newParagraph;
        }

        //установка значения ячейки таблицы
        private void SetValueInTableCell(Table table, int rowNum, int cellNum, RunElement[] runs, bool runForPar = false) //run for paragraph
        {
            // rowNum and cellNum are 1-based, so rowNum 2 and cellNum 3 pick the third cell of the
            // second row; an index above the count makes the method do nothing.
            if (table != null)
            {
                var rows = table.Descendants<TableRow>();
                if (rows != null && rows.Count() >= rowNum)
                {
                    // Cells are counted with Descendants in stored order, which includes cells
                    // covered by a merge, so cellNum counts stored cell elements.
                    var cells = rows.ToList().ElementAt(rowNum - 1).Descendants<TableCell>();
                    if (cells != null && cells.Count() >= cellNum)
                    {
                        var cell = cells.ToList().ElementAt(cellNum - 1);
                        if (cell != null)
                        {
                            // A vertically merged continuation cell is only logged; the code goes
                            // on and writes into it anyway.
                            if (cell.VerticalMerge != null && cell.VerticalMerge.Value)
                            {
                                CrsHelper.WriteEntry(Log, $"PresentationDocumentHelper.SetValueInTableCell:Ячейка {cellNum} строки {rowNum} в таблице является второй частью объединения, невозможно установить в нее значения!");
                            }
                            Paragraph firstPar = null;
                            // A missing text body is created empty, and firstPar stays null, so
                            // the paragraphs are built without a template.
                            if (cell.TextBody == null)
                                cell.TextBody = new TextBody();
                            else
                            {
                                var pars = cell.TextBody.Descendants<Paragraph>();
                                if (pars != null && pars.Any())
                                {
                                    // The first paragraph is cloned before all paragraphs are
                                    // removed, so the new text keeps the cell's original
                                    // formatting.
                                    firstPar = (Paragraph)pars.First().CloneNode(true);
                                    while (pars.Any())
                                        pars.First().Remove();
                                }
                            }

                            // An empty run array becomes one empty-text run, so the cell is
                            // cleared but still gets a paragraph.
                            if (!runs.Any())
                                runs = new RunElement[] { new RunElement() { Text = "" } };
                            // With runForPar each run becomes its own paragraph, so three runs
                            // give three lines; otherwise all runs share one paragraph.
                            if (runForPar)
                            {
                                foreach (var rn in runs)
                                    cell.TextBody.AppendChild(GetDrawParagraph(new RunElement[] { rn }, firstPar));
                            }
                            else
                            {
                                cell.TextBody.AppendChild(GetDrawParagraph(runs, firstPar));
                            }
                        }
                    }
                }
            }
        }

        private DocumentFormat.OpenXml.Packaging.ChartPart GetChartByName(int slideNum, string chartName)
        {
            DocumentFormat.OpenXml.Packaging.ChartPart result = null;
            // GetSlideByNumber is called for its effect on curSlidePart, which is read next; when
            // that field is null the result is null.
            GetSlideByNumber(slideNum);
            if (curSlidePart != null)
            {
                // Only direct children of the shape tree are searched, by the frame's non-visual
                // name, so a chart inside a group shape is not found; the first match wins.
                var graphFrame = curSlidePart.Slide.CommonSlideData.ShapeTree.Elements<GraphicFrame>().FirstOrDefault(f => (string)f.NonVisualGraphicFrameProperties.NonVisualDrawingProperties.Name == chartName);
                if (graphFrame != null)
                {
                    var chrtReference = graphFrame.Descendants<ChartReference>().FirstOrDefault();
                    if (chrtReference != null)
                        result = curSlidePart.GetPartById(chrtReference.Id) as DocumentFormat.OpenXml.Packaging.ChartPart;
                }
            }
            return result;
        }

        private DocumentFormat.OpenXml.Packaging.WorksheetPart GetWorksheetFromChart(DocumentFormat.OpenXml.Packaging.ChartPart chPrt)
        {
            DocumentFormat.OpenXml.Packaging.WorksheetPart result = null;
            if (chPrt != null)
            {
                var chart = chPrt.ChartSpace.Descendants<DocumentFormat.OpenXml.Drawing.Charts.Chart>().FirstOrDefault();
                // The chart's data sits in an embedded package part among the chart part's
                // children, and the first such part is taken.
                var graphicFrame = chPrt.Parts.Where(f => f.OpenXmlPart is DocumentFormat.OpenXml.Packaging.EmbeddedPackagePart).FirstOrDefault();
                if (graphicFrame != null)
                {
                    var p = graphicFrame.OpenXmlPart.GetStream();
                    // The package is opened for editing and stored in the excel field, replacing
                    // any earlier document; the worksheet part returned below belongs to this
                    // document.
                    excel = SpreadsheetDocument.Open(p, true);
                    // Only the first sheet is used; its Id is a relationship id resolved through
                    // the workbook part.
                    var sheet = (Sheet)excel.WorkbookPart.Workbook.Sheets.FirstOrDefault();
                    if (sheet != null)
                    {
                        result = (WorksheetPart)excel.WorkbookPart.GetPartById(sheet.Id);
                    }
                }
            }
            return result;
        }

        private void SetExcelValue(WorksheetPart sheetPart, string col, uint row, object value)
        {
            // col is column letters such as "B" and row is 1-based; an empty column or row 0 makes
            // the call do nothing.
            if (!string.IsNullOrEmpty(col) && row > 0)
            {
                // cell comes back null only when the worksheet has no SheetData.
                GetOrCreateCell(sheetPart, col, row, out Cell cell);

                if (cell == null)
                    return;

                // A null value clears both the cached value and the formula, leaving the cell
                // empty.
                if (value == null)
                {
                    cell.CellValue = null;
                    cell.CellFormula = null;
                    return;
                }

                try
                {
                    if (value is string)
                    {
                        // A leading '=' marks a formula: "=SUM(A1:A3)" is stored as formula text
                        // SUM(A1:A3) with no cached value.
                        if (value.ToString().Length > 0 && value.ToString()[0] == '=')
                        {
                            cell.CellFormula = new CellFormula(value.ToString().Substring(1));
                            cell.CellValue = null;
                            return;
                        }

                        cell.CellFormula = null;
                        // Other strings are written inline with the String type, not through the
                        // shared string table.
                        cell.DataType = CellValues.String;
                        cell.CellValue = new CellValue(value.ToString());

                        //установка имени колонки в таблице
                        if (sheetPart.TableDefinitionParts != null && sheetPart.TableDefinitionParts.Any())
                        {
                            // Writing into a table's header row also renames the matching table
                            // column, so the column name and the header text stay the same.
                            foreach (var tbdPRT in sheetPart.TableDefinitionParts)
                            {
                                var tab = tbdPRT.Table;
                                // Only tables whose reference parses as exactly two cells, such as
                                // "A1:C10", are checked.
                                if (ParseNamedRange(tab.Reference.Value, out string colFrom, out uint rowFrom, out string colTo, out uint rowTo))
                                {
                                    int colNf = GetNumberByColumn(col);
                                    int fromNf = GetNumberByColumn(colFrom);
                                    int toNf = GetNumberByColumn(colTo);
                                    if (row == rowFrom && colNf <= toNf && colNf >= fromNf) //ячейка находится в первой строке УСТАНОВЛЕННОЙ таблицы
                                    {
                                        // The offset inside the table picks the column: for table
                                        // A1:C10 and cell B1, colNf 2 minus fromNf 1 gives index
                                        // 1, the second TableColumn.
                                        var col1 = tab.TableColumns.ElementAt(colNf - fromNf);
                                        if (col1 != null && col1 is TableColumn cl)
                                        {
                                            cl.Name = value.ToString();
                                        }
                                    }
                                }
                            }
                        }
                        return;
                    }

                    // Non-string values get no data type, which the format reads as a number.
                    cell.DataType = null;

                    // Dates become serial day numbers by counting days from 1 January 1900 and
                    // adding 2: 1 January 2000 is 36524 days later, giving 36526; the time of day
                    // stays as a fraction.
                    if (value is DateTime)
                        value = ((DateTime)value - new DateTime(1900, 1, 1)).TotalDays + 2;

                    // A bool value is written as 1 or 0 with the Boolean type.
                    if (value is bool)
                    {
                        cell.DataType = CellValues.Boolean;
                        value = (bool)value ? "1" : "0";
                        cell.CellValue = new CellValue(value.ToString());
                        cell.CellFormula = null;
                        return;
                    }
                    
                    // NaN is written as 0.
                    if ((value is Double) && (Double.IsNaN((Double)value)))
                        value = 0;

                    if ((value is Single) && (Single.IsNaN((Single)value)))
                        value = 0;

                    // ToString follows the current culture, so a decimal comma is turned into a
                    // point: 3,5 is stored as 3.5.
                    cell.CellValue = new CellValue(value.ToString().Replace(",", "."));
                    cell.CellFormula = null;
                }
                catch (Exception e)
                {
                    // Any exception is logged at debug level and swallowed, so the cell may keep
                    // whatever was set before the failure.
                    Logger.Debug("ExcelDocumentHelper.SetValue - " + e.Message);
                }
            }
            return;
        }


        /// <summary>
        /// Парсинг диапазона
        /// </summary>
        /// <param name="range">Диапазон</param>
        public static bool ParseNamedRange(string range,
            out string colFrom,
            out uint rowFrom,
            out string colTo,
            out uint rowTo)
        {
            // Outputs are reset first, so a false return from the checks below leaves empty
            // columns and zero rows.
            colFrom = "";
            rowFrom = 0;
            colTo = "";
            rowTo = 0;
            // Each match is one cell reference with optional $ signs, so "$A$1:$C$10" yields two
            // matches.
            Regex cellRegex = new Regex(@"(\$?[a-zA-Z]+\$?[0-9]+)+");
            if (!cellRegex.IsMatch(range))
                return false;
            MatchCollection matches = cellRegex.Matches(range);
            // Exactly two references are required; a single cell such as "A1", or three
            // references, returns false.
            if (matches.Count != 2)
                return false;
            string cellFrom = matches[0].Value;
            string cellTo = matches[1].Value;
            return ParseCell(cellFrom, out colFrom, out rowFrom) && ParseCell(cellTo, out colTo, out rowTo);
        }

        public static bool ParseCell(string cell, out string col, out uint row)
        {
            col = "";
            row = 0;
            // The first run of capital letters is the column and the first run of digits is the
            // row, so "$B$5" gives B and 5; lower-case letters are not taken as a column.
            MatchCollection rgx = Regex.Matches(cell, @"[A-Z]+");
            MatchCollection rgx1 = Regex.Matches(cell, @"\d+");
            if (rgx.Count < 1)
                return false;
            if (rgx1.Count < 1)
                return false;
            if (!UInt32.TryParse(rgx1[0].Value, out row))
                return false;
            col = rgx[0].Value;
            // Row 0 fails even though it parses.
            return col.Length > 0 && row != 0;
        }

        public static int GetNumberByColumn(string col)
        {
            if (col.Length <= 0)
                return 0;
            int result = 0;
            // Letters are read as a base-26 number with A as 1: "C" gives 3 and "AA" gives 1*26 +
            // 1 = 27.
            foreach (var s in col)
                result = result * 26 + (s - 64);
            // A result at or below zero is returned as 0, the same value an empty string gives.
            if (result <= 0)
                return 0;
            return result;
        }

        /// <summary>
        /// Получить ячейку. В случае отсутствия ячейки создать.
        /// </summary>
        private void GetOrCreateCell(WorksheetPart sheetPart, string col, uint row, out Cell cell)
        {
            int colNum = GetNumberByColumn(col);
            #region Предикаты
            // Column definitions cover an inclusive Min..Max range, so a definition with Min 2 and
            // Max 4 applies to columns B through D.
            bool isSearchedColumn(Column c)
            {
                return c.Min <= colNum && colNum <= c.Max;
            }

            Func<Row, long> maxIndex = r => r.RowIndex;
            bool isSearchedRow(Row r)
            {
                return r.RowIndex == row;
            }

            bool isAfterRow(Row r)
            {
                return r.RowIndex > row;
            }
            Func<Row, UInt32Value> minAfterIndex = r => r.RowIndex;
            bool isSearchedCell(Cell c)
            {
                return c.CellReference == (col + row);
            }

            // References that do not parse sort as 0, ahead of every real column.
            Func<Cell, int> cellOrder = c => ParseCell(c.CellReference?.Value ?? "", out string cc, out uint _) ? GetNumberByColumn(cc) : 0;
            #endregion
            cell = null;
            // The first column definition covering the column supplies the style index for any new
            // cell.
            var column = sheetPart.Worksheet.Descendants<Column>().FirstOrDefault(isSearchedColumn);
            var sheetData = sheetPart.Worksheet.Descendants<SheetData>().FirstOrDefault();
            // Without SheetData the method stops here and cell stays null.
            if (sheetData == null)
                return;
            var rows = sheetData.Elements<Row>();
            var rw = rows.FirstOrDefault(isSearchedRow);
            // Rows in SheetData are kept in ascending RowIndex order: with rows 2, 5 and 9, a new
            // row 7 goes before row 9, and a new row 12 goes after row 9, the largest index.
            if (rw == null)
            {
                long lastRowIndex = rows.Max(maxIndex);
                // Min over an empty selection of UInt32Value returns null rather than throwing,
                // which is the case the null check below detects.
                UInt32Value afterRowIndex = rows.Where(isAfterRow).Min(minAfterIndex);
                rw = new Row() { RowIndex = row };
                if (afterRowIndex == null)
                {
                    sheetData.InsertAfter(rw, rows.Where(r => r.RowIndex == lastRowIndex).First());
                }
                else
                {
                    sheetData.InsertBefore(rw, rows.Where(r => r.RowIndex.Value == afterRowIndex.Value).First());
                }
                // The new row gets its cell here; the lookup below then finds it, so the second
                // creation block is skipped.
                var c = new Cell();
                c.CellReference = new StringValue(col + row.ToString());
                cell = c;
                if (column?.Style != null)
                {
                    cell.StyleIndex = column.Style;
                }
                rw.Append(cell);
            }
            var cells = rw.Elements<Cell>();
            cell = cells.FirstOrDefault(isSearchedCell);
            // A missing cell in an existing row is appended and then all cells are re-sorted,
            // since cells in a row must follow column order.
            if (cell == null)
            {
                var c = new Cell();
                c.CellReference = new StringValue(col + row.ToString());
                cell = c;
                if (column?.Style != null)
                {
                    cell.StyleIndex = column.Style;
                }
                rw.Append(cell);

                // The cells are copied to an array first so the lazy OrderBy still has them after
                // RemoveAllChildren empties the row.
                Cell[] cellArr = rw.Elements<Cell>().ToArray();
                // Orders cells by column number, so "B5" sorts before "AA5".
                var descendedCells = cellArr.OrderBy(cellOrder);
                rw.RemoveAllChildren<Cell>();
                rw.Append(descendedCells);
            }
        }
    }
}
