/*
 * Writes a two-dimensional array into a worksheet range cell by cell, storing text that begins
 * with "=" as a formula and anything else as a plain value.
 */
using System;
using OfficeOpenXml;

using crs.model;
using OfficeOpenXml.Style;

namespace crs.reports
{
    partial class CrsEpPlusExcelHelper : CrsExcelHelperBase
    {
        /// <summary>
        /// The worksheet is reached through dynamic, so it must expose EPPlus-style Cells indexing,
        /// and values must be at least as large as the range, indexed row first then column.
        /// </summary>
        public override void SetExcelFormulaValues(Object worksheet, String range, object[,] values)
        {
            try
            {
                // Rows and columns run in 1-based worksheet coordinates, and the array is indexed
                // by subtracting the range start.
                int i = (worksheet as dynamic).Cells[range].Start.Row;

                while (i <= (worksheet as dynamic).Cells[range].End.Row)
                {
                    int j = (worksheet as dynamic).Cells[range].Start.Column;
                    while (j <= (worksheet as dynamic).Cells[range].End.Column)
                    {
                        // For range "B3:C4" the start is row 3, column 2, so cell (4,3) reads
                        // values[1,1]; null entries leave the cell untouched.
                        if (values[i - (worksheet as dynamic).Cells[range].Start.Row, j - (worksheet as dynamic).Cells[range].Start.Column] != null)
                        {
                            // The test uses ToString with an ordinal comparison, so any object
                            // whose text starts with "=" becomes a formula.
                            if (values[i - (worksheet as dynamic).Cells[range].Start.Row, j - (worksheet as dynamic).Cells[range].Start.Column].ToString().StartsWith("=", StringComparison.Ordinal))
                            {
                                (worksheet as dynamic).Cells[i, j].Formula = values[i - (worksheet as dynamic).Cells[range].Start.Row, j - (worksheet as dynamic).Cells[range].Start.Column].ToString();
                            }
                            else
                            {
                                (worksheet as dynamic).Cells[i, j].Value = values[i - (worksheet as dynamic).Cells[range].Start.Row, j - (worksheet as dynamic).Cells[range].Start.Column];
                            }
                        }
                        j++;
                    }

                    i++;
                }
            }
            catch (Exception ex)
            {

            }
        }
    }
}
