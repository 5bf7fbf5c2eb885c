/*
 * Wraps an Open XML SpreadsheetDocument so that reports can read and write cells and give them
 * styles. Load opens or creates the workbook and makes sure it has a stylesheet. The indexer and
 * SetCellValue read and write cell text, through the shared string table when the workbook has
 * one. The protected CellFormat builds a format from a style and sets the cell's StyleIndex to an
 * equal existing format or to a newly appended one. A static CellFormats list, shared by every
 * instance and guarded by a lock on the type, seeds each new stylesheet, and Dispose resets it to
 * its single default entry. Every other member reads the document, so Load has to run first; Save
 * flushes and closes the document, while Close only closes it.
 */
using System;
using System.IO;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System.Linq;
using A = DocumentFormat.OpenXml.Drawing;
using P14 = DocumentFormat.OpenXml.Office2010.PowerPoint;
using PDV = DocumentFormat.OpenXml.Drawing.Spreadsheet;
using V = DocumentFormat.OpenXml.Vml;
using W = DocumentFormat.OpenXml.Wordprocessing;
using X12ac = DocumentFormat.OpenXml.Office2013.ExcelAc;
using X14 = DocumentFormat.OpenXml.Office2010.Excel;
using X14AC = DocumentFormat.OpenXml.Office2010.ExcelAc;
using X15 = DocumentFormat.OpenXml.Office2013.Excel;
using System.Collections.Generic;

namespace crs.reports
{
    /// <summary>
    /// Обертка для работы с форматом Excel 2007
    /// </summary>
    internal class CrsOpenXmlExcelHelper : CrsExcelHelperBase, IDisposable
    {
        /// <summary>
        /// Set by Load and read by every other member; it stays null if Load fails before assigning
        /// it, and it stays assigned but closed after Save, Close or a failed load step.
        /// </summary>
        private SpreadsheetDocument _spreadSheetDocument;
        /// <summary>
        /// Стили ячеек Excel
        /// </summary>
        private static CellFormats _cellFormats;
        /// <summary>
        /// Список использованных стилей
        /// </summary>
        private Dictionary<uint, uint> _usedCellFormats;
        /// <summary>
        /// Upper bound that SetStylesheet checks against the CellFormats count once the shared list
        /// has been copied in: 65535 entries.
        /// </summary>
        private const uint _maxStyles = 65535U;
        /// <summary>
        /// Double-checked creation of the shared list. The outer null test skips the lock once the
        /// list exists. The inner test stops a second thread that also saw null from building the
        /// list again. Load calls this on every load and Dispose calls it after clearing the list,
        /// so the list is rebuilt with exactly one entry.
        /// </summary>
        private static void InitializeCellFormat()
        {
            if (_cellFormats == null)
            {
                lock (typeof(CrsOpenXmlExcelHelper))
                {
                    if (_cellFormats == null)
                    {
                        _cellFormats = new CellFormats();
                        // The single default entry is centred both ways and shrinks to fit. Its
                        // font, fill and border ids are all 0, so it points at the first font,
                        // fill and border of any stylesheet, and SetStylesheet adds no extra
                        // elements for it.
                        _cellFormats.Append(new CellFormat()
                        {
                            FontId = 0,
                            FillId = 0,
                            BorderId = 0,
                            Alignment = new Alignment()
                            {
                                Horizontal = HorizontalAlignmentValues.Center,
                                Vertical = VerticalAlignmentValues.Center,
                                ShrinkToFit = true
                            },
                            ApplyAlignment = true,
                            ApplyBorder = true,
                            ApplyFill = true,
                            ApplyFont = true
                        });
                    }//if
                }//lock
            }//if
        }

        /// <summary>
        /// Количество листов
        /// </summary>
        public override int WorksheetsCount
        {
            // Counts the worksheet parts of the package, not the Sheet entries listed in
            // Workbook.Sheets.
            get { return _spreadSheetDocument.WorkbookPart.WorksheetParts.Count(); }
        }
        /// <summary>
        /// The sheet index wraps modulo the number of sheets, and rows and columns start at 1. For
        /// example, with 3 sheets, indexSheet 4 reads the second sheet (4 % 3 = 1). The setter only
        /// forwards to SetCellValue.
        /// </summary>
        public override string this[int indexSheet, int rowIndex, int cellIndex]
        {
            get
            {
                // A workbook with no Sheets element reads null for every cell.
                Sheets sheets = _spreadSheetDocument.WorkbookPart.Workbook.Sheets;
                if (sheets == null)
                {
                    return null;
                }
                // GetCell creates a row and a cell when they are missing, so reading an empty cell
                // still adds elements to the worksheet.
                DocumentFormat.OpenXml.Spreadsheet.Cell xClCell = GetCell((WorksheetPart)_spreadSheetDocument.WorkbookPart.GetPartById(sheets.Descendants<Sheet>().ToList()[indexSheet % sheets.Count()].Id), rowIndex, cellIndex);

                // A missing value, including that of a cell GetCell has just created, reads as
                // null rather than as an empty string.
                if (xClCell == null || xClCell.CellValue == null)
                {
                    return null;
                }
                SharedStringTablePart sharedStringPart = _spreadSheetDocument.WorkbookPart.SharedStringTablePart;
                // For shared strings the CellValue holds a zero-based position in
                // SharedStringTable. For example, "3" returns the text of the fourth child of the
                // table.
                if (xClCell.DataType != null && xClCell.DataType == "s")
                {
                    return sharedStringPart.SharedStringTable.ElementAt(Convert.ToInt32(xClCell.CellValue.InnerXml)).InnerText;
                }
                else
                {
                    // Every other type, such as inline strings written by SetCellValue or numbers,
                    // returns the stored text as is.
                    return xClCell.CellValue.InnerXml;
                }
            }
            set
            {
                SetCellValue(indexSheet, rowIndex, cellIndex, value);
            }
        }
        /// <summary>
        /// Получить Xml ячейки
        /// </summary>
        /// <param name="indexSheet">Индекс листа</param>
        /// <param name="rowIndex">Номер строки (начиная с 1)</param>
        /// <param name="cellIndex">Номер ячейки (начиная с 1)</param>
        private DocumentFormat.OpenXml.Spreadsheet.Cell GetCell(int indexSheet, int rowIndex, int cellIndex)
        {
            // Resolves the sheet the same way the indexer does (index modulo the sheet count, then
            // the part by relationship id). The cell is created when missing.
            return GetCell((WorksheetPart)_spreadSheetDocument.WorkbookPart.GetPartById(_spreadSheetDocument.WorkbookPart.Workbook.Sheets.Descendants<Sheet>().ToList()[indexSheet % _spreadSheetDocument.WorkbookPart.Workbook.Sheets.Count()].Id),
               rowIndex, cellIndex);
        }
        /// <summary>
        /// Получить Xml ячейки
        /// </summary>
        /// <param name="wsPart">Лист</param>
        /// <param name="rowIndex">Номер строки (начиная с 1)</param>
        /// <param name="cellIndex">Номер ячейки (начиная с 1)</param>
        private DocumentFormat.OpenXml.Spreadsheet.Cell GetCell(WorksheetPart wsPart, int rowIndex, int cellIndex, bool CreateNonCreateDataInCell = true)
        {
            // Finds the row by RowIndex and the cell by its r reference, and creates whichever is
            // missing, so the result is never null.
            int rowCell = rowIndex;

            DocumentFormat.OpenXml.Spreadsheet.Row xRow = (from aRow in wsPart.Worksheet.GetFirstChild<SheetData>().Descendants<DocumentFormat.OpenXml.Spreadsheet.Row>() where aRow.RowIndex == rowCell select aRow).FirstOrDefault();

            if (xRow == null)
            {
                // A missing row goes in front of the first row with a higher index, or at the end
                // of SheetData, so the rows stay in RowIndex order.
                xRow = new DocumentFormat.OpenXml.Spreadsheet.Row { RowIndex = Convert.ToUInt32(rowIndex) };
                var nextRow = wsPart.Worksheet.Descendants<SheetData>().First().Elements<DocumentFormat.OpenXml.Spreadsheet.Row>().FirstOrDefault(r => r.RowIndex > rowCell);
                if (nextRow != null)
                    nextRow.InsertBeforeSelf(xRow);
                else
                    wsPart.Worksheet.Descendants<SheetData>().First().AppendChild(xRow);
            }

            DocumentFormat.OpenXml.Spreadsheet.Cell xCell = null;
            bool status = false;
            // Goes through the whole row, comparing each cell's reference with the computed one;
            // for row 2, column 3 that is the reference built from column index 2 and row 2. If
            // two cells share a reference, the last one wins.
            foreach (DocumentFormat.OpenXml.Spreadsheet.Cell cell in xRow.Elements<DocumentFormat.OpenXml.Spreadsheet.Cell>())
            {
                if (cell.CellReference == CellReference(rowIndex, cellIndex))
                {
                    xCell = cell;
                    status = true;
                }
            }
            if (!status)
            {
                // A new cell goes in front of the first cell of a later column, or at the end of
                // the row, so the cells stay in column order.
                xCell = new DocumentFormat.OpenXml.Spreadsheet.Cell() { CellReference = CellReference(rowIndex, cellIndex) };
                // Each existing cell's column letters are found by stripping the trailing digits
                // from its reference ("AB12" gives "AB"). They are converted with
                // GetNumberByColumn and compared with cellIndex. Every cell in the row must carry
                // its r attribute, or reading Value throws.
                var nextCell = xRow.Elements<DocumentFormat.OpenXml.Spreadsheet.Cell>().FirstOrDefault(c => GetNumberByColumn(c.CellReference.Value.TrimEnd("0123456789".ToCharArray())) > cellIndex);
                if (nextCell != null)
                    nextCell.InsertBeforeSelf(xCell);
                else
                    xRow.AppendChild<DocumentFormat.OpenXml.Spreadsheet.Cell>(xCell);
            }
            return xCell;
        }
        /// <summary>
        /// Добавить значение ячейки
        /// </summary>
        /// <param name="indexSheet">Индекс листа</param>
        /// <param name="rowIndex">Номер строки (начиная с 1)</param>
        /// <param name="cellIndex">Номер ячейки (начиная с 1)</param>
        /// <param name="value">Значение, которое необходимо добавить</param>
        public override void SetCellValue(int indexSheet, int rowIndex, int cellIndex, string value)
        {
            // The storage chosen depends only on whether a SharedStringTablePart already exists;
            // none is created here.
            DocumentFormat.OpenXml.Spreadsheet.Cell xClCell = GetCell(indexSheet, rowIndex, cellIndex);

            SharedStringTablePart shareStringPart = _spreadSheetDocument.WorkbookPart.GetPartsOfType<SharedStringTablePart>().FirstOrDefault();
            if (shareStringPart != null)
            {
                SetSharedStringCell(shareStringPart, xClCell, value);
            }
            else
            {
                // With no shared string part, the text is kept inline in the cell with type "str",
                // which the indexer returns as the raw value.
                xClCell.CellValue = new CellValue(value);
                xClCell.DataType = new EnumValue<CellValues>(CellValues.String);
            }
        }
        /// <summary>
        /// Установить значение ячейки
        /// </summary>
        /// <param name="shareStringPart">Хранилище текста</param>
        /// <param name="xClCell">Ячейка</param>
        /// <param name="value">Значение</param>
        private void SetSharedStringCell(SharedStringTablePart shareStringPart, DocumentFormat.OpenXml.Spreadsheet.Cell xClCell, string value)
        {
            // The returned position becomes the cell value, and type "s" tells the indexer to look
            // that position up in the table.
            Int32Value index = InsertSharedStringItem(value, shareStringPart);
            xClCell.CellValue = new CellValue(index.ToString());
            xClCell.DataType = new EnumValue<CellValues>(CellValues.SharedString);
        }

        /// <summary>
        /// Вставка нового значения, если такого еще нет в хранилище
        /// </summary>
        /// <param name="text">Значение</param>
        private static Int32Value InsertSharedStringItem(string text, SharedStringTablePart shareStringPart)
        {
            int i;

            // A part without a table gets an empty one before searching, so the first string added
            // gets index 0.
            if (shareStringPart.SharedStringTable == null)
            {
                shareStringPart.SharedStringTable = new SharedStringTable();
            }

            // Matches on the InnerText of the whole item, so an item split into several runs
            // matches on their joined text. If several items match, the last is used.
            var items = from item in shareStringPart.SharedStringTable.Elements<SharedStringItem>() where item.InnerText == text select item;
            SharedStringItem itmFinded = items.LastOrDefault();

            if (itmFinded == null)
            {
                // Only the control characters that XML cannot hold are dropped from new entries;
                // all other text is kept as given, so later lookups find it.
                string pattern = @"([\x00-\x08\x0B\x0C\x0E-\x1F]+)";
                string output = System.Text.RegularExpressions.Regex.Replace(text, pattern, "");
                itmFinded = new SharedStringItem(new Run(new Text(output)));
                // The table is saved right away. The new item's index is the item count minus one;
                // for example, after the append makes 5 items, the index is 4.
                shareStringPart.SharedStringTable.AppendChild(itmFinded);
                shareStringPart.SharedStringTable.Save();
                i = shareStringPart.SharedStringTable.Elements<SharedStringItem>().Count() - 1;
            }
            else
            {
                // The found item comes back as the same reference, which the TakeWhile below
                // depends on.
                itmFinded = InsertCharactersToContent(text, itmFinded);
                // The index is the number of items before the found one, compared by reference;
                // for example, the third item gives 2.
                i = shareStringPart.SharedStringTable.Elements<SharedStringItem>().TakeWhile(item => item != itmFinded).Count();
            }
            return i;
        }

        /// <summary>
        /// Вставка недостающихся символов в SharedStringItem
        /// </summary>
        private static SharedStringItem InsertCharactersToContent(string text, SharedStringItem itmFinded)
        {
            // For each character of the text that no Run of the item contains, a one-character Run
            // is built. That Run is passed as the seed of Aggregate over the item's runs. When the
            // item has no Run children, as with a plain Text child, Aggregate returns the seed
            // without inserting it.
            var itemText = text.ToCharArray();
            foreach (char lt in itemText)
            {
                var items = from item in itmFinded.Elements<DocumentFormat.OpenXml.Spreadsheet.Run>() where item.InnerText.Contains(lt) select item;
                if (items.FirstOrDefault() == null)
                {
                    DocumentFormat.OpenXml.Spreadsheet.Run run = new DocumentFormat.OpenXml.Spreadsheet.Run()
                    {
                        Text = new DocumentFormat.OpenXml.Spreadsheet.Text(lt.ToString())
                    };
                    itmFinded.Elements<DocumentFormat.OpenXml.Spreadsheet.Run>().Aggregate(run, (current, run1) => itmFinded.InsertAfter(run1, current));

                }
            }
            return itmFinded;
        }
        /// <summary>
        /// Ссылка на ячейку (атрибут r в Xml)
        /// </summary>
        string CellReference(int rowIndex, int cellIndex)
        {
            // ExcelIndexColumn receives a zero-based column, so cellIndex 1 is passed as 0, and
            // the row number is appended as a decimal suffix.
            return ExcelIndexColumn(cellIndex - 1) + rowIndex;


        }

        /// <summary>
        /// Проверка существует ли таблица стилей в документе .xslx
        /// </summary>
        /// <returns>true - есть | false - нет</returns>
        private static bool ExistsStylesheet(SpreadsheetDocument doc)
        {
            // Tests only that the styles part exists, not what it contains.
            return doc.WorkbookPart.WorkbookStylesPart != null;
        }

        /// <summary>
        /// Создание таблицы стилей
        /// </summary>
        private static void SetStylesheet(SpreadsheetDocument spreadSheetDocument)
        {
            // Builds a new styles part. Index 0 of each of fonts, fills, borders and cell formats
            // gets a blank entry (the fill has no pattern), and a copy of each shared format
            // follows.
            WorkbookStylesPart stylePart = spreadSheetDocument.WorkbookPart.AddNewPart<WorkbookStylesPart>();
            Stylesheet stylesheet = new Stylesheet();
            stylesheet.Fonts = new Fonts() { Count = 1, KnownFonts = true };
            stylesheet.Fonts.Append(new Font());
            stylesheet.Fills = new Fills() { Count = 1 };
            stylesheet.Fills.Append(new Fill { PatternFill = new PatternFill { PatternType = PatternValues.None } });
            stylesheet.Borders = new Borders() { Count = 1 };
            stylesheet.Borders.Append(new Border());
            stylesheet.CellFormats = new CellFormats() { Count = 1 };
            stylesheet.CellFormats.Append(new CellFormat());

            // A shared format with a nonzero font, fill or border id gets a blank element
            // appended, and its id is rewritten to that element's position. The rewrite changes
            // the static shared entry itself, not only the copy. For example, FontId 3 with
            // Fonts.Count 1 becomes FontId 1, and a second blank Font is added.
            foreach (var format in _cellFormats.Elements<CellFormat>())
            {
                if (format.FontId.HasValue && format.FontId > 0)
                {
                    uint fontIndex = (uint)stylesheet.Fonts.Count.Value;
                    stylesheet.Fonts.Append(new Font());
                    format.FontId = fontIndex;
                    stylesheet.Fonts.Count++;
                }
                if (format.FillId.HasValue && format.FillId > 0)
                {
                    uint fillIndex = (uint)stylesheet.Fills.Count.Value;
                    stylesheet.Fills.Append(new Fill());
                    format.FillId = fillIndex;
                    stylesheet.Fills.Count++;
                }
                if (format.BorderId.HasValue && (format.BorderId > 0))
                {
                    uint borderIndex = (uint)stylesheet.Borders.Count.Value;
                    stylesheet.Borders.Append(new Border());
                    format.BorderId = borderIndex;
                    stylesheet.Borders.Count++;
                }
                stylesheet.CellFormats.Append(format.CloneNode(true));
                stylesheet.CellFormats.Count++;
            }
            // The limit is checked only after the whole list has been appended. If it is exceeded,
            // the styles part added above stays in the package with no stylesheet.
            if (stylesheet.CellFormats.Count > _maxStyles)
            {
                throw new InvalidOperationException("Во время добавления стиля, их количество превысило Integer.MaxValue");
            }
            stylePart.Stylesheet = stylesheet;
            stylePart.Stylesheet.Save();
        }
        /// <summary>
        /// Ищем в документе указанный стиль
        /// </summary>
        /// <param name="pack">Пакет</param>
        /// <param name="cellFormat">Стиль форматирования ячейки</param>
        /// <returns>Индекс стиля</returns>
        private static UInt32Value SearchIndexOfCellFormatInDocument(SpreadsheetDocument pack, CellFormat cellFormat)
        {
            // A null package returns null. A missing styles part is created first, so
            // InsertCellFormat can rely on it afterwards. The result is the position of the first
            // equal format; for example, the shared default copied in by SetStylesheet sits at 1.
            if (pack != null)
            {
                WorkbookPart wbPart = pack.WorkbookPart;
                if (wbPart.WorkbookStylesPart == null)
                {
                    SetStylesheet(pack);
                }

                Stylesheet stylesheet = wbPart.WorkbookStylesPart.Stylesheet;

                int elementIndex = 0;

                foreach (var v in stylesheet.CellFormats.Elements<CellFormat>())
                {
                    if (IsCellFormatsEqual(v, cellFormat))
                    {
                        return (uint)elementIndex;
                    }
                    elementIndex++;
                }
            }
            return null;
        }

        /// <summary>
        /// Три элемента cellFormat, border и fill - равны
        /// </summary>
        /// <param name="format">Формат (существующий)</param>
        /// <param name="newCellformat">Формат (который нужно проверять в документе)</param>
        /// <returns>true - есть | false - нет</returns>
        private static bool IsCellFormatsEqual(CellFormat format, CellFormat newCellformat)
        {
            // Compares the Alignment and Protection children and the listed attributes. An absent
            // value equals only another absent value. Ids are compared as numbers, so two formats
            // are equal only when their ids point at the same entries of one stylesheet.
            return format.Alignment?.Horizontal?.Value == newCellformat.Alignment?.Horizontal?.Value &&
                format.Alignment?.Indent?.Value == newCellformat.Alignment?.Indent?.Value &&
                format.Alignment?.JustifyLastLine?.Value == newCellformat.Alignment?.JustifyLastLine?.Value &&
                format.Alignment?.MergeCell?.Value == newCellformat.Alignment?.MergeCell?.Value &&
                format.Alignment?.ReadingOrder?.Value == newCellformat.Alignment?.ReadingOrder?.Value &&
                format.Alignment?.RelativeIndent?.Value == newCellformat.Alignment?.RelativeIndent?.Value &&
                format.Alignment?.ShrinkToFit?.Value == newCellformat.Alignment?.ShrinkToFit?.Value &&
                format.Alignment?.TextRotation?.Value == newCellformat.Alignment?.TextRotation?.Value &&
                format.Alignment?.Vertical?.Value == newCellformat.Alignment?.Vertical?.Value &&
                format.Alignment?.WrapText?.Value == newCellformat.Alignment?.WrapText?.Value &&
                format.ApplyAlignment?.Value == newCellformat?.ApplyAlignment?.Value &&
                format.ApplyBorder?.Value == newCellformat?.ApplyBorder?.Value &&
                format.ApplyFill?.Value == newCellformat?.ApplyFill?.Value &&
                format.ApplyFont?.Value == newCellformat?.ApplyFont?.Value &&
                format.ApplyNumberFormat?.Value == newCellformat?.ApplyNumberFormat?.Value &&
                format.ApplyProtection?.Value == newCellformat?.ApplyProtection?.Value &&
                format.BorderId?.Value == newCellformat?.BorderId?.Value &&
                format.FillId?.Value == newCellformat?.FillId?.Value &&
                format.FontId?.Value == newCellformat?.FontId?.Value &&
                format.FormatId?.Value == newCellformat?.FormatId?.Value &&
                format.NumberFormatId?.Value == newCellformat?.NumberFormatId?.Value &&
                format.PivotButton?.Value == newCellformat?.PivotButton?.Value &&
                format.Protection?.Hidden?.Value == newCellformat?.Protection?.Hidden?.Value &&
                format.Protection?.Locked?.Value == newCellformat?.Protection?.Locked?.Value &&
                format.QuotePrefix?.Value == newCellformat?.QuotePrefix?.Value;
        }

        /// <summary>
        /// Проверка существует ли переданный формат border
        /// </summary>
        /// <param name="border">Формат для проверки</param>
        /// <returns>true - есть | false - нет</returns>
        private static bool IsBorderEqual(Border border, SpreadsheetDocument pack)
        {
            // Returns true when any border in the document's stylesheet matches the given one in
            // diagonal flags, the style and colour of each side, and outline. It returns false for
            // a null package or a workbook with no styles part.
            if (pack != null)
            {
                WorkbookPart wbPart = pack.WorkbookPart;

                if (wbPart.WorkbookStylesPart == null)
                {
                    return false;
                }

                Stylesheet stylesheet = wbPart.WorkbookStylesPart.Stylesheet;

                var existsBorder = (from b in stylesheet.Borders.Elements<Border>()
                                    where b.DiagonalDown?.Value == border.DiagonalDown?.Value &&
                                          b.DiagonalUp?.Value == border.DiagonalUp?.Value &&
                                          b.TopBorder?.Style?.Value == border.TopBorder?.Style?.Value &&
                                          b.TopBorder?.Color?.Auto?.Value == border.TopBorder?.Color?.Auto?.Value &&
                                          b.TopBorder?.Color?.Rgb?.Value == border.TopBorder?.Color?.Rgb?.Value &&
                                          b.BottomBorder?.Style?.Value == border.BottomBorder?.Style?.Value &&
                                          b.BottomBorder?.Color?.Auto?.Value == border.BottomBorder?.Color?.Auto?.Value &&
                                          b.BottomBorder?.Color?.Rgb?.Value == border.BottomBorder?.Color?.Rgb?.Value &&
                                          b.LeftBorder?.Style?.Value == border.LeftBorder?.Style?.Value &&
                                          b.LeftBorder?.Color?.Auto?.Value == border.LeftBorder?.Color?.Auto?.Value &&
                                          b.LeftBorder?.Color?.Rgb?.Value == border.LeftBorder?.Color?.Rgb?.Value &&
                                          b.RightBorder?.Style?.Value == border.RightBorder?.Style?.Value &&
                                          b.RightBorder?.Color?.Auto?.Value == border.RightBorder?.Color?.Auto?.Value &&
                                          b.RightBorder?.Color?.Rgb?.Value == border.RightBorder?.Color?.Rgb?.Value &&
                                          b.Outline?.Value == border.Outline?.Value
                                    select b).FirstOrDefault();
                return existsBorder != null;
            }
            return false;
        }

        /// <summary>
        /// Проверка существует ли переданный Font
        /// </summary>
        /// <param name="font">Font для проверки</param>
        /// <returns>true - есть | false - нет</returns>
        private static bool IsFontEqual(Font font, SpreadsheetDocument pack)
        {
            if (pack != null)
            {
                WorkbookPart wbPart = pack.WorkbookPart;
                if (wbPart.WorkbookStylesPart == null)
                {
                    return false;
                }

                Stylesheet stylesheet = wbPart.WorkbookStylesPart.Stylesheet;

                // Bold is checked both for presence and for Val. A bold element with no val and an
                // absent bold element both give a null Val, and only the presence test tells them
                // apart.
                var existsFont = (from f in stylesheet.Fonts.Elements<DocumentFormat.OpenXml.Spreadsheet.Font>()
                                  where f.FontCharSet?.Val?.Value == font.FontCharSet?.Val?.Value &&
                                        f.Bold != null == (font.Bold != null) &&
                                        f.Bold?.Val?.Value == font.Bold?.Val?.Value &&
                                        f.Color?.Rgb?.Value == font.Color?.Rgb?.Value &&
                                        f.Condense?.Val?.Value == font.Condense?.Val?.Value &&
                                        f.Extend?.Val?.Value == font.Extend?.Val?.Value &&
                                  f.FontCharSet?.Val?.Value == font.FontCharSet?.Val?.Value &&
                                  f.FontFamilyNumbering?.Val?.Value == font.FontFamilyNumbering?.Val?.Value &&
                                  f.FontName?.Val?.Value == font.FontName?.Val?.Value &&
                                  f.FontScheme?.Val?.Value == font.FontScheme?.Val?.Value &&
                                  f.FontSize?.Val?.Value == font.FontSize?.Val?.Value &&
                                  f.Italic?.Val?.Value == font.Italic?.Val?.Value &&
                                  f.Outline?.Val?.Value == font.Outline?.Val?.Value &&
                                  f.Shadow?.Val?.Value == font.Shadow?.Val?.Value &&
                                  f.Strike?.Val?.Value == font.Strike?.Val?.Value &&
                                  f.Underline?.Val?.Value == font.Underline?.Val?.Value &&
                                  f.VerticalTextAlignment?.Val?.Value == font.VerticalTextAlignment?.Val?.Value
                                  select f).FirstOrDefault();
                return existsFont != null;
            }
            return false;
        }

        /// <summary>
        /// Проверка существует ли переданный Fill
        /// </summary>
        /// <param name="newFill">Fill для проверки</param>
        /// <returns>true - есть | false - нет</returns>
        private static bool IsFillEqual(Fill newFill, SpreadsheetDocument pack)
        {
            if (pack != null)
            {
                WorkbookPart wbPart = pack.WorkbookPart;
                if (wbPart.WorkbookStylesPart == null)
                {
                    return false;
                }

                Stylesheet stylesheet = wbPart.WorkbookStylesPart.Stylesheet;

                // A fill matches on having attributes, on the gradient's edges, degree and type,
                // and on the pattern type and its colours.
                var existsFill = (from f in stylesheet.Fills.Elements<Fill>()
                                  where
                                  ((f.HasAttributes == newFill.HasAttributes) &&
                                  (f.GradientFill?.Bottom?.Value == newFill.GradientFill?.Bottom?.Value)) &&
                                  (f.GradientFill?.Degree?.Value == newFill.GradientFill?.Degree?.Value) &&
                                  f.GradientFill?.Left?.Value == newFill.GradientFill?.Left?.Value &&
                                  f.GradientFill?.Right?.Value == newFill.GradientFill?.Right?.Value &&
                                  f.GradientFill?.Top?.Value == newFill.GradientFill?.Top?.Value &&
                                  f.GradientFill?.Type?.Value == newFill.GradientFill?.Type?.Value &&
                                  f.PatternFill?.PatternType?.Value == newFill.PatternFill?.PatternType?.Value &&
                                  f.PatternFill?.BackgroundColor?.Rgb?.Value == newFill.PatternFill?.BackgroundColor?.Rgb?.Value &&
                                  f.PatternFill?.BackgroundColor?.Auto?.Value == newFill.PatternFill?.BackgroundColor?.Auto?.Value &&
                                  f.PatternFill?.ForegroundColor?.Auto?.Value == newFill.PatternFill?.ForegroundColor?.Auto?.Value &&
                                  f.PatternFill?.ForegroundColor?.Rgb?.Value == newFill.PatternFill?.ForegroundColor?.Rgb?.Value &&
                                  f.PatternFill?.ForegroundColor?.Theme == newFill.PatternFill?.ForegroundColor?.Theme &&
                                  f.PatternFill?.ForegroundColor?.Tint == newFill.PatternFill?.ForegroundColor?.Tint
                                  select f).FirstOrDefault();
                return existsFill != null;
            }
            return false;
        }

        /// <summary>
        /// Добавляем новый стиль
        /// </summary>
        /// <param name="spreadSheetDocument">Документ</param>
        /// <param name="cellFormat">Стиль для вставки</param>
        /// <returns>Новый стиль ячейки</returns>
        private static UInt32Value InsertCellFormat(SpreadsheetDocument spreadSheetDocument, CellFormat cellFormat)
        {
            // Searches again with the same equality as SearchIndexOfCellFormatInDocument. The
            // given object is appended itself rather than a copy, so it must not already have a
            // parent.
            uint index = 0;
            foreach (var v in spreadSheetDocument.WorkbookPart.WorkbookStylesPart.Stylesheet.CellFormats.Elements<CellFormat>())
            {
                if (IsCellFormatsEqual(v, cellFormat))
                {
                    return index;

                }
                index++;
            }

            spreadSheetDocument.WorkbookPart.WorkbookStylesPart.Stylesheet.CellFormats.Append(cellFormat);
            spreadSheetDocument.WorkbookPart.WorkbookStylesPart.Stylesheet.CellFormats.Count++;
            spreadSheetDocument.WorkbookPart.WorkbookStylesPart.Stylesheet.Save();
            // The returned index is the new Count minus one. For example, 4 formats with Count 4
            // become Count 5, and the new format is at index 4.
            return spreadSheetDocument.WorkbookPart.WorkbookStylesPart.Stylesheet.CellFormats.Count - 1;
        }
        /// <summary>
        /// Форматировать ячейку
        /// </summary>
        /// <param name="pXslxPackage">Пакет</param>
        /// <param name="pXmlCell">Ячейка</param>
        /// <param name="pFormat">Формат</param>
        private DocumentFormat.OpenXml.Spreadsheet.Cell CellFormat(SpreadsheetDocument pXslxPackage, DocumentFormat.OpenXml.Spreadsheet.Cell pXmlCell, CellFormat pFormat)
        {
            // Works on the loaded document. It finds or appends the requested format, then points
            // the cell at that index.
            SpreadsheetDocument pack = _spreadSheetDocument;

            UInt32Value styleIndex = SearchIndexOfCellFormatInDocument(pack, pFormat);

            if (styleIndex == null)
            {
                styleIndex = InsertCellFormat(_spreadSheetDocument, pFormat);
            }

            // Groups the cells of this cell's row by StyleIndex. Cells with no style are keyed by
            // the size of the shared list; for example, with 2 shared entries they fall under key
            // 2.
            IEnumerable<IGrouping<UInt32Value, DocumentFormat.OpenXml.Spreadsheet.Cell>> columns =
            (from c in pXmlCell.Parent.Elements<DocumentFormat.OpenXml.Spreadsheet.Cell>()
             select c)
             .GroupBy(k => k.StyleIndex ?? (uint)_cellFormats.Count());
            // Both branches give the same value: the shared format count, or 0 while no Load has
            // built the shared list.
            UInt32Value nullCellsStyleIndex = columns.Any(f => f.Key == (uint)(_cellFormats?.Count() ?? 0)) ?
                columns.Where(f => f.Key == (uint)(_cellFormats?.Count() ?? 0)).Select(f => f.Key).First() :
                UInt32Value.FromUInt32((uint)(_cellFormats?.Count() ?? 0));


            // A cell with no style first gets the unstyled key, such as 2, before the comparison
            // with the found index.
            if (pXmlCell.StyleIndex == null || !pXmlCell.StyleIndex.HasValue)
            {
                pXmlCell.StyleIndex = nullCellsStyleIndex;
            }


            if (!pXmlCell.StyleIndex.Equals(styleIndex))
            {

                double pergent = (double)columns.Where(f => UnsignedIntegerEquals(f.Key, nullCellsStyleIndex)).Select(k => k.Count()).FirstOrDefault() / (double)pXmlCell.Parent.Descendants<DocumentFormat.OpenXml.Spreadsheet.Cell>().Count();

                int existsColumns = columns.Where(nullCaption => nullCaption.Key != nullCellsStyleIndex).Count();

                // The cell takes the found or newly appended format index.
                pXmlCell.StyleIndex = styleIndex;

            }
            // The stylesheet and package are saved after every formatting call, not only in Save.
            pack.WorkbookPart.WorkbookStylesPart.Stylesheet.Save();
            pack.Save();

            return pXmlCell;
        }

        #region Закрываем по-человечески документы

        /// <summary>
        /// Закрытие текущего excel-файла
        /// </summary>
        public override void Dispose()
        {
            // Puts the shared formats back to the default list for the next Load; other instances
            // still in use read that list instead of a null one.
            lock (typeof(CrsOpenXmlExcelHelper))
            {
                _cellFormats = null;
                InitializeCellFormat();
            }
            base.Dispose();
        }
        /// <summary>
        /// Закрытие текущего excel-файла
        /// </summary> 
        public override void Close()
        {
            // Only closes the document. Save also saves the stylesheet and workbook and flushes
            // the package before closing.
            _spreadSheetDocument.Close();
        }
        #endregion

        /// <summary>
        /// Загрузка файла Excel 2007 для работы с ним
        /// </summary>
        /// <param name="fileName">Путь к файлу</param>
        /// <param name="type">Тип действия над документом</param>
        internal override void Load(string fileName, ExcelManager.ExcelSaveMode type)
        {
            // Creates the shared list if it is missing and gives this instance a fresh dictionary.
            // Every exception inside the try is logged and swallowed, including the one for an
            // empty name and the one for an unknown mode, so Load never reports failure to its
            // caller.
            InitializeCellFormat();
            _usedCellFormats = new Dictionary<uint, uint>();

            try
            {
                if (String.IsNullOrEmpty(fileName))
                {
                    throw new NullReferenceException("fileName : String");
                }

                switch (type)
                {
                    case ExcelManager.ExcelSaveMode.Open:
                        try
                        {
                            // Opens the file for editing and adds a stylesheet if it has none. If
                            // SetStylesheet throws, the document stays assigned but is closed.
                            _spreadSheetDocument = SpreadsheetDocument.Open(fileName, true);
                            if (!ExistsStylesheet(_spreadSheetDocument))
                            {
                                SetStylesheet(_spreadSheetDocument);
                            }
                        }
                        catch (Exception ex)
                        {
                            Log.Trace(ex);
                            _spreadSheetDocument?.Close();
                        }
                        break;
                    // Create adds a second entry to the static shared list. Until Dispose resets
                    // it, every instance sees two entries, and the unstyled key used in the
                    // private CellFormat becomes 2.
                    case ExcelManager.ExcelSaveMode.Create:
                        // Creates or truncates the file and releases its handle at once, so that
                        // CreateDocument can open the same path.
                        File.Create(fileName).Dispose();
                        try
                        {
                            _spreadSheetDocument = OpenXmlCreater.CreateDocument(fileName);

                            // With the single default entry, Count minus one is 0, so the copy is
                            // inserted in front of it. The whole list then goes into a fresh
                            // stylesheet with their Count, beside the one font, fill and border
                            // that their ids of 0 point at.
                            _cellFormats.InsertAt(
                                new CellFormat()
                                {
                                    BorderId = 0,
                                    FillId = 0,
                                    FontId = 0,
                                    ApplyAlignment = true,
                                    Alignment = new Alignment()
                                    {
                                        Horizontal = HorizontalAlignmentValues.Center,
                                        Vertical = VerticalAlignmentValues.Center,
                                        ShrinkToFit = true
                                    }
                                }, _cellFormats.Count() - 1);
                            // Expects the document returned by CreateDocument to already have a
                            // styles part, whose stylesheet is replaced here. If that part is
                            // missing, the exception is logged and the document is closed.
                            _spreadSheetDocument.WorkbookPart.WorkbookStylesPart.Stylesheet = new Stylesheet(
                                new Fonts(new Font()) { Count = 1 },
                                new Fills(new Fill { PatternFill = new PatternFill { PatternType = PatternValues.None } }) { Count = 1 },
                                new Borders(new Border()) { Count = 1 },
                                new CellFormats(_cellFormats.Select(f => f.CloneNode(true))) { Count = (uint)_cellFormats.Count() });
                            _spreadSheetDocument.WorkbookPart.WorkbookStylesPart.Stylesheet.Save();
                        }
                        catch (Exception ex)
                        {
                            Log.Trace(ex);
                            _spreadSheetDocument?.Close();
                        }
                        break;
                    default:
                        throw new NotSupportedException("Unsupported type : " + type);
                }

            }
            catch (ArgumentException aex)
            {
                Log.Trace(aex);
            }
            catch (Exception ex)
            {
                Log.Trace(ex);
            }
        }

        /// <summary>
        /// Сохранение файла Excel 2007 (закрытие файла с сохранением)
        /// </summary>
        internal override void Save()
        {
            try
            {
                // Saves the stylesheet, then the workbook, then flushes the package, then saves
                // the document. The finally block closes the document whether these steps succeed
                // or throw, and the catch rethrows the exception unchanged. A workbook with no
                // styles part fails on the first step.
                _spreadSheetDocument.WorkbookPart.WorkbookStylesPart.Stylesheet.Save();
                _spreadSheetDocument.WorkbookPart.Workbook.Save();
                _spreadSheetDocument.Package.Flush();
                _spreadSheetDocument.Save();
            }
            catch
            {
                throw;
            }
            finally
            {
                _spreadSheetDocument?.Close();
            }
        }

        /// <summary>
        /// Форматировать ячейку
        /// </summary>
        /// <param name="pXWBook">Рабочая книга</param>
        /// <param name="pSheet">Страница</param>
        /// <param name="rowIndex">Номер строки ячейки</param>
        /// <param name="cellIndex">Номер столбца ячейки</param>
        /// <param name="changesBorder">Список изменений в border</param>
        /// <param name="changesFill">Список изменений в fill</param>
        /// <param name="styling">Стиль</param>
        protected override void CellFormat(WorkbookPart pXWBook, Sheet pSheet, int rowIndex, int cellIndex, bool? changesBorder, StringValue changesFill, CellFormat styling)
        {
            // Gets the cell on the sheet named by pSheet, creating it if missing, then builds the
            // format from the shared list.
            DocumentFormat.OpenXml.Spreadsheet.Cell xCell = GetCell((WorksheetPart)pXWBook.GetPartById(pSheet.Id), rowIndex, cellIndex, false);
            CellFormat custonCellFormat = new CellFormat();

            // When borders change, the new format takes the style's BorderId. The first shared
            // entry with that BorderId is removed from the static list, which every instance
            // shares.
            if (changesBorder == true)
            {
                custonCellFormat.BorderId = styling.BorderId;
                foreach (CellFormat item in _cellFormats)
                {
                    if (item.BorderId == styling.BorderId)
                    {
                        // The break right after Remove ends the enumeration before the changed
                        // collection is read again.
                        item.Remove();
                        break;
                    }
                }
            }
            // The fill id is copied, and a shared entry removed, only when changesFill holds
            // exactly this text.
            if (changesFill?.Value == "Style expression is null")
            {
                custonCellFormat.FillId = styling.FillId;
                foreach (CellFormat item in _cellFormats)
                {
                    if (item.FillId == styling.FillId)
                    {
                        item.Remove();
                        break;
                    }
                }
            }

            // If any shared entry has a FontId equal to the style's, the format is replaced by a
            // copy of that entry, and the border and fill ids set above are discarded.
            foreach (CellFormat item in _cellFormats)
            {
                if (item.FontId == styling.FontId)
                {
                    custonCellFormat = (CellFormat)item.CloneNode(true);
                    break;
                }
            }

            // The private overload finds an equal format in the stylesheet or appends this one,
            // then sets the cell's StyleIndex.
            xCell = CellFormat((SpreadsheetDocument)pXWBook.OpenXmlPackage, xCell, custonCellFormat);
        }

        /// <summary>
        /// Метод не используется опен XML функция
        /// </summary>
        public override void SetCellStyle(Sheet sheet, int rowIndex, int cellIndex, CellFormat styling)
        {
            // Throws on every call; styling is applied through the protected CellFormat instead.
            throw new NotSupportedException();
        }
    }
}
