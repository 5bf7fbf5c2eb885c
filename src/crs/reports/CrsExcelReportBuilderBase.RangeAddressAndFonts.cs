/*
 * Gives derived report builders protected helpers to read a worksheet range's formula or address
 * and to set bold, size or italic fonts on it, each passing its arguments unchanged to the
 * same-named method on Builder. A range is named by a string, by one cell's row and column, or by
 * a rectangle given as from and to rows and columns.
 */
using crs.model.Reports;

namespace crs.reports
{
	abstract partial class CrsExcelReportBuilderBase : ReportBuilderBase
	{
		/// <summary>
		/// Because worksheet is dynamic, this call binds at runtime: Builder's overload and the
		/// conversion of its result to string are settled then, so a mismatch fails when the report
		/// runs, not at compile time.
		/// </summary>
		protected string GetExcelFormula(dynamic worksheet, string range)
		{
			return Builder.GetExcelFormula(worksheet, range);
		}

		protected string GetRangeAddress(dynamic worksheet, string range)
		{
			return Builder.GetRangeAddress(worksheet, range);
		}

		protected string GetRangeAddress(dynamic worksheet, int row, int col)
		{
			return Builder.GetRangeAddress(worksheet, row, col);
		}

		/// <summary>
		/// The corners go in from-then-to order, matching the bold, size and italic overloads
		/// below.
		/// </summary>
		protected string GetRangeAddress(dynamic worksheet, int rowFrom, int colFrom, int rowTo, int colTo)
		{
			return Builder.GetRangeAddress(worksheet, rowFrom, colFrom, rowTo, colTo);
		}

		protected void SetFontBold(dynamic worksheet, string range, bool set)
		{
			Builder.SetFontBold(worksheet, range, set);
		}

		protected void SetFontBold(dynamic worksheet, int row, int col, bool set)
		{
			Builder.SetFontBold(worksheet, row, col, set);
		}

		protected void SetFontBold(dynamic worksheet, int rowFrom, int colFrom, int rowTo, int colTo, bool set)
		{
			Builder.SetFontBold(worksheet, rowFrom, colFrom, rowTo, colTo, set);
		}

		/// <summary>
		/// The size is forwarded without any range or sign check here.
		/// </summary>
		protected void SetFontSize(dynamic worksheet, string range, int size)
		{
			Builder.SetFontSize(worksheet, range, size);
		}

		protected void SetFontSize(dynamic worksheet, int row, int col, int size)
		{
			Builder.SetFontSize(worksheet, row, col, size);
		}

		protected void SetFontSize(dynamic worksheet, int rowFrom, int colFrom, int rowTo, int colTo, int size)
		{
			Builder.SetFontSize(worksheet, rowFrom, colFrom, rowTo, colTo, size);
		}

		/// <summary>
		/// The flag is forwarded as given, as in the bold overloads.
		/// </summary>
		protected void SetFontItalic(dynamic worksheet, string range, bool set)
		{
			Builder.SetFontItalic(worksheet, range, set);
		}

		protected void SetFontItalic(dynamic worksheet, int row, int col, bool set)
		{
			Builder.SetFontItalic(worksheet, row, col, set);
		}

		protected void SetFontItalic(dynamic worksheet, int rowFrom, int colFrom, int rowTo, int colTo, bool set)
		{
			Builder.SetFontItalic(worksheet, rowFrom, colFrom, rowTo, colTo, set);
		}
	}
}
