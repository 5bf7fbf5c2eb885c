/*
 * Fills in the data for two report slides. For each group in the dictionary, the slide 7B routine
 * takes that group's wells and works out drilling days per 1000 m of penetration for three things:
 * last year's fact, each month of the start year, and the year's plan. It passes these values,
 * together with monthly BP and fact-or-plan totals, to ChartType_7B on the slide's worksheet. The
 * slide 9 routine splits wells into MSK and GD sets and runs DataFormLikeSlide9A once for each set
 * overall, then once per entry in Help.Dzos.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using crs.Api;
using Crs.Db;
using crs.model.Reports;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;

namespace crs.reports.FactReports
{
    sealed partial class RefactДбиВр : CrsExcelReportBuilderBase
    {

        /// <summary>
        /// Each row value is days of drilling per 1000 m, or zero when penetration is zero. For
        /// example, 2000 m over 172800 s gives 172800 / 86400 = 2 days, and 2 / 2000 * 1000 = 1.0.
        /// </summary>
        private void DataFormLikeSlide7B(Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] headers, IDictionary<Guid, string> dos, int slideNumber, string prefixChartName, DateTime startDateInclusive, DateTime finalDateExclusive)
        {
            // slideNumber counts from 1 and the worksheet index passed on is slideNumber - 1, so
            // anything below 1 writes nothing.
            if (slideNumber < 1) return;
            foreach (var dzo in dos)
            {
                var chartTitle = $"{dzo.Value}{prefixChartName}";
                var localHeaders = headers.Where(f => f.Item2.SmbDzoId == dzo.Key).ToArray();

                // Row layout: index 0 is last year's fact, 1 to 12 are the months, 13 is the
                // cumulative fact to date, 14 is the year's plan and 15 is the percent change of
                // plan against last year.
                var inputValues = new object[1][];
                inputValues[0] = new object[16];
                // Four 12-month series: BP penetration, BP duration in days, and the penetration
                // and duration behind each monthly row value.
                var chartValues = new object[4][];
                chartValues[0] = new object[12];
                chartValues[1] = new object[12];
                chartValues[2] = new object[12];
                chartValues[3] = new object[12];
                /*
                Средняя рационализация 
                бурения FACT Y-1,
                м/ч
                Скважины (ФАКТ Y-1)
                */
                var wis = localHeaders.Where(f => f.Item1 == TypeOfWellInfo.FACT && f.Item2.DrillEnd.HasValue && f.Item2.DrillEnd.Value.Year == startDateInclusive.Year - 1).Select(f => f.Item2).ToArray();
                var valuePntn = wis.Sum(f => f.MonthData().Sum(g => g.Penetration));
                var valueDrtn = wis.Sum(f => f.MonthData().Sum(g => g.Duration)) / 86400.0;
                inputValues[0][0] = valuePntn > 0.0 ? valueDrtn / valuePntn * 1000.0 : 0.0;
                var accFactPntn = 0.0;
                var accFactDrtn = 0.0;
                for (var mi = 1; mi <= 12; mi++)
                {
                    var smbData = localHeaders.Where(f => f.Item2.DrillEnd.HasValue && f.Item2.DrillEnd.Value.Year == startDateInclusive.Year && f.Item2.DrillEnd.Value.Month == mi).ToArray();
                    /*
                    Средняя рационализация 
                    бурения скважин,
                    м/ч
                    Скважины (ФАКТ)     ПЛАН
                    Янв–Пред. мес.
                    факт
                    */  
                    wis = mi > startDateInclusive.Month ? smbData.Where(f => f.Item1 == TypeOfWellInfo.PLAN).Select(f => f.Item2).ToArray() : smbData.Where(f => f.Item1 == TypeOfWellInfo.FACT).Select(f => f.Item2).ToArray();
                    valuePntn = wis.Sum(f => f.MonthData().Sum(g => g.Penetration));
                    valueDrtn = wis.Sum(f => f.MonthData().Sum(g => g.Duration)) / 86400.0;
                    inputValues[0][mi] = valuePntn > 0.0 ? valueDrtn / valuePntn * 1000.0 : 0.0;

                    // The BP series takes the BP wells finishing in month mi of the start year.
                    wis = smbData.Where(f => f.Item1 == TypeOfWellInfo.BP).Select(f => f.Item2).ToArray();
                    chartValues[0][mi - 1] = wis.Sum(f => f.MonthData().Sum(g => g.Penetration));
                    chartValues[1][mi - 1] = wis.Sum(f => f.MonthData().Sum(g => g.Duration)) / 86400.0;
                    chartValues[2][mi - 1] = valuePntn;
                    chartValues[3][mi - 1] = valueDrtn;

                    // Only fact months feed these totals, and index 13 is their ratio, not an
                    // average of the monthly ratios.
                    if (mi <= startDateInclusive.Month)
                    {
                        accFactPntn += valuePntn;
                        accFactDrtn += valueDrtn;
                    }
                }
                inputValues[0][13] = accFactPntn > 0.0 ? accFactDrtn / accFactPntn * 1000.0 : 0.0;

                var avg = localHeaders.Where(f => f.Item1 == TypeOfWellInfo.PLAN && f.Item2.DrillEnd.HasValue && f.Item2.DrillEnd.Value.Year == startDateInclusive.Year).Select(f => f.Item2).ToArray();
                valuePntn = avg.Sum(f => f.MonthData().Sum(g => g.Penetration));
                valueDrtn = avg.Sum(f => f.MonthData().Sum(g => g.Duration)) / 86400.0;
                inputValues[0][14] = valuePntn > 0.0 ? valueDrtn / valuePntn * 1000.0 : 0.0;
                var valueFrst = CheckDouble(inputValues[0][0]);
                // Percent change of plan over last year's fact, so 2.5 against 2.0 gives 25. It is
                // zero when last year's value is not positive.
                inputValues[0][15] = valueFrst > 0.0 ? ((double)inputValues[0][14] / valueFrst - 1.0) * 100.0 : 0.0;

                ChartType_7B(GetWorksheet(slideNumber - 1), inputValues, startDateInclusive, chartTitle, "SquareMonthNNS", chartValues);
            }
        }

        private void DataFormLikeSlide9(Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] headers, IvSapAmmountBySet[] costs, int slideNumber, DateTime startDateInclusive, DateTime finalDateExclusive)
        {
            if (slideNumber < 1) return;

            // MSK wells with Dn7Code 8 are left out, while wells with no code are kept.
            var hss = headers.Where(f => f.Item2.Dn7WellType == Dn7WellTypeEnum.MSK && (!f.Item2.Dn7Code.HasValue || f.Item2.Dn7Code.Value != 8)).ToArray();
            var gss = headers.Where(f => f.Item2.Dn7WellType == Dn7WellTypeEnum.GD).ToArray();
            var vpks = costs.ToArray();

            // The all-group charts are built first, then one NNS and one GS chart per group, with
            // the group name as the chart prefix.
            DataFormLikeSlide9A(hss, vpks, slideNumber, "ChartNNS", startDateInclusive, finalDateExclusive);
            DataFormLikeSlide9A(gss, vpks, slideNumber, "ChartGS", startDateInclusive, finalDateExclusive);

            foreach (var dzo in Help.Dzos)
            {
                DataFormLikeSlide9A(hss.Where(f => f.Item2.SmbDzoId == dzo.Key).ToArray(), vpks, slideNumber, $"{dzo.Value}_NNS", startDateInclusive, finalDateExclusive);
                DataFormLikeSlide9A(gss.Where(f => f.Item2.SmbDzoId == dzo.Key).ToArray(), vpks, slideNumber, $"{dzo.Value}_GS", startDateInclusive, finalDateExclusive);
            }
        }
    }
}
