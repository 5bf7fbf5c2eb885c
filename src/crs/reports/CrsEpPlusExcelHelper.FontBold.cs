/*
 * Sets bold or font size on worksheet cells, addressed by a range string, one row and column, or a
 * block. The worksheet is dynamic, so members resolve at run time, and any exception is swallowed,
 * leaving the cells unchanged.
 */
using System;

namespace crs.reports
{
	internal partial class CrsEpPlusExcelHelper : CrsExcelHelperBase
	{
		public override void SetFontBold(dynamic worksheet, string range, bool set)
		{
			try {
				worksheet.Cells[range].Style.Font.Bold = set;
			} catch (Exception) {
			}
		}

		public override void SetFontBold(dynamic worksheet, int row, int col, bool set)
		{
			try {
				worksheet.Cells[row, col].Style.Font.Bold = set;
			} catch (Exception) {
			}
		}

		public override void SetFontBold(dynamic worksheet, int rowFrom, int colFrom, int rowTo, int colTo, bool set)
		{
			try {
				// Corners are passed as start then end, so (2, 1, 5, 3) covers rows 2 to 5 of
				// columns 1 to 3.
				worksheet.Cells[rowFrom, colFrom, rowTo, colTo].Style.Font.Bold = set;
			} catch (Exception) {
			}
		}

		public override void SetFontSize(dynamic worksheet, string range, int size)
		{
			try {
				worksheet.Cells[range].Style.Font.Size = size;
			} catch (Exception) {
			}
		}
	}
}
