/*
 * Writes arrays of report values either into a chart series' numeric cache or into worksheet cells
 * through SetNumberSetInCell. Both methods turn missing entries into empty strings inside the
 * caller's array and swap commas for dots, so a value like 1,5 is written as "1.5".
 */
using System;
using System.IO;
using System.Linq;
using crs.model.Api;
using crs.model;
using crs.model.Reports;
using crs.Api;
using static crs.Api.WellInfo;
using OfficeOpenXml.Drawing;
using OfficeOpenXml.Drawing.Chart;
using OfficeOpenXml.Style;
using Stream = System.IO.Stream;
using DocumentFormat.OpenXml.Drawing.Charts;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml;
using UInt32Value = DocumentFormat.OpenXml.UInt32Value;

namespace crs.reports.FactReports
{
    internal sealed partial class RefactДбиВр : CrsExcelReportBuilderBase
    {
        private enum ContractorType
        {
            Nnb,
            Mud
        }

        /// <summary>
        /// Does nothing when points is null. A value whose index already has a point overwrites
        /// that point, even when the value is empty; otherwise a point is appended only for a
        /// non-empty value.
        /// </summary>
        void SetSerieValues(NumberingCache points, object[] values)
        {
            if (points != null)
            {
                var err = points.Elements<NumericPoint>();
                for (int i = 0; i < values.Length; i++)
                {
                    if (values[i] == null)
                    {
                        values[i] = "";
                    }
                    var err2 = err.FirstOrDefault(f => f.Index == i);
                    if (err2 != null)
                    {
                        err2.NumericValue = new NumericValue(values[i].ToString().Replace(",", "."));
                    }
                    else if (values[i] != "")
                    {
                        points.AppendChild(new NumericPoint
                        {
                            Index = (uint)i,
                            NumericValue = new NumericValue(values[i].ToString().Replace(",", "."))
                        });
                    }
                }
            }
        }

        void SetExcelValues(Stream excel, int startRow, int startCol, object[] values, bool vertical = true)
        {
            for (int i = 0; i < values.Length; i++)
            {
                // NaN is blanked as well as null, so such a cell gets an empty string instead of
                // "NaN".
                if (values[i] == null || values[i].Equals(double.NaN))
                {
                    values[i] = "";
                }
                // With startRow 3 and startCol 2, vertical fills rows 3, 4, 5 of column 2;
                // horizontal fills columns 2, 3, 4 of row 3.
                if (vertical)
                {
                    SetNumberSetInCell(excel, startCol, startRow + i, values[i].ToString().Replace(",", "."));
                }
                else
                {
                    SetNumberSetInCell(excel, startCol + i, startRow, values[i].ToString().Replace(",", "."));
                }
            }
        }
    }
}
