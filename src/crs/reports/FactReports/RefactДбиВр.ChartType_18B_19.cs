/*
 * Fills two PowerPoint chart templates from report data. Each method finds a graphic frame on the
 * slide by its drawing name, follows its chart reference to the ChartPart, and opens the first
 * part related to that chart as a stream for the workbook helpers. Labels and values are written
 * into that stream first; then the chart XML is updated so that series formulas and cached points
 * match the new data size. ChartType_18B updates two bar series picked out by their title text,
 * with data laid out in rows 1 to 3, while ChartType_19 updates the first bar series with data
 * laid out down columns A and B. A missing frame, reference, part, stream or plot area makes a
 * method return quietly, possibly after the workbook was already changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Presentation;
using DocumentFormat.OpenXml.Drawing.Charts;
using DocumentFormat.OpenXml.Packaging;

namespace crs.reports.FactReports
{
    sealed partial class RefactДбиВр : CrsExcelReportBuilderBase
    {
        /// <summary>
        /// Expects data[0] to hold the category labels and data[1] and data[2] the two value rows.
        /// Only the month of endDate is used.
        /// </summary>
        void ChartType_18B(SlidePart slidePart, object[][] data, DateTime endDate, string chartName)
        {
            if (slidePart == null) return;
            var chartFrame =
                slidePart.Slide.CommonSlideData.ShapeTree.Elements<GraphicFrame>()
                    .FirstOrDefault(
                        f =>
                            (string)
                                f.NonVisualGraphicFrameProperties.NonVisualDrawingProperties.Name ==
                            chartName);
            if (chartFrame == null) return;

            var refId = chartFrame.Descendants<ChartReference>().FirstOrDefault();
            if (refId == null) return;

            var chartPart = slidePart.GetPartById(refId.Id) as ChartPart;
            if (chartPart == null) return;

            var chart = chartPart.ChartSpace.Descendants<Chart>().FirstOrDefault();

            var externalRelationship = chartPart.Parts.FirstOrDefault();
            if (externalRelationship == null) return;

            var stream = externalRelationship.OpenXmlPart.GetStream();
            if (stream == null) return;

            // Passes the month name with "month" as the text to look for, so the workbook header
            // agrees with the series titles rewritten in the chart cache below.
            ChangeTextInCell(stream, 13, "A", 3, Help.monthnames[endDate.Month], "month");
            for (int i = 0; i < data[0].Length; i++)
            {
                // Makes one call per category label; the offset 2 + i starts at column number 2,
                // the same column B where the category formulas below begin.
                ChangeTextInCell(stream, 13, 2 + i, 1, data[0][i].ToString(), null);
            }
            // The two value rows go to rows 2 and 3, which the formulas written below for the two
            // series point at.
            SetExcelValues(stream, 2, 2, (object[])data[1], false);
            SetExcelValues(stream, 3, 2, (object[])data[2], false);

            var pl = chart.Descendants<PlotArea>().FirstOrDefault();
            if (pl == null) return;

            // Swaps the "month" placeholder in every cached string of the plot area. This runs
            // before the series lookups, whose search texts do not contain "month", so the lookups
            // still match.
            var strPoints = pl.Descendants<StringPoint>();
            if (strPoints != null)
                strPoints.ForEach(f =>
                {
                    if (f.NumericValue.Text.Contains("month"))
                        f.NumericValue.Text = f.NumericValue.Text.Replace("month", Help.monthnames[endDate.Month]);
                });
            var series = pl.Descendants<BarChartSeries>();
            if (series != null)
            {
                // Picks the year-to-date series by searching its cached strings for a title
                // fragment rather than by position.
                var chartSerie = series.FirstOrDefault(f => f.Descendants<StringPoint>() != null && f.Descendants<StringPoint>().FirstOrDefault(g => g.NumericValue.Text.Contains("НПВ с начала года")) != null);
                if (chartSerie != null)
                {
                    var numVal1 = chartSerie.Descendants<Values>().FirstOrDefault();
                    if (numVal1 != null)
                    {
                        var numRef = numVal1.Descendants<NumberReference>().FirstOrDefault();
                        if (numRef != null)
                        {
                            // The range ends at column number Length + 1 because values start in
                            // column B. For example, four values give column 5, so the range
                            // covers four cells starting at B2.
                            numRef.Formula.Text = "Лист!B2:" + GetColumnByNumber(data[1].Length + 1) + "2";
                            // Refreshes the cached points as well as the formula, so the slide
                            // shows the new values from the cache.
                            SetSerieValues(numRef.Descendants<NumberingCache>().FirstOrDefault(), data[1]);
                        }
                    }
                    var catAxisData = chartSerie.Descendants<CategoryAxisData>().FirstOrDefault();
                    if (catAxisData != null)
                    {
                        var strRef = catAxisData.Descendants<StringReference>().FirstOrDefault();
                        if (strRef != null)
                        {
                            // The category range always follows data[0].Length, whatever the
                            // length of the value row.
                            strRef.Formula.Text = "Лист!B1:" + GetColumnByNumber(data[0].Length + 1) + "1";
                        }
                        var strCache = catAxisData.Descendants<StringCache>().FirstOrDefault();
                        if (strCache != null)
                        {
                            SetSerieCategories(strCache, data[0]);
                        }
                    }
                }
                // "НПВ за" does not occur in "НПВ с начала года", so this lookup picks a different
                // series unless one series carries both strings.
                chartSerie = series.FirstOrDefault(f => f.Descendants<StringPoint>() != null && f.Descendants<StringPoint>().FirstOrDefault(g => g.NumericValue.Text.Contains("НПВ за")) != null);
                if (chartSerie != null)
                {
                    var numVal1 = chartSerie.Descendants<Values>().FirstOrDefault();
                    if (numVal1 != null)
                    {
                        var numRef = numVal1.Descendants<NumberReference>().FirstOrDefault();
                        if (numRef != null)
                        {
                            // Same scheme as the first series, but for row 3 and data[2].
                            numRef.Formula.Text = "Лист!B3:" + GetColumnByNumber(data[2].Length + 1) + "3";
                            SetSerieValues(numRef.Descendants<NumberingCache>().FirstOrDefault(), data[2]);
                        }
                    }
                    var catAxisData = chartSerie.Descendants<CategoryAxisData>().FirstOrDefault();
                    if (catAxisData != null)
                    {
                        var strRef = catAxisData.Descendants<StringReference>().FirstOrDefault();
                        if (strRef != null)
                        {
                            strRef.Formula.Text = "Лист!B1:" + GetColumnByNumber(data[0].Length + 1) + "1";
                        }
                        var strCache = catAxisData.Descendants<StringCache>().FirstOrDefault();
                        if (strCache != null)
                        {
                            SetSerieCategories(strCache, data[0]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each tuple is a category label with its value, one bar per tuple.
        /// </summary>
        void ChartType_19(SlidePart slidePart, List<Tuple<string, double>> data, DateTime endDate, string chartName, string squareName)
        {
            if (slidePart == null) return;
            var chartFrame =
                slidePart.Slide.CommonSlideData.ShapeTree.Elements<GraphicFrame>()
                    .FirstOrDefault(
                        f =>
                            (string)
                                f.NonVisualGraphicFrameProperties.NonVisualDrawingProperties.Name ==
                            chartName);
            if (chartFrame == null) return;

            var refId = chartFrame.Descendants<ChartReference>().FirstOrDefault();
            if (refId == null) return;

            var chartPart = slidePart.GetPartById(refId.Id) as ChartPart;
            if (chartPart == null) return;

            var chart = chartPart.ChartSpace.Descendants<Chart>().FirstOrDefault();

            var externalRelationship = chartPart.Parts.FirstOrDefault();
            if (externalRelationship == null) return;

            var stream = externalRelationship.OpenXmlPart.GetStream();
            if (stream == null) return;

            int nCol = 0;
            // Unlike ChartType_18B, the varying argument here is the fourth one, walking 2, 3 and
            // onward to match the downward A2 range set below.
            foreach (var d in data.Select(f => f.Item1))
            {
                ChangeTextInCell(stream, 1, 1, (uint)(2 + nCol), d, null);
                nCol++;
            }
            SetExcelValues(stream, 2, 2, data.Select(f => (object)f.Item2).ToArray(), true);

            var pl = chart.Descendants<PlotArea>().FirstOrDefault();
            if (pl == null) return;
            var serie = pl.Descendants<BarChartSeries>().FirstOrDefault();
            if (serie == null) return;
            var numVal1 = serie.Descendants<Values>().FirstOrDefault();
            if (numVal1 != null)
            {
                var numRef = numVal1.Descendants<NumberReference>().FirstOrDefault();
                if (numRef != null)
                {
                    // Row 1 is a header, so for three items the formula becomes "Лист1!$B$2:$B$4".
                    numRef.Formula.Text = string.Format("Лист1!$B$2:$B${0}", data.Count + 1);
                    SetSerieValues(numRef.Descendants<NumberingCache>().FirstOrDefault(), data.Select(f => (object)f.Item2).ToArray());
                }
            }
            var catAxisData = serie.Descendants<CategoryAxisData>().FirstOrDefault();
            if (catAxisData != null)
            {
				// Rebuilds the category data from scratch, so whatever reference or literal the
				// template held is replaced by a fresh string reference with an empty cache.
				catAxisData.RemoveAllChildren();
				StringReference newStrRef = catAxisData.AppendChild(new StringReference());
				newStrRef.Formula = new Formula();
				StringCache newStrChache = newStrRef.AppendChild(new StringCache());
				PointCount pointCount = new PointCount();
				// The point count is set to the number of items before SetSerieCategories fills
				// the points themselves.
				pointCount.Val = new UInt32Value((uint)data.Count);
				newStrChache.AppendChild(pointCount);
                newStrRef.Formula.Text = string.Format("Лист1!$A$2:$A${0}", data.Count + 1);
                // Looks up the cache just appended to newStrRef and fills it with the labels in
                // the same order as the values.
                SetSerieCategories(newStrRef.Descendants<StringCache>().FirstOrDefault(), data.Select(f => (object)f.Item1).ToArray());
            }
        }
    }
}
