/*
 * Gives report builders derived from this class protected helpers for writing sheet names, single
 * cell values, blocks of values and formulas into a worksheet passed as dynamic. Each helper
 * passes its arguments unchanged to the same-named method on Builder, so cell addressing, null
 * handling and value conversion are decided there. Cells are addressed either by a range string or
 * by column and row numbers.
 */
using crs.model.Reports;
using System;


namespace crs.reports
{
    abstract partial class CrsExcelReportBuilderBase : ReportBuilderBase
    {
        /// <summary>
        /// Because names is a params array, callers may pass any number of names, including none.
        /// </summary>
        protected void SetExcelSheetName(dynamic worksheet, params string[] names)
        {
            Builder.SetExcelSheetName(worksheet, names);
        }

        protected void SetExcelValue(dynamic worksheet, string range, string value)
        {
            Builder.SetExcelValue(worksheet, range, value);
        }

        /// <summary>
        /// The nullable overloads let a missing value go straight through; what a null writes is
        /// left to Builder.
        /// </summary>
        protected void SetExcelValue(dynamic worksheet, string range, double? value)
        {
            Builder.SetExcelValue(worksheet, range, value);
        }

        protected void SetExcelValue(dynamic worksheet, string range, DateTime? value)
        {
            Builder.SetExcelValue(worksheet, range, value);
        }

        protected void SetExcelValue(dynamic worksheet, string range, TimeSpan? value)
        {
            Builder.SetExcelValue(worksheet, range, value);
        }

        /// <summary>
        /// In these overloads the column comes before the row.
        /// </summary>
        protected void SetExcelValue(dynamic worksheet, int col, int row, string value)
        {
            Builder.SetExcelValue(worksheet, col, row, value);
        }

        protected void SetExcelValue(dynamic worksheet, int col, int row, double? value)
        {
            Builder.SetExcelValue(worksheet, col, row, value);
        }

        protected void SetExcelValue(dynamic worksheet, int col, int row, DateTime? value)
        {
            Builder.SetExcelValue(worksheet, col, row, value);
        }

        protected void SetExcelValue(dynamic worksheet, int col, int row, TimeSpan? value)
        {
            Builder.SetExcelValue(worksheet, col, row, value);
        }

        /// <summary>
        /// The double is passed along with timeSpanSelector, which turns a double into a TimeSpan.
        /// </summary>
        protected void SetExcelValue(dynamic worksheet, string range, double? value, Func<double, TimeSpan> timeSpanSelector)
        {
            Builder.SetExcelValue(worksheet, range, value, timeSpanSelector);
        }

        protected void SetExcelValues(dynamic worksheet, string range, object[,] values)
        {
            Builder.SetExcelValues(worksheet, range, values);
        }

        /// <summary>
        /// The block is given by two corners, col1 and row1 and then col2 and row2.
        /// </summary>
        protected void SetExcelValues(dynamic worksheet, int col1, int row1, int col2, int row2, object[,] values)
        {
            Builder.SetExcelValues(worksheet, col1, row1, col2, row2, values);
        }

        /// <summary>
        /// These take the same shapes as SetExcelValues but go to Builder's formula methods
        /// instead.
        /// </summary>
        protected void SetExcelFormulaValues(dynamic worksheet, string range, object[,] values)
        {
            Builder.SetExcelFormulaValues(worksheet, range, values);
        }

        protected void SetExcelFormulaValues(dynamic worksheet, int col1, int row1, int col2, int row2, object[,] values)
        {
            Builder.SetExcelFormulaValues(worksheet, col1, row1, col2, row2, values);
        }

        protected void SetExcelFormula(dynamic worksheet, string range, string formula)
        {
            Builder.SetExcelFormula(worksheet, range, formula);
        }
    }
}
