/*
 * Fills the second worksheet with one row per planned well, starting at sheet row 6. The wells are
 * first sorted by the grouping label, cluster and well name. Enough template rows are then copied.
 * The loop re-sorts by cluster and drilling start; because LINQ ordering is stable, the earlier
 * order only breaks ties. For each well it writes the grouping columns, the rig and parameter
 * text, status, kind and category, penetration metrics and work-phase dates and durations. When
 * the well has already started, fact data from the actual-well, SMB, pump and casing lookups
 * replaces plan values.
 */
using System;
using System.Drawing;
using System.Linq;
using DrillProject.Data.Reference;
using crs.Api;
using static crs.Api.ReportData;
using Crs.Db;
using crs.Helpers;
using LinqToDB;
using LinqToDB.Common;

namespace crs.reports.PlanReports
{
    sealed partial class ОперативныйГрафикБуренияСкважин : CrsExcelReportBuilderBase
    {
        void SetDataCycleSheet(PlanWellInfo[] planData, DrillPlanItem dzo, int planMonth, DrillPlanReportArgs.GroupModeEnumSecond groupBy)
        {
            // First data row of the template sheet; every later row is written at pos and pos is
            // advanced once per well.
            var pos = 6;

            planData = planData.OrderBy(f => groupBy == DrillPlanReportArgs.GroupModeEnumSecond.ByLocality ? f.LocalityName : f.DrillCompanyName + " " + f.DrillBrigade).ThenBy(f => f.ClusterName).ThenBy(f => f.WellName).ToArray();

            // Nothing is copied for up to two wells; with five wells the row at pos is copied with
            // a count of 3.
            if (planData.Length > 2)
                CopyExcelRows(GetWorksheet(2), pos, pos, planData.Length - 2);

            // row is the well's sequence number inside its locality-plus-cluster group, and
            // prevloc holds the previous well's group key.
            var row = 1;
            var prevloc = "";

            foreach (var row1 in (planData).OrderBy(f => f.ClusterName).ThenBy(f => f.DrillBegin).ToArray())
            {
                CRS_smb_well factWell = null;
                if (row1.ActualSmbWellId != null && _actualWellsInfo.ContainsKey((Guid)row1.ActualSmbWellId))
                    factWell = _actualWellsInfo[(Guid) row1.ActualSmbWellId];

                // The key is LocalityName concatenated with ClusterName, so the counter restarts
                // at 1 whenever either part changes between consecutive wells.
                if (prevloc == "" || prevloc != row1.LocalityName + row1.ClusterName)
                {
                    prevloc = row1.LocalityName + row1.ClusterName;
                    row = 1;
                }

                // The grouping label is the locality or, otherwise, the drilling company plus
                // brigade; null or empty falls back to "(нет информации)".
                var locName = groupBy == DrillPlanReportArgs.GroupModeEnumSecond.ByLocality ? row1.LocalityName : row1.DrillCompanyName + " " + row1.DrillBrigade;
                SetExcelValue(GetWorksheet(2), "B" + pos, string.IsNullOrEmpty(locName) ? "(нет информации)" : locName);
                SetExcelValue(GetWorksheet(2), "C" + pos, row1.ClusterName);
                // Column D shows the dimension not used for grouping; the ?? fallback applies only
                // to DrillCompanyName, so a null LocalityName is written as is.
                SetExcelValue(GetWorksheet(2), "D" + pos, groupBy != DrillPlanReportArgs.GroupModeEnumSecond.ByLocality ? row1.LocalityName : row1.DrillCompanyName ?? "(нет информации)");
                
                {
                    var wellParams = "";
                    // The fact branch runs only if a fact well was found and drilling began in or
                    // before planMonth of the plan year: with planMonth 5, a start in month 5
                    // qualifies and a start in month 6 takes the plan branch.
                    if (factWell != null && row1.DrillBegin is DateTime && (((DateTime)row1.DrillBegin).Year < dzo.PlanYear || (((DateTime)row1.DrillBegin).Year == dzo.PlanYear && ((DateTime)row1.DrillBegin).Month <= planMonth)))
                    {
                        var n_svo = "/НЕТ";
                        if (factWell != null)
                        {
                            // wellParams becomes the fact rig, then "/ДА" if the SMB record has
                            // useSVP true, otherwise "/НЕТ", then "/" and the first non-empty pump
                            // entry for that well if one exists.
                            wellParams = factWell.drillRig;
                            var wellFact = _smbWellData.FirstOrDefault(f => factWell.uidSmbGtm == f.uidSmbGtm);
                            if (wellFact != null && wellFact.useSVP == true)
                                n_svo = "/ДА";
                            
                            var pump = _pumps.FirstOrDefault(f => factWell.uidSmbGtm == f.Item1 && !string.IsNullOrEmpty(f.Item2));
                            if (pump != null)
                                wellParams = wellParams + n_svo + "/" + pump.Item2;
                            else
                                wellParams += n_svo;

                            //диаметр эксплуатационой колонны
                            if (_explCasingDiam.ContainsKey(factWell.uidSmbGtm) && _explCasingDiam[factWell.uidSmbGtm].casingDiameterActual != null)
                                SetExcelValue(GetWorksheet(2), "P" + pos, _explCasingDiam[factWell.uidSmbGtm].casingDiameterActual * 1000);
                        }
                    }
                    else
                    {
                        // wellParams is still empty here, so this branch always takes the plan
                        // DrillRig, also when a fact well exists but drilling starts later.
                        if (string.IsNullOrEmpty(wellParams))
                            wellParams += row1.DrillRig;

                        //ДИАМЕТР:
                        if (row1.ДиамЭксплКолонны != null)
                            SetExcelValue(GetWorksheet(2), "P" + pos, row1.ДиамЭксплКолонны * 1000);
                    }

                    SetExcelValue(GetWorksheet(2), "E" + pos, wellParams);

                    //АВТОНОМКА:
                    var n_auton = "НЕТ";
                    // AutonomyOnPower is nullable; null is treated the same as false and writes
                    // "НЕТ".
                    if (row1.AutonomyOnPower == true)
                        n_auton = "ДА";

                    SetExcelValue(GetWorksheet(2), "F" + pos, n_auton);

                    SetExcelValue(GetWorksheet(2), "G" + pos, row);
                }


                var works = row1.Works.ToArray();

                SetExcelValue(GetWorksheet(2), "H" + pos, row1.WellName);
                // The fact offset takes precedence; the plan offset is used when there is no fact
                // well or its offset is null.
                var offset = factWell?.offsetActual ?? row1.OffsetActual;
                //OFFSET:
                var offsetText = "";
                if (offset != null)
                {
                    // Bands: offset ≤ 0 gives no suffix, 0–800 exclusive gives "менее", above 800
                    // gives "более", and exactly 800 falls through to " с отходом 800м".
                    if (offset <= 0)
                        offsetText = "";
                    else if (offset > 0 && offset < 800)
                        offsetText = " с отходом менее 800м";
                    else if(offset > 800)
                        offsetText = " с отходом более 800м";
                    else
                        offsetText = " с отходом 800м";
                }
                

                //СТАТУС:
                if (row1.DrillBegin is DateTime && (((DateTime) row1.DrillBegin).Year > dzo.PlanYear || (((DateTime) row1.DrillBegin).Year == dzo.PlanYear && ((DateTime) row1.DrillBegin).Month > planMonth)))
                {
                    //КАТЕГОРИЯ:
                    if (row1.DpWellCategory != null)
                    {
                        // This branch handles wells whose drilling starts after the plan month;
                        // kind and category come from the reference dictionaries, and an unknown
                        // id leaves the cell empty.
                        if (_refWellCategoryDictionary.ContainsKey(row1.DpWellCategory.Value))
                            SetExcelValue(GetWorksheet(2), "J" + pos, _refWellCategoryDictionary[(Guid)row1.DpWellCategory].value);
                    }

                    //ВИД:
                    if (row1.DpWellKind != null)
                    {
                        if (_refWellKindDictionary.ContainsKey(row1.DpWellKind.Value))
                            SetExcelValue(GetWorksheet(2), "I" + pos, _refWellKindDictionary[(Guid)row1.DpWellKind].value + offsetText);
                    }


                    // Future rows are set in underline and italic across G to AE and marked as
                    // planned with "БП" in column O.
                    SetCellStyle(GetWorksheet(2), $"G{pos}:AE{pos}", fontStyle: new[] { FontStyle.Underline, FontStyle.Italic });
                    SetExcelValue(GetWorksheet(2), "K" + pos, "Запланирована");
                    SetExcelValue(GetWorksheet(2), "O" + pos, "БП");


                }
                else
                {
                    // Started wells, and wells with no DrillBegin, are marked "В работе" and take
                    // kind and category through helper formatting.
                    SetExcelValue(GetWorksheet(2), "K" + pos, "В работе");
                    SetExcelValue(GetWorksheet(2), "I" + pos, GetWellCodeTypeDescription(row1.DpWellKind, false) + offsetText);

                    SetExcelValue(GetWorksheet(2), "J" + pos, CrsHelper.GetEnumDisplayName(row1.WellCategory, false));
                }

                var monthData = row1.MonthData().ToArray();
                {
                    // bldays sums effective penetration across all months, and drillDays converts
                    // the summed DrillingDuration seconds to days.
                    var bldays = monthData.Sum(f => f.GetEffectivePenetration());
                    var drillDays = monthData.Sum(f => f.DrillingDuration) / 86400.0;
                    SetExcelValue(GetWorksheet(2), "L" + pos, bldays);

                    //Мех скорость:
                    SetExcelValue(GetWorksheet(2), "M" + pos, drillDays > 0 ? bldays / drillDays * 30d : 0d);

                    // Example: penetration 3000 over 10 drilling days gives M = 3000/10*30 = 9000
                    // and N = 10/3000*1000 ≈ 3.33; a zero divisor writes 0.
                    SetExcelValue(GetWorksheet(2), "N" + pos, bldays > 0 ? (drillDays / bldays) * 1000d : 0d);

                    //ГРП/МГРП:
                    SetExcelValue(GetWorksheet(2), "Q" + pos, row1.GrpCount > 0 ? row1.GrpCount == 1 ? "ГРП" : "МГРП" : "");

                    //МОНТАЖ:
                    SetExcelValue(GetWorksheet(2), "R" + pos, row1.VmrBegin);
                    // The mounting duration is rounded to one decimal, while the drilling,
                    // exploration and VNR spans below are written unrounded.
                    if (row1.VmrBegin != null && row1.VmrEnd != null)
                        SetExcelValue(GetWorksheet(2), "S" + pos, Math.Round(((DateTime)row1.VmrEnd - (DateTime)row1.VmrBegin).TotalDays, 1));

                    SetExcelValue(GetWorksheet(2), "T" + pos, row1.DrillBegin);
                    SetExcelValue(GetWorksheet(2), "U" + pos, row1.DrillEnd);

                    if (row1.DrillEnd != null && row1.DrillBegin != null)
                        SetExcelValue(GetWorksheet(2), "V" + pos, ((DateTime)row1.DrillEnd - (DateTime)row1.DrillBegin).TotalDays);

                    // ИССЛ РАБОТЫ:
                    SetExcelValue(GetWorksheet(2), "W" + pos, row1.ExplorationBegin);
                    SetExcelValue(GetWorksheet(2), "X" + pos, row1.ExplorationEnd);

                    if (row1.ExplorationEnd != null && row1.ExplorationBegin != null)
                        SetExcelValue(GetWorksheet(2), "Y" + pos, ((DateTime)row1.ExplorationEnd - (DateTime)row1.ExplorationBegin).TotalDays);

                    // ВНР
                    SetExcelValue(GetWorksheet(2), "Z" + pos, row1.VnrBegin);
                    SetExcelValue(GetWorksheet(2), "AA" + pos, row1.VnrEnd);
                    if (row1.VnrEnd != null && row1.VnrBegin != null)
                        SetExcelValue(GetWorksheet(2), "AB" + pos, ((DateTime)row1.VnrEnd - (DateTime)row1.VnrBegin).TotalDays);
                }
                
                //ДЕМОНТАЖ:
                var demont = works.Where(f => f.RefWorkId == RefWork.Демонтаж).ToArray();
                if (demont.Any())
                {
                    // The dismantling span runs from the earliest begin to the latest end across
                    // all dismantling works, so gaps between works are included.
                    SetExcelValue(GetWorksheet(2), "AC" + pos, (demont.Max(f => f.EndDate) - demont.Min(f => f.BeginDate)).TotalDays);
                    SetExcelValue(GetWorksheet(2), "AD" + pos, demont.Min(f => f.BeginDate));
                }

                // pos moves to the next sheet row for every well, while row only numbers wells
                // within the current group.
                pos++;
                row++;
            }
        }
    }
}
