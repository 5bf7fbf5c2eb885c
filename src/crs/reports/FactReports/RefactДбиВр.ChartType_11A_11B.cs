/*
 * Fills chart placeholders on presentation slides. Each method finds a graphic frame on the slide
 * whose shape name equals chartName, follows its first chart reference to the chart part, and uses
 * the chart part's first related part as the embedded workbook stream. ChartType_11A and
 * ChartType_11B replace tags such as "cur", "last", "percent" and "month" in titles, labels and
 * workbook cells, then pick bar series by phrases in their string caches and push data rows into
 * their number caches. ChartType_11A_excel writes rows only into the workbook. Each lookup is
 * guarded, so a missing frame, reference, part, stream or plot area ends the method with no
 * change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using crs.model.Reports;
using DocumentFormat.OpenXml.Drawing.Charts;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Presentation;

namespace crs.reports.FactReports
{
    internal sealed partial class RefactДбиВр : CrsExcelReportBuilderBase
    {
        /// <summary>
        /// Expects data to have at least eight rows: rows 0 to 6 feed the seven bar series in a
        /// fixed phrase order, and row 7 feeds the line series. The year of endDate replaces "cur"
        /// and the year before replaces "last", so endDate in year Y gives Y and Y-1. Bar values go
        /// only into the chart's number caches here. The workbook gets only the year labels and, in
        /// one case, the line total.
        /// </summary>
        private void ChartType_11A(SlidePart slidePart, object[][] data, DateTime endDate, string chartName, double percent)
        {
            // A null slide part leaves the presentation untouched.
            if (slidePart != null)
            {
                // пытаемся найти диаграмму
                GraphicFrame graphicFrame = slidePart.Slide.CommonSlideData.ShapeTree.Elements<GraphicFrame>()
                   .FirstOrDefault(f => f.NonVisualGraphicFrameProperties.NonVisualDrawingProperties.Name == chartName);

                if (graphicFrame != null)
                {
                    // the chart in the graphic frame and its ID
                    DocumentFormat.OpenXml.Drawing.Charts.ChartReference chartReference = graphicFrame.Descendants<DocumentFormat.OpenXml.Drawing.Charts.ChartReference>().FirstOrDefault();

                    // Only the first chart reference inside the frame is used.
                    if (chartReference != null)
                    {
                        // get the ChartPart
                        ChartPart chartPart = slidePart.GetPartById(chartReference.Id) as ChartPart;

                        // The as-cast yields null when the related part is not a chart part, and
                        // that ends the method here.
                        if (chartPart != null)
                        {
                            // the chart that is contained in the chartpart
                            DocumentFormat.OpenXml.Drawing.Charts.Chart chartFound = chartPart.ChartSpace.Descendants<DocumentFormat.OpenXml.Drawing.Charts.Chart>().FirstOrDefault();

                            // get the chart's title
                            DocumentFormat.OpenXml.Drawing.Charts.Title title = chartFound.Descendants<DocumentFormat.OpenXml.Drawing.Charts.Title>().FirstOrDefault();
                            // Title tags are replaced run by run. A tag split across two runs is
                            // not found.
                            if (title != null)
                            {
                                title.Descendants<DocumentFormat.OpenXml.Drawing.Run>().ForEach(f =>
                                {
                                    // "cur" is handled before "percent". Example: percent 12.34
                                    // formatted with "#.#" becomes 12.3, using the current
                                    // culture's decimal separator. Percent 0 gives an empty
                                    // string, because '#' digits are optional.
                                    if (f.Text.Text.Contains("cur"))
                                        f.Text.Text = f.Text.Text.Replace("cur", endDate.Year.ToString());
                                    if (f.Text.Text.Contains("percent"))
                                        f.Text.Text = f.Text.Text.Replace("percent", percent.ToString("#.#"));
                                });
                            }

                            // The first related part of the chart part is treated as the embedded
                            // workbook behind the chart. Its stream is passed to every
                            // cell-writing helper below.
                            IdPartPair part = chartPart.Parts.FirstOrDefault();
                            if (part != null)
                            {
                                // getting Excel file with data for chart
                                Stream stream = part.OpenXmlPart.GetStream();

                                if (stream != null)
                                {
                                    // Passes the previous year with tag "last" and the current
                                    // year with tag "20xx" to ChangeTextInCell. The numeric and
                                    // letter arguments pick the cells in the embedded workbook.
                                    ChangeTextInCell(stream, 1, "B", 2, (endDate.Year - 1).ToString(), "last");
                                    ChangeTextInCell(stream, 1, "A", 115, endDate.Year.ToString(), "20xx");

                                    // plotArea типа BarChart (барная диаграмма)
                                    PlotArea plotArea = chartFound.Descendants<PlotArea>().FirstOrDefault();
                                    if (plotArea != null)
                                    {
                                        // подписываем оси (меняем теги cur и last на нужные цифры)
                                        IEnumerable<StringPoint> stringPoints = plotArea.Descendants<StringPoint>();
                                        if (stringPoints != null)
                                        {
                                            // Series names and category labels in the string
                                            // caches get the same year substitution. "cur" is
                                            // checked before "last", and one label may have both
                                            // replaced.
                                            stringPoints.ForEach(f =>
                                            {
                                                if (f.NumericValue.Text.Contains("cur"))
                                                    f.NumericValue.Text = f.NumericValue.Text.Replace("cur", endDate.Year.ToString());
                                                if (f.NumericValue.Text.Contains("last"))
                                                    f.NumericValue.Text = f.NumericValue.Text.Replace("last", (endDate.Year - 1).ToString());
                                            });
                                        }

                                        // ищем в данной диаграмме 7 серий для barChart и 1 линию для lineChart
                                        IEnumerable<BarChartSeries> barChartSeries = plotArea.Descendants<BarChartSeries>();
                                        // Bar data is written only when exactly seven bar series
                                        // exist. With any other count, every bar series keeps its
                                        // cached values, but the line series below is still
                                        // updated.
                                        if (barChartSeries != null && barChartSeries.Count() == 7)
                                        {
                                            // серия 1
                                            BarChartSeries barChartSerie = barChartSeries.FirstOrDefault(f => f.Descendants<StringPoint>() != null && f.Descendants<StringPoint>().FirstOrDefault(g => g.NumericValue.Text.Contains("по вине буровых подрядчиков")) != null);

                                            // A series is recognised when any of its string points
                                            // contains the phrase, not by its position. Reordering
                                            // series in the template keeps the mapping. The match
                                            // is ordinal and case-sensitive. If no series contains
                                            // the phrase, that data row is unused. If two series
                                            // contain it, only the first gets the row.
                                            if (barChartSerie != null)
                                                SetSerieValues(barChartSerie.Descendants<NumberingCache>().FirstOrDefault(), data[0]);

                                            // серия 2
                                            barChartSerie = barChartSeries.FirstOrDefault(f => f.Descendants<StringPoint>() != null && f.Descendants<StringPoint>().FirstOrDefault(g => g.NumericValue.Text.Contains("по вине подр. по ННБ")) != null);
                                            if (barChartSerie != null)
                                                SetSerieValues(barChartSerie.Descendants<NumberingCache>().FirstOrDefault(), data[1]);

                                            // серия 3
                                            barChartSerie = barChartSeries.FirstOrDefault(f => f.Descendants<StringPoint>() != null && f.Descendants<StringPoint>().FirstOrDefault(g => g.NumericValue.Text.Contains("по вине подрядчика по буровым растворам")) != null);
                                            if (barChartSerie != null)
                                                SetSerieValues(barChartSerie.Descendants<NumberingCache>().FirstOrDefault(), data[2]);

                                            // серия 4
                                            barChartSerie = barChartSeries.FirstOrDefault(f => f.Descendants<StringPoint>() != null && f.Descendants<StringPoint>().FirstOrDefault(g => g.NumericValue.Text.Contains("по вине подрядчика по цементированию")) != null);
                                            if (barChartSerie != null)
                                                SetSerieValues(barChartSerie.Descendants<NumberingCache>().FirstOrDefault(), data[3]);

                                            // серия 5
                                            barChartSerie = barChartSeries.FirstOrDefault(f => f.Descendants<StringPoint>() != null && f.Descendants<StringPoint>().FirstOrDefault(g => g.NumericValue.Text.Contains("по вине подр. по инж. сопр. спуска хвостовиков")) != null);
                                            if (barChartSerie != null)
                                                SetSerieValues(barChartSerie.Descendants<NumberingCache>().FirstOrDefault(), data[4]);

                                            // серия 6
                                            barChartSerie = barChartSeries.FirstOrDefault(f => f.Descendants<StringPoint>() != null && f.Descendants<StringPoint>().FirstOrDefault(g => g.NumericValue.Text.Contains("по вине других подрядчиков")) != null);
                                            if (barChartSerie != null)
                                                SetSerieValues(barChartSerie.Descendants<NumberingCache>().FirstOrDefault(), data[5]);

                                            // серия 7
                                            barChartSerie = barChartSeries.FirstOrDefault(f => f.Descendants<StringPoint>() != null && f.Descendants<StringPoint>().FirstOrDefault(g => g.NumericValue.Text.Contains("по вине Заказчика")) != null);
                                            if (barChartSerie != null)
                                                SetSerieValues(barChartSerie.Descendants<NumberingCache>().FirstOrDefault(), data[6]);
                                        }

                                        // plotArea типа LineChart (линейный график)
                                        LineChartSeries lineChartSeries = plotArea.Descendants<LineChartSeries>().FirstOrDefault();
                                        // The first line series receives row 7 in its number
                                        // cache.
                                        if (lineChartSeries != null)
                                        {
                                            SetSerieValues(lineChartSeries.Descendants<NumberingCache>().FirstOrDefault(), data[7]);
                                            // When row 7 has exactly 13 values, its first value is
                                            // also written to the workbook through
                                            // SetNumberSetInCell with arguments 10 and 2. Commas
                                            // are first turned into dots, so "3,5" from a
                                            // comma-decimal culture becomes "3.5".
                                            if (data[7].Length == 13)
                                            {
                                                // ставим общее значение для всех годов
                                                SetNumberSetInCell(stream, 10, 2, data[7][0].ToString().Replace(",", "."));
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
        /// Writes rows of dataNpv only into the embedded workbook of the named chart. The chart XML
        /// and its caches are left unchanged. Each row's first seven values go through
        /// SetExcelValues, starting at column argument 3. Its eighth value goes through
        /// SetNumberSetInCell at column argument 11. Rows are written consecutively from startRow.
        /// </summary>
        private void ChartType_11A_excel(SlidePart slidePart, string chartName, int startRow, object[][] dataNpv)
        {
            if (slidePart != null)
            {
                // пытаемся найти диаграмму
                GraphicFrame graphicFrame = slidePart.Slide.CommonSlideData.ShapeTree.Elements<GraphicFrame>()
                   .FirstOrDefault(f => f.NonVisualGraphicFrameProperties.NonVisualDrawingProperties.Name == chartName);

                if (graphicFrame != null)
                {
                    // the chart in the graphic frame and its ID
                    DocumentFormat.OpenXml.Drawing.Charts.ChartReference chartReference = graphicFrame.Descendants<DocumentFormat.OpenXml.Drawing.Charts.ChartReference>().FirstOrDefault();

                    if (chartReference != null)
                    {
                        // get the ChartPart
                        ChartPart chartPart = slidePart.GetPartById(chartReference.Id) as ChartPart;

                        if (chartPart != null)
                        {
                            IdPartPair part = chartPart.Parts.FirstOrDefault();
                            if (part != null)
                            {
                                // getting Excel file with data for chart
                                Stream stream = part.OpenXmlPart.GetStream();

                                if (stream != null)
                                {
                                    // A single row is written at startRow alone. Any other length
                                    // reads rows 0 to 4, so the array needs at least five rows. A
                                    // sixth row is written only when the length is exactly 6, and
                                    // further rows are ignored. Example: startRow 4 with six rows
                                    // fills rows 4 to 9.
                                    if (dataNpv.Length == 1)
                                    {
                                        // Take(7) accepts rows shorter than seven values. The
                                        // eighth value is then read by index, so each row needs at
                                        // least eight elements.
                                        SetExcelValues(stream, startRow, 3, dataNpv[0].Take(7).ToArray(), false);
                                        // A null eighth value is written as "0". Otherwise the
                                        // comma-to-dot replacement turns, for example, "1,25" into
                                        // "1.25" before it reaches the cell.
                                        SetNumberSetInCell(stream, 11, startRow, dataNpv[0][7] == null ? "0": dataNpv[0][7].ToString().Replace(",", "."));
                                    }
                                    else
                                    {
                                        // Rows 0 to 4 always go to startRow through startRow+4, in
                                        // the same order as the data.
                                        SetExcelValues(stream, startRow, 3, dataNpv[0].Take(7).ToArray(), false);
                                        SetExcelValues(stream, startRow + 1, 3, dataNpv[1].Take(7).ToArray(), false);
                                        SetExcelValues(stream, startRow + 2, 3, dataNpv[2].Take(7).ToArray(), false);
                                        SetExcelValues(stream, startRow + 3, 3, dataNpv[3].Take(7).ToArray(), false);
                                        SetExcelValues(stream, startRow + 4, 3, dataNpv[4].Take(7).ToArray(), false);
                                        if (dataNpv.Length == 6)
                                            SetExcelValues(stream, startRow + 5, 3, dataNpv[5].Take(7).ToArray(), false);

                                        // The eighth-value writes follow the same row mapping as
                                        // the seven-value writes above, so each workbook row holds
                                        // one complete data row.
                                        SetNumberSetInCell(stream, 11, startRow, dataNpv[0][7] == null ? "0" : dataNpv[0][7].ToString().Replace(",", "."));
                                        SetNumberSetInCell(stream, 11, startRow + 1, dataNpv[1][7] == null ? "0" : dataNpv[1][7].ToString().Replace(",", "."));
                                        SetNumberSetInCell(stream, 11, startRow + 2, dataNpv[2][7] == null ? "0" : dataNpv[2][7].ToString().Replace(",", "."));
                                        SetNumberSetInCell(stream, 11, startRow + 3, dataNpv[3][7] == null ? "0" : dataNpv[3][7].ToString().Replace(",", "."));
                                        SetNumberSetInCell(stream, 11, startRow + 4, dataNpv[4][7] == null ? "0" : dataNpv[4][7].ToString().Replace(",", "."));
                                        if (dataNpv.Length == 6)
                                            SetNumberSetInCell(stream, 11, startRow + 5, dataNpv[5][7] == null ? "0" : dataNpv[5][7].ToString().Replace(",", "."));
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Expects at least three data rows. Row 0 goes to the bar series labelled with "НПВ в ЭБ
        /// за", row 1 to the one labelled "НПВ в ЭБ с начала года", and row 2 to the first line
        /// series. Unlike ChartType_11A, each row goes both into the series number cache and into
        /// the embedded workbook, at row arguments 2, 3 and 4 with column argument 2.
        /// </summary>
        private void ChartType_11B(SlidePart slidePart, object[][] data, DateTime endDate, string chartName, string roundName)
        {
            if (slidePart != null)
            {
                // пытаемся найти диаграмму
                GraphicFrame graphicFrame = slidePart.Slide.CommonSlideData.ShapeTree.Elements<GraphicFrame>()
                   .FirstOrDefault(f => f.NonVisualGraphicFrameProperties.NonVisualDrawingProperties.Name == chartName);

                if (graphicFrame != null)
                {
                    // the chart in the graphic frame and its ID
                    DocumentFormat.OpenXml.Drawing.Charts.ChartReference chartReference = graphicFrame.Descendants<DocumentFormat.OpenXml.Drawing.Charts.ChartReference>().FirstOrDefault();

                    if (chartReference != null)
                    {
                        // get the ChartPart
                        ChartPart chartPart = slidePart.GetPartById(chartReference.Id) as ChartPart;

                        if (chartPart != null)
                        {
                            // the chart that is contained in the chartpart
                            DocumentFormat.OpenXml.Drawing.Charts.Chart chartFound = chartPart.ChartSpace.Descendants<DocumentFormat.OpenXml.Drawing.Charts.Chart>().FirstOrDefault();

                            // As in ChartType_11A, the first related part of the chart part is
                            // used as the embedded workbook.
                            IdPartPair part = chartPart.Parts.FirstOrDefault();
                            if (part != null)
                            {
                                // getting Excel file with data for chart
                                Stream stream = part.OpenXmlPart.GetStream();

                                if (stream != null)
                                {
                                    // The month name is looked up in Help.monthnames by
                                    // endDate.Month, which runs from 1 to 12, so the array needs
                                    // an entry at each of those indexes. It replaces the "month"
                                    // tag in the workbook cell here and in the chart labels below.
                                    ChangeTextInCell(stream, 13, "A", 2, Help.monthnames[endDate.Month], "month");

                                    // plotArea типа BarChart (барная диаграмма)
                                    PlotArea plotArea = chartFound.Descendants<PlotArea>().FirstOrDefault();
                                    if (plotArea != null)
                                    {
                                        // подписываем оси (меняем тег month на название месяца)
                                        IEnumerable<StringPoint> stringPoints = plotArea.Descendants<StringPoint>();
                                        if (stringPoints != null)
                                        {
                                            // Only the "month" tag is replaced in this chart's
                                            // labels. No year tags are handled.
                                            stringPoints.ForEach(f =>
                                            {
                                                if (f.NumericValue.Text.Contains("month"))
                                                    f.NumericValue.Text = f.NumericValue.Text.Replace("month", Help.monthnames[endDate.Month]);
                                            });
                                        }

                                        // ищем в данной диаграмме 2 серий для barChart
                                        IEnumerable<BarChartSeries> barChartSeries = plotArea.Descendants<BarChartSeries>();
                                        // Values are written only when exactly two bar series
                                        // exist. Otherwise both bar series keep their cached
                                        // values, while the line series is still updated.
                                        if (barChartSeries != null && barChartSeries.Count() == 2)
                                        {
                                            // находим серию с НПВ в ЭБ за месяц
                                            BarChartSeries barChartSerie = barChartSeries.FirstOrDefault(f => f.Descendants<StringPoint>() != null && f.Descendants<StringPoint>().FirstOrDefault(g => g.NumericValue.Text.Contains("НПВ в ЭБ за")) != null);
                                            // The cache and the workbook are written together
                                            // inside this check. A series missing from the
                                            // template therefore leaves both unchanged, and they
                                            // stay consistent with each other.
                                            if (barChartSerie != null)
                                            {
                                                SetSerieValues(barChartSerie.Descendants<NumberingCache>().FirstOrDefault(), data[0]);
                                                SetExcelValues(stream, 2, 2, data[0], false);
                                            }

                                            // находим серию с НПВ в ЭБ с начала года
                                            barChartSerie = barChartSeries.FirstOrDefault(f => f.Descendants<StringPoint>() != null && f.Descendants<StringPoint>().FirstOrDefault(g => g.NumericValue.Text.Contains("НПВ в ЭБ с начала года")) != null);
                                            if (barChartSerie != null)
                                            {
                                                SetSerieValues(barChartSerie.Descendants<NumberingCache>().FirstOrDefault(), data[1]);
                                                SetExcelValues(stream, 3, 2, data[1], false);
                                            }
                                        }

                                        // plotArea типа LineChart (линейный график)
                                        LineChartSeries lineChartSeries = plotArea.Descendants<LineChartSeries>().FirstOrDefault();
                                        // The line series is written the same way as the bar
                                        // series: number cache first, then workbook row argument
                                        // 4.
                                        if (lineChartSeries != null)
                                        {
                                            SetSerieValues(lineChartSeries.Descendants<NumberingCache>().FirstOrDefault(), data[2]);
                                            SetExcelValues(stream, 4, 2, data[2], false);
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
