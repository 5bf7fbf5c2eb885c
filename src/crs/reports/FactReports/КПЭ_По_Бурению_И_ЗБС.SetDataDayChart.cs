/*
 * Fills one day-based drilling chart on a presentation slide: it sums operation and lost-time
 * durations and penetration for groups of wells and turns them into days per 1000 m. Each of the
 * 16 categories (twelve months, previous full year, the same period of the previous year, the
 * current year to date, and the BP plan) gets a row in the chart's embedded worksheet and a point
 * in the chart's cached series. It returns comment flags for metrics where the current-year value
 * is below BP. On every return path it closes the shared `excel` object, so callers should not
 * expect it to stay open afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crs.Db.Integration.Smb;
using crs.model.Reports;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Drawing.Charts;
using DocumentFormat.OpenXml.Packaging;

namespace crs.reports.FactReports
{
    using _this_type_ = КПЭ_По_Бурению_И_ЗБС;

	sealed partial class КПЭ_По_Бурению_И_ЗБС : CrsExcelReportBuilderBase
	{
	    /// <summary>
	    /// Looks up the chart by slide and name and writes into its embedded worksheet. `headers`
	    /// pairs each well with its info type; only FACT and BP entries are used. `finalDate` is an
	    /// exclusive upper bound on DrillEnd and sets the current year and month. It returns an
	    /// empty array if the chart or its worksheet is missing, and otherwise returns up to three
	    /// deviation flags.
	    /// </summary>
	    private CommentsEnum[] SetDataDayChart(int slideNum, string chartName, Tuple<TypeOfWellInfo, WellHead>[] headers, DateTime finalDate,
	        bool zbs = false, string DzoName = null)
	    {
	        // Collects the flags that are returned to the caller; it stays empty on the early
	        // exits.
	        var allComents = new List<CommentsEnum>();
	        var dayChart = GetChartByName(slideNum, chartName);
            // A missing chart or worksheet is not an error: `excel` is closed and an empty set of
            // comments is returned, just as at the normal end.
            if (dayChart == null)
            {
                excel.Close();
                return allComents.ToArray();
            }

            var dayChartWs = GetWorksheetFromChart(dayChart);
            if (dayChartWs == null)
            {
                excel.Close();
                return allComents.ToArray();
            }

            // For ZBS the two legend text boxes are relabelled; the numbers below are computed the
            // same way.
            if (zbs)
            {
                ChangeTextInTexbox(slideNum, "GS_name", new[] { "Сут/1000м БГС" });
                ChangeTextInTexbox(slideNum, "NNS_name", new[] { "Сут/1000м БННС" });
            }

            var year = finalDate.Year;
	        var lastYear = year - 1;
	        var curMonth = GetCurMonth(finalDate);

            // The DZO name goes into cell A1 and into the first string point found anywhere in the
            // chart, which keeps the cached title in line with the sheet.
            if (!string.IsNullOrEmpty(DzoName))
            {
                SetExcelValue(dayChartWs, "A", 1, DzoName);
                var dzoPoint = dayChart.ChartSpace.Descendants<StringPoint>().FirstOrDefault();
                if (dzoPoint != null)
                {
                    dzoPoint.NumericValue = new NumericValue(DzoName);
                }
            }
            SetExcelValue(dayChartWs, "A", 14, lastYear);

	        // Year-to-date set: FACT wells whose drilling ended in [1 Jan of finalDate's year,
	        // finalDate). For example, with finalDate 15 Mar, a well ending 1 Jan is included and
	        // one ending 15 Mar is not.
	        var headersFactFromYearBegin = headers.Where(f => f.Item1 == TypeOfWellInfo.FACT).ToArray();
	        var fact = headersFactFromYearBegin.Where(f => f.Item2.DrillEnd.HasValue &&
                f.Item2.DrillEnd.Value < finalDate && f.Item2.DrillEnd.Value >= finalDate.StartOfYear())
                .ToArray();

            // These four arrays are indexed like `months`: 0–11 are the calendar months, 12 is
            // last year, 13 is the same period last year, 14 is this year to date and 15 is BP.
            // They hold, per 1000 m of penetration, lost time, total time, time with penetration
            // and time without penetration.
            var dayNnsList = new double[16];
            var dayGsList = new double[16];
            var nnsList = new double[16];
            var gsList = new double[16];

	        var months = new[]
	        {
	            $"янв. {year}",
	            $"фев. {year}",
	            $"мар. {year}",
	            $"апр. {year}",
	            $"май. {year}",
	            $"июн. {year}",
	            $"июл. {year}",
	            $"авг. {year}",
	            $"сен. {year}",
	            $"окт. {year}",
	            $"ноя. {year}",
	            $"дек. {year}",
	            $"{year - 1}",
	            $"{curMonth} мес. {lastYear}",
	            $"{curMonth} мес. {year}",
	            $"БП {curMonth} мес. {year}"
	        };

	        // Every category row (sheet rows 2–17) gets its label, including months after
	        // curMonth, whose values stay 0.
	        for (var col = 0; col < 16; col++)
	        {
	            dayNnsList[col] = 0;
	            dayGsList[col] = 0;
	            nnsList[col] = 0;
	            gsList[col] = 0;
	            SetExcelValue(dayChartWs, "A", 2 + (uint)col, months[col]);
	        }

	        var allFactOperation = fact.SelectMany(f => f.Item2.MonthData()).ToArray();
	        var allFactNpv = fact.SelectMany(f => f.Item2.GetNpvItems()).ToArray();
	        // Each well is credited in full to the month its drilling ended; its operations are
	        // not split across months. Months after curMonth are skipped and keep zeros.
	        for (var month = 1; month <= curMonth; month++)
	        {
	            var leadingWells = fact.Where(f => f.Item2.DrillEnd.Value.Month == month).ToArray();
	            var FOPPD = leadingWells.SelectMany(f => f.Item2.MonthData()).ToArray();
	            var NPVPD = leadingWells.SelectMany(f => f.Item2.GetNpvItems()).ToArray();
	            var leadingWellsCount = leadingWells.Count();
                var drillDurPPD = FOPPD.Sum(g => g.Duration);
                var NPVDur = NPVPD.Sum(g => g.Duration);
                var mDur = drillDurPPD + NPVDur;
                var mMetrage = FOPPD.Sum(g => g.penetration);
	            // Counts only lost time whose reason, looked up in NpvDictionary, has a UidLtr1 in
	            // the weather-downtime list. It is written to column F and not used in any ratio.
	            var mpDur = NPVPD.Where(f => ref_losttime_reason.ПростоиМетео.Contains(NpvDictionary[f.uidLostTimeReason].UidLtr1)).Sum(g => g.Duration);
                // Operations are split by penetration: positive penetration counts as productive
                // drilling time and zero or negative penetration counts as other time, so prDur +
                // avDur equals drillDurPPD.
                var prDur = FOPPD.Where(f => f.penetration > 0).Sum(g => g.Duration);
                var avDur = FOPPD.Where(f => f.penetration <= 0).Sum(g => g.Duration);
                // Each ratio is a duration divided by metres, times 1000. For example, 12 days of
                // lost time over 3000 m gives 12 / 3000 * 1000 = 4 days per 1000 m. Zero metrage
                // yields 0 instead of dividing.
                dayNnsList[month - 1] = mMetrage > 0 ? NPVDur / mMetrage * 1000d : 0;
                dayGsList[month - 1] = mMetrage > 0 ? mDur / mMetrage * 1000d : 0;
	            nnsList[month - 1] = mMetrage > 0 ? prDur / mMetrage * 1000f : 0;
	            gsList[month - 1] = mMetrage > 0 ? avDur / mMetrage * 1000f : 0;
                // Sheet layout for each row: B productive time, C non-penetration time, D lost
                // time, E total, F weather lost time, G metres, H well count. Month m goes to row
                // m + 1.
                SetExcelValue(dayChartWs, "B", 1 + (uint)month, prDur);
                SetExcelValue(dayChartWs, "C", 1 + (uint)month, avDur);
                SetExcelValue(dayChartWs, "D", 1 + (uint)month, NPVDur);
                SetExcelValue(dayChartWs, "E", 1 + (uint)month, mDur);
	            SetExcelValue(dayChartWs, "F", 1 + (uint)month, mpDur);
	            SetExcelValue(dayChartWs, "G", 1 + (uint)month, mMetrage);
	            SetExcelValue(dayChartWs, "H", 1 + (uint)month, leadingWellsCount);
            }

            #region prshl

            // Previous full year: FACT wells whose DrillEnd falls anywhere in finalDate's year
            // minus one. The results go to index 12 and sheet row 14.
            var prshl = headersFactFromYearBegin
                .Where(f => f.Item2.DrillEnd.HasValue && f.Item2.DrillEnd.Value.Year == lastYear)
                .ToArray();

            var completeOperation = prshl.SelectMany(f => f.Item2.MonthData()).ToArray();
	        var completeNpv = prshl.SelectMany(f => f.Item2.GetNpvItems()).ToArray();

	        var completeDur = completeOperation.Sum(g => g.Duration);
	        var completePr = completeOperation.Where(f => f.penetration > 0).Sum(g => g.Duration);
	        var fact2year = completeOperation.Where(f => f.penetration <= 0).Sum(g => g.Duration);
	        var prshlNpvDur = completeNpv.Sum(g => g.Duration);
            var prshlD = completeDur + prshlNpvDur;
            var prshlNpv = completeNpv.Where(f => ref_losttime_reason.ПростоиМетео.Contains(NpvDictionary[f.uidLostTimeReason].UidLtr1)).Sum(g => g.Duration);
	        var lastFull = completeOperation.Sum(g => g.penetration);
            dayNnsList[12] = lastFull > 0 ? prshlNpvDur / lastFull * 1000f : 0;
	        dayGsList[12] = lastFull > 0 ? prshlD / lastFull * 1000f : 0;
	        nnsList[12] = lastFull > 0 ? completePr / lastFull * 1000f : 0;
	        gsList[12] = lastFull > 0 ? fact2year / lastFull * 1000f : 0;
            SetExcelValue(dayChartWs, "B", 14, completePr);
            SetExcelValue(dayChartWs, "C", 14, fact2year);
            SetExcelValue(dayChartWs, "D", 14, prshlNpvDur);
            SetExcelValue(dayChartWs, "E", 14, prshlD);
            SetExcelValue(dayChartWs, "F", 14, prshlNpv);
            SetExcelValue(dayChartWs, "G", 14, lastFull);
            SetExcelValue(dayChartWs, "H", 14, prshl.Count());

            #endregion

            #region prshl фактические

            // Same period of last year: DrillEnd after 1 Jan of last year and before finalDate
            // shifted back one year. The lower bound is strict, so a well ending exactly at
            // midnight on 1 Jan of last year is excluded, unlike in the current-year filter. The
            // results go to index 13 and row 15.
            var headersFirstDay = headersFactFromYearBegin.Where(f => f.Item2.DrillEnd.HasValue && f.Item2.DrillEnd.Value > finalDate.StartOfYear().AddYears(-1) &&
                                       f.Item2.DrillEnd.Value < finalDate.AddYears(-1))
                .ToArray();

            var prshlFactOperation = headersFirstDay.SelectMany(f => f.Item2.MonthData()).ToArray();
            var prshlFactNpv = headersFirstDay.SelectMany(f => f.Item2.GetNpvItems()).ToArray();

	        var wholeOperationDuration = prshlFactOperation.Sum(g => g.Duration);
	        var wholeOperationDurationPr = prshlFactOperation.Where(f => f.penetration > 0.0).Sum(g => g.Duration);
	        var wholeOperationDurationAv = prshlFactOperation.Where(f => f.penetration <= 0).Sum(g => g.Duration);
	        var fpy = prshlFactNpv.Sum(g => g.Duration);
	        var productiveTime = prshlFactNpv.Where(f => ref_losttime_reason.ПростоиМетео.Contains(NpvDictionary[f.uidLostTimeReason].UidLtr1))
	            .Sum(g => g.Duration);
	        var wholeOperationDurationD = wholeOperationDuration + fpy;
	        var wholeOperationDurationM = prshlFactOperation.Sum(g => g.penetration);
            dayNnsList[13] = wholeOperationDurationM > 0 ? fpy / wholeOperationDurationM * 1000f : 0;
	        dayGsList[13] = wholeOperationDurationM > 0 ? wholeOperationDurationD / wholeOperationDurationM * 1000f : 0;
	        nnsList[13] = wholeOperationDurationM > 0 ? wholeOperationDurationPr / wholeOperationDurationM * 1000f : 0;
	        gsList[13] = wholeOperationDurationM > 0 ? wholeOperationDurationAv / wholeOperationDurationM * 1000f : 0;
            SetExcelValue(dayChartWs, "B", 15, wholeOperationDurationPr);
            SetExcelValue(dayChartWs, "C", 15, wholeOperationDurationAv);
            SetExcelValue(dayChartWs, "D", 15, fpy);
            SetExcelValue(dayChartWs, "E", 15, wholeOperationDurationD);
            SetExcelValue(dayChartWs, "F", 15, productiveTime);
            SetExcelValue(dayChartWs, "G", 15, wholeOperationDurationM);
	        SetExcelValue(dayChartWs, "H", 15, headersFirstDay.Count());

            #endregion

            #region fact

            // Current-year totals reuse the operations and lost time gathered for the year-to-date
            // wells, so they equal the sums over all months up to curMonth. They go to index 14
            // and row 16.
            var factDrill = allFactOperation.Sum(g => g.Duration);
            var factNpv = allFactNpv.Sum(g => g.Duration);
            var factDrillPr = allFactOperation.Where(f => f.penetration > 0.0).Sum(g => g.Duration);
            var factDrillAv = allFactOperation.Where(f => f.penetration <= 0).Sum(g => g.Duration);
            var factMetrage = allFactOperation.Sum(g => g.penetration);
            var factD = factDrill + factNpv;
            var factNpvMeteo = allFactNpv.Where(f => ref_losttime_reason.ПростоиМетео.Contains(NpvDictionary[f.uidLostTimeReason].UidLtr1))
                .Sum(g => g.Duration);
            dayNnsList[14] = factMetrage > 0 ? factNpv / factMetrage * 1000f : 0;
            dayGsList[14] = factMetrage > 0 ? factD / factMetrage * 1000f : 0;
            nnsList[14] = factMetrage > 0 ? factDrillPr / factMetrage * 1000f : 0;
            gsList[14] = factMetrage > 0 ? factDrillAv / factMetrage * 1000f : 0;
            SetExcelValue(dayChartWs, "B", 16, factDrillPr);
            SetExcelValue(dayChartWs, "C", 16, factDrillAv);
            SetExcelValue(dayChartWs, "D", 16, factNpv);
            SetExcelValue(dayChartWs, "E", 16, factD);
            SetExcelValue(dayChartWs, "F", 16, factNpvMeteo);
            SetExcelValue(dayChartWs, "G", 16, factMetrage);
            SetExcelValue(dayChartWs, "H", 16, fact.Count());

            #endregion

            #region factsbandofGS

	        // BP plan wells use the same DrillEnd window as the fact wells. Their operations and
	        // lost time are requested with the start of the year and finalDate as range arguments.
	        // The results go to index 15 and row 17.
	        var headersBpLastYear = headers.Where(f => f.Item1 == TypeOfWellInfo.BP && f.Item2.DrillEnd.HasValue &&
	                                                f.Item2.DrillEnd.Value < finalDate &&
	                                                f.Item2.DrillEnd.Value >= finalDate.StartOfYear())
	            .ToArray();

            var factsBandOperation = headersBpLastYear.SelectMany(f => f.Item2.MonthData(finalDate.StartOfYear(), finalDate)).ToArray();
	        var factsBandNpv = headersBpLastYear.SelectMany(f => f.Item2.GetNpvItems(finalDate.StartOfYear(), finalDate)).ToArray();
	        var factsBand = factsBandOperation.Sum(g => g.Duration);
	        var factsBandPr = factsBandOperation.Where(f => f.penetration > 0.0).Sum(g => g.Duration);
	        var factsBandAv = factsBandOperation.Where(f => f.penetration <= 0).Sum(g => g.Duration);
	        var npvGsPlan = factsBandNpv.Sum(g => g.Duration);
	        var factsBandD = factsBand + npvGsPlan;
	        var factsBandM = factsBandOperation.Sum(g => g.penetration);
	        var npvGsPlanTimeP =
	            factsBandNpv.Where(f => ref_losttime_reason.ПростоиМетео.Contains(NpvDictionary[f.uidLostTimeReason].UidLtr1))
	                .Sum(g => g.Duration);
            dayNnsList[15] = factsBandM > 0 ? npvGsPlan / factsBandM * 1000f : 0;
	        dayGsList[15] = factsBandM > 0 ? factsBandD / factsBandM * 1000f : 0;
	        nnsList[15] = factsBandM > 0 ? factsBandPr / factsBandM * 1000f : 0;
	        gsList[15] = factsBandM > 0 ? factsBandAv / factsBandM * 1000f : 0;
            SetExcelValue(dayChartWs, "B", 17, factsBandPr);
            SetExcelValue(dayChartWs, "C", 17, factsBandAv);
            SetExcelValue(dayChartWs, "D", 17, npvGsPlan);
            SetExcelValue(dayChartWs, "E", 17, factsBandD);
            SetExcelValue(dayChartWs, "F", 17, npvGsPlanTimeP);
            SetExcelValue(dayChartWs, "G", 17, factsBandM);
	        SetExcelValue(dayChartWs, "H", 17, headersBpLastYear.Count());

            #endregion

            //выведение комментариев к графику
            if (nnsList[14] < nnsList[15])
	        {
	            allComents.Add(CommentsEnum.DeviationDrill);
	        }
	        if (gsList[14] < gsList[15])
	        {
	            allComents.Add(CommentsEnum.DeviationNoMetrage);
	        }
	        if (dayNnsList[14] < dayNnsList[15])
	        {
	            allComents.Add(CommentsEnum.DeviationNPV);
	        }

            // The cached series are rewritten only when the chart has exactly three bar series and
            // a line series. Otherwise only the worksheet is updated and the chart keeps its old
            // cached numbers until it is refreshed from the sheet.
            BarChartSeries[] dayBarChartSeries = dayChart.ChartSpace.Descendants<BarChart>()
                .FirstOrDefault().Descendants<BarChartSeries>().ToArray();
            LineChartSeries dayLineChartSeries = dayChart.ChartSpace.Descendants<LineChart>()
                .FirstOrDefault().Descendants <LineChartSeries>().FirstOrDefault();
            if (dayBarChartSeries.Count() == 3 && dayLineChartSeries != null)
            {
                // The series are mapped as follows: bar 0 gets nnsList, bar 1 gsList, bar 2
                // dayNnsList, and the line gets dayGsList. Each cache must already contain at
                // least 16 points, because ElementAt replaces existing points and adds none.
                var p1 = dayBarChartSeries[0].Descendants<NumberingCache>().First().Descendants<NumericPoint>();
                var p2 = dayBarChartSeries[1].Descendants<NumberingCache>().First().Descendants<NumericPoint>();
                var p3 = dayBarChartSeries[2].Descendants<NumberingCache>().First().Descendants<NumericPoint>();
                var p4 = dayLineChartSeries.Descendants<NumberingCache>().First().Descendants<NumericPoint>();

                var ap1 = dayBarChartSeries[0].Descendants<CategoryAxisData>().First().Descendants<StringPoint>();
                var ap2 = dayBarChartSeries[1].Descendants<CategoryAxisData>().First().Descendants<StringPoint>();
                var ap3 = dayBarChartSeries[2].Descendants<CategoryAxisData>().First().Descendants<StringPoint>();

                for (var i = 0; i < 16; i++)
                {
                    // The chart XML needs a dot as the decimal separator, so a culture-formatted
                    // "4,5" becomes "4.5".
                    p1.ElementAt(i).NumericValue = new NumericValue(nnsList[i].ToString().Replace(",", "."));
                    p2.ElementAt(i).NumericValue = new NumericValue(gsList[i].ToString().Replace(",", "."));
                    p3.ElementAt(i).NumericValue = new NumericValue(dayNnsList[i].ToString().Replace(",", "."));
                    p4.ElementAt(i).NumericValue = new NumericValue(dayGsList[i].ToString().Replace(",", "."));
                    // Category labels are rewritten for the three bar series only; the line series
                    // keeps its own category cache unchanged.
                    ap1.ElementAt(i).NumericValue = new NumericValue(months[i]);
                    ap2.ElementAt(i).NumericValue = new NumericValue(months[i]);
                    ap3.ElementAt(i).NumericValue = new NumericValue(months[i]);
                }

            }

            // The worksheet is saved before `excel` is closed, so the values written above are
            // kept in the embedded workbook.
            dayChartWs.Worksheet.Save();
            excel.Close();
            return allComents.ToArray();
	    }
	}
}
