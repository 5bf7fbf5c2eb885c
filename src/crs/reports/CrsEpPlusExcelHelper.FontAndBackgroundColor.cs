using OfficeOpenXml;
using OfficeOpenXml.Style;
using System;
using System.Drawing;

namespace crs.reports
{

	/// <summary>
	/// Вспомогательный класс работы с экселем
	/// размещён в данной библиотеке, потому что библиотека используется базовая
	/// и в идеале никаких сторонних экселей, чтобы была только одна реализация в целом в этой библиотеке
	/// для этого если наследники используют их, то нужно указывать это в комментариях
	/// </summary>
    partial class CrsEpPlusExcelHelper : CrsExcelHelperBase
    {


        #region implemented abstract members of CrsExcelHelperBase

        /// <summary>
        /// The index is passed to Color.FromArgb as a packed 32-bit ARGB value, so its high byte is
        /// alpha: 0xFFFF0000 is opaque red, while 0x00FF0000 has alpha zero.
        /// </summary>
        override public void SetFontColor(object worksheet, int rowFrom, int colFrom, int rowTo, int colTo, int index)
        {
            // Any styling error is swallowed so that report generation carries on.
            try
            {
                ((dynamic)worksheet).Cells[rowFrom, colFrom, rowTo, colTo].Style.Font.Color.SetColor(Color.FromArgb(index));
            }
            catch(Exception ex)
            {

            }
        }

       override public void SetBackgroundColor(object worksheet, string range, Color color)
        {
            // The solid pattern must be set before the colour, because EPPlus refuses a background
            // colour while no fill pattern is set.
            try
            {
                ((dynamic)worksheet).Cells[range].Style.Fill.PatternType = ExcelFillStyle.Solid;
                ((dynamic)worksheet).Cells[range].Style.Fill.BackgroundColor.SetColor(color);
            }
            catch(Exception ex)
            {

            }
        }
        #endregion


    }
}
