using System;
using System.Drawing;

namespace crs.reports
{
    partial class CrsEpPlusExcelHelper : CrsExcelHelperBase
    {
        public override void SetFontColor(object worksheet, int rowFrom, int colFrom, int rowTo, int colTo, Color color)
        {
            // Failures from the dynamic call are swallowed so the report is still written.
            try
            {
                ((dynamic)worksheet).Cells[rowFrom, colFrom, rowTo, colTo].Style.Font.Color.SetColor(color);
            }
            catch (Exception)
            { }
        }

        /// <summary>
        /// Uses the worksheet's Cells member for the range address. Color.FromArgb takes
        /// the int as packed ARGB, so the alpha byte must be set or the colour is transparent.
        /// </summary>
        public override void SetFontColor(object worksheet, string range, Int32 index)
        {
            try
            {
                ((dynamic)worksheet).Cells[range].Style.Font.Color.SetColor(System.Drawing.Color.FromArgb(index));
            }
            catch (Exception)
            { }
        }

        public override void SetFontColor(object worksheet, Int32 row, Int32 col, Int32 index)
        {
            try
            {
                ((dynamic)worksheet).Cells[row, col].Style.Font.Color.SetColor(System.Drawing.Color.FromArgb(index));
            }
            catch (Exception)
            { }
        }
    }
}
