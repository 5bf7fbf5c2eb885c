/*
 * Applies cell formatting to EPPlus worksheets that arrive as plain objects: text wrapping, text
 * rotation for a single cell, an address string or a rectangle, and mapping of the helper's own
 * horizontal alignment values onto EPPlus ones. The setters reach the cells through dynamic
 * dispatch, so members are resolved at runtime.
 */
namespace crs.reports
{
    using System;
    using System.Drawing.Imaging;

    using OfficeOpenXml;
    using System.Windows;
    using OfficeOpenXml.Style;
    using System.Drawing.Drawing2D;
    using OfficeOpenXml.Drawing;

    internal partial class CrsEpPlusExcelHelper : CrsExcelHelperBase
    {
        


        /// <summary>
        /// Besides toggling wrapping over the inclusive rectangle rowFrom..rowTo by colFrom..colTo,
        /// this also sets those cells' fill pattern to Solid.
        /// </summary>
        public override void SetWrapText(object worksheet, int rowFrom, int colFrom, int rowTo, int colTo, bool set)
        {
            // Any exception, including a runtime binding failure for an object without a matching
            // Cells indexer, is caught and discarded, so the caller sees no error.
            try
            {
                ((dynamic)worksheet).Cells[rowFrom, colFrom, rowTo, colTo].Style.Fill.PatternType = ExcelFillStyle.Solid;
                ((dynamic)worksheet).Cells[rowFrom, colFrom, rowTo, colTo].Style.WrapText = set;
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// grad is assigned unchanged to TextRotation for the cells named by the address string.
        /// </summary>
        public override void SetTextOrientation(object worksheet, string range, int grad)
        {
            try
            {
                ((dynamic)worksheet).Cells[range].Style.TextRotation = grad;
            }
            catch (Exception e)
            {

            }

        }

        public override void SetTextOrientation(object worksheet, int row, int col, int grad)
        {
            try
            {
                ((dynamic)worksheet).Cells[row, col].Style.TextRotation = grad;
            }
            catch (Exception e)
            {

            }
        }

        public override void SetTextOrientation(object worksheet, int rowFrom, int colFrom, int rowTo, int colTo, int grad)
        {
            try
            {
                ((dynamic)worksheet).Cells[rowFrom, colFrom, rowTo, colTo].Style.TextRotation = grad;
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Each listed value maps to the EPPlus alignment of the same name.
        /// </summary>
        ExcelHorizontalAlignment ConvertX(AligmentX aligment)
        {
            switch (aligment)
            {
                case AligmentX.Center: return ExcelHorizontalAlignment.Center;
                case AligmentX.CenterContinuous: return ExcelHorizontalAlignment.CenterContinuous;
                case AligmentX.Distributed: return ExcelHorizontalAlignment.Distributed;
                case AligmentX.Fill: return ExcelHorizontalAlignment.Fill;
                case AligmentX.General: return ExcelHorizontalAlignment.General;
                case AligmentX.Justify: return ExcelHorizontalAlignment.Justify;
                case AligmentX.Left: return ExcelHorizontalAlignment.Left;
                case AligmentX.Right: return ExcelHorizontalAlignment.Right;

            }
            // Any unmatched value, such as one cast from an out-of-range integer, falls back to
            // Justify.
            return ExcelHorizontalAlignment.Justify;
        }
    }
}
