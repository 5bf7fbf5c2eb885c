using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using C = DocumentFormat.OpenXml.Drawing.Charts;
using Xdr = DocumentFormat.OpenXml.Drawing.Spreadsheet;
using Color = System.Drawing.Color;
using Font = DocumentFormat.OpenXml.Spreadsheet.Font;
using FontStyle = System.Drawing.FontStyle;

namespace crs.reports
{
	internal partial class CrsOpenXmlExcelHelper
	{
		/// <summary>
		/// XlDeleteShiftDirection.xlShiftToLeft: удаляемые ячейки замещаются сдвигом влево (иначе - вверх)
		/// </summary>
		private const int XlShiftToLeft = -4159;

		#region Values

		/// <summary>
		/// Формула ячейки с ведущим "=" (в таком виде её принимает SetExcelFormula); пустая строка, если формулы нет
		/// </summary>
		public override string GetExcelFormula(object worksheet, string range)
		{
			if (!ParseCell(range, out var col, out var row) || !GetOrCreateCell(worksheet, col, row, out Cell cell, false) || string.IsNullOrEmpty(cell.CellFormula?.Text))
				return "";
			return cell.CellFormula.Text.StartsWith("=") ? cell.CellFormula.Text : "=" + cell.CellFormula.Text;
		}

		/// <summary>
		/// Значение ячейки как число; null, если ячейка пуста или значение не число
		/// </summary>
		public override double? GetExcelValueAsDouble(object worksheet, string range)
		{
			if (!ParseCell(range, out var col, out var row) || !GetOrCreateCell(worksheet, col, row, out Cell cell, false) || cell.CellValue == null)
				return null;
			var text = cell.CellValue.Text;
			// Строка из таблицы общих строк хранится в ячейке как индекс
			if (cell.DataType?.Value == CellValues.SharedString && int.TryParse(text, out var index))
				text = sharedStringsItems.ElementAtOrDefault(index)?.InnerText;
			else if (cell.DataType?.Value == CellValues.Boolean)
				return text == "1" || text == "TRUE" ? 1 : 0;
			return double.TryParse(text?.Replace(",", "."), NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : (double?)null;
		}

		#endregion

		#region Styles

		/// <summary>
		/// Цвет заливки (ARGB, как его принимает SetBackgroundColor) левой верхней ячейки диапазона; 0 - заливки нет
		/// </summary>
		public override int GetBackgroundColor(object worksheet, string range)
		{
			if (!(ParseRange(range, out var col, out var row, out _, out _) || ParseCell(range, out col, out row)) ||
				!GetOrCreateCell(worksheet, col, row, out Cell cell, false) || cell.StyleIndex == null)
				return 0;
			var fillId = GetCellFormat(cell.StyleIndex.Value)?.FillId;
			var fill = fillId == null ? null : _stylesheet.Fills.Elements<Fill>().ElementAtOrDefault((int)fillId.Value)?.PatternFill;
			// Как в GetNewCellStyleIndex: у сплошной заливки цвет в ForegroundColor, у узорной - в BackgroundColor
			var rgb = (fill?.PatternType?.Value == PatternValues.Solid ? fill.ForegroundColor?.Rgb : fill?.BackgroundColor?.Rgb)?.Value;
			return string.IsNullOrEmpty(rgb) ? 0 : Convert.ToInt32(rgb.Length == 6 ? "FF" + rgb : rgb, 16);
		}

		public override int GetBackgroundColor(object worksheet, int row, int col)
		{
			return GetBackgroundColor(worksheet, GetRangeAddress(worksheet, row, col));
		}

		public override int GetBackgroundColor(object worksheet, int rowFrom, int colFrom, int rowTo, int colTo)
		{
			return GetBackgroundColor(worksheet, GetRangeAddress(worksheet, rowFrom, colFrom, rowTo, colTo));
		}

		/// <summary>
		/// Задаёт начертание шрифта: стили из fontStyle включаются, остальные (жирный, курсив, подчёркивание, зачёркивание) выключаются
		/// </summary>
		public override void SetFontStyle(object worksheet, string range, FontStyle fontStyle)
		{
			if (!ParseRange(range, out var colFrom, out var rowFrom, out var colTo, out var rowTo))
			{
				if (!ParseCell(range, out colFrom, out rowFrom))
					return;
				colTo = colFrom;
				rowTo = rowFrom;
			}
			ChangeCellFormats(rowFrom, GetNumberByColumn(colFrom), rowTo, GetNumberByColumn(colTo), format =>
			{
				var font = format.FontId != null ? (Font)GetFont(format.FontId.Value).CloneNode(true) : new Font();
				font.Bold = fontStyle.HasFlag(FontStyle.Bold) ? new Bold() : null;
				font.Italic = fontStyle.HasFlag(FontStyle.Italic) ? new Italic() : null;
				font.Underline = fontStyle.HasFlag(FontStyle.Underline) ? new Underline() : null;
				font.Strike = fontStyle.HasFlag(FontStyle.Strikeout) ? new Strike() : null;
				var fonts = _stylesheet.Fonts.Elements<Font>().ToList();
				var fontId = fonts.FindIndex(f => GetElementKey(f) == GetElementKey(font));
				if (fontId < 0)
				{
					AddFont(font);
					fontId = fonts.Count;
				}
				format.FontId = (uint)fontId;
				format.ApplyFont = true;
			});
		}

		public override void SetTextOrientation(object worksheet, string range, int grad)
		{
			if (ParseRange(range, out var colFrom, out var rowFrom, out var colTo, out var rowTo))
				SetTextOrientation(worksheet, rowFrom, GetNumberByColumn(colFrom), rowTo, GetNumberByColumn(colTo), grad);
			else if (ParseCell(range, out colFrom, out rowFrom))
				SetTextOrientation(worksheet, rowFrom, GetNumberByColumn(colFrom), grad);
		}

		public override void SetTextOrientation(object worksheet, int row, int col, int grad)
		{
			SetTextOrientation(worksheet, row, col, row, col, grad);
		}

		/// <summary>
		/// Поворот текста: 0..90 - против часовой стрелки, 255 - вертикальный текст. Отрицательные углы (по часовой
		/// стрелке, как в Interop -90..-1) переводятся в принятые в файле 91..180.
		/// </summary>
		public override void SetTextOrientation(object worksheet, int rowFrom, int colFrom, int rowTo, int colTo, int grad)
		{
			var rotation = (uint)(grad < 0 ? 90 - grad : grad);
			ChangeCellFormats(rowFrom, colFrom, rowTo, colTo, format =>
			{
				if (format.Alignment == null)
					format.Alignment = new Alignment();
				format.Alignment.TextRotation = rotation;
				format.ApplyAlignment = true;
			});
		}

		/// <summary>
		/// Меняет форматы ячеек блока: change применяется к копии текущего формата каждой ячейки, так что форматы,
		/// общие с другими ячейками, не затрагиваются. Уже имеющиеся в книге одинаковые форматы переиспользуются.
		/// </summary>
		private void ChangeCellFormats(int rowFrom, int colFrom, int rowTo, int colTo, Action<CellFormat> change)
		{
			if (rowFrom <= 0 || colFrom <= 0 || rowTo < rowFrom || colTo < colFrom)
				return;
			var newIndexes = new Dictionary<uint, uint>();
			foreach (var cell in GetCellMatrix(colFrom, colTo, rowFrom, rowTo).SelectMany(x => x.Value.Values))
			{
				var oldIndex = cell.StyleIndex?.Value ?? 0U;
				if (!newIndexes.TryGetValue(oldIndex, out var newIndex))
				{
					var format = (CellFormat)GetCellFormat(oldIndex).CloneNode(true);
					change(format);
					var formats = _stylesheet.CellFormats.Elements<CellFormat>().ToList();
					var index = formats.FindIndex(f => GetElementKey(f) == GetElementKey(format));
					if (index < 0)
					{
						AddCellFormat(format);
						index = formats.Count;
					}
					newIndexes[oldIndex] = newIndex = (uint)index;
				}
				cell.StyleIndex = newIndex;
			}
		}

		/// <summary>
		/// Ключ для сравнения элементов стилей по содержимому (имя, атрибуты, дочерние элементы), не зависящий от
		/// префиксов пространств имён и порядка атрибутов
		/// </summary>
		/// <summary>Заливки совпадают, когда совпадает их разметка.</summary>
		private static bool EqualsFill(Fill a, Fill b)
		{
			return GetElementKey(a) == GetElementKey(b);
		}

		private static string GetElementKey(OpenXmlElement element)
		{
			return element.LocalName +
				string.Concat(element.GetAttributes().OrderBy(a => a.LocalName).Select(a => $" {a.LocalName}={a.Value}")) +
				"{" + string.Join(",", element.ChildElements.Select(GetElementKey)) + "}";
		}

		#endregion

		#region Rows & Columns

		/// <summary>
		/// Как в EPPlus, высота (в пунктах) задаётся строке первой ячейки диапазона
		/// </summary>
		public override void SetRowHeight(object worksheet, string range, double height)
		{
			if (ParseRange(range, out var col, out var row, out _, out _) || ParseCell(range, out col, out row))
			{
				GetOrCreateCell(worksheet, col, row, out Cell cell);
				var excelRow = (Row)cell.Parent;
				excelRow.Height = height;
				excelRow.CustomHeight = true;
			}
		}

		public override void SetRowHeight(object worksheet, int row, int col, double height)
		{
			SetRowHeight(worksheet, GetRangeAddress(worksheet, row, col), height);
		}

		/// <summary>
		/// Подбирает высоту строки по тексту ячейки (для диапазона - по суммарной ширине его столбцов), задаёт её
		/// строке и возвращает. minHeight &gt; -1 - нижняя граница высоты.
		/// </summary>
		public override double Height_Cell(object worksheet, string cell, double minHeight = -1)
		{
			if (!ParseRange(cell, out var colFrom, out var row, out var colTo, out _))
			{
				if (!ParseCell(cell, out colFrom, out row))
					return minHeight;
				colTo = colFrom;
			}
			GetOrCreateCell(worksheet, colFrom, row, out Cell excelCell);
			var text = excelCell.CellValue?.Text;
			if (excelCell.DataType?.Value == CellValues.SharedString && int.TryParse(text, out var index))
				text = sharedStringsItems.ElementAtOrDefault(index)?.InnerText;
			if (string.IsNullOrEmpty(text))
				return minHeight;

			var font = GetFont(GetCellFormat(excelCell.StyleIndex?.Value ?? 0U)?.FontId?.Value ?? 0U);
			// Ширина столбцов в символах; у столбцов без описания - ширина листа по умолчанию
			var width = Enumerable.Range(GetNumberByColumn(colFrom), GetNumberByColumn(colTo) - GetNumberByColumn(colFrom) + 1)
				.Sum(n => _sheet.Worksheet.Descendants<Column>().FirstOrDefault(c => c.Min <= n && c.Max >= n)?.Width?.Value
					?? _sheet.Worksheet.SheetFormatProperties?.DefaultColumnWidth?.Value ?? 8.43);
			double height;
			using (var textFont = new System.Drawing.Font(font?.FontName?.Val?.Value ?? "Calibri", (float)(font?.FontSize?.Val?.Value ?? 11)))
			{
				// Символ ширины столбца - около 7 пикселей; пиксели в пункты - * 0.75 (как в AutoFit_MergeCell)
				height = System.Windows.Forms.TextRenderer.MeasureText(text, textFont, new System.Drawing.Size((int)(width * 7), int.MaxValue),
					System.Windows.Forms.TextFormatFlags.WordBreak).Height * 0.75;
			}
			height = minHeight > -1 ? Math.Max(minHeight, height) : height;
			SetRowHeight(worksheet, cell, height);
			return height;
		}

		/// <summary>
		/// Ширина столбца col в символах; row не используется
		/// </summary>
		public override void SetColumnWidth(object worksheet, int row, int col, int width)
		{
			if (col <= 0)
				return;
			var column = GetOrCreateColumn(col);
			column.Width = width;
			column.CustomWidth = true;
		}

		/// <summary>
		/// Описание (Column) одного столбца текущего листа: описание диапазона столбцов разбивается, отсутствующее создаётся
		/// </summary>
		private Column GetOrCreateColumn(int col)
		{
			var columns = _sheet.Worksheet.GetFirstChild<Columns>();
			if (columns == null)
				_sheet.Worksheet.AddChild(columns = new Columns());
			var column = columns.Elements<Column>().FirstOrDefault(c => c.Min <= col && c.Max >= col);
			if (column == null)
				return columns.InsertBefore(new Column { Min = (uint)col, Max = (uint)col }, columns.Elements<Column>().FirstOrDefault(c => c.Min > col));
			if (column.Max > col)
			{
				var right = (Column)column.CloneNode(true);
				right.Min = (uint)col + 1;
				columns.InsertAfter(right, column);
			}
			if (column.Min < col)
			{
				var left = (Column)column.CloneNode(true);
				left.Max = (uint)col - 1;
				columns.InsertBefore(left, column);
			}
			column.Min = (uint)col;
			column.Max = (uint)col;
			return column;
		}

		/// <summary>
		/// Вставляет count копий строк firstRow..secondRow сразу под secondRow (см. CopyExcelRows)
		/// </summary>
		public override void InsertExcelRows(object worksheet, int firstRow, int secondRow, int count = 1)
		{
			CopyExcelRows(worksheet, firstRow, secondRow, count, true);
		}

		/// <summary>
		/// Удаляет столбцы firstCol..lastCol, столбцы правее сдвигаются влево
		/// </summary>
		public override void DeleteExcelColumns(object worksheet, string firstCol, string lastCol)
		{
			int colFrom = GetNumberByColumn(firstCol), colTo = GetNumberByColumn(lastCol);
			if (colFrom <= 0 || colTo < colFrom)
				return;
			DeleteExcelRange(worksheet, $"{firstCol}1:{lastCol}1048576", XlShiftToLeft);

			var columns = _sheet.Worksheet.GetFirstChild<Columns>();
			if (columns == null)
				return;
			var count = colTo - colFrom + 1;
			foreach (var column in columns.Elements<Column>().ToList())
			{
				// Описания удалённых столбцов убираются (или обрезаются), описания правее сдвигаются
				int min = (int)column.Min.Value, max = (int)column.Max.Value;
				int newMin = min > colTo ? min - count : Math.Min(min, colFrom), newMax = max > colTo ? max - count : Math.Min(max, colFrom - 1);
				if (newMax < newMin)
				{
					column.Remove();
					continue;
				}
				column.Min = (uint)newMin;
				column.Max = (uint)newMax;
			}
			if (!columns.HasChildren)
				columns.Remove();
		}

		/// <summary>
		/// Удаляет ячейки диапазона. shift = xlShiftToLeft (-4159) - ячейки правее в тех же строках сдвигаются влево,
		/// иначе (xlShiftUp, -4162) - ячейки ниже в тех же столбцах сдвигаются вверх. Вместе с ячейками сдвигаются
		/// диапазоны общих формул и объединения; формулы, ссылающиеся на сдвинутые ячейки, не меняются.
		/// </summary>
		public override void DeleteExcelRange(object worksheet, string range, int shift)
		{
			if (!ParseRange(range, out var colFromName, out var rowFrom, out var colToName, out var rowTo))
			{
				if (!ParseCell(range, out colFromName, out rowFrom))
					return;
				colToName = colFromName;
				rowTo = rowFrom;
			}
			int colFrom = GetNumberByColumn(colFromName), colTo = GetNumberByColumn(colToName);
			var toLeft = shift == XlShiftToLeft;

			// Новое положение ячейки; null - ячейка попадает в удаляемый диапазон
			(int col, int row)? Move(int col, int row)
			{
				if (toLeft ? row < rowFrom || row > rowTo || col < colFrom : col < colFrom || col > colTo || row < rowFrom)
					return (col, row);
				if (toLeft ? col <= colTo : row <= rowTo)
					return null;
				return toLeft ? (col - (colTo - colFrom + 1), row) : (col, row - (rowTo - rowFrom + 1));
			}

			// Новая граница (начало или конец) отрезка строк/столбцов после удаления отрезка from..to
			int Shrink(int position, int from, int to, bool end)
			{
				return position > to ? position - (to - from + 1) : Math.Min(position, end ? from - 1 : from);
			}

			var moved = new List<(Cell cell, int col, int row)>();
			var targets = new Dictionary<int, HashSet<int>>();
			foreach (var cell in _sheet.Worksheet.Descendants<Cell>().ToList())
			{
				if (!ParseCell(cell.CellReference, out var colName, out var row))
					continue;
				if (cell.CellFormula?.Reference != null &&
					ParseRange(cell.CellFormula.Reference, out var refColFrom, out var refRowFrom, out var refColTo, out var refRowTo) &&
					Move(GetNumberByColumn(refColFrom), refRowFrom) is { } refFrom && Move(GetNumberByColumn(refColTo), refRowTo) is { } refTo)
					cell.CellFormula.Reference = GetRangeAddress(worksheet, refFrom.row, refFrom.col, refTo.row, refTo.col);

				var col = GetNumberByColumn(colName);
				var to = Move(col, row);
				if (to == (col, row))
					continue;
				cell.Remove();
				if (to == null)
					continue;
				moved.Add((cell, to.Value.col, to.Value.row));
				if (!targets.TryGetValue(to.Value.row, out var cols))
					targets[to.Value.row] = cols = new HashSet<int>();
				cols.Add(to.Value.col);
			}
			// Сдвинутые ячейки встают на места, созданные GetCellMatrix в нужном порядке строк и ячеек
			var matrix = GetCellMatrix(targets);
			foreach (var (cell, col, row) in moved)
			{
				var place = matrix[row][col];
				cell.CellReference = GetColumnByNumber(col) + row;
				place.InsertBeforeSelf(cell);
				place.Remove();
			}

			var mergeCells = _sheet.Worksheet.GetFirstChild<MergeCells>();
			if (mergeCells == null)
				return;
			foreach (var merge in mergeCells.Elements<MergeCell>().ToList())
			{
				if (!ParseRange(merge.Reference, out var fromName, out var fromRow, out var toName, out var toRow))
					continue;
				int fromCol = GetNumberByColumn(fromName), toCol = GetNumberByColumn(toName);
				if (toLeft ? fromRow >= rowFrom && toRow <= rowTo : fromCol >= colFrom && toCol <= colTo)
				{
					// Объединение внутри полосы сдвига сжимается на удалённую часть
					if (toLeft)
					{
						fromCol = Shrink(fromCol, colFrom, colTo, false);
						toCol = Shrink(toCol, colFrom, colTo, true);
					}
					else
					{
						fromRow = Shrink(fromRow, rowFrom, rowTo, false);
						toRow = Shrink(toRow, rowFrom, rowTo, true);
					}
				}
				else if (Move(fromCol, fromRow) is { } first && Move(toCol, toRow) is { } last &&
					first.col - fromCol == last.col - toCol && first.row - fromRow == last.row - toRow)
				{
					(fromCol, fromRow, toCol, toRow) = (first.col, first.row, last.col, last.row);
				}
				else
				{
					// Объединение, которое сдвиг разрывает, снимается
					merge.Remove();
					continue;
				}
				if (fromCol > toCol || fromRow > toRow || fromCol == toCol && fromRow == toRow)
					merge.Remove();
				else
					merge.Reference = GetRangeAddress(worksheet, fromRow, fromCol, toRow, toCol);
			}
			if (mergeCells.HasChildren)
				mergeCells.Count = (uint)mergeCells.Elements<MergeCell>().Count();
			else
				mergeCells.Remove();
		}

		#endregion

		#region Copy

		/// <summary>
		/// Копирует блок firstCol firstRow : secondCol secondRow так, что его левый верхний угол встаёт в distCol distRow
		/// </summary>
		public override void CopyExcelRange(object worksheet, string firstCol, int firstRow, string secondCol, int secondRow, string distCol, int distRow)
		{
			int colFrom = GetNumberByColumn(firstCol), colTo = GetNumberByColumn(secondCol);
			if (colFrom > 0 && colTo >= colFrom && firstRow > 0 && secondRow >= firstRow && GetNumberByColumn(distCol) > 0 && distRow > 0)
				CopyCells(_sheet, colFrom, firstRow, colTo, secondRow, GetNumberByColumn(distCol), distRow);
		}

		/// <summary>
		/// Копирует столбцы firstCol..secondCol листа fromWorksheet (ячейки, ширины, объединения) на лист toWorksheet,
		/// начиная со столбца pasteCol
		/// </summary>
		public override void CopyExcelColumnsToAnotherSheet(object fromWorksheet, object toWorksheet, string firstCol, string secondCol, string pasteCol)
		{
			int colFrom = GetNumberByColumn(firstCol), colTo = GetNumberByColumn(secondCol), distCol = GetNumberByColumn(pasteCol);
			var source = GetWorksheetPartByName(_excel, ((Sheet)fromWorksheet).Name);
			var sheets = _excel.WorkbookPart.Workbook.Sheets.Elements<Sheet>().ToList();
			var targetIndex = sheets.FindIndex(s => s.Id.Value == ((Sheet)toWorksheet).Id.Value);
			if (source == null || targetIndex < 0 || colFrom <= 0 || colTo < colFrom || distCol <= 0)
				return;

			// Ячейки пишутся в текущий лист, поэтому на время копирования текущим делается лист-приёмник
			var currentIndex = _sheetPart == null ? -1 : sheets.FindIndex(s => s.Id.Value == _sheetPart.Id.Value);
			GetWorksheet(targetIndex + 1);
			CopyCells(source, colFrom, 1, colTo, 1048576, distCol, 1);
			foreach (var column in source.Worksheet.Descendants<Column>().ToList())
			{
				for (var col = Math.Max((int)column.Min.Value, colFrom); col <= Math.Min((int)column.Max.Value, colTo); col++)
				{
					var place = GetOrCreateColumn(col - colFrom + distCol);
					var copy = (Column)column.CloneNode(true);
					copy.Min = place.Min.Value;
					copy.Max = place.Max.Value;
					place.InsertBeforeSelf(copy);
					place.Remove();
				}
			}
			if (currentIndex >= 0)
				GetWorksheet(currentIndex + 1);
		}

		/// <summary>
		/// Копирует ячейки блока листа source (значения, стили, формулы со сдвигом ссылок) и лежащие в блоке объединения
		/// в текущий лист так, что левый верхний угол блока встаёт в (distCol, distRow). Объединения приёмника,
		/// пересекающие место вставки, снимаются.
		/// </summary>
		private void CopyCells(WorksheetPart source, int colFrom, int rowFrom, int colTo, int rowTo, int distCol, int distRow)
		{
			int colShift = distCol - colFrom, rowShift = distRow - rowFrom;
			var sourceCells = source.Worksheet.Descendants<Cell>().ToList();
			// У зависимых ячеек общей формулы текста нет - он берётся у главной ячейки группы
			var masters = sourceCells.Where(c => c.CellFormula?.SharedIndex != null && !string.IsNullOrEmpty(c.CellFormula.Text))
				.GroupBy(c => c.CellFormula.SharedIndex.Value).ToDictionary(g => g.Key, g => g.First());

			// Копии готовятся до вставки, поэтому пересекающиеся исходный и целевой блоки копируются верно
			var copies = new List<(Cell cell, int col, int row)>();
			var targets = new Dictionary<int, HashSet<int>>();
			foreach (var cell in sourceCells)
			{
				if (!ParseCell(cell.CellReference, out var colName, out var row))
					continue;
				var col = GetNumberByColumn(colName);
				if (col < colFrom || col > colTo || row < rowFrom || row > rowTo)
					continue;
				var copy = (Cell)cell.CloneNode(true);
				if (cell.CellFormula != null)
				{
					var master = string.IsNullOrEmpty(cell.CellFormula.Text) && cell.CellFormula.SharedIndex != null &&
						masters.TryGetValue(cell.CellFormula.SharedIndex.Value, out var sharedMaster) ? sharedMaster : cell;
					ParseCell(master.CellReference, out var masterCol, out var masterRow);
					// Формула переносится обычной (не общей), ссылки сдвигаются на расстояние от главной ячейки
					copy.CellFormula = string.IsNullOrEmpty(master.CellFormula.Text) ? null : new CellFormula(GetUpdatedFormula(master.CellFormula.Text,
						col + colShift - GetNumberByColumn(masterCol), row + rowShift - masterRow));
					copy.CellValue = null;
				}
				copies.Add((copy, col + colShift, row + rowShift));
				if (!targets.TryGetValue(row + rowShift, out var cols))
					targets[row + rowShift] = cols = new HashSet<int>();
				cols.Add(col + colShift);
			}
			var sourceMerges = source.Worksheet.Descendants<MergeCell>().Select(m => m.Reference.Value).ToList();

			var matrix = GetCellMatrix(targets);
			foreach (var (copy, col, row) in copies)
			{
				var place = matrix[row][col];
				copy.CellReference = GetColumnByNumber(col) + row;
				place.InsertBeforeSelf(copy);
				place.Remove();
			}

			var mergeCells = _sheet.Worksheet.GetFirstChild<MergeCells>();
			foreach (var merge in mergeCells?.Elements<MergeCell>().ToList() ?? new List<MergeCell>())
			{
				if (ParseRange(merge.Reference, out var fromName, out var fromRow, out var toName, out var toRow) &&
					GetNumberByColumn(fromName) <= colTo + colShift && GetNumberByColumn(toName) >= colFrom + colShift &&
					fromRow <= rowTo + rowShift && toRow >= rowFrom + rowShift)
					merge.Remove();
			}
			foreach (var reference in sourceMerges)
			{
				if (!ParseRange(reference, out var fromName, out var fromRow, out var toName, out var toRow))
					continue;
				int fromCol = GetNumberByColumn(fromName), toCol = GetNumberByColumn(toName);
				if (fromCol < colFrom || toCol > colTo || fromRow < rowFrom || toRow > rowTo)
					continue;
				if (mergeCells == null)
					_sheet.Worksheet.AddChild(_mergedCells = mergeCells = new MergeCells());
				mergeCells.Append(new MergeCell { Reference = GetRangeAddress(null, fromRow + rowShift, fromCol + colShift, toRow + rowShift, toCol + colShift) });
			}
			if (mergeCells == null)
				return;
			if (mergeCells.HasChildren)
				mergeCells.Count = (uint)mergeCells.Elements<MergeCell>().Count();
			else
				mergeCells.Remove();
		}

		#endregion

		#region Sheet

		/// <summary>
		/// Цвет ярлыка листа
		/// </summary>
		public override void SetSheetColor(object worksheet, Color color)
		{
			var worksheetPart = GetWorksheetPartByName(_excel, ((Sheet)worksheet).Name);
			if (worksheetPart == null)
				return;
			if (worksheetPart.Worksheet.SheetProperties == null)
				worksheetPart.Worksheet.SheetProperties = new SheetProperties();
			worksheetPart.Worksheet.SheetProperties.TabColor = new TabColor { Rgb = GetSpreadsheetColor(color.ToArgb()).Rgb.Value };
		}

		/// <summary>
		/// Удаляет графические объекты листа по номерам (с 1, в порядке их следования на листе) вместе с их диаграммами
		/// </summary>
		public override void RemoveDrawObjectsFromSheet(object worksheet, int[] objectNums)
		{
			var drawingsPart = GetWorksheetPartByName(_excel, ((Sheet)worksheet).Name)?.DrawingsPart;
			if (drawingsPart == null || objectNums == null)
				return;
			var anchors = drawingsPart.WorksheetDrawing.ChildElements
				.Where(e => e is Xdr.TwoCellAnchor || e is Xdr.OneCellAnchor || e is Xdr.AbsoluteAnchor).ToList();
			foreach (var anchor in objectNums.Distinct().Where(n => n > 0 && n <= anchors.Count).Select(n => anchors[n - 1]))
			{
				foreach (var id in anchor.Descendants<C.ChartReference>().Select(r => r.Id.Value).ToList())
					drawingsPart.DeletePart(id);
				anchor.Remove();
			}
		}

		#endregion

		#region Charts

		/// <summary>
		/// Число диаграмм на листе; numChart не используется
		/// </summary>
		public override int GetChartsCount(object worksheet, int numChart)
		{
			return GetWorksheetPartByName(_excel, ((Sheet)worksheet).Name)?.DrawingsPart?.ChartParts.Count() ?? 0;
		}

		/// <summary>
		/// Добавляет в диаграмму numChart (с 0, как Drawings[] в EPPlus) серию со значениями series и подписями xSeries.
		/// Серия копируется с последней серии графика (сохраняя оформление) или, если серий нет, создаётся по типу
		/// графика. Диапазоны без имени листа относятся к листу worksheet.
		/// </summary>
		public override void SetSeries(object worksheet, int numChart, string series, string xSeries)
		{
			var sheet = (Sheet)worksheet;
			var chartPart = GetWorksheetPartByName(_excel, sheet.Name)?.DrawingsPart?.ChartParts.ElementAtOrDefault(numChart);
			var plotArea = chartPart?.ChartSpace.Descendants<C.PlotArea>().FirstOrDefault();
			// Сам график (barChart, pie3DChart, ...) - первый элемент области построения после макета
			var plot = plotArea?.ChildElements.FirstOrDefault(e => !(e is C.Layout)) as OpenXmlCompositeElement;
			if (plot == null || string.IsNullOrEmpty(series))
				return;

			string Formula(string range)
			{
				range = range.TrimStart('=');
				var i = range.LastIndexOf('!');
				var sheetName = i < 0 ? $"'{sheet.Name.Value.Replace("'", "''")}'" : range.Substring(0, i);
				return sheetName + "!" + Regex.Replace(range.Substring(i + 1), @"\$?([A-Za-z]+)\$?(\d+)", "$$$1$$$2");
			}

			var scatter = plot is C.ScatterChart;
			var last = plot.ChildElements.LastOrDefault(e => e.GetFirstChild<C.Order>() != null);
			OpenXmlCompositeElement newSeries;
			if (last != null)
			{
				newSeries = (OpenXmlCompositeElement)last.CloneNode(true);
				newSeries.RemoveAllChildren<C.SeriesText>();
			}
			else
			{
				newSeries = scatter ? new C.ScatterChartSeries()
					: plot is C.BarChart || plot is C.Bar3DChart ? new C.BarChartSeries()
					: plot is C.LineChart || plot is C.Line3DChart ? new C.LineChartSeries()
					: plot is C.AreaChart || plot is C.Area3DChart ? new C.AreaChartSeries()
					: plot is C.PieChart || plot is C.Pie3DChart || plot is C.DoughnutChart || plot is C.OfPieChart ? (OpenXmlCompositeElement)new C.PieChartSeries()
					: null;
				if (newSeries == null)
				{
					Logger.Debug($"CrsOpenXmlExcelHelper.SetSeries - тип графика {plot.LocalName} без серий не поддерживается");
					return;
				}
				newSeries.Append(new C.Index(), new C.Order(), scatter ? new C.XValues() : (OpenXmlElement)new C.CategoryAxisData(),
					scatter ? new C.YValues() : (OpenXmlElement)new C.Values());
			}

			// Номер и порядок серии должны быть уникальны в пределах диаграммы
			var next = plotArea.Descendants<C.Order>().Select(o => o.Parent)
				.SelectMany(s => new[] { s.GetFirstChild<C.Index>()?.Val?.Value ?? 0U, s.GetFirstChild<C.Order>().Val?.Value ?? 0U })
				.Select(v => (int)v).DefaultIfEmpty(-1).Max() + 1;
			newSeries.GetFirstChild<C.Index>().Val = (uint)next;
			newSeries.GetFirstChild<C.Order>().Val = (uint)next;

			var values = newSeries.GetFirstChild<C.Values>() ?? (OpenXmlCompositeElement)newSeries.GetFirstChild<C.YValues>()
				?? newSeries.InsertBefore(scatter ? new C.YValues() : (OpenXmlCompositeElement)new C.Values(),
					newSeries.ChildElements.FirstOrDefault(e => e is C.Shape || e is C.Smooth || e is C.BubbleSize || e.LocalName == "extLst"));
			var categories = newSeries.GetFirstChild<C.CategoryAxisData>() ?? (OpenXmlCompositeElement)newSeries.GetFirstChild<C.XValues>();
			values.RemoveAllChildren();
			values.Append(new C.NumberReference(new C.Formula(Formula(series))));
			if (string.IsNullOrEmpty(xSeries))
				categories?.Remove();
			else
			{
				if (categories == null)
					categories = newSeries.InsertBefore(scatter ? new C.XValues() : (OpenXmlCompositeElement)new C.CategoryAxisData(), values);
				categories.RemoveAllChildren();
				categories.Append(scatter ? new C.NumberReference(new C.Formula(Formula(xSeries))) : (OpenXmlElement)new C.StringReference(new C.Formula(Formula(xSeries))));
			}

			if (last != null)
				last.InsertAfterSelf(newSeries);
			else
			{
				// Серии идут после настроек графика (barDir, grouping, varyColors, scatterStyle)
				var settings = plot.ChildElements.LastOrDefault(e => e is C.BarDirection || e is C.BarGrouping || e is C.Grouping || e is C.VaryColors || e is C.ScatterStyle);
				if (settings != null)
					settings.InsertAfterSelf(newSeries);
				else
					plot.PrependChild(newSeries);
			}
		}

		/// <summary>
		/// Добавляет еще одну строку (dataRange) данных с подписями namesRange в pie3d диаграмму chartName текущего листа.
		/// Данные берутся с листа dataOnSheetNum (с 1), при 0 - с текущего листа.
		/// </summary>
		public override void AddPie3DChartData(string chartName, string dataRange, string namesRange, int dataOnSheetNum = 0)
		{
			if (_sheet == null)
				GetWorksheet(1);
			var dataSheet = dataOnSheetNum > 0 ? _excel.WorkbookPart.Workbook.Sheets.Elements<Sheet>().ElementAtOrDefault(dataOnSheetNum - 1) : _sheetPart;
			if (dataSheet == null || string.IsNullOrEmpty(dataRange))
				return;
			var sheetName = $"'{dataSheet.Name.Value.Replace("'", "''")}'!";
			SetSeries(_sheetPart, GetChartIdByName(chartName) - 1, sheetName + dataRange, string.IsNullOrEmpty(namesRange) ? null : sheetName + namesRange);
		}

		/// <summary>
		/// Удаляет диаграмму chartName с текущего листа
		/// </summary>
		public override void DeleteChart(string chartName)
		{
			if (_sheet == null)
				GetWorksheet(1);
			var anchor = _sheet.DrawingsPart?.WorksheetDrawing.Elements<Xdr.TwoCellAnchor>()
				.FirstOrDefault(a => a.Descendants<Xdr.NonVisualDrawingProperties>().FirstOrDefault()?.Name?.Value == chartName);
			var chartReference = anchor?.Descendants<C.ChartReference>().FirstOrDefault();
			if (chartReference == null)
				return;
			_sheet.DrawingsPart.DeletePart(chartReference.Id.Value);
			anchor.Remove();
		}

		/// <summary>
		/// Перемещает диаграмму chartName текущего листа: from/to - ячейки углов (с 0) и смещения в них (EMU)
		/// </summary>
		public override void SetChartFromTo(string chartName, FromToElement from, FromToElement to)
		{
			if (_sheet == null)
				GetWorksheet(1);
			var anchor = _sheet.DrawingsPart?.WorksheetDrawing.Elements<Xdr.TwoCellAnchor>()
				.FirstOrDefault(a => a.Descendants<Xdr.NonVisualDrawingProperties>().FirstOrDefault()?.Name?.Value == chartName);
			if (anchor == null)
				return;
			anchor.FromMarker = new Xdr.FromMarker(new Xdr.ColumnId(from.Col.ToString()), new Xdr.ColumnOffset(from.ColOffset.ToString()),
				new Xdr.RowId(from.Row.ToString()), new Xdr.RowOffset(from.RowOffset.ToString()));
			anchor.ToMarker = new Xdr.ToMarker(new Xdr.ColumnId(to.Col.ToString()), new Xdr.ColumnOffset(to.ColOffset.ToString()),
				new Xdr.RowId(to.Row.ToString()), new Xdr.RowOffset(to.RowOffset.ToString()));
		}

		public override void SetChartXSeries(object worksheet, int chartNum, string oldValue, string newValue)
		{
			ChangeChartSeries(worksheet, chartNum, oldValue, newValue, true);
		}

		public override void SetChartYSeries(object worksheet, int chartNum, string oldValue, string newValue)
		{
			ChangeChartSeries(worksheet, chartNum, oldValue, newValue, false);
		}

		/// <summary>
		/// В ссылках серий диаграммы chartNum (с 0) заменяет oldValue на newValue: для X - в подписях категорий
		/// (cat/xVal), иначе - в значениях (val/yVal). Кэш данных этих ссылок удаляется, чтобы Excel построил его заново
		/// по ячейкам; при пустом oldValue только сбрасывается кэш.
		/// </summary>
		private void ChangeChartSeries(object worksheet, int chartNum, string oldValue, string newValue, bool xSeries)
		{
			var chartSpace = GetWorksheetPartByName(_excel, ((Sheet)worksheet).Name)?.DrawingsPart?.ChartParts.ElementAtOrDefault(chartNum)?.ChartSpace;
			if (chartSpace == null)
				return;
			var data = xSeries
				? chartSpace.Descendants<C.CategoryAxisData>().Cast<OpenXmlElement>().Concat(chartSpace.Descendants<C.XValues>())
				: chartSpace.Descendants<C.Values>().Cast<OpenXmlElement>().Concat(chartSpace.Descendants<C.YValues>());
			foreach (var element in data.ToList())
			{
				if (!string.IsNullOrEmpty(oldValue))
					foreach (var formula in element.Descendants<C.Formula>())
						formula.Text = formula.Text.Replace(oldValue, newValue ?? "");
				element.Descendants<C.NumberingCache>().Cast<OpenXmlElement>().Concat(element.Descendants<C.StringCache>()).ToList().ForEach(c => c.Remove());
			}
		}

		/// <summary>
		/// Задаёт пределы оси диаграммы chartNum (с 0). axisName: "X" - горизонтальная ось (снизу/сверху), "Y" -
		/// вертикальная, иначе - ось с таким заголовком. Значение null снимает предел (автоматический), дата
		/// переводится в число.
		/// </summary>
		public override void SetChartAxis(object worksheet, int chartNum, string axisName, object minAxisValue, object maxAxisValue)
		{
			var plotArea = GetWorksheetPartByName(_excel, ((Sheet)worksheet).Name)?.DrawingsPart?.ChartParts.ElementAtOrDefault(chartNum)?
				.ChartSpace.Descendants<C.PlotArea>().FirstOrDefault();
			if (plotArea == null || string.IsNullOrEmpty(axisName))
				return;

			double ToDouble(object value) => value is DateTime date ? date.ToOADate() : Convert.ToDouble(value, CultureInfo.InvariantCulture);

			foreach (var axis in plotArea.ChildElements.Where(e => e.GetFirstChild<C.Scaling>() != null))
			{
				var position = axis.GetFirstChild<C.AxisPosition>()?.Val?.Value;
				var horizontal = position == C.AxisPositionValues.Bottom || position == C.AxisPositionValues.Top;
				if (!(string.Equals(axisName, "X", StringComparison.OrdinalIgnoreCase) && horizontal ||
					string.Equals(axisName, "Y", StringComparison.OrdinalIgnoreCase) && !horizontal ||
					axis.GetFirstChild<C.Title>()?.InnerText == axisName))
					continue;
				var scaling = axis.GetFirstChild<C.Scaling>();
				scaling.MinAxisValue = minAxisValue == null ? null : new C.MinAxisValue { Val = ToDouble(minAxisValue) };
				scaling.MaxAxisValue = maxAxisValue == null ? null : new C.MaxAxisValue { Val = ToDouble(maxAxisValue) };
			}
		}

		#endregion
	}
}
