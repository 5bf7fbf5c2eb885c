/*
 * Sets a sheet's print area and the horizontal alignment and text wrapping of cells in an Open XML
 * workbook held in the helper's fields. The print area is stored as an _xlnm.Print_Area defined
 * name scoped to the sheet, and the sheet's first view is switched to page break preview. The cell
 * formatting methods accept A1-style text, which they resolve to row and column numbers and expand
 * into single-cell calls. Each single-cell call gets or creates the cell, takes a style index from
 * GetNewCellStyleIndex, edits the CellFormat at that index and then points the cell at it.
 */
using System;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System.Linq;
using NLog;

namespace crs.reports
{
    internal partial class CrsOpenXmlExcelHelper : CrsExcelHelperBase, IDisposable
    {
        /// <summary>
        /// Row and column numbers are inclusive bounds, and a reversed pair throws. If the sheet
        /// already has a print area name, that name is reused and overwritten rather than
        /// duplicated.
        /// </summary>
        private void SetPrintArea(int startCol, int startRow, int endCol, int endRow)
        {
            if (startRow <= endRow && startCol <= endCol)
            {
                DefinedNames definedNames = _excel.WorkbookPart.Workbook.DefinedNames;

                Sheets sheets = _excel.WorkbookPart.Workbook.Sheets;

                if (!sheets.Any()) { throw new Exception("В книге отсутствуют листы!"); }

                // _sheetPart must be one of the workbook's sheet elements, because its position
                // among them becomes the scope of the name.
                if (!sheets.ChildElements.Contains(_sheetPart)) { throw new Exception("В книге отсутствуют листы!"); }

                // The sheet's zero-based position in the workbook is the value LocalSheetId holds,
                // so the third sheet gives 2.
                UInt32Value sheetId = (uint)sheets.ToList().IndexOf(_sheetPart);
                // Builds a reference of the form 'Name'!<startCol><startRow>:<endCol><endRow>,
                // with column letters from GetColumnByNumber. The quotes keep sheet names that
                // contain spaces valid.
                string printArea = $"'{_sheetPart.Name}'!{GetColumnByNumber(startCol)}{startRow}:{GetColumnByNumber(endCol)}{endRow}";

                if (definedNames == null)
                {
                    _excel.WorkbookPart.Workbook.DefinedNames = new DefinedNames();
                    definedNames = _excel.WorkbookPart.Workbook.DefinedNames;
                }

                // Matches on both the name and the sheet scope, so each sheet keeps its own print
                // area. Declaring the variable dynamic lets the found element and the new
                // DefinedName share it.
                dynamic definedName = definedNames.Where(f => ((DefinedName)f).Name.Value == "_xlnm.Print_Area" && ((DefinedName)f).LocalSheetId.Value == sheetId.Value).FirstOrDefault();

                if (definedName == null)
                {
                    definedName = new DefinedName
                    {
                        Name = "_xlnm.Print_Area",
                        LocalSheetId = new UInt32Value((uint)sheetId),
                        Text = printArea
                    };

                    definedNames.Append(definedName);
                }

                // If the worksheet does not contain a SheetViews object, add one
                if (_sheet.Worksheet.SheetViews == null)
                {
                    _sheet.Worksheet.SheetViews = new SheetViews();
                }

                // Get the first SheetView
                var sheetView = (_sheet.Worksheet.SheetViews).Descendants<SheetView>().FirstOrDefault();

                // Only an existing first view is switched. A SheetViews created just above has no
                // SheetView, so in that case the view stays unchanged.
                if (sheetView != null)
                {
                    // Set the view to 'Page Break Preview'
                    sheetView.View = SheetViewValues.PageBreakPreview;
                }

                // Assigned here so that a reused name found above also receives the new range.
                definedName.Text = printArea;
            }
            else { throw new Exception("Неверно выбран диапазон!"); }
        }

        public override void SetWrapText(object worksheet, string range, bool set = true)
        {
            // Several areas can be given separated by ';', for example "A1:B3;D5". A piece that
            // parses as neither a range nor a cell is skipped silently.
            foreach (var splitRange in range.Split(';'))
            {
                if (ParseNamedRange(splitRange, out string startColS, out int startRow, out string endColS, out int endRow))
                    SetWrapText(worksheet, startRow, GetNumberByColumn(startColS), endRow, GetNumberByColumn(endColS), set);
                else if (ParseNamedCell(splitRange, out string cellColS, out int cellRow))
                    SetWrapText(worksheet, cellRow, GetNumberByColumn(cellColS), set);
            }
        }

        public override void SetWrapText(object worksheet, int row, int col, bool set = true)
        {
            Cell cell = null;
            GetOrCreateCell(worksheet, GetColumnByNumber(col), row, out cell);

            // cell?.StyleIndex passes null for a cell without a style index, which leaves the
            // choice of index to GetNewCellStyleIndex.
            uint cellStyleId = GetNewCellStyleIndex(cell?.StyleIndex);
            var normalCellFormat = GetCellFormat(cellStyleId);

            if (normalCellFormat.Alignment == null)
                normalCellFormat.Alignment = new Alignment();
            normalCellFormat.Alignment.WrapText = new BooleanValue(set);
            // The format is edited first and the cell is pointed at it afterwards. Without this
            // assignment the cell would keep its old style.
            cell.StyleIndex = cellStyleId;
        }

        public override void SetWrapText(object worksheet, int rowFrom, int colFrom, int rowTo, int colTo, bool set = true)
        {
            // Both ends are inclusive and cells are visited row by row. Nothing happens when
            // rowFrom > rowTo or colFrom > colTo.
            for (int row = rowFrom; row <= rowTo; row++)
                for (int col = colFrom; col <= colTo; col++)
                    SetWrapText(worksheet, row, col, set);
        }

        public override void TextAligmentX(object worksheet, string range, AligmentX aligment)
        {
            // Unlike SetWrapText, this text is not split on ';', so it must be a single range or a
            // single cell.
            if (ParseNamedRange(range, out string startColS, out int startRow, out string endColS, out int endRow))
            {
                int startCol = GetNumberByColumn(startColS),
                    endCol = GetNumberByColumn(endColS);

                for (int row = startRow; row <= endRow; row++)
                    for (int col = startCol; col <= endCol; col++)
                        TextAligmentX(worksheet, row, col, aligment);
            }
            else if (ParseNamedCell(range, out string cellColS, out int cellRow))
            {
                TextAligmentX(worksheet, cellRow, GetNumberByColumn(cellColS), aligment);
            }
        }

        public override void TextAligmentX(object worksheet, int row, int col, AligmentX aligment = AligmentX.EmptyValue)
        {
            Cell cell = null;
            GetOrCreateCell(worksheet, GetColumnByNumber(col), row, out cell);

            uint cellStyleId = GetNewCellStyleIndex(cell?.StyleIndex);
            var normalCellFormat = GetCellFormat(cellStyleId);

            if (normalCellFormat.Alignment == null)
                normalCellFormat.Alignment = new Alignment();

            // EmptyValue leaves the horizontal setting untouched, but the cell still gets the
            // style index and an Alignment element.
            if (aligment != AligmentX.EmptyValue && aligment != AligmentX.SwitchOff)
            {
                // This is a numeric enum cast, so it relies on AligmentX members having the same
                // underlying values as HorizontalAlignmentValues.
                normalCellFormat.Alignment.Horizontal = (HorizontalAlignmentValues)aligment;
            }
            else if (aligment == AligmentX.SwitchOff)
            {
                // Removing the attribute makes the cell use the spreadsheet's default general
                // alignment.
                normalCellFormat.Alignment.Horizontal = null;
            }

            cell.StyleIndex = cellStyleId;
        }

        /// <summary>
        /// Logs a fatal entry and returns null when the index exceeds int.MaxValue, lies past the
        /// last format, or points at a child that is not a CellFormat.
        /// </summary>
        private CellFormat GetCellFormat(uint index)
        {
            CellFormat normalCellFormat = null;

            if (index <= int.MaxValue)
            {
                try
                {
                    // ElementAt throws for an index beyond the element count. The empty catch
                    // turns that into the null handled below.
                    normalCellFormat = _stylesheet.CellFormats.ElementAt((int)index) as CellFormat;
                }
                catch { }

                if (normalCellFormat == null)
                {
                    Logger.Log(LogLevel.Fatal, $"ExcelDocumentHelper.GetCellFormat: Отсутствует формат по индексу {index}, проверьте структуру!");
                }
            }
            else
            {
                Logger.Log(LogLevel.Fatal, $"ExcelDocumentHelper.GetCellFormat: Значение индекса uint ({index}) больше int - {int.MaxValue}!");
            }

            return normalCellFormat;
        }
    }
}
