/*
 * Turns single-cell or rectangular row and column coordinates into a range address and hands it,
 * with the border position and line type, to the address-based outer-border overload.
 */
using OfficeOpenXml;
using OfficeOpenXml.Drawing;
using OfficeOpenXml.Style;
using OfficeOpenXml.Table;

namespace crs.reports
{
	partial class CrsEpPlusExcelHelper : CrsExcelHelperBase
	{


		public override void SetBordersOuter(dynamic worksheet, int row, int col, BorderPosition bType, LineType line, int? color = null)
		{
			SetBordersOuter(worksheet, GetRangeAddress(worksheet, row, col), bType, line);
		}

		public override void SetBordersOuter(dynamic worksheet, int rowFrom, int colFrom, int rowTo, int colTo, BorderPosition bType, LineType line, int? color = null)
		{
			// The rectangle runs from the from-row and from-column corner to the to-row and
			// to-column corner.
			SetBordersOuter(worksheet, GetRangeAddress(worksheet, rowFrom, colFrom, rowTo, colTo), bType, line);
		}
	}
}
