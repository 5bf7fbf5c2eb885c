/*
 * Draws coloured bars for planned well works on an Excel sheet, placing each by month column and
 * day offset within the chosen year, and adds an optional caption and a legend of colour settings.
 * GetWorkSetting picks a work's SettingWorkColor from the well's attributes, GetTextForShape
 * builds the caption from the graphic parameters stored for that work type, and DrawShape places
 * the bar. DrawLegendSquare draws a swatch and label for each distinct setting. Labels come from
 * dictionaries of work types, well kinds, formations and graphic parameters that the class holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DrillProject.Data.Reference;
using Crs.Db;
using crs.Helpers;
using crs.Api;
using DrillProject.Common.Helper;
using DrillProject.Data.Setting;
using static crs.Api.PlanWellInfo;

namespace crs.reports.PlanReports
{
    internal sealed partial class ГрафСтрваСкважинЭб : CrsExcelReportBuilderBase
    {

        /// <summary>
        /// Отрисовать легенду
        /// </summary>
        /// <param name="sheetNum">Лист</param>
        /// <param name="legend">Справочник работ</param>
        /// <param name="rowFrom">Отрисовать с</param>
        private void DrawLegendSquare(int sheetNum, List<Tuple<Guid, SettingWorkColor>> legend, int rowFrom)
        {
            // Duplicate legend entries are removed first so that each colour setting gets one row,
            // and the row count copied below matches the rows actually drawn.
            legend = legend.Distinct().ToList();
            // The row at rowFrom is copied so that there are enough formatted rows for every entry
            // plus three more.
            CopyExcelRows(GetWorksheet(sheetNum), rowFrom, rowFrom, legend.Count + 3);
            foreach (var item in legend)
            {
                // A hatch pattern and its colour are passed only when HatchStyle is positive;
                // otherwise the swatch has a plain fill.
                ExcelDrawShape(GetWorksheet(sheetNum), rowFrom, 2, 3, borderColor: item.Item2.BorderColorArgb,
                    backColor: item.Item2.BackgroundColorArgb, patternFill: item.Item2.HatchStyle > 0 ? (int?)item.Item2.HatchStyle : null, patternColor: item.Item2.HatchStyle > 0 ? (int?)item.Item2.ForegroundColorArgb : null);
                // A work id missing from the dictionary gives an empty base label, and the
                // qualifiers below are still appended to it.
                var text = (_refWorkDictionary.ContainsKey(item.Item1) ? _refWorkDictionary[item.Item1].value : "");

                // The movement distance is added only for movement works and only when it is
                // positive.
                if (item.Item1 == RefWork.Передвижка)
                    if (item.Item2.Movement.HasValue)
                        if (item.Item2.Movement.Value > 0)
                            text += " " + item.Item2.Movement.Value + ", м";

                if (item.Item2.WellKindId.HasValue)
                    text += (_refWellKindDictionary.ContainsKey(item.Item2.WellKindId.Value) ? " " + _refWellKindDictionary[item.Item2.WellKindId.Value].value : "");
                if (item.Item2.FormationId.HasValue)
                    text += (_refFormationDictionary.ContainsKey(item.Item2.FormationId.Value) ? " " + _refFormationDictionary[item.Item2.FormationId.Value].value : "");

                // Offsets form a range suffix: From 100 and To 200 give " 100 - 200 м.", To 200
                // alone gives " 200 м.", and no offsets add nothing.
                if (item.Item2.OffsetFrom.HasValue)
                    text += " " + item.Item2.OffsetFrom.Value;
                if (item.Item2.OffsetTo.HasValue)
                    if (item.Item2.OffsetFrom.HasValue)
                        text += " - " + item.Item2.OffsetTo.Value;
                    else
                        text += " " + item.Item2.OffsetTo.Value;
                if (item.Item2.OffsetFrom.HasValue || item.Item2.OffsetTo.HasValue)
                    text += " м.";
                SetExcelValue(GetWorksheet(sheetNum), 3, rowFrom, text);
                // Each entry takes the next row down, starting from the first row the caller
                // passed in.
                rowFrom++;
            }
        }

        /// <summary>
        /// Returns null when the work has no type or no graphic parameters, or when every caption
        /// option is off. Otherwise it joins the enabled parts; appending to a null string starts
        /// the caption from that part.
        /// </summary>
        private string GetTextForShape(PlanWork wrk, WellInfo well, int year)
        {
            int monthStart;
            int monthEnd;
            string result = null;

            if (!wrk.RefWorkId.HasValue)
                return null;

            if (!_settingGraphicParam.ContainsKey(wrk.RefWorkId.Value))
                return null;

            SettingGraphicParam selected = _settingGraphicParam[wrk.RefWorkId.Value];

            if (selected == null)
                return null;

            if (selected.Penetration.HasValue)
            {
                if (selected.Penetration.Value)
                {
                    if (wrk.RefWorkId.HasValue && wrk.RefWorkId == RefWork.Бурение)
                    {
                        // Months are clamped to the report year. A drilling work from 2022-11 to
                        // 2024-02 covers months 1 to 12 of 2023.
                        monthStart = wrk.BeginDate.Year < year ? 1 : wrk.BeginDate.Month;
                        monthEnd = wrk.EndDate.Year > year ? 12 : wrk.EndDate.Month;
                        var v = well.MonthData().Where(f => f.Year == year && f.Month >= monthStart && f.Month <= monthEnd).ToArray()
                            .Sum(f => f.GetEffectivePenetration());
                        result += v + "м ";
                    }
                }
            }
            if (selected.Duration.HasValue)
            {
                if (selected.Duration.Value)
                {
                    // Uses the full time span, so 10 days 12 hours gives 10.5.
                    var v = Math.Round((wrk.EndDate - wrk.BeginDate).TotalDays, 2);
                    result += v + "сут ";
                }
            }
            if (selected.NumberWell.HasValue)
            {
                if (selected.NumberWell.Value)
                {
                    result += " №" + well.WellName;
                }
            }
            return result;
        }

        private SettingWorkColor GetWorkSetting(PlanWork work, PlanWellInfo well)
        {
            // The movement value is passed only for movement works; a work with no type gets the
            // default setting.
            if (work.RefWorkId != null)
                return
                    WorkColorHelper.GetColor(_settingsWorkColors,
                        work.RefWorkId.Value, work.RefWorkId == RefWork.Передвижка ? work.Movement : null,
                        well.DpWellKind, well.DpWellCategory, well.OffsetActual,
                        well.DpIsGasWell, well.PilotCount > 0, well.GrpCount > 0, well.IdGeoTarget, false);
            return SettingWorkColor.Default;
        }

        private void DrawShape(int sheetNum, PlanWork wrk, int row, int curYear, SettingWorkColor settings,
            string drawText = null)
        {
            int colOffset = 8;

            // Scales the start day within its month to 0–221.5 and then truncates: day 16 of a
            // 30-day month gives 15*221.5/30 = 110.75, which becomes 110. A work that starts in
            // another year gets offset 0.
            int colBeginOffset = wrk.BeginDate.Year == curYear ? (int) Math.Round(((wrk.BeginDate.Day - 1)*221.5)/DateTime.DaysInMonth(wrk.BeginDate.Year, wrk.BeginDate.Month), 2) : 0;
            int colEndOffset = wrk.EndDate.Year == curYear ? (int) Math.Round(((wrk.EndDate.Day - 1)*221.5)/DateTime.DaysInMonth(wrk.EndDate.Year, wrk.EndDate.Month), 2) : 0;

            // Month m of curYear maps to column 8+m, so January is 9 and December is 20. A start
            // in another year uses column 9, and an end in another year uses column 21.
            ExcelDrawShape(GetWorksheet(sheetNum), row, 
                wrk.BeginDate.Year != curYear ? 9 : colOffset + wrk.BeginDate.Month,
                wrk.EndDate.Year != curYear ? 21 : colOffset + wrk.EndDate.Month, colBeginOffset: colBeginOffset, colEndOffset: colEndOffset,
                backColor: settings.BackgroundColorArgb, borderColor: settings.BorderColorArgb, 
                patternFill: settings.HatchStyle > 0 ? (int?)settings.HatchStyle : null, 
                patternColor: settings.HatchStyle > 0 ? (int?)settings.ForegroundColorArgb : null,
                str: drawText, fontColor: settings.TextColorArgb);
        }
    }
}
