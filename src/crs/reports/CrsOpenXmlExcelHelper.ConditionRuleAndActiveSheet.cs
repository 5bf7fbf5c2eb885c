/*
 * Adds conditional formatting rules to the current sheet and switches the workbook's active tab.
 * Both methods edit the Open XML worksheet and stylesheet in place through the shared _sheet,
 * _stylesheet and _excel fields. SetConditionRule finds or creates a rule with its formula and
 * attaches the given cell references. It then finds or adds a differential format (dxf) for the
 * rule's colours and points the rule at it by index. SetActiveSheet clears the tab selection on
 * every worksheet and records the chosen sheet in the workbook view.
 */
using System;
using System.IO.Compression;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using LinqToDB;
using LinqToDB.Common;

namespace crs.reports
{
	/// <summary>
	/// Helper для работы с excel файлами
	/// </summary>
	partial class CrsOpenXmlExcelHelper : CrsExcelHelperBase, IDisposable
	{
		#region Public methods

		public override void SetConditionRule(object worksheet, string[] ranges, string condition, ConditionTypes type = ConditionTypes.Expression, PatternTypes patternType = PatternTypes.None, int? textColor = null, int? backGroundColor = null, int? patternColor = null)
		{
			// Nothing is changed when there are no ranges or the condition is empty.
			if (ranges.Any() && !string.IsNullOrEmpty(condition))
			{
				ConditionalFormatting conditionalFormat;
				// An existing rule whose whole outer XML equals the condition string is reused,
				// together with its parent block; otherwise a new rule is built below.
				var surroundingRule = _sheet.Worksheet.Descendants<ConditionalFormattingRule>().FirstOrDefault(a => a.OuterXml == condition);
				var priority = new Int32Value(0);
				var rules = _sheet.Worksheet.Descendants<ConditionalFormattingRule>().ToArray();
				if (rules.Any())
				{
					// A new rule gets the highest existing priority plus one, e.g. priorities 1
					// and 4 give 5; with no rules the priority stays 0.
					priority = new Int32Value(rules.Select(a => a.Priority).Max() + 1);
				}
				if (surroundingRule != null)
				{
					conditionalFormat = (ConditionalFormatting)surroundingRule.Parent;
				}
				else
				{
					conditionalFormat = new ConditionalFormatting { SequenceOfReferences = new ListValue<StringValue>() };
					surroundingRule = new ConditionalFormattingRule
					{
						Type = (ConditionalFormatValues)type,
						Priority = priority
					};
					conditionalFormat.AppendChild(surroundingRule);
					surroundingRule.AppendChild(new Formula(condition));
					// The new block goes after the last existing conditional formatting, else
					// after the table parts, then the merged cells, then the sheet data; if none
					// of these exists it is not inserted.
					var lastFormat = _sheet.Worksheet.Descendants<ConditionalFormatting>().LastOrDefault();
					if (lastFormat != null)
						_sheet.Worksheet.InsertAfter(conditionalFormat, lastFormat);
					else
					{
						var table = _sheet.Worksheet.Descendants<TableParts>().FirstOrDefault();
						if (table != null)
							table.InsertAfterSelf(conditionalFormat);
						else
						{
							var mergeCells = _sheet.Worksheet.Descendants<MergeCells>().FirstOrDefault();
							if (mergeCells != null)
								mergeCells.InsertAfterSelf(conditionalFormat);
							else
							{
								var sheetData = _sheet.Worksheet.Descendants<SheetData>().FirstOrDefault();
								if (sheetData != null)
									sheetData.InsertAfterSelf(conditionalFormat);
							}
						}
					}
				}

				foreach (var range in ranges)
				{
					// Only strings that parse as a range or a single cell are added; any others
					// are skipped without error.
					if (ParseRange(range, out _, out _, out _, out _) || ParseCell(range, out _, out _))
					{
						conditionalFormat.SequenceOfReferences.Items.Add(range);
					}
				}
				// The dxf is only touched when a text or background colour is given; a pattern
				// colour or pattern type alone changes nothing.
				if (textColor.HasValue || backGroundColor.HasValue)
				{
					var fills = _stylesheet.DifferentialFormats.Descendants<Fill>();
					Fill newFill;
					if (surroundingRule.FormatId == null)
					{
						newFill = new Fill
						{
							PatternFill = new PatternFill
							{
								ForegroundColor = !patternColor.HasValue ? null : new ForegroundColor
								{
									Rgb = GetColorHex(patternColor.Value)
								}
							}
						};
					}
					else
					{
						// A rule that already has a format starts from a deep copy of that dxf's
						// fill, so the original entry is left unchanged.
						newFill = (Fill)((DifferentialFormat)_stylesheet.DifferentialFormats.ElementAt((int)surroundingRule.FormatId.Value)).Fill.CloneNode(true);
					}
					if (backGroundColor.HasValue)
					{
						var color = System.Drawing.Color.FromArgb(backGroundColor.Value);
						// Gives AARRGGBB, e.g. 0xFF0000FF becomes FF0000FF.
						var hex = $"{color.A:X2}{color.R:X2}{color.G:X2}{color.B:X2}";
						newFill.PatternFill.BackgroundColor = new BackgroundColor { Rgb = hex };
					}
					if (patternType > PatternTypes.None)
					{
						newFill.PatternFill.PatternType = (PatternValues)patternType;
					}
					// The text colour is ARGB hex, as the background's above.
					var fontColor = textColor.HasValue ? $"{textColor.Value:X8}" : null;
					// An identical fill with the same text colour is reused so that repeated calls
					// do not grow the dxfs list.
					var matchingFill = fills.FirstOrDefault(a => EqualsFill(a, newFill) && ((DifferentialFormat)a.Parent).Font?.Color?.Rgb?.Value == fontColor);
					if (matchingFill == null)
					{
						_stylesheet.DifferentialFormats.Append(new DifferentialFormat { Font = fontColor == null ? null : new Font(new Color { Rgb = fontColor }), Fill = newFill });
						// The count attribute is set to the number of fills in the dxf list.
						_stylesheet.DifferentialFormats.Count = (uint)_stylesheet.DifferentialFormats.Descendants<Fill>().Count();
					}
					else
					{
						newFill = matchingFill;
					}
					// FormatId is the zero-based position of the fill's dxf among the list's
					// children.
					surroundingRule.FormatId = Convert.ToUInt32(_stylesheet.DifferentialFormats.ToList().IndexOf(newFill.Parent));
				}
			}
		}

		public override void SetActiveSheet(int worksheetNum)
		{
			// worksheetNum is 1-based; a number out of range is logged and ignored.
			if (worksheetNum <= 0 || worksheetNum > _excel.WorkbookPart.WorksheetParts.Count())
			{
				Logger.Error($"В книге отсутствует лист с таким номером ({worksheetNum})!");
				return;
			}

			GetWorksheet(worksheetNum);
			if (_sheet.Worksheet.SheetViews == null)
			{
				_sheet.Worksheet.SheetViews = new SheetViews();
			}
			// Clears the selected flag on the first view of every worksheet, so no earlier
			// selection remains.
			foreach (var w in _excel.WorkbookPart.WorksheetParts)
			{
				if (w.Worksheet.SheetViews != null)
				{
					var sheetViews = w.Worksheet.SheetViews.Descendants<SheetView>().ToArray();
					if (sheetViews.Any())
						sheetViews.First().TabSelected = null;
				}
			}
			if (_excel.WorkbookPart.Workbook.BookViews == null)
			{
				_excel.WorkbookPart.Workbook.BookViews = new BookViews();
			}
			var workbookViews = _excel.WorkbookPart.Workbook.BookViews.Descendants<WorkbookView>();
			WorkbookView workbookView;
			if (!workbookViews.Any())
				workbookView = _excel.WorkbookPart.Workbook.BookViews.AppendChild(new WorkbookView());
			else
				workbookView = workbookViews.First();
			// ActiveTab is zero-based, so sheet 3 gives 2; for sheet 1 the attribute is removed,
			// since its absence means the first tab.
			if (worksheetNum == 1)
				workbookView.ActiveTab = null;
			else
			{
				workbookView.ActiveTab = (uint)(worksheetNum - 1);
				// A view with workbook view id 0 is added when the sheet has none, so the selected
				// flag has a view to go on.
				if (_sheet.Worksheet.SheetViews.Descendants<SheetView>().FirstOrDefault() == null)
					_sheet.Worksheet.SheetViews.Append(new SheetView { WorkbookViewId = 0U });
				_sheet.Worksheet.SheetViews.Descendants<SheetView>().First().TabSelected = new BooleanValue(true);
			}
		}

		#endregion
	}
}
