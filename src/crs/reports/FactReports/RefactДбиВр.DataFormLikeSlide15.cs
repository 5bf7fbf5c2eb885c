/*
 * Computes the fact costs of NAG and Explosion wells for one slide, per entry of Help.Dkps, and
 * hands them to that slide's charts. Headers are split by well type, and each group first goes
 * through DataFormLikeSlide7B with its own suffix. A per-entry loop then picks that entry's
 * DrillPlan wells by DrillEnd window and sums the costs whose SmbGtmId belongs to them. Both
 * charts are drawn with ChartType_15 on the same worksheet, NAG first and Explosion second.
 */
using Crs.Db;
using crs.Api;
using crs.model;
using crs.model.Reports;
using System;
using System.Data.Common;
using System.Linq;

namespace crs.reports.FactReports
{
    sealed partial class RefactДбиВр : CrsExcelReportBuilderBase
    {
        /// <summary>
        /// Builds the two slide charts for one slide number: NAG wells feed the "_NNS" chart and
        /// Explosion wells the "_GS" chart, each with the fact costs in millions of the wells finished
        /// one year before the period and of those finished in the period.
        /// </summary>
        private void DataFormLikeSlide15(Tuple<TypeOfWellInfo, WellInfo>[] headers, IvSapAmmountBySet[] costs, int slideNumber, DateTime startDateInclusive, DateTime finalDateExclusive)
        {
            // Slide numbers map to worksheet index slideNumber - 1, so zero or negative numbers
            // draw nothing.
            if (slideNumber < 1)
                return;

            var ngHeaders = headers
                .Where(f => f.Item2.Dn7WellType == Dn7WellTypeEnum.NAG)
                .ToArray();

            Guid[] gtmsGuids = ngHeaders
                .Select(f => f.Item2.SmbGtmId)
                .ToArray();

            DataFormLikeSlide7B(ngHeaders, Help.Dkps, slideNumber, "_Nns", startDateInclusive, finalDateExclusive);

            var gHeaders = headers
                .Where(f => f.Item2.Dn7WellType == Dn7WellTypeEnum.Explosion)
                .ToArray();

            DataFormLikeSlide7B(gHeaders, Help.Dkps, slideNumber, "_Gs", startDateInclusive, finalDateExclusive);

            // Row 0 holds the previous-year window and row 1 the period. Slot i of each row
            // belongs to the i-th entry in the enumeration order of Help.Dkps, so both rows line
            // up by entry.
            object[][] data = new object[2][];
            data[0] = new object[Help.Dkps.Count * 2];
            data[1] = new object[Help.Dkps.Count * 2];

            int i = 0;
            // In the first window, AddYears(-1) turns a 29 February bound into 28 February of the
            // year before.
            foreach (var item in Help.Dkps)
            {
                // The first row takes the entry's wells in the window shifted back one year with
                // both ends moved, so a period from 2024-01-01 up to 2024-04-01 picks DrillEnd from
                // 2023-01-01 inclusive to 2023-04-01 exclusive; the second row takes the period itself.
                gtmsGuids = ngHeaders
                    .Where(f => f.Item1 == TypeOfWellInfo.DrillPlan && f.Item2.SmbDzoId == item.Key && f.Item2.DrillEnd != null && f.Item2.DrillEnd.Value < finalDateExclusive.AddYears(-1) && f.Item2.DrillEnd.Value >= startDateInclusive.AddYears(-1))
                    .Select(f => f.Item2.SmbGtmId)
                    .ToArray();
                // Costs are matched by SmbGtmId, so every cost row of a chosen well is added. The
                // sum is scaled to millions and rounded to one decimal: 12,340,000 gives 12.3. An
                // entry with no matching well gives 0.
                data[0][i] = Math.Round(
                    costs.Where(f => gtmsGuids.Contains(f.SmbGtmId))
                        .Sum(f => f.Ammount) / 1000000
                    , 1);

                gtmsGuids = ngHeaders
                    .Where(f => f.Item1 == TypeOfWellInfo.DrillPlan && f.Item2.SmbDzoId == item.Key && f.Item2.DrillEnd != null && f.Item2.DrillEnd.Value < finalDateExclusive && f.Item2.DrillEnd.Value >= startDateInclusive)
                    .Select(f => f.Item2.SmbGtmId)
                    .ToArray();
                // The same scaling and rounding applies to the wells whose DrillEnd lies inside
                // the period itself.
                data[1][i] = Math.Round(
                    costs.Where(f => gtmsGuids.Contains(f.SmbGtmId))
                        .Sum(f => f.Ammount) / 1000000
                    , 1);

                i++;
            }

            // Both charts target worksheet slideNumber - 1 and are told apart only by the suffix
            // passed here.
            ChartType_15(GetWorksheet(slideNumber - 1), data, startDateInclusive, "_NNS");

            // Fresh arrays leave the values already passed for the NAG chart unchanged while the
            // Explosion figures are built.
            data = new object[2][];
            data[0] = new object[Help.Dkps.Count * 2];
            data[1] = new object[Help.Dkps.Count * 2];

            i = 0;
            foreach (var item in Help.Dkps)
            {
                // Uses the same DrillPlan filter and the same two DrillEnd windows as the NAG
                // loop, applied to Explosion wells.
                gtmsGuids = gHeaders
                    .Where(f => f.Item1 == TypeOfWellInfo.DrillPlan && f.Item2.SmbDzoId == item.Key && f.Item2.DrillEnd != null && f.Item2.DrillEnd.Value < finalDateExclusive.AddYears(-1) && f.Item2.DrillEnd.Value >= startDateInclusive.AddYears(-1))
                    .Select(f => f.Item2.SmbGtmId)
                    .ToArray();
                data[0][i] = Math.Round(
                    costs.Where(f => gtmsGuids.Contains(f.SmbGtmId))
                        .Sum(f => f.Ammount) / 1000000
                    , 1);
                gtmsGuids = gHeaders
                    .Where(f => f.Item1 == TypeOfWellInfo.DrillPlan && f.Item2.SmbDzoId == item.Key && f.Item2.DrillEnd != null && f.Item2.DrillEnd.Value < finalDateExclusive && f.Item2.DrillEnd.Value >= startDateInclusive)
                    .Select(f => f.Item2.SmbGtmId)
                    .ToArray();
                data[1][i] = Math.Round(
                    costs.Where(f => gtmsGuids.Contains(f.SmbGtmId))
                        .Sum(f => f.Ammount) / 1000000
                    , 1);

                i++;
            }

            // Draws the Explosion figures with the same start date as the NAG chart.
            ChartType_15(GetWorksheet(slideNumber - 1), data, startDateInclusive, "_GS");
        }
    }
}
