/*
 * Fills three chart templates on a presentation slide with report data. Each method finds a
 * graphic frame by its shape name, follows its chart reference to the chart part, and opens the
 * chart's first child part as a stream for the workbook writers. It then updates the cached series
 * values inside the chart XML. Series are picked by text in their cached string points, so a
 * template whose legend text differs leaves that series untouched. Placeholder tokens in labels,
 * titles and workbook cells are swapped for values derived from the end date. Every lookup that
 * finds nothing ends that branch quietly rather than throwing.
 */
namespace crs.reports.FactReports
{
    using crs.model.Reports;
    using DocumentFormat.OpenXml.Drawing.Charts;
    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.Presentation;
    using System;
    using System.Linq;

    internal sealed partial class RefactДбиВр : CrsExcelReportBuilderBase
    {
        /// <summary>
        /// Fills the fact and fact/forecast bar chart named "PELDEREN-Новый порт" plus prefix. It
        /// also swaps the year and month placeholders in the chart labels and its workbook. data[0]
        /// feeds the fact series and data[1] feeds the fact/forecast series.
        /// </summary>
        private void ChartType_15(SlidePart slidePart, object[][] data, DateTime endDate, string prefix)
        {
            if (slidePart != null)
            {
                // The frame name must equal the fixed name with prefix appended exactly; an empty
                // prefix matches the bare name, and if no frame matches the slide is left
                // unchanged.
                var part = slidePart.Slide.CommonSlideData.ShapeTree.Elements<GraphicFrame>().FirstOrDefault(f => (string)f.NonVisualGraphicFrameProperties.NonVisualDrawingProperties.Name == "PELDEREN-Новый порт" + prefix);
                if (part != null)
                {
                    var chartReference = part.Descendants<ChartReference>().FirstOrDefault();
                    if (chartReference != null)
                    {
                        // The relationship id from the chart reference is resolved on the slide
                        // part; any target that is not a ChartPart skips the rest of the method.
                        if (slidePart.GetPartById(chartReference.Id) is ChartPart chartPart)
                        {
                            var chart = chartPart.ChartSpace.Descendants<Chart>().FirstOrDefault();

                            // The chart's first child part is taken as the embedded workbook, and
                            // its stream is shared by every workbook write below.
                            var idPair = chartPart.Parts.FirstOrDefault();
                            if (idPair != null)
                            {
                                var stream = idPair.OpenXmlPart.GetStream();
                                if (stream != null)
                                {
                                   // The workbook tokens are filled from the end date: for month 3
                                   // of year Y, "last" becomes Y-1, "cur" and the C2 cell become
                                   // Y, and "month" becomes 3 with no leading zero.
                                   ChangeTextInCell(stream, 13, "A", 3, (endDate.Year - 1).ToString(), "last");
                                   ChangeTextInCell(stream, 13, "A", 4, endDate.Year.ToString(), "cur");
                                   ChangeTextInCell(stream, 13, "B", 2, endDate.Month.ToString(), "month");
                                   ChangeTextInCell(stream, 13, "C", 2, endDate.Year.ToString(), "cur");
                                    var plotArea = chart.Descendants<PlotArea>().FirstOrDefault();
                                    if (plotArea != null)
                                    {
                                        var stringPoints = plotArea.Descendants<StringPoint>();
                                        if (stringPoints != null)
                                        {
                                            // Tokens in the chart's own cached labels are replaced
                                            // in turn. A year or month number holds no letters, so
                                            // an earlier replacement can never create a later
                                            // token.
                                            stringPoints.ForEach(f =>
                                            {
                                                if (f.NumericValue.Text.Contains("cur"))
                                                {
                                                    f.NumericValue.Text = f.NumericValue.Text.Replace("cur", endDate.Year.ToString());
                                                }
                                                if (f.NumericValue.Text.Contains("last"))
                                                {
                                                    f.NumericValue.Text = f.NumericValue.Text.Replace("last", (endDate.Year - 1).ToString());
                                                }
                                                if (f.NumericValue.Text.Contains("month"))
                                                {
                                                    f.NumericValue.Text = f.NumericValue.Text.Replace("month", endDate.Month.ToString());
                                                }
                                            });
                                        }

                                        var serieTexts = plotArea.Descendants<BarChartSeries>();
                                        // The series are filled only when the plot area holds
                                        // exactly two bar series; with any other count, neither
                                        // the chart cache nor the workbook gets data.
                                        if (serieTexts != null && serieTexts.Count() == 2)
                                        {
                                            // The trailing space in "Факт " keeps this match off
                                            // the second series, whose label has a slash straight
                                            // after the same word, so "Факт/Прогноз" does not
                                            // contain "Факт ".
                                            var serie = serieTexts.FirstOrDefault(f => f.Descendants<StringPoint>() != null
                                                    && f.Descendants<StringPoint>().FirstOrDefault(g => g.NumericValue.Text.Contains("Факт ")) != null);
                                            if (serie != null)
                                            {
                                                // The chart's numeric cache and the workbook get the
                                                // same array, so the slide and its source data
                                                // agree; if no cache exists, null is passed on.
                                                SetSerieValues(serie.Descendants<NumberingCache>().FirstOrDefault(), data[0]);
                                                SetExcelValues(stream, 3, 2, data[0], false);
                                            }

                                            serie = serieTexts.FirstOrDefault(f => f.Descendants<StringPoint>() != null
                                                    && f.Descendants<StringPoint>().FirstOrDefault(g => g.NumericValue.Text.Contains("Факт/Прогноз")) != null);
                                            if (serie != null)
                                            {
                                                SetSerieValues(serie.Descendants<NumberingCache>().FirstOrDefault(), data[1]);
                                                // The second series goes to the workbook with
                                                // different numeric arguments from the first (4, 3
                                                // rather than 3, 2), while the fourth argument stays
                                                // false.
                                                SetExcelValues(stream, 4, 3, data[1], false);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills a chart whose frame is named by chartName. One line series takes data[0], and two
        /// bar series, found by their legend text, take data[1] and data[2]. interData goes only to
        /// the workbook, and the shape named squareName is then moved sideways by month. data needs
        /// at least three elements when those series exist, and interData always needs three once
        /// the stream and chart are found.
        /// </summary>
        private void ChartType_17(SlidePart slidePart, object[][] data, DateTime endDate,
            string chartName, string squareName, object[][] interData
            )
        {
            if (slidePart != null)
            {
                var part = slidePart.Slide.CommonSlideData.ShapeTree.Elements<GraphicFrame>().FirstOrDefault(f => (string)f.NonVisualGraphicFrameProperties.NonVisualDrawingProperties.Name == chartName);                
                if (part != null)
                {
                    var chartReference = part.Descendants<ChartReference>().FirstOrDefault();
                    if (chartReference != null)
                    {
                        if (slidePart.GetPartById(chartReference.Id) is ChartPart chartPart)
                        {
                            var chart = chartPart.ChartSpace.Descendants<Chart>().FirstOrDefault();
                            var idPair = chartPart.Parts.FirstOrDefault();
                            if (idPair != null)
                            {
                                var stream = idPair.OpenXmlPart.GetStream();
                                // Unlike ChartType_15, a missing chart element is checked here,
                                // and that check also guards the workbook writes below.
                                if (stream != null && chart != null)
                                {
                                    var plotArea = chart.Descendants<PlotArea>().FirstOrDefault();
                                    if (plotArea != null)
                                    {
                                        var serieTexts = plotArea.Descendants<LineChartSeries>();
                                        // The line series is filled whatever the number of line
                                        // series, but only the first one whose cached text holds
                                        // the label is used.
                                        if (serieTexts != null)
                                        {
                                            var serie = serieTexts.FirstOrDefault(f => f.Descendants<StringPoint>() != null 
                                                    && f.Descendants<StringPoint>().FirstOrDefault(g => g.NumericValue.Text.Contains("С УВ в составе притока, %")) != null);
                                            if (serie != null)
                                            {
                                                SetSerieValues(serie.Descendants<NumberingCache>().FirstOrDefault(), data[0]);
                                            }
                                        }

                                        var serieTexts2 = plotArea.Descendants<BarChartSeries>();
                                        // As in ChartType_15, the bar series are filled only when
                                        // exactly two exist.
                                        if (serieTexts2 != null && serieTexts2.Count() == 2)
                                        {
                                            var serie = serieTexts2.FirstOrDefault(f => f.Descendants<StringPoint>() != null
                                                    && f.Descendants<StringPoint>().FirstOrDefault(g => g.NumericValue.Text.Contains("Кол-во законченных исп. объектов БП")) != null);
                                            if (serie != null)
                                            {
                                                SetSerieValues(serie.Descendants<NumberingCache>().FirstOrDefault(), data[1]);
                                            }

                                            // Both bar labels share the same leading words and
                                            // differ only in their ending, so each search matches
                                            // just its own series.
                                            serie = serieTexts2.FirstOrDefault(f => f.Descendants<StringPoint>() != null
                                                    && f.Descendants<StringPoint>().FirstOrDefault(g => g.NumericValue.Text.Contains("Кол-во законченных исп. объектов Факт/Прогноз")) != null);
                                            if (serie != null)
                                            {
                                                SetSerieValues(serie.Descendants<NumberingCache>().FirstOrDefault(), data[2]);
                                            }
                                        }
                                    }
                                    // interData is written out of order: element 1, then 2, then
                                    // 0, each with its own first argument (7, 8, 11). These writes
                                    // run whenever the stream and chart exist, even without a plot
                                    // area.
                                    SetExcelValues(stream, 7, 2, interData[1], false);
                                    SetExcelValues(stream, 8, 2, interData[2], false);
                                    SetExcelValues(stream, 11, 2, interData[0], false);
                                }
                            }
                        }
                    }
                    // The marker shape is looked up whenever the frame was found, even if the
                    // chart part or its workbook was missing, so it still moves when the chart
                    // data could not be filled.
                    var shape = slidePart.Slide.CommonSlideData.ShapeTree.Elements<DocumentFormat.OpenXml.Presentation.Shape>().FirstOrDefault(f => (string)f.NonVisualShapeProperties.NonVisualDrawingProperties.Name == squareName);
                    {
                        if (shape != null)
                        {
                            var width = part.Transform.Extents.Cx;
                            var left = part.Transform.Offset.X;

                            // The offset grows by a fixed step per month from a base for month 1:
                            // month 1 gives 615797, and month 12 gives 615797 + 11 * 519000 =
                            // 6324797. The frame's own width and position are not used.
                            shape.ShapeProperties.Transform2D.Offset.X = 615797 + (endDate.Month - 1) * 519000;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills a bar and line chart named chartName. It puts the end year and a formatted percent
        /// into the title, writes six data arrays to the workbook, and puts five of them into chart
        /// series. data must hold at least six elements once the workbook stream is found.
        /// </summary>
        private void ChartType_18A(SlidePart slidePart, object[][] data, DateTime endDate, string chartName, double percent)
        {
            if (slidePart != null)
            {
                var part = slidePart.Slide.CommonSlideData.ShapeTree.Elements<GraphicFrame>().FirstOrDefault(f => (string)f.NonVisualGraphicFrameProperties.NonVisualDrawingProperties.Name == chartName);
                if (part != null)
                {
                    var chartReference = part.Descendants<ChartReference>().FirstOrDefault();
                    if (chartReference != null)
                    {
                        if (slidePart.GetPartById(chartReference.Id) is ChartPart chartPart)
                        {
                            var chart = chartPart.ChartSpace.Descendants<Chart>().FirstOrDefault();

                            var title = chart.Descendants<Title>().FirstOrDefault();
                            if (title != null)
                            {
                                // Title tokens are replaced inside each text run separately, so a
                                // token split across two runs would stay unreplaced.
                                title.Descendants<DocumentFormat.OpenXml.Drawing.Run>().ForEach(f =>
                                {
                                    if (f.Text.Text.Contains("cur"))
                                    {
                                        f.Text.Text = f.Text.Text.Replace("cur", endDate.Year.ToString());
                                    }
                                    if (f.Text.Text.Contains("percent"))
                                    {
                                        // The "#.#" format drops trailing and leading zeros: 12.34
                                        // gives "12.3", 0.5 gives ".5", and 0 gives an empty
                                        // string.
                                        f.Text.Text = f.Text.Text.Replace("percent", percent.ToString("#.#"));
                                    }
                                });
                            }

                            var idPair = chartPart.Parts.FirstOrDefault();
                            if (idPair != null)
                            {
                                var stream = idPair.OpenXmlPart.GetStream();
                                if (stream != null)
                                {
                                    // All six arrays share the same first argument and increasing
                                    // second arguments (2 to 7), and unlike the other charts they
                                    // pass true as the flag.
                                    SetExcelValues(stream, 2, 2, data[0], true);
                                    SetExcelValues(stream, 2, 3, data[1], true);
                                    SetExcelValues(stream, 2, 4, data[2], true);
                                    SetExcelValues(stream, 2, 5, data[3], true);
                                    SetExcelValues(stream, 2, 6, data[4], true);
                                    SetExcelValues(stream, 2, 7, data[5], true);

                                    var plotArea = chart.Descendants<PlotArea>().FirstOrDefault();
                                    if (plotArea != null)
                                    {
                                        var serieTexts = plotArea.Descendants<BarChartSeries>();
                                        // No series count is checked here; each of the four bar
                                        // labels is searched on its own, and any that is absent is
                                        // skipped.
                                        if (serieTexts != null)
                                        {
                                            var serie = serieTexts.FirstOrDefault(f => f.Descendants<StringPoint>() != null
                                                    && f.Descendants<StringPoint>().FirstOrDefault(g => g.NumericValue.Text.Contains("Ремонт, час")) != null);
                                            if (serie != null)
                                            {
                                                SetSerieValues(serie.Descendants<NumberingCache>().FirstOrDefault(), data[0]);
                                            }

                                            serie = serieTexts.FirstOrDefault(f => f.Descendants<StringPoint>() != null
                                                    && f.Descendants<StringPoint>().FirstOrDefault(g => g.NumericValue.Text.Contains("Простои, час")) != null);
                                            if (serie != null)
                                            {
                                                SetSerieValues(serie.Descendants<NumberingCache>().FirstOrDefault(), data[1]);
                                            }

                                            serie = serieTexts.FirstOrDefault(f => f.Descendants<StringPoint>() != null
                                                    && f.Descendants<StringPoint>().FirstOrDefault(g => g.NumericValue.Text.Contains("Осложнения, час")) != null);
                                            if (serie != null)
                                            {
                                                SetSerieValues(serie.Descendants<NumberingCache>().FirstOrDefault(), data[2]);
                                            }

                                            // data[4] goes only to the workbook; no chart series
                                            // gets it.
                                            serie = serieTexts.FirstOrDefault(f => f.Descendants<StringPoint>() != null
                                                    && f.Descendants<StringPoint>().FirstOrDefault(g => g.NumericValue.Text.Contains("Аварии, час")) != null);
                                            if (serie != null)
                                            {
                                                SetSerieValues(serie.Descendants<NumberingCache>().FirstOrDefault(), data[3]);
                                            }
                                        }

                                        // The first line series gets data[5] whatever its label,
                                        // so a template with more than one line series fills only
                                        // the first.
                                        var serie2 = plotArea.Descendants<LineChartSeries>().FirstOrDefault();
                                        if (serie2 != null)
                                        {
                                            SetSerieValues(serie2.Descendants<NumberingCache>().FirstOrDefault(), data[5]);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
