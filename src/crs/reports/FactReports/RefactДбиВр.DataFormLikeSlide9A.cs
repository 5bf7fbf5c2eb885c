/*
 * Builds a three-row, fifteen-column table of average per-well costs in millions and passes it,
 * with a percent-change figure, to the chart routine for one slide. Each average selects well
 * identifiers from headers by kind and drill-end date. It then sums the matching costs and divides
 * by the identifier count, giving zero when none match. The gtmsGuids variable is reused by every
 * selection, so each cost lookup must run right after its own selection.
 */
using Crs.Db;
using crs.model.Reports;
using NPOI.XSSF.UserModel;
using NPOI.SS.Util;
using System;
using System.Linq;
using Microsoft.CSharp;
using NLog;
using System.Data.SqlClient;
using NPOI.SS.UserModel;
using NPOI.SS.Formula;
using crs.Api;

namespace crs.reports.FactReports
{
  sealed partial class RefactДбиВр : CrsExcelReportBuilderBase
  {
    // Данные для слайда Капитальные затраты бур. инструмента
    private void DataFormLikeSlide9A(Tuple<TypeOfWellInfo, WellInfo>[] headers, IvSapAmmountBySet[] costs, int slideNumber, string chartName, DateTime startDateInclusive, DateTime finalDateExclusive)
    {
      // слайд 9А
      if (slideNumber >= 1)
      {
        // Column 0 is the prior-year baseline, 1–12 are calendar months, 13 is the fact average
        // over the report period and 14 the plan average; rows 0 and 1 repeat one value across all
        // columns.
        object[][] data =
        {
                    new object[15],
                    new object[15],
                    new object[15]
        };
        Guid[] gtmsGuids = null;

        var total1 = 0.0d;
        var total2 = 0.0d;
        var monthsTotal = 0.0d;
        var monthsCount = 0;

        #region Среднее значения (авг) по СТР+ГНВП факт

        // Fact wells whose drilling ended in the year before the start date; their average is the
        // baseline for row 0, row 2 column 0 and the percentage.
        gtmsGuids = headers.Where(f => f.Item1 == TypeOfWellInfo.FACT
          && f.Item2.DrillEnd != null
          && f.Item2.DrillEnd.Value.Year == startDateInclusive.Year - 1)
        .Select(f => f.Item2.SmbGtmId)
        .ToArray();

        // Amounts are divided by 1,000,000, then by the well count; e.g. 30,000,000 over 3 wells
        // gives 10.
        total1 = gtmsGuids.Any() ? costs
          .Where(f => gtmsGuids.Contains(f.SmbGtmId))
          .Sum(f => f.Ammount) / 1000000 / gtmsGuids.Length : 0.0d;

        #endregion

        #region Среднее значения (авг) по СТР+ГНВП БП

        // Budget-plan wells finishing drilling in the start date's year, averaged the same way for
        // row 1.
        gtmsGuids = headers.Where(f => f.Item1 == TypeOfWellInfo.BP
        && f.Item2.DrillEnd != null
          && f.Item2.DrillEnd.Value.Year == startDateInclusive.Year)
        .Select(f => f.Item2.SmbGtmId)
        .ToArray();

        total2 = gtmsGuids.Any() ? costs
          .Where(f => gtmsGuids.Contains(f.SmbGtmId))
          .Sum(f => f.Ammount) / 1000000 / gtmsGuids.Length : 0.0d;

        #endregion

        // Every column gets rows 0 and 1; row 2 is chosen per column below.
        for (int i = 0; i < data[0].Length; i++)
        {
          data[0][i] = total1;
          data[1][i] = total2;
          if (i == 0)
          {
            data[2][i] = total1;
          }
          else if (i == 13)
          {
            #region Среднее значения (авг) по СТР+ГНВП ОНГКМ факт
            // The window is half-open: a drill end on startDateInclusive counts, one on
            // finalDateExclusive does not.
            gtmsGuids = headers.Where(f => f.Item1 == TypeOfWellInfo.FACT
            && f.Item2.DrillEnd != null
              && f.Item2.DrillEnd.Value < finalDateExclusive
              && f.Item2.DrillEnd.Value >= startDateInclusive)
              .Select(f => f.Item2.SmbGtmId)
              .ToArray();

            data[2][i] = gtmsGuids.Any() ? costs.Where(f => gtmsGuids.Contains(f.SmbGtmId))
              .Sum(f => f.Ammount) / 1000000 / gtmsGuids.Length : 0.0d;
            #endregion
          }
          else if (i == 14)
          {
            #region Среднее значения (авг) по СТР+ГНВП ОНГКМ план
            gtmsGuids = headers.Where(f => f.Item1 == TypeOfWellInfo.PLAN
            && f.Item2.DrillEnd != null
              && f.Item2.DrillEnd.Value < finalDateExclusive
              && f.Item2.DrillEnd.Value >= startDateInclusive)
              .Select(f => f.Item2.SmbGtmId)
              .ToArray();

            data[2][i] = gtmsGuids.Any() ? costs.Where(f => gtmsGuids.Contains(f.SmbGtmId))
              .Sum(f => f.Ammount) / 1000000 / gtmsGuids.Length : 0.0d;
            #endregion
          }
          else
          {
            #region Среднее по месяцу: факт до месяца отчёта, далее план
            // Months up to and including the start month use fact wells, later months use plan
            // wells, both in the start year; with a March start, months 1–3 are fact and 4–12
            // plan.
            gtmsGuids = i <= startDateInclusive.Month ? headers
              .Where(f => f.Item1 == TypeOfWellInfo.FACT && f.Item2.DrillEnd != null)
              .Where(f => f.Item2.DrillEnd.Value.Year == startDateInclusive.Year && f.Item2.DrillEnd.Value.Month == i)
              .Select(f => f.Item2.SmbGtmId).ToArray()
              : headers.Where(f => f.Item1 == TypeOfWellInfo.PLAN && f.Item2.DrillEnd != null)
              .Where(f => f.Item2.DrillEnd.Value.Year == startDateInclusive.Year && f.Item2.DrillEnd.Value.Month == i)
              .Select(f => f.Item2.SmbGtmId).ToArray();

            // The month sum is rounded to whole millions before dividing, unlike the other
            // averages.
            var total = Math.Round(costs.Where(f => gtmsGuids.Contains(f.SmbGtmId)).Sum(f => f.Ammount) / 1000000, 0);

            data[2][i] = gtmsGuids.Length != 0 ? total / gtmsGuids.Length : 0.0d;
            #endregion

            #region Ср. затраты по скважинам.	БП+СТР+ГНВП с начала года
            // Only months 1–12 accumulate here, so the yearly mean weights each well equally, not
            // each month.
            monthsTotal += total;
            monthsCount += gtmsGuids.Length;
            #endregion
          }
        }

        var value1 = CheckDouble(total1);
        // Percent gap between the year mean and the baseline; 44 over 4 wells against a baseline
        // of 10 gives 10, and a non-positive baseline gives -100.
        var value = value1 > 0 ? ((monthsCount != 0 ? monthsTotal / monthsCount : 0.0d) / value1 - 1) * 100 : -100.0d;
        // The sheet index is slideNumber - 1, which is why slide numbers below 1 are skipped.
        ChartType_9(GetWorksheet(slideNumber - 1), data, startDateInclusive, chartName, value);
      }
    }
  }
}
