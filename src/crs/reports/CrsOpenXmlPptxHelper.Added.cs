/*
 * Every override in this part of the class throws NotSupportedException at once, with the member's
 * own name as the message. The Excel-style members of the base helper are therefore satisfied for
 * the presentation helper, but calling one fails loudly instead of doing nothing. None of them
 * reads its arguments, touches shared state or needs calls in any order, so a maintainer can
 * change or add one without affecting the presentation logic elsewhere in the class.
 */
using System;
using System.Drawing;

namespace crs.reports
{
	/// <summary>
	/// Excel-only members of the base helper: a presentation has no cells, columns, sheet tabs or
	/// worksheet charts, so no report calls them on a presentation.
	/// </summary>
	partial class CrsOpenXmlPptxHelper
	{
		/// <summary>
		/// The throw comes before any argument is used, so a null worksheet or an out-of-range row
		/// or column still gives NotSupportedException, not an argument or null-reference error.
		/// </summary>
		public override void ExcelDrawShape(object worksheet, int row, int colBegin, int colEnd, int? colBeginOffset = null, int? colEndOffset = null,
			int? rowBeginOffset = null, int? rowEndOffset = null, int? borderColor = null, int? backColor = null, int? patternFill = null, int? patternColor = null,
			int? borderThickness = null, int? fontSize = null, int? fontColor = null, string fontName = null, string str = null)
			=> throw new NotSupportedException(nameof(ExcelDrawShape));

		/// <summary>
		/// colFrom and colTo are never checked, so a reversed range such as 5 to 2 still fails with
		/// the same exception.
		/// </summary>
		public override void SetColumnAutoFit(object worksheet, int colFrom, int colTo) => throw new NotSupportedException(nameof(SetColumnAutoFit));

		/// <summary>
		/// All three SetTextUnderline overloads put the same nameof string in the message, so the
		/// message alone does not show whether the range, single-cell or rectangle form was called;
		/// only the stack trace does.
		/// </summary>
		public override void SetTextUnderline(object worksheet, string range, bool underline = true) => throw new NotSupportedException(nameof(SetTextUnderline));

		public override void SetTextUnderline(object worksheet, int row, int col, bool underline = true) => throw new NotSupportedException(nameof(SetTextUnderline));

		public override void SetTextUnderline(object worksheet, int rowFrom, int colFrom, int rowTo, int colTo, bool underline = true) => throw new NotSupportedException(nameof(SetTextUnderline));

		/// <summary>
		/// The pattern-fill overloads share one message in the same way, whatever the PatternTypes
		/// value or patternColor passed.
		/// </summary>
		public override void SetBackgroundPatternFill(object worksheet, int row, int col, PatternTypes patternType, int? patternColor = null) => throw new NotSupportedException(nameof(SetBackgroundPatternFill));

		public override void SetBackgroundPatternFill(object worksheet, string range, PatternTypes patternType, int? patternColor = null) => throw new NotSupportedException(nameof(SetBackgroundPatternFill));

		public override void SetBackgroundPatternFill(object worksheet, int rowFrom, int colFrom, int rowTo, int colTo, PatternTypes patternType, int? patternColor = null) => throw new NotSupportedException(nameof(SetBackgroundPatternFill));

		/// <summary>
		/// The optional defaults such as PatternTypes.DntRead and LineType.None are bound by the
		/// caller at compile time from the static type it calls through, so calls made through a
		/// base-typed reference use the base defaults. Here they are never read.
		/// </summary>
		public override void SetCellStyle(object worksheet, string col, int row, int? backGroundColor = null,
			bool? wrapText = null, int? newFontColor = null, string nNewFontType = null, double? newFontSize = null,
			FontStyle[] fontStyle = null, PatternTypes patternType = PatternTypes.DntRead, int? patternColor = null,
			BorderPosition[] borderPositions = null, LineType borderLineType = LineType.None, int? borderColor = null)
			=> throw new NotSupportedException(nameof(SetCellStyle));

		public override void SetCellStyle(object worksheet, string Range, int? backGroundColor = null,
			bool? wrapText = null, int? newFontColor = null, string nNewFontType = null, double? newFontSize = null,
			FontStyle[] fontStyle = null, PatternTypes patternType = PatternTypes.DntRead, int? patternColor = null,
			BorderPosition[] borderPositions = null, LineType borderLineType = LineType.None, int? borderColor = null)
			=> throw new NotSupportedException(nameof(SetCellStyle));

		public override void SetCellStyle(object worksheet, int colFrom, int rowFrom, int colTo, int rowTo, int? backGroundColor = null,
			bool? wrapText = null, int? newFontColor = null, string nNewFontType = null, double? newFontSize = null,
			FontStyle[] fontStyle = null, PatternTypes patternType = PatternTypes.DntRead, int? patternColor = null,
			BorderPosition[] borderPositions = null, LineType borderLineType = LineType.None, int? borderColor = null)
			=> throw new NotSupportedException(nameof(SetCellStyle));

		/// <summary>
		/// The chart-series, axis and character-underline overrides throw whatever chartNum is
		/// given, so no chart lookup by number happens.
		/// </summary>
		public override void SetChartXSeries(object worksheet, int chartNum, string oldValue, string newValue) => throw new NotSupportedException(nameof(SetChartXSeries));

		public override void SetChartYSeries(object worksheet, int chartNum, string oldValue, string newValue) => throw new NotSupportedException(nameof(SetChartYSeries));

		public override void SetChartAxis(object worksheet, int chartNum, string axisName, object minAxisValue, object maxAxisValue) => throw new NotSupportedException(nameof(SetChartAxis));

		public override void SetCharactersUnderline(object worksheet, int col, int row, int charFrom, int count, bool underline = true) => throw new NotSupportedException(nameof(SetCharactersUnderline));

		public override void SetConditionRule(object worksheet, string[] ranges, string condition, ConditionTypes type = ConditionTypes.Expression, PatternTypes patternType = PatternTypes.None, int? textColor = null,
			int? backGroundColor = null, int? patternColor = null)
			=> throw new NotSupportedException(nameof(SetConditionRule));

		/// <summary>
		/// Sheet removal takes no worksheet and throws whatever the array holds, whether it is
		/// null, empty or has duplicate indexes.
		/// </summary>
		public override void RemoveExcelSheets(int[] sheetsForDelete) => throw new NotSupportedException(nameof(RemoveExcelSheets));

		public override void RemoveDrawObjectsFromSheet(object worksheet, int[] objectNums) => throw new NotSupportedException(nameof(RemoveDrawObjectsFromSheet));

		public override void GroupColumns(object worksheet, int columnFrom, int columnTo) => throw new NotSupportedException(nameof(GroupColumns));

		public override void SetLastSheetTabColor(object worksheet, string hexColor) => throw new NotSupportedException(nameof(SetLastSheetTabColor));

		/// <summary>
		/// Both ChangeChartName overloads, by name and by number, throw before any title text, size
		/// or underline setting is applied.
		/// </summary>
		public override void ChangeChartName(string chartName, string titleNewText, int? textSize = null, bool? bold = null,
			bool? italic = null, XMLUnderlines underline = XMLUnderlines.None)
			=> throw new NotSupportedException(nameof(ChangeChartName));

		public override void ChangeChartName(int chartNum, string titleNewText, int? textSize = null, bool? bold = null,
			bool? italic = null, XMLUnderlines underline = XMLUnderlines.None)
			=> throw new NotSupportedException(nameof(ChangeChartName));

		public override void AddPie3DChartData(string chartName, string dataRange, string namesRange, int dataOnSheetNum = 0) => throw new NotSupportedException(nameof(AddPie3DChartData));

		public override void DeleteChart(string chartName) => throw new NotSupportedException(nameof(DeleteChart));

		/// <summary>
		/// The FromToElement parameter types come from CrsOpenXmlExcelHelper and must match the
		/// base signature for this override to compile, even though the values are never used.
		/// </summary>
		public override void SetChartFromTo(string chartName, CrsOpenXmlExcelHelper.FromToElement from, CrsOpenXmlExcelHelper.FromToElement to) => throw new NotSupportedException(nameof(SetChartFromTo));
	}
}
