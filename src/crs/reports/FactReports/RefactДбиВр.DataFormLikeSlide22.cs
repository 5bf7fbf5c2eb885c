/*
 * Builds chart data for one slide of an Excel report from the NPV and operation items of the given
 * wells. NPV items outside the OpsNpvZak set are split, in a fixed order, into five causer company
 * lines and a remainder. Every later sum tests membership against these six sets. For each month
 * of the start year it fills one column of a category-by-month table, and for each DZO group a
 * small table that is written to its own chart block. It then adds a year ratio and a year NPV
 * percentage and draws a per-DZO ratio table. All charts go to worksheet slideNumber - 1, under
 * names built from prefix.
 */
using System;
using System.Collections.Generic;
using crs.model.Reports;
using JetBrains.Annotations;
using crs.Api;
using Crs.Db;
using Crs.Db.Integration;
using Crs.Db.Integration.Smb;
using OfficeOpenXml.Drawing.Chart;

namespace crs.reports.FactReports {
    using System.Linq;

    sealed internal partial class RefactДбиВр: CrsExcelReportBuilderBase {
		/// <summary>
		/// slideNumber is 1-based, and headers must not be null. Each header contributes its
		/// OpsNpv, OpsByKind and OpsNpvZak lists to the flattened pools below.
		/// </summary>
		private void DataFormLikeSlide22([NotNull] [ItemNotNull] WellInfo[] headers, int slideNumber, [NotNull] string prefix, DateTime startDateInclusive)
        {
            // Values below 1 write nothing. Otherwise slide 1 maps to worksheet index 0.
            if (slideNumber < 1) return;

            var opsNpv = new List<WellInfo.NpvBalanceItem>();
	        headers.ForEach(f => opsNpv.AddRange(f.OpsNpv));

            var operations = new List<WellInfo.MonthStatItem>();
	        headers.ForEach(f => operations.AddRange(f.OpsByKind));

            // ReSharper disable once InconsistentNaming
            var opsNpvZak = new List<WellInfo.NpvBalanceItem>();
	        headers.ForEach(f => opsNpvZak.AddRange(f.OpsNpvZak));

            // Except is a set difference under the item type's equality, so it also collapses
            // duplicates within opsNpv.
            var npvNotZak = opsNpv.Except(opsNpvZak).ToArray();
			// Each step takes the items whose CauserCompanyLineId matches one line and passes the
			// rest on to the next step. An item therefore lands in exactly one of the six arrays,
			// and items with no causer id end up in npvOther.
			var npv_бурение_скважин = npvNotZak.Where(f => f.CauserCompanyLineId.HasValue && f.CauserCompanyLineId.Value == ref_company_line.бурение_скважин).ToArray();
            var npvRestAfterБурение = npvNotZak.Except(npv_бурение_скважин).ToArray();

            var npv_ННБ = npvRestAfterБурение.Where(f => f.CauserCompanyLineId.HasValue && f.CauserCompanyLineId.Value == ref_company_line.ННБ).ToArray();
            var npvRestAfterННБ = npvRestAfterБурение.Except(npv_ННБ).ToArray();

            var npv_работа_с_буровым_раствором = npvRestAfterННБ.Where(f => f.CauserCompanyLineId.HasValue && f.CauserCompanyLineId.Value == ref_company_line.работа_с_буровым_раствором).ToArray();
            var npvRestAfterРаствор = npvRestAfterННБ.Except(npv_работа_с_буровым_раствором).ToArray();

            var npv_цементирование_колонн = npvRestAfterРаствор.Where(f => f.CauserCompanyLineId.HasValue && f.CauserCompanyLineId.Value == ref_company_line.цементирование_колонн).ToArray();
            var npvRestAfterЦементирование = npvRestAfterРаствор.Except(npv_цементирование_колонн).ToArray();

            var npv_оснастка_хвостовика = npvRestAfterЦементирование.Where(f => f.CauserCompanyLineId.HasValue && f.CauserCompanyLineId.Value == ref_company_line.оснастка_хвостовика).ToArray();
            var npvOther = npvRestAfterЦементирование.Except(npv_оснастка_хвостовика).ToArray();

            // There are eight rows of 13 cells: column 0, then columns 1 to 12 for the months. Row
            // 6 holds the OpsNpvZak days and row 7 the NPV ratio. Column 0 of rows 0 to 6 stays
            // null.
            var dataBody = new[]
            {
                new object[13], //npv_бурение_скважин
                new object[13], //npv_ННБ
                new object[13], //npv_работа_с_буровым_раствором
                new object[13], //npv_цементирование_колонн
                new object[13], //npv_оснастка_хвостовика
                new object[13], //npvOther
                new object[13],
                new object[13]
            };

            for (int i = 0; i <= 12; i++)
            {
                if (i == 0)
                {
                    // Column 0 uses items of every year, not just the start year. It divides
                    // NPV-category time by all other time and rounds to one decimal, or gives 0
                    // when there is no other time; for example, 36000 / 360000 = 0.1.
                    double sum1 = operations.Where(f => f.WellOperationCategoryId != (int)WellOperationCategoryEnum.НПВ).Sum(f => f.Duration);
                    double sum2 = operations.Where(f => f.WellOperationCategoryId == (int)WellOperationCategoryEnum.НПВ).Sum(f => f.Duration);
                    dataBody[7][i] = sum1 > 0 ? System.Math.Round(sum2 / sum1, 1) : 0;
                }
                else
                {
                    // Column i takes the items of month i of the start year. Durations are in
                    // seconds and are converted to days rounded to one decimal. For example,
                    // 129600 s / 86400 = 1.5.
                    var monthNpv = opsNpv.Where(f => f.Year == startDateInclusive.Year && f.Month == i).ToArray();
                    // Items dated in later years are skipped in the month columns, though they
                    // still count in column 0 and in the percentage below.
                    var monthOps = operations.Where(f => f.Year == startDateInclusive.Year && f.Month == i).ToArray();
                    dataBody[0][i] = Math.Round((double)monthNpv.Where(f => npv_бурение_скважин.Contains(f)).Sum(f => f.Duration) / TimeSpan.FromDays(1).TotalSeconds, 1);
                    dataBody[1][i] = Math.Round((double)monthNpv.Where(f => npv_ННБ.Contains(f)).Sum(f => f.Duration) / TimeSpan.FromDays(1).TotalSeconds, 1);
                    dataBody[2][i] = Math.Round((double)monthNpv.Where(f => npv_работа_с_буровым_раствором.Contains(f)).Sum(f => f.Duration) / TimeSpan.FromDays(1).TotalSeconds, 1);
                    dataBody[3][i] = Math.Round((double)monthNpv.Where(f => npv_цементирование_колонн.Contains(f)).Sum(f => f.Duration) / TimeSpan.FromDays(1).TotalSeconds, 1);
                    dataBody[4][i] = Math.Round((double)monthNpv.Where(f => npv_оснастка_хвостовика.Contains(f)).Sum(f => f.Duration) / TimeSpan.FromDays(1).TotalSeconds, 1);
                    dataBody[5][i] = Math.Round((double)monthNpv.Where(f => npvOther.Contains(f)).Sum(f => f.Duration) / TimeSpan.FromDays(1).TotalSeconds, 1);
                    // This is the part of OpsNpvZak that also appears in the month's OpsNpv, so it
                    // is the reverse of the Except above.
                    dataBody[6][i] = Math.Round((double)opsNpvZak.Where(f => monthNpv.Contains(f)).Sum(f => f.Duration) / TimeSpan.FromDays(1).TotalSeconds, 1);

                    double sum1 = monthOps.Where(f => f.WellOperationCategoryId != (int)WellOperationCategoryEnum.НПВ).Sum(f => f.Duration);
                    double sum2 = monthOps.Where(f => f.WellOperationCategoryId == (int)WellOperationCategoryEnum.НПВ).Sum(f => f.Duration);
                    // The monthly ratio is rounded to three decimals, while column 0 uses one.
                    dataBody[7][i] = sum1 > 0 ? Math.Round(sum2 / sum1, 3) : 0;

					const int dd = 8;

                    // There are five rows, one per DZO group in GroupBy order, with eight values
                    // each: six category days, OpsNpvZak days and working days.
                    var opsInfoList = new[] {
		                new object[dd],
                        new object[dd],
                        new object[dd],
                        new object[dd],
                        new object[dd],
                    };
                    var i0 = 0;
                    // Groups are keyed by id and short name. The filters below, however, compare
                    // only SmbDzo with the id and scan every header, not just the group's own.
                    foreach (var dzo in headers.GroupBy(f => new ct<Guid, string>(f.SmbDzoId, f.DzoShortName)).ToArray())
                    {
                        var opsNpvDo = new List<WellInfo.NpvBalanceItem>();
                        headers.ForEach(f => opsNpvDo.AddRange(f.OpsNpv.Where(g => g.SmbDzo == dzo.Key.Field0 && g.Year == startDateInclusive.Year && g.Month == i)));
                        var opsDo = new List<WellInfo.MonthStatItem>();
                        headers.ForEach(f => opsDo.AddRange(f.OpsByKind.Where(g => g.SmbDzo == dzo.Key.Field0 && g.Year == startDateInclusive.Year && g.Month == i)));
						opsInfoList[i0][0] = Math.Round((double)opsNpvDo.Where(f => npv_бурение_скважин.Contains(f)).Sum(f => f.Duration) / TimeSpan.FromDays(1).TotalSeconds, 1);
						opsInfoList[i0][1] = Math.Round((double)opsNpvDo.Where(f => npv_ННБ.Contains(f)).Sum(f => f.Duration) / TimeSpan.FromDays(1).TotalSeconds, 1);
						opsInfoList[i0][2] = Math.Round((double)opsNpvDo.Where(f => npv_работа_с_буровым_раствором.Contains(f)).Sum(f => f.Duration) / TimeSpan.FromDays(1).TotalSeconds, 1);
						opsInfoList[i0][3] = Math.Round((double)opsNpvDo.Where(f => npv_цементирование_колонн.Contains(f)).Sum(f => f.Duration) / TimeSpan.FromDays(1).TotalSeconds, 1);
						opsInfoList[i0][4] = Math.Round((double)opsNpvDo.Where(f => npv_оснастка_хвостовика.Contains(f)).Sum(f => f.Duration) / TimeSpan.FromDays(1).TotalSeconds, 1);
						opsInfoList[i0][5] = Math.Round((double)opsNpvDo.Where(f => npvOther.Contains(f)).Sum(f => f.Duration) / TimeSpan.FromDays(1).TotalSeconds, 1);
						opsInfoList[i0][6] = Math.Round((double)opsNpvZak.Where(f => opsNpvDo.Contains(f)).Sum(f => f.Duration) / TimeSpan.FromDays(1).TotalSeconds, 1);

		                // Working time is the group's non-ПР duration minus the group's NPV, in days.
		                // It uses the group's own items.
		                opsInfoList[i0][7] = Math.Round((double)(opsDo.Where(f => f.WellOperationCategoryId != (int)WellOperationCategoryEnum.ПР).Sum(f => f.Duration) - opsNpvDo.Sum(f => f.Duration)) / TimeSpan.FromDays(1).TotalSeconds, 1);

						i0++;
                    }

                    // Each month writes its block at row offset 18 + 9 * (i - 1), so January lands
                    // at 18, February at 27 and December at 117.
                    ChartType_11A_excel(GetWorksheet(slideNumber - 1), "Chart" + prefix, 18 + 9 * (i - 1), opsInfoList);
                }
            }

            // The denominator is all non-ПР time from every year, passed through CheckDouble.
            var sum_ = CheckDouble(operations.Where(f => f.WellOperationCategoryId != (int)WellOperationCategoryEnum.ПР).Sum(f => f.Duration));
            // Together the six category sets cover opsNpv minus opsNpvZak, so this is the
            // non-OpsNpvZak NPV share in percent, rounded to one decimal. For example, 43200 s
            // over 864000 s gives 5.0.
            var value4_1d = sum_ > 0 ? Math.Round(opsNpv.Where(f => npv_бурение_скважин.Contains(f) || npv_ННБ.Contains(f) ||
                                        npv_работа_с_буровым_раствором.Contains(f) || npv_цементирование_колонн.Contains(f) ||
                                        npv_оснастка_хвостовика.Contains(f) ||
                                        npvOther.Contains(f))
                                    .Sum(f => f.Duration) / sum_ * 100, 1) : 0;

            // The month table and the percentage go to the main chart, which is given the start
            // date.
            ChartType_11A(GetWorksheet(slideNumber - 1), dataBody, startDateInclusive, "Chart" + prefix, value4_1d);

            const int d3 = 6;

            // There are three rows and six columns, with one column per DZO group in GroupBy
            // order.
            var opsInfoList3 = new[] {
                    new object[d3],
                    new object[d3],
                    new object[d3],
            };
            var j3 = 0;
            foreach (var dzo in headers.GroupBy(f => new ct<Guid, string>(f.SmbDzoId, f.DzoShortName)).ToArray())
            {
                if (dzo.Any())
                {
                    var opsNpvDo = new List<WellInfo.NpvBalanceItem>();
                    // These sums have no year or month filter, so they cover items of all periods.
                    headers.ForEach(f => opsNpvDo.AddRange(f.OpsNpv.Where(g => g.SmbDzo == dzo.Key.Field0)));
                    var opsDo = new List<WellInfo.MonthStatItem>();
                    headers.ForEach(f => opsDo.AddRange(f.OpsByKind.Where(g => g.SmbDzo == dzo.Key.Field0)));

                    double sum3 = opsDo.Where(f => f.WellOperationCategoryId != (int)WellOperationCategoryEnum.ПР).Sum(f => f.Duration);
                    double sum3_t = opsNpvDo.Sum(f=>f.Duration);
                    // Row 0 is NPV over non-ПР time, to one decimal, and row 1 is NPV over all
                    // time, to three decimals. For example, 3600 s of NPV in 86400 s gives 0.0 in
                    // row 0 and 0.042 in row 1.
                    opsInfoList3[0][j3] = sum3 > 0 ? Math.Round(sum3_t / sum3, 1) : 0;
                    sum3 = opsDo.Sum(f => f.Duration);
                    opsInfoList3[1][j3] = sum3 > 0 ? Math.Round(opsNpvDo.Sum(f => f.Duration) / sum3, 3) : 0;
                    // Row 2 is always written as 0.
                    opsInfoList3[2][j3] = 0;
                }
                // j3 advances for every group, so the columns stay aligned with the group order.
                j3++;
            }

            ChartType_11B(GetWorksheet(slideNumber - 1), opsInfoList3, startDateInclusive, "ChartDZO" + prefix, "RoundDZO" + prefix);
        }
	}
}
