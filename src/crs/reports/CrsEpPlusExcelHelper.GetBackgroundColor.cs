/*
 * Sets and reads cell fill colours on an EPPlus worksheet; the row/column readers build an address
 * with GetRangeAddress and pass it to the string-address reader, which, like the setter, swallows
 * exceptions.
 */
using System;

using OfficeOpenXml;
using OfficeOpenXml.Style;

namespace crs.reports
{
	internal partial class CrsEpPlusExcelHelper : CrsExcelHelperBase
	{
		public override void SetBackgroundColor(object worksheet, int rowFrom, int colFrom, int rowTo, int colTo, int index)
		{
			try
			{
				dynamic ws = worksheet;
				// EPPlus rejects a background colour unless a fill pattern is set, so Solid comes
				// first; index is treated as a packed ARGB value.
				ws.Cells[rowFrom, colFrom, rowTo, colTo].Style.Fill.PatternType = ExcelFillStyle.Solid;
				ws.Cells[rowFrom, colFrom, rowTo, colTo].Style.Fill.BackgroundColor.SetColor(System.Drawing.Color.FromArgb(index));
			}
			catch (Exception) { }
		}

		public override int GetBackgroundColor(dynamic worksheet, string range)
		{
			try
			{
				// A bad address or a worksheet that is not an ExcelWorksheet throws here and ends
				// at the 0 below.
				return ((ExcelWorksheet)worksheet).Cells[range].Style.Fill.BackgroundColor.Indexed;
			}
			catch(Exception) { }

			return 0;
		}

		public override int GetBackgroundColor(dynamic worksheet, int row, int col)
		{
			return GetBackgroundColor(worksheet, GetRangeAddress(worksheet, row, col));
		}

		public override int GetBackgroundColor(dynamic worksheet, int rowFrom, int colFrom, int rowTo, int colTo)
		{
			return GetBackgroundColor(worksheet, GetRangeAddress(worksheet, rowFrom, colFrom, rowTo, colTo));
		}
	}
}
