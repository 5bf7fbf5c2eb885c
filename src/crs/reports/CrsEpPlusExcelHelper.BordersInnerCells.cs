/*
 * Turns cell coordinates into a range address and forwards inner-border requests to an overload
 * chosen at runtime by dynamic dispatch on the worksheet's actual type.
 */
using OfficeOpenXml;
using OfficeOpenXml.Drawing;
using OfficeOpenXml.Style;

namespace crs.reports
{
    internal partial class CrsEpPlusExcelHelper : CrsExcelHelperBase
    {
        /// <summary>
        /// Addresses the single cell at row and col.
        /// </summary>
        public override void SetBordersInner(object worksheet, int row, int col, BorderPosition bType, LineType line, int? color = null) =>
            SetBordersInner((dynamic)worksheet, GetRangeAddress((dynamic)worksheet, row, col), bType, line);

        /// <summary>
        /// Both corners become one block address.
        /// </summary>
        public override void SetBordersInner(object worksheet, int rowFrom, int colFrom, int rowTo, int colTo, BorderPosition bType, LineType line, int? color = null) =>
            SetBordersInner((dynamic)worksheet, GetRangeAddress((dynamic)worksheet, rowFrom, colFrom, rowTo, colTo), bType, line);
    }
}
