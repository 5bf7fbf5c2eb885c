/*
 * Builds the downtime (NPV) slide from well headers: it fills the chart's embedded worksheet with
 * hours, the chart's cached series with percentage shares, an optional summary table on the same
 * slide, and returns the leading downtime causes for the slide's text. Only FACT headers are read;
 * their month rows (MonthData) and downtime rows (GetNpvItems) are split into 15 columns: twelve
 * months of the current year, the whole previous year, the previous year up to the same date, and
 * the current year to date. Each downtime row is assigned to a cause through NpvDictionary and the
 * lost-time reason constants. The shared `excel` object is closed on each return path, so this
 * method must be the last user of it for that chart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;


using DocumentFormat.OpenXml.Drawing.Charts;
using DocumentFormat.OpenXml.Packaging;

using crs.model;
using CodeJam.Collections;

namespace crs.reports.FactReports
{
    sealed partial class КПЭ_По_Бурению_И_ЗБС : CrsExcelReportBuilderBase
    {
        /// <summary>
        /// Returns up to three (cause, names) pairs. With DzoName set, each name array comes from
        /// GetNpvLvl2Descr for that cause; without it, each array holds up to three organisation
        /// short names with the most hours for that cause.
        /// </summary>
        private Tuple<NpvEnum, string[]>[] SetDataNpvChart(int slideNum, string chartName, Tuple<TypeOfWellInfo, WellHead>[] headers, DateTime finalDate, string DzoName = null)
        {
            // Stays empty on the two early exits, so a missing chart or worksheet yields an empty
            // array rather than an exception.
            var slideData = new List<Tuple<NpvEnum, string[]>>();
            // Both early exits close `excel` before returning, just as the normal path does at the
            // end.
            var chart = GetChartByName(slideNum, chartName);
            if (chart == null)
            {
                excel.Close();
                return slideData.ToArray();
            }

            // The embedded worksheet is the chart's data source; the raw hours go into its cells,
            // and the percentages go only into the chart's cached points further down.
            var worksheet = GetWorksheetFromChart(chart);
            if (worksheet == null)
            {
                excel.Close();
                return slideData.ToArray();
            }

            var curYear = finalDate.Year;
            var lastYear = curYear - 1;
            // curMonth limits the monthly loop below and is printed in the two year-to-date
            // labels.
            var curMonth = GetCurMonth(finalDate);

            // An empty string is treated like null here, so nothing goes into A1 or the chart; the
            // branch at the end tests only for null.
            if (!string.IsNullOrEmpty(DzoName))
            {
                SetExcelValue(worksheet, "A", 1, DzoName);
                // This takes the first StringPoint anywhere in the chart space, whichever series
                // or axis it belongs to.
                var chPoint = chart.ChartSpace.Descendants<StringPoint>().FirstOrDefault();
                if (chPoint != null)
                {
                    chPoint.NumericValue = new NumericValue(DzoName);
                }
            }

            // Only FACT headers feed any figure on this slide; other header types are ignored.
            var facts = headers.Where(f => f.Item1 == TypeOfWellInfo.FACT).ToArray();
            // Despite the names, opCurYear holds MonthData rows and opLastYear holds downtime
            // rows; both cover the window from the start of the previous year to finalDate, so
            // each is later split by timeBegin.Year.
            var opCurYear = facts.SelectMany(f => f.Item2.MonthData(finalDate.AddYears(-1).StartOfYear(), finalDate)).ToArray();
            var opLastYear = facts.SelectMany(f => f.Item2.GetNpvItems(finalDate.AddYears(-1).StartOfYear(), finalDate)).ToArray();

            // Index layout shared by every array and by the 15 chart points: 0–11 are January to
            // December of curYear, 12 is the whole previous year, 13 is the previous year up to
            // the same date, and 14 is the current year to date.
            double[] planFakt = new double[15], avar = new double[15], brak = new double[15], geol = new double[15],
                osloz = new double[15], meteo = new double[15], prostoi = new double[15], remont = new double[15];

            // Labels follow the same index order; for finalDate in May 2024 with curMonth 5,
            // indices 12–14 read "2023", "5 мес. 2023" and "5 мес. 2024".
            var labels = new string[]
            {
                string.Format("янв. {0}", curYear), string.Format("фев. {0}", curYear), string.Format("мар. {0}", curYear), string.Format("апр. {0}", curYear),
                string.Format("май. {0}", curYear), string.Format("июн. {0}", curYear), string.Format("июл. {0}", curYear), string.Format("авг. {0}", curYear),
                string.Format("сен. {0}", curYear), string.Format("окт. {0}", curYear), string.Format("ноя. {0}", curYear), string.Format("дек. {0}", curYear),
                string.Format("{0}", lastYear), string.Format("{0} мес. {1}", curMonth, curYear - 1), string.Format("{0} мес. {1}", curMonth, curYear)
            };

            // Label i goes to worksheet row i + 2, so the 15 data rows occupy A2:A16 and row 1
            // stays free for the header written above.
            for (var i = 0; i < 15; i++)
            {
                planFakt[i] = 0;
                avar[i] = 0;
                brak[i] = 0;
                geol[i] = 0;
                osloz[i] = 0;
                meteo[i] = 0;
                prostoi[i] = 0;
                remont[i] = 0;

                SetExcelValue(worksheet, "A", Convert.ToUInt32(2 + i), labels[i]);
            }

            // Both slices use only rows whose timeBegin falls in curYear; the previous-year part
            // of the same window is used further down.
            var opCurYearFact = opCurYear.Where(f => f.timeBegin.Year == curYear).ToArray();
            var opCurYearPlanFact = opLastYear.Where(f => f.timeBegin.Year == curYear).ToArray();

            // Months after curMonth keep their zero shares, and their worksheet rows are left as
            // they were in the template.
            for (var month = 1; month <= curMonth; month++)
            {
                var opCurYearFPlanFact = opCurYearFact.Where(f => f.timeBegin.Month == month).ToArray();
                var opCurYearFactPlanFact = opCurYearPlanFact.Where(f => f.timeBegin.Month == month).ToArray();

                // The base is operation hours plus downtime hours; for example, fa = 90 and pfa =
                // 10 give a total of 100, so planFakt becomes 10 percent and 4 accident hours give
                // 4 percent.
                var fa = opCurYearFPlanFact.Sum(g => g.Duration);
                var pfa = opCurYearFactPlanFact.Sum(g => g.Duration);
                var opCurFactPlanFact = fa + pfa;

                // Each cause sums downtime hours whose first-level reason (UidLtr1) equals one
                // constant; meteo uses Contains because its constant is a collection of codes. A
                // row that matches no constant still counts in the total but in no cause.
                var tFakt = opCurYearFactPlanFact.Where(f => Crs.Db.Integration.Smb.ref_losttime_reason.Аварии == NpvDictionary[f.uidLostTimeReason].UidLtr1).Sum(f => f.Duration);
                var tBrak = opCurYearFactPlanFact.Where(f => Crs.Db.Integration.Smb.ref_losttime_reason.ЛиквидацияБрака == NpvDictionary[f.uidLostTimeReason].UidLtr1).Sum(f => f.Duration);
                var tGeol = opCurYearFactPlanFact.Where(f => Crs.Db.Integration.Smb.ref_losttime_reason.ГеологическиеОсложнения == NpvDictionary[f.uidLostTimeReason].UidLtr1).Sum(f => f.Duration);
                var tOsl = opCurYearFactPlanFact.Where(f => Crs.Db.Integration.Smb.ref_losttime_reason.Осложнения == NpvDictionary[f.uidLostTimeReason].UidLtr1).Sum(f => f.Duration);
                var tMete = opCurYearFactPlanFact.Where(f => Crs.Db.Integration.Smb.ref_losttime_reason.ПростоиМетео.Contains(NpvDictionary[f.uidLostTimeReason].UidLtr1)).Sum(f => f.Duration);
                var tPros = opCurYearFactPlanFact.Where(f => Crs.Db.Integration.Smb.ref_losttime_reason.Простои == NpvDictionary[f.uidLostTimeReason].UidLtr1).Sum(f => f.Duration);
                var tRem = opCurYearFactPlanFact.Where(f => Crs.Db.Integration.Smb.ref_losttime_reason.Ремонты == NpvDictionary[f.uidLostTimeReason].UidLtr1).Sum(f => f.Duration);

                // A month with no hours at all shows 0 instead of dividing by zero; planFakt is
                // the downtime share of all hours, and the other arrays are each cause's share.
                planFakt[month - 1] = opCurFactPlanFact > 0 ? (pfa / opCurFactPlanFact) * 100 : 0;
                avar[month - 1] = opCurFactPlanFact > 0 ? (tFakt / opCurFactPlanFact) * 100 : 0;
                brak[month - 1] = opCurFactPlanFact > 0 ? (tBrak / opCurFactPlanFact) * 100 : 0;
                geol[month - 1] = opCurFactPlanFact > 0 ? (tGeol / opCurFactPlanFact) * 100 : 0;
                osloz[month - 1] = opCurFactPlanFact > 0 ? (tOsl / opCurFactPlanFact) * 100 : 0;
                meteo[month - 1] = opCurFactPlanFact > 0 ? (tMete / opCurFactPlanFact) * 100 : 0;
                prostoi[month - 1] = opCurFactPlanFact > 0 ? (tPros / opCurFactPlanFact) * 100 : 0;
                remont[month - 1] = opCurFactPlanFact > 0 ? (tRem / opCurFactPlanFact) * 100 : 0;

                SetExcelValue(worksheet, "B", Convert.ToUInt32(1 + month), opCurFactPlanFact);
                SetExcelValue(worksheet, "C", Convert.ToUInt32(1 + month), tFakt);
                SetExcelValue(worksheet, "D", Convert.ToUInt32(1 + month), tBrak);
                SetExcelValue(worksheet, "E", Convert.ToUInt32(1 + month), tGeol);
                SetExcelValue(worksheet, "F", Convert.ToUInt32(1 + month), tOsl);
                SetExcelValue(worksheet, "G", Convert.ToUInt32(1 + month), tMete);
                SetExcelValue(worksheet, "H", Convert.ToUInt32(1 + month), tPros);
                SetExcelValue(worksheet, "I", Convert.ToUInt32(1 + month), tRem);
            }

            // Because the window starts at the previous year's start, the lastYear filter gives
            // the whole previous year, and that year's total goes to index 12.
            var opLastYearFact = opCurYear.Where(f => f.timeBegin.Year == lastYear).ToArray();
            var opLastYearPlanFact = opLastYear.Where(f => f.timeBegin.Year == lastYear).ToArray();
            var sumFact = opLastYearFact.Sum(f => f.Duration);
            var sumPlanFact = opLastYearPlanFact.Sum(f => f.Duration);
            var full = sumFact + sumPlanFact;

            var factOlLastYear = opLastYearPlanFact.Where(f => Crs.Db.Integration.Smb.ref_losttime_reason.Аварии == NpvDictionary[f.uidLostTimeReason].UidLtr1).Sum(f => f.Duration);
            var brOlLastYear = opLastYearPlanFact.Where(f => Crs.Db.Integration.Smb.ref_losttime_reason.ЛиквидацияБрака == NpvDictionary[f.uidLostTimeReason].UidLtr1).Sum(f => f.Duration);
            var gOsLastYear = opLastYearPlanFact.Where(f => Crs.Db.Integration.Smb.ref_losttime_reason.ГеологическиеОсложнения == NpvDictionary[f.uidLostTimeReason].UidLtr1).Sum(f => f.Duration);
            var oslLastYear = opLastYearPlanFact.Where(f => Crs.Db.Integration.Smb.ref_losttime_reason.Осложнения == NpvDictionary[f.uidLostTimeReason].UidLtr1).Sum(f => f.Duration);
            var metLastYear = opLastYearPlanFact.Where(f => Crs.Db.Integration.Smb.ref_losttime_reason.ПростоиМетео.Contains(NpvDictionary[f.uidLostTimeReason].UidLtr1)).Sum(f => f.Duration);
            var prosLastYear = opLastYearPlanFact.Where(f => Crs.Db.Integration.Smb.ref_losttime_reason.Простои == NpvDictionary[f.uidLostTimeReason].UidLtr1).Sum(f => f.Duration);
            var remLastYear = opLastYearPlanFact.Where(f => Crs.Db.Integration.Smb.ref_losttime_reason.Ремонты == NpvDictionary[f.uidLostTimeReason].UidLtr1).Sum(f => f.Duration);

            // Same share formula as the months, with the whole previous year as the base.
            planFakt[12] = full > 0 ? (sumPlanFact / full) * 100 : 0;
            avar[12] = full > 0 ? (factOlLastYear / full) * 100 : 0;
            brak[12] = full > 0 ? (brOlLastYear / full) * 100 : 0;
            geol[12] = full > 0 ? (gOsLastYear / full) * 100 : 0;
            osloz[12] = full > 0 ? (oslLastYear / full) * 100 : 0;
            meteo[12] = full > 0 ? (metLastYear / full) * 100 : 0;
            prostoi[12] = full > 0 ? (prosLastYear / full) * 100 : 0;
            remont[12] = full > 0 ? (remLastYear / full) * 100 : 0;

            // Row 14 holds the label at index 12 (the previous year).
            SetExcelValue(worksheet, "B", 14, full);
            SetExcelValue(worksheet, "C", 14, factOlLastYear);
            SetExcelValue(worksheet, "D", 14, brOlLastYear);
            SetExcelValue(worksheet, "E", 14, gOsLastYear);
            SetExcelValue(worksheet, "F", 14, oslLastYear);
            SetExcelValue(worksheet, "G", 14, metLastYear);
            SetExcelValue(worksheet, "H", 14, prosLastYear);
            SetExcelValue(worksheet, "I", 14, remLastYear);

            // This second fetch uses the window shifted one year back to end at finalDate minus
            // one year, so it matches the current year-to-date span; it has no year filter, so
            // every row returned counts.
            var opLastYearFact1 = facts.SelectMany(f => f.Item2.MonthData(finalDate.StartOfYear().AddYears(-1), finalDate.AddYears(-1))).ToArray();
            var opLastYearPlanFact1 = facts.SelectMany(f => f.Item2.GetNpvItems(finalDate.StartOfYear().AddYears(-1), finalDate.AddYears(-1))).ToArray();

            var sumFact1 = opLastYearFact1.Sum(g => g.Duration);
            var sumPlanFact1 = opLastYearPlanFact1.Sum(g => g.Duration);

            var full1 = sumFact1 + sumPlanFact1;

            var factOlLastYear1 = opLastYearPlanFact1.Where(f => Crs.Db.Integration.Smb.ref_losttime_reason.Аварии == NpvDictionary[f.uidLostTimeReason].UidLtr1).Sum(f => f.Duration);
            var brOlLastYear1 = opLastYearPlanFact1.Where(f => Crs.Db.Integration.Smb.ref_losttime_reason.ЛиквидацияБрака == NpvDictionary[f.uidLostTimeReason].UidLtr1).Sum(f => f.Duration);
            var gOsLastYear1 = opLastYearPlanFact1.Where(f => Crs.Db.Integration.Smb.ref_losttime_reason.ГеологическиеОсложнения == NpvDictionary[f.uidLostTimeReason].UidLtr1).Sum(f => f.Duration);
            var oslLastYear1 = opLastYearPlanFact1.Where(f => Crs.Db.Integration.Smb.ref_losttime_reason.Осложнения == NpvDictionary[f.uidLostTimeReason].UidLtr1).Sum(f => f.Duration);
            var metLastYear1 = opLastYearPlanFact1.Where(f => Crs.Db.Integration.Smb.ref_losttime_reason.ПростоиМетео.Contains(NpvDictionary[f.uidLostTimeReason].UidLtr1)).Sum(f => f.Duration);
            var prosLastYear1 = opLastYearPlanFact1.Where(f => Crs.Db.Integration.Smb.ref_losttime_reason.Простои == NpvDictionary[f.uidLostTimeReason].UidLtr1).Sum(f => f.Duration);
            var remLastYear1 = opLastYearPlanFact1.Where(f => Crs.Db.Integration.Smb.ref_losttime_reason.Ремонты == NpvDictionary[f.uidLostTimeReason].UidLtr1).Sum(f => f.Duration);

            // Index 13 is the year-to-date comparison base used for the change column in the
            // table.
            avar[13] = full1 > 0 ? (factOlLastYear1 / full1) * 100 : 0;
            brak[13] = full1 > 0 ? (brOlLastYear1 / full1) * 100 : 0;
            geol[13] = full1 > 0 ? (gOsLastYear1 / full1) * 100 : 0;
            osloz[13] = full1 > 0 ? (oslLastYear1 / full1) * 100 : 0;
            meteo[13] = full1 > 0 ? (metLastYear1 / full1) * 100 : 0;
            prostoi[13] = full1 > 0 ? (prosLastYear1 / full1) * 100 : 0;
            remont[13] = full1 > 0 ? (remLastYear1 / full1) * 100 : 0;
            planFakt[13] = full1 > 0 ? (sumPlanFact1 / full1) * 100 : 0;

            // Row 15 holds the label at index 13.
            SetExcelValue(worksheet, "B", 15, full1);
            SetExcelValue(worksheet, "C", 15, factOlLastYear1);
            SetExcelValue(worksheet, "D", 15, brOlLastYear1);
            SetExcelValue(worksheet, "E", 15, gOsLastYear1);
            SetExcelValue(worksheet, "F", 15, oslLastYear1);
            SetExcelValue(worksheet, "G", 15, metLastYear1);
            SetExcelValue(worksheet, "H", 15, prosLastYear1);
            SetExcelValue(worksheet, "I", 15, remLastYear1);

            // thisYearCheck sums current-year MonthData rows and thisYearPlanFactCheck sums
            // current-year downtime rows; together they form the year-to-date base for index 14.
            var thisYearCheck = opCurYear.Where(f => f.timeBegin.Year == curYear).Sum(f => f.Duration);
            var thisYearPlanFactCheck = opCurYearPlanFact.Where(f => f.timeBegin.Year == curYear).Sum(f => f.Duration);
            var full2 = thisYearCheck + thisYearPlanFactCheck;

            // The filter repeats the one already applied to opCurYearPlanFact, so the content does
            // not change; the per-cause rows below are kept as arrays because GetNpvLvl2Descr
            // needs the rows themselves, not just their sums.
            var allPlanFactAll = opCurYearPlanFact.Where(f => f.timeBegin.Year == curYear).ToArray();

            var factAvarAll = allPlanFactAll.Where(f => Crs.Db.Integration.Smb.ref_losttime_reason.Аварии == NpvDictionary[f.uidLostTimeReason].UidLtr1).ToArray();
            var factLikvAll = allPlanFactAll.Where(f => Crs.Db.Integration.Smb.ref_losttime_reason.ЛиквидацияБрака == NpvDictionary[f.uidLostTimeReason].UidLtr1).ToArray();
            var factGeolAll = allPlanFactAll.Where(f => Crs.Db.Integration.Smb.ref_losttime_reason.ГеологическиеОсложнения == NpvDictionary[f.uidLostTimeReason].UidLtr1).ToArray();
            var factOslAll = allPlanFactAll.Where(f => Crs.Db.Integration.Smb.ref_losttime_reason.Осложнения == NpvDictionary[f.uidLostTimeReason].UidLtr1).ToArray();
            var factMeteoAll = allPlanFactAll.Where(f => Crs.Db.Integration.Smb.ref_losttime_reason.ПростоиМетео.Contains(NpvDictionary[f.uidLostTimeReason].UidLtr1)).ToArray();
            var factProAll = allPlanFactAll.Where(f => Crs.Db.Integration.Smb.ref_losttime_reason.Простои == NpvDictionary[f.uidLostTimeReason].UidLtr1).ToArray();
            var factRepAll = allPlanFactAll.Where(f => Crs.Db.Integration.Smb.ref_losttime_reason.Ремонты == NpvDictionary[f.uidLostTimeReason].UidLtr1).ToArray();

            var fct = factAvarAll.Sum(g => g.Duration);
            var bk = factLikvAll.Sum(g => g.Duration);
            var gl = factGeolAll.Sum(g => g.Duration);
            var ols = factOslAll.Sum(g => g.Duration);
            var fmt = factMeteoAll.Sum(g => g.Duration);
            var pm = factProAll.Sum(g => g.Duration);
            var rm = factRepAll.Sum(g => g.Duration);

            // Index 14 is the current year to date, and these shares also feed the table's
            // percentage column.
            avar[14] = full2 > 0 ? (fct / full2) * 100 : 0;
            brak[14] = full2 > 0 ? (bk / full2) * 100 : 0;
            geol[14] = full2 > 0 ? (gl / full2) * 100 : 0;
            osloz[14] = full2 > 0 ? (ols / full2) * 100 : 0;
            meteo[14] = full2 > 0 ? (fmt / full2) * 100 : 0;
            prostoi[14] = full2 > 0 ? (pm / full2) * 100 : 0;
            remont[14] = full2 > 0 ? (rm / full2) * 100 : 0;
            planFakt[14] = full2 > 0 ? (thisYearPlanFactCheck / full2) * 100 : 0;

            // Row 16 holds the label at index 14.
            SetExcelValue(worksheet, "B", 16, full2);
            SetExcelValue(worksheet, "C", 16, fct);
            SetExcelValue(worksheet, "D", 16, bk);
            SetExcelValue(worksheet, "E", 16, gl);
            SetExcelValue(worksheet, "F", 16, ols);
            SetExcelValue(worksheet, "G", 16, fmt);
            SetExcelValue(worksheet, "H", 16, pm);
            SetExcelValue(worksheet, "I", 16, rm);

            // The table is optional; without a shape named NPV_table the slide still gets its
            // chart data and return value.
            var table = GetTableByName(slideNum, "NPV_table");
            if (table != null)
            {
                // Table rows 2–8 follow the cause order Avar, Brak, Geol, Osloz, Meteo, Prostoi,
                // Remont; column 2 shows current-year hours rounded to two decimals and formatted
                // with the current culture.
                SetValueInTableCell(table, 2, 2, new RunElement[] { new RunElement { Text = Math.Round((Double)fct, 2).ToString() } }, false);
                SetValueInTableCell(table, 3, 2, new RunElement[] { new RunElement { Text = Math.Round((Double)bk, 2).ToString() } }, false);
                SetValueInTableCell(table, 4, 2, new RunElement[] { new RunElement { Text = Math.Round((Double)gl, 2).ToString() } }, false);
                SetValueInTableCell(table, 5, 2, new RunElement[] { new RunElement { Text = Math.Round((Double)ols, 2).ToString() } }, false);
                SetValueInTableCell(table, 6, 2, new RunElement[] { new RunElement { Text = Math.Round((Double)fmt, 2).ToString() } }, false);
                SetValueInTableCell(table, 7, 2, new RunElement[] { new RunElement { Text = Math.Round((Double)pm, 2).ToString() } }, false);
                SetValueInTableCell(table, 8, 2, new RunElement[] { new RunElement { Text = Math.Round((Double)rm, 2).ToString() } }, false);

                // Column 3 shows each cause's current-year share in percent, rounded to one
                // decimal.
                SetValueInTableCell(table, 2, 3, new RunElement[] { new RunElement { Text = Math.Round(avar[14], 1).ToString() } }, false);
                SetValueInTableCell(table, 3, 3, new RunElement[] { new RunElement { Text = Math.Round(brak[14], 1).ToString() } }, false);
                SetValueInTableCell(table, 4, 3, new RunElement[] { new RunElement { Text = Math.Round(geol[14], 1).ToString() } }, false);
                SetValueInTableCell(table, 5, 3, new RunElement[] { new RunElement { Text = Math.Round(osloz[14], 1).ToString() } }, false);
                SetValueInTableCell(table, 6, 3, new RunElement[] { new RunElement { Text = Math.Round(meteo[14], 1).ToString() } }, false);
                SetValueInTableCell(table, 7, 3, new RunElement[] { new RunElement { Text = Math.Round(prostoi[14], 1).ToString() } }, false);
                SetValueInTableCell(table, 8, 3, new RunElement[] { new RunElement { Text = Math.Round(remont[14], 1).ToString() } }, false);

                // The change is this year's share minus the same-period share a year earlier; for
                // example, 5.26 − 3.10 = 2.16 rounds to 2.2.
                var check111 = Math.Round(avar[14] - avar[13], 1);
                var check211 = Math.Round(brak[14] - brak[13], 1);
                var check311 = Math.Round(geol[14] - geol[13], 1);
                var check411 = Math.Round(osloz[14] - osloz[13], 1);
                var check511 = Math.Round(meteo[14] - meteo[13], 1);
                var check611 = Math.Round(prostoi[14] - prostoi[13], 1);
                var check711 = Math.Round(remont[14] - remont[13], 1);

                // A positive change gets a "+" prefix and is red; zero or a fall is green, so 2.2
                // shows as "+2.2" in red and −0.4 as "-0.4" in green.
                SetValueInTableCell(table, 2, 4, new RunElement[] { new RunElement { Text = check111 > 0 ? "+" + check111 : check111.ToString(), 
                    TextColor = check111 <= 0 ? Color.Green.ToArgb() : Color.Red.ToArgb() } }, false);
                SetValueInTableCell(table, 3, 4, new RunElement[] { new RunElement { Text = check211 > 0 ? "+" + check211 : check211.ToString(), 
                    TextColor = check211 <= 0 ? Color.Green.ToArgb() : Color.Red.ToArgb() } }, false);
                SetValueInTableCell(table, 4, 4, new RunElement[] { new RunElement { Text = check311 > 0 ? "+" + check311 : check311.ToString(), 
                    TextColor = check311 <= 0 ? Color.Green.ToArgb() : Color.Red.ToArgb() } }, false);
                SetValueInTableCell(table, 5, 4, new RunElement[] { new RunElement { Text = check411 > 0 ? "+" + check411 : check411.ToString(), 
                    TextColor = check411 <= 0 ? Color.Green.ToArgb() : Color.Red.ToArgb() } }, false);
                SetValueInTableCell(table, 6, 4, new RunElement[] { new RunElement { Text = check511 > 0 ? "+" + check511 : check511.ToString(), 
                    TextColor = check511 <= 0 ? Color.Green.ToArgb() : Color.Red.ToArgb() } }, false);
                SetValueInTableCell(table, 7, 4, new RunElement[] { new RunElement { Text = check611 > 0 ? "+" + check611 : check611.ToString(), 
                    TextColor = check611 <= 0 ? Color.Green.ToArgb() : Color.Red.ToArgb() } }, false);
                SetValueInTableCell(table, 8, 4, new RunElement[] { new RunElement { Text = check711 > 0 ? "+" + check711 : check711.ToString(), 
                    TextColor = check711 <= 0 ? Color.Green.ToArgb() : Color.Red.ToArgb() } }, false);
            }

            // An empty DzoName also takes this branch, even though the check at the top skipped
            // it.
            if (DzoName != null)
            {
                // Causes with zero hours are dropped before ranking, so fewer than three entries
                // come back when fewer causes have downtime.
                var npvDzo = new List<Tuple<NpvEnum, double, string[]>>
                {
                    new Tuple<NpvEnum, double, string[]>(NpvEnum.Avar, fct, GetNpvLvl2Descr(factAvarAll)),
                    new Tuple<NpvEnum, double, string[]>(NpvEnum.Brak, bk, GetNpvLvl2Descr(factLikvAll)),
                    new Tuple<NpvEnum, double, string[]>(NpvEnum.Geol, gl, GetNpvLvl2Descr(factGeolAll)),
                    new Tuple<NpvEnum, double, string[]>(NpvEnum.Osloz, ols, GetNpvLvl2Descr(factOslAll)),
                    new Tuple<NpvEnum, double, string[]>(NpvEnum.Meteo, fmt, GetNpvLvl2Descr(factMeteoAll)),
                    new Tuple<NpvEnum, double, string[]>(NpvEnum.Prostoi, pm, GetNpvLvl2Descr(factProAll)),
                    new Tuple<NpvEnum, double, string[]>(NpvEnum.Remont, rm, GetNpvLvl2Descr(factRepAll))
                }.Where(f => f.Item2 > 0);

                // The sort is descending, so the three groups with the largest positive totals are
                // the ones returned.
                slideData = npvDzo
                    .OrderByDescending(f => f.Item2)
                    .Take(3)
                    .Select(f => new Tuple<NpvEnum, string[]>(f.Item1, f.Item3))
                    .ToList();
            }
            else
            {
                // The organisation breakdown below builds a new list instead of reusing the empty
                // one.
                slideData = new List<Tuple<NpvEnum, string[]>>();
                var npvRig = new List<Tuple<NpvEnum, double>>
                {
                    new Tuple<NpvEnum, double>(NpvEnum.Avar, fct),
                    new Tuple<NpvEnum, double>(NpvEnum.Brak, bk),
                    new Tuple<NpvEnum, double>(NpvEnum.Geol, gl),
                    new Tuple<NpvEnum, double>(NpvEnum.Osloz, ols),
                    new Tuple<NpvEnum, double>(NpvEnum.Meteo, fmt),
                    new Tuple<NpvEnum, double>(NpvEnum.Prostoi, pm),
                    new Tuple<NpvEnum, double>(NpvEnum.Remont, rm)
                }.Where(f => f.Item2 > 0);

                // Ranks causes by current-year hours; LINQ ordering is stable, so causes with
                // equal hours keep the Avar-to-Remont list order.
                var dzoNpv = npvRig.OrderByDescending(f => f.Item2).Take(3).Select(f => f.Item1).ToList();

                // This uses the same window as the cause figures and keeps only current-year rows,
                // so it covers the current year up to finalDate. Each row carries its
                // organisation id and short name.
                var rowsForWork = facts.SelectMany(f => f.Item2.GetNpvItems(
                    finalDate.AddYears(-1).StartOfYear(), finalDate)
                    .Where(g => g.timeBegin.Year == curYear)
                    .Select(g => new {DzoId = f.Item2.SmbDzoId, DzoName = f.Item2.DzoShortName, NpvDictionary[g.uidLostTimeReason].UidLtr1, g.Duration}))
                    .ToArray();

                // Each selected cause adds exactly one entry, in the ranked order, and its name
                // array can hold from one to three names.
                foreach (var npv in dzoNpv)
                {
                    switch (npv)
                    {
                        // All seven cases share one pattern and differ only in the reason filter;
                        // a change to one should be copied to the others.
                        case NpvEnum.Avar:

                            // Rows are grouped by organisation id, and the name comes from the
                            // first row of each group. Groups are sorted descending by total hours
                            // and at most three names are kept.
                            var FactString = rowsForWork.Where(x => x.UidLtr1 == Crs.Db.Integration.Smb.ref_losttime_reason.Аварии)
                                    .GroupBy(f => f.DzoId,
                                        (k, i) => new {i.First().DzoName, allD = i.Sum(j => j.Duration)})
                                    .OrderByDescending(x => x.allD).Take(3).Select(x => x.DzoName)
                                    .ToArray();

                            slideData.Add(new Tuple<NpvEnum, string[]>(NpvEnum.Avar, FactString));

                            break;
                        case NpvEnum.Brak:

                            // Same grouping and ranking as the accident case, filtered on the
                            // defect-removal reason.
                            var BrakString = rowsForWork.Where(x => x.UidLtr1 == Crs.Db.Integration.Smb.ref_losttime_reason.ЛиквидацияБрака)
                                    .GroupBy(f => f.DzoId,
                                        (k, i) => new {i.First().DzoName, allD = i.Sum(j => j.Duration)})
                                    .OrderByDescending(x => x.allD).Take(3).Select(x => x.DzoName)
                                    .ToArray();

                            slideData.Add(new Tuple<NpvEnum, string[]>(NpvEnum.Brak, BrakString));

                            break;
                        case NpvEnum.Geol:

                            // Same pattern, filtered on the geological-complication reason.
                            var GeolString = rowsForWork.Where(x => x.UidLtr1 == Crs.Db.Integration.Smb.ref_losttime_reason.ГеологическиеОсложнения)
                                    .GroupBy(f => f.DzoId,
                                        (k, i) => new {i.First().DzoName, allD = i.Sum(j => j.Duration)})
                                    .OrderByDescending(x => x.allD).Take(3).Select(x => x.DzoName)
                                    .ToArray();

                            slideData.Add(new Tuple<NpvEnum, string[]>(NpvEnum.Geol, GeolString));

                            break;
                        case NpvEnum.Osloz:

                            // Same pattern, filtered on the complication reason.
                            var OslozString = rowsForWork.Where(x => x.UidLtr1 == Crs.Db.Integration.Smb.ref_losttime_reason.Осложнения)
                                .GroupBy(f => f.DzoId,
                                    (k, i) => new {i.First().DzoName, allD = i.Sum(j => j.Duration)})
                                .OrderByDescending(x => x.allD).Take(3).Select(x => x.DzoName)
                                .ToArray();

                            slideData.Add(new Tuple<NpvEnum, string[]>(NpvEnum.Osloz, OslozString));

                            break;
                        case NpvEnum.Meteo:

                            // Meteo is filtered with Contains because its reason constant is a
                            // collection, matching how its hours were summed above.
                            var MeteoString = rowsForWork.Where(x => Crs.Db.Integration.Smb.ref_losttime_reason.ПростоиМетео.Contains(x.UidLtr1))
                                .GroupBy(f => f.DzoId,
                                    (k, i) => new {i.First().DzoName, allD = i.Sum(j => j.Duration)})
                                .OrderByDescending(x => x.allD).Take(3).Select(x => x.DzoName)
                                .ToArray();

                            slideData.Add(new Tuple<NpvEnum, string[]>(NpvEnum.Meteo, MeteoString));

                            break;
                        case NpvEnum.Prostoi:

                            // Same pattern, filtered on the idle-time reason.
                            var ProstoiString = rowsForWork.Where(x => x.UidLtr1 == Crs.Db.Integration.Smb.ref_losttime_reason.Простои)
                                .GroupBy(f => f.DzoId,
                                    (k, i) => new {i.First().DzoName, allD = i.Sum(j => j.Duration)})
                                .OrderByDescending(x => x.allD).Take(3).Select(x => x.DzoName)
                                .ToArray();
                            slideData.Add(new Tuple<NpvEnum, string[]>(NpvEnum.Prostoi, ProstoiString));

                            break;
                        case NpvEnum.Remont:

                            // Same pattern, filtered on the repair reason.
                            var RemontString = rowsForWork.Where(x => x.UidLtr1 == Crs.Db.Integration.Smb.ref_losttime_reason.Ремонты)
                                .GroupBy(f => f.DzoId,
                                    (k, i) => new {i.First().DzoName, allD = i.Sum(j => j.Duration)})
                                .OrderByDescending(x => x.allD).Take(3).Select(x => x.DzoName)
                                .ToArray();

                            slideData.Add(new Tuple<NpvEnum, string[]>(NpvEnum.Remont, RemontString));
                            break;
                    }
                }
            }

            // The first bar chart in the chart space must hold the seven cause series, and the
            // first line chart holds the downtime-share line.
            var seriesses = chart.ChartSpace.Descendants<BarChart>().FirstOrDefault().Descendants<BarChartSeries>().ToArray();
            var lineSeriese = chart.ChartSpace.Descendants<LineChart>().FirstOrDefault().Descendants<LineChartSeries>().FirstOrDefault();

            // The cached points are rewritten only when exactly seven bar series and a line series
            // exist; otherwise the chart keeps its old cache while the worksheet holds the new
            // hours.
            if (seriesses.Count() == 7 && lineSeriese != null)
            {
                // Series are matched by position: series 0 to 6 receive avar, brak, geol, osloz,
                // meteo, prostoi and remont, so the template's series order must match.
                var p1 = seriesses[0].Descendants<NumberingCache>().First().Descendants<NumericPoint>();
                var p2 = seriesses[1].Descendants<NumberingCache>().First().Descendants<NumericPoint>();
                var p3 = seriesses[2].Descendants<NumberingCache>().First().Descendants<NumericPoint>();
                var p4 = seriesses[3].Descendants<NumberingCache>().First().Descendants<NumericPoint>();
                var p5 = seriesses[4].Descendants<NumberingCache>().First().Descendants<NumericPoint>();
                var p6 = seriesses[5].Descendants<NumberingCache>().First().Descendants<NumericPoint>();
                var p7 = seriesses[6].Descendants<NumberingCache>().First().Descendants<NumericPoint>();
                // The line series shows planFakt, the downtime share of all hours.
                var p8 = lineSeriese.Descendants<NumberingCache>().First().Descendants<NumericPoint>();

                // Category labels are taken from the line series' axis data and overwritten with
                // the same labels written to column A.
                var c1 = lineSeriese.Descendants<CategoryAxisData>().First().Descendants<StringPoint>();

                // Each numeric cache and the category cache must already hold at least 15 points,
                // because ElementAt throws when the index is out of range.
                for (var i = 0; i < 15; i++)
                {
                    // Cultures with a decimal comma would write "12,5"; replacing the comma gives
                    // the dot form that chart XML expects.
                    p1.ElementAt(i).NumericValue = new NumericValue(avar[i].ToString().Replace(",", "."));
                    p2.ElementAt(i).NumericValue = new NumericValue(brak[i].ToString().Replace(",", "."));
                    p3.ElementAt(i).NumericValue = new NumericValue(geol[i].ToString().Replace(",", "."));
                    p4.ElementAt(i).NumericValue = new NumericValue(osloz[i].ToString().Replace(",", "."));
                    p5.ElementAt(i).NumericValue = new NumericValue(meteo[i].ToString().Replace(",", "."));
                    p6.ElementAt(i).NumericValue = new NumericValue(prostoi[i].ToString().Replace(",", "."));
                    p7.ElementAt(i).NumericValue = new NumericValue(remont[i].ToString().Replace(",", "."));
                    p8.ElementAt(i).NumericValue = new NumericValue(planFakt[i].ToString().Replace(",", "."));
                    c1.ElementAt(i).NumericValue = new NumericValue(labels[i]);
                }
            }

            // The worksheet is saved before `excel` is closed, so the hours written above persist
            // in the embedded workbook.
            worksheet.Worksheet.Save();
            excel.Close();

            // The caller receives the ranked causes built in whichever branch ran above.
            return slideData.ToArray();
        }
    }
}
