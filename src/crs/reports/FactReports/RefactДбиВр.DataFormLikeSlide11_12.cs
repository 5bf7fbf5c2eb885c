/*
 * Builds the non-productive-time (НПВ) figures for one report year and writes them into charts and
 * text boxes on one slide, plus optional charts on a parallel slide. Every НПВ item of every
 * header is first sorted two ways: by lost-time reason, and into seven exclusive buckets by causer
 * company and company line. A thirteen-column pass then fills the summary chart data and, for each
 * month, a per-dos chart block. A second pass over dos writes a text paragraph per entry, collects
 * per-entry ratios for a summary chart, and, when parallelSlide exceeds 1, builds a twelve-month
 * reason breakdown chart for each entry.
 */
using DocumentFormat.OpenXml.Packaging;

using System;
using System.Collections.Generic;
using System.Linq;

using crs.Api;
using crs.model.Reports;

using Crs.Db.Integration.Smb;

namespace crs.reports.FactReports {
    /// <summary>
    /// Отчет по ВР
    /// </summary>
    sealed partial class RefactДбиВр: CrsExcelReportBuilderBase {
        /// <summary>
        /// The method takes headers (well type and well pairs), dos (entry id to display name), and
        /// 1-based slide numbers. It reads each well only through MonthData and GetNpvItems, then
        /// passes the figures to the chart and text helpers.
        /// </summary>
        void DataFormLikeSlide11_12(Tuple<TypeOfWellInfo, WellInfo>[] headers,
            IDictionary<Guid, string> dos,
            int slideNumber, int parallelSlide, string prefix,
            DateTime startDateInclusive, DateTime finalDateExclusive) {
            // Zero or a negative number means the slide is absent, so nothing is written. Every
            // later call uses slideNumber - 1, which is why 1 is the lowest value used.
            if (slideNumber < 1) {
                return;
            }
            var opsNpv = new List<WellInfo.NpvBalanceItem>();
            headers.ForEach(f => opsNpv.AddRange(f.Item2.GetNpvItems()));
            var ops = opsNpv.ToArray();
            // The reason arrays are made with ToArray from the full list, so clearing opsNpv later
            // does not change them. ПростоиМетео is tested with Contains because it holds several
            // reason ids.
            var aops = opsNpv.Where(f => f.LostTimeReasonId == ref_losttime_reason.Аварии).ToArray();
            var oops = opsNpv.Where(f => f.LostTimeReasonId == ref_losttime_reason.Осложнения).ToArray();
            var goops = opsNpv.Where(f => f.LostTimeReasonId == ref_losttime_reason.ГеологическиеОсложнения).ToArray();
            var lpops = opsNpv.Where(f => f.LostTimeReasonId == ref_losttime_reason.ЛиквидацияБрака).ToArray();
            var dpops = opsNpv.Where(f => f.LostTimeReasonId == ref_losttime_reason.Простои).ToArray();
            var dmops = opsNpv.Where(f => ref_losttime_reason.ПростоиМетео.Contains(f.LostTimeReasonId)).ToArray();
            var rops = opsNpv.Where(f => f.LostTimeReasonId == ref_losttime_reason.Ремонты).ToArray();

            var opsNpvZak = new List<WellInfo.NpvBalanceItem>();
            // An item goes here only when its causer company id has a value and equals the
            // SmbGtmId of the well it belongs to.
            headers.ForEach(f => opsNpvZak.AddRange(f.Item2.GetNpvItems().Where(g => g.CauserCompanyId.HasValue && g.CauserCompanyId == f.Item2.SmbGtmId)));
            // Each Except step below removes the bucket just taken, so an item lands in at most
            // one bucket, and the order of steps decides which bucket wins. Except also yields
            // distinct elements under the item type's equality.
            var doOpsNpv1 = ops.Except(opsNpvZak).ToArray();
            var doBurOpsNpv = doOpsNpv1.Where(f => f.CauserCompanyLineId.HasValue && f.CauserCompanyLineId == ref_company_line.бурение_скважин).ToArray();
            var doops = doOpsNpv1.Except(doBurOpsNpv);
            var doСommonOpsNpv = doops.Where(f => f.CauserCompanyLineId.HasValue && f.CauserCompanyLineId == ref_company_line.ННБ).ToArray();
            var doops0 = doops.Except(doСommonOpsNpv);
            var doDrillFluidOpsNpv = doops0.Where(f => f.CauserCompanyLineId.HasValue && f.CauserCompanyLineId == ref_company_line.работа_с_буровым_раствором).ToArray();
            var doops1 = doops0.Except(doDrillFluidOpsNpv);
            var doColumnOpsNpv = doops1.Where(f => f.CauserCompanyLineId.HasValue && f.CauserCompanyLineId == ref_company_line.цементирование_колонн).ToArray();
            var doops2 = doops1.Except(doColumnOpsNpv);
            var doTailOpsNpv = doops2.Where(f => f.CauserCompanyLineId.HasValue && f.CauserCompanyLineId == ref_company_line.оснастка_хвостовика).ToArray();
            // Whatever no earlier step claimed ends up here, including items with no company line.
            var doOtherOpsNpv = doops2.Except(doTailOpsNpv);

            // Rows 0-6 are the seven buckets in peel order and row 7 is the ratio of НПВ to
            // working time. Column 0 is the previous year and columns 1-12 are the months; only
            // row 7 gets a column-0 value, so rows 0-6 keep null there.
            var opsData = new object[8][];
            opsData[0] = new object[13];
            opsData[1] = new object[13];
            opsData[2] = new object[13];
            opsData[3] = new object[13];
            opsData[4] = new object[13];
            opsData[5] = new object[13];
            opsData[6] = new object[13];
            opsData[7] = new object[13];
            var operations = new List<WellInfo.MonthStatItem>();
            // Month statistics are read from the start of the previous year, so the previous-year
            // column has working time to compare against.
            headers.ForEach(f => operations.AddRange(f.Item2.MonthData(
                CrsWellsiteReportHelper.StartOfYear(startDateInclusive).AddYears(-1), finalDateExclusive)));
            // Index 0 is the previous-year column and indexes 1-12 are the months of the report
            // year.
            for(int i = 0; i <= 12; i++) {
                if(i == 0) {
                    double d0 = operations.Where(f => f.Year == startDateInclusive.Year - 1).Sum(f => f.Duration);
                    double d1 = opsNpv.Where(f => f.Year == startDateInclusive.Year - 1).Sum(f => f.Duration);
                    // The previous-year ratio is rounded to 1 decimal, whereas the monthly ratios
                    // are rounded to 3.
                    opsData[7][i] = d0 > 0 ? Math.Round(d1 / d0, 1) : 0;
                } else {
                    // Intersect keeps the bucket items that fall in month i of the report year.
                    // Dividing by 86400, the number of seconds in a day, gives days; for example,
                    // 129600 gives 1.5.
                    opsData[0][i] = Math.Round(doBurOpsNpv.Intersect(ops
                            .Where(f => f.Year == startDateInclusive.Year && f.Month == i)).Sum(f => f.Duration) / 86400.0, 1);
                    opsData[1][i] = Math.Round(doСommonOpsNpv.Intersect(ops
                            .Where(f => f.Year == startDateInclusive.Year && f.Month == i)).Sum(f => f.Duration) / 86400.0, 1);
                    opsData[2][i] = Math.Round(doDrillFluidOpsNpv.Intersect(ops
                            .Where(f => f.Year == startDateInclusive.Year && f.Month == i)).Sum(f => f.Duration) / 86400.0, 1);
                    opsData[3][i] = Math.Round(doColumnOpsNpv.Intersect(ops
                            .Where(f => f.Year == startDateInclusive.Year && f.Month == i)).Sum(f => f.Duration) / 86400.0, 1);
                    opsData[4][i] = Math.Round(doTailOpsNpv.Intersect(ops
                            .Where(f => f.Year == startDateInclusive.Year && f.Month == i)).Sum(f => f.Duration) / 86400.0, 1);
                    opsData[5][i] = Math.Round(doOtherOpsNpv.Intersect(ops
                            .Where(f => f.Year == startDateInclusive.Year && f.Month == i)).Sum(f => f.Duration) / 86400.0, 1);
                    opsData[6][i] = Math.Round(opsNpvZak.Intersect(ops
                            .Where(f => f.Year == startDateInclusive.Year && f.Month == i)).Sum(f => f.Duration) / 86400.0, 1);

                    double d0 = operations.Where(f => f.Year == startDateInclusive.Year && f.Month == i).Sum(f => f.Duration);
                    double d1 = opsNpv.Where(f => f.Year == startDateInclusive.Year && f.Month == i).Sum(f => f.Duration);
                    // For example, 43200 of НПВ against 864000 of working time gives 0.05.
                    opsData[7][i] = d0 > 0 ? Math.Round(d1 / d0, 3) : 0;

                    // One row of eight values per dos entry is rebuilt on every month pass. Rows
                    // follow the dos enumeration order.
                    var data = new object[dos.Count][];
                    int k = 0;
                    foreach(var dz in dos) {
                        data[k] = new object[8];
                        var ops2 = headers.Where(f => f.Item2.SmbDzoId == dz.Key).ToArray();
                        var wids = ops2.Select(f => f.Item2.SmbGtmId).ToArray();
                        var operations2 = new List<WellInfo.MonthStatItem>();
                        ops2.ForEach(f => operations2.AddRange(f.Item2.MonthData()));
                        var opsNpv2 = new List<WellInfo.NpvBalanceItem>();
                        ops2.ForEach(f => opsNpv2.AddRange(f.Item2.GetNpvItems()));

                        // The all-wells bucket is intersected with this entry's items, so each
                        // value counts only the entry's own wells.
                        data[k][0] = Math.Round(doBurOpsNpv.Intersect(opsNpv2
                            .Where(f => f.Year == startDateInclusive.Year && f.Month == i)).Sum(f => f.Duration) / 86400.0, 1);
                        data[k][1] = Math.Round(doСommonOpsNpv.Intersect(opsNpv2
                                .Where(f => f.Year == startDateInclusive.Year && f.Month == i)).Sum(f => f.Duration) / 86400.0, 1);
                        data[k][2] = Math.Round(doDrillFluidOpsNpv.Intersect(opsNpv2
                            .Where(f => f.Year == startDateInclusive.Year && f.Month == i)).Sum(f => f.Duration) / 86400.0, 1);
                        data[k][3] = Math.Round(doColumnOpsNpv.Intersect(opsNpv2
                                .Where(f => f.Year == startDateInclusive.Year && f.Month == i)).Sum(f => f.Duration) / 86400.0, 1);
                        data[k][4] = Math.Round(doTailOpsNpv.Intersect(opsNpv2
                            .Where(f => f.Year == startDateInclusive.Year && f.Month == i)).Sum(f => f.Duration) / 86400.0, 1);
                        data[k][5] = Math.Round(doOtherOpsNpv.Intersect(opsNpv2
                            .Where(f => f.Year == startDateInclusive.Year && f.Month == i)).Sum(f => f.Duration) / 86400.0, 1);
                        data[k][6] = Math.Round(opsNpvZak.Intersect(opsNpv2
                            .Where(f => f.Year == startDateInclusive.Year && f.Month == i)).Sum(f => f.Duration) / 86400.0, 1);

                        // Column 7 is the entry's working time for the month, in days, rather than
                        // a lost-time figure.
                        data[k][7] = Math.Round(operations2.Where(f => f.Year == startDateInclusive.Year && f.Month == i).Sum(f => f.Duration) / 86400.0, 1);
                        k++;
                    }

                    // The start offset depends on the month: with parallelSlide 0, month 1 starts
                    // at 17 and month 12 at 61 (step 4); otherwise month 1 starts at 18 and month
                    // 12 at 106 (step 8).
                    if(parallelSlide == 0) {
                        ChartType_11A_excel(GetWorksheet(slideNumber - 1), "Chart" + prefix, 17 + 4 * (i - 1), data);
                    } else {
                        ChartType_11A_excel(GetWorksheet(slideNumber - 1), "Chart" + prefix, 18 + 8 * (i - 1), data);
                    }
                }
            }
            // For example, 30 days of НПВ against 300 days of work in the report year gives 10.0,
            // passed to the summary chart as a percentage.
            var d11 = CheckDouble(operations.Where(f => f.Year == startDateInclusive.Year).Sum(f => f.Duration));
            var val = d11 > 0 ? Math.Round(opsNpv.Where(f => f.Year == startDateInclusive.Year)
                    .Sum(f => f.Duration) / d11 * 100, 1) : 0;
            ChartType_11A(GetWorksheet(slideNumber - 1), opsData, startDateInclusive, "Chart" + prefix, val);

            string txt = string.Format($"По НПВ за {Help.monthnames[startDateInclusive.Month]} {startDateInclusive.Year}\n года:\n");
            AddParagraphInTextBox(GetWorksheet(slideNumber - 1) as SlidePart, "Text" + prefix, txt, "545353", 600, true);

            // Row 0 holds the report-month ratio, row 1 the year ratio and row 2 zero, with one
            // column per dos entry. With five columns, at most five entries fit.
            var txta = new object[3][];
            txta[0] = new object[5];
            txta[1] = new object[5];
            txta[2] = new object[5];
            int j = 0;
            foreach(var dz in dos) {
                var ops2 = headers.Where(f => f.Item2.SmbDzoId == dz.Key).ToArray();
                if(ops2.Any()) {
                    // From here on, operations and opsNpv hold only the current entry's data, so
                    // code after this loop must not rely on them holding all wells.
                    operations.Clear();
                    ops2.ForEach(f => operations.AddRange(f.Item2.MonthData()));
                    opsNpv.Clear();
                    ops2.ForEach(f => opsNpv.AddRange(f.Item2.GetNpvItems()));

                    var doOps = operations.Where(f => f.Year == startDateInclusive.Year).ToArray();
                    var opsNpv0 = opsNpv.Where(f => f.Year == startDateInclusive.Year).ToArray();

                    var bOps = operations.Where(f => f.Year == startDateInclusive.Year - 1).ToArray();
                    var opsNpv1 = opsNpv.Where(f => f.Year == startDateInclusive.Year - 1).ToArray();
                    // d is the entry's working time in the report month; the percentages in the
                    // text divide by it.
                    var d = doOps.Where(f => f.Month == startDateInclusive.Month).Sum(f => f.Duration);
                    var opsNpv3 = opsNpv0.Where(f => f.Month == startDateInclusive.Month).Sum(f => f.Duration);

                    // These sets are the entry's report-year items that also belong to each
                    // all-wells reason array.
                    var npvOps = opsNpv0.Intersect(dpops).ToArray();
                    var npvOps1 = opsNpv0.Intersect(dmops).ToArray();
                    var npvOps2 = opsNpv0.Intersect(lpops).ToArray();
                    var npvOps3 = opsNpv0.Intersect(rops).ToArray();
                    var npvOps4 = opsNpv0.Intersect(oops).ToArray();
                    var npvOps5 = opsNpv0.Intersect(goops).ToArray();
                    var npvOps6 = opsNpv0.Intersect(aops).ToArray();

                    // For example, 86400 of НПВ in a month with 864000 of work gives 0.1.
                    txta[0][j] = d > 0 ? Math.Round(opsNpv3 / (double)d, 1) : 0;
                    txt = $"{dz.Value}:";
                    AddParagraphInTextBox(GetWorksheet(slideNumber - 1) as SlidePart,
                        "Text" + prefix, txt, "545353", 600, true);
                    // Percentages are taken against working time in the report month, and the item
                    // sums cover the report month, so they are not a share of the lost time.
                    txt = $"{Math.Round(opsNpv3 / 86400.0, 1)} сут. НПВ, из них -\n"
                        + $"простои {(d > 0 ? Math.Round(npvOps.Where(f => f.Month == startDateInclusive.Month).Sum(f => f.Duration) / (double)d * 100, 1) : 0)}"
                        + $"%, ликв.брака {(d > 0 ? Math.Round(npvOps2.Where(f => f.Month == startDateInclusive.Month).Sum(f => f.Duration) / (double)d * 100, 1) : 0)}"
                        + $"%,\n ремонты {(d > 0 ? Math.Round(npvOps3.Where(f => f.Month == startDateInclusive.Month).Sum(f => f.Duration) / (double)d * 100, 1) : 0)}"
                        + $"%, осложнения {(d > 0 ? Math.Round(npvOps4.Where(f => f.Month == startDateInclusive.Month).Sum(f => f.Duration) / (double)d * 100, 1) : 0)}%\n";
                    AddParagraphInTextBox(GetWorksheet(slideNumber - 1) as SlidePart,
                        "Text" + prefix, txt, "545353", 600, false);

                    d = doOps.Sum(f => f.Duration);
                    val = d > 0 ? Math.Round(opsNpv0.Sum(f => f.Duration) / (double)d, 3) : 0;
                    txta[1][j] = val;
                    txta[2][j] = 0;
                    // Row 0 is the previous-year reference and rows 1-8 are monthly ratios: total,
                    // Аварии, Осложнения, ГеологическиеОсложнения, ЛиквидацияБрака, Простои,
                    // ПростоиМетео, Ремонты. Rows 9-10 are zero; each row has twelve months.
                    var data = new object[11][];
                    data[0] = new object[12];
                    data[1] = new object[12];
                    data[2] = new object[12];
                    data[3] = new object[12];
                    data[4] = new object[12];
                    data[5] = new object[12];
                    data[6] = new object[12];
                    data[7] = new object[12];
                    data[8] = new object[12];
                    data[9] = new object[12];
                    data[10] = new object[12];

                    if(parallelSlide > 1) {//Quarter && Annual
                        // The previous-year ratio is repeated in every month column, so it draws
                        // as a flat reference line.
                        var valn = bOps.Sum(f => f.Duration) > 0 ? Math.Round(opsNpv1.Sum(f => f.Duration) / (double)bOps.Sum(f => f.Duration), 1) : 0;
                        for(int i = 0; i < 12; i++) {
                            data[0][i] = valn;
                            // Each month's ratios divide by that month's working time, and a month
                            // with no work yields 0.
                            d = doOps.Where(f => f.Month == i + 1).Sum(f => f.Duration);
                            data[1][i] = Math.Round(d > 0 ? opsNpv0.Where(f => f.Month == (i + 1)).Sum(f => f.Duration) / (double)d : 0, 3);
                            data[2][i] = Math.Round(d > 0 ? npvOps6.Where(f => f.Month == (i + 1)).Sum(f => f.Duration) / (double)d : 0, 3);
                            data[3][i] = Math.Round(d > 0 ? npvOps4.Where(f => f.Month == (i + 1)).Sum(f => f.Duration) / (double)d : 0, 3);
                            data[4][i] = Math.Round(d > 0 ? npvOps5.Where(f => f.Month == (i + 1)).Sum(f => f.Duration) / (double)d : 0, 3);
                            data[5][i] = Math.Round(d > 0 ? npvOps2.Where(f => f.Month == (i + 1)).Sum(f => f.Duration) / (double)d : 0, 3);

                            data[6][i] = Math.Round(d > 0 ? npvOps.Where(f => f.Month == (i + 1)).Sum(f => f.Duration) / (double)d : 0, 3);
                            data[7][i] = Math.Round(d > 0 ? npvOps1.Where(f => f.Month == (i + 1)).Sum(f => f.Duration) / (double)d : 0, 3);

                            data[8][i] = Math.Round(d > 0 ? npvOps3.Where(f => f.Month == (i + 1)).Sum(f => f.Duration) / (double)d : 0, 3);

                            data[9][i] = 0;
                            data[10][i] = 0;
                        }
                        // The chart on the parallel slide is found by the entry's display name
                        // followed by prefix.
                        string qr = dz.Value + prefix;
                        ChartType_12(GetWorksheet(parallelSlide - 1), data, startDateInclusive, qr,
                            val * 100);
                    }
                }
                // j advances even for entries with no wells, so columns stay aligned with dos
                // order, and an empty entry's txta column is left null.
                j++;
            }
            /*results according DZO*/
            ChartType_11B(GetWorksheet(slideNumber - 1), txta, startDateInclusive,
                "ChartDO" + prefix, "Round" + prefix);
            // The legend is written only when the parallel-slide charts above were built.
            if(parallelSlide > 1) {//Quarter && Annual
                ChartType_12_Legend(GetWorksheet(parallelSlide - 1), startDateInclusive, "LegendDo" + prefix);
            }
        }
    }
}
