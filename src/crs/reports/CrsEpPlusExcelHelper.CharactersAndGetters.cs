/*
 * Reads cell values and row heights from an EPPlus worksheet passed as dynamic, and forwards
 * character coloring by position. Each row/column overload turns its position into an address with
 * GetRangeAddress and calls the string-address overload, so both forms share one lookup and one
 * error handling path.
 */
using System;
using System.Drawing;

using OfficeOpenXml;

namespace crs.reports
{
	partial class CrsEpPlusExcelHelper : CrsExcelHelperBase
	{
		#region SetCharactersColor
		public override void SetCharactersColor(
			dynamic worksheet,
			int rowCell,
			int colCell,
			int charFrom,
			int charTo,
			Color color)
		{
			SetCharactersColor(worksheet, GetRangeAddress(worksheet, rowCell, colCell), charFrom, charTo, color);
		}
		#endregion SetCharactersColor

		#region SetCharactersBold
		public override void SetCharactersBold(
			dynamic worksheet,
			string cell,
			int charFrom,
			int charTo,
			bool bold = true)
		{
		}
		public override void SetCharactersBold(
			dynamic worksheet,
			int rowCell,
			int colCell,
			int charFrom,
			int charTo,
			bool bold = true)
		{
		}
		#endregion SetCharactersBold

		#region GetExcelValue
		public override dynamic GetExcelValue(
			dynamic worksheet,
			string range)
		{
			try
			{
				return worksheet.Cells[range].Value;
			}
			catch (Exception)
			{
				// Any failure while reading the cell reaches the caller as an ArgumentException.
				throw new ArgumentException();
			}
		}

		public override dynamic GetExcelValue(
			dynamic worksheet,
			int row,
			int col)
		{
			return GetExcelValue(worksheet, GetRangeAddress(worksheet, row, col));
		}
		#endregion GetExcelValue

		#region GetRowHeight
		public override double GetRowHeight(dynamic worksheet, string range)
		{
			try
			{
				// For a multi-row range such as "A2:B5", only the height of its first row, 2, is
				// returned.
				return worksheet.Row(worksheet.Cells[range].Start.Row).Height;
			}
			catch (Exception)
			{

			}

			// Any lookup failure yields 0 rather than an exception.
			return 0;
		}

		public override double GetRowHeight(
			dynamic worksheet,
			int row,
			int col)
		{
			return GetRowHeight(worksheet, GetRangeAddress(worksheet, row, col));
		}
		#endregion GetRowHeight
	}
}
