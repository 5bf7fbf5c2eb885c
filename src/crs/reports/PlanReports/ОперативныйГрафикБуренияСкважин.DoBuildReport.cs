/*
 * Builds an Excel report of a drilling plan's well schedule and its construction cycle, filling a
 * workbook template through the base builder's sheet helpers. It loads the single requested drill
 * plan and its planned wells, and applies optional well-part and cluster filters from JSON
 * arguments. When the fact option is on, it also collects wells of the latest approved year
 * assignment plus actual well data, and overwrites planned wells' contractor, category and GRP
 * count with actual values. It reads reference tables into fields that the sheet-filling methods
 * share, then fills the header cells and the chart, cycle and optional fourth sheets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crs.Db;
using crs.Api;
using static crs.Api.ReportData;
using crs.DrillPlan;
using crs.Helpers;
using crs.model.Reports;
using DrillProject.Chart;
using DrillProject.Common;
using DrillProject.Data.Reference;
using DrillProject.Data.Setting;
using LinqToDB;
using Newtonsoft.Json;

namespace crs.reports.PlanReports
{
    internal sealed partial class ОперативныйГрафикБуренияСкважин : CrsExcelReportBuilderBase
    {
        /// <summary>
        /// Expects objects to yield exactly one plan id. stages.Args may hold a JSON
        /// DrillPlanReportArgs with grouping, fact and filter settings. Any failure inside is
        /// logged and swallowed, so the caller gets a workbook filled up to the failing step.
        /// </summary>
        protected override void DoBuildReport(CrsContext ctx, dynamic workbook, DateTime startDateInclusive, DateTime finalDateExclusive, IQueryable<Guid> objects,
            Guid objectsType, ReportBuilderArg stages)
        {
            TraceInformation("DoBuildReport ОперативныйГрафикБуренияСкважин");
            var t = new DrillPlanReportArgs
            {
                CompareWithPlan = Guid.NewGuid(),
                GroupMode = DrillPlanReportArgs.GroupModeEnum.ОуСвНгдТн,
                GroupModeSec = DrillPlanReportArgs.GroupModeEnumSecond.Подготовчаястадия,
                VisibleWorks = DrillPlanReportArgs.VisibleWorksEnum.Permitted,
                WithFact = true,
                Years = new[] { 1, 2, 3 }
            };
            JsonConvert.DeserializeObject<DrillPlanReportArgs>(JsonConvert.SerializeObject(t));
            try
            {
                // Each progress message goes to the log, is flushed at once and is echoed to the
                // trace.
                CrsHelper.WriteEntry(Log, "ОперативныйГрафикБуренияСкважин Формирование данных - Last");
                CrsHelper.FlushLog();
                TraceInformation("DoBuildReport ОперативныйГрафикБуренияСкважин Формирование данных");
                // Single throws when the query yields no id or more than one; the outer catch then
                // logs the error and the report stays unfilled.
                var reportObjects = objects.Single();
                var drillPlan = CrsPlanHelperEx.GetDrillPlan(Identity, reportObjects);
                // A null plan means the identity cannot see the requested object. The method
                // returns after a trace message, with nothing written to the workbook.
                if (drillPlan is null)
                {
                    TraceInformation("Отсутствует доступ к объектам!"
                                 + "\n "
                                 + "Обратитесь к администратору!");

                    return;
                }

                var dzo = drillPlan;
                TraceInformation("ОперативныйГрафикБуренияСкважин drillPlan = " + reportObjects);
                DrillPlanReportArgs reportArgsB = null;
                // Without arguments every setting falls back to its default: first-stage grouping,
                // fact data on and no well filters.
                if (stages.Args != null)
                {
                    reportArgsB = JsonConvert.DeserializeObject<DrillPlanReportArgs>(stages.Args);
                }

                var levelSec = reportArgsB?.GroupModeSec ?? DrillPlanReportArgs.GroupModeEnumSecond.Подготовчаястадия;

                // Kept in a field so later steps and the sheet-filling methods follow the same
                // fact mode.
                _withFact = reportArgsB?.WithFact ?? true;
                var gtmRequest = reportArgsB?.WellParts;
                var clusterRequest = reportArgsB?.Clusters;
                // Grouping by field relabels the column headers on all three sheets before any
                // data is written.
                if (levelSec == DrillPlanReportArgs.GroupModeEnumSecond.Месторождение)
                {
                    SetExcelValue(GetWorksheet(1), "B14", "Подр.");
                    SetExcelValue(GetWorksheet(1), "E14", "Месторождение");


                    SetExcelValue(GetWorksheet(2), "B3", "Подрядчик");
                    SetExcelValue(GetWorksheet(2), "D3", "Месторождение");

                    SetExcelValue(GetWorksheet(3), "B4", "Подр.");
                    SetExcelValue(GetWorksheet(3), "E4", "Месторождение");
                }

                // Maps the plan type to a month cutoff that limits which fact wells replace
                // planned data below. For example, a YearAssignment gives 12 and FiveYears gives
                // 1. Any type not listed gives 0, so every well that starts drilling in the plan
                // year counts as too late.
                var month = drillPlan.PlanTypeId == DrillPlanType.SmbAnnualQuarter ||
                            drillPlan.PlanTypeId == DrillPlanType.YearAssignment
                    ? 12
                    : drillPlan.PlanTypeId == DrillPlanType.SmbPrevYearQ4Assignment
                        ? 11
                        : drillPlan.PlanTypeId == DrillPlanType.SmbPrevYearQ3Assignment
                            ? 10
                            : drillPlan.PlanTypeId == DrillPlanType.SmbPrevYearQ2Assignment
                                ? 9
                                : drillPlan.PlanTypeId == DrillPlanType.SmbPrevYearQ1Assignment
                                    ? 8
                                    : drillPlan.PlanTypeId == DrillPlanType.SmbMonthMonth
                                        ? 7
                                        : drillPlan.PlanTypeId == DrillPlanType.FromGtmOfficeMonth
                                            ? 6
                                            : drillPlan.PlanTypeId == DrillPlanType.MonthQuarter
                                                ? 5
                                                : drillPlan.PlanTypeId == DrillPlanType.QuarterQuarter
                                                    ? 4
                                                    : drillPlan.PlanTypeId == DrillPlanType.QuarterYear
                                                        ? 3
                                                        : drillPlan.PlanTypeId == DrillPlanType.YearNextPeriod
                                                            ? 2
                                                            : drillPlan.PlanTypeId == DrillPlanType.FiveYears
                                                                ? 1
                                                                : 0;

                // B1, C1 and E1 are referenced by the title formulas written later when fact mode
                // is off.
                SetExcelValue(GetWorksheet(1), "B1", dzo.PlanYear);
                SetExcelValue(GetWorksheet(1), "C1", dzo.DzoShortName);
                SetExcelValue(GetWorksheet(1), "D1", DateTime.Now);

                string user;
                // The user lookup runs in its own context, which is disposed before the report
                // continues.
                using (var udpSys = CrsDataHelper.CreateUdpsysContext())
                {
                    // Matches the login name to a user record and takes its person field, or null
                    // when no user matches.
                    user = udpSys.udp_Users.Where(u => Identity.Name == u.name)
                        .Select(u => u.person).FirstOrDefault();
                }

                CrsHelper.WriteEntry(Log, "DoBuildReport ОперативныйГрафикБуренияСкважин данные сформированы, построение");
                CrsHelper.FlushLog();
                TraceInformation("DoBuildReport ОперативныйГрафикБуренияСкважин данные сформированы, построение");

                var dt2 = DateTime.Now;


                SetExcelValue(GetWorksheet(1), "E1", dt2.ToString("dd.MM.yy"));
                SetExcelValue(GetWorksheet(1), "F1", dt2.ToString("HH:mm:ss"));
                // Falls back to the login name when no person is found or it is empty. A leading
                // space is prepended to the text.
                SetExcelValue(GetWorksheet(1), "G1", (" " + (string.IsNullOrEmpty(user) ? Identity.Name : user)));

                // Only planned wells with at least one work are kept; wells without works never
                // reach any sheet.
                var wellPlanData = CrsDataHelper.GetPlannedWellInfos(ctx, Identity, null,
                    null, null, null, null, null, reportObjects).Where(f => f.Works.Any()).ToArray();
                TraceInformation("applyFilter?");
                // The well-part and cluster filters are combined as a union of two lists, not an
                // intersection. A well that matches both is added only once.
                if (gtmRequest != null && gtmRequest.Any() ||
                    clusterRequest != null && clusterRequest.Any())
                {
                    var filter = new List<PlanWellInfo>();
                    if (gtmRequest != null && gtmRequest.Any())
                    {
                        filter.AddRange(wellPlanData.Where(w => gtmRequest.Contains(w.SmbGtmId)));
                    }

                    if (clusterRequest != null && clusterRequest.Any())
                    {
                        // ToArray evaluates the whole condition against the list as it stood after
                        // the well-part step, before any cluster match is appended to it.
                        filter.AddRange(wellPlanData.Where(w => clusterRequest.Contains(w.SmbClusterId) && !filter.Contains(w)).ToArray());
                    }
                    TraceInformation(
                        "ОперативныйГрафикБуренияСкважин ЭБ applyFilter, wellsCount = " +
                        filter.Count().ToString());

                    // After filtering, wellPlanData holds only the union, so every later step sees
                    // the reduced set.
                    wellPlanData = filter.ToArray();
                }

                // An empty plan is only logged; the sheets are still built from the empty array.
                if (wellPlanData.Any())
                {
                    TraceInformation(
                        string.Format("Есть скважины плана {0}!",
                                wellPlanData.Count()));
                }
                else
                {
                    CrsHelper.WriteEntry(Log,
                        "Нет скважин плана!");
                    CrsHelper.FlushLog();
                    TraceInformation("Нет скважин плана!");
                }

                // Empty defaults for the case without fact data. An empty factWellsIds makes every
                // later query filtered by it return nothing.
                PlanWellInfo[] wellTechData = { };

                var factWellsIds = new Guid[] { };

                // Well-part ids drive the pump query below and are widened with the actual well
                // ids in fact mode.
                var allGtmIds = wellPlanData.Select(f => f.SmbGtmId).ToArray();
                if (this._withFact)
                {
                    TraceInformation("_withFact");
                    // Keeps every plan that is not an assignment, plus assignments of the year
                    // type, with the most recently approved first.
                    var dps = CrsPlanHelperEx.GetDrillPlans(Identity).Where(a =>
                        a.Kind != DrillPlanKind.Assignment ||
                        a.Kind == DrillPlanKind.Assignment &&
                        a.PlanTypeId == DrillPlanType.YearAssignment).OrderByDescending(f => f.HeadApprovalDate);

                    // Wells of the newest matching plan, restricted to approved year assignments,
                    // feed SetDataBp and the chart sheet. If no plan matches, the array stays
                    // empty.
                    wellTechData = dps.Any()
                        ? CrsDataHelper.GetPlannedWellInfos(ctx, Identity, null,
                            null, null, DrillPlanType.YearAssignment, DrillPlanStatus.Approved, null,
                            dps.First().PlanId)
                        : new PlanWellInfo[] { };
                    // Only planned wells linked to an actual well contribute; duplicates are
                    // dropped so each actual well is queried once.
                    factWellsIds = wellPlanData.Where(f => f.ActualSmbWellId.HasValue)
                        .Select(f => f.ActualSmbWellId.Value).Distinct().ToArray();
                    allGtmIds = allGtmIds.Union(factWellsIds).Distinct().ToArray();
                    TraceInformation("_withFact _ end");
                }


                // Starts empty, so the chart sheet gets no signatures if the reference read fails.
                var ps = new SettingReportSignature[0];
                TraceInformation("Справочники. Инициализация.");
                // A failure reading these references is only traced and the build goes on. The
                // signatures stay empty, and any of the two dictionaries not yet assigned keeps
                // whatever value the field already held.
                try
                {
                    using (var ctx1 = CrsDataHelper.CreateWellsiteContext(null))
                    {
                        TraceInformation("Справочники. Экземпляр создан.");
                        // Rows with a null hid get an all-zero id. Distinct keeps one row per id
                        // before ToDictionary, which would otherwise throw on a repeated key.
                        _refPositionDictionary =
                            (from p in ctx1.CRS_ref_position
                                select new RefPosition()
                                {
                                    Id = p.hid ?? System.Guid.Empty,
                                    Name = p.value,
                                }).Distinct(f => f.Id)
                            .ToDictionary(f => f.Id, f => f);
                        TraceInformation("Справочники. RefPosition.");

                        // Nullable color and flag columns default to 0 or false, so every setting
                        // has concrete values.
                        _settingsWorkColors = (from f in ctx1.CRS_ui_work_settings
                                select new SettingWorkColor()
                                {
                                    WorkId = f.uidWork,
                                    Movement = f.movement,
                                    WellKindId = f.uidWellKind,
                                    WellCategoryId = f.uidWellCategory,
                                    OffsetFrom = f.offsetFrom,
                                    OffsetTo = f.offsetTo,
                                    HasGas = f.hasGas,
                                    HasPilot = f.hasPilot,
                                    HasHydrofracturing = f.hasHydrofracturing,
                                    FormationId = f.uidFormation,
                                    IdGeoTarget = f.uidGeoTarget ?? 0,
                                    TextColorArgb = f.textColorARGB ?? 0,
                                    IsBase = f.isBase ?? false,
                                    HatchStyle = f.hatchStyle ?? 0,
                                    ForegroundColorArgb = f.foregroundColorARGB ?? 0,
                                    BorderColorArgb = f.borderColorARGB ?? 0,
                                    BackgroundColorArgb = f.backgroundColorARGB ?? 0,
                                })
                            .ToList();
                        TraceInformation("Справочники. SettingWorkColor.");

                        // Horizontal alignment maps 1 to Left and 2 to Right; null or any other
                        // value gives Center. Vertical maps 1 to Top; null or any other value
                        // gives Bottom. Only rows owned by the plan's company are kept, and a
                        // PlanDzoId that is not a Guid makes Parse throw into the catch below.
                        ps = ctx1.CRS_ui_report_signature_settings.Select(f => new SettingReportSignature
                            {
                                CompanyId = f.uidOwner,
                                HorizontalAlignment =
                                    f.horizontalAlignment == null
                                        ? SettingReportSignatureHorizontalAlignment.Center
                                        : f.horizontalAlignment == 1
                                            ? SettingReportSignatureHorizontalAlignment.Left
                                            : f.horizontalAlignment == 2
                                                ? SettingReportSignatureHorizontalAlignment.Right
                                                : SettingReportSignatureHorizontalAlignment.Center,
                                Name = f.name,
                                Order = (f.num??0),
                                PositionId = f.uidPosition,
                                VerticalAlignment =
                                    f.verticalAlignment == null
                                        ? SettingReportSignatureVerticalAlignment.Bottom
                                        : f.verticalAlignment == 1
                                            ? SettingReportSignatureVerticalAlignment.Top
                                            : SettingReportSignatureVerticalAlignment.Bottom,
                            })
                            .Where(f => (f.CompanyId != null) && (System.Guid.Parse(dzo.PlanDzoId) == f.CompanyId.Value))
                            .ToArray();
                        TraceInformation("Справочники. SettingReportSignature.");
                    }

                    TraceInformation(
                        "Справочники. Проинициализированы.");
                }
                catch (Exception ex)
                {
                    TraceInformation(ex.Message + "\n "
                                        + "Невозможно прочитать спаравочники!");
                }

                // These reference reads are outside the inner try, so a failure here goes to the
                // outer catch and ends the build.
                _refWorkDictionary = ctx.CRS_ref_work.Distinct(f => f.dbid).ToDictionary(f => f.dbid, f => f);
                TraceInformation("CRS_ref_work");
                var wellKinds = ctx.CRS_ref_well_kind.ToList();
                TraceInformation("CRS_ref_well_kind");
                // The placeholder is appended after the database rows. If a database row has the
                // same key, Distinct keeps that row instead of the placeholder.
                wellKinds.Add(new CRS_ref_well_kind()
                {
                    abbrValue = "нет",
                    dbid = Guid.Empty,
                    value = "Не определено или не задано"
                });
                _refWellKindDictionary = wellKinds.Distinct(f => f.dbid).ToDictionary(f => f.dbid, f => f);
                _refWellCategoryDictionary =
                    ctx.CRS_ref_well_category.Distinct(f => f.dbid).ToDictionary(f => f.dbid, f => f);
                TraceInformation("CRS_ref_well_category");
                _refFormationDictionary =
                    ctx.CRS_ref_formation.Distinct(f => f.dbid).ToDictionary(f => f.dbid, f => f);
                TraceInformation("CRS_ref_formation");

                // Builds pairs of well-part id and equipment name from the pumps' rig equipment.
                // Pumps whose equipment has no name, or whose well part is not in allGtmIds, are
                // skipped.
                _pumps = ctx.wsr_drill_pump.Where(dp => dp.rig_component.equipment_work.equipment.name != null)
                    .Where(dp => allGtmIds.Contains(dp.rig_component.equipment_work.uidWellPhase)).Select(dp =>
                        Tuple.Create(dp.rig_component.equipment_work.uidWellPhase, dp.rig_component.equipment_work.equipment.name)).ToArray();
                TraceInformation("_pumps");
                // Filtered by factWellsIds, so this array is empty unless fact mode found linked
                // actual wells.
                _smbWellData = DomainQueryHelper.GetTableSmbWell(ctx, Identity, null).Where(w => factWellsIds.Contains(w.uidSmbGtm))
                    .ToArray();
                TraceInformation("_smbWellData");
                // Production-casing stages of the actual wells are read into memory. Distinct then
                // keeps one stage per well, so each well has a single entry.
                _explCasingDiam = ctx.CRS_smb_well_stage.Where(cz =>
                        factWellsIds.Contains(cz.uidSmbGtm) &&
                        cz.uidCasingKind == Crs.Db.Integration.Smb.ref_casing_kind.ЭКСПЛУАТАЦИОННАЯ_КОЛОННА)
                    .AsEnumerable().Distinct(f => f.uidSmbGtm).ToDictionary(f => f.uidSmbGtm, f => f);
                TraceInformation("_explCasingDiam");
                // Without actual wells, _actualWellsInfo is not reassigned and no planned well is
                // changed.
                if (factWellsIds.Any())
                {
                    _actualWellsInfo = DomainQueryHelper.GetTableSmbWell(ctx, Identity, null)
                        .Where(f => factWellsIds.Contains(f.uidSmbGtm)).Distinct()
                        .ToDictionary(f => f.uidSmbGtm, f => f);
                    TraceInformation("_actualWellsInfo");
                    // The local copy is what the loop compares drilling starts against.
                    var month1 = month;

                    // Changes the planned well objects in place, so SetDataBp and both sheet
                    // methods later see the actual values.
                    foreach (var well in wellPlanData.Where(f =>
                                 f.ActualSmbWellId.HasValue && factWellsIds.Contains(f.ActualSmbWellId.Value)))
                    {
                        if (well.ActualSmbWellId != null)
                        {
                            // A well with no planned drilling start keeps its planned data.
                            if (well.DrillBegin != null)
                            {
                                // Skips wells that begin after the cutoff. With PlanYear 2024 and
                                // a cutoff of 9, a well starting in October 2024 or in any month
                                // of 2025 keeps its planned values, while one starting in
                                // September 2024 is updated.
                                if (well.DrillBegin.Value.Year > dzo.PlanYear ||
                                    (well.DrillBegin.Value.Year == dzo.PlanYear && well.DrillBegin.Value.Month > month1))
                                {
                                    continue;
                                }

                                if (_actualWellsInfo.ContainsKey(well.ActualSmbWellId.Value))
                                {
                                    var actualWellInfo = _actualWellsInfo[well.ActualSmbWellId.Value];
                                    TraceInformation("Скважине " + well.LocalityName + "\\"
                                                        + well.ClusterName + "\\" + well.WellName
                                                        + " сопоставлена "
                                                        + string.Format("{0}\\{1}\\{2} (ActualSmbWellId ={3})", actualWellInfo.localityName,
                                                            actualWellInfo.clusterName, actualWellInfo.wellName, well.ActualSmbWellId)
                                                        + "\nизменено на факт drillCompany c "
                                                        + well.DrillCompanyName + " на " + actualWellInfo.drillCompany + ", profileType, categoryType;");
                                    // The contractor name and id are replaced only when the actual
                                    // well has a contractor. Category and GRP count are always
                                    // overwritten, and a null GRP count becomes 0.
                                    if (actualWellInfo.drillCompany != null)
                                    {
                                        well.DrillCompanyName = actualWellInfo.drillCompany;
                                        well.DrillCompanyId = actualWellInfo.uidDrillCompany;
                                    }

                                    // The actual category number is cast directly to the enum,
                                    // with no range check here.
                                    well.WellCategory = (WellCategoryEnum)actualWellInfo.categoryType;
                                    well.GrpCount = actualWellInfo.grpCount ?? 0;
                                }
                            }
                        }
                    }
                }

                // Years not divisible by four hide column BQ on sheet 1 and BO on sheet 3. For
                // example, 2023 hides them and 2024 leaves them visible.
                if (dzo.PlanYear % 4 != 0)
                {
                    HideExcelColumns(GetWorksheet(1), new[] { "BQ" }, true);
                    HideExcelColumns(GetWorksheet(3), new[] { "BO" }, true);
                    TraceInformation("HideExcelColumns");
                }

                // The two phrasings are different grammatical forms of the same drilling type.
                // They are used only in the title formulas of the branch without fact data.
                var titleDrilling = drillPlan.PlanDrillType == DrillTypeEnum.АлгоритмЗабоя
                    ? "бурения ЗБС"
                    : (drillPlan.PlanDrillType == DrillTypeEnum.Разведка
                        ? "разведывательного бурения"
                        : "эксплуатационного бурения");
                var titleDrilling1 = drillPlan.PlanDrillType == DrillTypeEnum.АлгоритмЗабоя
                    ? "бурении ЗБС"
                    : (drillPlan.PlanDrillType == DrillTypeEnum.Разведка
                        ? "разведывательном бурении"
                        : "эксплуатационном бурении");
                // In fact mode SetDataBp fills the extra data and the template titles stay as they
                // are. Otherwise the titles become formulas and the fact-only parts of the
                // template are removed.
                if (_withFact)
                {
                    SetDataBp(wellPlanData, wellTechData, dzo.PlanYear);
                }
                else
                {
                    // Excel builds the title from the year in B1, the company in C1 and the date
                    // in E1, all written earlier on the first sheet.
                    SetExcelValue(GetWorksheet(1), "B12",
                        "=\"Оперативный график " + titleDrilling + " по филиалу \"&C1&\" на \"&B1&\" год От \"&E1");
                    SetExcelValue(GetWorksheet(2), "B2",
                        "=\"Цикл строительства по филиалу \"&'Оперативный график'!C1&\" От \"&'Оперативный график'!E1");
                    SetExcelValue(GetWorksheet(3), "B2", "=B3&\" в " + titleDrilling1 +
                                                         " по филиалу \"&'Оперативный график'!C1&\" на \"&'Оперативный график'!B1&\" год От \"&'Оперативный график'!E1");
                    // Row 19 and the first drawing object of sheet 3, and the whole of sheet 4,
                    // are removed only in this branch. After this step the workbook has three
                    // sheets.
                    DeleteExcelRows(GetWorksheet(3), 19, 19);
                    RemoveDrawObjectsFromSheet(GetWorksheet(3), new[] { 1 });
                    RemoveExcelSheets(new[] { 4 });
                }

                // Both sheets are filled in either mode and use the same month cutoff and grouping
                // level as the steps above.
                SetDataOperationChartSheet(wellPlanData, wellTechData, ps, dzo, month, levelSec);
                SetDataCycleSheet(wellPlanData, dzo, month, levelSec);

                CrsHelper.WriteEntry(Log, "ОперативныйГрафикБуренияСкважин построен");
                CrsHelper.FlushLog();
            }
            catch (Exception e2)
            {
                // The error is logged with its full text and traced, and the method returns
                // normally without rethrowing.
                CrsHelper.WriteException(Log, e2, e2.ToString());
                CrsHelper.FlushLog();
                TraceError(e2);
            }
        }
    }
}
