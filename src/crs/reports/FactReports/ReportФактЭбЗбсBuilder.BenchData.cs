/*
 * Builds the row data for a multi-sheet spreadsheet report. The BenchData constructor walks the
 * wells once and gives each well a zero-based row index. It fills three object grids: the
 * last-year sheet, the current-year sheet and the sheet named in the formulas as 'НЗС пр.лет'. For
 * each well it picks that well's cost entries, stat and NPV items and comment texts, and flags
 * wells whose cost entries cancel out. It then calls the last-year, current-year and NZS preparers
 * in that order, because the last-year step produces the time totals that the current-year step
 * takes by ref. After the loop it writes column-sum formulas over fixed column ranges of each
 * grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crs.Db;
using crs.Helpers;
using static crs.Api.WellInfo;
using crs.Api;
using static crs.reports.CrsWellsiteReportHelper;
using CodeJam.Strings;

namespace crs.reports.FactReports
{
    internal partial class ReportФактЭбЗбсBuilder
    {
        /// <summary>
        /// Horizontal drilling is checked before subtype, so a horizontal well gets the short label
        /// whatever its subtype. A null or unlisted subtype falls through to the generic label of
        /// its type, and any other type yields "-".
        /// </summary>
        private static string GetWellDescr(Dn7WellTypeEnum type, DrillTypeEnum drilltype, int? subtype)
        {
            if (type == Dn7WellTypeEnum.Dobi)
            {
                if (drilltype == DrillTypeEnum.Horizontal)
                    return "БГС";
                if (subtype == 5 || subtype == 4
                    || subtype == 15 || subtype == 14)
                    return "ГС Бажен";
                if (subtype == 3 || subtype == 2
                    || subtype == 13 || subtype == 12)
                    return "ГС Юра";
                if (subtype == 7 || subtype == 6
                    || subtype == 17 || subtype == 16)
                    return "ГС Палеозой";
                return "ГС";
            }
            else if (type == Dn7WellTypeEnum.Nagnetat)
            {
                if (drilltype == DrillTypeEnum.Horizontal)
                    return "БННС";
                if (subtype == 2 || subtype == 6)
                    return "ННС Бажен";
                if (subtype == 1 || subtype == 5)
                    return "ННС Юра";
                if (subtype == 3 || subtype == 7)
                    return "ННС Палеозой";
                return "ННС";
            }

            return "-";
        }
        /// <summary>
        /// Category is checked before type, so a well whose category is Nagnetatelnaya or
        /// GasApprCond gets that label even when its type is Nagnetat and its subtype is 8.
        /// </summary>
        private static string GetWellFunction(WellCategoryEnum cat, Dn7WellTypeEnum type, int? subtype)
        {
            if (cat == WellCategoryEnum.Nagnetatelnaya)
                return "Нагнетательная";
            if (cat == WellCategoryEnum.GasApprCond)
                return "Газовая";
            if (type == Dn7WellTypeEnum.Nagnetat && subtype == 8)
                return "Водозаборная";
            return "Добывающая";
        }

        /// <summary>
        /// Rig, Clean and Pump are lookup records tied to an operation by UidGtm and passed into
        /// the constructor as ILookup values.
        /// </summary>
        internal class Rig
        {
            public REF_drill_rig R;
            public Guid UidGtm;
        }

        internal class Clean
        {
            public Guid UidClass;
            public Guid UidGtm;
            public string Марка;
        }

        internal class Pump
        {
            public Guid UidGtm;
            public string Mark;
        }

        /// <summary>
        /// Matched to a well by sppId against the cluster name when the well uid is empty,
        /// otherwise by uidSmbGtm against the well uid.
        /// </summary>
        internal class SppDesign
        {
            public string sppId;
            public Guid? uidSmbGtm;
            public string text;
        }

        internal partial class BenchData
        {
            public int WellsCount;
            /// <summary>
            /// Collects one line per well that has matched comment text, in well order.
            /// </summary>
            public string Log = "";
            /// <summary>
            /// Holds each flagged well's row index plus 11, not its zero-based index.
            /// </summary>
            public List<int> StornedWells = new List<int>();

            public const int LastYearCellsInRow = 563;
            public const int CurYearCellsInRow = 704;
            public const int NzsCellsInRow = 666;
            public const int MonthesCellsInRow = 564;

            /// <summary>
            /// These one-row grids are replaced in the constructor by grids with one row per well
            /// plus one.
            /// </summary>
            public readonly object[,] PageLastYear = new object[1, LastYearCellsInRow];
            public readonly object[,] PageCurrentYear = new object[1, CurYearCellsInRow];
            public readonly object[,] PageFullNzs = new object[1, NzsCellsInRow];

            /// <summary>
            /// Templates take column letters, and ROW() makes each formula refer to its own row, so
            /// the same string works in every row.
            /// </summary>
            const string SumRangeFormula = "=SUM(INDIRECT(\"{0}\"&ROW()):INDIRECT(\"{1}\"&ROW()))";
            const string LinkFormulaForCurYClmn = "=INDIRECT(\"'Текущий год'!{0}\"&ROW())";
            /// <summary>
            /// Adds the same-row cells of the current-year and NZS sheets, which can sit in
            /// different columns.
            /// </summary>
            const string LinkFormulaSumCurYandNzsClmn = "=INDIRECT(\"'Текущий год'!{0}\"&ROW()) + INDIRECT(\"'НЗС пр.лет'!{1}\"&ROW())";
            const string BaseFormulaIndirectRow = "INDIRECT(\"'{0}'!{1}\"&ROW())";

            /// <summary>
            /// Set in the constructor to the distinct operator company names joined by ", ".
            /// </summary>
            private readonly string CheckDo = "";

            private readonly string[] _localitiesCurY;
            private readonly List<DataUnit> _monthesCurYear = new List<DataUnit>();

            public BenchData(CrsContext ctx, CRS_smb_well[] wells, CRS_smb_well_stage[] casings, ILookup<Guid, CRS_well_stat_by_set> dailyByWell,
                IDictionary<Guid, Tuple<Guid, MonthStatItem[], NpvBalanceItem[]>> effPenAndNpv,
                DateTime startDateInclusive, DateTime finalDateExclusive,
                IQueryable<wsr_wellbore> wellboresCurY, ILookup<Guid, MudInfo> muds, ILookup<Guid, RunInfo> runs, ILookup<Guid, Rig> rigsCurY, ILookup<Guid, Clean> cleansCurY, ILookup<Guid, Pump> pumps,
                ILookup<Guid, OperationInfo> opsVmr, IvSapAmmountBySet[] costs, GroupContractors costContractors, SppDesign[] sppDesignSolution,
                bool withoutMonthes = true)
            {
                // Distinct locality names of the wells passed in, in first-seen order.
                _localitiesCurY = wells.Select(f => f.localityName).Distinct().ToArray();

                var indirectFormulaForMonths = PrepareIndirectFormulaForMonths(wells, startDateInclusive, finalDateExclusive, withoutMonthes);

                WellsCount = wells.Length;

                var allDzos = wells.Select(f => f.uidSmbCompany).Distinct().ToArray();

                // Resolves the distinct company uids of the wells to operator company names.
                var doList = ctx.REF_operator.Where(f => allDzos.Contains(f.dbid)).Select(f => f.company.name).Distinct().ToArray();
                CheckDo = String.Join(", ", doList);

                // Each grid has wells.Length + 1 rows. The well loop fills rows 0 to wells.Length
                // - 1, and wells.Length is passed to the sum-formula helper.
                PageLastYear = new object[wells.Length + 1, LastYearCellsInRow];
                PageCurrentYear = new object[wells.Length + 1, CurYearCellsInRow];
                PageFullNzs = new object[wells.Length + 1, NzsCellsInRow];

                // Row index shared by all three grids for the current well.
                var cat = 0;
                foreach (var well in wells)
                {
                    bool isStornoSap = false;

                    //данные КАПЭКС Cтоимость (руб.с НДС) из скривой СТОИМОСТЬ

                    var d = effPenAndNpv.Any(f => f.Key == well.uidSmbWell)
                        ? effPenAndNpv[well.uidSmbWell]
                        : new Tuple<Guid, MonthStatItem[], NpvBalanceItem[]>(well.uidSmbWell, new MonthStatItem[0],
                            new NpvBalanceItem[0]);

                    // Wells with an empty uid are matched to cost entries by cluster name against
                    // WorkBreakdownStructure instead of by uid.
                    var wellSaps = well.uidSmbWell == Guid.Empty
                    ? costs.Where(f => f.WorkBreakdownStructure == well.clusterName).ToArray()
                    : costs.Where(f => f.SmbGtmId == well.uidSmbWell).ToArray();

                    // Only the start date's year counts as current. With a start in 2023, entries
                    // for 2023 go here, 2022 and earlier go to last, and 2024 goes to neither.
                    var wellSapsCurr = wellSaps.Where(f => f.Year == startDateInclusive.Year).ToArray();
                    var wellSapsLast = wellSaps.Where(f => f.Year < startDateInclusive.Year).ToArray();

                    //данные редактиуемые вручную Расчетные показатели
                    var dailyWellLast = d.Item2.Where(f => f.Year < startDateInclusive.Year).ToArray();
                    var dailyWellLastNpv = d.Item3.Where(f => f.Year < startDateInclusive.Year).ToArray();

                    // Texts are joined with ",\n", and null or empty texts are dropped, so a well
                    // with no text gets an empty string and no log line.
                    var commentValForSapStatsHandChange = String.Join(",\n", (well.uidSmbWell == Guid.Empty
                            ? sppDesignSolution.Where(f => f.sppId == well.clusterName)
                            : sppDesignSolution.Where(f => f.uidSmbGtm == well.uidSmbWell))
                            .Select(f => f.text).Where(f => !f.IsNullOrEmpty()).ToArray());

                    if (!commentValForSapStatsHandChange.IsNullOrEmpty())
                        Log += "Сопоставлено скважине: " + well.dzoName + "/" + well.wellName + "/"
                            + well.clusterName + " Comment:" + commentValForSapStatsHandChange + "\n";

                    // The reversal check runs only for wells matched by cluster name. It needs at
                    // least one amount that is nonzero after rounding to two decimals and a total
                    // that rounds to zero, as with +1000.00 and -1000.00.
                    if (well.uidSmbWell == Guid.Empty)
                    {
                        // на случай сторно из SAP
                        if (wellSaps.Any(f => !Math.Round(f.Ammount, 2).IsZero()))
                            if (Math.Round(wellSaps.Sum(f => f.Ammount), 2).IsZero())
                            {
                                StornedWells.Add(cat+11);
                                isStornoSap = true;
                            }
                    }
                    
                    // Must run before the current-year step, which receives tmAll and tmNpv by
                    // ref.
                    PrepareLastYearData(ctx, costContractors, cat, wellSapsLast, dailyWellLast, dailyWellLastNpv, out var tmAll, out var tmNpv);

                    PrepareCurrentYearData(ctx, casings, dailyByWell, startDateInclusive, finalDateExclusive, wellboresCurY, muds, runs,
                        rigsCurY, cleansCurY, pumps, opsVmr, costContractors, withoutMonthes, indirectFormulaForMonths, cat, well, isStornoSap,
                        d, wellSapsCurr, wellSapsLast, commentValForSapStatsHandChange, ref tmAll, ref tmNpv);

                    PrepareNZSListData(startDateInclusive, cat);

                    ++cat;
                }

                // Each pair gives a start and an end column for the vertical sum formulas of a
                // sheet; the pairs differ per sheet because the sheet layouts differ.
                var ranges = new List<Tuple<int, int>> { new Tuple<int,int>(16,23), new Tuple<int,int>(42,42), new Tuple<int,int>(49,54), new Tuple<int,int>(57,62), new Tuple<int,int>(64,64), new Tuple<int,int>(106,106), new Tuple<int,int>(108,634) };
                SetSubRezSumFrmlVerticalRange(PageFullNzs, ranges, wells.Length);

                ranges = new List<Tuple<int, int>> { new Tuple<int, int>(16, 35), new Tuple<int, int>(40, 40), new Tuple<int, int>(61, 102), new Tuple<int, int>(104, 110), new Tuple<int, int>(113, 113), new Tuple<int, int>(154, 154), new Tuple<int, int>(156, 156), new Tuple<int, int>(158, 702) };
                SetSubRezSumFrmlVerticalRange(PageCurrentYear,ranges, wells.Length);

                ranges = new List<Tuple<int, int>> { new Tuple<int, int>(10, 14), new Tuple<int, int>(16, 16), new Tuple<int, int>(18, 562) };
                SetSubRezSumFrmlVerticalRange(PageLastYear, ranges, wells.Length);

                // Month pages exist only when monthly data is requested, and each one gets the
                // same ranges as the last-year sheet.
                if (!withoutMonthes)
                {
                    ranges = new List<Tuple<int, int>> { new Tuple<int, int>(10, 14), new Tuple<int, int>(16, 16), new Tuple<int, int>(18, 562) };

                    foreach (var page in _monthesCurYear)
                    {
                        for (var i = 10; i <= 523; i++)
                        {
                            SetSubRezSumFrmlVerticalRange(page.Data, ranges, wells.Length);

                        }
                    }
                }

                // Keeps the report period for the rest of the class.
                StartDateInclusive = startDateInclusive;
                FinalDateExclusive = finalDateExclusive;
            }

            /// <summary>
            /// Fills one row of the last-year sheet: link formulas to current-year columns,
            /// drilling totals from earlier years, then costs.
            /// </summary>
            private void PrepareLastYearData(CrsContext ctx, GroupContractors costContractors, int iterator, IvSapAmmountBySet[] wellSapsLast, MonthStatItem[] dailyWellLast, NpvBalanceItem[] dailyWellLastNpv,
                out double tmAll, out double tmNpv)
            {
                // The column number passed to Help.GetColumnByNumber is i + 1 here, so grid column
                // 0 links to column number 1.
                for (var i = 0; i <= 3; i++)
                {
                    PageLastYear[iterator, i] = String.Format(LinkFormulaForCurYClmn, Help.GetColumnByNumber(i + 1));
                }
                // The offset grows to 3 here, so grid columns 4 and 5 link to column numbers 7 and
                // 8.
                for (var i = 4; i <= 5; i++)
                {
                    PageLastYear[iterator, i] = String.Format(LinkFormulaForCurYClmn, Help.GetColumnByNumber(i + 3));
                }

                PageLastYear[iterator, 6] = String.Format(LinkFormulaForCurYClmn, Help.GetColumnByNumber(10));
                PageLastYear[iterator, 7] = String.Format(LinkFormulaForCurYClmn, Help.GetColumnByNumber(12));
                PageLastYear[iterator, 8] = String.Format(LinkFormulaForCurYClmn, Help.GetColumnByNumber(14));
                PageLastYear[iterator, 9] = String.Format(LinkFormulaForCurYClmn, Help.GetColumnByNumber(15));
                
                // Effective penetration summed over all stat items before the start year.
                PageLastYear[iterator, 10] = dailyWellLast.Sum(f => WellInfoCalculator.GetEffectivePenetration(f));
                // Divides the summed durations by 86400, the seconds in a day, so 172800 becomes
                // 2.0.
                tmAll = dailyWellLast.Sum(f => f.DrillingDuration) / 86400.0;
                tmNpv = dailyWellLastNpv.Sum(f => f.Duration) / 86400.0;

                // Writes total, productive and NPV days; a total of 5.0 with 1.5 NPV gives 3.5
                // productive.
                PageLastYear[iterator, 11] = tmAll;
                PageLastYear[iterator, 12] = tmAll - tmNpv;
                PageLastYear[iterator, 13] = tmNpv;

                // Costs are written into the same row from the earlier-year cost entries only.
                SetCosts(ctx, PageLastYear, wellSapsLast, costContractors, iterator, 0, false);
            }
        }
    }
}
