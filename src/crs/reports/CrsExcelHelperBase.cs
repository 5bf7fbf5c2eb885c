/*
 * Defines the shared contract for Excel report builders and implements a few helpers on top of it.
 * Almost every worksheet operation, such as writing values, styling, borders, merges, copying
 * sheets and rows, and charts, is declared abstract and takes an untyped worksheet object, so each
 * subclass works with its own worksheet model. The concrete parts are column letter and number
 * conversion, sheet-name character replacement, trace logging through one shared logger, and typed
 * SetExcelValue overloads. Those overloads box or convert their value and all end in one of two
 * protected abstract writers. Workbook creation from a template, saving to bytes and disposal are
 * also left to subclasses.
 */
using crs.model.Reports;
using NLog;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;

namespace crs.reports
{
	// ReSharper disable TooManyArguments

	internal abstract class CrsExcelHelperBase
	{
		/// <summary>
		/// Excel limits worksheet names to 31 characters, so derived classes have this bound to
		/// shorten generated sheet names.
		/// </summary>
		protected const int MaxSheetNameLen = 31;

		/// <summary>
		/// Static, so every instance and every subclass logs through this one logger.
		/// GetCurrentClassLogger runs in this class's initializer, so the logger carries this base
		/// class's name even when a subclass calls it.
		/// </summary>
		protected static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

		#region Enums

		/// <summary>
		/// NoFormat is -1, which lies outside the non-negative values of the other members.
		/// </summary>
		public enum DefaultNumberFormats
		{
			NoFormat = -1,

			Общий = 0x00000000, // = "General"
			Числовой = 0x00000002, // = "0.00"
			Денежный = 0x000000A4, //= "_- $* #,##0.00_-;-$* #,##0.00_-;_-$* ""-""??_-;_-@_-"
			Финансовый = 0x0000002C, //= "_-* #,##0.00_[h]_-;[h]-* #,##0.00_-;_-* ""-""??_-;_-@_-"
			ДатаКратко = 0x0000000E, //14 "mm-dd-yy"
			ДатаДлинно = 0x000000A5, //165 Универсальный календарный (Дата остается неизменной при изменении системного календаря) 
			Время = 0x000000A6, //166 Всегда отражает местное время.
			Проценты = 0x0000000A, //= "0.00%"
			Дробный = 0x0000000C, //= "# ?/?"
			Экспонента = 0x0000000B, //= "0.00E+00"
			Текстовый = 0x00000031  //= "@"
		}

		/// <summary>
		/// Empty (-1) is a separate value from None (0). The SetCellStyle overloads default their
		/// border line type to None.
		/// </summary>
		public enum LineType
		{
			Empty = -1,
			None = 0,
			Thin = 1,
			Medium = 2,
			Dashed = 3,
			Dotted = 4,
			Thick = 5,
			Double = 6,
			Hair = 7,
			MediumDashed = 8,
			DashDot = 9,
			MediumDashDot = 10,
			DashDotDot = 11,
			MediumDashDotDot = 12,
			SlantDashDot = 13
		}

		/// <summary>
		/// The symbol comments show the shape of each position; Around draws all four sides of the
		/// range as a box.
		/// </summary>
		internal enum BorderPosition
		{
			None = 0,
			Top = 1,
			Bottom = 2,
			Left = 3,
			Right = 4,
			DiagonalUp = 5, // /
			DiagonalDown = 6, // \
			Around = 7, // []
			Diagonal = 8
		}
		/// <summary>
		/// Alignment members 0 to 7 are non-negative. SwitchOff and EmptyValue are negative
		/// sentinels, so code can test for them apart from any real alignment.
		/// </summary>
		internal enum AligmentX
		{
			SwitchOff = -2,
			EmptyValue = -1,
			General = 0,
			Left = 1,
			Center = 2,
			Right = 3,
			Fill = 4,
			Justify = 5,
			CenterContinuous = 6, //без объединения ячеек
			Distributed = 7
		}

		/// <summary>
		/// Same layout as AligmentX: the two negative sentinels sit below the real vertical
		/// alignments, which start at Top = 0.
		/// </summary>
		internal enum AligmentY
		{
			SwitchOff = -2,
			EmptyValue = -1,
			Top = 0,
			Center = 1,
			Bottom = 2,
			Justify = 3,
			Distributed = 4
		}

		/// <summary>
		/// The three negative members are sentinels below None. DntRead (-3) is the default
		/// patternType of every SetCellStyle overload, so a call that omits the pattern passes -3
		/// rather than None.
		/// </summary>
		internal enum PatternTypes
		{
			DntRead = -3,
			SwitchOffPattern = -2,
			SwitchOffBackground = -1,
			None = 0, //нет
			Solid = 1, //сплошной
			MediumGray = 2, //средне серый
			DarkGray = 3, //темно серый
			LightGray = 4, //светло серый
			DarkHorizontal = 5, //темный горизонтальный полосатый
			DarkVertical = 6, //темный вертикальный полосатый
			DarkDown = 7, //темный диагональный вправо полосатый
			DarkUp = 8, //темный диагональный влево полосатый
			DarkGrid = 9, //темный полосарый в клетку
			DarkTrellis = 10, //темный диагональный полосатый в клетку
			LightHorizontal = 11, //светлый горизонтальный полосатый
			LightVertical = 12, //светлый вертикальный полосатый
			LightDown = 13, //светлый диагональный вправо полосатый
			LightUp = 14, //светлый диагональный влево полосатый
			LightGrid = 15, //светлый полосарый в клетку
			LightTrellis = 16, //светлый диагональный полосатый в клетку
			Gray125 = 17,
			Gray0625 = 18,
		}

		/// <summary>
		/// The string comments give the underline value each member maps to. None is the default
		/// underline for both ChangeChartName overloads.
		/// </summary>
		public enum XMLUnderlines
		{
			None = 0, //"none";
			Words = 1, //"words";
			Single = 2, //"sng";
			Double = 3, //"dbl";
			Heavy = 4, //"heavy";
			Dotted = 5, //"dotted";
			HeavyDotted = 6, //"dottedHeavy";
			Dash = 7, //"dash";
			DashHeavy = 8, //"dashHeavy";
			DashLong = 9, //"dashLong";
			DashLongHeavy = 10, //"dashLongHeavy";
			DotDash = 11, //"dotDash";
			DotDashHeavy = 12, //"dotDashHeavy";
			DotDotDash = 13, //"dotDotDash";
			DotDotDashHeavy = 14, //"dotDotDashHeavy";
			Wavy = 15, //"wavy";
			WavyHeavy = 16, //"wavyHeavy";
			WavyDouble = 17, //"wavyDbl";
		}

		/// <summary>
		/// The members have no explicit values, so Expression is 0. It is also the default type in
		/// SetConditionRule.
		/// </summary>
		internal enum ConditionTypes
		{
			//https://msdn.microsoft.com/en-en/library/documentformat.openxml.spreadsheet.conditionalformattingrule%28v=office.14%29.aspx
			Expression, //A conditional export using an excel function and compares the cell value using custom operators 
			CellsIs, //compares the cell value using custom operators
			ColorScale, //  shades cells differently depending on their current values
			DataBar, // databar = chart
			IconSet, //This is another visual form of conditional formatting where different symbols are shown. Each symbol is displayed on values. 
			//You can create your own rules or use the default and use different symbols.
			Top10, //compares top or bottom values by rank or percent
			UniqueValues, //highlights unique values in a selected range of cells.
			DublicateValues, // highlights duplicate values in a selected range of cells.
			ContainsText,
			NotContainsText,
			BeginWith,
			EndsWith,
			ContainsBlanks,
			NotContainsBlanks,
			ContainsErrors,
			NotContainsErrors,
			TimePeriod,
			AboveAverage,
		}

		#endregion Enums

		#region Text

		/// <summary>
		/// Replaces each backslash, slash, question mark, asterisk and square bracket with '-'.
		/// These characters are not allowed in Excel sheet names. For example, "Q1/Q2 [plan]"
		/// becomes "Q1-Q2 -plan-". The length is left unchanged, so truncation to MaxSheetNameLen
		/// is a separate step.
		/// </summary>
		protected static string RemoveInvalidChars(string name)
		{
			name = name.Replace('\\', '-').Replace('/', '-').Replace('?', '-').Replace('*', '-').Replace('[', '-').Replace(']', '-');
			return name;
		}

		/// <summary>
		/// Converts a 1-based column number to letters in bijective base 26, where 1 is A, 26 is Z
		/// and 27 is AA. Zero or negative input returns an empty string.
		/// </summary>
		public static string GetColumnByNumber(int num)
		{
			if (num <= 0)
				return "";
			var colChar = "";
			var r = num;
			do
			{
				// Because the loop continues only while r > 26, this branch is reached only on the
				// first pass, when num is 26 or less. It is the direct single-letter case.
				if (r < 27)
				{
					colChar = colChar + ((char)(64 + r));
					return colChar;
				}
				// A remainder of 0 means the digit is Z (26), not a zero digit; subtracting x
				// before dividing keeps the digits bijective. For num = 52, x becomes 26 ('Z') and
				// r becomes (52-26)/26 = 1, giving "AZ".
				var x = r % 26;
				if (x == 0)
					x = 26;
				var c = (char)(64 + x);
				// Letters are prepended as they are found, from right to left. For num = 703, the
				// first pass gives 'A' with r = 27; the second pass gives 'A' with r = 1. The
				// final prepend then yields "AAA".
				r = (r - x) / 26;
				colChar = c + colChar;
			} while (r > 26);
			var s = (char)(64 + r);
			colChar = s + colChar;
			return colChar;
		}

		/// <summary>
		/// Inverse of GetColumnByNumber. It reads the letters left to right with Horner's rule, so
		/// "AB" gives 1*26 + 2 = 28. An empty string, or any total that is not positive, returns 0.
		/// </summary>
		public static int GetNumberByColumn(string col)
		{
			if (col.Length > 0)
			{
				var colNum = 0;
				const int n = 26;
				foreach (var c in col)
				{
					// Subtracting 64 maps 'A' (code 65) to 1 and 'Z' (code 90) to 26, so the input
					// is expected to be upper-case letters.
					colNum = colNum * n + (c - 64);
				}
				if (colNum > 0)
					return colNum;
			}
			return 0;
		}

		/// <summary>
		/// The message goes through string.Format only when arguments were passed. A message with
		/// literal braces and no arguments is therefore written as is, and does not throw a
		/// FormatException.
		/// </summary>
		protected void TraceInternal(TraceEventType traceEventType, string message, params object[] args)
		{
			if (args != null && args.Any())
				message = string.Format(message, args);

			// Every trace method in this class ends here and writes through the shared static
			// Logger.
			crs.Helpers.CrsHelper.WriteEntry(Logger, message);
		}

		/// <summary>
		/// These three wrappers differ only in the TraceEventType they pass on; each one keeps the
		/// same format-only-with-arguments rule.
		/// </summary>
		protected void TraceInformation(string message, params object[] args) { TraceInternal(TraceEventType.Information, message, args); }
		protected void TraceWarning(string message, params object[] args) { TraceInternal(TraceEventType.Warning, message, args); }
		protected void TraceError(string message, params object[] args) { TraceInternal(TraceEventType.Error, message, args); }
		/// <summary>
		/// The whole ToString text, including the stack trace, goes in as the message with no
		/// arguments, so braces in it are never treated as format items.
		/// </summary>
		protected void TraceError(Exception error) { TraceError(error.ToString()); }

		#endregion Text

		#region Excel Objects

		/// <summary>
		/// Name is read through dynamic binding at run time. A worksheet object without a readable
		/// Name property fails with a runtime binder exception instead of a compile error.
		/// </summary>
		public virtual string GetWorksheetName(dynamic worksheet)
		{
			string name = worksheet.Name;
			return name;
		}

		#endregion Excel Objects

		#region For Excel Interop

		#region SetValue

		/// <summary>
		/// The cast to object matters. With a dynamic receiver, a non-dynamic argument's
		/// compile-time type is used for overload resolution at run time. Without the cast, a
		/// string would match this same public overload and the method would call itself without
		/// end. With the cast, the call reaches the protected abstract (range, object) writer.
		/// </summary>
		public void SetExcelValue(object worksheet, string range, string value)
		{
			dynamic ws = worksheet;
			SetExcelValue(ws, range, (object)value);
		}

		/// <summary>
		/// A null double? boxes to null, so the writer gets a null object when the value is empty.
		/// </summary>
		public void SetExcelValue(object worksheet, string range, double? value)
		{
			dynamic ws = worksheet;
			SetExcelValue(ws, range, (object)value);
		}

		public void SetExcelValue(object worksheet, string range, DateTime? value)
		{
			dynamic ws = worksheet;
			SetExcelValue(ws, range, (object)value);
		}

		/// <summary>
		/// Converts the duration to an OLE Automation date so that Excel's date-time serial holds
		/// the time of day. For example, 1 hour 30 minutes has TotalDays 0.0625, which becomes 30
		/// December 1899 01:30. The DateTime? argument then binds to the DateTime? overload above,
		/// which boxes it for the writer.
		/// </summary>
		public void SetExcelValue(object worksheet, string range, TimeSpan? value)
		{
			DateTime? date = value == null ? (DateTime?)null : DateTime.FromOADate(value.Value.TotalDays);
			dynamic ws = worksheet;
			SetExcelValue(ws, range, date);
		}

		/// <summary>
		/// The cell overloads take col before row, unlike the styling methods such as SetFontBold
		/// and GetRangeAddress, which take row first. Swapped arguments would write to the
		/// transposed cell.
		/// </summary>
		public void SetExcelValue(object worksheet, int col, int row, string value)
		{
			dynamic ws = worksheet;
			SetExcelValue(ws, col, row, (object)value);
		}

		public void SetExcelValue(object worksheet, int col, int row, double? value)
		{
			dynamic ws = worksheet;
			SetExcelValue(ws, col, row, (object)value);
		}

		public void SetExcelValue(object worksheet, int col, int row, DateTime? value)
		{
			dynamic ws = worksheet;
			SetExcelValue(ws, col, row, (object)value);
		}

		/// <summary>
		/// Same conversion as the range-based TimeSpan overload: TotalDays becomes an OLE
		/// Automation date, and the result goes on to the (col, row) DateTime? overload.
		/// </summary>
		public void SetExcelValue(object worksheet, int col, int row, TimeSpan? value)
		{
			DateTime? date = value == null ? (DateTime?)null : DateTime.FromOADate(value.Value.TotalDays);
			dynamic ws = worksheet;
			SetExcelValue(ws, col, row, date);
		}

		/// <summary>
		/// The selector turns a raw number into a duration. For example, TimeSpan.FromMinutes turns
		/// 90 into 1:30, which is then written as the serial 0.0625. The selector is checked before
		/// the value, so a null selector throws even when the value is null.
		/// </summary>
		public void SetExcelValue(object worksheet, string range, double? value, Func<double, TimeSpan> timeSpanSelector)
		{
			if (timeSpanSelector == null)
				throw new ArgumentNullException(nameof(timeSpanSelector));

			TimeSpan? timeSpan = value == null ? (TimeSpan?)null : timeSpanSelector(value.Value);
			dynamic ws = worksheet;
			SetExcelValue(ws, range, timeSpan);
		}

		#endregion SetValue

		/// <summary>
		/// Every styling argument is optional and nullable, and null defaults are left for the
		/// implementation to interpret.
		/// </summary>
		public abstract void ExcelDrawShape(object worksheet, int row, int colBegin, int colEnd, int? colBeginOffset = null, int? colEndOffset = null,
			int? rowBeginOffset = null, int? rowEndOffset = null, int? borderColor = null, int? backColor = null, int? patternFill = null, int? patternColor = null,
			int? borderThickness = null, int? fontSize = null, int? fontColor = null, string fontName = null, string str = null);

		public abstract void SetColumnAutoFit(object worksheet, int colFrom, int colTo);

		public abstract void SetTextUnderline(object worksheet, string range, bool underline = true);

		public abstract void SetTextUnderline(object worksheet, int row, int col, bool underline = true);

		public abstract void SetTextUnderline(object worksheet, int rowFrom, int colFrom, int rowTo, int colTo, bool underline = true);

		public abstract void SetBackgroundPatternFill(object worksheet, int row, int col, PatternTypes patternType, int? patternColor = null);

		public abstract void SetBackgroundPatternFill(object worksheet, string range, PatternTypes patternType, int? patternColor = null);

		public abstract void SetBackgroundPatternFill(object worksheet, int rowFrom, int colFrom, int rowTo, int colTo, PatternTypes patternType, int? patternColor = null);

		/// <summary>
		/// This overload takes the column as letters plus a row number. patternType defaults to the
		/// DntRead sentinel and borderLineType to None.
		/// </summary>
		public abstract void SetCellStyle(object worksheet, string col, int row, int? backGroundColor = null,
			bool? wrapText = null, int? newFontColor = null, string nNewFontType = null, double? newFontSize = null,
			FontStyle[] fontStyle = null, PatternTypes patternType = PatternTypes.DntRead, int? patternColor = null,
			BorderPosition[] borderPositions = null, LineType borderLineType = LineType.None, int? borderColor = null);

		public abstract void SetCellStyle(object worksheet, string Range, int? backGroundColor = null,
			bool? wrapText = null, int? newFontColor = null, string nNewFontType = null, double? newFontSize = null,
			FontStyle[] fontStyle = null, PatternTypes patternType = PatternTypes.DntRead, int? patternColor = null,
			BorderPosition[] borderPositions = null, LineType borderLineType = LineType.None, int? borderColor = null);

		/// <summary>
		/// Here the range corners are given column first, unlike SetBackgroundPatternFill and the
		/// font setters, which take rowFrom before colFrom.
		/// </summary>
		public abstract void SetCellStyle(object worksheet, int colFrom, int rowFrom, int colTo, int rowTo, int? backGroundColor = null,
			bool? wrapText = null, int? newFontColor = null, string nNewFontType = null, double? newFontSize = null,
			FontStyle[] fontStyle = null, PatternTypes patternType = PatternTypes.DntRead, int? patternColor = null,
			BorderPosition[] borderPositions = null, LineType borderLineType = LineType.None, int? borderColor = null);

		public abstract void SetChartXSeries(object worksheet, int chartNum, string oldValue, string newValue);

		public abstract void SetChartYSeries(object worksheet, int chartNum, string oldValue, string newValue);

		public abstract void SetChartAxis(object worksheet, int chartNum, string axisName, object minAxisValue, object maxAxisValue);

		public abstract void SetCharactersUnderline(object worksheet, int col, int row, int charFrom, int count, bool underline = true);

		/// <summary>
		/// ranges is an array, so one rule can be applied over several ranges at once. The rule
		/// type defaults to Expression and the pattern to None.
		/// </summary>
		public abstract void SetConditionRule(object worksheet, string[] ranges, string condition, ConditionTypes type = ConditionTypes.Expression, PatternTypes patternType = PatternTypes.None, int? textColor = null,
			int? backGroundColor = null, int? patternColor = null);

		public abstract void RemoveExcelSheets(int[] sheetsForDelete);

		public abstract void RemoveDrawObjectsFromSheet(object worksheet, int[] objectNums);

		#endregion For Excel Interop

		#region IDisposable

		/// <summary>
		/// Exposed as object, so callers must know the subclass's workbook type in order to use it
		/// directly.
		/// </summary>
		public abstract object Workbook { get; }

		public abstract bool TryCreateExcelFromTemplate(string fileName, int lcid);

		/// <summary>
		/// Returns the saved workbook as a byte array; the default file format is
		/// xlOpenXMLWorkbook.
		/// </summary>
		public abstract byte[] SaveWorkbook(XlFileFormatKind xlFileFormat = XlFileFormatKind.xlOpenXMLWorkbook);

		public abstract void DisposeBuilder();

		#endregion IDisposable

		#region Work with Worksheet

		public abstract object GetWorksheet(int index);

		public abstract void CopyExcelRange(object worksheet, string firstCol, int firstRow, string secondCol, int secondRow, string distCol, int distRow);

		public abstract void CopyExcelColumns(object worksheet, string firsRow, string secondCol, int count);

		public abstract void CopyExcelColumnsToAnotherSheet(object fromWorksheet, object toWorksheet, string firstCol, string secondCol, string pasteCol);

		public abstract void CopyExcelRows(object worksheet, int firstRow, int secondRow, int count, bool withData = true);

		public abstract void CopyExcelRows2(object worksheet, int firstRow, int secondRow, int count);

		public abstract void InsertExcelRows(object worksheet, int firstRow, int secondRow, int count = 1);

		public abstract void CopyExcelSheet(int numCopySheet, int count);

		public abstract void CopyExcelSheetBefore(int numCopySheet, int numBeforeSheet, int count);

		public abstract void CopyExcelSheets(int count);

		public abstract void DeleteExcelColumns(object worksheet, string firstCol, string lastCol);

		public abstract void DeleteExcelRows(object worksheet, int firstRow, int count);

		public abstract void DeleteExcelRows(object worksheet, int[] rows);

		public abstract void DeleteExcelRange(object worksheet, string range, int shift);

		public abstract void ExcelMerge(object worksheet, string col, int startRow, int rowCount, bool merge, int orientation = 0);

		public abstract void ExcelMerge(object worksheet, string range, bool merge, int orientation = 0);

		public abstract void ExcelMerge1(object worksheet, string range);

		public abstract void ExcelMerge1(object worksheet, int rowFrom, int colFrom, int rowTo, int colTo);

		public abstract double AutoFit_MergeCell(object worksheet, string firstCell, string secondCell, double minHeight = -1, bool isDynamicColWidth = false, double proportionally = -1, bool isApply = true);

		public abstract double Height_Cell(object worksheet, string cell, double minHeight = -1);

		public abstract double? GetExcelValueAsDouble(object worksheet, string range);

		public abstract void SetExcelFormula(object worksheet, string range, string formula);

		public abstract string GetExcelFormula(object worksheet, string range);

		public abstract void SetExcelFormula(object worksheet, int col, int row, string formula);

		public abstract void SetExcelSheetName(object worksheet, params string[] names);

		/// <summary>
		/// These two protected writers are the end point of every public SetExcelValue overload
		/// above. They receive null for empty nullable values and a boxed double, DateTime or
		/// string otherwise.
		/// </summary>
		protected abstract void SetExcelValue(dynamic worksheet, string range, object value);

		protected abstract void SetExcelValue(dynamic worksheet, int col, int row, object value);

		public abstract void SetFontStyle(object worksheet, string range, FontStyle fontStyle);

		public abstract string GetRangeAddress(object worksheet, string range);

		public abstract string GetRangeAddress(object worksheet, int row, int col);

		public abstract string GetRangeAddress(object worksheet, int rowFrom, int colFrom, int rowTo, int colTo);

		public abstract void SetFontBold(object worksheet, string range, bool set);

		public abstract void SetFontBold(object worksheet, int row, int col, bool set);

		public abstract void SetFontBold(object worksheet, int rowFrom, int colFrom, int rowTo, int colTo, bool set);

		public abstract void SetFontSize(object worksheet, string range, int size);

		public abstract void SetFontSize(object worksheet, int row, int col, int size);

		public abstract void SetFontSize(object worksheet, int rowFrom, int colFrom, int rowTo, int colTo, int size);

		public abstract void SetFontItalic(object worksheet, string range, bool set);

		public abstract void SetFontItalic(object worksheet, int row, int col, bool set);

		public abstract void SetFontItalic(object worksheet, int rowFrom, int colFrom, int rowTo, int colTo, bool set);

		public abstract void SetFontColor(object worksheet, string range, Color color);

		public abstract void SetFontColor(object worksheet, int row, int col, Color color);

		public abstract void SetFontColor(object worksheet, int rowFrom, int colFrom, int rowTo, int colTo, Color color);

		public abstract void SetFontColor(object worksheet, string range, int index);

		public abstract void SetFontColor(object worksheet, int row, int col, int index);

		public abstract void SetFontColor(object worksheet, int rowFrom, int colFrom, int rowTo, int colTo, int index);

		public abstract void SetBackgroundColor(object worksheet, string range, Color color);

		public abstract void SetBackgroundColor(object worksheet, int row, int col, Color color);

		public abstract void SetBackgroundColor(object worksheet, int rowFrom, int colFrom, int rowTo, int colTo, Color color);

		public abstract void SetBackgroundColor(object worksheet, string range, int index);

		public abstract void SetBackgroundColor(object worksheet, int row, int col, int index);

		public abstract void SetBackgroundColor(object worksheet, int rowFrom, int colFrom, int rowTo, int colTo, int index);

		public abstract int GetBackgroundColor(object worksheet, string range);

		public abstract int GetBackgroundColor(object worksheet, int row, int col);

		public abstract int GetBackgroundColor(object worksheet, int rowFrom, int colFrom, int rowTo, int colTo);

		public abstract void SetActiveSheet(int worksheetNum);

		public abstract void SetPrintArea(object worksheet, string pArea);

		public abstract void SetWrapText(object worksheet, string range, bool set);

		public abstract void SetWrapText(object worksheet, int row, int col, bool set);

		public abstract void SetWrapText(object worksheet, int rowFrom, int colFrom, int rowTo, int colTo, bool set);

		public abstract void SetTextOrientation(object worksheet, string range, int grad);

		public abstract void SetTextOrientation(object worksheet, int row, int col, int grad);

		public abstract void SetTextOrientation(object worksheet, int rowFrom, int colFrom, int rowTo, int colTo, int grad);

		public abstract void SetColumnWidth(object worksheet, int row, int col, int width);

		public abstract void TextAligmentX(object worksheet, string range, AligmentX aligment);

		public abstract void TextAligmentX(object worksheet, int row, int col, AligmentX aligment);

		public abstract void TextAligmentY(object worksheet, string range, AligmentY aligment);

		public abstract void TextAligmentY(object worksheet, int row, int col, AligmentY aligment);

		public abstract void SetBordersOuter(object worksheet, string range, BorderPosition bType, LineType type, int? color = null);

		public abstract void SetBordersOuter(object worksheet, int row, int col, BorderPosition bType, LineType type, int? color = null);

		public abstract void SetBordersOuter(object worksheet, int rowFrom, int colFrom, int rowTo, int colTo, BorderPosition bType, LineType type, int? color = null);

		public abstract void SetBordersInner(object worksheet, string range, BorderPosition bType, LineType type, int? color = null);

		public abstract void SetBordersInner(object worksheet, int row, int col, BorderPosition bType, LineType type, int? color = null);

		public abstract void SetBordersInner(object worksheet, int rowFrom, int colFrom, int rowTo, int colTo, BorderPosition bType, LineType type, int? color = null);

		public abstract void SetCharactersColor(object worksheet, string cell, int charFrom, int count, Color color);

		public abstract void SetCharactersColor(object worksheet, int rowCell, int colCell, int charFrom, int count, Color color);

		public abstract void SetCharactersBold(object worksheet, string cell, int charFrom, int count, bool bold = true);

		public abstract void SetCharactersBold(object worksheet, int rowCell, int colCell, int charFrom, int count, bool bold = true);

		public abstract object GetExcelValue(object worksheet, string range);

		public abstract object GetExcelValue(object worksheet, int row, int col);

		public abstract double GetRowHeight(object worksheet, string range);

		public abstract double GetRowHeight(object worksheet, int row, int col);

		public abstract void SetRowHeight(object worksheet, string range, double height);

		public abstract void SetRowHeight(object worksheet, int row, int col, double height);

		public abstract void GroupRows(object worksheet, int rowFrom, int rowTo);

		public abstract void GroupColumns(object worksheet, int columnFrom, int columnTo);

		/// <summary>
		/// The first overload takes a range string; the second takes the corners col1, row1, col2,
		/// row2, again with column before row.
		/// </summary>
		public abstract void SetExcelValues(object worksheet, string range, object[,] values);

		public abstract void SetExcelValues(object worksheet, int col1, int row1, int col2, int row2, object[,] values);

		public abstract void SetSheetColor(object worksheet, Color color);

		public abstract void SetLastSheetTabColor(object worksheet, string hexColor);

		public abstract void SetExcelFormulaValues(object worksheet, string range, object[,] values);

		public abstract void SetExcelFormulaValues(object worksheet, int col1, int row1, int col2, int row2, object[,] values);

		public abstract void HideExcelRows(object worksheet, int[] rows, bool hide);

		public abstract void HideExcelRows(object worksheet, int startRow, int endRow, bool hide);

		public abstract void HideExcelColumns(object worksheet, string[] cols, bool hide);

		#endregion Work with Worksheet

		#region Graphics & Charts

		public abstract int GetChartsCount(object worksheet, int numChart);

		public abstract void SetSeries(object worksheet, int numChart, string series, string xSeries);

		public abstract void ChangeChartName(string chartName, string titleNewText, int? textSize = null, bool? bold = null,
			bool? italic = null, XMLUnderlines underline = XMLUnderlines.None);

		public abstract void AddPie3DChartData(string chartName, string dataRange, string namesRange, int dataOnSheetNum = 0);

		public abstract void DeleteChart(string chartName);

		/// <summary>
		/// The signature uses a nested type of CrsOpenXmlExcelHelper, so every subclass depends on
		/// that class for chart anchors.
		/// </summary>
		public abstract void SetChartFromTo(string chartName, CrsOpenXmlExcelHelper.FromToElement from, CrsOpenXmlExcelHelper.FromToElement to);

		/// <summary>
		/// Same options as the name-based ChangeChartName, but the chart is picked by number
		/// instead of by name.
		/// </summary>
		public abstract void ChangeChartName(int chartNum, string titleNewText, int? textSize = null, bool? bold = null,
			bool? italic = null, XMLUnderlines underline = XMLUnderlines.None);

		#endregion Graphics & Charts
	}


	// ReSharper restore TooManyArguments
}
