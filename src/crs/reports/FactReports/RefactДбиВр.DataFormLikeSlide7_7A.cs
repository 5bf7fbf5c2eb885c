/*
 * Builds the data behind a slide-7 style chart on one worksheet. The well headers are split by
 * Dn7WellType into Bocovaya and Vertikalnaya sets, and each set goes to DataFormLikeSlide7A and
 * DataFormLikeSlide7B under its own chart name or suffix. DataFormLikeSlide7A turns well month
 * data into ratios of duration (divided by 86400) per 1000 of penetration: a previous-year
 * baseline, twelve monthly values, a year-to-date value and a full-year plan value. It passes
 * these ratios to ChartType_7A, together with the monthly penetration and duration figures, the
 * matching BP figures, and the plan's percentage change against the baseline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crs.Db;
using crs.model.Reports;
using Newtonsoft.Json.Linq;
using NLog;
using crs.Api;
using DrillProject.Chart;
using NPOI.SS.UserModel;

namespace crs.reports.FactReports {

  sealed internal partial class RefactДбиВр : CrsExcelReportBuilderBase {

    void DataFormLikeSlide7(
      Tuple<TypeOfWellInfo, WellInfo>[] headers, int slideNumber,
      DateTime startDateInclusive, DateTime finalDateExclusive
    ) {
      if (slideNumber < 1)
        return;
      // Only ACTUAL, BP and PLAN headers of each well type are kept, so headers of any other
      // TypeOfWellInfo reach neither builder.
      var bocHeaders = headers.Where(f =>
        f.Item1 == TypeOfWellInfo.ACTUAL && f.Item2.Dn7WellType == Dn7WellTypeEnum.Bocovaya ||
        f.Item1 == TypeOfWellInfo.BP && f.Item2.Dn7WellType == Dn7WellTypeEnum.Bocovaya ||
        f.Item1 == TypeOfWellInfo.PLAN && f.Item2.Dn7WellType == Dn7WellTypeEnum.Bocovaya).ToArray();
      var vertHeaders = headers.Where(f =>
        f.Item1 == TypeOfWellInfo.ACTUAL && f.Item2.Dn7WellType == Dn7WellTypeEnum.Vertikalnaya ||
        f.Item1 == TypeOfWellInfo.BP && f.Item2.Dn7WellType == Dn7WellTypeEnum.Vertikalnaya ||
        f.Item1 == TypeOfWellInfo.PLAN && f.Item2.Dn7WellType == Dn7WellTypeEnum.Vertikalnaya).ToArray();
      // Each well type runs 7A and then 7B on the same filtered headers, and the chart name or
      // suffix keeps the two types' output apart.
      DataFormLikeSlide7A(bocHeaders, slideNumber, "ChartNNS", startDateInclusive, finalDateExclusive);
      DataFormLikeSlide7B(bocHeaders, Help.Dzos, slideNumber, "_NNS", startDateInclusive, finalDateExclusive);
      DataFormLikeSlide7A(vertHeaders, slideNumber, "ChartGS", startDateInclusive, finalDateExclusive);
      DataFormLikeSlide7B(vertHeaders, Help.Dzos, slideNumber, "_GS", startDateInclusive, finalDateExclusive);
    }

    void DataFormLikeSlide7A(
      Tuple<TypeOfWellInfo, WellInfo>[] headers, int slideNumber, string chartName,
      DateTime startDateInclusive, DateTime finalDateExclusive
    ) {
      if (slideNumber < 1)
        return;
      // The baseline uses actual wells whose drilling ended in the year before the start date's
      // year. Each well's whole MonthData is summed, so a well counts once, in the year or month
      // its DrillEnd falls in.
      var exWells = headers.Where(f => f.Item1 == TypeOfWellInfo.ACTUAL &&
        f.Item2.DrillEnd.HasValue && f.Item2.DrillEnd.Value.Year == startDateInclusive.Year-1)
        .Select(f => f.Item2).ToArray();
      var exPenetration = exWells.Select(f => f.MonthData().Sum(g => g.Penetration)).Sum();
      var exDuration = exWells.Select(f => f.MonthData().Sum(g => g.Duration)).Sum() / 24.0 / 3600;
      // Row 0 holds the baseline at 0, months 1–12 at 1–12, year-to-date at 13 and plan at 14. Row
      // 1 repeats the baseline in all 15 cells as a flat reference line.
      IEnumerable<object[]> lines = new List<object[]>() {
        new object[15],
        new object[15]
      };
      // Zero penetration gives 0 instead of a division by zero. For example, 30 over 6000
      // penetration gives 30 / 6000 * 1000 = 5.
      var exValue = exPenetration > 0 ? exDuration / exPenetration * 1000 : 0;
      lines.First()[0] = exValue;
      for (var i = 0; i < 15; ++i)
        lines.ElementAt(1)[i] = lines.First()[0];
      double moveActual = 0, moveDuration = 0;
      // The rows are BP penetration, BP duration, then the penetration and duration used for the
      // monthly value, each indexed by month - 1.
      var monthsSite = new object[][] {
        new object[12],
        new object[12],
        new object[12],
        new object[12]
      };
      for (var i = 1; i <= 12; ++i) {
        WellInfo[] wells;
        // Months after the start date's month take PLAN wells, and the start month and earlier
        // take ACTUAL ones. With a March start, months 1–3 are actual and months 4–12 are plan.
        if (i>startDateInclusive.Month)
          wells = headers.Where(f => f.Item1 == TypeOfWellInfo.PLAN &&
            f.Item2.DrillEnd.HasValue && f.Item2.DrillEnd.Value.Year == startDateInclusive.Year &&
            f.Item2.DrillEnd.Value.Month == i).Select(f => f.Item2).ToArray();
        else
          wells = headers.Where(f => f.Item1 == TypeOfWellInfo.ACTUAL &&
            f.Item2.DrillEnd.HasValue && f.Item2.DrillEnd.Value.Year == startDateInclusive.Year &&
            f.Item2.DrillEnd.Value.Month == i).Select(f => f.Item2).ToArray();
        var penetration = wells.Select(f => f.MonthData().Sum(g => g.Penetration)).Sum();
        var duration = wells.Select(f => f.MonthData().Sum(g => g.Duration)).Sum() / 24.0 / 3600;
        var value = penetration > 0 ? duration / penetration * 1000 : 0;
        lines.First()[i] = value;
        var exwells = headers.Where(f => f.Item1 == TypeOfWellInfo.BP &&
          f.Item2.DrillEnd.HasValue && f.Item2.DrillEnd.Value.Year == startDateInclusive.Year &&
          f.Item2.DrillEnd.Value.Month == i).Select(f => f.Item2).ToArray();
        var expenetration = exwells.Select(f => f.MonthData().Sum(g => g.Penetration)).Sum();
        var exduration = exwells.Select(f => f.MonthData().Sum(g => g.Duration)).Sum() / 24.0 / 3600;
        monthsSite[0][i-1] = expenetration;
        monthsSite[1][i-1] = exduration;
        monthsSite[2][i-1] = penetration;
        monthsSite[3][i-1] = duration;
        // Only the actual months feed the year-to-date totals, whose ratio goes to cell 13.
        if (i <= startDateInclusive.Month) {
          moveDuration += duration;
          moveActual += penetration;
        }
      }
      lines.First()[13] = (moveActual > 0 ? moveDuration / moveActual : 0) * 1000;
      // The plan value covers every PLAN well ending in the start year, whatever its month.
      var wellsPlan = headers.Where(f => f.Item1 == TypeOfWellInfo.PLAN &&
        f.Item2.DrillEnd.HasValue && f.Item2.DrillEnd.Value.Year == startDateInclusive.Year)
        .Select(f => f.Item2).ToArray();
      var penetrationPlan = wellsPlan.Select(f => f.MonthData().Sum(g => g.Penetration)).Sum();
      var durationPlan = wellsPlan.Select(f => f.MonthData().Sum(g => g.Duration)).Sum() / 24.0 / 3600;
      lines.First()[14] = penetrationPlan > 0 ? durationPlan / penetrationPlan * 1000 : 0;
      var exCritVel = CheckDouble(lines.First().First());
      // This is the percent change of the plan value against the baseline, so 4 against 5 gives
      // -20. A baseline of 0 or less reports -100.
      var percChangeCritVel = exCritVel > 0 ?
        ((double)lines.First()[14] / exCritVel - 1) * 100 : -100;
      // The slide number is 1-based and the sheet index is 0-based, so slide 1 uses sheet 0.
      ChartType_7A(
        GetWorksheet(slideNumber - 1), lines.ToArray(),
        startDateInclusive, chartName,
        percChangeCritVel, monthsSite);
    }
  }
}
