/*
 * Sets font size or italics on worksheet cells, addressed by row and column, a rectangular block,
 * or a range string, through runtime-bound access to the worksheet's Cells indexer. Each method
 * discards any exception, so a bad address leaves the sheet unchanged without an error.
 */
using System;
using OfficeOpenXml;

namespace crs.reports
{
	internal partial class CrsEpPlusExcelHelper : CrsExcelHelperBase
	{
		public override void SetFontSize(object worksheet, int row, int col, int size)
		{
			try
			{
				dynamic ws = worksheet;
				ws.Cells[row, col].Style.Font.Size = size;
			}
			catch (Exception)
			{
			}
		}

		public override void SetFontSize(object worksheet, int rowFrom, int colFrom, int rowTo, int colTo, int size)
		{
			try
			{
				dynamic ws = worksheet;
				// The block runs corner to corner: for example, (2, 1, 4, 3) covers rows 2 to 4
				// and columns 1 to 3.
				ws.Cells[rowFrom, colFrom, rowTo, colTo].Style.Font.Size = size;
			}
			catch (Exception)
			{
			}
		}

		public override void SetFontItalic(object worksheet, string range, bool set)
		{
			try
			{
				dynamic ws = worksheet;
				ws.Cells[range].Style.Font.Italic = set;
			}
			catch (Exception)
			{
			}
		}

		public override void SetFontItalic(object worksheet, int row, int col, bool set)
		{
			try
			{
				dynamic ws = worksheet;
				ws.Cells[row, col].Style.Font.Italic = set;
			}
			catch (Exception)
			{
			}
		}
	}
}
