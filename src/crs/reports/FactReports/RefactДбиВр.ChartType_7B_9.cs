/*
 * Fills two kinds of PowerPoint charts on a slide with the figures for the year that ends at a
 * report date. Each method finds a graphic frame by its shape name, follows its chart reference to
 * the ChartPart, and opens the first part under that ChartPart as a stream, treated as the chart's
 * embedded workbook. It then writes values and year or month labels into workbook cells and
 * rewrites the chart's cached labels and series numbers, so the slide shows the new figures
 * without a refresh. Last, it moves a marker shape sideways to the column of the report month.
 */
using System;
using System.Linq;
using System.Collections.Concurrent;
using System.Windows;
using crs.model;
using crs.model.Reports;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml.Drawing.Charts;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Presentation;
using DocumentFormat.OpenXml.Spreadsheet;
using Microsoft.VisualBasic.FileIO;
using CategoryAxis = DocumentFormat.OpenXml.Drawing.Charts.CategoryAxis;
using Chart = DocumentFormat.OpenXml.Drawing.Charts.Chart;
using ChartSpace = DocumentFormat.OpenXml.Drawing.Charts.ChartSpace;
using DataTable = System.Data.DataTable;
using GraphicFrame = DocumentFormat.OpenXml.Presentation.GraphicFrame;
using LineChart = DocumentFormat.OpenXml.Drawing.Charts.LineChart;
using Shape = DocumentFormat.OpenXml.Presentation.Shape;
using Table = DocumentFormat.OpenXml.Drawing.Table;
namespace crs.reports.FactReports
{
    using System.Data;

    using crs.model;

    internal sealed partial class RefactДбиВр : CrsExcelReportBuilderBase
    {


        /// <summary>
        /// Expects data to have at least three rows: data[0] goes to workbook row 2 and to the line
        /// series matched by "Факт", data[1] only to workbook row 3, and data[2] to workbook row 4
        /// and to the bar series matched by "Факт/прогноз". When roundVal is given, it is also
        /// written as a percentage text.
        /// </summary>
        private void ChartType_9(SlidePart slidePart, object[][] data, DateTime endDate, string chartName, double? roundVal = null)
        {
            // A null slidePart makes the whole method do nothing, including the marker move.
            if (slidePart != null)
            {
                if (roundVal != null)
                {
                    // The colour follows the sign: 12.34 shows as "12.3" in FF0000, -5.6 as "5.6"
                    // after the sign in 00B050, and exactly zero picks 545353.
                    ChangeTextInTexbox(slidePart, $"{chartName}_percent", "perc", roundVal.Value.ToString("#.#"), roundVal > 0 ? "FF0000" : (roundVal < 0 ? "00B050" : "545353"));
                }
                // Takes the first frame whose drawing name equals chartName; when none matches,
                // all chart work is skipped but the marker below is still looked up.
                var foundChart = slidePart.Slide.CommonSlideData.ShapeTree.Elements<GraphicFrame>()
              .FirstOrDefault(f => (string)f.NonVisualGraphicFrameProperties.NonVisualDrawingProperties.Name == chartName);
                if (foundChart != null)
                {
                    var chartReference =
                        foundChart.Descendants<ChartReference>()
                            .FirstOrDefault();

                    if (chartReference != null)
                    {
                        // The "as" cast yields null when the related part is not a chart, which
                        // ends the chart work quietly.
                        var chartPart = slidePart.GetPartById(chartReference.Id) as ChartPart;

                        if (chartPart != null)
                        {
                            var chart = chartPart.ChartSpace.Descendants<Chart>().FirstOrDefault();
                            // Only the first child part of the chart is used, and its stream is
                            // the one the cell helpers edit.
                            var idPart = chartPart.Parts.FirstOrDefault();

                            if (idPart != null)
                            {
                                var excelData = idPart.OpenXmlPart.GetStream();
                                if (excelData != null && chart != null)
                                {
                                    // Each data row is written to its own consecutive sheet row
                                    // from the same starting position; fewer than three rows in
                                    // data throws an IndexOutOfRangeException here.
                                    SetExcelValues(excelData, 2, 2, data[0], false);
                                    SetExcelValues(excelData, 3, 2, data[1], false);
                                    SetExcelValues(excelData, 4, 2, data[2], false);
                                    var plot = chart.Descendants<PlotArea>().FirstOrDefault();

                                    // Each call names a placeholder token in its last argument and
                                    // the text to put in its place; for endDate 2024-03-31, "last"
                                    // becomes "2023", "num" becomes "3", "cur" becomes "2024" and
                                    // "БП cur" becomes "БП 2024".
                                    ChangeTextInCell(excelData, 1, "B", 1, $"{endDate.Year - 1}", "last");
                                    ChangeTextInCell(excelData, 1, "O", 1, $"{endDate.Month}", "num");
                                    ChangeTextInCell(excelData, 1, "P", 1, $"{endDate.Year}", "cur");
                                    ChangeTextInCell(excelData, 1, "A", 3, $"БП {endDate.Year}", "БП cur");
                                    ChangeTextInCell(excelData, 1, "A", 4, $"{endDate.Year}", "cur");
                                    ChangeTextInCell(excelData, 1, "A", 2, $"{endDate.Year - 1}", "last");
                                    if (plot != null)
                                    {
                                        // The chart keeps its own cached copies of the category
                                        // and series labels, so the same tokens are replaced there
                                        // as well; without this, the slide would show the raw
                                        // tokens until the chart is refreshed.
                                        var strPonts = plot.Descendants<StringPoint>();
                                        if (strPonts != null)
                                        {
                                            strPonts.ForEach(f =>
                                            {
                                                // Matching uses Contains, so a label such as "БП
                                                // cur" keeps its prefix and only the token part
                                                // changes; "last" is replaced first, and its result
                                                // holds no later token.
                                                if (f.NumericValue.Text.Contains("last"))
                                                {
                                                    f.NumericValue.Text = f.NumericValue.Text.Replace("last", $"{endDate.Year - 1}");
                                                }
                                                if (f.NumericValue.Text.Contains("cur"))
                                                {
                                                    f.NumericValue.Text = f.NumericValue.Text.Replace("cur", $"{endDate.Year}");
                                                }
                                                if (f.NumericValue.Text.Contains("num"))
                                                {
                                                    f.NumericValue.Text = f.NumericValue.Text.Replace("num", $"{endDate.Month}");
                                                }
                                            });
                                        }
                                        var graphSeries = plot.Descendants<BarChartSeries>();
                                        if (graphSeries != null)
                                        {
                                            // Picks the first bar series whose cached strings,
                                            // including its name, contain "Факт/прогноз", and
                                            // overwrites its number cache with data[2].
                                            var line = graphSeries.FirstOrDefault(
                                                f =>
                                                    f.Descendants<StringPoint>() != null && f.Descendants<StringPoint>()
                                                        .FirstOrDefault(g => g.NumericValue.Text.Contains("Факт/прогноз"))
                                                        != null);
                                            if (line != null)
                                            {
                                                SetSerieValues(line.Descendants<NumberingCache>().FirstOrDefault(), data[2]);

                                            }
                                        }
                                        var graphSeries1 = plot.Descendants<LineChartSeries>();
                                        if (graphSeries1 != null)
                                        {
                                            // Only line series are searched here, so a bar series
                                            // named "Факт/прогноз" cannot be chosen even though it
                                            // also contains "Факт".
                                            var line = graphSeries1.FirstOrDefault(
                                                f =>
                                                    f.Descendants<StringPoint>() != null && f.Descendants<StringPoint>()
                                                        .FirstOrDefault(g => g.NumericValue.Text.Contains("Факт"))
                                                        != null);
                                            if (line != null)
                                            {
                                                SetSerieValues(line.Descendants<NumberingCache>().FirstOrDefault(), data[0]);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // The marker shape is found by the name chartName followed by "_squareMnth".
                var square = slidePart.Slide.CommonSlideData.ShapeTree.Elements<Shape>()
              .FirstOrDefault(f => (string)f.NonVisualShapeProperties.NonVisualDrawingProperties.Name == $"{chartName}_squareMnth");

                if (square != null)
                {
                    var cx = foundChart?.Transform?.Extents?.Cx;
                    var chartX = foundChart?.Transform?.Offset?.X;
                    // The offset is in EMUs and steps by 519000 per month from the January
                    // position; for March it is 615797 + 2 * 519000 = 1653797.
                    square.ShapeProperties.Transform2D.Offset.X = 615797 + (endDate.Month - 1) * 519000;
                }
            }
        }
        /// <summary>
        /// Expects data[0] to hold at least 16 values (indices 0 to 15) and interData to hold four
        /// rows of at least 12 values; the marker name is passed in as squareName.
        /// </summary>
        private void ChartType_7B(
     SlidePart slidePart, object[][] data, DateTime endDate,
     string chartName, string squareName, object[][] interData)
        {
            if (slidePart != null)
            {
                // Unlike ChartType_9, every later step, including the marker move, sits inside
                // this match, so a missing frame leaves the slide unchanged.
                var foundChart = slidePart.Slide.CommonSlideData.ShapeTree.Elements<GraphicFrame>()
              .FirstOrDefault(f => (string)f.NonVisualGraphicFrameProperties.NonVisualDrawingProperties.Name == chartName);
                if (foundChart != null)
                {
                    var chartReference =
                        foundChart.Descendants<ChartReference>()
                            .FirstOrDefault();

                    if (chartReference != null)
                    {
                        var chartPart = slidePart.GetPartById(chartReference.Id) as ChartPart;

                        if (chartPart != null)
                        {
                            var chart = chartPart.ChartSpace.Descendants<Chart>().FirstOrDefault();
                            var idPart = chartPart.Parts.FirstOrDefault();

                            if (idPart != null)
                            {
                                var excelData = idPart.OpenXmlPart.GetStream();
                                if (excelData != null && chart != null)
                                {

                                    var plot = chart.Descendants<PlotArea>().FirstOrDefault();

                                    // This chart uses the tokens "20xx" for the previous year and
                                    // "CurYear" for the year of endDate.
                                    ChangeTextInCell(excelData, 1, "B", 1, $"{endDate.Year - 1}", "20xx");
                                    ChangeTextInCell(excelData, 1, "P", 1, $"{endDate.Year}", "CurYear");

                                    if (plot != null)
                                    {
                                        var strPonts = plot.Descendants<StringPoint>();
                                        if (strPonts != null)
                                        {
                                            strPonts.ForEach(f =>
                                            {
                                                // Equality is used here, not Contains, so only
                                                // points whose whole text is the token change;
                                                // "20xx" turns into "2023" for a 2024 endDate.
                                                if (f.NumericValue.Text == "20xx")
                                                {
                                                    f.NumericValue.Text = f.NumericValue.Text.Replace("20xx", $"{endDate.Year - 1}");
                                                }
                                                if (f.NumericValue.Text == "CurYear")
                                                {
                                                    f.NumericValue.Text = f.NumericValue.Text.Replace("CurYear", $"{endDate.Year}");
                                                }
                                                
                                            });
                                        }
                                        var graphSeries = plot.Descendants<BarChartSeries>();
                                        if (graphSeries != null)
                                        {
                                            // The bar series and the scatter series are both
                                            // matched by "ННС Факт", and each gets its own slice
                                            // of data[0].
                                            var line = graphSeries.FirstOrDefault(
                                                f =>
                                                    f.Descendants<StringPoint>() != null && f.Descendants<StringPoint>().FirstOrDefault(g => g.NumericValue.Text.Contains("ННС Факт")) != null);
                                            if (line != null)
                                            {
                                                // The copy keeps the full length of data[0], so the
                                                // point count stays the same; only index 0 and
                                                // indices 13 to 15 are filled and the rest stay
                                                // null.
                                                var curData = new object[data[0].Length];
                                                curData[0] = data[0][0];
                                                curData[13] = data[0][13];
                                                curData[14] = data[0][14];
                                                curData[15] = data[0][15];
                                                SetSerieValues(line.Descendants<NumberingCache>().FirstOrDefault(), curData);

                                            }
                                        }
                                        var graphSeries1 = plot.Descendants<ScatterChartSeries>();
                                        if (graphSeries1 != null)
                                        {
                                            var line = graphSeries1.FirstOrDefault(
                                                f =>
                                                    f.Descendants<StringPoint>() != null && f.Descendants<StringPoint>()
                                                        .FirstOrDefault(g => g.NumericValue.Text.Contains("ННС Факт"))
                                                        != null);
                                            if (line != null)
                                            {
                                                // The scatter series gets the twelve entries at
                                                // indices 1 to 12, with index 0 and indices 13
                                                // onward left null, so the two series share one data
                                                // row without overlapping.
                                                var curData = new object[data[0].Length];
                                                for (int i = 1; i < 13; i++)
                                                {
                                                    curData[i] = data[0][i];
                                                }
                                                SetSerieValues(line.Descendants<NumberingCache>().FirstOrDefault(), curData);

                                            }
                                        }
                                    }

                                    // This loop runs whenever the workbook stream and chart exist,
                                    // even when no plot area was found.
                                    for (int i = 0; i < 12; i++)
                                    {
                                        // Each month takes two rows, j and j + 1, and the rows
                                        // step by 3 within a quarter with 3 more skipped after
                                        // each quarter: i = 0, 1, 2 give 2, 5, 8; i = 3 gives 14;
                                        // i = 6 gives 26; i = 9 gives 38; and i = 11 gives 44.
                                        int j = 2 + i * 3 + i / 3 * 3;

                                        // Values are turned to text with the current culture, and
                                        // commas become dots, so 1,5 is written as "1.5"; a null
                                        // entry in interData throws a NullReferenceException here.
                                        SetNumberSetInCell(excelData, j, 11, interData[0][i].ToString().Replace(",", "."));
                                        SetNumberSetInCell(excelData, j, 12, interData[1][i].ToString().Replace(",", "."));
                                        SetNumberSetInCell(excelData, j + 1, 11, interData[2][i].ToString().Replace(",", "."));
                                        SetNumberSetInCell(excelData, j + 1, 12, interData[3][i].ToString().Replace(",", "."));
                                    }

                                }
                            }
                        }
                    }

                    // The marker lookup runs even when the chart part or its workbook was not
                    // found, as long as the frame exists.
                    var square = slidePart.Slide.CommonSlideData.ShapeTree.Elements<Shape>()
                  .FirstOrDefault(f => (string)f.NonVisualShapeProperties.NonVisualDrawingProperties.Name == squareName);

                    if (square != null)
                    {
                        var cx = foundChart.Transform.Extents.Cx;
                        var chartX = foundChart.Transform.Offset.X;
                        // Uses the same month step as ChartType_9, so both marker kinds line up
                        // with the same month columns.
                        square.ShapeProperties.Transform2D.Offset.X = 615797 + (endDate.Month - 1) * 519000;
                    }
                }
            }
        }
    }
}
