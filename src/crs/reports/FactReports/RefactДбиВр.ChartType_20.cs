/*
 * Fills a named bar chart on a presentation slide from (group, label, value) tuples and sets the
 * date words in its title. The chart is found by its frame name, and its title runs get the year
 * and the month name of the end date. The data is written to the chart's first related part
 * through the cell helpers: labels in two rows with each group's cells merged, and values in a row
 * below. The chart's own series is then pointed at those ranges, and its cached values and
 * two-level category labels are rebuilt, so the cache matches the sheet. When the plot area has no
 * bar series but has a bar chart, one is created with value labels before filling.
 */
using System.Collections.Generic;
using System.Linq;
using crs.model;
using DocumentFormat.OpenXml.Packaging;
using System;
using crs;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Drawing.Charts;
using GraphicFrame = DocumentFormat.OpenXml.Presentation.GraphicFrame;
using Run = DocumentFormat.OpenXml.Drawing.Run;
using NoFill = DocumentFormat.OpenXml.Drawing.NoFill;
using Outline = DocumentFormat.OpenXml.Drawing.Outline;

namespace crs.reports.FactReports
{
	internal sealed partial class RefactДбиВр : CrsExcelReportBuilderBase
	{
        /// <summary>
        /// Returns without any change when the slide, the named frame, its chart reference or the
        /// chart part is missing, or when the plot area has neither a bar series nor a bar chart.
        /// </summary>
        private void ChartType_20(SlidePart slidePart, List<Tuple<string,string,double>> data,DateTime endDate,string chartName)
        {
            if (null != slidePart)
            {
                // The shape is matched by its non-visual name, so chartName must equal the frame
                // name in the template slide; the first match wins.
                var graphicFrame =
                    slidePart.Slide.CommonSlideData.ShapeTree.Elements<GraphicFrame>().FirstOrDefault(f => (string)f.NonVisualGraphicFrameProperties.NonVisualDrawingProperties.Name == chartName);
                if (null != graphicFrame)
                {
                    var chartReference = graphicFrame.Descendants<ChartReference>().FirstOrDefault();
                    if (null != chartReference)
                    {
                        // The chart reference holds a relationship id of the slide part, and it
                        // resolves to the chart part.
                        var chartPart = slidePart.GetPartById(chartReference.Id) as ChartPart;
                        if (null != chartPart)
                        {
                            var chart = chartPart.ChartSpace.Descendants<Chart>().FirstOrDefault();
                            var titls = chart.Descendants<Title>().FirstOrDefault();
                            if (null != titls)
                            {
                                // Each title run is edited on its own, so a placeholder split
                                // across two runs is not replaced. For example, with endDate in
                                // March, "month Cur" becomes the month name taken from
                                // Help.monthnames at index 3, followed by the year.
                                titls.Descendants<Run>().ForEach(f =>
                                {
                                    if (f.Text.Text.Contains("Cur"))
                                        f.Text.Text = f.Text.Text.Replace("Cur", endDate.Year.ToString());
                                    if (f.Text.Text.Contains("month"))
                                        f.Text.Text = f.Text.Text.Replace("month", Help.monthnames[endDate.Month]);
                                });
                            }
                            // Takes the chart part's first related part and opens its stream;
                            // every cell write, merge and value write below goes into that stream.
                            var idPartPair = chartPart.Parts.FirstOrDefault();
                            if (null != idPartPair)
                            {
                                var stream = idPartPair.OpenXmlPart.GetStream();
                                if (null != stream)
                                {
                                    // Reorders the tuples so rows of the same group sit next to
                                    // each other, keeping the order in which each group first
                                    // appears. Every later step relies on this order, so sheet
                                    // positions and cache indices agree.
                                    data = data.GroupBy(f => f.Item1).SelectMany(g => g).ToList();
                                    // i is the running position of the next tuple, and j is the
                                    // first position of the current group.
                                    var i = 1;
                                    var j = 1;
                                    // Worked case: groups A{x,y} and B{z}. A's key and x go to
                                    // position 1, y to position 2, and positions 1 to 2 are
                                    // merged; then j becomes 3. B's key and z go to position 3,
                                    // and the merge covers only 3 to 3.
                                    foreach (var grp in data.GroupBy(f=>f.Item1))
                                    {
                                        ChangeTextInCell(stream,1, i, 2, grp.Key);
                                        foreach (var tuple in grp)
                                        {
                                            ChangeTextInCell(stream, 1, i, 3, tuple.Item2);
                                            i++;
                                        }
                                        MergeCellsInRange(stream,1, 2, j, 2, i-1);
                                        j = i;
                                    }
                                    // The values are written in the same grouped order as the
                                    // labels, so each value lines up with its label position.
                                    SetExcelValues(stream,4, 1, data.Select(f => (object) f.Item3).ToArray(),false);

                                    var barChart = chart.Descendants<PlotArea>().FirstOrDefault();
                                    if (null != barChart)
                                    {

                                        var s = barChart.Descendants<BarChartSeries>().FirstOrDefault();
                                        if (null == s)
                                        {
                                            var chsrs = barChart.Descendants<BarChart>().FirstOrDefault();
                                            if (null != chsrs)
                                            {
                                                // The new series gets index and order 0, so it
                                                // becomes the chart's first series.
                                                s = chsrs.AppendChild(new BarChartSeries
                                                {
                                                    Index = new Index {Val = (uint) 0},
                                                    Order = new Order {Val = (uint) 0},
                                                    InvertIfNegative = new InvertIfNegative {Val = false},
                                                });
                                                // The data labels show only the value, placed
                                                // outside the bar end, with no fill and no outline
                                                // on the label shape.
                                                var dataLabels = s.AppendChild(new DataLabels());
                                                var charShapeProperties =
                                                    dataLabels.AppendChild(new ChartShapeProperties());
                                                charShapeProperties.AppendChild(new NoFill());
                                                charShapeProperties
                                                    .AppendChild(new Outline()).AppendChild(new NoFill());
                                                dataLabels.AppendChild(new DataLabelPosition {Val = DataLabelPositionValues.OutsideEnd});
                                                dataLabels.AppendChild(new ShowLegendKey {Val = false});
                                                dataLabels.AppendChild(new ShowValue {Val = true});
                                                dataLabels.AppendChild(new ShowCategoryName {Val = false});
                                                dataLabels.AppendChild(new ShowSeriesName {Val = false});
                                                dataLabels.AppendChild(new ShowPercent {Val = false});
                                                dataLabels.AppendChild(new ShowBubbleSize {Val = false});
                                                dataLabels.AppendChild(new ShowLeaderLines {Val = false});
                                                dataLabels.AppendChild(new DLblExtensionList());

                                                // The formula is left empty here and is filled in
                                                // below, together with the categories.
                                                var serievalues = s.AppendChild(new DocumentFormat.OpenXml.Drawing.Charts.Values());
                                                var numRef = serievalues.AppendChild(new NumberReference
                                                {
                                                    Formula = new Formula(),
                                                });
                                                var nbCache = numRef.AppendChild(new NumberingCache());
                                                nbCache.AppendChild(new PointCount {Val = (uint) 1});
                                                // The value cache is formatted as a percentage with
                                                // one decimal, for example 0.125 is shown as 12.5%.
                                                nbCache.FormatCode = new FormatCode("0.0%");
                                                var catseri = s.AppendChild(new CategoryAxisData());
                                                var multiLvlStrRef = catseri.AppendChild(new MultiLevelStringReference() {Formula=new Formula()});
                                                var multiLvlStrCache = multiLvlStrRef.AppendChild(new MultiLevelStringCache());
                                                multiLvlStrCache.AppendChild(new PointCount());
                                                // Two empty levels are created so that the two-level
                                                // check further down passes for a newly built
                                                // series.
                                                multiLvlStrCache.AppendChild(new Level());
                                                multiLvlStrCache.AppendChild(new Level());
                                            }
                                            else
                                                return;

                                        }

                                        var categories = s.Descendants<CategoryAxisData>().FirstOrDefault();
                                        var values = s.Descendants<DocumentFormat.OpenXml.Drawing.Charts.Values>().FirstOrDefault();
                                        if (values != null)
                                        {
                                            var strings = values.Descendants<NumberReference>().FirstOrDefault();
                                            if (null != strings)
                                            {
                                            
                                                // The values range is row 4 from column A to the
                                                // column of the last tuple. With 3 tuples, and
                                                // taking GetColumnByNumber(3) as "C", this gives
                                                // Лист1!$A$4:$C$4.
                                                strings.Formula.Text = "Лист1!$A$4:$" + GetColumnByNumber(data.Count) + "$4";
                                                SetSerieValues(strings.Descendants<NumberingCache>().FirstOrDefault(),  data.Select(f=>(object) f.Item3).ToArray());
                                        
                                            }
                                        }

                                        if (null != categories)
                                        {
                                            var strings = categories.Descendants<MultiLevelStringReference>().FirstOrDefault();
                                            if (null != strings)
                                            {

                                                // The categories span rows 2 to 3 over the same
                                                // columns as the values, which matches the two label
                                                // rows written to the stream.
                                                strings.Formula.Text = "Лист1!$A$2:$" + GetColumnByNumber(data.Count) + "$3";

                                                var ls = strings.Descendants<Level>();
                                                // Only a cache with exactly two levels is rebuilt;
                                                // any other layout keeps its old labels, although
                                                // the formula above was already changed.
                                                if (ls.Count() == 2)
                                                {
                                                    using (var le = ls.GetEnumerator())
                                                    {
                                                        // The first level in document order (l1) gets the
                                                        // label of each tuple, and the second (l2) gets the
                                                        // group keys.
                                                        le.MoveNext();
                                                        var l1 = le.Current;
                                                        le.MoveNext();
                                                        var l2 = le.Current;
                                                        // Old points are removed first, so labels from a
                                                        // longer earlier series do not stay behind the new
                                                        // ones.
                                                        while (l1.Descendants<StringPoint>().Any())
                                                        {
                                                            l1.RemoveChild(l1.Descendants<StringPoint>().FirstOrDefault());
                                                        }
                                                        while (l2.Descendants<StringPoint>().Any())
                                                        {
                                                            l2.RemoveChild(l2.Descendants<StringPoint>().FirstOrDefault());
                                                        }
                                                        UInt32 n = 0;
                                                        foreach (var grp in data.GroupBy(f => f.Item1))
                                                        {
                                                            // A group key is placed at the index of its group's
                                                            // first tuple. In the A{x,y}, B{z} case, l2 gets A
                                                            // at 0 and B at 2, and l1 gets x, y and z at 0, 1
                                                            // and 2.
                                                            l2.AppendChild(new StringPoint
                                                            {
                                                                Index=new UInt32Value(n),
                                                                NumericValue = new NumericValue(grp.Key),
                                                            });
                                                            foreach (var s1 in grp.Select(f => f.Item2))
                                                            {
                                                                l1.AppendChild(new StringPoint
                                                                {
                                                                    Index = new UInt32Value(n),
                                                                    NumericValue = new NumericValue(s1),
                                                                });
                                                                n++;
                                                            }
                                                        }
                                                        // After the loops, n equals data.Count. The count is
                                                        // stored on the cache that holds both levels; when
                                                        // missing, it is prepended so it comes before the
                                                        // levels.
                                                        var mlPc = l1.Parent.Elements<PointCount>().FirstOrDefault();
                                                        if (null != mlPc)
                                                            mlPc.Val = n;
                                                        else
                                                            l1.Parent.PrependChild(new PointCount {Val = n});
                                                    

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
        }
      
        /// <summary>
        /// Writes values into a string level by index. A null entry counts as empty text, an
        /// existing point with the same index is overwritten, and a missing point is appended only
        /// when its value is not empty. Points with an index past the array end are kept.
        /// </summary>
        private void SetSerieLevelCategories(Level strings, object[] values)
        {
            if (null != strings)
            {

                // Elements is evaluated lazily, so each later lookup and the final count also see
                // the points appended in this loop.
                var cache = strings.Elements<StringPoint>();
                for (int i = 0; i < values.Length; i++)
                {
                    if (null == values[i])
                        values[i] = "";
                    var c = cache.FirstOrDefault(f => f.Index == i);
                    if (null != c)
                        c.NumericValue = new NumericValue(values[i].ToString());
                    else
                    {
                        if (values[i] != "")
                        {
                            strings.AppendChild(new StringPoint
                            {
                                Index = (uint) (i),
                                NumericValue = new NumericValue(values[i].ToString()),
                            });
                        }
                            
                    }
                        
                }

                // The point count is the number of string points present after the update, not
                // values.Length. For example, values {"a", null} on an empty level leaves one
                // point and a count of 1.
                var pc = strings.Elements<PointCount>().FirstOrDefault();
                if (null != pc)
                    pc.Val = (uint) cache.Count();
                else
                    strings.AppendChild(new PointCount() {Val = (uint) cache.Count()});

            }
        }


        /// <summary>
        /// Does the same as SetSerieLevelCategories, but for a single-level string cache. An
        /// existing point count is updated in place; if there is none, a new one is appended after
        /// the points.
        /// </summary>
        private void SetSerieCategories(StringCache strings,object [] values)
		{
			if (null != strings)
			{

				var cache = strings.Elements<StringPoint> ();
				for (int i = 0; i < values.Length; i++) 
				{
					if (null == values [i]) 
						values [i] = "";
					var c = cache.FirstOrDefault (f => f.Index == i);
					if (null != c)
						c.NumericValue = new NumericValue (values [i].ToString ());
					else 
					{
						// Empty entries without an existing point are skipped, so indices can have
						// gaps and the count can be lower than the array length.
						if (values [i] != "") 
						{
							strings.AppendChild (new StringPoint {
								Index = (uint)(i),
								NumericValue = new NumericValue (values [i].ToString ()),
							});
						}
						
					}
						
				}
				
				var pc = strings.Elements<PointCount>().FirstOrDefault ();
				if (null != pc)
					pc.Val = (uint)cache.Count ();
				else
					strings.AppendChild (new PointCount (){ Val=(uint)cache.Count () });

			}
		}

        
    }
}
