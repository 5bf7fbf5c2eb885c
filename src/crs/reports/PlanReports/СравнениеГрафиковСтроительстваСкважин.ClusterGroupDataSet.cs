/*
 * Writes one cluster's block of a yearly well construction schedule sheet. The header row gets
 * summary cells, each group gets label rows plus contractor, rig and brigade cells, and a shape is
 * drawn for each work that begins or ends in the report year. Wells are grouped by SmbDzoId or, in
 * drill-company mode, by drilling company, and template rows are copied so each group gets its own
 * rows. The caller passes the block's first row by reference and gets it back advanced past the
 * block, along with one (work type id, color setting) pair per drawn shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using crs.model.Reports;
using crs.Api;
using NLog;
using DrillProject.Data.Reference;
using DrillProject.Data.Setting;
using DrillProject.Data;
using LinqToDB.Common;
using LinqToDB.Data;
using Newtonsoft.Json;
using static crs.Api.ReportData;

namespace crs.reports.PlanReports
{
    internal sealed partial class СравнениеГрафиковСтроительстваСкважин:CrsExcelReportBuilderBase
    {
        /// <summary>
        /// Returns a pair for every shape drawn, so a work type appears once per work, not once per
        /// type. With n groups, currentRowOnSheet ends at start + 4n in the full view and start + 1
        /// + 3n in forecast view. For n = 1, both give start + 4; with no wells it ends at start +
        /// 1.
        /// </summary>
        private List<System.Tuple<Guid, SettingWorkColor>> ClusterGroupDataSet(PlanWellInfo[] wells, int sheetNum, int curYear
            , DrillPlanReportArgs.VisibleWorksEnum visibleWorks, DrillPlanReportArgs.GroupModeEnum groupMode
            , ref int currentRowOnSheet)
        {
            var retVal = new List<System.Tuple<Guid, SettingWorkColor>>();
            // Works without a work type are dropped here and in the per-group list, so they never
            // affect dates, counts or shapes.
            var workList = wells.SelectMany(f => f.Works.Select(g => new { well = f, work = g })).Where(f=>f.work.RefWorkId!=null).ToArray();
            string clusterName = wells.Select(f => f.LocalityName).FirstOrDefault(f => !string.IsNullOrEmpty(f)) ?? "";
            SetExcelValue(GetWorksheet(sheetNum), $"B{currentRowOnSheet}", clusterName);
            if (wells.Any())
            {
                // Takes the first non-empty cluster name of any well, or a placeholder text.
                SetExcelValue(GetWorksheet(sheetNum), "D" + currentRowOnSheet.ToString(), wells.Where(f => !string.IsNullOrEmpty(f.ClusterName)).Select(f => f.ClusterName).FirstOrDefault() ?? "(нет информации)");
            }
            //Показываем кол-во скважин
            SetExcelValue(GetWorksheet(sheetNum), "E" + currentRowOnSheet.ToString(), wells.Length.ToString());
            //Фактически пробурено за год
            SetExcelValue(GetWorksheet(sheetNum), "F" + currentRowOnSheet.ToString(), wells.Count(f => f.DrillEnd.HasValue && f.DrillEnd.Value.Year == curYear && f.DrillEnd.Value > new DateTime(curYear, 01, 01, 0, 0, 0)).ToString());
            //Информация об объекте строительства
            if (workList.Any())
            {
                //Начало строительства
                var minDate = workList.Min(f => f.work.BeginDate);
                // G and H on the header row span the earliest begin and latest end over all typed
                // works of all wells in the cluster.
                SetExcelValue(GetWorksheet(sheetNum), "G" + currentRowOnSheet.ToString(), minDate);
                var maxDate = workList.Max(f => f.work.EndDate);
                SetExcelValue(GetWorksheet(sheetNum), "H" + currentRowOnSheet.ToString(), maxDate);
                //Сколько скважин в бурении за год
                SetExcelValue(GetWorksheet(sheetNum), $"W{currentRowOnSheet}", wells.Count(f => f.DrillBegin.HasValue
                 && f.DrillBegin.Value.Year <= curYear
                 && (!f.DrillEnd.HasValue || ((f.DrillEnd.Value.Year >= curYear) && f.DrillEnd.Value > new DateTime(curYear, 01, 01, 0, 0, 0)))));
            }
            //Сколько передвижек за год
            SetExcelValue(GetWorksheet(sheetNum),$"W{currentRowOnSheet+1}",
                workList.Count(f => (f.work.RefWorkId == RefWork.Передвижка || f.work.RefWorkId == RefWork.Стаскивание) && (f.work.BeginDate.Year == curYear))
                );
            //Количество ГРП
            SetExcelValue(GetWorksheet(sheetNum), $"W{currentRowOnSheet + 2}", wells.Sum(f=> f.GrpCount));
            //Увеличиваем для группировки
            int showRows = 3;
            // groupRow is the number of sheet rows per group, and showRows is the launch row's
            // offset from the group's drilling row.
            int groupRow = 4;
            if (visibleWorks == DrillPlanReportArgs.VisibleWorksEnum.ForecastWorks)
            {
                showRows = 1;
                groupRow = 3;
            }
            // Default grouping keeps groups in the order their keys first appear among the wells.
            var groups = wells.GroupBy(f => f.SmbDzoId.ToString()).ToArray();
            if (groupMode == DrillPlanReportArgs.GroupModeEnum.ByDrillCompany)
            {
                groups = wells.GroupBy(f => f.DrillCompanyName)
                    .OrderBy(f => f.SelectMany(g => g.Works).Min(g => g.BeginDate)).ToArray();
            }
            // Full view: each group has four rows labelled in column I. For example, 3 groups copy
            // (3-1)*4 = 8 rows and label rows start..start+3, start+4..start+7 and
            // start+8..start+11.
            if (groupRow == 4)
            {
                if (groups.Length > 1)
                {
                    CopyExcelRows(GetWorksheet(sheetNum), currentRowOnSheet + 3, currentRowOnSheet + 3, (groups.Length - 1) * 4);
                }
                for (int i = 0; i < groups.Length; i++)
                {
                    SetExcelValues(GetWorksheet(sheetNum), $"I{currentRowOnSheet + i * 4}:I{currentRowOnSheet + i * 4 + 3}"
                        , new object[,] { { "бурение" }, { "осв.с ГРП" }, { "обустройство" }, { "запуск скв" } });
                }
            }
            else
            {
                if (groups.Length > 1)
                {
                    // In forecast mode each extra group needs groupRow rows. The first group
                    // takes one row more, as its info rows start below the header row. For
                    // example, 3 groups copy (3-1)*3 = 6 rows.
                    CopyExcelRows(GetWorksheet(sheetNum), currentRowOnSheet + 3, currentRowOnSheet + 3, (groups.Length - 1) * groupRow);
                }
                for (int i = 0; i < groups.Length; i++)
                {
                    // From the second group on, labels start one row lower to match the forecast
                    // row shift below. For example, with groups at start, the second group's
                    // labels fill start+4..start+6.
                    SetExcelValues(GetWorksheet(sheetNum), $"I{currentRowOnSheet + i * groupRow + (i > 0 ? 1 : 0)}:I{currentRowOnSheet + i * groupRow + (i > 0 ? 1 : 0) + 2}"
                        , new object[,] { { "бурение" }, { "запуск скв" }, { null } });
                }
            }

            // True only while the first group is handled; it marks the one-row shift between its
            // info rows and its shape rows.
            bool writtenClusterName = true;
            // Info rows are written one row below the current row, so the first group's
            // contractor, rig and brigade cells do not overwrite the header row's summary cells.
            currentRowOnSheet += 1;
            foreach (var g in groups)
            {
                var works = g.SelectMany(f => f.Works.Select(h => new { work = h, well = f }))
                  .Where(f => f.work.RefWorkId != null)
                  .OrderBy(f => f.work.BeginDate).ToArray();
                // Keeps only works that begin or end in the report year; a work that starts before
                // the year and ends after it is not drawn.
                var worksWaitCost = works.Where(f => f.work.BeginDate.Year == curYear || f.work.EndDate.Year == curYear).OrderBy(f => f.work.BeginDate).ToArray();
                if (visibleWorks == DrillPlanReportArgs.VisibleWorksEnum.ForecastWorks)
                {
                    worksWaitCost = worksWaitCost.Where(f => RefWork.DrillingWorks.Contains(f.work.RefWorkId.Value)).OrderBy(f => f.work.BeginDate).ToArray();
                }
                #region Информация о группе работ
                // Group-level dates are written only when the cluster has several groups, since
                // with one group they would repeat the header row's G and H.
                if (works.Any() && groups.Length > 1)
                {
                    //Если групп больше одной, то вывести даты по группе
                    SetExcelValues(GetWorksheet(sheetNum), $"G{currentRowOnSheet}:H{currentRowOnSheet}"
                        , new object[,] {
                            { works.Min(f => f.work.BeginDate).ToString("dd.MM.yyyy")
                                , works.Max(f => f.work.EndDate).ToString("dd.MM.yyyy")
                            }
                        });
                }

                // Union keeps the first sequence's items first, so a contractor of this year's
                // drilling works wins over a well's drilling company. The fallback draws on all
                // the cluster's wells, not only this group's, and the cell may stay empty.
                SetExcelValues(GetWorksheet(sheetNum), $"D{currentRowOnSheet}:E{currentRowOnSheet}"
                    , new object[,] {
                        { "Подрядчик"
                            , worksWaitCost.Where(f=>f.work.RefWorkId==RefWork.Бурение && f.work.ContractorName!=null)
                                .Select(f=>f.work.ContractorName).Union(wells.Where(f=>!string.IsNullOrEmpty(f.DrillCompanyName)).Select(f=>f.DrillCompanyName)).Distinct().FirstOrDefault()
                        }
                    });
                // Prefers a rig name from this year's rig works, then any well's rig; no
                // placeholder is written here.
                SetExcelValues(GetWorksheet(sheetNum), $"D{currentRowOnSheet + 1}:E{currentRowOnSheet + 1}"
                    , new object[,] {
                        { "БУ"
                            , worksWaitCost.Where(g=> RefWork.RigWorks.Contains(g.work.RefWorkId.Value)).Select(f=>f.work.RigName)
                                .Union(wells.Where(f=>!string.IsNullOrEmpty(f.DrillRig)).Select(f=>f.DrillRig)).FirstOrDefault()
                        }
                    });
                SetExcelValues(GetWorksheet(sheetNum), $"D{currentRowOnSheet + 2}:E{currentRowOnSheet + 2}"
                    , new object[,] {
                        { "бур. бригада"
                            , worksWaitCost.Where(f=>f.work.RefWorkId==RefWork.Бурение && !string.IsNullOrEmpty(f.work.BrigadeName)).Select(f=>f.work.BrigadeName)
                            .Union(wells.Where(f=>!string.IsNullOrEmpty(f.DrillBrigade)).Select(f=>f.DrillBrigade)).FirstOrDefault()??"(нет информации)"
                        }
                    });
                // Moves the first group back to the header row, so its drilling shapes share the
                // row with its "бурение" label. For example, start R gives info rows R+1..R+3 but
                // a drilling row of R.
                currentRowOnSheet -= writtenClusterName ? 1 : 0;
                #endregion
                #region Вывод работ на объекте строительства
                //Сначала бурение
                foreach (var w in worksWaitCost.Where(f=>RefWork.DrillingWorks.Contains(f.work.RefWorkId.Value) && f.work.RefWorkId != RefWork.ВводЭксплуатацию))
                {
                    // Each shape gets its color setting from the work and its well, and the same
                    // setting is recorded in the returned list.
                    var settingWorkColor = GetWorkSetting(w.work, w.well);
                    DrawShape(sheetNum, w.work, currentRowOnSheet, curYear
                    , settingWorkColor, GetTextForShape(w.work, w.well, curYear));
                    if (w.work.RefWorkId != null) retVal.Add(new System.Tuple<Guid, SettingWorkColor>(w.work.RefWorkId.Value, settingWorkColor));
                }
                //потом освоение
                foreach (var w in worksWaitCost.Where(f => f.work.RefWorkId == RefWork.Освоение))
                {
                    var settingWorkColor = GetWorkSetting(w.work, w.well);
                    // Освоение and обустройство are drawn one and two rows below the drilling row;
                    // these rows are labelled only in the full view.
                    DrawShape(sheetNum, w.work, currentRowOnSheet + 1, curYear
                    , settingWorkColor, GetTextForShape(w.work, w.well, curYear));
                    if (w.work.RefWorkId != null) retVal.Add(new System.Tuple<Guid, SettingWorkColor>(w.work.RefWorkId.Value, settingWorkColor));
                }
                //потом обустройство
                foreach (var w in worksWaitCost.Where(f => f.work.RefWorkId == RefWork.Обустройство))
                {
                    var settingWorkColor = GetWorkSetting(w.work, w.well);
                    DrawShape(sheetNum, w.work, currentRowOnSheet + 2, curYear
                    , settingWorkColor, GetTextForShape(w.work, w.well, curYear));
                    if (w.work.RefWorkId != null) retVal.Add(new System.Tuple<Guid, SettingWorkColor>(w.work.RefWorkId.Value, settingWorkColor));
                }
                //потом запуск
                foreach (var w in worksWaitCost.Where(f => f.work.RefWorkId == RefWork.ВводЭксплуатацию || f.work.RefWorkId == RefWork.ВНР))
                {
                    var settingWorkColor = GetWorkSetting(w.work, w.well);
                    // The launch row lies 3 rows below drilling in the full view and 1 row below
                    // in forecast view, matching the "запуск скв" label.
                    DrawShape(sheetNum, w.work, currentRowOnSheet + showRows, curYear
                    , settingWorkColor, GetTextForShape(w.work, w.well, curYear));
                    if (w.work.RefWorkId != null) retVal.Add(new System.Tuple<Guid, SettingWorkColor>(w.work.RefWorkId.Value,settingWorkColor));
                }
                #endregion
                // In the full view this alone moves to the next group's first row. For example,
                // start R gives groups at R, R+4 and R+8.
                currentRowOnSheet += groupRow;
                // In forecast mode a group fills only 3 rows, and the header shift takes one of
                // the first group's, so one extra row is added to keep the next group or pad below
                // its info rows.
                if((visibleWorks== DrillPlanReportArgs.VisibleWorksEnum.ForecastWorks) && writtenClusterName)
                {
                    currentRowOnSheet += 1;
                }
                // Later groups start directly on their own drilling row, so they get no shift back
                // and no extra row.
                writtenClusterName = false;
            }
            // The caller now holds both the list of drawn work types with their colors and the row
            // after this cluster's block.
            return retVal;
        }
    }
}
