/*
 * Draws a legend of coloured work shapes on an Excel sheet, and builds the label text and colour
 * setting for one work's shape on a plan or fact well. The legend method places up to three
 * entries per two-row band, copying the template band first, and returns the row after the legend.
 * The label method reads the graphic settings for the work type and sums footage from monthly plan
 * data or daily fact records. The setting method takes its attributes from the plan well when
 * given, otherwise from the fact well. All three read lookup dictionaries held by the class.
 */
using System;
using System.Collections.Generic;
using DrillProject.Common.Helper;
using System.Linq;
using Crs.Db;
using crs.Api;
using crs.Helpers;
using crs.model.Reports;
using DrillProject.Common;
using DrillProject.Data.Reference;
using DrillProject.Data.Setting;
using ReferenceData = DrillProject.Data.Reference;

namespace crs.reports.PlanReports
{
    internal sealed partial class ГрафикПрб : CrsExcelReportBuilderBase
    {


        #region Рисование легенды

        private int DrawLegendSquare(int sheetNum, List<Tuple<Guid, SettingWorkColor>> legend, int rowFrom)
        {
            // Duplicates are removed by Tuple equality, which compares both items with their own
            // Equals.
            legend = legend.Distinct().ToList();
            // An empty legend draws nothing and still advances the row by three.
            if (!legend.Any())
                return rowFrom + 3;

            // This is the number of two-row bands, rounded up from Count / 3. For example, 7
            // entries give 2 + 1 = 3 bands, so the template band is copied twice below itself.
            int columns = legend.Count / 3 + (legend.Count % 3 > 0 ? 1 : 0);
            if (columns > 1)
                CopyExcelRows(GetWorksheet(sheetNum), rowFrom, rowFrom + 1, columns - 1);

            // Shapes and texts go on the second row of each band.
            rowFrom++;

            var i = 0;
            foreach (var sObj in legend)
            {
                // Entry i of a band fills columns 2+7i to 3+7i, and its text lands in column 3+7i.
                // A hatch pattern and its colour are passed only when HatchStyle is positive.
                ExcelDrawShape(GetWorksheet(sheetNum), rowFrom, colBegin: 2 + i * 7, colEnd: 3 + i * 7,
                    borderColor: sObj.Item2.BorderColorArgb, backColor: sObj.Item2.BackgroundColorArgb,
                    patternFill: sObj.Item2.HatchStyle > 0 ? sObj.Item2.HatchStyle : (int?)null, patternColor: sObj.Item2.HatchStyle > 0 ? sObj.Item2.ForegroundColorArgb : (int?)null);

                // A work type missing from the dictionary leaves the text empty but still draws
                // the shape.
                var txt = _refWorkDictionary.ContainsKey(sObj.Item1) ? _refWorkDictionary[sObj.Item1].value : "";
                if (sObj.Item1 == ReferenceData.RefWork.Передвижка)
                {
                    if (sObj.Item2.Movement.HasValue)
                    {
                        // Only a positive movement is appended. For example, 50 adds " 50, м".
                        if (sObj.Item2.Movement.Value > 0)
                            txt += " " + sObj.Item2.Movement.Value + ", м";
                    }                    
                }

                if (sObj.Item2.WellKindId.HasValue)
                    txt += _refWellKindPlan.ContainsKey(sObj.Item2.WellKindId.Value)
                        ? " " + _refWellKindPlan[sObj.Item2.WellKindId.Value].value
                        : "";

                if (sObj.Item2.FormationId.HasValue)
                    txt += _refFormationDictionary.ContainsKey(sObj.Item2.FormationId.Value)
                        ? " " + _refFormationDictionary[sObj.Item2.FormationId.Value].value
                        : "";

                // Offsets form a range: From 100 and To 200 give " 100 - 200 м.", while only To
                // 200 gives " 200 м.".
                if (sObj.Item2.OffsetFrom.HasValue)
                    txt += " " + sObj.Item2.OffsetFrom.Value;
                if (sObj.Item2.OffsetTo.HasValue)
                {
                    if (sObj.Item2.OffsetFrom.HasValue)
                        txt += " - " + sObj.Item2.OffsetTo.Value;
                    else txt += " " + sObj.Item2.OffsetTo.Value;
                }
				if (sObj.Item2.OffsetFrom.HasValue || sObj.Item2.OffsetTo.HasValue)
					txt += " м.";
				
                SetExcelValue(GetWorksheet(sheetNum), 3 + (i * 7), rowFrom, txt);

                // After the third entry the column index resets and the next band starts two rows
                // down.
                if (i == 2)
                {
                    i = 0;
                    rowFrom += 2;
                }
                else i++;
            }
            // A partly filled last band still takes two rows. For example, with 4 entries the loop
            // ends with i = 1, so the row after that band is returned.
            return (i == 0 ? rowFrom : rowFrom + 2);
        }

        #endregion

        private string GetTextForShape(PlanWellInfo.PlanWork wrk, DateTime startPeriod, DateTime endPeriod, WellInfo planWell = null, CRS_smb_well factWell = null)
        {
            // Returns null when there is no work type, no well, or no graphic setting for the
            // type.
            if (!wrk.RefWorkId.HasValue || (planWell == null && factWell == null) ||
                !_settingGraphicParam.ContainsKey(wrk.RefWorkId.Value))
                return null;

            SettingGraphicParam cur = _settingGraphicParam[wrk.RefWorkId.Value];
            if (cur == null)
                return null;

            string result = null;
            if (cur.Penetration == true)
            {
                if (wrk.RefWorkId == ReferenceData.RefWork.Бурение)
                {
                    // Plan footage is summed by month within the start period's year only, clipped
                    // to the work's dates and the period, whose end is exclusive: its last month is
                    // that of the day before.
                    int year = startPeriod.Year;
                    double penetration = 0;
                    if (planWell != null)
                    {
                        penetration = planWell.MonthData().Where(
                                f => f.Year == year &&
                                     f.Month >= (
                                         wrk.BeginDate < startPeriod ? startPeriod.Month : wrk.BeginDate.Month) &&
                                     (f.Month <= (wrk.EndDate < endPeriod ? wrk.EndDate.Month : endPeriod.AddDays(-1).Month)))
                            .Sum(f => WellInfoCalculator.GetEffectivePenetration(f));
                    }

                    // When both wells are given, the fact sum replaces the plan sum. Fact days are
                    // kept from startPeriod inclusive to endPeriod exclusive.
                    if (factWell != null)
                        penetration = _factWorks.Where(f => f.uidSmbGtm == factWell.uidSmbGtm &&
                                                            new DateTime(f.year, f.month, f.day) >= startPeriod &&
                                                            new DateTime(f.year, f.month, f.day) < endPeriod)
                            .Sum(f => f.penetration);

                    // Appending to a null string yields just the appended text, so result needs no
                    // initial value.
                    result += penetration + "м ";
                }
            }


            if (cur.Duration == true)
            {
                // Starts at the work's own begin date, unclipped, and ends at the earlier of its
                // end and endPeriod. For example, a begin of the 1st 00:00 and an end of the 3rd
                // 12:00 give 2.5.
                double totalDays = Math.Round(
                    ((wrk.EndDate > endPeriod ? endPeriod : wrk.EndDate) - wrk.BeginDate).TotalDays, 2);
                result += totalDays + "сут ";
            }

            // Uses the fact well's name when present, otherwise the plan well's.
            if (cur.NumberWell == true)
                result += " №" + (factWell != null ? factWell.wellName : planWell.WellName);

            if (cur.Datetime == true)
                result += " " + wrk.BeginDate.ToString("dd.MM.yyyy") + "-" + wrk.EndDate.ToString("dd.MM.yyyy");

            // Stays null if no setting flag applies.
            return result;
        }

        private SettingWorkColor GetWorkSetting(PlanWellInfo.PlanWork work, PlanWellInfo planWell = null, CRS_smb_well factWell = null)
        {
            // A work without a type gets the default colour.
            if (!work.RefWorkId.HasValue)
                return SettingWorkColor.Default;

            // The plan well wins when both are given. Movement only affects colour selection for
            // movement work.
            if (planWell != null)
                return WorkColorHelper.GetColor(_settingsWorkColors, work.RefWorkId.Value,
                    work.RefWorkId == ReferenceData.RefWork.Передвижка ? work.Movement : null,
                    planWell.DpWellKind, planWell.DpWellCategory, planWell.OffsetActual, planWell.DpIsGasWell, planWell.PilotCount > 0, planWell.GrpCount > 0, planWell.IdGeoTarget);
            // Kind and category are looked up by uidSmbGtm, falling back to Guid.Empty. The gas
            // flag is true when categoryType is 2.
            if (factWell != null)
                return WorkColorHelper.GetColor(_settingsWorkColors, work.RefWorkId.Value,
                    work.RefWorkId == ReferenceData.RefWork.Передвижка ? work.Movement : null,
                    _ws40WellDictionary.ContainsKey(factWell.uidSmbGtm) ? _ws40WellDictionary[factWell.uidSmbGtm] : Guid.Empty,
                    _refWellCategoryWsByWell.ContainsKey(factWell.uidSmbGtm) ? _refWellCategoryWsByWell[factWell.uidSmbGtm] : Guid.Empty,
                    factWell.offsetActual, factWell.categoryType == 2, factWell.pilotCount > 0, factWell.grpCount > 0, factWell.uidGeoTarget);

            return SettingWorkColor.Default;
        }
    }
}
