/*
 * Implements the base Excel helper's operations for EPPlus worksheets. Worksheets arrive as
 * dynamic and are cast to ExcelWorksheet where typed members are needed. Merging works in two
 * layers: the column overload clears the cells below the first one and builds an "A1:A3"-style
 * address, then passes it to the range overload, which first lifts any overlapping merges. The
 * row-height helpers estimate text height, either from character count and column width or by
 * measuring with GDI+, and write the result into the row. Most operations swallow exceptions and
 * return silently, while several styling overloads throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using OfficeOpenXml;

namespace crs.reports
{
	/// <summary>
	/// Вспомогательный класс для работы с формами Excel, для прежней библиотеки EPPlus
	/// </summary>
	internal partial class CrsEpPlusExcelHelper : CrsExcelHelperBase
	{

		/// <summary>
		/// Очистка значений и объединение ячеек столбца в диапазоне строк
		/// </summary>
		/// <param name="worksheet"></param>
		/// <param name="col"></param>
		/// <param name="startRow"></param>
		/// <param name="rowCount"></param>
		/// <param name="merge"></param>
		/// <param name="orientation"></param>
		public override void ExcelMerge(dynamic worksheet, string col, int startRow, int rowCount, bool merge, int orientation = 0)
		{
			// A zero count changes nothing; otherwise the merge range would end one row above its
			// start.
			if (rowCount == 0)
			{
				return;
			}

			// The loop starts at 1, so the first cell keeps its value and becomes the merged
			// cell's content. The null cast picks a SetExcelValue overload. Example: col "B",
			// startRow 5, rowCount 3 clears B6 and B7.
			for (var i = 1; i < rowCount; i++)
			{
				SetExcelValue(worksheet, col + (startRow + i), (DateTime?)null);
			}

			// The same example gives "B5:B7", and rowCount 1 gives the single-cell "B5:B5".
			var range = string.Format("{0}{1}:{0}{2}", col, startRow, startRow + rowCount - 1);
			ExcelMerge(worksheet, range, merge, orientation);
		}

		/// <summary>
		/// Объединение ячеек в диапазоне с предварительным снятием пересекающихся объединений
		/// </summary>
		/// <param name="worksheet"></param>
		/// <param name="range"></param>
		/// <param name="merge"></param>
		/// <param name="orientation"></param>
		public override void ExcelMerge(dynamic worksheet, string range, bool merge, int orientation = 0)
		{
			ExcelWorksheet sheet = worksheet;
			try
			{
				// One string can carry several areas separated by ';'. Each area is merged on its
				// own.
				var ranges = range.Split(';');
				// The existing merges are copied once, before any of them is lifted, so unmerging
				// does not alter the list being scanned. Merges created for earlier areas in this
				// same call are not in the copy.
				var merges = sheet.MergedCells.ToArray();
				var listMergesToClean = new List<string>();
				foreach (var itemRange in ranges)
				{
					try
					{
						// startRow and startCol hold the bottom-right corner of the merge to
						// build. They start at the area's own end and can only grow.
						var startRow = sheet.Cells[itemRange].End.Row;
						var startCol = sheet.Cells[itemRange].End.Column;
						listMergesToClean.Clear();

						foreach (var cell in sheet.Cells[itemRange])
						{
							foreach (var itemMerge in merges)
							{
								var itemMergeAddress = new ExcelAddress(itemMerge);
								// A merge overlaps when it contains the top-left of any cell of
								// the area. Example: for area "A1:B2" and existing merge "B2:D3",
								// cell B2 lies inside, so the corner grows to row 3, column 4 and
								// the result is A1:D3. The start is never moved, so a merge
								// reaching above or left of the area is lifted and only its part
								// from the area's start onward is merged again.
								if (cell.Start.Row >= itemMergeAddress.Start.Row && cell.Start.Row <= itemMergeAddress.End.Row &&
								    cell.Start.Column >= itemMergeAddress.Start.Column && cell.Start.Column <= itemMergeAddress.End.Column)
								{
									try
									{
										if (startRow < sheet.Cells[itemMerge].End.Row)
										{
											startRow = sheet.Cells[itemMerge].End.Row;
										}
										if (startCol < sheet.Cells[itemMerge].End.Column)
										{
											startCol = sheet.Cells[itemMerge].End.Column;
										}
										// A merge that contains several cells of the area is added
										// once for each such cell.
										listMergesToClean.Add(itemMerge);
									}
									catch
									{
										// ignored
									}
								}
							}
						}
						if (listMergesToClean.Any())
						{
							// Every overlapping merge is lifted before the new one is set, so the
							// new merge never overlaps an existing one.
							for (var ndx = listMergesToClean.Count() - 1; ndx >= 0; ndx--)
							{
								sheet.Cells[listMergesToClean[ndx]].Merge = false;
							}
						}
						// Passing merge as false clears the expanded rectangle instead. An error
						// in one area is swallowed and the next area is still processed.
						sheet.Cells[sheet.Cells[itemRange].Start.Row, sheet.Cells[itemRange].Start.Column, startRow, startCol].Merge = merge;
					}
					catch
					{
						// ignored
					}
				}
			}
			catch
			{
				// ignored
			}
		}

		public override void ExcelMerge1(dynamic worksheet, string range)
		{
		}

		public override void ExcelMerge1(dynamic worksheet, int rowFrom, int colFrom, int rowTo, int colTo)
		{
		}

		/// <summary>
		/// Авторастягивание строки с объединенными ячейками
		/// </summary>
		/// <param name="worksheet"></param>
		/// <param name="firstCell"></param>
		/// <param name="secondCell"></param>
		/// <param name="minHeight"></param>
		/// <param name="isDynamicColWidth"></param>
		/// <param name="proportionally"></param>
		/// <param name="isApply"></param>
		/// <returns></returns>
		public override double AutoFit_MergeCell(dynamic worksheet, string firstCell, string secondCell, double minHeight = -1, bool isDynamicColWidth = false, double proportionally = -1, bool isApply = true)
		{
			// Only firstCell is read, and its row receives the height.
			ExcelWorksheet sheet = worksheet;
			var tmpMinHeight = minHeight;
			var cell = sheet.Cells[firstCell];

			// An empty cell returns minHeight unchanged, which is -1 when no minimum was given,
			// and no row is touched.
			if (cell.Value == null)
			{
				return tmpMinHeight;
			}
			// The estimate takes how many column widths the text spans, rounds up, halves it, adds
			// one line and multiplies by the font size. Example: size 10, 45 characters, width 20
			// gives ceil(2.25)=3, 3/2=1.5, +1=2.5, so the height is 25.
			tmpMinHeight = cell.Style.Font.Size *
			               (Math.Ceiling(cell.Value.ToString().Length / sheet.Column(cell.Start.Column).Width) / 2 + 1);

			// -1 means no minimum. Any larger minHeight acts as a floor.
			tmpMinHeight = minHeight > -1 ? Math.Max(minHeight, tmpMinHeight) : tmpMinHeight;

			// With isApply false the height is only computed and returned.
			if (isApply)
			{
				sheet.Row(cell.Start.Row).Height = tmpMinHeight;
			}
			return tmpMinHeight;
		}

		/// <summary>
		/// Авторастягивание строки по высоте текста ячейки
		/// </summary>
		/// <param name="worksheet"></param>
		/// <param name="cell"></param>
		/// <param name="minHeight"></param>
		/// <returns></returns>
		public override double Height_Cell(dynamic worksheet, string cell, double minHeight = -1)
		{
			ExcelWorksheet sheet = worksheet;
			// The address may span several columns, and the measuring width scales with their
			// count.
			var oExc_range = sheet.Cells[cell];
			var tmpHeight = minHeight;
			// The small bitmap only supplies a Graphics object with a DPI for MeasureString.
			using (var bmp = new Bitmap(10, 10))
			{
				try
				{
					var g = Graphics.FromImage(bmp);
					var ourFont = new Font("Microsoft Sans Serif", oExc_range.Style.Font.Size);

					var mergeCellsCount = oExc_range.End.Column - oExc_range.Start.Column + 1;
					// Column width is divided by 72, then multiplied by DPI, column count and 4.5
					// to give a pixel width. Example: width 10, DpiY 96, one column gives
					// 10/72*96*4.5 = 60 px.
					var strWitdh = (int)((sheet.Column(oExc_range.Start.Column).Width / 72) * g.DpiY * mergeCellsCount * 4.5);

					// MeasureString wraps the first cell's text to that width and returns pixels,
					// and multiplying by 72/DpiY converts them to points. A null value throws
					// inside the try, so tmpHeight keeps minHeight.
					tmpHeight = g.MeasureString(oExc_range[oExc_range.Start.Address].Value.ToString(), ourFont, strWitdh).Height * 72 / g.DpiY;
				}
				catch
				{
					// ignored
				}
			}

			tmpHeight = minHeight > -1 ? Math.Max(minHeight, tmpHeight) : tmpHeight;
			// The row height is written in every case, even when only minHeight came through.
			sheet.Row(oExc_range.Start.Row).Height = tmpHeight;
			return tmpHeight;
		}

		/// <summary>
		/// Установить стиль для шрифта
		/// </summary>
		/// <param name="worksheet"></param>
		/// <param name="range"></param>
		/// <param name="fontStyle"></param>
		public override void SetFontStyle(dynamic worksheet, string range, FontStyle fontStyle)
		{
			ExcelWorksheet sheet = worksheet;
			var oExcCell = sheet.Cells[range];
			var font = oExcCell.Style.Font;
			// Each flag is set true or false, so styles missing from fontStyle are removed.
			// FontStyle.Regular clears all four.
			font.Bold = fontStyle.HasFlag(FontStyle.Bold);
			font.Italic = fontStyle.HasFlag(FontStyle.Italic);
			font.UnderLine = fontStyle.HasFlag(FontStyle.Underline);
			font.Strike = fontStyle.HasFlag(FontStyle.Strikeout);
		}

		public override void SetActiveSheet(int worksheetNum)
		{
			// не использовать
		}

		/// <summary>
		/// Установка области печати
		/// </summary>
		/// <param name="worksheet"></param>
		/// <param name="pArea"></param>
		public override void SetPrintArea(dynamic worksheet, string pArea)
		{
			try
			{
				// worksheet is dynamic here, so member names resolve at run time. Any failure,
				// such as a bad address, is swallowed.
				worksheet.PrinterSettings.PrintArea.Address = pArea;
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Установка ширины столбца
		/// </summary>
		/// <param name="worksheet"></param>
		/// <param name="row"></param>
		/// <param name="col"></param>
		/// <param name="width"></param>
		public override void SetColumnWidth(dynamic worksheet, int row, int col, int width)
		{
			try
			{
				// Sets the width of the whole column. Errors are swallowed.
				worksheet.Column(col).Width = width;
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Количество графиков на листе
		/// </summary>
		/// <param name="worksheet"></param>
		/// <param name="numChart"></param>
		public override int GetChartsCount(dynamic worksheet, int numChart)
		{
			try
			{
				// Counts every drawing on the sheet. A failing dynamic call returns 0.
				return worksheet.Drawings.Count;
			}
			catch (Exception)
			{
			}

			return 0;
		}

		/// <summary>
		/// Установка свойства data (Series) для графика
		/// </summary>
		/// <param name="worksheet"></param>
		/// <param name="numChart"></param>
		/// <param name="series"></param>
		/// <param name="xSeries"></param>
		public override void SetSeries(dynamic worksheet, int numChart, string series, string xSeries)
		{
			try
			{
				ExcelWorksheet sheet = worksheet;
				// numChart indexes the sheet's drawings. An out-of-range index or a drawing that
				// is not a chart ends with nothing added.
				var oChart = sheet.Drawings[numChart];
				var chart = oChart as OfficeOpenXml.Drawing.Chart.ExcelBarChart;
				if (chart != null)
				{
					// series is the address of the data range and xSeries the address of the X
					// range, both passed to EPPlus as strings. Bar charts are checked first and
					// return at once.
					chart.Series.Add(series, xSeries);
					return;
				}
				// Every chart type matches this base-class test, and each typed Series.Add below is
				// the same base call, so the series is added here once.
				var oChartL = oChart as OfficeOpenXml.Drawing.Chart.ExcelChart;
				if (oChartL != null)
				{
					oChartL.Series.Add(series, xSeries);
					return;
				}
				var oChartB = oChart as OfficeOpenXml.Drawing.Chart.ExcelBubbleChart;
				if (oChartB != null)
				{
					((OfficeOpenXml.Drawing.Chart.ExcelChartSeries)oChartB.Series).Add(series, xSeries);
				}
				var oChartD = oChart as OfficeOpenXml.Drawing.Chart.ExcelDoughnutChart;
				if (oChartD != null)
				{
					oChartD.Series.Add(series, xSeries);
				}
				var oChartL1 = oChart as OfficeOpenXml.Drawing.Chart.ExcelLineChart;
				if (oChartL1 != null)
				{
					oChartL1.Series.Add(series, xSeries);
				}
				var oChartO = oChart as OfficeOpenXml.Drawing.Chart.ExcelOfPieChart;
				if (oChartO != null)
				{
					oChartO.Series.Add(series, xSeries);
				}
				var oChartP = oChart as OfficeOpenXml.Drawing.Chart.ExcelPieChart;
				if (oChartP != null)
				{
					oChartP.Series.Add(series, xSeries);
				}
				var oChartR = oChart as OfficeOpenXml.Drawing.Chart.ExcelRadarChart;
				if (oChartR != null)
				{
					oChartR.Series.Add(series, xSeries);
				}
				var oChartS = oChart as OfficeOpenXml.Drawing.Chart.ExcelScatterChart;
				if (oChartS != null)
				{
					oChartS.Series.Add(series, xSeries);
				}
				var oChartSe = oChart as OfficeOpenXml.Drawing.Chart.ExcelSurfaceChart;
				if (oChartSe != null)
				{
					oChartSe.Series.Add(series, xSeries);
				}
			}
			catch (Exception)
			{
			}
		}

		public override void ExcelDrawShape(dynamic worksheet, int row, int colBegin, int colEnd, int? i, int? colEndOffset1, int? rowBeginOffset, int? rowEndOffset, int? borderColor, int? backColor, int? fontColor, int? patternColor, int? borderThickness, int? fontSize, int? fontColor1, string fontName, string str)
		{
		}

		public override void SetColumnAutoFit(dynamic worksheet, int colFrom, int colTo)
		{
			// This and each member below throw NotSupportedException. Callers of this helper must
			// not use column auto-fit, underline, pattern fill or the combined cell-style setters.
			throw new NotSupportedException();
		}

		public override void SetTextUnderline(dynamic worksheet, string range, bool underline = true)
		{
			throw new NotSupportedException();
		}

		public override void SetTextUnderline(dynamic worksheet, int row, int col, bool underline = true)
		{
			throw new NotSupportedException();
		}

		public override void SetTextUnderline(dynamic worksheet, int rowFrom, int colFrom, int rowTo, int colTo, bool underline = true)
		{
			throw new NotSupportedException();
		}

		public override void SetBackgroundPatternFill(dynamic worksheet, int row, int col,
			PatternTypes patternType = PatternTypes.DntRead, int? patternColor = null)
		{
			throw new NotSupportedException();
		}

		public override void SetBackgroundPatternFill(dynamic worksheet, string range, PatternTypes patternType = PatternTypes.DntRead,
			int? patternColor = null)
		{
			throw new NotSupportedException();
		}

		public override void SetBackgroundPatternFill(dynamic worksheet, int rowFrom, int colFrom, int rowTo, int colTo,
			PatternTypes patternType = PatternTypes.DntRead, int? patternColor = null)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// The three SetCellStyle overloads differ only in how the target cells are addressed, and
		/// all of them throw.
		/// </summary>
		public override void SetCellStyle(dynamic worksheet, string col, int row,
			int? backGroundColor = null, bool? wrapText = null, int? newFontColor = null, string nNewFontType = null,
			double? newFontSize = null, FontStyle[] fontStyle = null, PatternTypes patternType = PatternTypes.DntRead,
			int? patternColor = null, BorderPosition[] borderPositions = null, LineType borderLineType = LineType.Empty, int? borderColor = null)
		{
			throw new NotSupportedException();
		}

		public override void SetCellStyle(dynamic worksheet, string Range, int? backGroundColor = null, bool? wrapText = null,
			int? newFontColor = null, string nNewFontType = null, double? newFontSize = null, FontStyle[] fontStyle = null,
			PatternTypes patternType = PatternTypes.DntRead, int? patternColor = null, BorderPosition[] borderPositions = null, LineType borderLineType = LineType.Empty,
			int? borderColor = null)
		{
			throw new NotSupportedException();
		}

		public override void SetCellStyle(dynamic worksheet, int colFrom, int rowFrom, int colTo, int rowTo,
			int? backGroundColor = null, bool? wrapText = null, int? newFontColor = null, string nNewFontType = null,
			double? newFontSize = null, FontStyle[] fontStyle = null, PatternTypes patternType = PatternTypes.DntRead,
			int? patternColor = null, BorderPosition[] borderPositions = null, LineType borderLineType = LineType.Empty, int? borderColor = null)
		{
			throw new NotSupportedException();
		}
	}
}
