/*
 * Fills one well's row of the current-year sheet held in PageCurrentYear. The row covers identity
 * and classification text, casing depths and diameters, monthly effective penetration and drilling
 * time, equipment summaries, rig-move durations and cost links. The inputs arrive already grouped
 * as lookups or arrays, so each section takes this well's slice by uidSmbWell. The time loops also
 * report their values back through the ref arguments tmAll and tmNpv. When withoutMonthes is true,
 * costs go straight into the row and the method returns. Otherwise it writes INDIRECT and SUM
 * formulas that total the monthly sheets, then fills this row in every DataUnit already in
 * _monthesCurYear, so that list must be built before this call.
 */
using System;
using System.Collections.Concurrent;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using static crs.Api.WellInfo;
using Crs.Db;
using Crs.Db.Integration.Smb;
using crs.Helpers;
using crs.Api;
using DocumentFormat.OpenXml.Spreadsheet;
using NLog;
using OfficeOpenXml;
using OfficeOpenXml.Table;

namespace crs.reports.FactReports
{
    internal partial class ReportФактЭбЗбсBuilder
    {
        internal partial class BenchData
        {
            /// <summary>
            /// Writes one row of the current-year sheet for a single well at row index iterator.
            /// When withoutMonthes is false it also writes that row on every monthly sheet. tmAll
            /// and tmNpv are passed by ref, and on return they hold the last values computed here:
            /// the whole-drilling totals when drilling finished before finalDateExclusive,
            /// otherwise the twelfth month's values.
            /// </summary>
            private void PrepareCurrentYearData(CrsContext ctx, CRS_smb_well_stage[] casings, ILookup<Guid, CRS_well_stat_by_set> dailyByWell, DateTime startDateInclusive, DateTime finalDateExclusive, IQueryable<wsr_wellbore> wellboresCurY, ILookup<Guid, CrsWellsiteReportHelper.MudInfo> muds, ILookup<Guid, CrsWellsiteReportHelper.RunInfo> runs, ILookup<Guid, Rig> rigsCurY, ILookup<Guid, Clean> cleansCurY, ILookup<Guid, Pump> pumps, ILookup<Guid, CrsWellsiteReportHelper.OperationInfo> opsVmr, GroupContractors costContractors, bool withoutMonthes, string baseIndirectFrmlForMonthes, int iterator, CRS_smb_well well, bool storned, Tuple<Guid, MonthStatItem[], NpvBalanceItem[]> effPenAndNpvWell, IvSapAmmountBySet[] wellSapsYear, IvSapAmmountBySet[] wellSapsLast, string sppDesignText, ref double tmAll, ref double tmNpv)
            {
                // Column 0 is a one-based running number, so iterator 0 shows 1 and iterator 9
                // shows 10.
                PageCurrentYear[iterator, 0] = iterator + 1;
                // A reversed (storned) well keeps its place in the list, and only its locality
                // text gains the suffix, so its row still receives all the figures below.
                PageCurrentYear[iterator, 1] = well.localityName + (storned ? " (Сторнирована)" : "");
                PageCurrentYear[iterator, 2] = well.clusterName;
                PageCurrentYear[iterator, 3] = well.wellName;
                // Both standalone flags are plain booleans shown as yes or no text. A false value
                // always writes "Нет" and never leaves the cell blank.
                PageCurrentYear[iterator, 4] = well.isEnergyStandalone ? "Да" : "Нет";
                PageCurrentYear[iterator, 5] = well.isRoadStandalone ? "Да" : "Нет";

                // profileType and drillType are stored as integers and cast to their enums here. A
                // C# enum cast does not check that the number is a defined member, so any stored
                // value reaches GetWellDescr.
                PageCurrentYear[iterator, 6] = GetWellDescr(
                    (Dn7WellTypeEnum)well.profileType, (DrillTypeEnum)well.drillType,
                    well.dn7CodeActual);
                // The same profile type is passed again together with the category, so the
                // description column and the function column are derived from overlapping inputs.
                PageCurrentYear[iterator, 7] = GetWellFunction(
                    (WellCategoryEnum)well.categoryType,
                    (Dn7WellTypeEnum)well.profileType
                    , well.dn7CodeActual);
                // Each call scans the whole casings array for this well. The resulting array
                // serves both the count in column 8 and the per-kind casing columns further down.
                var wellCasings = casings.Where(f => f.uidSmbWell == well.uidSmbWell).ToArray();
                // Never reports fewer than 2 casing strings. For example, 1 matching stage still
                // gives 2, and 4 stages gives 4.
                PageCurrentYear[iterator, 8] = wellCasings.Length > 2 ? wellCasings.Length : 2;
                // Writing null clears column 9 for this row instead of leaving whatever value the
                // array already held there.
                PageCurrentYear[iterator, 9] = null;
                // Column 10 is set only for a positive count. Otherwise it keeps its prior
                // content, which is null in a newly created object array.
                if (well.pilotEliminatedByGeoReason > 0)
                    PageCurrentYear[iterator, 10] = well.pilotEliminatedByGeoReason;
                // Only multi-bottom wells get the "МСС" mark. Every other well gets an explicit
                // null.
                PageCurrentYear[iterator, 11] = well.isMultiBottomHoles ? "МСС" : null;

                // Category 1 or 2 always counts as one bore. Otherwise the pilot bores are
                // subtracted, and for multi-bottom wells the bores dropped for geological reasons
                // are subtracted too. With no wellbores the cell is left unset.
                if (well.categoryType == 2 || well.categoryType == 1)
                    PageCurrentYear[iterator, 12] = 1;
                else if (well.isMultiBottomHoles)
                    PageCurrentYear[iterator, 12] = well.wellboreCount - well.pilotCount -
                                                    well.pilotEliminatedByGeoReason;
                else if (well.wellboreCount > 0)
                    PageCurrentYear[iterator, 12] = well.wellboreCount - well.pilotCount;

                // More than one frac job gives "МГРП", exactly one gives "ГРП", and zero or a
                // negative count gives null. For example, grpCount 3 writes "МГРП", while column
                // 14 still holds the raw 3.
                PageCurrentYear[iterator, 13] = well.grpCount > 1 ? "МГРП" : well.grpCount == 1 ? "ГРП" : null;
                PageCurrentYear[iterator, 14] = well.grpCount;
                PageCurrentYear[iterator, 15] = null;
                // Indexing an ILookup with a key it does not contain returns an empty sequence, so
                // daily is an empty array rather than null for a well with no daily records.
                var daily = dailyByWell[well.uidSmbWell].ToArray();
                // Only months within the year of startDateInclusive that begin before
                // finalDateExclusive are kept. Later months stay zero in the monthly columns.
                var effPegWell = effPenAndNpvWell.Item2.Where(f => f.Year == startDateInclusive.Year && new DateTime(f.Year, f.Month, 1) < finalDateExclusive)
                    .ToArray();
                // NPV items are filtered by the same year and end-date rule as the penetration
                // items. The monthly time loop below therefore pairs drilling time and NPV from
                // the same set of months.
                var npvWell = effPenAndNpvWell.Item3.Where(f => f.Year == startDateInclusive.Year && new DateTime(f.Year, f.Month, 1) < finalDateExclusive)
                    .ToArray();
                // Sheet rows are offset by 11 from iterator: row index 0 lands on sheet row 11, so
                // this sums columns R to AC, which are the twelve monthly footage cells filled
                // below.
                PageCurrentYear[iterator, 16] = $"=SUM(R{iterator + 11}:AC{iterator + 11})";
                // Month i goes to column 16 + i. So January is index 17 (R) and December is index
                // 28 (AC), which is the range summed in column 16.
                for (int i = 1; i <= 12; i++)
                {
                    // A month with no matching items sums to 0, so every one of the twelve footage
                    // columns gets a number. Column 16's SUM therefore never sees an empty cell
                    // from this loop.
                    var data = effPegWell.Where(f => f.Month == i).Sum(f => WellInfoCalculator.GetEffectivePenetration(f));
                    PageCurrentYear[iterator, 16 + i] = data;
                }

                // Totals for the whole drilling period are written only once drilling ended before
                // the report's exclusive end date. They sum every month in Item2, not just the
                // filtered ones.
                if (well.drillEndActual != null && well.drillEndActual < finalDateExclusive)
                {
                    // Column 29 holds footage for every month present in Item2, including months
                    // outside the report year. It can therefore differ from column 16, which only
                    // covers the filtered months.
                    PageCurrentYear[iterator, 29] = effPenAndNpvWell.Item2.Sum(f => WellInfoCalculator.GetEffectivePenetration(f));
                    // The total length is written only when hLen1 is positive and at least one of
                    // hLen2 or hLen3 is positive, so a single-section well leaves the cell empty.
                    var summ = well.hLen1 > 0 && (well.hLen2 > 0 || well.hLen3 > 0)
                        ? well.hLen1 + well.hLen2 + well.hLen3
                        : null;

                    // Column 30 repeats the addition instead of storing summ itself, so both give
                    // the same figure whenever the check passes.
                    if (summ != null)
                    {
                        PageCurrentYear[iterator, 30] = well.hLen1 + well.hLen2 + well.hLen3;
                    }

                    // The pilot depth and the three section lengths are written whenever drilling
                    // has finished before the end date, even when column 30 stays empty.
                    PageCurrentYear[iterator, 31] = well.pilotDepthActual;
                    PageCurrentYear[iterator, 32] = well.hLen1;
                    PageCurrentYear[iterator, 33] = well.hLen2;
                    PageCurrentYear[iterator, 34] = well.hLen3;
                }
                // Vertical and measured depth are written for every well, outside the
                // finished-drilling check, so unfinished wells still show their current depths.
                PageCurrentYear[iterator, 36] = well.verticalDepthActual;
                PageCurrentYear[iterator, 37] = well.measuredDepthActual;

                // depth and kickoffPointDepth are projected as null here. Because of that, the
                // check on kickoffPointDepth below fails and columns 38 and 39 are never filled by
                // this branch.
                var lateralLengths = wellboresCurY.Where(f => f.uidWell == well.uidSmbWell &&
                                                              f.welltrack.uidKind ==
                                                              REF_wellbore_kind.БОКОВОЙ)
                    .Select(f => new { f.dbid, f.welltrack.uidKind, depth = (float?)null, kickoffPointDepth = (float?)null }).ToArray();

                // Only side-track wellbores of this well are considered. The whole block is
                // skipped for a well that has none.
                if (lateralLengths.Any())
                {
                    // Takes the lateral wellbore with the latest daily record, ordering by year,
                    // month and day, all descending.
                    var lastOp = daily.Where(f => lateralLengths.Select(g => g.dbid).Contains(f.uidWellbore ?? Guid.Empty)).OrderByDescending(f => f.year)
                        .ThenByDescending(f => f.month).ThenByDescending(f => f.day).FirstOrDefault();
                    // lastOp is null when no daily record refers to any of the lateral wellbores,
                    // and then columns 38 and 39 stay untouched.
                    if (lastOp != null)
                    {
                        // The Guid? from the daily record is compared with the wellbore's dbid, so
                        // a record without a wellbore never matches a lateral.
                        var lastKickoff =
                            lateralLengths.FirstOrDefault(f => f.dbid == lastOp.uidWellbore);

                        if (lastKickoff != null && lastKickoff.kickoffPointDepth != null)
                        {
                            if (lastKickoff.depth != null)
                                PageCurrentYear[iterator, 38] = lastKickoff.depth - lastKickoff.kickoffPointDepth;
                            PageCurrentYear[iterator, 39] = lastKickoff.kickoffPointDepth;
                        }
                    }
                }

                // The horizontal offset is copied as it is, with no null check, so a missing value
                // writes null.
                PageCurrentYear[iterator, 40] = well.offsetActual;

                // Each casing kind is matched by a fixed stage-kind Guid, and only the first stage
                // of each kind is used. Columns 41 to 53 hold shoe depths, the top of the sixth
                // kind, and diameters.
                var wellCasingCols = wellCasings;
                // Everything up to column 135 is inside this branch, including the mud company in
                // 123 and the directional drilling company in 130. A well with no casing stages
                // gets none of those columns filled.
                if (wellCasingCols.Any())
                {
                    // FirstOrDefault yields null when the well has no stage of this kind, and the
                    // null-conditional reads below then write null into the matching columns.
                    var col1 = wellCasingCols.FirstOrDefault(f =>
                        f.uidStageKind == new Guid("92AD36C3-8EDF-4DE9-8426-A34A8FEACB0F"));
                    var col2 = wellCasingCols.FirstOrDefault(f =>
                        f.uidStageKind == new Guid("BAFBE115-29E7-400A-BAD4-D2904884BA09"));
                    var col3 = wellCasingCols.FirstOrDefault(f =>
                        f.uidStageKind == new Guid("7997FD02-3C53-4C20-BF76-31CCC5E63F59"));
                    var col4 = wellCasingCols.FirstOrDefault(f =>
                        f.uidStageKind == new Guid("30D7409F-66AD-47F6-9BE9-CA1869299F6B"));
                    var col5 = wellCasingCols.FirstOrDefault(f =>
                        f.uidStageKind == new Guid("A3D795CC-3AC4-468A-A0D7-DC1B257E595A"));
                    var col6 = wellCasingCols.FirstOrDefault(f =>
                        f.uidStageKind == new Guid("0D7A6392-2AD0-4BCB-ABC8-966BD01474A7"));

                    // Shoe depths for the six stage kinds go into consecutive columns 41 to 45 and
                    // then 47. The sixth kind alone also has its top depth in 46, before its shoe
                    // depth.
                    PageCurrentYear[iterator, 41] = col1?.casingShoeDepthActual;
                    PageCurrentYear[iterator, 42] = col2?.casingShoeDepthActual;
                    PageCurrentYear[iterator, 43] = col3?.casingShoeDepthActual;
                    PageCurrentYear[iterator, 44] = col4?.casingShoeDepthActual;
                    PageCurrentYear[iterator, 45] = col5?.casingShoeDepthActual;
                    PageCurrentYear[iterator, 46] = col6?.mdTopActual;
                    PageCurrentYear[iterator, 47] = col6?.casingShoeDepthActual;
                    // The diameter is multiplied by 1000, which converts metres to millimetres if
                    // the stored value is in metres. A missing stage leaves the cell null through
                    // ?.
                    PageCurrentYear[iterator, 48] = col1?.casingDiameterActual * 1000;
                    // The same null-conditional pattern applies to each remaining kind: a missing
                    // stage gives null, and a present one gives its diameter times 1000.
                    PageCurrentYear[iterator, 49] = col2?.casingDiameterActual * 1000;
                    PageCurrentYear[iterator, 50] = col3?.casingDiameterActual * 1000;
                    PageCurrentYear[iterator, 51] = col4?.casingDiameterActual * 1000;
                    PageCurrentYear[iterator, 52] = col5?.casingDiameterActual * 1000;
                    PageCurrentYear[iterator, 53] = col6?.casingDiameterActual * 1000;

                    // The mud company is a plain text copy from the well record. It is written
                    // only when the well has at least one casing stage.
                    PageCurrentYear[iterator, 123] = well.mudCompany;
                    // This is the lookup slice for this well only, and it is taken once so that
                    // all six stage filters below reuse the same array.
                    var curWellMuds = muds[well.uidSmbWell].ToArray();
                    // Mud samples are matched to a casing stage by the half-open interval
                    // [stageTimeBegin, stageTimeEnd). A sample exactly at the end time belongs to
                    // the next stage. An empty match still writes an empty string.
                    var mud1 = col1 == null
                        ? null
                        : curWellMuds.Where(f =>
                            f.SampleTime < col1.stageTimeEnd && f.SampleTime >= col1.stageTimeBegin);
                    // mud1 is deferred LINQ and is not null whenever col1 exists. The filter runs
                    // inside string.Join, and duplicate mud type names collapse to one entry each,
                    // so the types A, A, B give "A, B".
                    if (mud1 != null)
                        PageCurrentYear[iterator, 124] = string.Join(", ",
                            mud1.Select(f => f.ТИП_РАСТВОРА).Distinct());
                    // The second stage kind fills column 125 using the same half-open sampling
                    // window rule as the first.
                    var mud2 = col2 == null
                        ? null
                        : curWellMuds.Where(f =>
                            f.SampleTime < col2.stageTimeEnd && f.SampleTime >= col2.stageTimeBegin);
                    // As with the first kind, an existing stage with no samples in its window
                    // still writes an empty string here.
                    if (mud2 != null)
                        PageCurrentYear[iterator, 125] = string.Join(", ",
                            mud2.Select(f => f.ТИП_РАСТВОРА).Distinct());
                    // The third kind fills column 126.
                    var mud3 = col3 == null
                        ? null
                        : curWellMuds.Where(f =>
                            f.SampleTime < col3.stageTimeEnd && f.SampleTime >= col3.stageTimeBegin);
                    if (mud3 != null)
                        PageCurrentYear[iterator, 126] = string.Join(", ",
                            mud3.Select(f => f.ТИП_РАСТВОРА).Distinct());
                    // The fourth kind fills column 127.
                    var mud4 = col4 == null
                        ? null
                        : curWellMuds.Where(f =>
                            f.SampleTime < col4.stageTimeEnd && f.SampleTime >= col4.stageTimeBegin);
                    if (mud4 != null)
                        PageCurrentYear[iterator, 127] = string.Join(", ",
                            mud4.Select(f => f.ТИП_РАСТВОРА).Distinct());
                    // The fifth kind fills column 128.
                    var mud5 = col5 == null
                        ? null
                        : curWellMuds.Where(f =>
                            f.SampleTime < col5.stageTimeEnd && f.SampleTime >= col5.stageTimeBegin);
                    if (mud5 != null)
                        PageCurrentYear[iterator, 128] = string.Join(", ",
                            mud5.Select(f => f.ТИП_РАСТВОРА).Distinct());
                    // The sixth kind fills column 129, which closes the mud columns at six
                    // entries, one per casing kind.
                    var mud6 = col6 == null
                        ? null
                        : curWellMuds.Where(f =>
                            f.SampleTime < col6.stageTimeEnd && f.SampleTime >= col6.stageTimeBegin);
                    if (mud6 != null)
                        PageCurrentYear[iterator, 129] = string.Join(", ",
                            mud6.Select(f => f.ТИП_РАСТВОРА).Distinct());
                    
                    // The directional drilling contractor name is copied from the well record,
                    // with no null handling.
                    PageCurrentYear[iterator, 130] = well.nnbCompany;
                    // Runs are read from the lookup once. The overlap filters below use
                    // opsTimeBegin and opsTimeEnd, whereas the mud filters use the stage times.
                    var curWellRuns = runs[well.uidSmbWell].ToArray();
                    // A run counts for the stage when its interval overlaps the stage's operation
                    // window, using strict comparisons at both ends. Runs that only touch the
                    // window edge are excluded. Column 131 onward covers casing kinds 2 to 6; kind
                    // 1 has no equipment column.
                    var ds2 = col2 == null
                        ? null
                        : curWellRuns.Where(f =>
                                f.ДАТА_НАЧАЛА < col2.opsTimeEnd && f.ДАТА_ОКОНЧАНИЯ > col2.opsTimeBegin)
                            .SelectMany(f => f.DrillStrings).ToArray();
                    // ds2 is null only when the stage kind is missing. An existing stage with no
                    // overlapping runs still enters this branch with an empty array.
                    if (ds2 != null)
                    {
                        // Each flag checks whether any drill string in the overlapping runs has
                        // the given equipment class. Several strings of the same class still add
                        // the word only once.
                        var rus = ds2.Any(g => g.UidClass == ref_equipment_class.equipment_RS_system)
                            ? "РУС" : "";
                        var telemetry = ds2.Any(g => g.UidClass ==
                                                ref_equipment_class.equipment_telemetricsystem)
                            ? "Телеметрия" : "";
                        var motor = ds2.Any(g => g.UidClass ==
                                                ref_equipment_class.equipment_bottomhole_motor)
                            ? "ВЗД" : "";

                        // Joining always yields two commas. With rus empty the result starts with
                        // ",", and the leading comma is stripped. Other empty parts can still
                        // leave ",," or a trailing ",", for example ",,ВЗД" becomes ",ВЗД".
                        var joined = string.Join(",", rus, telemetry, motor);

                        // With all three kinds present the cell reads "РУС,Телеметрия,ВЗД". With
                        // only telemetry and motor present, ",Телеметрия,ВЗД" loses its leading
                        // comma.
                        PageCurrentYear[iterator, 131] = joined[0] == ',' ? joined.Substring(1, joined.Length - 1) : joined;
                    }

                    // The third casing kind repeats the same overlap and equipment test, writing
                    // into column 132.
                    var ds3 = col3 == null
                        ? null
                        : curWellRuns.Where(f =>
                                f.ДАТА_НАЧАЛА < col3.opsTimeEnd && f.ДАТА_ОКОНЧАНИЯ > col3.opsTimeBegin)
                            .SelectMany(f => f.DrillStrings).ToArray();
                    if (ds3 != null)
                    {
                        var rus = ds3.Any(g => g.UidClass == ref_equipment_class.equipment_RS_system)
                            ? "РУС" : "";
                        var telemetry = ds3.Any(g => g.UidClass ==
                                                ref_equipment_class.equipment_telemetricsystem)
                            ? "Телеметрия" : "";
                        var motor = ds3.Any(g => g.UidClass ==
                                                ref_equipment_class.equipment_bottomhole_motor)
                            ? "ВЗД" : "";

                        var joined = string.Join(",", rus, telemetry, motor);

                        PageCurrentYear[iterator, 132] = joined[0] == ',' ? joined.Substring(1, joined.Length - 1) : joined;
                    }
                    // The fourth casing kind writes into column 133.
                    var ds4 = col4 == null
                        ? null
                        : curWellRuns.Where(f =>
                                f.ДАТА_НАЧАЛА < col4.opsTimeEnd && f.ДАТА_ОКОНЧАНИЯ > col4.opsTimeBegin)
                            .SelectMany(f => f.DrillStrings).ToArray();
                    if (ds4 != null)
                    {
                        var rus = ds4.Any(g => g.UidClass == ref_equipment_class.equipment_RS_system)
                            ? "РУС" : "";
                        var telemetry = ds4.Any(g => g.UidClass ==
                                                ref_equipment_class.equipment_telemetricsystem)
                            ? "Телеметрия" : "";
                        var motor = ds4.Any(g => g.UidClass ==
                                                ref_equipment_class.equipment_bottomhole_motor)
                            ? "ВЗД" : "";

                        var joined = string.Join(",", rus, telemetry, motor);

                        PageCurrentYear[iterator, 133] = joined[0] == ',' ? joined.Substring(1, joined.Length - 1) : joined;
                    }
                    // The fifth casing kind writes into column 134.
                    var ds5 = col5 == null
                        ? null
                        : curWellRuns.Where(f =>
                                f.ДАТА_НАЧАЛА < col5.opsTimeEnd && f.ДАТА_ОКОНЧАНИЯ > col5.opsTimeBegin)
                            .SelectMany(f => f.DrillStrings).ToArray();
                    if (ds5 != null)
                    {
                        var rus = ds5.Any(g => g.UidClass == ref_equipment_class.equipment_RS_system)
                            ? "РУС" : "";
                        var telemetry = ds5.Any(g => g.UidClass ==
                                                ref_equipment_class.equipment_telemetricsystem)
                            ? "Телеметрия" : "";
                        var motor = ds5.Any(g => g.UidClass ==
                                                ref_equipment_class.equipment_bottomhole_motor)
                            ? "ВЗД" : "";

                        var joined = string.Join(",", rus, telemetry, motor);

                        PageCurrentYear[iterator, 134] = joined[0] == ',' ? joined.Substring(1, joined.Length - 1) : joined;
                    }
                    // The sixth casing kind writes into column 135, the last equipment column.
                    var ds6 = col6 == null
                        ? null
                        : curWellRuns.Where(f =>
                                f.ДАТА_НАЧАЛА < col6.opsTimeEnd && f.ДАТА_ОКОНЧАНИЯ > col6.opsTimeBegin)
                            .SelectMany(f => f.DrillStrings).ToArray();
                    if (ds6 != null)
                    {
                        var rus = ds6.Any(g => g.UidClass == ref_equipment_class.equipment_RS_system)
                            ? "РУС" : "";
                        var telemetry = ds6.Any(g => g.UidClass ==
                                                ref_equipment_class.equipment_telemetricsystem)
                            ? "Телеметрия" : "";
                        var motor = ds6.Any(g => g.UidClass ==
                                                ref_equipment_class.equipment_bottomhole_motor)
                            ? "ВЗД" : "";

                        var joined = string.Join(",", rus, telemetry, motor);

                        PageCurrentYear[iterator, 135] = joined[0] == ',' ? joined.Substring(1, joined.Length - 1) : joined;
                    }
                }
                // Column 54 is cleared for every well, whether or not it has casing stages.
                PageCurrentYear[iterator, 54] = null;

                // Uses the earliest run by start date. With no runs, firstRun is null and column
                // 56 compares against null, which makes the comparison false.
                var firstRun = runs[well.uidSmbWell]
                    .OrderBy(f => f.ДАТА_НАЧАЛА).FirstOrDefault();
                // The date goes into column 55 only when a first run exists and its start is set.
                // Otherwise column 55 keeps its earlier content.
                if (firstRun?.ДАТА_НАЧАЛА != null)
                    PageCurrentYear[iterator, 55] = firstRun.ДАТА_НАЧАЛА;

                // The exploitation start is shown only when it is strictly later than the first
                // run's start. An equal date, or a missing value on either side, writes null.
                PageCurrentYear[iterator, 56] =
                    well.exploitationBeginActual > firstRun?.ДАТА_НАЧАЛА
                        ? well.exploitationBeginActual : null;

                // The begin date is read into a local so that the end-date cut-off can blank it
                // without touching the well record.
                var drillBeginActual = well.drillBeginActual;

                // Dates on or after the exclusive end are blanked. A lifted comparison with a null
                // date is false, so null stays null.
                drillBeginActual = drillBeginActual < finalDateExclusive ? drillBeginActual : null;
                // The same filtered begin date fills two adjacent columns.
                PageCurrentYear[iterator, 57] = drillBeginActual;
                PageCurrentYear[iterator, 58] = drillBeginActual;

                // The end date gets the same treatment: a date on or after finalDateExclusive
                // becomes null in both columns 59 and 60.
                var drillEndActual = well.drillEndActual;

                drillEndActual = drillEndActual < finalDateExclusive ? drillEndActual : null;

                PageCurrentYear[iterator, 59] = drillEndActual;
                PageCurrentYear[iterator, 60] = drillEndActual;
                // The INDIRECT formulas use ROW(), so the same text works on every row without
                // inserting row numbers.
                PageCurrentYear[iterator, 61] =
                    "=INDIRECT(\"BK\"&ROW())+INDIRECT(\"BL\"&ROW())";
                // BN, BQ and onward are one-based sheet columns 66, 69 and so on, which are
                // zero-based indices 65, 68 and so on. These are the twelve productive-time cells,
                // and column 61 then adds this total (BK) to the NPV total of column 63 (BL).
                PageCurrentYear[iterator, 62] =
                    "=INDIRECT(\"BN\"&ROW())+INDIRECT(\"BQ\"&ROW())+INDIRECT(\"BT\"&ROW())+INDIRECT(\"BW\"&ROW())+INDIRECT(\"BZ\"&ROW())+INDIRECT(\"CC\"&ROW())+INDIRECT(\"CF\"&ROW())+INDIRECT(\"CI\"&ROW())+INDIRECT(\"CL\"&ROW())+INDIRECT(\"CO\"&ROW())+INDIRECT(\"CR\"&ROW())+INDIRECT(\"CU\"&ROW())";
                // BO, BR and onward step by three from index 66, which picks each month's NPV
                // cell, from index 66 for January to index 99 for December.
                PageCurrentYear[iterator, 63] =
                    "=INDIRECT(\"BO\"&ROW())+INDIRECT(\"BR\"&ROW())+INDIRECT(\"BU\"&ROW())+INDIRECT(\"BX\"&ROW())+INDIRECT(\"CA\"&ROW())+INDIRECT(\"CD\"&ROW())+INDIRECT(\"CG\"&ROW())+INDIRECT(\"CJ\"&ROW())+INDIRECT(\"CM\"&ROW())+INDIRECT(\"CP\"&ROW())+INDIRECT(\"CS\"&ROW())+INDIRECT(\"CV\"&ROW())";
                // Each month fills three adjacent columns starting at 64 + month*3: total time,
                // productive time (total minus NPV), and NPV. Durations are in seconds, so
                // dividing by 86400 gives days; for example 43200 s becomes 0.5.
                for (int i = 0; i < 12; i++)
                {
                    // Only the filtered months contribute, so a month after finalDateExclusive
                    // gets 0 total time, 0 productive time and 0 NPV.
                    tmAll = effPegWell.Where(f => f.Month == i + 1).Sum(f => f.DrillingDuration) / 86400d;
                    tmNpv = npvWell.Where(f => f.Month == i + 1).Sum(f => f.Duration) / 86400d;
                    PageCurrentYear[iterator, 64 + i * 3] = tmAll;
                    // No clamping is applied, so a month whose NPV exceeds its drilling duration
                    // writes a negative productive time.
                    PageCurrentYear[iterator, 65 + i * 3] = tmAll - tmNpv;
                    PageCurrentYear[iterator, 66 + i * 3] = tmNpv;
                }

                // This uses the same finished-drilling test as column 29. Columns 100 to 102 sit
                // directly after December's NPV cell at index 99.
                if (well.drillEndActual != null && well.drillEndActual < finalDateExclusive)
                {
                    // Both totals take every item in Item2 and Item3 without the year filter, so
                    // they can exceed the sum of the twelve monthly cells.
                    tmAll = effPenAndNpvWell.Item2.Sum(f => f.DrillingDuration) / 86400d;
                    tmNpv = effPenAndNpvWell.Item3.Sum(f => f.Duration) / 86400d;
                    PageCurrentYear[iterator, 100] = tmAll;
                    PageCurrentYear[iterator, 101] = tmAll - tmNpv;
                    PageCurrentYear[iterator, 102] = tmNpv;
                }

                // Exploration start and end are copied unfiltered. They are not cut off at
                // finalDateExclusive the way the drilling dates are.
                PageCurrentYear[iterator, 103] = well.explorationBeginActual;
                PageCurrentYear[iterator, 104] = well.explorationEndActual;

                // This gives fractional days, while column 112 uses TimeSpan.Days, which is
                // truncated whole days.
                if (well.explorationBeginActual != null && well.explorationEndActual != null)
                    PageCurrentYear[iterator, 105] = (well.explorationEndActual.Value -
                                                      well.explorationBeginActual.Value).TotalDays;
                else
                    PageCurrentYear[iterator, 105] = null;

                // Columns 106 to 110 are always written as null.
                PageCurrentYear[iterator, 106] = null;
                PageCurrentYear[iterator, 107] = null;
                PageCurrentYear[iterator, 108] = null;
                PageCurrentYear[iterator, 109] = null;
                PageCurrentYear[iterator, 110] = null;

                // When there is no handover date, the exploration end date is shown in its place.
                PageCurrentYear[iterator, 111] = well.dataSdachiActual ?? well.explorationEndActual;

                // When either date is missing, column 112 is not written and keeps its earlier
                // content. Unlike column 105, it is not explicitly cleared.
                if (well.vnrEndActual != null && well.vnrBeginActual != null)
                    PageCurrentYear[iterator, 112] = (well.vnrEndActual.Value -
                                                      well.vnrBeginActual.Value).Days;

                // A null value is treated the same as false.
                if (well.isAmbarDrilling != null)
                    PageCurrentYear[iterator, 113] = well.isAmbarDrilling.Value ? "Амбарное" : "Без амбарное";
                else
                    PageCurrentYear[iterator, 113] = "Без амбарное";

                // The rig name and the SVP flag are written for every well. The flag is shown as
                // lower-case yes or no text.
                PageCurrentYear[iterator, 114] = well.drillRig;
                PageCurrentYear[iterator, 115] = well.useSVP ? "да" : "нет";

                // Only the first rig in the lookup slice is used, and a well with no rig leaves
                // column 116 untouched.
                var rig = rigsCurY[well.uidSmbWell].FirstOrDefault();
                if (rig?.R != null)
                {
                    // Multiplying by 0.00010197 converts newtons to tonne-force, rounded to one
                    // decimal. For example, 1,000,000 gives 102.0.
                    if (rig.R.maxHeave != null)
                        PageCurrentYear[iterator, 116] = Math.Round(rig.R.maxHeave.Value * 0.00010197, 1);
                }

                // When the well has no pumps, columns 117 and 118 keep their earlier content.
                var pumps1 = pumps[well.uidSmbWell].ToArray();
                if (pumps1.Any())
                {
                    // This counts pump records, not distinct marks, so two pumps of the same mark
                    // count as 2 while column 118 lists that mark once.
                    PageCurrentYear[iterator, 117] = pumps1.Length;

                    // Distinct pump marks, comma-separated. The group then Distinct steps both
                    // dedupe by Mark.
                    PageCurrentYear[iterator, 118] = string.Join(", ",
                        pumps1.GroupBy(f => f.Mark).Select(f => f.FirstOrDefault()?.Mark).Distinct());
                }

                // All four cleaning-equipment columns are written only when the well has at least
                // one cleaning record of any class.
                var clean1 = cleansCurY[well.uidSmbWell].ToArray();

                if (clean1.Any())
                {
                    // Shakers are grouped by their mark. Column 119 lists each mark once, while
                    // column 120 counts every shaker record.
                    var clean_shakers = clean1.Where(f =>
                        f.UidClass == ref_equipment_class.equipment_shaker);
                    var clean_shakers1 = clean_shakers.GroupBy(f => f.Марка).ToArray();

                    PageCurrentYear[iterator, 119] = string.Join(", ",
                        clean_shakers1.Select(f => f.FirstOrDefault()?.Марка).Distinct());

                    PageCurrentYear[iterator, 120] = clean1.Count(f =>
                        f.UidClass == ref_equipment_class.equipment_shaker);

                    // Centrifuge and cyclone separators are treated as one group for both the mark
                    // list in 121 and the count in 122.
                    var clean_Sep = clean1.Where(f =>
                        f.UidClass == ref_equipment_class.equipment_claycentrifugeseparator ||
                        f.UidClass == ref_equipment_class.equipment_claycycloneseparator);
                    var clean_Sep1 = clean_Sep.GroupBy(f => f.Марка).ToArray();

                    PageCurrentYear[iterator, 121] = string.Join(", ",
                        clean_Sep1.Select(f => f.FirstOrDefault()?.Марка)
                            .Distinct());

                    // The count repeats the separator filter over clean1 rather than using
                    // clean_Sep, and gives the same result.
                    PageCurrentYear[iterator, 122] = clean1.Count(f =>
                        f.UidClass == ref_equipment_class.equipment_claycentrifugeseparator ||
                        f.UidClass == ref_equipment_class.equipment_claycycloneseparator);
                }

                // The rig-move event counts are copied from the well record into columns 136 to
                // 141, and column 142 is cleared.
                PageCurrentYear[iterator, 136] = well.vmrMobilizationCountActual;
                PageCurrentYear[iterator, 137] = well.vmrPereezdCountActual;
                PageCurrentYear[iterator, 138] = well.vmrPeredvizkiCountActual;
                PageCurrentYear[iterator, 139] = well.vmrMontageCountActual;
                PageCurrentYear[iterator, 140] = well.vmrPrimaryMontageCountActual;
                PageCurrentYear[iterator, 141] = well.vmrDemontageCountActual;
                PageCurrentYear[iterator, 142] = null;


                // The rig-move operations are taken once for this well and then filtered four
                // times by different sets of detail Guids.
                var wellOpsVmr = opsVmr[well.uidSmbWell].ToArray();
                // Rig-move times are summed per fixed detail Guid, converted from seconds to days,
                // and left empty when the total is zero. Records with no duration count as 0.
                double? epsMobilization = wellOpsVmr.Where(f => f.UidDetail.HasValue &&
                                                            f.UidDetail.Value == Guid.Parse(
                                                                "F95BC981-FB7B-4928-80C8-FEE684B0649B"))
                    .Sum(f => f.ЗАТРАТЫ_ВРЕМЕНИ?.TotalSeconds ?? 0) / 86400d;
                // A well with no matching operations sums to 0 and therefore writes null, not 0.
                PageCurrentYear[iterator, 143] = epsMobilization > 0 ? epsMobilization : null;
                // The cells between the duration groups (144, 147 and 149 to 152) are always
                // cleared.
                PageCurrentYear[iterator, 144] = null;
                // Guid.Parse accepts leading whitespace, so the value with a leading space still
                // parses.
                double? epsEssentialEquip = wellOpsVmr.Where(f => f.UidDetail.HasValue && (
                        f.UidDetail.Value == Guid.Parse(
                            "68B1A0D4-D65B-46E2-ACC0-90F7C56B1C21") ||
                        f.UidDetail.Value == Guid.Parse(
                            "B8783F8A-BB07-4325-99B0-0F2D6CDB8278") ||
                        f.UidDetail.Value == Guid.Parse(
                            "0132A7DB-B60C-43DB-AE34-D30C1335E2E1") ||
                        f.UidDetail.Value == Guid.Parse(
                            " 6B7D3156-345B-4C3D-B3EC-6EF68A11E3E6")))
                    .Sum(f => f.ЗАТРАТЫ_ВРЕМЕНИ?.TotalSeconds ?? 0) / 86400d;
                // The sum covers four detail Guids, and any record matching one of them is counted
                // once.
                PageCurrentYear[iterator, 145] = epsEssentialEquip > 0 ? epsEssentialEquip : null;
                // The third duration group matches eight detail Guids and writes into column 146.
                double? epsNonestentialEquip = wellOpsVmr.Where(f => f.UidDetail.HasValue && (
                        f.UidDetail.Value == Guid.Parse(
                            "AF916181-EE08-4702-9107-08824EA0F019") ||
                        f.UidDetail.Value == Guid.Parse(
                            "7DFCEF24-522A-41FB-9306-8173221CDEF1") ||
                        f.UidDetail.Value == Guid.Parse(
                            "AFF89A38-4778-4BD4-9B93-F72AB4149B60") ||
                        f.UidDetail.Value == Guid.Parse(
                            "09B799F8-3D56-4C9C-BBB0-391ABA1407E8") ||
                        f.UidDetail.Value == Guid.Parse(
                            "50DE7C56-1659-4329-97DB-D2F4AF8CD274") ||
                        f.UidDetail.Value == Guid.Parse(
                            "17513CB5-2B94-4E13-870F-32E2ABB573EF") ||
                        f.UidDetail.Value == Guid.Parse(
                            "44873AB8-4033-47EC-99B6-A99C7EC17BED") ||
                        f.UidDetail.Value == Guid.Parse(
                            "BD47ACDF-BF3F-48A3-991A-62DC51AE7C80"))).Sum(f =>
                        f.ЗАТРАТЫ_ВРЕМЕНИ?.TotalSeconds ??
                        0) / 86400d;
                PageCurrentYear[iterator, 146] = epsNonestentialEquip > 0 ? epsNonestentialEquip : null;
                PageCurrentYear[iterator, 147] = null;
                // The fourth duration group uses a single detail Guid and writes into column 148.
                double? primaryRun = wellOpsVmr.Where(f => f.UidDetail.HasValue &&
                                f.UidDetail.Value == Guid.Parse(
                                    "5119BF03-0043-4F13-A6E2-39B3CDE8DB9E"))
                    .Sum(f => f.ЗАТРАТЫ_ВРЕМЕНИ?.TotalSeconds ??
                              0) / 86400d;
                PageCurrentYear[iterator, 148] = primaryRun > 0 ? primaryRun : null;
                PageCurrentYear[iterator, 149] = null;
                PageCurrentYear[iterator, 150] = null;
                PageCurrentYear[iterator, 151] = null;
                PageCurrentYear[iterator, 152] = null;

                // The debit volume is copied as it is, with no null check.
                PageCurrentYear[iterator, 153] = well.debitVolumeActual;

                // This cell is written before the withoutMonthes branch, so it is filled in both
                // modes.
                PageCurrentYear[iterator, 703] = sppDesignText;
                // Picks the latest rig-move SAP cost across the current and previous year by date.
                // The contractor column is written only when that record has a non-blank name, and
                // the well's own rig-move company takes priority.
                var lastSapCost = wellSapsYear.Where(f => f.UidSet == TblSapCalculationSet.Вмр)
                    .Concat(wellSapsLast.Where(f => f.UidSet == TblSapCalculationSet.Вмр))
                    .OrderBy(f => f.Year).ThenBy(f => f.Month).ThenBy(f =>
                        f.Day).LastOrDefault();
                // OrderBy is a stable sort, so when two records share a date the one appearing
                // later after Concat wins. That means a previous-year record beats a current-year
                // one with the same year, month and day.
                if (!string.IsNullOrWhiteSpace(lastSapCost?.SapContractorName))
                    PageCurrentYear[iterator, 157] = well.vmrCompanyName ?? lastSapCost.SapContractorName;

                // Without monthly sheets, costs are written straight into the current-year row at
                // offset 140. The formula columns and the monthly sheet links below are skipped.
                if (withoutMonthes)
                {
                    // The whole year's SAP records go into the current-year row here, while the
                    // monthly path at the end passes one month's slice with offset 0.
                    SetCosts(ctx, PageCurrentYear, wellSapsYear, costContractors, iterator, 140, true);

                    // Returning here skips every formula column from 154 onward and all monthly
                    // sheet writes.
                    return;
                }

                // FA, FC, FJ, SS, ZL and AAA are indices 156, 158, 165, 512, 687 and 702. Those
                // cells are the Q link and the totals written below, so this cell is the grand
                // total of the cost columns.
                PageCurrentYear[iterator, 154] =
                    "=INDIRECT(\"FC\"&ROW())+INDIRECT(\"FJ\"&ROW())+INDIRECT(\"SS\"&ROW())+INDIRECT(\"FA\"&ROW())+INDIRECT(\"ZL\"&ROW())+INDIRECT(\"AAA\"&ROW())";
                // Column 155 is cleared, while column 157 keeps the contractor name written
                // earlier.
                PageCurrentYear[iterator, 155] =
                    null;
                // Each string.Format fills the "{0}" of the month formula with a monthly-sheet
                // column letter, so this cell sums that column across every monthly sheet.
                PageCurrentYear[iterator, 156] = string.Format(baseIndirectFrmlForMonthes, "Q");
                // FD to FI are indices 159 to 164, the six single links written just below.
                PageCurrentYear[iterator, 158] = string.Format(SumRangeFormula,"FD","FI");
                PageCurrentYear[iterator, 159] = string.Format(baseIndirectFrmlForMonthes, "T");
                PageCurrentYear[iterator, 160] = string.Format(baseIndirectFrmlForMonthes, "U");
                PageCurrentYear[iterator, 161] = string.Format(baseIndirectFrmlForMonthes, "V");
                PageCurrentYear[iterator, 162] = string.Format(baseIndirectFrmlForMonthes, "W");
                PageCurrentYear[iterator, 163] = string.Format(baseIndirectFrmlForMonthes, "X");
                PageCurrentYear[iterator, 164] = string.Format(baseIndirectFrmlForMonthes, "Y");
                // GJ, HF, IA and the other terms are the per-group SUM cells below (GJ is index
                // 191, HF 213, IA 234). QY, QZ and RV are the link cells that fall outside the SUM
                // ranges of their groups, and SR is the NH link at 511.
                PageCurrentYear[iterator, 165] =
                    "=INDIRECT(\"GJ\"&ROW())+INDIRECT(\"HF\"&ROW())+INDIRECT(\"IA\"&ROW())+INDIRECT(\"IV\"&ROW())+INDIRECT(\"JQ\"&ROW())+INDIRECT(\"KL\"&ROW())+INDIRECT(\"LG\"&ROW())+INDIRECT(\"MB\"&ROW())+INDIRECT(\"MW\"&ROW())+INDIRECT(\"NR\"&ROW())+INDIRECT(\"OM\"&ROW())+INDIRECT(\"PH\"&ROW())+INDIRECT(\"QC\"&ROW())+INDIRECT(\"QX\"&ROW())+INDIRECT(\"QY\"&ROW())+INDIRECT(\"QZ\"&ROW())+INDIRECT(\"RU\"&ROW())+INDIRECT(\"RV\"&ROW())+INDIRECT(\"SQ\"&ROW())+INDIRECT(\"SR\"&ROW())";
                // Source column numbers are shifted by 139 into this sheet. For example, source
                // column 27 is written to index 166. Each group of 20 links is followed by a SUM
                // over the same cells, given by their letters.
                var s = 139;
                // Source columns 27 to 51 land in indices 166 to 190, which is 25 cells.
                for (var day = 27; day <= 51; day++)
                {
                    PageCurrentYear[iterator, day + s] = string.Format(baseIndirectFrmlForMonthes, Help.GetColumnByNumber(day));
                }
                // FK to GI spans one-based columns 167 to 191, which are exactly indices 166 to
                // 190 filled by the loop above. Row iterator + 11 matches the offset used by the
                // other row formulas.
                PageCurrentYear[iterator, 191] = string.Format("=SUM(FK{0}:GI{0})", (iterator + 11));

                // A single link sits between the first two groups and is picked up through column
                // 165 instead of a group SUM.
                PageCurrentYear[iterator, 192] = string.Format(baseIndirectFrmlForMonthes, "BA");

                // Source columns 54 to 73 go to indices 193 to 212, and GL to HE in the SUM covers
                // exactly that range.
                for (var day = 54; day <= 73; day++)
                {
                    PageCurrentYear[iterator, day + s] = string.Format(baseIndirectFrmlForMonthes, Help.GetColumnByNumber(day));
                }

                PageCurrentYear[iterator, 213] = string.Format("=SUM(GL{0}:HE{0})", (iterator + 11));


                // Source columns 75 to 94 become indices 214 to 233, which HG to HZ covers.
                for (var day = 75; day <= 94; day++)
                {
                    PageCurrentYear[iterator, day + s] = string.Format(baseIndirectFrmlForMonthes, Help.GetColumnByNumber(day));
                }
                PageCurrentYear[iterator, 234] = string.Format("=SUM(HG{0}:HZ{0})", (iterator + 11));
                // From here each group of 20 links is followed by its SUM at the next index. For
                // example, 96 to 115 fill indices 235 to 254, and IB to IU sums them at 255.
                for (var day = 96; day <= 115; day++)
                {
                    PageCurrentYear[iterator, day + s] = string.Format(baseIndirectFrmlForMonthes, Help.GetColumnByNumber(day));
                }
                PageCurrentYear[iterator, 255] = string.Format("=SUM(IB{0}:IU{0})", (iterator + 11));
                // Indices 256 to 275 are summed by IW to JP at 276.
                for (var day = 117; day <= 136; day++)
                {
                    PageCurrentYear[iterator, day + s] = string.Format(baseIndirectFrmlForMonthes, Help.GetColumnByNumber(day));
                }
                PageCurrentYear[iterator, 276] = string.Format("=SUM(IW{0}:JP{0})", (iterator + 11));
                // Indices 277 to 296 are summed by JR to KK at 297.
                for (var day = 138; day <= 157; day++)
                {
                    PageCurrentYear[iterator, day + s] = string.Format(baseIndirectFrmlForMonthes, Help.GetColumnByNumber(day));
                }
                PageCurrentYear[iterator, 297] = string.Format("=SUM(JR{0}:KK{0})", (iterator + 11));
                // Indices 298 to 317 are summed by KM to LF at 318.
                for (var day = 159; day <= 178; day++)
                {
                    PageCurrentYear[iterator, day + s] = string.Format(baseIndirectFrmlForMonthes, Help.GetColumnByNumber(day));
                }
                PageCurrentYear[iterator, 318] = string.Format("=SUM(KM{0}:LF{0})", (iterator + 11));
                // Indices 319 to 338 are summed by LH to MA at 339.
                for (var day = 180; day <= 199; day++)
                {
                    PageCurrentYear[iterator, day + s] = string.Format(baseIndirectFrmlForMonthes, Help.GetColumnByNumber(day));
                }
                PageCurrentYear[iterator, 339] = string.Format("=SUM(LH{0}:MA{0})", (iterator + 11));

                // Indices 340 to 359 are summed by MC to MV at 360.
                for (var day = 201; day <= 220; day++)
                {
                    PageCurrentYear[iterator, day + s] = string.Format(baseIndirectFrmlForMonthes, Help.GetColumnByNumber(day));
                }
                PageCurrentYear[iterator, 360] = string.Format("=SUM(MC{0}:MV{0})", (iterator + 11));
                // Indices 361 to 380 are summed by MX to NQ at 381.
                for (var day = 222; day <= 241; day++)
                {
                    PageCurrentYear[iterator, day + s] = string.Format(baseIndirectFrmlForMonthes, Help.GetColumnByNumber(day));
                }
                PageCurrentYear[iterator, 381] = string.Format("=SUM(MX{0}:NQ{0})", (iterator + 11));
                // Indices 382 to 401 are summed by NS to OL at 402.
                for (var day = 243; day <= 262; day++)
                {
                    PageCurrentYear[iterator, day + s] = string.Format(baseIndirectFrmlForMonthes, Help.GetColumnByNumber(day));
                }
                PageCurrentYear[iterator, 402] = string.Format("=SUM(NS{0}:OL{0})", (iterator + 11));
                // Indices 403 to 422 are summed by ON to PG at 423.
                for (var day = 264; day <= 283; day++)
                {
                    PageCurrentYear[iterator, day + s] = string.Format(baseIndirectFrmlForMonthes, Help.GetColumnByNumber(day));
                }
                PageCurrentYear[iterator, 423] = string.Format("=SUM(ON{0}:PG{0})", (iterator + 11));
                // Indices 424 to 443 are summed by PI to QB at 444.
                for (var day = 285; day <= 304; day++)
                {
                    PageCurrentYear[iterator, day + s] = string.Format(baseIndirectFrmlForMonthes, Help.GetColumnByNumber(day));
                }
                PageCurrentYear[iterator, 444] = string.Format("=SUM(PI{0}:QB{0})", (iterator + 11));

                // Indices 445 to 464 are summed by QD to QW at 465.
                for (var day = 306; day <= 325; day++)
                {
                    PageCurrentYear[iterator, day + s] = string.Format(baseIndirectFrmlForMonthes, Help.GetColumnByNumber(day));
                }
                PageCurrentYear[iterator, 465] = string.Format("=SUM(QD{0}:QW{0})", (iterator + 11));
                // This group covers 22 source columns, and the next covers 21, unlike the 20 in
                // the other groups. The SUM ranges in columns 488 and 510 span only 20 cells each.
                for (var day = 327; day <= 348; day++)
                {
                    PageCurrentYear[iterator, day + s] = string.Format(baseIndirectFrmlForMonthes, Help.GetColumnByNumber(day));
                }
                // RA to RT covers indices 468 to 487. The two earlier links at 466 and 467 (QY and
                // QZ) are added separately in column 165.
                PageCurrentYear[iterator, 488] = string.Format("=SUM(RA{0}:RT{0})", (iterator + 11));

                // Source columns 350 to 370 fill indices 489 to 509. RW to SP at 510 sums 490 to
                // 509, and RV at 489 is added through column 165.
                for (var day = 350; day <= 370; day++)
                {
                    PageCurrentYear[iterator, day + s] = string.Format(baseIndirectFrmlForMonthes, Help.GetColumnByNumber(day));
                }
                PageCurrentYear[iterator, 510] = string.Format("=SUM(RW{0}:SP{0})", (iterator + 11));
                // Index 511 is column SR, one of the single cells that column 165 adds in
                // directly.
                PageCurrentYear[iterator, 511] = string.Format(baseIndirectFrmlForMonthes, "NH");
                // TN, UI and the following terms are the SUM cells of the groups below (TN is
                // index 533, UI 554). ZE is the last group total at 680, and ZF is the TV link at
                // 681.
                PageCurrentYear[iterator, 512] =
                    "=INDIRECT(\"TN\"&ROW())+INDIRECT(\"UI\"&ROW())+INDIRECT(\"VD\"&ROW())+INDIRECT(\"VY\"&ROW())+INDIRECT(\"WT\"&ROW())+INDIRECT(\"XO\"&ROW())+INDIRECT(\"YJ\"&ROW())+INDIRECT(\"ZE\"&ROW())+INDIRECT(\"ZF\"&ROW())";
                // Source columns 374 to 393 fill indices 513 to 532, which ST to TM sums at 533.
                for (var day = 374; day <= 393; day++)
                {
                    PageCurrentYear[iterator, day + s] = string.Format(baseIndirectFrmlForMonthes, Help.GetColumnByNumber(day));
                }

                PageCurrentYear[iterator, 533] = string.Format("=SUM(ST{0}:TM{0})", (iterator + 11));

                for (var day = 395; day <= 414; day++)
                {
                    PageCurrentYear[iterator, day + s] = string.Format(baseIndirectFrmlForMonthes, Help.GetColumnByNumber(day));
                }
                PageCurrentYear[iterator, 554] = string.Format("=SUM(TO{0}:UH{0})", (iterator + 11));

                for (var day = 416; day <= 435; day++)
                {
                    PageCurrentYear[iterator, day + s] = string.Format(baseIndirectFrmlForMonthes, Help.GetColumnByNumber(day));
                }
                PageCurrentYear[iterator, 575] = string.Format("=SUM(UJ{0}:VC{0})", (iterator + 11));

                for (var day = 437; day <= 456; day++)
                {
                    PageCurrentYear[iterator, day + s] = string.Format(baseIndirectFrmlForMonthes, Help.GetColumnByNumber(day));
                }
                PageCurrentYear[iterator, 596] = string.Format("=SUM(VE{0}:VX{0})", (iterator + 11));

                for (var day = 458; day <= 477; day++)
                {
                    PageCurrentYear[iterator, day + s] = string.Format(baseIndirectFrmlForMonthes, Help.GetColumnByNumber(day));
                }
                PageCurrentYear[iterator, 617] = string.Format("=SUM(VZ{0}:WS{0})", (iterator + 11));

                for (var day = 479; day <= 498; day++)
                {
                    PageCurrentYear[iterator, day + s] = string.Format(baseIndirectFrmlForMonthes, Help.GetColumnByNumber(day));
                }
                PageCurrentYear[iterator, 638] = string.Format("=SUM(WU{0}:XN{0})", (iterator + 11));

                for (var day = 500; day <= 519; day++)
                {
                    PageCurrentYear[iterator, day + s] = string.Format(baseIndirectFrmlForMonthes, Help.GetColumnByNumber(day));
                }
                PageCurrentYear[iterator, 659] = string.Format("=SUM(XP{0}:YI{0})", (iterator + 11));

                for (var day = 521; day <= 540; day++)
                {
                    PageCurrentYear[iterator, day + s] = string.Format(baseIndirectFrmlForMonthes, Help.GetColumnByNumber(day));
                }

                // YK to ZD sums indices 661 to 680, the last 20-link group.
                PageCurrentYear[iterator, 680] = string.Format("=SUM(YK{0}:ZD{0})", (iterator + 11));
                // The TV link at index 681 stands alone and is counted through ZF in column 512.
                PageCurrentYear[iterator, 681] = string.Format(baseIndirectFrmlForMonthes, "TV");

                // This short group covers source columns 543 to 547, that is indices 682 to 686,
                // which ZG to ZK sums at 687.
                for (var day = 543; day <= 547; day++)
                {
                    PageCurrentYear[iterator, day + s] = string.Format(baseIndirectFrmlForMonthes, Help.GetColumnByNumber(day));
                }
                PageCurrentYear[iterator, 687] = string.Format("=SUM(ZG{0}:ZK{0})", (iterator + 11));

                // Source columns 549 to 562 fill indices 688 to 701, summed by ZM to ZZ at 702.
                for (var day = 549; day <= 562; day++)
                {
                    PageCurrentYear[iterator, day + s] = string.Format(baseIndirectFrmlForMonthes, Help.GetColumnByNumber(day));
                }
                PageCurrentYear[iterator, 702] = string.Format("=SUM(ZM{0}:ZZ{0})", (iterator + 11));


                // Every monthly sheet links back to this row. The sheet's calendar month selects
                // its footage column (R for January) and its three time columns (BM for January).
                foreach (var month in _monthesCurYear)
                {
                    //4 - количество столбцов расположенных до справочников по 12 месяцам  
                    for (var d = 0; d <= 3; d++)
                    {
                        // Monthly columns 0 to 3 link to current-year columns A to D, the number,
                        // locality, cluster and well name.
                        month.Data[iterator, d] = string.Format(LinkFormulaForCurYClmn, Help.GetColumnByNumber(d + 1));
                    }

                    // Monthly columns 4 and 5 link to current-year columns 7 and 8, skipping
                    // column 6 of the current-year sheet.
                    for (var d = 4; d <= 5; d++)
                    {
                        // d + 3 maps monthly 4 to G and monthly 5 to H, which are current-year
                        // indices 6 and 7.
                        month.Data[iterator, d] = string.Format(LinkFormulaForCurYClmn, Help.GetColumnByNumber(d + 3));
                    }

                    // J, L, N and O are current-year indices 9, 11, 13 and 14, so the monthly
                    // sheet skips indices 10 and 12.
                    month.Data[iterator, 6] = string.Format(LinkFormulaForCurYClmn, "J");
                    month.Data[iterator, 7] = string.Format(LinkFormulaForCurYClmn, "L");
                    month.Data[iterator, 8] = string.Format(LinkFormulaForCurYClmn, "N");
                    month.Data[iterator, 9] = string.Format(LinkFormulaForCurYClmn, "O");

                    // The footage link moves one column per month, from R for January to AC for
                    // December, which are indices 17 to 28.
                    month.Data[iterator, 10] = string.Format(LinkFormulaForCurYClmn, Help.GetColumnByNumber(18 + (month.Time.Month - 1)));
                    //65 - начальный столбец (BM, считая с 1) + индекс месяца (0-11) * 3 (зафиксированный месяц, доля времени зафиксированного месяца, нпв зафиксированного месяца)
                    month.Data[iterator, 11] = string.Format(LinkFormulaForCurYClmn, Help.GetColumnByNumber(65 + (month.Time.Month - 1) * 3));
                    //65 - начальный столбец (BM, считая с 1) + индекс месяца (0-11) * 3 (зафиксированный месяц, доля времени зафиксированного месяца, нпв зафиксированного месяца) + 1 (доля времени зафиксированного месяца)
                    month.Data[iterator, 12] = string.Format(LinkFormulaForCurYClmn, Help.GetColumnByNumber(66 + (month.Time.Month - 1) * 3));
                    //65 - начальный столбец (BM, считая с 1) + индекс месяца (0-11) * 3 (зафиксированный месяц, доля времени зафиксированного месяца, нпв зафиксированного месяца) + 2 (нпв зафиксированного месяца)
                    month.Data[iterator, 13] = string.Format(LinkFormulaForCurYClmn, Help.GetColumnByNumber(67 + (month.Time.Month - 1) * 3));
                    // The design text is written at index LastYearCellsInRow, so that constant
                    // must stay below the monthly array's MonthesCellsInRow width.
                    month.Data[iterator, LastYearCellsInRow] = sppDesignText;

                    // Only the month number is compared, so the year of the SAP records decides
                    // which year each monthly sheet shows.
                    var wellSapCurM = wellSapsYear.Where(f => f.Month == month.Time.Month).ToArray();
                    // Each monthly sheet receives costs at offset 0 into its own Data array, on
                    // the same row index as the current-year sheet. Data has wells.Length + 1
                    // rows, so iterator must stay inside that range.
                    SetCosts(ctx, month.Data, wellSapCurM, costContractors, iterator, 0, false);
                }
            }
        }
    }
}
