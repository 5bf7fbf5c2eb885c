/*
 * Translates the report layer's alignment and line-type values into EPPlus style enums, and
 * applies alignment to worksheet cells. The worksheet arrives as Object and is accessed through
 * dynamic, so its Cells indexer and Style are resolved only at runtime. Each setter picks cells by
 * an address string or by row and column, converts the value with ConvertX or ConvertY, and
 * assigns it to the cell style. Any exception is caught and discarded, so a failed call returns
 * normally, leaves the cells unchanged and gives the caller no signal.
 */
using System;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using OfficeOpenXml.Drawing;
using OfficeOpenXml.Drawing.Chart;

namespace crs.reports
{
    internal partial class CrsEpPlusExcelHelper : CrsExcelHelperBase
    {
        /// <summary>
        /// Returns the EPPlus vertical alignment with the same name for each AligmentY member,
        /// except EmptyValue.
        /// </summary>
        private ExcelVerticalAlignment ConvertY(AligmentY aligment)
        {
            switch (aligment)
            {
                case AligmentY.Bottom:
                    {
                        return ExcelVerticalAlignment.Bottom;
                    }
                case AligmentY.Center:
                    {
                        return ExcelVerticalAlignment.Center;
                    }

                case AligmentY.Distributed:
                    {
                        return ExcelVerticalAlignment.Distributed;
                    }

                // EmptyValue gives Justify rather than an unset alignment, so applying it makes
                // the text justified.
                case AligmentY.EmptyValue:
                    {
                        return ExcelVerticalAlignment.Justify;
                    }
                case AligmentY.Top:
                    {
                        return ExcelVerticalAlignment.Top;
                    }
            }
            // Values not named in the switch, such as casts of other integers, get the same result
            // as EmptyValue.
            return ExcelVerticalAlignment.Justify;
        }

        /// <summary>
        /// The range is an address such as "A1:C3". If the object has no Cells member, the dynamic
        /// call throws at runtime, and that error is swallowed along with any error from an invalid
        /// address.
        /// </summary>
        public override void TextAligmentX(Object worksheet, String range, AligmentX aligment)
        {
            try
            {

                (worksheet as dynamic).Cells[range].Style.HorizontalAlignment = ConvertX(aligment);
            }
            catch (Exception e)
            {
            }
        }
        /// <summary>
        /// EPPlus row and column indexes start at 1, so row 2, col 3 addresses cell C2.
        /// </summary>
        public override void TextAligmentX(Object worksheet, System.Int32 row, System.Int32 col, AligmentX aligment)
        {
            try
            {

                (worksheet as dynamic).Cells[row, col].Style.HorizontalAlignment = ConvertX(aligment);
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Works like the horizontal setter, but converts the value with ConvertY and assigns it to
        /// VerticalAlignment.
        /// </summary>
        public override void TextAligmentY(Object worksheet, String range, AligmentY aligment)
        {
            try
            {
                (worksheet as dynamic).Cells[range].Style.VerticalAlignment = ConvertY(aligment);
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Single-cell form of the vertical setter; it has the same 1-based indexing and swallows
        /// exceptions in the same way.
        /// </summary>
        public override void TextAligmentY(Object worksheet, System.Int32 row, System.Int32 col, AligmentY aligment)
        {
            try
            {
                (worksheet as dynamic).Cells[row, col].Style.VerticalAlignment = ConvertY(aligment);
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Maps each LineType to the EPPlus border style with the same name, except SlantDashDot.
        /// </summary>
        private ExcelBorderStyle ConverLineStyle(LineType line)
        {
            switch (line)
            {
                case LineType.DashDot:
                    {
                        return ExcelBorderStyle.DashDot;
                    }
                case LineType.DashDotDot:
                    {
                        return ExcelBorderStyle.DashDotDot;
                    }
                case LineType.Dashed:
                    {
                        return ExcelBorderStyle.Dashed;
                    }
                case LineType.Dotted:
                    {
                        return ExcelBorderStyle.Dotted;
                    }
                case LineType.Double:
                    {
                        return ExcelBorderStyle.Double;
                    }
                case LineType.Hair:
                    {
                        return ExcelBorderStyle.Hair;
                    }
                case LineType.MediumDashDot:
                    {
                        return ExcelBorderStyle.MediumDashDot;
                    }
                case LineType.MediumDashDotDot:
                    {
                        return ExcelBorderStyle.MediumDashDotDot;
                    }
                case LineType.MediumDashed:
                    {
                        return ExcelBorderStyle.MediumDashed;
                    }
                case LineType.None:
                    {
                        return ExcelBorderStyle.None;
                    }
                // SlantDashDot gives MediumDashDot, so both line types produce identical borders
                // in the sheet.
                case LineType.SlantDashDot:
                    {
                        return ExcelBorderStyle.MediumDashDot;
                    }
                case LineType.Thick:
                    {
                        return ExcelBorderStyle.Thick;
                    }
                case LineType.Thin:
                    {
                        return ExcelBorderStyle.Thin;
                    }
                case LineType.Medium:
                    {
                        return ExcelBorderStyle.Medium;
                    }
            }
            // Any value not named in the switch gets no border, the same result as LineType.None.
            return ExcelBorderStyle.None;
        }

    }
}
