/*
 * Reads cell values, hides or shows worksheet columns and retitles charts in the worksheet held in
 * _sheet. HideExcelColumns keeps one Column range per changed column by splitting wider ranges
 * around it. ChangeChartName loads the first worksheet when none is selected, then relies on
 * GetChartIdByName to turn a drawing's name into a 1-based position in DrawingsPart.ChartParts.
 * That position is used right away with ElementAt, so both methods must see the same ChartParts
 * order.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml.Drawing.Charts;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using LinqToDB.Common;
using Chart = DocumentFormat.OpenXml.Drawing.Charts.Chart;
using Title = DocumentFormat.OpenXml.Drawing.Charts.Title;
using Run = DocumentFormat.OpenXml.Drawing.Run;
using RunProperties = DocumentFormat.OpenXml.Drawing.RunProperties;
using Text = DocumentFormat.OpenXml.Drawing.Text;
using TwoCellAnchor = DocumentFormat.OpenXml.Drawing.Spreadsheet.TwoCellAnchor;
using NonVisualDrawingProperties = DocumentFormat.OpenXml.Drawing.Spreadsheet.NonVisualDrawingProperties;

namespace crs.reports
{
	internal partial class CrsOpenXmlExcelHelper : CrsExcelHelperBase,IDisposable
	{
		public override object GetExcelValue(object worksheet, string range)
		{
			var cellReference = "";
			var rowIndex = 0;
			// Gives the CellValue, which holds the computed result when the cell has a formula.
			// Gives null when the cell is not found. The cell is looked up but never
			// created.
			if (ParseCell(range,out cellReference,out rowIndex))
			{
				Cell cell;
				if (GetOrCreateCell(worksheet, cellReference, rowIndex, out cell, false))
				{
					return cell.CellValue;
				}
			}
			return null;
		}

		public override object GetExcelValue(object worksheet, int row, int col)
		{
			// Builds an A1-style reference by joining the column text from GetColumnByNumber with
			// the row number, then reuses the string overload.
			return GetExcelValue(worksheet, GetColumnByNumber(col) + row);

		}

		public override double GetRowHeight(object worksheet, string range)
		{
			return 0;
		}

		public override double GetRowHeight(object worksheet, int row, int col)
		{
			return GetRowHeight(worksheet, GetColumnByNumber(col) + row);
		}

		public override void HideExcelColumns(object worksheet, string[] cols, bool hide)
		{
			// Works on _sheet, not on the worksheet argument, and looks only at the first Columns
			// element.
			var columns = _sheet.Worksheet.Descendants<Columns>().FirstOrDefault();
			if (columns == null)
			{
				// With no Columns element, each named column gets its own one-column range: width
				// 0 when hidden, 10 otherwise.
				columns = new Columns();
				foreach (var s in cols.Where(f => !string.IsNullOrEmpty(f)))
				{
					var colNum = GetNumberByColumn(s);
					columns.AppendChild(new Column()
					{
						Max = (UInt32Value) (uint) colNum,
						Min = (UInt32Value) (uint) colNum,
						Width = (hide) ? 0 : 10,
						Hidden = hide
					});
				}
				// SpreadsheetML requires cols to come before sheetData, so the new element is
				// inserted ahead of it.
				_sheet.Worksheet.InsertBefore(columns, _sheet.Worksheet.GetFirstChild<SheetData>());
				return;
			}
			foreach (var s in cols.Where(f => !string.IsNullOrEmpty(f)))
			{
				var colNum = GetNumberByColumn(s);
				// Finds the Column range that covers colNum. Columns already in the asked state are
				// left alone, so hide=false shows a hidden column again.
				var col = columns.Descendants<Column>().FirstOrDefault(f => colNum >= f.Min && colNum <= f.Max);
				// A column that no existing range covers is left unchanged in this branch.
				if (col != null && (col.Hidden == null || (bool) col.Hidden != hide))
				{
					if (col.Min == col.Max) col.Hidden = hide;
					else
					{
						// Example: range 2..6 with colNum 4 becomes 2..3, then 4..4 in the new
						// state, then 5..6. With colNum 6 there is no tail range. With colNum 2
						// the head becomes 2..1 and is removed.
						var max = col.Max;
						// When colNum equals Min, this leaves Max = Min - 1 until the range is removed
						// below.
						col.Max = (UInt32) (colNum - 1);
						// A deep clone keeps the range's width and other attributes on the single
						// column.
						var c = (Column) col.CloneNode(true);
						c.Min = (UInt32) colNum;
						c.Max = (UInt32) colNum;
						c.Hidden = hide;
						columns.InsertAfter(c, col);
						if (colNum < max)
						{
							// Cloned from the shortened head, so the tail keeps the old hidden
							// state; only its bounds are reset.
							var c2 = (Column) col.CloneNode(true);
							c2.Min = (UInt32) (colNum + 1);
							c2.Max = (UInt32) (max);
							columns.InsertAfter(c2, c);
						}
						// The range emptied by colNum equal to Min goes, so no range ends before it
						// starts.
						if (col.Max < col.Min) col.Remove();
					}					
				}
			}
		}
		public override void ChangeChartName(string chartName,string titleNewText,int? textSize = null, bool? bold = null, bool? italic = null, XMLUnderlines underline = XMLUnderlines.None )
		{
			if (_sheet == null) GetWorksheet(1);
			// A null title becomes a single space so that a Text element is still written.
			if(titleNewText == null)
				titleNewText = " ";
			// chartId is -1 when no chart has that name; the count check keeps ElementAt within
			// range.
			var chartId = GetChartIdByName(chartName);
			if (chartId > 0 && _sheet.DrawingsPart != null && _sheet.DrawingsPart.ChartParts.Any() &&
				_sheet.DrawingsPart.ChartParts.Count() >= chartId)
			{
				var c = _sheet.DrawingsPart.ChartParts.ElementAt(chartId - 1).ChartSpace.Descendants<Chart>().FirstOrDefault(); //выбирается график
				if (c != null)
				{
					var title = c.Descendants<Title>().FirstOrDefault();
					// Clears the auto-title-deleted flag so that the title is shown.
					c.AutoTitleDeleted.Val = false;
					if (title == null) title = c.PrependChild(new Title());
					if (title.ChartText == null) title.ChartText = new ChartText();
					if (title.ChartText.RichText == null) title.ChartText.RichText = new RichText()
					{
						BodyProperties = new BodyProperties(),
						ListStyle = new ListStyle()
					};
					var paragraphs = title.ChartText.RichText.Descendants<Paragraph>();
					var paragraph = paragraphs.FirstOrDefault();
					// Descendants is evaluated again on each pass, so the loop stops once one
					// paragraph is left. Later runs are trimmed the same way, leaving one run of
					// text.
					while (paragraphs.Count() > 1)
					{
						paragraphs.Last().Remove();
					}
					if (paragraph == null) paragraph = title.ChartText.RichText.AppendChild(new Paragraph());

					var runs = paragraph.Descendants<Run>();
					while (runs.Count() > 1)
					{
						runs.Last().Remove();
					}
					var run = runs.FirstOrDefault();
					if (run == null)
					{
						// FontSize is stored in hundredths of a point, so a textSize of 12 is
						// written as 1200.
						run = new Run()
						{
							RunProperties = new RunProperties()
							{
								Language = "ru-RU",
								FontSize = textSize != null ? (textSize.Value*100) : (int?) null,
								Bold = bold,
								Italic = italic,
								Underline = (TextUnderlineValues) underline
							},
							Text = new Text(titleNewText)
						};
						paragraph.AppendChild(run);
					}
					// For an existing run, only the options passed in are changed; underline None
					// keeps the current underline.
					if (run.RunProperties == null) run.RunProperties = new RunProperties();
					if (textSize != null) run.RunProperties.FontSize = ((int?) (textSize.Value*100));
					if (bold != null) run.RunProperties.Bold = ((bool) bold);
					if (italic != null) run.RunProperties.Italic = ((bool) italic);
					if (underline != XMLUnderlines.None) run.RunProperties.Underline = (TextUnderlineValues) underline;
					
					run.Text = new Text(titleNewText);
				}
			}
		}

		/// <summary>
		/// Получить ИД графика по названию
		/// </summary>
		/// <param name="chartName"></param>
		/// <returns></returns>
		private int GetChartIdByName(string chartName)
		{
			if (_sheet.DrawingsPart != null && _sheet.DrawingsPart.ChartParts.Any())
			{
				var chartsAnchors = _sheet.DrawingsPart.WorksheetDrawing.Descendants<TwoCellAnchor>();
				//выбираю нужный свойство по атрибуту имя
				if (chartsAnchors.Any())
				{
					// Matches on the first NonVisualDrawingProperties Name in each anchor. When
					// names repeat, the first anchor wins.
					var current =
						chartsAnchors.FirstOrDefault(
							f =>
								f.Descendants<NonVisualDrawingProperties>().Any() &&
								(string) f.Descendants<NonVisualDrawingProperties>().First().Name == chartName);
					var charts = _sheet.DrawingsPart.ChartParts; 
					if (current != null)
					{
						var nonVisualDrawingProperties = current.Descendants<NonVisualDrawingProperties>().First();
						var cr = current.Descendants<ChartReference>().FirstOrDefault();
						if (cr != null)
						{
							// Resolves the anchor's relationship id to its part. Its position in
							// ChartParts, counted from 1, is what ChangeChartName passes to
							// ElementAt(chartId - 1).
							OpenXmlPart part = _sheet.DrawingsPart.GetPartById(cr.Id);
							if (part is ChartPart)
							{
								return _sheet.DrawingsPart.ChartParts.ToList().IndexOf(part as ChartPart) + 1;
							}
						}
					}
				}
			}
			// Every failed lookup ends here, and ChangeChartName treats -1 as no chart.
			Logger.Debug("ExcelDocumentHelper.GetChartIndexByName - Нет графика стаким именем!");
			return -1;
		}
	}
}
