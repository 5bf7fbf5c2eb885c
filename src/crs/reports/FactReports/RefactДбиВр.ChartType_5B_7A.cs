/*
 * Fills templated chart slides of a presentation with report data. Both methods find a graphic
 * frame by name and follow its chart reference to the chart part. They overwrite the cached values
 * of series, picked by their label text, and write companion numbers into the chart's data
 * workbook stream. Then they move a named marker shape horizontally according to the month of
 * endDate. ChartType_5B handles a chart with line and bar series. ChartType_7A also replaces year
 * placeholders, splits one data row between a bar and a scatter series, and colours a percentage
 * text box by sign.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.IO.Compression;
using System.Linq;
using crs.model;
using crs.model.Reports;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Drawing.Charts;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Presentation;
using Chart = DocumentFormat.OpenXml.Drawing.Charts.Chart;
using Shape = DocumentFormat.OpenXml.Presentation.Shape;

namespace crs.reports.FactReports
{
    internal sealed partial class RefactДбиВр : CrsExcelReportBuilderBase
    {

        /// <summary>
        /// Expects data to hold at least four rows, mapped in order to two line series and two bar
        /// series, and interData four rows for the workbook. A missing frame returns early. A
        /// missing chart part, workbook part or chart only skips the chart filling, and the square
        /// is still moved.
        /// </summary>
        private void ChartType_5B(SlidePart slidePart, object[][] data, DateTime endDate, string chartName, string squareName, object[][] interData)
        {
            if (slidePart is null)
                return;

            // Matches the frame by its exact non-visual name, and only the first frame with that
            // name is used.
            var frameWithChart = slidePart!.Slide.CommonSlideData!.ShapeTree!.Elements<GraphicFrame>().FirstOrDefault(f => (string)f.NonVisualGraphicFrameProperties!.NonVisualDrawingProperties!.Name! == chartName);
            if (frameWithChart is null)
                return;

            var chartReference = frameWithChart.Descendants<ChartReference>().FirstOrDefault();
            if (chartReference is not null)
            {
                // The chart part is reached through the relationship id in the frame's chart
                // reference. If that id resolves to something other than a ChartPart, all chart
                // and workbook filling is skipped.
                var chartPart = slidePart.GetPartById(chartReference.Id!) as ChartPart;
                if (chartPart is not null)
                {
                    var chart = chartPart.ChartSpace.Descendants<Chart>().FirstOrDefault();

                    // Takes the first part owned by the chart part as the one whose stream the
                    // SetExcelValues calls write to, so the order of the owned parts decides the
                    // target.
                    var excelPart = chartPart.Parts.FirstOrDefault();
                    if (excelPart is not null)
                    {
                        var excelStream = excelPart.OpenXmlPart.GetStream();
                        if (excelStream is not null && chart is not null)
                        {
                            var plotArea = chart.Descendants<PlotArea>().FirstOrDefault();
                            if (plotArea is not null)
                            {
                                var lineSeries = plotArea.Descendants<LineChartSeries>();
                                if (lineSeries is not null)
                                {

                                    // Series are told apart by the text of their cached label
                                    // points, not by position. This one matches by substring and
                                    // the next by exact text. If no series matches, that data row
                                    // is simply not written to the chart.
                                    var serie = lineSeries.FirstOrDefault(f => f.Descendants<StringPoint>() is not null && f.Descendants<StringPoint>().FirstOrDefault(g => g.NumericValue.Text.Contains(@"Зак. бурением БП")) is not null);
                                    if (serie is not null)
                                    {
                                        SetSerieValues(serie.Descendants<NumberingCache>().FirstOrDefault(), data[0]);
                                    }
                                    serie = lineSeries.FirstOrDefault(f => f.Descendants<StringPoint>() is not null && f.Descendants<StringPoint>().FirstOrDefault(g => g.NumericValue.Text == @"Зак. бурением Факт/Прогноз") is not null);
                                    if (serie is not null)
                                    {
                                        SetSerieValues(serie.Descendants<NumberingCache>().FirstOrDefault(), data[1]);
                                    }
                                }
                                var barSeries = plotArea.Descendants<BarChartSeries>();
                                // Bar series are filled only when exactly two are present, so a
                                // template with more or fewer bar series leaves all of them
                                // untouched.
                                if (barSeries is not null && barSeries.Count() == 2)
                                {
                                    var serie = barSeries.FirstOrDefault(f => f.Descendants<StringPoint>() is not null && f.Descendants<StringPoint>().FirstOrDefault(g => g.NumericValue.Text.Contains(@"Кол-во бр. БП")) is not null);
                                    if (serie is not null)
                                    {
                                        SetSerieValues(serie.Descendants<NumberingCache>().FirstOrDefault(), data[2]);
                                    }
                                    serie = barSeries.FirstOrDefault(f => f.Descendants<StringPoint>() is not null && f.Descendants<StringPoint>().FirstOrDefault(g => g.NumericValue.Text.Contains(@"Кол-во бр. Факт/Прогноз")) is not null);
                                    if (serie is not null)
                                    {
                                        SetSerieValues(serie.Descendants<NumberingCache>().FirstOrDefault(), data[3]);
                                    }

                                }

                            }
                            // These writes run whenever the workbook stream and chart exist, even
                            // when no plot area or matching series was found.
                            SetExcelValues(excelStream, 10, 2, interData[0], false);
                            SetExcelValues(excelStream, 11, 2, interData[1], false);
                            SetExcelValues(excelStream, 14, 2, interData[2], false);
                            SetExcelValues(excelStream, 15, 2, interData[3], false);
                        }
                    }
                }
            }


            // The marker shape is looked up by squareName in the same shape tree and is moved only
            // when it is found.
            var Square = slidePart.Slide.CommonSlideData.ShapeTree.Elements<Shape>().FirstOrDefault(f => (string)f.NonVisualShapeProperties!.NonVisualDrawingProperties!.Name! == squareName);
            if (!(Square is null))
            {
                var width2 = frameWithChart!.Transform!.Extents!.Cx;
                var delta = frameWithChart!.Transform!.Offset!.X;
                // Only X changes. Month 1 gives 615797 and each later month adds 519000, so March
                // gives 615797 + 2 * 519000 = 1653797.
                Square.ShapeProperties!.Transform2D!.Offset!.X = 615797 + (endDate.Month - 1) * 519000;
            }

        }


        /// <summary>
        /// Expects data[0] to have at least 15 entries, data[1] a full row for the "line" series
        /// and the workbook, and interData four rows of at least 12 entries each. The percentage
        /// text box is updated before the frame lookup, so it changes even when chartName matches
        /// no frame.
        /// </summary>
        private void ChartType_7A(SlidePart slidePart, object[][] data, DateTime endDate, string chartName, double roundVal, object[][] interData)
        {
            if (slidePart is null)
                return;
            // The text box is found by the name chartName + "_percent". Its colour is one of three
            // codes, chosen by whether roundVal is positive, negative or zero.
            ChangeTextInTexbox(slidePart, chartName + "_percent", "perc", roundVal.ToString("#.#"), roundVal > 0 ? "FF0000" : roundVal < 0 ? "00B050" : "545353");
            var frameWithChart = slidePart!.Slide.CommonSlideData!.ShapeTree!.Elements<GraphicFrame>().FirstOrDefault(f => (string)f.NonVisualGraphicFrameProperties!.NonVisualDrawingProperties!.Name! == chartName);

            if (frameWithChart is null)
                return;

            var chartReference = frameWithChart.Descendants<ChartReference>().FirstOrDefault();
            if (chartReference is not null)
            {
                var chartPart = slidePart.GetPartById(chartReference.Id!) as ChartPart;
                if (chartPart is not null)
                {
                    var chart = chartPart.ChartSpace.Descendants<Chart>().FirstOrDefault();

                    var excelPart = chartPart.Parts.FirstOrDefault();
                    if (excelPart is not null)
                    {
                        var excelStream = excelPart.OpenXmlPart.GetStream();
                        if (excelStream is not null && chart is not null)
                        {
                            SetExcelValues(excelStream, 2, 2, data[1], false);
                            // Writes the previous and the current year into cells in columns B and
                            // P, replacing the placeholders 20xx and CurYear. This keeps the
                            // workbook headers in line with the labels rewritten in the chart
                            // cache below.
                            ChangeTextInCell(excelStream, 1, "B", 1, (endDate.Year - 1).ToString(), "20xx");
                            ChangeTextInCell(excelStream, 1, "P", 1, endDate.Year.ToString(), "CurYear");

                            var plotArea = chart.Descendants<PlotArea>().FirstOrDefault();
                            if (plotArea is not null)
                            {
                                var strPoint = plotArea.Descendants<StringPoint>();
                                if(strPoint is not null)
                                {
                                    // Every string point in the plot area is checked, category and
                                    // series labels alike. A point is replaced only when its whole
                                    // text equals a placeholder: for an endDate in year Y, 20xx
                                    // becomes Y - 1 and CurYear becomes Y.
                                    strPoint.ForEach(f => 
                                    {
                                        
                                        if (f.NumericValue.Text == @"20xx")
                                        {
                                            f.NumericValue.Text = f.NumericValue.Text.Replace("20xx", (endDate.Year - 1).ToString());
                                        }
                                        if (f.NumericValue.Text == @"CurYear")
                                        {
                                            f.NumericValue.Text = f.NumericValue.Text.Replace("CurYear", (endDate).Year.ToString());
                                        }
                                    });
                                }
                                var barSeries = plotArea.Descendants<BarChartSeries>();
                                if (barSeries is not null)
                                {
                                    // The bar series with this label gets only positions 0, 13 and
                                    // 14 of data[0]. The other positions stay null, which leaves
                                    // the monthly points to the scatter series below.
                                    var serie = barSeries.FirstOrDefault(f => f.Descendants<StringPoint>() is not null && f.Descendants<StringPoint>().FirstOrDefault(g => g.NumericValue.Text.Contains(@"ННС Факт")) is not null);
                                    if (serie is not null)
                                    {
                                        var vals = new object[data[0].Length];
                                        vals[0] = data[0][0];
                                        vals[13] = data[0][13];
                                        vals[14] = data[0][14];
                                        SetSerieValues(serie.Descendants<NumberingCache>().FirstOrDefault(), vals);                        
                                    }
                                }
                                var scatterSeries = plotArea.Descendants<ScatterChartSeries>();
                                if (scatterSeries is not null)
                                {
                                    var serie = scatterSeries.FirstOrDefault(f => f.Descendants<StringPoint>() is not null && f.Descendants<StringPoint>().FirstOrDefault(g => g.NumericValue.Text.Contains(@"ННС Факт")) is not null);
                                    if (serie is not null)
                                    {
                                        var vals = new object[data[0].Length];
                                        // Copies the twelve monthly entries 1 to 12, the
                                        // complement of the bar series positions. The two series
                                        // share one row without overlapping.
                                        for (var i = 1; i < 13; i++)
                                        {
                                            vals[i] = data[0][i];
                                        }
                                        SetSerieValues(serie.Descendants<NumberingCache>().FirstOrDefault(), vals);
                                    }
                                    // The series whose label is exactly "line" receives data[1],
                                    // the same row that was written to the workbook above.
                                    serie = scatterSeries.FirstOrDefault(f => f.Descendants<StringPoint>() is not null && f.Descendants<StringPoint>().FirstOrDefault(g => g.NumericValue.Text == "line") is not null);
                                    if (serie is not null)
                                    {
                                        SetSerieValues(serie.Descendants<NumberingCache>().FirstOrDefault(), data[1]);
                                    }

                                }

                            }
                            // Writes four interData values for each of twelve months into two
                            // adjacent columns and two rows. After every third month the column
                            // skips three extra: months 0, 1 and 2 use columns 2, 5 and 8, month 3
                            // jumps to 2 + 9 + 3 = 14, and month 6 to 26.
                            for (var i = 0; i < 12; i++)
                            {
                                var col = 2 + i * 3 + i / 3 * 3;
                                // ToString is called on each entry, so entries must be non-null.
                                // Replacing commas with points turns a comma decimal separator
                                // into a point before the value is passed as number text.
                                SetNumberSetInCell(excelStream, col, 11, interData[0][i].ToString().Replace(@",", @"."));
                                SetNumberSetInCell(excelStream, col, 12, interData[1][i].ToString().Replace(@",", @"."));
                                SetNumberSetInCell(excelStream, col+1, 11, interData[2][i].ToString().Replace(@",", @"."));
                                SetNumberSetInCell(excelStream, col+1, 12, interData[3][i].ToString().Replace(@",", @"."));
                            }
                        }
                    }
                }
            }

            // The marker is found by chartName + "_squareMnth" and placed with the same month
            // formula as in ChartType_5B.
            var Square = slidePart.Slide.CommonSlideData.ShapeTree.Elements<Shape>().FirstOrDefault(f => (string)f.NonVisualShapeProperties!.NonVisualDrawingProperties!.Name! == chartName + "_squareMnth");
            if (!(Square is null))
            {
                var width2 = frameWithChart!.Transform!.Extents!.Cx;
                var delta = frameWithChart!.Transform!.Offset!.X;
                Square.ShapeProperties!.Transform2D!.Offset!.X = 615797 + (endDate.Month - 1) * 519000;
            }

        }

        

    }
}
