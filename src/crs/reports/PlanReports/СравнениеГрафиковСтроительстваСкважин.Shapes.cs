/*
 * Draws the bars and the legend of a yearly well construction schedule comparison on Excel
 * worksheets. For each work, GetWorkSetting picks a colour setting from the work type and the
 * well's attributes. GetTextForShape builds the bar's optional label from the graphic parameters
 * for that work type. DrawShape then places the bar across the month columns of the year being
 * drawn. DrawLegendSquare writes one row per colour setting, with a sample square and a text
 * description. The methods read reference dictionaries and settings kept in fields of the partial
 * class.
 */
#region usings

using System;
using System.Collections.Generic;
using System.Linq;
using Crs.Db;
using crs.model;
using crs.Api;
using crs.Helpers;
using crs.model.Reports;
using DrillProject.Common.Helper;
using DrillProject.Data.Reference;
using DrillProject.Data.Setting;

#endregion

namespace crs.reports.PlanReports
{
    internal sealed partial class СравнениеГрафиковСтроительстваСкважин : CrsExcelReportBuilderBase
    {




        private void DrawLegendSquare(int sheetNum, List<Tuple<Guid, SettingWorkColor>> legend, int rowFrom)
        {
            // Prepares rows from the row at rowFrom before any entry is filled, passing
            // legend.Count + 3, which is three more than the number of entries.
            CopyExcelRows(GetWorksheet(sheetNum), rowFrom, rowFrom, legend.Count + 3);

            foreach (var legItem in legend)
            {
                // The sample square spans columns 2 to 3 of the current row. The hatch pattern and
                // its colour are passed only when HatchStyle is positive; otherwise null is passed
                // for both.
                ExcelDrawShape(GetWorksheet(sheetNum), rowFrom, 2, 3,
                    borderColor: legItem.Item2.BorderColorArgb,
                    backColor: legItem.Item2.BackgroundColorArgb,
                    patternFill: (legItem.Item2.HatchStyle > 0 ? (int?)legItem.Item2.HatchStyle : null),
                    patternColor: (legItem.Item2.HatchStyle > 0 ? (int?)legItem.Item2.ForegroundColorArgb : null));
                // An unknown work id gives an empty base text instead of a lookup failure.
                var str = _refWorkDictionary.ContainsKey(legItem.Item1) ? _refWorkDictionary[legItem.Item1].value : "";
                // The distance is appended only for Передвижка with a positive Movement; for
                // example, Movement 5 adds " 5, м".
                if (legItem.Item1 == RefWork.Передвижка)
                {
                    if (legItem.Item2.Movement.HasValue)
                    {
                        if ((legItem.Item2.Movement.Value > 0))
                        {
                            str += " " + legItem.Item2.Movement.Value + ", м";
                        }
                    }
                }
                if (legItem.Item2.WellKindId.HasValue)
                {
                    str += _refWellKindDictionary.ContainsKey(legItem.Item2.WellKindId.Value) ? " " + _refWellKindDictionary[legItem.Item2.WellKindId.Value].value : "";
                }

                if (legItem.Item2.FormationId.HasValue)
                {
                    str += _refFormationDictionary.ContainsKey(legItem.Item2.FormationId.Value) ? " " + _refFormationDictionary[legItem.Item2.FormationId.Value].value : "";
                }

                // With both offsets the text reads as a range, for example 100 and 200 give " 100
                // - 200 м."; with only one offset, just that value is shown before " м.".
                if (legItem.Item2.OffsetFrom.HasValue)
                {
                    str += " " + legItem.Item2.OffsetFrom.Value;
                }
                if (legItem.Item2.OffsetTo.HasValue)
                {
                    if (legItem.Item2.OffsetFrom.HasValue)
                    {
                        str += " - " + legItem.Item2.OffsetTo.Value;
                    }
                    else
                    {
                        str += " " + legItem.Item2.OffsetTo.Value ;
                    }
                }

                if (legItem.Item2.OffsetFrom.HasValue || legItem.Item2.OffsetTo.HasValue)
                {
                    str += " м.";
                }
                SetExcelValue(GetWorksheet(sheetNum), 3, rowFrom, str);
                // Each legend entry takes exactly one row, starting at rowFrom.
                rowFrom++;
            }
        }





        /// <summary>
        /// Returns null when the work has no type or no graphic parameters for it. Otherwise it
        /// concatenates the enabled parts onto a null start, which C# treats as empty. If no flag
        /// is set, null is returned.
        /// </summary>
        private string GetTextForShape(PlanWellInfo.PlanWork wrk, WellInfo well, int year)
        {
            int monthStart;
            int monthEnd;

            string result = null;
            if (wrk.RefWorkId == null)
            {
                return null;
            }
            if (!_settingGraphicParam.ContainsKey(wrk.RefWorkId.Value))
            {
                return null;
            }
            SettingGraphicParam set = _settingGraphicParam[wrk.RefWorkId.Value];

            if (set == null)
            {
                return null;
            }

            if (set.Penetration.HasValue)
            {
                if (set.Penetration.Value)
                {
                    if (wrk.RefWorkId != null && wrk.RefWorkId == RefWork.Бурение)
                    {
                        // Clips the work to the requested year. For example, a work from November
                        // of the previous year to March gives months 1 to 3, whose effective
                        // penetration is then summed.
                        monthStart = wrk.BeginDate.Year < year ? 1 : wrk.BeginDate.Month;
                        monthEnd = wrk.EndDate.Year > year ? 12 : wrk.EndDate.Month;

                        var curPeriod = well.MonthData().Where(f => f.Year == year && f.Month >= monthStart && f.Month <= monthEnd).ToArray();
                        double sumPeriodPenetration = curPeriod.Sum(f => f.GetEffectivePenetration());
                        result += sumPeriodPenetration.ToString() + " ";
                    }
                }
            }

            if (set.Duration.HasValue)
            {
                if ((set.Duration.Value))
                {
                    // Uses full timestamps, so 36 hours gives 1.5 days, rounded to two decimals.
                    var curWorkDuration = Math.Round(((wrk.EndDate - wrk.BeginDate).TotalDays), 2);
                    result += curWorkDuration.ToString() + "сут ";
                }
            }

            if (set.NumberWell.HasValue)
            {
                if ((set.NumberWell.Value))
                {
                    result += " №" + well.WellName;
                }
            }
            return result;
        }

        private void DrawShape(int sheetNum, PlanWellInfo.PlanWork wrk, int row, int curYear, SettingWorkColor settings, string drawText = null)
        {
            // The offset inside the month cell scales the day to 221.5 units per month. Day 15 of
            // a 30-day month gives 110.75, and the int cast makes it 110. A date outside curYear
            // gets offset 0.
            var colBeginOffset = wrk.BeginDate.Year == curYear ? (int)Math.Round(((double)wrk.BeginDate.Day * 221.5) / DateTime.DaysInMonth(wrk.BeginDate.Year, wrk.BeginDate.Month), 2) : 0;
            var colEndOffset = wrk.EndDate.Year == curYear ? (int)Math.Round(((double)wrk.EndDate.Day * 221.5) / DateTime.DaysInMonth(wrk.EndDate.Year, wrk.EndDate.Month), 2) : 0;
            // Month m maps to column 9 + m, so January to December fall in columns 10 to 21. A
            // start before the year clamps to column 10, and an end after the year goes to column
            // 22.
            ExcelDrawShape(GetWorksheet(sheetNum), row, wrk.BeginDate.Year != curYear ? 10 : (9 + wrk.BeginDate.Month),
                wrk.EndDate.Year != curYear ? 22 : (9 + wrk.EndDate.Month),
                colBeginOffset: colBeginOffset, colEndOffset: colEndOffset,
                backColor: settings.BackgroundColorArgb, borderColor: settings.BorderColorArgb, patternFill: (settings.HatchStyle > 0 ? (int?)settings.HatchStyle : null),
                patternColor: (settings.HatchStyle > 0 ? (int?)settings.ForegroundColorArgb : null), str: drawText, fontColor: settings.TextColorArgb);
        }


        /// <summary>
        /// The well is cast to WellInfo for the offset, pilot and GRP values, so it must be a
        /// WellInfo instance. Movement is passed only for Передвижка works, and a work with no type
        /// gets SettingWorkColor.Default.
        /// </summary>
        private SettingWorkColor GetWorkSetting(PlanWellInfo.PlanWork work, PlanWellInfo well)
        {
            if (work.RefWorkId.HasValue)
                return WorkColorHelper.GetColor(_settingsWorkColors, work.RefWorkId.Value, work.RefWorkId == RefWork.Передвижка ? work.Movement : null,
                        well.DpWellKind, well.DpWellCategory, ((WellInfo)well).OffsetActual, well.DpIsGasWell, ((WellInfo)well).PilotCount > 0, ((WellInfo)well).GrpCount > 0, well.IdGeoTarget);
            return SettingWorkColor.Default;
        }
    }
}
