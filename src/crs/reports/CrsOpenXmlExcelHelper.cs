/*
 * Edits an existing spreadsheet template through the Open XML SDK: it opens the file, selects
 * worksheets by 1-based position, copies sheets together with their drawings, images and charts,
 * reorders and deletes sheets, and saves. TryCreateExcelFromTemplate must succeed first, because
 * every other method reads _excel. GetWorksheet caches the selected sheet in _sheetPart, _sheet,
 * _sheetData and _mergedCells. CopyExcelSheet reads that cache to find its source, and
 * RemoveExcelSheets clears it when the cached sheet is deleted. SaveWorkbook writes the changes
 * into the opened file and closes the package, and DisposeBuilder then releases it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using crs.Helpers;
using crs.model.Reports;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Drawing.Charts;
using DocumentFormat.OpenXml.Drawing.Spreadsheet;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Column = DocumentFormat.OpenXml.Spreadsheet.Column;
using VerticalAlignmentValues = DocumentFormat.OpenXml.Spreadsheet.VerticalAlignmentValues;

namespace crs.reports
{
    partial class CrsOpenXmlExcelHelper : CrsExcelHelperBase, IDisposable
    {
        /// <summary>
        /// Package opened by TryCreateExcelFromTemplate; it stays null if opening fails.
        /// </summary>
        SpreadsheetDocument _excel;
        /// <summary>
        /// Shared string part of the workbook; it is null until the template supplies one or
        /// stringTablePart creates one.
        /// </summary>
        SharedStringTablePart _stringTable;
        List<SharedStringItem> _sharedStrings;
        MergeCells _mergedCells;
        /// <summary>
        /// Worksheet part of the sheet last selected by GetWorksheet, paired with the Sheet entry
        /// held in _sheetPart.
        /// </summary>
        WorksheetPart _sheet;
        SheetData _sheetData;
        Sheet _sheetPart;
        Stylesheet _stylesheet;
        
        /// <summary>
        /// Exposes the open SpreadsheetDocument itself, not a copy.
        /// </summary>
        public override object Workbook => _excel;

        [DllImport("user32.dll")]
        static extern int GetWindowThreadProcessId(int hWnd, out int lpdwProcessId);

        public void Dispose()
        {
        }

        /// <summary>
        /// Opens the file in editable mode, so every later change and the save go back into this
        /// same file rather than a new one.
        /// </summary>
        public override bool TryCreateExcelFromTemplate(string fileName, int lcid)
        {
            _excel = null;
            try
            {
                _excel = SpreadsheetDocument.Open(fileName, true);

                // Deletes the calculation chain part, so a stale list of formula cells is not kept
                // after cells are edited.
                if (_excel.WorkbookPart.CalculationChainPart != null)
                    _excel.WorkbookPart.DeletePart(_excel.WorkbookPart.CalculationChainPart);
                // Clears the cached result of every formula cell on every worksheet, so no stale
                // values stay in the file. Sheets whose part is not a WorksheetPart are skipped
                // through the empty fallback.
                foreach (Sheet item in _excel.WorkbookPart.Workbook.Sheets)
                    foreach (var formulaCell in ((_excel.WorkbookPart.GetPartById(item.Id) as WorksheetPart)?.Worksheet.Descendants<Cell>() ?? Enumerable.Empty<Cell>()).Where(f => f.CellFormula != null))
                        if (formulaCell.CellFormula != null)
                            formulaCell.CellValue = null;

                _stylesheet = _excel.WorkbookPart.WorkbookStylesPart.Stylesheet;
                _stringTable = _excel.WorkbookPart.SharedStringTablePart;

                return true;
            }
            catch (Exception e)
            {
                // Failures are logged and reported as false instead of thrown.
                CrsHelper.WriteException(Logger, e);
                return false;
            }
        }

        public override byte[] SaveWorkbook(XlFileFormatKind xlFileFormat = XlFileFormatKind.xlOpenXMLWorkbook)
        {
            try
            {
                if (_stringTable?.SharedStringTable != null)
                {
                    // Sets the table's count attribute to the number of items actually present.
                    // For example, a table holding 12 items is saved with a count of 12.
                    _stringTable.SharedStringTable.Count = (UInt32Value)(uint)stringTablePart.SharedStringTable.Descendants<SharedStringItem>().Count();
                    _stringTable.SharedStringTable.Save();
                }
                
                _excel.WorkbookPart.WorkbookStylesPart.Stylesheet.Save();
                // Switches the workbook to automatic calculation, so formulas whose cached values
                // were cleared on open are recalculated.
                _excel.WorkbookPart.Workbook.CalculationProperties.CalculationMode = CalculateModeValues.Auto;
                _excel.WorkbookPart.Workbook.Save();

                // Closing the package commits all parts to the file, so the returned value is null
                // and the data lives in the file.
                _excel.Close();
            }
            catch (Exception e)
            {
                CrsHelper.WriteException(Logger, e);
                throw;
            }
            return null;
        }

        public override void DisposeBuilder()
        {
            _excel.Dispose();
        }

        /// <summary>
        /// Returns the shared string part and, when the workbook has none, adds a new empty table
        /// part on first access.
        /// </summary>
        SharedStringTablePart stringTablePart
        {
            get
            {
                if (_stringTable == null)
                {
                    _stringTable = _excel.WorkbookPart.AddNewPart<SharedStringTablePart>();
                    _stringTable.SharedStringTable = new SharedStringTable();
                    _sharedStrings = _stringTable.SharedStringTable.Elements<SharedStringItem>().ToList();
                }
                return _stringTable;
            }
        }

        /// <summary>
        /// Builds a new list on every access, so it is a snapshot that does not follow later
        /// additions to the table.
        /// </summary>
        List<SharedStringItem> sharedStringsItems => stringTablePart.SharedStringTable.Elements<SharedStringItem>().ToList();

        /// <summary>
        /// Takes a 1-based index and returns the Sheet entry, not the worksheet part. It returns
        /// null for an index below 1 or one past the sheet count, and logs an error in the second
        /// case.
        /// </summary>
        public override object GetWorksheet(int index)
        {
            if (_excel.WorkbookPart != null && _excel.WorkbookPart.WorksheetParts != null && index >= 1)
            {
                index--;
                var sheets = _excel.WorkbookPart.Workbook.Sheets;
                if (sheets != null && sheets.Count() > index)
                {
                    // If the requested sheet is already selected, it is returned at once and the
                    // cached part, data and merge list are kept.
                    if (_sheetPart != null && _sheetPart.Id == ((Sheet)sheets.ElementAt(index)).Id)
                        return _sheetPart;
                    _sheetPart = (Sheet)sheets.ElementAt(index);

                    if (_sheetPart != null)
                    {
                        _sheet = (WorksheetPart)_excel.WorkbookPart.GetPartById((string)_sheetPart.Id);

                        // Removes the dimension element, which records the used range, so that no
                        // stale range survives edits to this sheet.
                        _sheet.Worksheet.Descendants<Dimensions>().ForEach(f => f.Remove());

                        _mergedCells = _sheet.Worksheet.Descendants<MergeCells>().FirstOrDefault();
                        _sheetData = _sheet.Worksheet.Descendants<SheetData>().FirstOrDefault();

                        return _sheetPart;
                    }
                }
                else
                    TraceError("Число листов в книге меньше запрашиваемого номера листа!");
            }
            return null;
        }

        /// <summary>
        /// Appends count new sheets at the end, each a deep copy of sheet numCopySheet (1-based).
        /// Nothing happens if that number is out of range.
        /// </summary>
        public override void CopyExcelSheet(int numCopySheet, int count)
        {
            var sheets = _excel.WorkbookPart.Workbook.Sheets.Descendants<Sheet>();

            if (numCopySheet > 0 && numCopySheet <= sheets.Count())
            {
                for (var i = 0; i < count; i++)
                {
                    var part = _excel.WorkbookPart.AddNewPart<WorksheetPart>();
                    part.Worksheet = new Worksheet(
                        new SheetData());
                    var newSheets = _excel.WorkbookPart.Workbook.GetFirstChild<Sheets>();
                    var relationshipId = _excel.WorkbookPart.GetIdOfPart(part);

                    // The new id is one past the largest existing id. With ids 1, 2 and 5, the new
                    // sheet gets id 6 and the name Sheet6.
                    uint sheetId = 1;
                    if (newSheets.Elements<Sheet>().Any())
                        sheetId = newSheets.Elements<Sheet>().Select(s => s.SheetId.Value).Max() + 1;
                    var sheetName = "Sheet" + sheetId;

                    var sheet = new Sheet() { Id = relationshipId, SheetId = sheetId, Name = sheetName };
                    newSheets.Append(sheet);

                    // Selects the source sheet. New sheets are appended, so the source's position
                    // and therefore its index are unchanged.
                    GetWorksheet(numCopySheet);

                    if (_sheet != null)
                    {
                        var newWorksheetPart = (WorksheetPart) _excel.WorkbookPart.GetPartById(sheet.Id);
                        // Replaces the empty worksheet created above with a deep clone of the
                        // source worksheet.
                        newWorksheetPart.Worksheet = (Worksheet)_sheet.Worksheet.CloneNode(true);

                        var sheetView =
                            newWorksheetPart.Worksheet.SheetViews.Descendants<SheetView>().FirstOrDefault();
                        // Deselects the copy's tab so only the source keeps the selected state.
                        if (sheetView != null) sheetView.TabSelected = false;

                        var drawWorkpartPart = _sheet.DrawingsPart;
                        if (drawWorkpartPart != null)
                        {
                            var newDrawWorkpartPart = newWorksheetPart.AddNewPart<DrawingsPart>();
                            newDrawWorkpartPart.WorksheetDrawing = (WorksheetDrawing)drawWorkpartPart.WorksheetDrawing.CloneNode(true);
                            // Shares the source's image parts under the same relationship ids, so
                            // the image references inside the cloned drawing still resolve.
                            foreach (var imgPart in drawWorkpartPart.ImageParts)
                                newDrawWorkpartPart.AddPart(imgPart, drawWorkpartPart.GetIdOfPart(imgPart));

                            var dr = newWorksheetPart.Worksheet.Descendants<Drawing>().FirstOrDefault();

                            // Points the copy's drawing element at its own new drawings part
                            // instead of the source's.
                            if (dr != null)
                                dr.Id = newWorksheetPart.GetIdOfPart(newDrawWorkpartPart);

                            // Each chart is cloned into a new part, and the matching chart
                            // reference in the cloned drawing is re-pointed to the new part's id.
                            if (_sheet.DrawingsPart.ChartParts.Count() > 0)
                                foreach (var cPart in _sheet.DrawingsPart.ChartParts)
                                {
                                    var refs = newDrawWorkpartPart.WorksheetDrawing.Descendants<ChartReference>();
                                    var oldId = drawWorkpartPart.GetIdOfPart(cPart);
                                    var oldRef = refs.Where(f => (string)f.Id == oldId).FirstOrDefault();

                                    if (oldRef != null)
                                    {
                                        var newChartPart = newDrawWorkpartPart.AddNewPart<ChartPart>();
                                        newChartPart.ChartSpace = (ChartSpace)cPart.ChartSpace.CloneNode(true);
                                        var newChartId = newDrawWorkpartPart.GetIdOfPart(newChartPart);
                                        oldRef.Id = newChartId;
                                    }
                                }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes sheets by 1-based number. It does nothing unless all numbers lie between 1 and
        /// the sheet count.
        /// </summary>
        public override void RemoveExcelSheets(int[] sheetsForDelete)
        {
            var sheets = _excel.WorkbookPart.Workbook.Sheets.Descendants<Sheet>();

            if (sheetsForDelete.Length > 0 && sheetsForDelete.Max() <= sheets.Count() && sheetsForDelete.Min() - 1 >= 0)
            {
                // Works from the highest number down, so deleting one sheet does not shift the
                // positions of sheets still to be deleted.
                foreach (var sheetNum in sheetsForDelete.OrderByDescending(f => f).ToArray())
                {
                    if (_excel.WorkbookPart != null &&
                        _excel.WorkbookPart.WorksheetParts != null &&
                        sheetNum - 1 >= 0)
                    {
                        var index = sheetNum - 1;
                        // The sheets sequence is re-enumerated on each use, so the count here
                        // reflects sheets already removed in earlier iterations.
                        if (sheets != null && sheets.Count() > index)
                        {
                            var sheetPart = sheets.ElementAt(index);
                            if (sheetPart != null)
                            {
                                // If the selected sheet is the one being removed, the cache is
                                // cleared so later calls do not use a deleted part.
                                if (_sheetPart == sheetPart)
                                    _sheetPart = null;

                                var sheet = (WorksheetPart)_excel.WorkbookPart.GetPartById(sheetPart.Id);

                                sheet.Worksheet.Descendants<Dimensions>().ForEach(f => f.Remove());

                                if (_sheetPart == null)
                                {
                                    _mergedCells = null;
                                    _sheetData = null;
                                }

                                // Deletes the worksheet part first and then the Sheet entry that
                                // referred to it.
                                _excel.WorkbookPart.DeletePart(sheetPart.Id);
                                sheetPart.Remove();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Копирует лист до указанного листа
        /// </summary>
        /// <param name="numCopySheet">Копируемый лист</param>
        /// <param name="numBeforeSheet">Перед каким листом вставить копию</param>
        /// <param name="count">Число копий</param>
        public override void CopyExcelSheetBefore(int numCopySheet, int numBeforeSheet, int count)
        {
            var sheets = _excel.WorkbookPart.Workbook.GetFirstChild<Sheets>();
            if (sheets != null)
            {
                if (numCopySheet > 0 && numBeforeSheet > 0 && count > 0)
                {
                    var oldSheets = sheets.Elements<Sheet>().ToArray();
                    if (oldSheets.Any())
                    {
                        var oldCount = oldSheets.Length;

                        if (oldCount > 0)
                        {
                            // Appends the copies at the end, then rebuilds the order: sheets
                            // before numBeforeSheet, then the copies, then the rest. For example,
                            // with sheets A, B, C, numCopySheet 2, numBeforeSheet 2 and count 1,
                            // the order becomes A, copy of B, B, C.
                            CopyExcelSheet(numCopySheet, count);

                            // Re-reads the sheet list so that it includes the copies just appended
                            // at positions oldCount and beyond.
                            oldSheets = sheets.Elements<Sheet>().ToArray();

                            var ss = new List<Sheet>();
                            for (var i = 0; i < numBeforeSheet - 1; i++)
                                ss.Add((Sheet)oldSheets.ElementAt(i).CloneNode(true));

                            for (var i = oldCount; i < oldCount + count; i++)
                                ss.Add((Sheet)oldSheets.ElementAt(i).CloneNode(true));

                            for (var i = numBeforeSheet - 1; i < oldCount; i++)
                                ss.Add((Sheet)oldSheets.ElementAt(i).CloneNode(true));

                            // Removes every entry and appends the reordered clones, which changes
                            // only the order of the list while each relationship id stays the
                            // same.
                            foreach (var sheet in oldSheets)
                                sheet.Remove();

                            foreach (var sheet in ss)
                                sheets.AppendChild(sheet);
                        }
                    }
                }
            }
        }

        public override void CopyExcelSheets(int count)
        {
            // Copies the first sheet count times, appending the copies at the end.
            CopyExcelSheet(1, count);
        }
    }
}
