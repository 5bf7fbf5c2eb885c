using System;
using System.Drawing;
using System.Linq;
using OfficeOpenXml;
using OfficeOpenXml.Drawing.Chart;
using OfficeOpenXml.Style;

namespace crs.reports
{
	internal partial class CrsEpPlusExcelHelper : CrsExcelHelperBase
	{
		/// <summary>
		/// The int is packed ARGB, as in the other int colour overloads here and in the Open XML
		/// helper.
		/// </summary>
		public override void SetBackgroundColor(object worksheet, string range, int index)
		{
			SetBackgroundColor(worksheet, range, Color.FromArgb(index));
		}

		public override void SetBackgroundColor(object worksheet, int row, int col, int index)
		{
			SetBackgroundColor(worksheet, row, col, Color.FromArgb(index));
		}

		/// <summary>
		/// Same as GroupRows: every column ends one outline level deeper than the deepest column in
		/// the range.
		/// </summary>
		public override void GroupColumns(object worksheet, int columnFrom, int columnTo)
		{
			var sheet = (ExcelWorksheet)worksheet;
			var level = 0;
			for (var i = columnFrom; i <= columnTo; i++)
				level = Math.Max(level, sheet.Column(i).OutlineLevel);
			for (var i = columnFrom; i <= columnTo; i++)
				sheet.Column(i).OutlineLevel = level + 1;
		}

		/// <summary>
		/// Written like a formula block, as in the Open XML helper: text starting with "=" becomes
		/// a formula.
		/// </summary>
		public override void SetExcelValues(object worksheet, string range, object[,] values)
		{
			SetExcelFormulaValues(worksheet, range, values);
		}

		/// <summary>
		/// Colours the tab of the last sheet in the workbook; the worksheet argument is not used,
		/// as in the Open XML helper. hexColor is RRGGBB, with or without '#'.
		/// </summary>
		public override void SetLastSheetTabColor(object worksheet, string hexColor)
		{
			SetSheetColor(_workbook.Worksheets.Last(), ColorTranslator.FromHtml("#" + hexColor.TrimStart('#')));
		}

		/// <summary>
		/// Splits the cell text into rich-text runs and underlines (or not) the count characters
		/// from charFrom. EPPlus turns a plain cell into one run styled like the cell, and the added
		/// runs copy that style. Out-of-range positions, an empty cell and text that is already
		/// split into several runs leave the cell unchanged.
		/// </summary>
		public override void SetCharactersUnderline(object worksheet, int col, int row, int charFrom, int count, bool underline = true)
		{
			var cell = ((ExcelWorksheet)worksheet).Cells[row, col];
			var text = cell.Value?.ToString();
			if (text == null || charFrom < 0 || count <= 0 || charFrom + count > text.Length || cell.RichText.Count != 1)
				return;
			var rt = cell.RichText;
			var cellUnderline = rt[0].UnderLine;
			rt[0].Text = text.Substring(0, charFrom > 0 ? charFrom : count);
			rt[0].UnderLine = charFrom > 0 ? cellUnderline : underline;
			if (charFrom > 0)
				rt.Add(text.Substring(charFrom, count)).UnderLine = underline;
			if (charFrom + count < text.Length)
				rt.Add(text.Substring(charFrom + count)).UnderLine = cellUnderline;
		}

		/// <summary>
		/// In the chart at index chartNum of the sheet's drawings (as in SetSeries), replaces
		/// oldValue with newValue in each serie's X (category) address.
		/// </summary>
		public override void SetChartXSeries(object worksheet, int chartNum, string oldValue, string newValue)
		{
			if (string.IsNullOrEmpty(oldValue) || !(((ExcelWorksheet)worksheet).Drawings.ElementAtOrDefault(chartNum) is ExcelChart chart))
				return;
			foreach (ExcelChartSerie serie in chart.Series)
				serie.XSeries = serie.XSeries.Replace(oldValue, newValue);
		}

		/// <summary>
		/// As SetChartXSeries, for each serie's Y (values) address.
		/// </summary>
		public override void SetChartYSeries(object worksheet, int chartNum, string oldValue, string newValue)
		{
			if (string.IsNullOrEmpty(oldValue) || !(((ExcelWorksheet)worksheet).Drawings.ElementAtOrDefault(chartNum) is ExcelChart chart))
				return;
			foreach (ExcelChartSerie serie in chart.Series)
				serie.Series = serie.Series.Replace(oldValue, newValue);
		}

		/// <summary>
		/// axisName "X" (any case) picks the category axis, anything else the value axis. A null
		/// bound is left as it is; a DateTime bound is taken as its date serial.
		/// </summary>
		public override void SetChartAxis(object worksheet, int chartNum, string axisName, object minAxisValue, object maxAxisValue)
		{
			if (!(((ExcelWorksheet)worksheet).Drawings.ElementAtOrDefault(chartNum) is ExcelChart chart))
				return;
			var axis = string.Equals(axisName, "X", StringComparison.OrdinalIgnoreCase) ? chart.XAxis : chart.YAxis;
			Func<object, double?> toDouble = v => v is DateTime d ? d.ToOADate() : BLToolkit.Common.Convert.ToNullableDouble(v);
			if (minAxisValue != null)
				axis.MinValue = toDouble(minAxisValue);
			if (maxAxisValue != null)
				axis.MaxValue = toDouble(maxAxisValue);
		}

		/// <summary>
		/// Adds one rule over all the ranges, with condition as its formula. The formula-based types
		/// are written as an expression rule, which Excel evaluates the same way; the types that a
		/// formula alone cannot describe are not supported. Colours are packed ARGB.
		/// </summary>
		public override void SetConditionRule(object worksheet, string[] ranges, string condition, ConditionTypes type = ConditionTypes.Expression, PatternTypes patternType = PatternTypes.None, int? textColor = null,
			int? backGroundColor = null, int? patternColor = null)
		{
			if (ranges == null || !ranges.Any() || string.IsNullOrEmpty(condition))
				return;
			if (type is ConditionTypes.CellsIs or ConditionTypes.ColorScale or ConditionTypes.DataBar or ConditionTypes.IconSet or ConditionTypes.Top10
				or ConditionTypes.UniqueValues or ConditionTypes.DublicateValues or ConditionTypes.TimePeriod or ConditionTypes.AboveAverage)
				throw new NotSupportedException(type.ToString());

			var rule = ((ExcelWorksheet)worksheet).ConditionalFormatting.AddExpression(new ExcelAddress(string.Join(",", ranges)));
			rule.Formula = condition;
			if (textColor.HasValue)
				rule.Style.Font.Color.Color = Color.FromArgb(textColor.Value);
			if (backGroundColor.HasValue)
				rule.Style.Fill.BackgroundColor.Color = Color.FromArgb(backGroundColor.Value);
			if (patternColor.HasValue)
				rule.Style.Fill.PatternColor.Color = Color.FromArgb(patternColor.Value);
			// None and the control values leave the pattern unset, so a background colour still
			// shows as a solid fill.
			if (patternType > PatternTypes.None)
				rule.Style.Fill.PatternType = (ExcelFillStyle)Enum.Parse(typeof(ExcelFillStyle), patternType.ToString());
		}
	}
}
