/*
 * Gives report builders derived from this class protected sheet, formula and text-format helpers.
 * Each one reads Builder on every call and passes its arguments to the matching Builder method
 * unchanged and in the same order; GetBackgroundColor also returns Builder's result. No state is
 * kept here. Worksheet parameters are dynamic, so member binding on them happens at run time.
 */
using crs.model.Reports;

namespace crs.reports
{
    internal abstract partial class CrsExcelReportBuilderBase : ReportBuilderBase
    {
        /// <summary>
        /// The rectangle runs from (rowFrom, colFrom) to (rowTo, colTo), and the int is returned
        /// just as Builder gives it.
        /// </summary>
        protected int GetBackgroundColor(dynamic worksheet, int rowFrom, int colFrom, int rowTo, int colTo)
        {
            return Builder.GetBackgroundColor(worksheet, rowFrom, colFrom, rowTo, colTo);
        }
        protected void SetActiveSheet(int worksheetNum)
        {
            Builder.SetActiveSheet(worksheetNum);
        }
        protected void SetPrintArea(dynamic worksheet, string pArea)
        {
            Builder.SetPrintArea(worksheet, pArea);
        }
        /// <summary>
        /// Unlike the other cell helpers, this one takes the column before the row, so a call with
        /// (ws, 3, 5, f) addresses column 3, row 5.
        /// </summary>
        protected void SetExcelFormula(dynamic worksheet, int col, int row, string formula)
        {
            Builder.SetExcelFormula(worksheet, col, row, formula);
        }
        protected void SetWrapText(dynamic worksheet, string range, bool set)
        {
            Builder.SetWrapText(worksheet, range, set);
        }
        /// <summary>
        /// The wrap and orientation helpers each come in three forms: a range string, a single
        /// cell, or a corner-to-corner rectangle.
        /// </summary>
        protected void SetWrapText(dynamic worksheet, int row, int col, bool set)
        {
            Builder.SetWrapText(worksheet, row, col, set);
        }
        protected void SetWrapText(dynamic worksheet, int rowFrom, int colFrom, int rowTo, int colTo, bool set)
        {
            Builder.SetWrapText(worksheet, rowFrom, colFrom, rowTo, colTo, set);
        }
        /// <summary>
        /// grad is forwarded with no range check here.
        /// </summary>
        protected void SetTextOrientation(dynamic worksheet, string range, int grad)
        {
            Builder.SetTextOrientation(worksheet, range, grad);
        }
        protected void SetTextOrientation(dynamic worksheet, int row, int col, int grad)
        {
            Builder.SetTextOrientation(worksheet, row, col, grad);
        }
        protected void SetTextOrientation(dynamic worksheet, int rowFrom, int colFrom, int rowTo, int colTo, int grad)
        {
            Builder.SetTextOrientation(worksheet, rowFrom, colFrom, rowTo, colTo, grad);
        }
        /// <summary>
        /// Both row and col are forwarded, and Builder decides how each is used.
        /// </summary>
        protected void SetColumnWidth(dynamic worksheet, int row, int col, int width)
        {
            Builder.SetColumnWidth(worksheet, row, col, width);
        }
        /// <summary>
        /// The alignment value uses the enum nested in CrsExcelHelperBase. The Y helpers below
        /// mirror these X overloads.
        /// </summary>
        protected void TextAligmentX(dynamic worksheet, string range, CrsExcelHelperBase.AligmentX aligment)
        {
            Builder.TextAligmentX(worksheet, range, aligment);
        }
        protected void TextAligmentX(dynamic worksheet, int row, int col, CrsExcelHelperBase.AligmentX aligment)
        {
            Builder.TextAligmentX(worksheet, row, col, aligment);
        }
        protected void TextAligmentY(dynamic worksheet, string range, CrsExcelHelperBase.AligmentY aligment)
        {
            Builder.TextAligmentY(worksheet, range, aligment);
        }
        protected void TextAligmentY(dynamic worksheet, int row, int col, CrsExcelHelperBase.AligmentY aligment)
        {
            Builder.TextAligmentY(worksheet, row, col, aligment);
        }
    }
}
