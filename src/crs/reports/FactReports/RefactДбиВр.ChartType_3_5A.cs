/*
 * Fills templated PowerPoint charts on a report slide with figures and date labels, and adds
 * formatted text to named text shapes. Each chart method finds a graphic frame by its shape name
 * and follows its chart reference to the ChartPart. It then picks series by the text of the string
 * points inside them and passes each series' number cache and a data row to SetSerieValues. The
 * stream of the chart part's first related part gets rows through SetExcelValues and label edits
 * through ChangeTextInCell. Label tokens last, cur and month are replaced only after series
 * matching, because the lookups depend on the untouched template text.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using crs.model.Reports;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml.Drawing.Charts;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Presentation;
using Chart = DocumentFormat.OpenXml.Drawing.Charts.Chart;
using GraphicFrame = DocumentFormat.OpenXml.Presentation.GraphicFrame;
using Shape = DocumentFormat.OpenXml.Presentation.Shape;
using TextBody = DocumentFormat.OpenXml.Presentation.TextBody;
using Paragraph = DocumentFormat.OpenXml.Drawing.Paragraph;
using Run = DocumentFormat.OpenXml.Drawing.Run;
using RunProperties = DocumentFormat.OpenXml.Drawing.RunProperties;
using Text = DocumentFormat.OpenXml.Drawing.Text;


namespace crs.reports.FactReports
{
    internal sealed partial class RefactДбиВр : CrsExcelReportBuilderBase

    {
        private double CheckDouble(object obj)
        {
            var result = Convert.ToDouble(obj);
            // Example: 1E-50 and -1E-50 both fall below the threshold and become 0, while 0.001 is
            // kept. Infinity passes through unchanged.
            if (double.IsNaN(result) ||
                Math.Abs(result) < 1.401298464324817E-45)
            {
                result = 0;
            }

            return result;
        }

        /// <summary>
        /// Appends a new paragraph holding one formatted run to the first shape whose name matches.
        /// Nothing happens if the slide part is null, no shape matches, or the shape has no text
        /// body.
        /// </summary>
        private void AddParagraphInTextBox(SlidePart slidePart, string name, string newText, string color = null, int fontSize = 800, bool bold = false)
        {
            if (slidePart != null)
            {
                // Shapes are matched by their non-visual name. Where several shapes share a name,
                // only the first one in tree order is used.
                var shapeInSlide = slidePart.Slide.CommonSlideData.ShapeTree
                                            .Elements<Shape>()
                                            .FirstOrDefault(f => f.NonVisualShapeProperties.NonVisualDrawingProperties.Name == name);

                if (shapeInSlide != null)
                {
                    var tx = shapeInSlide.Elements<TextBody>().FirstOrDefault();
                    if (tx != null)
                    {
                        // The paragraph goes after any existing paragraphs, so repeated calls
                        // stack lines downward in call order.
                        var paragraph = tx.AppendChild(new Paragraph());
                        var run = paragraph.AppendChild(new Run());
                        run.AppendChild(new Text(newText));
                        run.RunProperties = new RunProperties();
                        run.RunProperties.Bold = bold;
                        // In DrawingML the size is given in hundredths of a point, so the default
                        // of 800 renders as 8 pt.
                        run.RunProperties.FontSize = fontSize;
                        // The solid fill with an RGB hex child sets the run's text colour from the
                        // color argument.
                        var rgbColorModelHex = run.RunProperties.AppendChild(new SolidFill()).AppendChild(new RgbColorModelHex());

                        rgbColorModelHex.Val = new HexBinaryValue() { Value = color };
                    }

                }
            }
        }

        /// <summary>
        /// Works like AddParagraphInTextBox, but adds the run to the end of the shape's last
        /// paragraph, so the text continues on the same line.
        /// </summary>
        private static void AddRunInTextBox(SlidePart slidePart, string name, string newText, string color = null, int fontSize = 800, bool bold = false)
        {
            if (slidePart != null)
            {
                var shapeInSlide = slidePart.Slide.CommonSlideData.ShapeTree
                                            .Elements<Shape>()
                                            .FirstOrDefault(f => f.NonVisualShapeProperties.NonVisualDrawingProperties.Name == name);

                if (shapeInSlide != null)
                {
                    var tx = shapeInSlide.Elements<TextBody>().FirstOrDefault();
                    if (tx != null)
                    {
                        // If the text body has no paragraph, the call silently does nothing rather
                        // than creating one.
                        var paragraph = tx.Elements<Paragraph>().LastOrDefault();

                        if (paragraph != null)
                        {
                            var run = paragraph.AppendChild(new Run());
                            run.AppendChild(new Text(newText));
                            run.RunProperties = new RunProperties();
                            run.RunProperties.Bold = bold;
                            run.RunProperties.FontSize = fontSize;
                            var rgbColorModelHex = run.RunProperties.AppendChild(new SolidFill()).AppendChild(new RgbColorModelHex());

                            rgbColorModelHex.Val = new HexBinaryValue() { Value = color };
                        }

                    }

                }
            }
        }

        /// <summary>
        /// Writes three rows of data into a line chart and relabels it for endDate. data must hold
        /// at least three rows when the matching series exist: data[0] goes to the series labelled
        /// with last, data[1] to cur, and data[2] to the monthly average series.
        /// </summary>
        private void ChartType_3(SlidePart slidePart, object[][] data, DateTime endDate, string chartName)
        {
            // Инсерт данных
            if (slidePart != null)
            {

                // Charts are located by the graphic frame's shape name, so the template's frame
                // name must equal chartName.
                var objectFrame = slidePart.Slide.CommonSlideData.ShapeTree
                                            .Elements<GraphicFrame>()
                                            .FirstOrDefault(f => f.NonVisualGraphicFrameProperties.NonVisualDrawingProperties.Name == chartName);
                if (objectFrame != null)
                {
                    var chartReference = objectFrame.Descendants<ChartReference>().FirstOrDefault();
                    if (chartReference != null)
                    {
                        // The reference id is a relationship id on the slide part. Processing
                        // continues only if that id resolves to a ChartPart.
                        if (slidePart.GetPartById(chartReference.Id) is ChartPart chartPart)
                        {
                            var chart = chartPart.ChartSpace.Descendants<Chart>().FirstOrDefault();

                            // Only the first part related to the chart part is used. Its stream is
                            // shared by every SetExcelValues and ChangeTextInCell call below.
                            var idPartPair = chartPart.Parts.FirstOrDefault();
                            if (idPartPair != null)
                            {
                                Stream stream = idPartPair.OpenXmlPart.GetStream();
                                if (stream != null)
                                {
                                    if (chart != null)
                                    {
                                        var plotArea = chart.Descendants<PlotArea>().FirstOrDefault();
                                        if (plotArea != null)
                                        {
                                            var lineChartSeries = plotArea.Descendants<LineChartSeries>();

                                            if (lineChartSeries != null)
                                            {
                                                // This first lookup uses Contains on a prefix that
                                                // still ends in the last token. The next two lookups
                                                // require an exact match of the whole template
                                                // label.
                                                var chartSeries = lineChartSeries.FirstOrDefault(f =>
                                                    f.Descendants<StringPoint>() != null
                                                    && f.Descendants<StringPoint>().FirstOrDefault(g =>
                                                        g.NumericValue.Text.Contains("LTIF по функции (Добыча, ГРР, Крупные проекты) last г")
                                                    ) != null
                                                );
                                                if (chartSeries != null)
                                                {
                                                    // The cache and the stream are both written so that
                                                    // the drawn values and the stored sheet values
                                                    // agree. The numeric argument pairs (2,2), (2,3) and
                                                    // (2,4) differ only in their second number across
                                                    // the three series.
                                                    SetSerieValues(chartSeries.Descendants<NumberingCache>().FirstOrDefault(), data[0]);

                                                    SetExcelValues(stream, 2, 2, data[0], true);
                                                }

                                                chartSeries = lineChartSeries.FirstOrDefault(f =>
                                                    f.Descendants<StringPoint>() != null
                                                    && f.Descendants<StringPoint>().FirstOrDefault(g =>
                                                        g.NumericValue.Text == "LTIF по функции (Добыча, ГРР, Крупные проекты) cur г."
                                                    ) != null
                                                );
                                                if (chartSeries != null)
                                                {
                                                    SetSerieValues(chartSeries.Descendants<NumberingCache>().FirstOrDefault(), data[1]);

                                                    SetExcelValues(stream, 2, 3, data[1], true);
                                                }

                                                chartSeries = lineChartSeries.FirstOrDefault(f =>
                                                    f.Descendants<StringPoint>() != null
                                                    && f.Descendants<StringPoint>().FirstOrDefault(g =>
                                                        g.NumericValue.Text == "LTIF (средний) по функции за month мес. cur г."
                                                    ) != null
                                                );
                                                if (chartSeries != null)
                                                {
                                                    SetSerieValues(chartSeries.Descendants<NumberingCache>().FirstOrDefault(), data[2]);

                                                    SetExcelValues(stream, 2, 4, data[2], true);
                                                }
                                            }

                                            // Token replacement runs after the series lookups. If
                                            // it ran first, the labels containing last, cur or
                                            // month would no longer match and no series would be
                                            // filled.
                                            var stringPoint = plotArea.Descendants<StringPoint>();

                                            if (stringPoint != null)
                                            {
                                                stringPoint.ForEach(f =>
                                                {
                                                    // Example with endDate 2024-03-31: the label "… last
                                                    // г" becomes "… 2023 г", "cur" becomes 2024, and
                                                    // "month" becomes 3 (not zero-padded).
                                                    if (f.NumericValue.Text.Contains("last"))
                                                        f.NumericValue.Text = f.NumericValue.Text.Replace("last", (endDate.Year - 1).ToString());

                                                    if (f.NumericValue.Text.Contains("cur"))
                                                        f.NumericValue.Text = f.NumericValue.Text.Replace("cur", endDate.Year.ToString());

                                                    // The month check comes after the cur check, and
                                                    // neither token is a substring of the other, so a
                                                    // label with both tokens gets both replacements.
                                                    if (f.NumericValue.Text.Contains("month"))
                                                        f.NumericValue.Text = f.NumericValue.Text.Replace("month", endDate.Month.ToString());
                                                });
                                            }
                                        }

                                        // Cell edits run even when no plot area was found, as long
                                        // as the chart itself exists. Each call is given the
                                        // replacement value and the token it replaces.
                                        ChangeTextInCell(stream, 1, "B", 1, (endDate.Year - 1).ToString(), "last");
                                        ChangeTextInCell(stream, 1, "C", 1, endDate.Year.ToString(), "cur");
                                        ChangeTextInCell(stream, 1, "D", 1, endDate.Month.ToString(), "month");
                                        // D1 is processed twice, once for month and once for cur,
                                        // because the third series label holds both tokens.
                                        ChangeTextInCell(stream, 1, "D", 1, endDate.Year.ToString(), "cur");

                                    }
                                }
                            }
                        }
                    }
                }

            }

        }

        /// <summary>
        /// Fills two line series and two bar series of a chart from data[0] to data[3], writes four
        /// interData rows to the chart's stream, and then moves a marker shape horizontally to
        /// endDate's month. Unlike ChartType_3, the chart series caches here are not mirrored into
        /// the stream; only interData is.
        /// </summary>
        private void ChartType_5A(SlidePart slidePart, object[][] data, DateTime endDate, string chartName, string squareName, object[][] interData)
        {
            // Инсерт данных
            if (slidePart != null)
            {

                var objectFrame = slidePart.Slide.CommonSlideData.ShapeTree
                                            .Elements<GraphicFrame>()
                                            .FirstOrDefault(f => f.NonVisualGraphicFrameProperties.NonVisualDrawingProperties.Name == chartName);
                if (objectFrame != null)
                {
                    var chartReference = objectFrame.Descendants<ChartReference>().FirstOrDefault();
                    if (chartReference != null)
                    {
                        if (slidePart.GetPartById(chartReference.Id) is ChartPart chartPart)
                        {
                            var chart = chartPart.ChartSpace.Descendants<Chart>().FirstOrDefault();

                            var idPartPair = chartPart.Parts.FirstOrDefault();
                            if (idPartPair != null)
                            {

                                Stream stream = idPartPair.OpenXmlPart.GetStream();
                                if (stream != null)
                                {
                                    if (chart != null)
                                    {
                                        
                                        var plotArea = chart.Descendants<PlotArea>().FirstOrDefault();
                                        if (plotArea != null)
                                        {
                                            var lineChartSeries = plotArea.Descendants<LineChartSeries>();

                                            if (lineChartSeries != null)
                                            {
                                                // The first line series is found by a label
                                                // containing the БП text. The second needs the exact
                                                // "Факт/Прогноз" label.
                                                var chartSeries = lineChartSeries.FirstOrDefault(f =>
                                                    f.Descendants<StringPoint>() != null
                                                    && f.Descendants<StringPoint>().FirstOrDefault(g =>
                                                        g.NumericValue.Text.Contains("Ввод скв. БП")
                                                    ) != null
                                                );
                                                if (chartSeries != null)
                                                {
                                                    SetSerieValues(chartSeries.Descendants<NumberingCache>().FirstOrDefault(), data[0]);
                                                }

                                                chartSeries = lineChartSeries.FirstOrDefault(f =>
                                                    f.Descendants<StringPoint>() != null
                                                    && f.Descendants<StringPoint>().FirstOrDefault(g =>
                                                        g.NumericValue.Text == "Ввод скв. Факт/Прогноз"
                                                    ) != null
                                                );
                                                if (chartSeries != null)
                                                {
                                                    SetSerieValues(chartSeries.Descendants<NumberingCache>().FirstOrDefault(), data[1]);
                                                }
                                            }

                                            var barChartSeries = plotArea.Descendants<BarChartSeries>();

                                            // Bar series are filled only when exactly two exist. A
                                            // template with one or three bar series leaves data[2]
                                            // and data[3] unused.
                                            if (barChartSeries != null && barChartSeries.Count() == 2)
                                            {
                                                var chartSeries = barChartSeries.FirstOrDefault(f =>
                                                    f.Descendants<StringPoint>() != null
                                                    && f.Descendants<StringPoint>().FirstOrDefault(g =>
                                                        g.NumericValue.Text.Contains("Прирост добычи БП")
                                                    ) != null
                                                );
                                                if (chartSeries != null)
                                                {
                                                    SetSerieValues(chartSeries.Descendants<NumberingCache>().FirstOrDefault(), data[2]);
                                                }

                                                chartSeries = barChartSeries.FirstOrDefault(f =>
                                                    f.Descendants<StringPoint>() != null
                                                    && f.Descendants<StringPoint>().FirstOrDefault(g =>
                                                        g.NumericValue.Text.Contains("Прирост добычи Факт/Прогноз")
                                                    ) != null
                                                );
                                                if (chartSeries != null)
                                                {
                                                    SetSerieValues(chartSeries.Descendants<NumberingCache>().FirstOrDefault(), data[3]);
                                                }
                                            }
                                        }

                                        // These interData rows are written with the first numbers
                                        // 10, 11, 14 and 15, each with 2 as the second number.
                                        // They run whenever the chart exists, even with no plot
                                        // area.
                                        SetExcelValues(stream, 10, 2, interData[0], false);
                                        SetExcelValues(stream, 11, 2, interData[1], false);
                                        SetExcelValues(stream, 14, 2, interData[2], false);
                                        SetExcelValues(stream, 15, 2, interData[3], false);

                                    }
                                }
                            }
                        }
                    }

                    // The marker shape is searched even if the chart could not be resolved, but
                    // only when the named graphic frame exists.
                    var shapeInSlide = slidePart.Slide.CommonSlideData.ShapeTree.Elements<Shape>()
                                            .FirstOrDefault(f => f.NonVisualShapeProperties.NonVisualDrawingProperties.Name == squareName);
                    if (shapeInSlide != null)
                    {
                        // Offsets are in EMU. Each month shifts the shape right by 519000.
                        // Example: for endDate in March, X = 615797 + 2 × 519000 = 1653797.
                        // January keeps the base 615797.
                        shapeInSlide.ShapeProperties.Transform2D.Offset.X = 615797 + ((endDate.Month - 1) * 519000);
                    }

                }

            }

        }
    }
}
