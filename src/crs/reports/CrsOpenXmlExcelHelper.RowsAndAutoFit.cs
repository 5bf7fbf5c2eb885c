/*
 * Builds cell address strings, hides, shows and groups rows, and estimates row heights so cell
 * text fits. The methods act on the instance's _sheet, _sheetData, _mergedCells and _excel fields,
 * and mostly leave the worksheet argument alone. AutoFit_MergeCell finds a cell's width and height
 * from any merge range that holds it, measures the cell's text in the cell's font, and makes the
 * rows taller when the text needs more lines.
 */
#region

using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using LinqToDB.Common;
using Path = System.IO.Path;
using SLBorder = DocumentFormat.OpenXml.Spreadsheet.Border;
using SLFont = DocumentFormat.OpenXml.Spreadsheet.Font;
using SLColor = DocumentFormat.OpenXml.Spreadsheet.Color;
using SLTable = DocumentFormat.OpenXml.Spreadsheet.Table;
using SLCell = DocumentFormat.OpenXml.Spreadsheet.Cell;
using Color = System.Drawing.Color;

#endregion

namespace crs.reports
{
	internal partial class CrsOpenXmlExcelHelper : CrsExcelHelperBase, IDisposable
	{
		#region Methods

		public override void SetExcelFormulaValues(object worksheet, int col1, int row1, int col2, int row2,
			object[,] values)
		{
			// Formula values go down the same path as plain values.
			SetExcelValues(worksheet, col1, row1, col2, row2, values);
		}

		public override string GetRangeAddress(object worksheet, string range)
		{
			// The range string comes back exactly as passed, with no checks.
			return range;
		}

		public override string GetRangeAddress(object worksheet, int row, int col)
		{
			// The column text from GetColumnByNumber is joined directly to the row number, with no
			// separator.
			return string.Format("{0}{1}", GetColumnByNumber(col), row);
		}

		public override string GetRangeAddress(object worksheet, int rowFrom, int colFrom, int rowTo, int colTo)
		{
			// The corners are used in the order given and are never swapped into top-left and
			// bottom-right.
			return string.Format("{0}{1}:{2}{3}", GetColumnByNumber(colFrom), rowFrom, GetColumnByNumber(colTo), rowTo);
		}

		/// <summary>
		/// Rows missing from the sheet are inserted into the sheet data in RowIndex order among the
		/// existing rows.
		/// </summary>
		public override void HideExcelRows(object worksheet, int[] rows, bool hide)
		{
			// An empty array changes nothing.
			if (rows.Any())
			{
				// This list is taken once, before the loop, and is only used to check whether a
				// row already exists.
				List<Row> data = _sheet.Worksheet.Descendants<Row>().ToList();
				foreach (int value in rows)
				{
					UInt32Value number = UInt32Value.FromUInt32((uint) value);
					Row[] rowsExist = data.Where(r => r.RowIndex.Value == number).ToArray();
					if (!rowsExist.Any())
					{
						Row row = new Row {RowIndex = new UInt32Value(number), Hidden = hide};
						// Putting the new row before the first row with a larger index keeps the
						// sheet data rows in ascending RowIndex order.
						Row nextRow = _sheetData.Elements<Row>().FirstOrDefault(r => r.RowIndex.Value > (uint) value);
						if (nextRow != null)
						{
							_sheetData.InsertBefore(row, nextRow);
						}
						else
						{
							_sheetData.Append(row);
						}
					}
					else
					{
						rowsExist.First().Hidden = hide;
					}
				}
			}
		}

		public override void GroupRows(object worksheet, int rowFrom, int rowTo)
		{
			// The range needs a positive start and an end strictly after it, so a single-row range
			// is ignored.
			if (rowFrom > 0 && rowTo > rowFrom)
			{
				// The row just above the range sets the nesting depth: if it is at outline level
				// 2, the new group gets level 3; if it has no level, the group gets level 1. An
				// upper row at level 8 or more makes the method return without changes.
				Row upperRow = _sheet.Worksheet.Descendants<Row>().FirstOrDefault(r => (r.RowIndex.Value) == (rowFrom - 1));
				int level = 1;
				if (upperRow != null && upperRow.OutlineLevel != null)
				{
					if (upperRow.OutlineLevel.Value < 8)
					{
						level = Convert.ToInt32(upperRow.OutlineLevel.Value) + 1;
					}
					else
					{
						return;
					}
				}

				IEnumerable<Row> rows = _sheet.Worksheet.Descendants<Row>().Where(r => (r.RowIndex.Value) >= rowFrom && (r.RowIndex) <= rowTo);
				Row nextRow = _sheet.Worksheet.Descendants<Row>().FirstOrDefault(r => r.RowIndex.Value == (rowTo + 1));

				// If the row after the range has no Row element, nothing is changed, not even the
				// outline levels.
				if (rows.Any() && nextRow != null)
				{
					foreach (Row row in rows)
					{
						row.OutlineLevel = new ByteValue(Convert.ToByte(level));
						// The rows are hidden and the following row is marked Collapsed, so the
						// group opens collapsed.
						row.Hidden = true;
					}

					nextRow.Collapsed = true;
				}
			}
		}

		public override void HideExcelRows(object worksheet, int startRow, int endRow, bool hide)
		{
			// Only rows that already exist are touched; unlike the array overload, missing rows
			// are not created.
			IEnumerable<Row> rows = _sheet.Worksheet.Descendants<Row>()
				.Where(r => (r.RowIndex.Value) >= startRow && (r.RowIndex.Value) <= endRow);
			if (rows.Any())
			{
				foreach (Row row in rows)
				{
					row.Hidden = hide;
				}
			}
		}

		/// <summary>
		/// Every path returns 0, and the only effect is a change to row heights.
		/// </summary>
		public override double AutoFit_MergeCell(object worksheet,
			string firstCell, string secondCell,
			double minHeight = -1, bool isDynamicColWidth = false, double proportionally = -1,
			bool isApply = true)
		{
			int rowFrom;

			string colFrom;

			string colTo;

			int rowTo;

			List<string> mergeCells = new List<string>();

			// A range is expanded one column at a time into single cell addresses; for example,
			// A1:B2 becomes A1, A2, B1, B2. Input that is neither a range nor a cell does nothing.
			if (ParseRange(firstCell, out colFrom, out rowFrom, out colTo, out rowTo))
			{
				for (int c = GetNumberByColumn(colFrom); c <= GetNumberByColumn(colTo); c++)
				{
					for (int r = rowFrom; r <= rowTo; r++)
					{
						mergeCells.Add(GetColumnByNumber(c) + r);
					}
				}
			}
			else if (ParseCell(firstCell, out colFrom, out rowFrom))
			{
				mergeCells.Add(firstCell);
			}

			if (mergeCells.Any())
			{
				// Column widths are read only from the first Columns element.
				Columns columns = _sheet.Worksheet.Descendants<Columns>().FirstOrDefault();

				foreach (string mergeCell in mergeCells)
				{
					if (ParseCell(mergeCell, out colFrom, out rowFrom))
					{
						double totalWidth = 0;

						double totalHeight = 0;

						double defaultHeight = 0;

						SheetFormatProperties sheetFormatProperties =
							_sheet.Worksheet.Descendants<SheetFormatProperties>().FirstOrDefault();

						if (sheetFormatProperties?.DefaultRowHeight != null)
						{
							defaultHeight = sheetFormatProperties.DefaultRowHeight.Value;
						}

						List<Row> rows = new List<Row>();

						bool isMerged = false;

						if (_mergedCells != null)
						{
							// The first merge range that holds the cell is used: its rows are
							// gathered, and every Column entry whose Min..Max covers each of its
							// columns adds to the width.
							foreach (MergeCell mergeCell1 in _mergedCells.Descendants<MergeCell>())
							{
								if (CheckCellInRange(mergeCell1.Reference.Value, colFrom, rowFrom) ==
								    CellInRange.Inrange)
								{
									int mergeRowFrom;

									int mergeRowTo;

									string mergeColFrom;

									string mergeColTo;

									if (ParseRange(mergeCell1.Reference.Value, out mergeColFrom, out mergeRowFrom, out mergeColTo,
										out mergeRowTo))
									{
										rows.AddRange(_sheet.Worksheet.Descendants<Row>().Where(f =>
											(f.RowIndex >= mergeRowFrom) && (f.RowIndex <= mergeRowTo)));

										if (columns != null)
										{
											int c = GetNumberByColumn(mergeColFrom);

											// For example, a merge B2:C3 with B at width 10 and C
											// at width 15 gives totalWidth 25 and rows 2 and 3.
											while (c <= GetNumberByColumn(mergeColTo))
											{
												totalWidth = totalWidth + columns
													             .Descendants<Column>().Where(
														             f => c >= f.Min && (c <= f.Max))
													             .Sum(f => f.Width?.Value ?? 0);

												c = c + 1;
											}
										}

										isMerged = true;

										break;
									}
								}
							}
						}

						// A cell that is not merged uses only its own row and its own column
						// width.
						if (!isMerged)
						{
							rows.AddRange(
								_sheet.Worksheet.Descendants<Row>()
									.Where(f => (f.RowIndex) == rowFrom));

							if (columns != null)
							{
								totalWidth = totalWidth + columns.Descendants<Column>().Where(
										             f => GetNumberByColumn(colFrom) >= f.Min &&
										                  GetNumberByColumn(colFrom) <= f.Max)
									             .Sum(f => f.Width?.Value ?? 0);
							}
						}

						foreach (Row row in rows)
						{
							// A row with no explicit height counts as the sheet default height, or
							// as nothing when that default is not positive.
							if (row.Height != null)
							{
								totalHeight = totalHeight + row.Height.Value;
							}
							else if (defaultHeight > 0)
							{
								totalHeight = totalHeight + defaultHeight;
							}
						}

						string cellValue = "";

						SLFont font = new SLFont();

						// A cell without a style index stops the method early, before the
						// measuring step below.
						if (GetOrCreateCell(worksheet, colFrom, rowFrom, out SLCell cell, false))
						{
							if (cell.StyleIndex != null)
							{
								// For a shared string, CellValue holds an index into the shared
								// string table; rich text items are rebuilt by joining the text of
								// their runs. Empty text returns early and leaves the heights
								// unchanged.
								if (cell.DataType != null && cell.DataType == CellValues.SharedString)
								{
									SharedStringTablePart stringTable =
										_excel.WorkbookPart.GetPartsOfType<SharedStringTablePart>().FirstOrDefault();

									if (stringTable != null)
									{
										IEnumerable<SharedStringItem> rstTypes = stringTable.SharedStringTable.Elements<SharedStringItem>();

										if (int.TryParse(cell.CellValue.Text, out int getint))
										{
											SharedStringItem sharedItem = rstTypes.ToList().ElementAt(getint);

											if (sharedItem != null)
											{
												if (sharedItem.Text != null)
												{
													cellValue = sharedItem.Text.Text;
												}
												else
												{
													cellValue = string.Join("",
														sharedItem.Descendants<Run>()
															.Select(f => f.Text != null ? f.Text.Text : ""));
												}

												if (string.IsNullOrEmpty(cellValue))
												{
													return 0;
												}
											}
											else
											{
												return 0;
											}
										}
										else
										{
											return 0;
										}
									}
									else
									{
										return 0;
									}
								}
								else if (cell.CellValue != null)
								{
									cellValue = cell.CellValue.Text;
								}

								Stylesheet stylesheetPart = _excel.WorkbookPart.WorkbookStylesPart.Stylesheet;

								// StyleIndex selects the CellFormat, and its FontId selects the
								// Font whose name and size are used to measure the text.
								CellFormat cellFormat =
									(CellFormat) stylesheetPart.CellFormats.ElementAt((int) cell.StyleIndex.Value);

								if (cellFormat.FontId != null)
								{
									font =
										(SLFont) stylesheetPart.Fonts.ElementAt((int) (cellFormat.FontId.Value));

									if (font == null)
									{
										return 0;
									}
								}
								else
								{
									return 0;
								}
							}
							else
							{
								return 0;
							}
						}
						else
						{
							return 0;
						}

						System.Drawing.Font textFont =
							new System.Drawing.Font(font.FontName.Val.Value, (float) font.FontSize.Val.Value);

						// TextRenderer measures the text as a single line, in pixels.
						Size textSize = TextRenderer.MeasureText(cellValue, textFont);

						// Pixels are turned into column-width units, and 0.2 is added before
						// rounding to two places. For example, 70 px gives (10*256 − 18.29)/256 ≈
						// 9.93, and 9.93 + 0.2 rounds to 10.13.
						double suitableWidth = (textSize.Width / 7d * 256 - 18.285714285714285d) / 256;

						suitableWidth = (double) decimal.Round((decimal) suitableWidth + 0.2m, 2);

						if (totalWidth > 0)
						{
							// The line count is the ceiling of text width over cell width; for
							// example, 10.13 / 4 = 2.53 gives 3 lines, and a text height of 15
							// makes the height 45. With no known width, no height is set.
							double height = ((int) Math.Truncate(suitableWidth / totalWidth) +
							                 (suitableWidth % totalWidth > 0 ? 1 : 0)) * textSize.Height;

							// Heights are only raised, or set when the rows had no height. The new
							// height is split evenly over the rows, rounded, then scaled by 0.75;
							// for example, 45 over 2 rows gives 22.5 * 0.75 = 16.875.
							if (height > totalHeight || totalHeight <= 0)
							{
								foreach (Row row in rows)
								{
									row.Height = Math.Round(height / rows.Count, 2) * 0.75;
								}
							}
						}
					}
				}
			}

			return 0;
		}

		public override void SetCharactersColor(object worksheet, string cell, int charFrom, int count,
			Color color)
		{
			if (ParseCell(cell, out string column, out int row))
			{
				// The column letters are turned into a number, and the call goes to the overload
				// that takes row and column numbers.
				SetCharactersColor(worksheet, row, GetNumberByColumn(column), charFrom, count, color);
			}
		}

		#endregion
	}
}
