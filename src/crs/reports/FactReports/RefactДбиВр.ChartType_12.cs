/*
 * Fills a named chart on a presentation slide with report figures. It finds the graphic frame by
 * its shape name and follows its chart reference to the chart part. It then edits both the cached
 * values in the chart XML and the stream of the first part related to that chart. Placeholder text
 * is replaced throughout: "percent" in the title becomes the percent argument, and "last" in
 * labels and one cell becomes the year before endDate. Series are picked by the text of their
 * string points, and each data row goes to one series cache and one SetExcelValues call. The
 * legend method performs only the year substitution.
 */
using DocumentFormat.OpenXml.Drawing.Charts;
using DocumentFormat.OpenXml.Packaging;
using System;
using System.IO;
using System.Linq;
using crs.model.Reports;
using DocumentFormat.OpenXml;
using A = DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml.Presentation;
using System.IO.Compression;
using Path = System.IO.Path;
using chart = DocumentFormat.OpenXml.Drawing.Charts;
using Xdr = DocumentFormat.OpenXml.Drawing.Spreadsheet;
using crs.model;
using CodeJam;

namespace crs.reports.FactReports
{
	sealed partial class RefactДбиВр : CrsExcelReportBuilderBase
	{
		/// <summary>
		/// Expects data rows 0 to 10. The third numeric argument of SetExcelValues follows the row:
		/// row 0 gives 2, row 1 gives 3, rows 2 to 8 give 4 to 10, row 9 gives 11 and row 10 gives
		/// 12. For example, data[5] feeds the "ликв. брака" series and is written with 7. If any
		/// lookup step yields nothing, the method returns without changing anything.
		/// </summary>
		void ChartType_12(SlidePart slidePart, object[][] data, DateTime endDate, string chartName,
			double percent)
		{
			if (slidePart != null)
			{
				// The frame is matched on its non-visual drawing name, and the first frame with
				// that name wins.
				GraphicFrame graphicFrame = slidePart.Slide.CommonSlideData.ShapeTree
					.Elements<GraphicFrame>()
					.FirstOrDefault(f => f.NonVisualGraphicFrameProperties.NonVisualDrawingProperties.Name == chartName);

				if (graphicFrame != null)
				{
					ChartReference chartReference = graphicFrame.Descendants<ChartReference>().FirstOrDefault();

					if (chartReference != null)
					{

						// The pattern match skips the whole update when the referenced part is not
						// a chart part.
						if (slidePart.GetPartById(chartReference.Id) is ChartPart chartPart)
						{
							A.Charts.Chart chart =
								chartPart.ChartSpace.Descendants<A.Charts.Chart>().FirstOrDefault();

							A.Charts.Title chartTitle = chart.Descendants<A.Charts.Title>().FirstOrDefault();
							if (chartTitle != null)
							{
								// percent.ToString() uses the current culture, so 12.5 may appear
								// as "12,5" in cultures with a decimal comma. Every run in the
								// title containing the token is rewritten.
								chartTitle.Descendants<A.Run>().ForEach(f =>
								{
									if (f.Text.Text.Contains("percent"))
									{
										f.Text.Text = f.Text.Text.Replace("percent", percent.ToString());
									}
								});
							}


							// Only the first part related to the chart is used. ChangeTextInCell
							// and every SetExcelValues call below write to this one stream.
							IdPartPair idPartPair = chartPart.Parts.FirstOrDefault();


							if (idPartPair != null)
							{
								var stream = idPartPair.OpenXmlPart.GetStream();

								if (stream != null)
								{


									// The year is endDate.Year - 1, so an endDate in year N writes
									// N-1 in place of "last".
									ChangeTextInCell(stream, 1, "B", 1, (endDate.Year - 1).ToString(),
										"last");

									var plotArea = chart.Descendants<A.Charts.PlotArea>().FirstOrDefault();

									if (plotArea != null)
									{
										// Replaces "last" in every string point of the plot area,
										// including series names and category labels. This keeps
										// the cached chart text in step with the cell edited
										// above.
										var stringPoints =
											plotArea.Descendants<A.Charts.StringPoint>();

										if (stringPoints != null)
										{
											stringPoints.ForEach(f =>
											{
												if (f.NumericValue.Text.Contains("last"))
												{
													f.NumericValue.Text = f.NumericValue.Text.Replace("last",
														(endDate.Year - 1).ToString());
												}
											});
										}

										var barSeries = plotArea.Descendants<A.Charts.BarChartSeries>();

										// Bar series are filled only when there are exactly seven
										// of them. With any other count all bar updates are
										// skipped, while the line series below are still
										// processed.
										if (barSeries != null && barSeries.Count() == 7)
										{
											// Each series is found by the first of its string
											// points whose text matches. Most names use Contains,
											// but some use exact equality, as explained below.
											var currentSeries =
												barSeries.FirstOrDefault(f =>
													f.Descendants<StringPoint>() != null &&
													f.Descendants<StringPoint>()
														.FirstOrDefault(g => g.NumericValue.Text.Contains("аварии")) !=
													null);

											if (currentSeries != null)
											{
												SetSerieValues(
													currentSeries.Descendants<NumberingCache>().FirstOrDefault(),
													data[2]);

												SetExcelValues(stream, 2, 4, data[2], true);
											}

											// Exact equality is needed here because "геологические
											// осложнения" also contains "осложнения". Contains
											// would pick whichever of the two series comes first.
											currentSeries =
												barSeries.FirstOrDefault(f =>
													f.Descendants<StringPoint>() != null &&
													f.Descendants<StringPoint>().FirstOrDefault(g =>
														g.NumericValue.Text == "осложнения") != null);

											if (currentSeries != null)
											{
												SetSerieValues(
													currentSeries.Descendants<NumberingCache>().FirstOrDefault(),
													data[3]);

												SetExcelValues(stream, 2, 5, data[3], true);
											}

											// Contains works for this longer name because the
											// shorter "осложнения" series cannot contain it.
											currentSeries =
												barSeries.FirstOrDefault(f =>
													f.Descendants<StringPoint>() != null &&
													f.Descendants<StringPoint>().FirstOrDefault(g =>
														g.NumericValue.Text.Contains("геологические осложнения")) !=
													null);

											if (currentSeries != null)
											{
												SetSerieValues(
													currentSeries.Descendants<NumberingCache>().FirstOrDefault(),
													data[4]);

												SetExcelValues(stream, 2, 6, data[4], true);
											}


											currentSeries =
												barSeries.FirstOrDefault(f =>
													f.Descendants<StringPoint>() != null &&
													f.Descendants<StringPoint>().FirstOrDefault(g =>
														g.NumericValue.Text.Contains("ликв. брака")) !=
													null);

											if (currentSeries != null)
											{
												SetSerieValues(
													currentSeries.Descendants<NumberingCache>().FirstOrDefault(),
													data[5]);

												SetExcelValues(stream, 2, 7, data[5], true);
											}


											// Exact equality keeps this lookup from matching the
											// "простои (метео)" series, which also contains
											// "простои".
											currentSeries =
												barSeries.FirstOrDefault(f =>
													f.Descendants<StringPoint>() != null &&
													f.Descendants<StringPoint>().FirstOrDefault(g =>
														g.NumericValue.Text == "простои") != null);

											if (currentSeries != null)
											{
												SetSerieValues(
													currentSeries.Descendants<NumberingCache>().FirstOrDefault(),
													data[6]);

												SetExcelValues(stream, 2, 8, data[6], true);
											}

											// The longer name is unique under Contains, so this
											// lookup finds only the weather downtime series.
											currentSeries =
												barSeries.FirstOrDefault(f =>
													f.Descendants<StringPoint>() != null &&
													f.Descendants<StringPoint>().FirstOrDefault(g =>
														g.NumericValue.Text.Contains("простои (метео)")) !=
													null);

											if (currentSeries != null)
											{
												SetSerieValues(
													currentSeries.Descendants<NumberingCache>().FirstOrDefault(),
													data[7]);

												SetExcelValues(stream, 2, 9, data[7], true);
											}


											currentSeries =
												barSeries.FirstOrDefault(f =>
													f.Descendants<StringPoint>() != null &&
													f.Descendants<StringPoint>().FirstOrDefault(g =>
														g.NumericValue.Text.Contains("ремонты")) !=
													null);

											if (currentSeries != null)
											{
												SetSerieValues(
													currentSeries.Descendants<NumberingCache>().FirstOrDefault(),
													data[8]);

												SetExcelValues(stream, 2, 10, data[8], true);
											}
										}

										// Line series are not gated by a count. Each of the four
										// lookups is applied independently and skipped if nothing
										// matches.
										var lineSeries = plotArea.Descendants<A.Charts.LineChartSeries>();

										if (lineSeries != null)
										{
											// Contains "год" selects the first line series whose
											// string points include that text anywhere.
											var currentSeries =
												lineSeries.FirstOrDefault(f =>
													f.Descendants<StringPoint>() != null &&
													f.Descendants<StringPoint>().FirstOrDefault(g =>
														g.NumericValue.Text.Contains("год")) != null);

											if (currentSeries != null)
											{
												SetSerieValues(
													currentSeries.Descendants<NumberingCache>().FirstOrDefault(),
													data[0]);

												SetExcelValues(stream, 2, 2, data[0], true);
											}

											// Exact equality separates this series from "НПВ из
											// СМБ", which also contains "НПВ".
											currentSeries =
												lineSeries.FirstOrDefault(f =>
													f.Descendants<StringPoint>() != null &&
													f.Descendants<StringPoint>().FirstOrDefault(g =>
														g.NumericValue.Text == "НПВ") != null);

											if (currentSeries != null)
											{
												SetSerieValues(
													currentSeries.Descendants<NumberingCache>().FirstOrDefault(),
													data[1]);

												SetExcelValues(stream, 2, 3, data[1], true);
											}


											// data[9] is placed after the bar rows, so its
											// SetExcelValues argument is 11 rather than following
											// on from the first two line series.
											currentSeries =
												lineSeries.FirstOrDefault(f =>
													f.Descendants<StringPoint>() != null &&
													f.Descendants<StringPoint>().FirstOrDefault(g =>
														g.NumericValue.Text.Contains("Плановый показатель")) != null);

											if (currentSeries != null)
											{
												SetSerieValues(
													currentSeries.Descendants<NumberingCache>().FirstOrDefault(),
													data[9]);

												SetExcelValues(stream, 2, 11, data[9], true);
											}


											// Contains is enough here because the exact-match
											// "НПВ" lookup above cannot match this longer name.
											currentSeries =
												lineSeries.FirstOrDefault(f =>
													f.Descendants<StringPoint>() != null &&
													f.Descendants<StringPoint>().FirstOrDefault(g =>
														g.NumericValue.Text.Contains("НПВ из СМБ")) != null);

											if (currentSeries != null)
											{
												SetSerieValues(
													currentSeries.Descendants<NumberingCache>().FirstOrDefault(),
													data[10]);

												SetExcelValues(stream, 2, 12, data[10], true);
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
		/// Uses the same frame, chart and stream lookup as ChartType_12 but takes no data. It
		/// replaces only the "last" placeholder with the prior year, in the cell and in the plot
		/// area's string points.
		/// </summary>
		private void ChartType_12_Legend(SlidePart slidePart, DateTime endDate, string chartName)
		{
			if (slidePart != null)
			{
				GraphicFrame graphicFrame = slidePart.Slide.CommonSlideData.ShapeTree
					.Elements<GraphicFrame>()
					.FirstOrDefault(f => f.NonVisualGraphicFrameProperties.NonVisualDrawingProperties.Name == chartName);

				if (graphicFrame != null)
				{
					ChartReference chartReference = graphicFrame.Descendants<ChartReference>().FirstOrDefault();

					if (chartReference != null)
					{

						// As in ChartType_12, a referenced part that is not a chart part leaves
						// the slide unchanged.
						if (slidePart.GetPartById(chartReference.Id) is ChartPart chartPart)
						{
							A.Charts.Chart chart =
								chartPart.ChartSpace.Descendants<A.Charts.Chart>().FirstOrDefault();


							// Again only the first related part's stream receives the cell edit.
							IdPartPair idPartPair = chartPart.Parts.FirstOrDefault();


							if (idPartPair != null)
							{
								var stream = idPartPair.OpenXmlPart.GetStream();

								if (stream != null)
								{


									// The same arguments as in ChartType_12 are used, so both
									// methods produce identical year text for the same endDate.
									ChangeTextInCell(stream, 1, "B", 1, (endDate.Year - 1).ToString(),
										"last");

									var plotArea = chart.Descendants<A.Charts.PlotArea>().FirstOrDefault();

									if (plotArea != null)
									{
										var stringPoints =
											plotArea.Descendants<A.Charts.StringPoint>();

										if (stringPoints != null)
										{
											// Every string point in the plot area is scanned, so a
											// series name and its category labels get the same
											// year.
											stringPoints.ForEach(f =>
											{
												if (f.NumericValue.Text.Contains("last"))
												{
													f.NumericValue.Text = f.NumericValue.Text.Replace("last",
														(endDate.Year - 1).ToString());
												}
											});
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
