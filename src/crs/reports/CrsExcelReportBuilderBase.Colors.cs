/*
 * Gives report builders protected colour helpers for font and background that pass the worksheet,
 * the target cells and the colour straight to Builder and add no logic of their own. Targets can
 * be a range string, a single row and column, or a rectangle from one row and column to another.
 * Colours can be a Color or an Int32 index.
 */
using System;
using System.Drawing;
using crs.model.Reports;

namespace crs.reports
{
	#region CrsExcelReportBuilderBase

	abstract partial class CrsExcelReportBuilderBase : ReportBuilderBase
	{
		#region Dynamic hepers

		/// <summary>
		/// Because worksheet is dynamic, the choice of Builder overload is made at run time from
		/// the actual argument types, so a mismatch surfaces as a runtime binder error rather than
		/// a compile error.
		/// </summary>
		protected void SetFontColor(dynamic worksheet, string range, Color color)
		{
			Builder.SetFontColor(worksheet, range, color);
		}

		protected void SetFontColor(dynamic worksheet, Int32 row, Int32 col, Color color)
		{
			Builder.SetFontColor(worksheet, row, col, color);
		}

		protected void SetFontColor(dynamic worksheet, Int32 rowFrom, Int32 colFrom, Int32 rowTo, Int32 colTo, Color color)
		{
			Builder.SetFontColor(worksheet, rowFrom, colFrom, rowTo, colTo, color);
		}

		/// <summary>
		/// The Int32 overloads pass an index instead of a Color, and Builder decides how that
		/// number maps to a colour.
		/// </summary>
		protected void SetFontColor(dynamic worksheet, string range, Int32 index)
		{
			Builder.SetFontColor(worksheet, range, index);
		}

		protected void SetFontColor(dynamic worksheet, Int32 row, Int32 col, Int32 index)
		{
			Builder.SetFontColor(worksheet, row, col, index);
		}

		protected void SetFontColor(dynamic worksheet, Int32 rowFrom, Int32 colFrom, Int32 rowTo, Int32 colTo, Int32 index)
		{
			Builder.SetFontColor(worksheet, rowFrom, colFrom, rowTo, colTo, index);
		}

		protected void SetBackgroundColor(dynamic worksheet, string range, Color color)
		{
			Builder.SetBackgroundColor(worksheet, range, color);
		}

		protected void SetBackgroundColor(dynamic worksheet, Int32 row, Int32 col, Color color)
		{
			Builder.SetBackgroundColor(worksheet, row, col, color);
		}

		protected void SetBackgroundColor(dynamic worksheet, Int32 rowFrom, Int32 colFrom, Int32 rowTo, Int32 colTo, Color color)
		{
			Builder.SetBackgroundColor(worksheet, rowFrom, colFrom, rowTo, colTo, color);
		}

		protected void SetBackgroundColor(dynamic worksheet, string range, Int32 index)
		{
			Builder.SetBackgroundColor(worksheet, range, index);
		}

		protected void SetBackgroundColor(dynamic worksheet, Int32 row, Int32 col, Int32 index)
		{
			Builder.SetBackgroundColor(worksheet, row, col, index);
		}

		protected void SetBackgroundColor(dynamic worksheet, Int32 rowFrom, Int32 colFrom, Int32 rowTo, Int32 colTo, Int32 index)
		{
			Builder.SetBackgroundColor(worksheet, rowFrom, colFrom, rowTo, colTo, index);
		}

		protected Int32 GetBackgroundColor(dynamic worksheet, string range)
		{
			// The call has a dynamic argument, so its result is dynamic and is converted to Int32
			// on return; a non-convertible result throws at run time.
			return Builder.GetBackgroundColor(worksheet, range);
		}

		protected Int32 GetBackgroundColor(dynamic worksheet, Int32 row, Int32 col)
		{
			return Builder.GetBackgroundColor(worksheet, row, col);
		}

		#endregion
	}

	#endregion
}
