/*
 * Removes worksheet rows from an OpenXml spreadsheet while keeping the rest of the sheet
 * consistent, and routes font colour requests to range-based overloads. The contiguous
 * DeleteExcelRows first removes the rows. It then works through the remaining rows and their cell
 * references, shared-formula ranges, merged cells, single-cell defined names and comments with
 * their VML anchors, moving everything below the block up by the deleted count. It takes the sheet
 * from the _sheet, _sheetPart and _excel fields, not from its worksheet argument. The array
 * overload reuses it one row at a time, bottom-up. The SetFontColor overloads turn a Color into
 * its ARGB integer, or a text address into row and column numbers, and pass them to an overload
 * that takes two corners and an int.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using LinqToDB.Common;
using Border = DocumentFormat.OpenXml.Spreadsheet.Border;
using BorderStyle = DocumentFormat.OpenXml.Spreadsheet.BorderStyleValues;
using Cell = DocumentFormat.OpenXml.Spreadsheet.Cell;
using Color = System.Drawing.Color;
using Font = DocumentFormat.OpenXml.Spreadsheet.Font;
using Row = DocumentFormat.OpenXml.Spreadsheet.Row;

namespace crs.reports
{
    /// <summary>
    /// Helper для работы с Excel 2007 документами через OpenXml
    /// </summary>
    partial class CrsOpenXmlExcelHelper : CrsExcelHelperBase, IDisposable
    {
        #region OpenXml methods

        /// <summary>
        /// Метод для удаления рядов
        /// </summary>
        /// <param name="worksheet">Лист</param>
        /// <param name="firstRow">Начальная позиция</param>
        /// <param name="count">Количество удаляемых строк</param>
        public override void DeleteExcelRows(object worksheet, int firstRow, int count)
        {
            //Условие на существование начального ряда для удаления и счетчика удаляемых строк
            if (firstRow > 0 && count > 0)
            {
                // Descendants is evaluated lazily, so each later use of rows sees the tree as it
                // stands then, after the removals and renumbering done so far.
                var rows = _sheet.Worksheet.Descendants<Row>();
                // The last row of the block is inclusive: firstRow 5 with count 3 gives secondRow
                // 7, so rows 5, 6 and 7 go.
                var secondRow = firstRow + count - 1;
                //Удаление строк
                for (int i = firstRow; i <= secondRow; i++)
                {
                    // Rows that are absent from the sheet XML are skipped, so a gap inside the
                    // block is not an error.
                    var row = rows.FirstOrDefault(r => r.RowIndex == i);
                    if (row != null)
                    {
                        row.Remove();
                    }
                }
                // From here on, firstRow is the last row kept above the block (4 in the example
                // above). Every later test "x > firstRow" therefore means "x is at or below the
                // first deleted row".
                firstRow--;
                //Условие на корректирование строк
                foreach (var row in rows.Where(r => r.RowIndex > secondRow))
                {
                    // Row indexes are unsigned. Every row here is above secondRow, which is at
                    // least count, so the subtraction stays positive: row 8 becomes 5 when 3 rows
                    // are deleted.
                    var rowIndex = row.RowIndex - (uint)count;
                    row.RowIndex = rowIndex;
                    //Корректирование ячеек в строках
                    foreach (var cell in row.Elements<Cell>())
                    {
                        var colLetter = "";
                        var rowNumber = 0;
                        // The row number parsed from the old reference is discarded. The cell
                        // keeps its column letters and takes the new index of its row.
                        ParseCell(cell.CellReference, out colLetter, out rowNumber);
                        //Корректирование ссылки ячейки
                        if (!string.IsNullOrEmpty(colLetter))
                        {
                            cell.CellReference = colLetter + rowIndex.ToString();
                        }
                        //Корректирование ссылки формулы ячейки
                        if (cell.CellFormula != null && cell.CellFormula.FormulaType != null && cell.CellFormula.FormulaType.Value == CellFormulaValues.Shared && cell.CellFormula.Reference != null)
                        {
                            // Only the Reference range of a shared formula's master cell is
                            // shifted, and the formula text is left as written. The reference is
                            // read as a two-corner range first, then as a single cell.
                            var topLeftCorner = "";
                            var firstRowNumber = 0;
                            var bottomRightCorner = "";
                            var secondRowNumber = 0;
                            if (ParseRange(cell.CellFormula.Reference, out topLeftCorner, out firstRowNumber, out bottomRightCorner, out secondRowNumber))
                            {
                                // Each end moves up by count only when it lies at or below the
                                // first deleted row. With rows 5..7 deleted, a shared range A8:A12
                                // becomes A5:A9, while A2:A12 becomes A2:A9.
                                firstRowNumber = firstRowNumber > firstRow ? firstRowNumber - count : firstRowNumber;
                                secondRowNumber = secondRowNumber > firstRow ? secondRowNumber - count : secondRowNumber;
                                cell.CellFormula.Reference = topLeftCorner + firstRowNumber.ToString() + ":" + bottomRightCorner + secondRowNumber.ToString();
                            }
                            else if (ParseCell(cell.CellFormula.Reference, out topLeftCorner, out firstRowNumber))
                            {
                                firstRowNumber = firstRowNumber > firstRow ? firstRowNumber - count : firstRowNumber;
                                cell.CellFormula.Reference = topLeftCorner + firstRowNumber.ToString();
                            }
                        }
                    }
                }
                //Условие на существование объединенных ячеек
                var mergeCells = _sheet.Worksheet.Descendants<MergeCells>().FirstOrDefault();
                // Only the first mergeCells element is handled. Each merge is classified by where
                // its first row falls relative to the deleted block, then by where its last row
                // falls.
                if (mergeCells != null)
                {
                    //Список для хранения тех, которые необходимо будет удалить после удаления строк
                    var needDeleteCells = new List<MergeCell>();
                    //Проверка и корректирование объединенных ячеек
                    foreach (var mergeCell in mergeCells.Descendants<MergeCell>())
                    {
                        var startColLetter = "";
                        var firstMergeCellRowNum = 0;
                        var endColLetter = "";
                        var secondMergeCellRowNum = 0;
                        // Merges whose reference does not parse as a two-corner range are left
                        // untouched, because range is only assigned inside this branch.
                        if (ParseRange(mergeCell.Reference.Value, out startColLetter, out firstMergeCellRowNum, out endColLetter, out secondMergeCellRowNum))
                        {
                            // range starts as the current reference, so a merge that needs no
                            // change, such as one entirely above the block, gets the same value
                            // written back.
                            var range = startColLetter + firstMergeCellRowNum.ToString() + ":" + endColLetter + secondMergeCellRowNum.ToString();

                            //Первая строка вне удаляемых и строк ниже
                            if (firstMergeCellRowNum > secondRow)
                            {
                                // A merge entirely below the block has both ends moved up by
                                // count: A9:B10 becomes A6:B7 when rows 5..7 are deleted.
                                firstMergeCellRowNum -= count;
                                secondMergeCellRowNum -= count;
                                range = startColLetter + firstMergeCellRowNum.ToString() + ":" + endColLetter + secondMergeCellRowNum.ToString();
                            }

                            //Первая строка вне удаляемых и строк выше
                            else if (firstMergeCellRowNum <= firstRow)
                            {
                                //Вторая строка ниже верхней границы удаляемых
                                if (secondMergeCellRowNum > firstRow)
                                {
                                    //Вторая строка внутри удаляемых
                                    if (secondMergeCellRowNum <= secondRow)
                                    {
                                        //Проверка существования пересечения между удаляемым блоком и ячейкой (кроме верхней строки)
                                        if (startColLetter != endColLetter || firstMergeCellRowNum > firstRow)
                                        {
                                            // A merge that starts above the block and ends inside
                                            // it is cut to end on the last kept row: B2:C6 becomes
                                            // B2:C4 when rows 5..7 are deleted.
                                            range = startColLetter + firstMergeCellRowNum.ToString() + ":" + endColLetter + firstRow.ToString();
                                        }
                                        else
                                        {
                                            // A single-column merge in this position is dropped
                                            // instead, for example A2:A6 when rows 5..7 are
                                            // deleted.
                                            needDeleteCells.Add(mergeCell);
                                        }
                                    }
                                    //Вторая строка ниже всех удаляемых
                                    else
                                    {
                                        // A merge that spans the whole block loses only the
                                        // deleted rows: A3:B9 becomes A3:B6.
                                        secondMergeCellRowNum -= count;
                                        range = startColLetter + firstMergeCellRowNum.ToString() + ":" + endColLetter + secondMergeCellRowNum.ToString();
                                    }
                                }
                            }

                            //Первая строка внутри удаляемых строк
                            else if (firstMergeCellRowNum > firstRow && firstMergeCellRowNum <= secondRow)
                            {
                                //Вторая строка внутри удаляемых строк
                                if (secondMergeCellRowNum <= secondRow)
                                {
                                    // A merge lying wholly inside the deleted rows disappears with
                                    // them.
                                    needDeleteCells.Add(mergeCell);
                                }
                                //Вторая строка ниже всех удаляемых
                                else if (secondMergeCellRowNum > secondRow)
                                {
                                    //Проверка существования пересечения между удаляемым блоком и ячейкой (кроме первой строки ниже удаляемого блока)
                                    if (startColLetter != endColLetter || secondMergeCellRowNum > firstRow + 1)
                                    {
                                        // A merge that starts inside the block and ends below it
                                        // now starts at the old firstRow and its end moves up by
                                        // count. A6:B10 becomes A5:B7 when rows 5..7 are deleted.
                                        range = startColLetter + (firstRow + 1).ToString() + ":" + endColLetter + (secondMergeCellRowNum - count).ToString();
                                    }
                                    else
                                    {
                                        needDeleteCells.Add(mergeCell);
                                    }
                                }
                            }
                            // Merges queued for deletion also get this write, but they are removed
                            // right after the loop.
                            mergeCell.Reference = range;
                        }
                    }
                    //Удаление объединенных ячеек, которые попали в удаляемый блок строк
                    foreach (var cell in needDeleteCells)
                    {
                        // Removal waits until the loop is over so that the tree is not changed
                        // while it is being enumerated.
                        cell.Remove();
                    }
                    // The container's Count attribute is recomputed from the merges that remain. A
                    // container left with no merges is removed rather than kept empty.
                    var mergeCellsCount = mergeCells.Descendants<MergeCell>().Count();
                    //Условие на существование или удаление объединенных ячеек
                    if (mergeCellsCount == 0)
                    {
                        mergeCells.Remove();
                    }
                    else
                    {
                        mergeCells.Count = (uint)mergeCellsCount;
                    }
                }

                //Корректирование именованных ссылок (диапазонов)
                var definedNames = _excel.WorkbookPart.Workbook.DefinedNames;
                if (definedNames != null)
                {
                    var definedNamesArray = definedNames.Descendants<DefinedName>();
                    // Only definitions whose text contains this sheet's name followed by "!" are
                    // considered. The cell part is taken after the first occurrence of that
                    // prefix.
                    var sheetName = _sheetPart.Name + "!";
                    var needDeleteNames = new List<DefinedName>();
                    foreach (var definedName in definedNamesArray)
                    {
                        if (definedName.Text.Contains(sheetName))
                        {
                            // The text after the prefix is taken as the cell part, for example
                            // "$B$10".
                            var name = definedName.Text.Substring(definedName.Text.IndexOf(sheetName) + sheetName.Length);
                            var startColLetter = "";
                            var endColLetter = "";
                            var firstRowNumber = 0;
                            var secondRowNumber = 0;
                            //Корректирование именованных ячеек
                            if (!ParseNamedRange(name, out startColLetter, out firstRowNumber, out endColLetter, out secondRowNumber) && ParseNamedCell(name, out startColLetter, out firstRowNumber))
                            {
                                //Удаление именнованных ячеек, которые попали в область удаляемых строк
                                if (firstRowNumber > firstRow && firstRowNumber <= secondRow)
                                {
                                    // Only single-cell names are adjusted. Text that parses as a
                                    // range, or as neither form, keeps its value. A named cell
                                    // inside the deleted rows is removed from the workbook.
                                    needDeleteNames.Add(definedName);
                                }
                                //Корректирование именовнных ячеек, которые расположены ниже удаленных строк
                                else if (firstRowNumber > secondRow)
                                {
                                    // A named cell below the block is rewritten in absolute form
                                    // with its row moved up: with rows 5..7 deleted, $B$10 becomes
                                    // $B$7 after the sheet prefix. Names above the block keep
                                    // their text.
                                    definedName.Text = sheetName + "$" + startColLetter + "$" + (firstRowNumber - count).ToString();
                                }
                            }
                        }
                    }
                    //Удаление именованных ссылок
                    if (needDeleteNames.Any())
                    {
                        foreach (var name in needDeleteNames)
                        {
                            // The names are removed after the loop, so the defined names are not
                            // altered while they are being enumerated.
                            name.Remove();
                        }
                    }
                }
                
                //Корректирование комментариев
                var commentsPart = _sheet.WorksheetCommentsPart;
                // Comments are handled only when the sheet has a comments part with a comment
                // list. The first VML drawing part, if there is one, holds the shapes that anchor
                // them.
                if (commentsPart != null && commentsPart.Comments.CommentList != null)
                {
                    var needDeleteNames = new List<Comment>();
                    var vmlPart = _sheet.VmlDrawingParts.FirstOrDefault();
                    //Цикл по всем комментариям, которые нужно будет откорректировать или удалить
                    foreach (var comment in commentsPart.Comments.CommentList.Descendants<Comment>())
                    {
                        var colLetter = "";
                        var rowNumber = 0;
                        //Удаление комментариев, которые попали в область удаляемых строк
                        if (ParseCell(comment.Reference, out colLetter, out rowNumber))
                        {
                            if (rowNumber > firstRow && rowNumber <= secondRow)
                            {
                                // Comments on deleted rows are queued here and removed once the
                                // loop is over.
                                needDeleteNames.Add(comment);
                            }
                            //Корректирование комментариев, которые расположены ниже удаленных строк
                            else if (rowNumber > secondRow)
                            {
                                if (vmlPart != null)
                                {
                                    // The VML part is reopened, parsed and rewritten once for
                                    // every comment that moves.
                                    using (var stream = vmlPart.GetStream(FileMode.Open))
                                    {
                                        var doc = new XmlDocument();
                                        doc.Load(stream);
                                        // Anchor rows are looked up by the prefixed tag name
                                        // first, then by the bare name, so both spellings of the
                                        // element are matched.
                                        var nodes = doc.GetElementsByTagName("x:Row");
                                        if (nodes.Count == 0)
                                        {
                                            nodes = doc.GetElementsByTagName("Row");
                                        }
                                        foreach (XmlNode node in nodes)
                                        {
                                            if (node.HasChildNodes)
                                            {
                                                var nodeRow = 0;
                                                // VML anchor rows count from zero, so a comment at
                                                // C12 is found through the value 11, which becomes 8
                                                // when 3 rows are deleted. Every anchor with that
                                                // row value is shifted, whatever its column.
                                                if (int.TryParse(node.FirstChild.Value, out nodeRow) && nodeRow == rowNumber - 1)
                                                {
                                                    var clone = node.FirstChild.Clone();
                                                    clone.Value = (nodeRow - count).ToString();
                                                    node.ReplaceChild(clone, node.FirstChild);
                                                }
                                            }
                                        }
                                        // Writing from position 0 and then cutting the stream at
                                        // the end of the new XML drops leftover bytes when the
                                        // rewritten document is shorter than the old one.
                                        stream.Position = 0;
                                        doc.Save(stream);
                                        stream.SetLength(stream.Position);
                                    }
                                }
                                // The comment's own reference keeps its column and moves up by
                                // count, so C12 becomes C9 in the same example.
                                comment.Reference = colLetter + (rowNumber - count).ToString();
                            }
                        }
                    }
                    //Удаление комментариев, которые попали в область удаляемых строк
                    foreach (var comment in needDeleteNames)
                    {
                        comment.Remove();
                    }
                }
            }
        }

        /// <summary>
        /// Метод для удаления несмежных рядов
        /// </summary>
        /// <param name="worksheet">Лист</param>
        /// <param name="rows">Массив удаляемых строк</param>
        public override void DeleteExcelRows(object worksheet, int[] rows)
        {
            // Rows are deleted one at a time from the bottom up, so each deletion only shifts rows
            // that are already done. For {3, 8}, row 8 goes first; deleting row 3 first would turn
            // the target 8 into 7. A repeated number deletes a second row, the one that moved up
            // into that place. An empty array does nothing.
            if (rows.Length > 0)
            {
                foreach (var row in rows.OrderByDescending(f => f))
                {
                    DeleteExcelRows(worksheet, row, 1);
                }
            }
        }

        /// <summary>
        /// Метод для установки цвета шрифта ячейки
        /// </summary>
        /// <param name="worksheet">Лист</param>
        /// <param name="rowFrom">Начальная строка диапазона</param>
        /// <param name="colFrom">Начальный столбец диапазона</param>
        /// <param name="rowTo">Конечная строка диапазона</param>
        /// <param name="colTo">Конечный столбец диапазона</param>
        /// <param name="color">Цвет шрифта</param>
        public override void SetFontColor(object worksheet, int rowFrom, int colFrom, int rowTo, int colTo, Color color)
        {
            // The Color is passed on as its 32-bit ARGB value through the int-based overload with
            // the same corners.
            SetFontColor(worksheet, rowFrom, colFrom, rowTo, colTo, color.ToArgb());
        }

        /// <summary>
        /// Метод для установки цвета шрифта ячейки
        /// </summary>
        /// <param name="worksheet">Лист</param>
        /// <param name="range">Адрес диапазона или ячейки</param>
        /// <param name="color">Цвет шрифта</param>
        public override void SetFontColor(object worksheet, string range, Color color)
        {
            // The same ARGB conversion applies to an address given as text.
            SetFontColor(worksheet, range, color.ToArgb());
        }

        /// <summary>
        /// Метод для установки цвета шрифта ячейки
        /// </summary>
        /// <param name="worksheet">Лист</param>
        /// <param name="row">Строка</param>
        /// <param name="col">Столбец</param>
        /// <param name="color">Цвет шрифта</param>
        public override void SetFontColor(object worksheet, int row, int col, Color color)
        {
            // The same ARGB conversion applies to a single cell given by row and column.
            SetFontColor(worksheet, row, col, color.ToArgb());
        }

        /// <summary>
        /// Метод для установки цвета шрифта ячейки
        /// </summary>
        /// <param name="worksheet">Лист</param>
        /// <param name="range">Адрес диапазона или ячейки</param>
        /// <param name="index">Индекс цвета из палитры</param>
        public override void SetFontColor(object worksheet, string range, int index)
        {
            // A null or empty address, or one that parses as neither a range nor a single cell, is
            // ignored without error.
            if (!string.IsNullOrEmpty(range))
            {
                var startColLetter = "";
                var endColLetter = "";
                var firstRowNumber = 0;
                var secondRowNumber = 0;
                if (ParseNamedRange(range, out startColLetter, out firstRowNumber, out endColLetter, out secondRowNumber))
                {
                    // The range is split into its two corners, and the column letters are turned
                    // into numbers by GetNumberByColumn before the four-corner overload is called.
                    SetFontColor(worksheet, firstRowNumber, GetNumberByColumn(startColLetter), secondRowNumber, GetNumberByColumn(endColLetter), index);
                }
                else if (ParseNamedCell(range, out startColLetter, out firstRowNumber))
                {
                    // A single cell becomes a range whose two corners are the same cell.
                    SetFontColor(worksheet, firstRowNumber, GetNumberByColumn(startColLetter), firstRowNumber, GetNumberByColumn(startColLetter), index);
                }
            }
        }

        /// <summary>
        /// Метод для установки цвета шрифта ячейки
        /// </summary>
        /// <param name="worksheet">Лист</param>
        /// <param name="row">Строка</param>
        /// <param name="col">Столбец</param>
        /// <param name="index">Индекс цвета из палитры</param>
        public override void SetFontColor(object worksheet, int row, int col, int index)
        {
            // A single cell is expressed as a one-cell range, so this overload shares the
            // four-corner implementation.
            SetFontColor(worksheet, row, col, row, col, index);
        }
        #endregion
    }
}
