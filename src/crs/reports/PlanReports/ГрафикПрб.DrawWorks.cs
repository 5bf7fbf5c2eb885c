/*
 * Draws one bar per well work onto a month-column Excel sheet row and returns which reference work
 * was drawn with which color setting. Month M maps to column M + 4, so January is column 5 and
 * December column 16. Each bar end is shifted inside its column by an offset from 0 to 114, scaled
 * to the day of the month. Colors come from GetWorkSetting, the label from GetTextForShape, and
 * the shape is drawn by ExcelDrawShape on the sheet that GetWorksheet returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using crs.Api;
using DrillProject.Data.Reference;
using DrillProject.Data.Setting;
using Crs.Db;

namespace crs.reports.PlanReports
{
    sealed partial class ГрафикПрб : CrsExcelReportBuilderBase
    {
        /// <summary>
        /// Needs a plan well or a fact well, and the plan well wins when both are given. A null
        /// wrks throws at Any. The result has one pair for each work with a RefWorkId, in input
        /// order, with duplicates kept.
        /// </summary>
        private Tuple<Guid, SettingWorkColor>[] DrawWorks(int sheetNum, PlanWellInfo.PlanWork[] wrks, int row, DateTime startPeriod, DateTime endPeriod, PlanWellInfo wellPlan = null, CRS_smb_well factWell = null)
        {
            var retVal = new List<Tuple<Guid, SettingWorkColor>>();

            // With neither source there is no color setting to look up, so nothing is drawn and an
            // empty array is returned.
            if ((wellPlan == null) && (factWell == null))
                return retVal.ToArray();

            if (wrks.Any())
            {        
                foreach (var w in wrks)
                {
                    var objColor = (wellPlan != null) ? GetWorkSetting(w, wellPlan) : GetWorkSetting(w, null, factWell);

                    // Works without a reference id are still drawn but add no entry to the result.
                    if (w.RefWorkId.HasValue)
                        retVal.Add(new Tuple<Guid, SettingWorkColor>(w.RefWorkId.Value, objColor));

                    var str = GetTextForShape(w, startPeriod, endPeriod, wellPlan, factWell);
                    var year = startPeriod.Year;
                    // A work that starts before the period is clipped to column 5; a March start
                    // inside the period gives 3 + 4 = column 7.
                    var monthBegin = (w.BeginDate >= startPeriod) ? w.BeginDate.Month + 4 : 5;                 
                    // A work running past the period or into a later year ends at column 16 (December)
                    // when the period crosses into a later year, otherwise at the period's end month.
                    var monthEnd = (w.EndDate < endPeriod && w.EndDate.Year <= startPeriod.Year) ? w.EndDate.Month + 4 : (endPeriod.Year > startPeriod.Year) ? 16 : endPeriod.Month + 4;
                    // The offset is the day's share of 114 units, truncated: 15 March gives 15 *
                    // 114 / 31 = 55.16, so 55. A start at or before the period start, or on the
                    // first of a month, gets 0, the column's left edge. Day counts use the
                    // period's year.
                    int daysBeginDate = (w.BeginDate > startPeriod && w.BeginDate != CrsWellsiteReportHelper.StartOfMonth(w.BeginDate)) ? Convert.ToInt32(Math.Truncate(w.BeginDate.Day * 114d / DateTime.DaysInMonth(year, w.BeginDate.Month))) : 0;
                    // The end offset is the column's right edge (114) when the period crosses a
                    // year, so the bar fills its last column.
                    int daysEndDate = (w.EndDate < endPeriod && w.EndDate.Year <= startPeriod.Year) ? Convert.ToInt32(Math.Truncate(w.EndDate.Day * 114d / DateTime.DaysInMonth(year, w.EndDate.Month))) : (endPeriod.Year > startPeriod.Year) ? 114 :
                        Convert.ToInt32(Math.Truncate(endPeriod.Day * 114d / DateTime.DaysInMonth(year, endPeriod.Month)));

                    if (w.RefWorkId.HasValue && w.RefWorkId.Value == RefWork.Освоение)
                        this.ExcelDrawShape(GetWorksheet(sheetNum), row, monthBegin, monthEnd, colBeginOffset: daysBeginDate, colEndOffset: daysEndDate, backColor: objColor.BackgroundColorArgb, borderColor: objColor.BorderColorArgb,
                            patternFill: (objColor.HatchStyle > 0) ? (int?)objColor.HatchStyle : null, patternColor: (objColor.HatchStyle > 0) ? (int?)objColor.ForegroundColorArgb : null, str: str, fontColor: objColor.TextColorArgb);
                    else
                        this.ExcelDrawShape(GetWorksheet(sheetNum), row, monthBegin, monthEnd, colBeginOffset: daysBeginDate, colEndOffset: daysEndDate, backColor: objColor.BackgroundColorArgb, borderColor: objColor.BorderColorArgb,
                            patternFill: (objColor.HatchStyle > 0) ? (int?)objColor.HatchStyle : null, patternColor: (objColor.HatchStyle > 0) ? (int?)objColor.ForegroundColorArgb : null, str: str, fontColor: objColor.TextColorArgb);
                }
            }

            return retVal.ToArray();
        }

        /// <summary>
        /// These caches are static, so every instance of the report builder shares them for the
        /// life of the process.
        /// </summary>
        private static Dictionary<Guid, CRS_ref_work> _refWorkDictionary = new Dictionary<Guid, CRS_ref_work>();
        private static Dictionary<Guid, CRS_ref_well_kind> _refWellKindPlan = new Dictionary<Guid, CRS_ref_well_kind>();
        private static Dictionary<Guid, CRS_ref_formation> _refFormationDictionary = new Dictionary<Guid, CRS_ref_formation>();
        private static Dictionary<Guid, string> _refWellKindWsByWell = new Dictionary<Guid, string>();
        private static Dictionary<Guid, Guid> _refWellCategoryWsByWell = new Dictionary<Guid, Guid>();
        private static Dictionary<Guid, Guid?> _ws40WellDictionary = new Dictionary<Guid, Guid?>();
    }
}
