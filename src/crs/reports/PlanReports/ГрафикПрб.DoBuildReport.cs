/*
 * Builds a yearly drilling-schedule Excel workbook for one drill plan. For each report year that
 * has plan works or fact penetration, one worksheet lists the plan's wells grouped by drilling
 * company, with plan and fact works drawn as bars, monthly plan and fact penetration, coring
 * depths, monthly totals, a legend and well counts. DoBuildReport reads the optional JSON
 * arguments: years, actualization date, and the WellParts and Clusters filters. It loads the plan
 * wells, the reference and colour settings kept in class fields, and the actual SMB well data,
 * then fills sheet i for the i-th remaining year. Local functions share one PrbData that is
 * narrowed in place, so each rule sees the years as they stand when it is called.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using Crs.Db;
using crs.model.Reports;
using DrillProject.Data;
using DrillProject.Data.Reference;
using DrillProject.Data.Setting;
using LinqToDB;
using LinqToDB.Common;
using crs.Api;
using System.Security.Principal;
using crs.model;
using crs.Helpers;
using Newtonsoft.Json;
using static crs.Api.ReportData;

namespace crs.reports.PlanReports
{

    sealed partial class ГрафикПрб : CrsExcelReportBuilderBase
    {
        /// <summary>
        /// Writes the report into the workbook template through the base-class helpers. objects
        /// must hold exactly one drill plan id; stages.Args, when set, is JSON for
        /// DrillPlanReportArgs.
        /// </summary>
        protected override void DoBuildReport(CrsContext ctx, 
            object workbook, 
            DateTime startDateInclusive, 
            DateTime finalDateExclusive,
            IQueryable<Guid> objects, 
            Guid objectsType, 
            ReportBuilderArg stages)
		{
            TraceInformation("DoBuildReport График ПРБ");

            try
            {
                // One PrbData per build; the local functions at the end of the try block and of
                // the year loop close over it and read its fields at call time.
                var data = new PrbData();


                DrillPlanReportArgs drillPlanReportArgs = null;


                // Without Args the years come from the report period and no well filters apply.
                if (stages.Args != null)
                {
                    drillPlanReportArgs = JsonConvert.DeserializeObject<DrillPlanReportArgs>(stages.Args);
                }

                TraceInformation("Отчет ПРБ, Args isNull = " + (drillPlanReportArgs == null));

                // Without arguments, every calendar year the period touches is taken. The
                // exclusive end is stepped back one tick first, so a period from 2023-01-01 to
                // 2025-01-01 gives 2023 and 2024, not 2025.
                data.years = drillPlanReportArgs != null ? drillPlanReportArgs.Years :

                    EnumerableEx.Generate(startDateInclusive.Year, y => y <= finalDateExclusive.AddTicks(-1).Year, y => y + 1, y => y).ToArray();

                TraceInformation("Отчет ПРБ, years = " + (drillPlanReportArgs != null ? string.Join(", ", drillPlanReportArgs.Years) : "no years"));

                // Sorted because sheet i is filled for years[i - 1], so the sheets follow in
                // ascending year order.
                data.years = data.years.OrderBy(f => f).ToArray();

                var actualDate = DateTime.Now;

                // An actualization date left at the default DateTime counts as absent, and the
                // build time stays in use.
                if (drillPlanReportArgs != null && (drillPlanReportArgs.ActualizationDate.HasValue)
                    && drillPlanReportArgs.ActualizationDate.HasValue &&
                    drillPlanReportArgs.ActualizationDate.Value != default(DateTime))
                {
                    actualDate = drillPlanReportArgs.ActualizationDate.Value;
                }
                var gtmRequest = drillPlanReportArgs?.WellParts;
                var clusterRequest = drillPlanReportArgs?.Clusters;
                TraceInformation("Отчет ПРБ, ActualizationDate = " + actualDate.ToString("yyyy-MM-dd"));
                // Requested years outside the report period are dropped; with none left, the build
                // stops before anything is written to the workbook.
                data.years = data.years.Where(IsReportYear).ToArray();
                if (!data.years.Any())
                {
                    TraceInformation("Отчет ПРБ,  Отсутствуют года для построения!!!");
                    return;
                }

                // Single throws unless exactly one object is passed, and that exception ends in
                // the catch below.
                var drillPlanId = objects.Single();
                var drillPlan = CrsPlanHelperEx.GetDrillPlan(Identity, drillPlanId);

                // Nothing has been written to the workbook at this point, so this exit leaves the
                // template untouched.
                if (drillPlan == null)
                {
                    CrsHelper.WriteEntry(Log, "Для отчета 'График ПРБ' не выбран план!");
                    CrsHelper.FlushLog();
                    TraceInformation("Для отчета 'График ПРБ' не выбран план!");
                    return;
                }


                SetExcelValue(GetWorksheet(1), "C1", actualDate);

                // Used in every sheet's title; stays as the placeholder when the plan has no owner
                // id or the id matches no owner row.
                string dzoName = "неизвестно";
                if (!string.IsNullOrEmpty(drillPlan.PlanDzoId))
                {
                    var dzo = ctx.REF_v_well_owner.FirstOrDefault(f => Guid.Parse(drillPlan.PlanDzoId) == f.dbid);
                    if (dzo != null) dzoName = dzo.name;
                }
                TraceInformation("ДЗО уид :'" + drillPlan.PlanDzoId + "' , имя: " + dzoName);




                using (var udp = CrsDataHelper.CreateUdpsysContext())
                {
                    // The person name of the user whose name equals Identity.Name; when no row
                    // matches, A2 gets the login itself.
                    string owner = udp.GetTable<udp_Users>().Where(u => Identity.Name == u.name).Select(u => u.person).FirstOrDefault();



                    SetExcelValue(GetWorksheet(1), "A2", owner == null ? Identity.Name : owner);
                }
                SetFontColor(GetWorksheet(1), "A2", Color.White);



                // One sheet per year: with the copies of sheet 1, the loop below can address sheet
                // i for years[i - 1].
                if (data.years.Length > 1)
                    CopyExcelSheet(1, data.years.Length - 1);

                var planTop = CrsDataHelper.GetPlannedWellInfos(ctx,
                    Identity,
                    planId: drillPlanId);
                // Materialized once; the filters and every year's pass work on this array.
                var plan = planTop.ToArray();

                // The two filters combine as a union: a well stays if its SmbGtmId is among
                // WellParts or its SmbClusterId is among Clusters.
                if (gtmRequest != null && gtmRequest.Any() || clusterRequest != null && clusterRequest.Any())
                {
                    var applyFilter = new List<PlanWellInfo>();
                    if (gtmRequest != null && gtmRequest.Any())
                    {
                        applyFilter.AddRange(plan.Where(f => gtmRequest.Contains(f.SmbGtmId)));
                    }
                    if (clusterRequest != null && clusterRequest.Any())
                    {
                        // ToArray evaluates the cluster matches against the list as it stands
                        // after the WellParts step, so a well matched by both filters is added
                        // only once.
                        applyFilter.AddRange(plan.Where(f => clusterRequest.Contains(f.SmbClusterId) && !applyFilter.Contains(f)).ToArray());
                    }
                    TraceInformation("'График ПРБ' ЭБ applyFilter, wellsCount = " + applyFilter.Count());
                    plan = applyFilter.ToArray();
                }

                // An empty plan is only logged. With no wells there are no actual ids, fact rows
                // or plan years, so the build stops later at the check for years with data.
                if (!plan.Any())
                {
                    CrsHelper.WriteEntry(Log, "Нет скважин плана!");
                    CrsHelper.FlushLog();
                    TraceInformation("Нет скважин плана!");
                }
                using (var context = CrsDataHelper.CreateWellsiteContext(null))
                {
                    // Colour, hatch and offset settings per work, well kind and category. Missing
                    // ARGB, hatch, geo target and base values are read as 0 or false.
                    _settingsWorkColors = _settingsWorkColors = context.GetTable<CRS_ui_work_settings>().Select(f =>
        new SettingWorkColor
        {
            WorkId = f.uidWork,
            WellKindId = f.uidWellKind,
            WellCategoryId = f.uidWellCategory,
            TextColorArgb = f.textColorARGB ?? 0,
            Movement = f.movement,
            IsBase = f.isBase ?? false,
            HatchStyle = f.hatchStyle ?? 0,
            HasPilot = f.hasPilot,
            HasGas = f.hasGas,
            HasHydrofracturing = f.hasHydrofracturing,
            FormationId = f.uidFormation,
            IdGeoTarget = f.uidGeoTarget ?? 0,
            ForegroundColorArgb = f.foregroundColorARGB ?? 0,
            BorderColorArgb = f.borderColorARGB ?? 0,
            BackgroundColorArgb = f.backgroundColorARGB ?? 0,
            OffsetFrom = f.offsetFrom,
            OffsetTo = f.offsetTo
        }).ToList();

                    // Only this user's settings for report type 1 are kept. Distinct by WorkId
                    // comes before ToDictionary, so a repeated work id cannot make it throw.
                    _settingGraphicParam = context.GetTable<CRS_ui_graphic_params_settings>().Select(f =>
         new SettingGraphicParam
         {
             PlanId = f.uidDrillPlan,
             UserId = f.uidUser,
             TypeReport = f.uidTypeReport,
             NumberWell = f.numberWell,
             Penetration = f.penetration,
             Duration = f.duration,
             Datetime = f.datetime,
             WorkId = f.uidWork
         }).Where(f => Identity.Name == f.UserId && f.TypeReport == 1).Distinct(f => f.WorkId).ToDictionary(f => f.WorkId);
                    TraceInformation("settingGraphicParam");
                }

                // Reference tables are loaded whole into dictionaries keyed by dbid, deduplicated
                // first for the same reason.
                _refWorkDictionary = ((IDataContext)ctx).GetTable<CRS_ref_work>().Distinct(f => f.dbid).ToDictionary(f => f.dbid, f => f);

                TraceInformation("refWorkDictionary");

                _refWellKindPlan = ((IDataContext)ctx).GetTable<CRS_ref_well_kind>().Distinct(f => f.dbid).ToDictionary(f => f.dbid, f => f);
                TraceInformation("refWellKindPlan");

                _refFormationDictionary = ((IDataContext)ctx).GetTable<CRS_ref_formation>().Distinct(f => f.dbid).ToDictionary(f => f.dbid, f => f);

                TraceInformation("refFormationDictionary");

                TraceInformation("_refGeotarget");


               // The actual SMB well ids linked to plan wells; every fact query below is limited
               // to these.
               var factWellIds = plan.Where(f => f.ActualSmbWellId.HasValue).Select(f => f.ActualSmbWellId.Value).Distinct().ToArray();
                TraceInformation("'График ПРБ', фактических скважин ГТМ: " + factWellIds.Length + "\n" + string.Join(",\n", factWellIds));

                var query = ctx.wsr_well_work.Where(w => factWellIds.Contains(w.dbid));
                // Maps each actual well to the well kind value of its phase's drilling schema; on
                // the sheet this replaces the plan's well kind name.
                _refWellKindWsByWell = query.Select(w => new
                {
                    uidGtm = w.dbid,
                    value = w.well_phase.drill_schema.well_kind.value

                }).ToDictionary(f => f.uidGtm, v => v.value);

                var query2 = ctx.wsr_well_work.Where(w => factWellIds.Contains(w.dbid));

                // Same join through the well phase, giving each actual well's category id.
                _refWellCategoryWsByWell = query2.Select(w => new
                {
                    smbWell = w.dbid,
                    dbid = w.well_phase.well_category.dbid
                }).ToDictionary(f => f.smbWell, v => v.dbid);

                var wellsFact = Crs.Db.DomainQueryHelper.GetTableSmbWell(ctx, Identity).Where(f => factWellIds.Contains(f.uidSmbGtm)).ToArray();

                  TraceInformation("'График ПРБ', сам запрос по скважинам СМБ :\n"
                    + string.Join(",\n", wellsFact.Select(f => f.uidSmbGtm + " " + f.drillBeginActual + " " + f.drillEndActual)));

                TraceInformation("'График ПРБ', запрос по скважинам СМБ для пользователя :\n" + wellsFact.Length);

                // The actual SMB rows used on the sheets: name, rig, locality and the actual begin
                // and end dates of drilling and the later stages.
                var smbToDateTimes = Crs.Db.DomainQueryHelper.GetTableSmbWell(ctx, Identity).Where(f => factWellIds.Contains(f.uidSmbGtm)).ToArray();
                TraceInformation("'График ПРБ', скважин, сопоставленных с СМБ :" + smbToDateTimes.Length);

                // Only wells with both actual drilling dates, grouped by cluster and ordered by
                // drilling start within each cluster.
                var smbToDateTimesPeriod = smbToDateTimes.Where(f => f.drillBeginActual.HasValue && f.drillEndActual.HasValue).Select(f => new
                {
                    cluster = f.uidSmbCluster,
                    uidGtm = f.uidSmbGtm,
                    dBegin = f.drillBeginActual.Value,
                    dEnd = f.drillEndActual.Value
                }).GroupBy(f => f.cluster)
                .Select(f => new
                {
                    cluster = f.Key,
                    dateTimes = f.OrderBy(g => g.dBegin).Select(g => new
                    {
                        uidGtm = g.uidGtm,
                        dBegin = g.dBegin,
                        dEnd = g.dEnd
                    })
                }).ToArray();
                TraceInformation("'График ПРБ', скважин, сопоставленных с СМБ с  датами начала/окончания бурения :" + smbToDateTimesPeriod.Length);


                // One interval per actual well, built from its actual drilling dates; rows whose
                // end is not after the start are skipped.
                data.peredvFact = new Dictionary<Guid, Tuple<DateTime, DateTime>>();
                smbToDateTimesPeriod.ForEach(f =>
                {
                    foreach (var curMove in f.dateTimes.Where(g => g.dEnd > g.dBegin))
                    {
                        // A well seen again: a row starting inside the stored interval only pushes
                        // its end out, e.g. stored 1–10 March and a row 5–20 March give 1–20
                        // March. A row starting at or after the stored end replaces the interval.
                        if (data.peredvFact.ContainsKey(curMove.uidGtm))
                        {
                            var prevMove = data.peredvFact[curMove.uidGtm];

                            if (curMove.dBegin < prevMove.Item1)
                            {
                                if (curMove.dEnd > prevMove.Item1)
                                {
                                    data.peredvFact[curMove.uidGtm] = new Tuple<DateTime, DateTime>(prevMove.Item2, curMove.dEnd);
                                }

                            }
                            else if (curMove.dBegin < prevMove.Item2)
                            {
                                if (curMove.dEnd > prevMove.Item2)
                                {
                                    data.peredvFact[curMove.uidGtm] = new Tuple<DateTime, DateTime>(prevMove.Item1, curMove.dEnd);
                                }

                            }
                            else
                            {
                                data.peredvFact[curMove.uidGtm] = new Tuple<DateTime, DateTime>(curMove.dBegin, curMove.dEnd);
                            }
                        }
                        else
                        {
                            data.peredvFact[curMove.uidGtm] = new Tuple<DateTime, DateTime>(curMove.dBegin, curMove.dEnd);

                        }
                    }
                });
                // Years in which any plan work starts or ends, kept only when they are among the
                // report years.
                var years = plan.SelectMany(f => f.Works.Select(g => g.BeginDate.Year)).Union(plan.SelectMany(f => f.Works.Select(g => g.EndDate.Year))).Where(IsPlanYear).ToArray();

                // Daily fact penetration: only rows with an empty drillReason and positive
                // penetration, dated up to the actualization day. Row dates carry no time, so with
                // actualDate 2024-05-10 14:00, rows through 10 May are kept.
                _factWorks = ctx.CRS_smb_well_penetration.Where(swp => factWellIds.Contains(swp.uidSmbGtm) && swp.drillReason == Guid.Empty &&
                new DateTime(swp.year, swp.month, swp.day) < actualDate.AddMilliseconds(1) &&
                swp.penetration > 0).ToArray();
                TraceInformation("'График ПРБ', кол-во работ по фактическим скважинам:" + _factWorks.Length);

                // Fact years after the actualization year are ignored; plan years are not.
                data.allYearsWithData = _factWorks.Select(f => f.year).Where(IsFactYear).Distinct().Union(years).Distinct().ToArray();



                // The local functions read data.years when called, so order matters here.
                // IsPlanYear above saw the years after the period check, and IsReportFactWork
                // below sees them after this narrowing.
                data.years = data.years.Where(HasYearData).ToArray();


                _factWorks = _factWorks.Where(IsReportFactWork).ToArray();
                if (!data.years.Any())
                {
                    CrsHelper.WriteEntry(Log, "За выбранный период нет данных для отображения в Графике ПРБ");
                    CrsHelper.FlushLog();
                    return;
                }

                // Runs of the actual wells finished before the actualization date, ordered by run
                // number. The FirstOrDefault used for fact coring therefore takes the
                // lowest-numbered run, whose depth is mdBottom - mdTop, e.g. 2150 and 2100 give
                // 50.
                var runs = ctx.wsr_drill_run.Where(run => factWellIds.Contains(run.run.complex.uidWellPhase) && run.run.timeEnd < actualDate)
                    .OrderBy(run => run.run.num)
                    .Select(run=> new {
                        uidWellPhase = run.run.complex.uidWellPhase,
                        coringDepth =  run.mdBottom.Value - run.mdTop.Value,
                        year = run.run.timeBegin.Value.Year
                    }).ToArray();

                // Planned coring per plan well: the CountCoring of all its coring delays summed
                // and keyed by its phase id.
                var coringDepthByWellPhase = plan.Where(f => f.Delays.Any(g => g.ReasonRefId == RefDelayReason.ОтборКерна)).Select(f => new
                {
                    uidWellPhase = f.WelSpPhaseId,
                    coringDepth = (double)f.Delays.Where(g => g.ReasonRefId == RefDelayReason.ОтборКерна).Sum(g => g.CountCoring),
                    year = f.RigUpActual?.Year
                }).ToArray();

                // Deduplicated in memory after AsEnumerable, so ToDictionary cannot throw on a
                // well listed twice.
                _ws40WellDictionary = ctx.wsr_well_work.Where(wl => factWellIds.Contains(wl.dbid) && wl.well_phase.drill_schema.uidWellKind != null)
                    .Select(f => new
                    {
                        uidGtm = f.dbid,
                        uidWellKind = f.well_phase.drill_schema.uidWellKind
                    })
                    .AsEnumerable()
                    .Distinct(f => f.uidGtm).ToDictionary(f => f.uidGtm, f => (Guid?)f.uidWellKind);
                for (int i = 1; i <= data.years.Length; i++)
                {
                    var curYear = data.years[i - 1];
                    // Row 17 is the first row of the first well block in the template; each well
                    // takes seven rows.
                    int row = 17;

                    SetExcelValue(GetWorksheet(i), "J10",
                        "График строительства поисково-оценочных, разведочных скважин по " + dzoName + " на " + curYear
                        + " г.  по состоянию на " + actualDate.ToString("dd.MM.yyyy") + " г.");


                    var starPeriod = CrsWellsiteReportHelper.StartOfYear(new DateTime(curYear, 1, 1));
                    // Window for fact bars and for the started and finished counts: the whole
                    // year, or up to one second past the actualization date in that date's year.
                    // With actualDate 2024-05-10 12:00, endPeriod for 2024 is 2024-05-10 12:00:01;
                    // for 2023 it is starPeriod plus one year.
                    var endPeriod = curYear == actualDate.Year ? actualDate.AddSeconds(1) : starPeriod.AddYears(1);

                    SetExcelValue(GetWorksheet(i), "B" + 1, curYear);
                    SetExcelSheetName(GetWorksheet(i), curYear + "");
                    // The lookup gives an empty sequence for a well with no penetration in the
                    // year.
                    var factWorksYear = _factWorks.Where(f => f.year == curYear).ToLookup(f => f.uidSmbGtm);
                    // With a single report year every plan well is listed; with several, only
                    // wells having a work that begins or ends in this year.
                    var plannedByYear = plan.Where(f => data.years.Length == 1 ||
                                            f.Works.Any(g => g.BeginDate.Year == curYear
                                                    || g.EndDate.Year == curYear)).ToArray();

                    if (plannedByYear.Any())
                    {


                        // Wells are listed company by company in name order; wells without a
                        // company name are grouped under the placeholder text.
                        var byContractors = plannedByYear.GroupBy(f => f.DrillCompanyName ?? "(нет информации)")
                            .OrderBy(f => f.Key).ToArray();
                        var legendMarkers = new List<int>();
                        var legends = new List<Tuple<Guid, SettingWorkColor>>();
                        if (byContractors.Any())
                        {
                            // The block in rows row to row + 6 is copied once for each further
                            // well before anything is written, so every well below lands in a
                            // block of its own.
                            if (plannedByYear.Length > 1)
                                CopyExcelRows(GetWorksheet(i), row, row + 6, plannedByYear.Length - 1);
                            foreach (var ddd in byContractors)
                            {
                                // Column A is merged over all of the company's blocks, seven rows
                                // per well.
                                ExcelMerge(GetWorksheet(i), "A", row, ddd.Count() * 7);
                                SetExcelValue(GetWorksheet(i), "A" + row, ddd.Key);
                                foreach (var well in ddd)
                                {
                                    // Start row of each well's block, kept for the monthly total
                                    // formulas.
                                    legendMarkers.Add(row);
                                    var wellName = "";
                                    var wellClass = "";
                                    var derrick = "";
                                    var wellLocation = "";
                                    var wellFact = "";
                                    double? coringDepthFact = null;
                                    double? coringDepthPlan = null;
                                    // Only plan works overlapping the calendar year are drawn.
                                    var works = well.Works.Where(IsDrawnPlanWork).ToArray();
                                    wellName = well.WellName;
                                    wellLocation = well.LocalityName;
                                    if (well.DpWellKind.HasValue)
                                    {
                                        wellClass = _refWellKindPlan.ContainsKey(well.DpWellKind.Value)
                                            ? _refWellKindPlan[well.DpWellKind.Value].value
                                            : "";
                                    }
                                    derrick = well.DrillRig;
                                    double? depth = well.DpDepth;
                                    var monthData = well.MonthData(starPeriod, endPeriod).ToArray();

                                    if (works.Any())
                                    {
                                        // Months go to columns 5 to 16 (E to P). In a block, row +
                                        // 6 holds plan penetration, row + 5 fact penetration, row
                                        // + 3 the plan bars and row + 1 the fact bars.
                                        for (int month = 0; month < 12; month++)
                                        {
                                            var monthItems = monthData.Where(f => f.Month == month + 1).ToArray();
                                            if (monthItems.Any())
                                            {
                                                SetExcelValue(GetWorksheet(i), 5 + month, row + 6,
                                                    monthItems.Sum(f => WellInfoCalculator.GetEffectivePenetration(f)));
                                            }
                                        }
                                        var planCoring = coringDepthByWellPhase.FirstOrDefault(f => f.uidWellPhase == well.WelSpPhaseId);
                                        if (planCoring != null)
                                            coringDepthPlan = planCoring.coringDepth;
                                        // Plan bars span the whole calendar year, while fact bars
                                        // below stop at endPeriod; the legend entries DrawWorks
                                        // returns are gathered for the legend square.
                                        legends.AddRange(DrawWorks(i, works, row + 3, starPeriod, starPeriod.AddYears(1), well, null));
                                    }

                                    // Fact data appears only when the well's actual id matches an
                                    // SMB row. A null id matches none, so ActualSmbWellId.Value
                                    // below always has a value.
                                    if (smbToDateTimes.Any(f => f.uidSmbGtm == well.ActualSmbWellId))
                                    {
                                        var wellFactSmb = smbToDateTimes.First(f => f.uidSmbGtm == well.ActualSmbWellId);
                                        var factWorksYearWlSh = factWorksYear[well.ActualSmbWellId.Value].ToArray();

                                        // SMB values take over: the fact name enters the title,
                                        // and the actual well kind and a non-empty rig replace the
                                        // plan ones. The SMB locality is used only when the plan
                                        // has none.
                                        wellFact = wellFactSmb.wellName;
                                        if (string.IsNullOrEmpty(wellLocation))
                                        {

                                            wellLocation = wellFactSmb.localityName;
                                        }
                                        if (_refWellKindWsByWell.ContainsKey(wellFactSmb.uidSmbGtm))
                                        {
                                            wellClass = _refWellKindWsByWell[wellFactSmb.uidSmbGtm];
                                        }

                                        if (!string.IsNullOrEmpty(wellFactSmb.drillRig))
                                        {
                                            derrick = wellFactSmb.drillRig;
                                        }

                                        for (int month = 0; month < 12; month++)
                                        {
                                            var factWorksYearWlShByMonth = factWorksYearWlSh.Where(f => f.month == month + 1)
                                                .ToArray();
                                            if (factWorksYearWlShByMonth.Any())
                                            {
                                                SetExcelValue(GetWorksheet(i), 5 + month, row + 5,
                                                    factWorksYearWlShByMonth.Sum(f => f.penetration));
                                            }
                                        }
                                        var factCoring = runs.FirstOrDefault(f => f.uidWellPhase == wellFactSmb.uidSmbGtm);
                                        if (factCoring != null)
                                            coringDepthFact = (double)factCoring.coringDepth;
                                        // Fact works are built from the SMB actual dates, and each
                                        // stage is added only when both its begin and end are set.
                                        // Every stage carries the well's actual offset.
                                        var fDrilledWorks = new List<PlanWellInfo.PlanWork>();


                                        if (wellFactSmb.drillBeginActual != null &&
                                            wellFactSmb.drillEndActual != null)
                                        {
                                            fDrilledWorks.Add(new PlanWellInfo.PlanWork
                                            {
                                                BeginDate = wellFactSmb.drillBeginActual.Value,
                                                EndDate = wellFactSmb.drillEndActual.Value,
                                                RefWorkId = RefWork.Бурение,
                                                Movement = wellFactSmb.offsetActual,
                                                WorkName = "Бурение"
                                            });
                                        }

                                        if (wellFactSmb.exploitationBeginActual != null && wellFactSmb.exploitationEndActual != null)
                                        {
                                            fDrilledWorks.Add(new PlanWellInfo.PlanWork
                                            {
                                                BeginDate = wellFactSmb.exploitationBeginActual.Value,
                                                EndDate = wellFactSmb.exploitationEndActual.Value,
                                                RefWorkId = RefWork.ВводЭксплуатацию,
                                                Movement = wellFactSmb.offsetActual,
                                                WorkName = "Ввод в эксплуатацию"
                                            });
                                        }

                                        if (wellFactSmb.explorationBeginActual != null && wellFactSmb.explorationEndActual != null)
                                        {
                                            fDrilledWorks.Add(new PlanWellInfo.PlanWork
                                            {
                                                BeginDate = wellFactSmb.explorationBeginActual.Value,
                                                EndDate = wellFactSmb.explorationEndActual.Value,
                                                RefWorkId = RefWork.Освоение,
                                                Movement = wellFactSmb.offsetActual,
                                                WorkName = "Освоение"
                                            });
                                        }

                                        if (wellFactSmb.vnrBeginActual != null && wellFactSmb.vnrEndActual != null)
                                        {
                                            fDrilledWorks.Add(new PlanWellInfo.PlanWork
                                            {
                                                BeginDate = wellFactSmb.vnrBeginActual.Value,
                                                EndDate = wellFactSmb.vnrEndActual.Value,
                                                RefWorkId = RefWork.ВНР,
                                                Movement = wellFactSmb.offsetActual,
                                                WorkName = "Внр"
                                            });
                                        }

                                        // The moving interval comes from peredvFact, merged above
                                        // from the actual drilling dates.
                                        if (data.peredvFact.ContainsKey(wellFactSmb.uidSmbGtm))
                                        {
                                            var move = data.peredvFact[wellFactSmb.uidSmbGtm];
                                            fDrilledWorks.Add(new PlanWellInfo.PlanWork
                                            {
                                                BeginDate = move.Item1,
                                                EndDate = move.Item2,
                                                RefWorkId = RefWork.Передвижка,
                                                Movement = wellFactSmb.offsetActual,
                                                WorkName = "Передвижка"
                                            });
                                        }
                                            
                                        
                                       
                                        if (fDrilledWorks.Any())
                                        {
                                            // Fact bars cover only works overlapping the span from
                                            // the year's start to endPeriod.
                                            legends.AddRange(DrawWorks(i, fDrilledWorks.Where(IsDrawnFactWork).ToArray(), row + 1, starPeriod, endPeriod, null, wellFactSmb));
                                        }
                                    }

                                    // The title shows only the plan name when there is no fact
                                    // well, and only the fact name when the plan name is empty or
                                    // equal. When they differ it shows both, e.g. fact 12R, plan
                                    // 12 and place North give 12R ( 12 ) North.
                                    var wellNameTitle = "";
                                    if (string.IsNullOrEmpty(wellFact))
                                    {
                                        wellNameTitle = wellName + " " + wellLocation;
                                    }
                                    else if (string.IsNullOrEmpty(wellName))
                                    {
                                        wellNameTitle = wellFact + " " + wellLocation;
                                    }
                                    else
                                        if (wellFact != wellName)
                                    {
                                        wellNameTitle = wellFact + " ( " + wellName + " ) " +
                                                     wellLocation;
                                    }
                                    else
                                    {
                                        wellNameTitle = wellFact + " " + wellLocation;
                                    }

                                    if (depth != null)
                                    {
                                        SetExcelValue(GetWorksheet(i), "D" + row, depth);
                                    }
                                    SetExcelValue(GetWorksheet(i), "B" + row, wellNameTitle);
                                    SetExcelValue(GetWorksheet(i), "C" + row,
                                        wellClass + "/" + derrick);
                                    if (coringDepthPlan != null)
                                    {
                                        SetExcelValue(GetWorksheet(i), "W" + row, coringDepthPlan);
                                    }

                                    if (coringDepthFact != null)
                                    {
                                        SetExcelValue(GetWorksheet(i), "X" + row, coringDepthFact);
                                    }
                                    // Next well block.
                                    row += 7;

                                }
                            }
                        }
                        else
                        {
                            row += 7;
                        }
                        // Totals rows after the last block: per month, one formula adds every
                        // well's fact row (start + 5), the next its plan row (start + 6). For
                        // blocks at 17 and 24, the fact total in column E is
                        // =INDIRECT(ADDRESS(22,5,4))+INDIRECT(ADDRESS(29,5,4)).
                        if (legendMarkers.Any())
                        {

                            for (int j = 0; j < 12; j++)
                            {

                                int c = j + 5;
                                SetExcelValue(GetWorksheet(i), 5 + j, row,
                                    "=" + string.Join("+", legendMarkers.Select(f =>
                                        $"INDIRECT(ADDRESS({f + 5},{c},4))")));
                                SetExcelValue(GetWorksheet(i), 5 + j, row + 1,
                                    "=" + string.Join("+", legendMarkers.Select(f =>
                                        $"INDIRECT(ADDRESS({f + 6},{c},4))")));
                            }

                            row += 5;
                        }
                        else
                        {
                            row += 12;
                        }


                        // Gets the collected legend entries and returns the row to continue from.
                        row = DrawLegendSquare(i, legends, row);
                        row += 3;
                        // Summary row: column D holds the plan coring depth of the year's wells,
                        // column E their actual coring depth, and column F the year's fact
                        // penetration.
                        SetExcelValue(GetWorksheet(i), 4, row, plannedByYear.Sum(ddd => ddd.PlnCorGlub));
                        SetExcelValue(GetWorksheet(i), 5, row, plannedByYear.Sum(ddd => ddd.ActCorGlub));
                        // Taken from the whole plan, not only the year's wells, and recomputed on
                        // every year's pass.
                        data.yearFactIds = plan.Where(f => f.ActualSmbWellId.HasValue).Select(f => f.ActualSmbWellId.Value).ToArray();
                        SetExcelValue(GetWorksheet(i), 6, row,
                            factWorksYear.Where(f => data.yearFactIds.Contains(f.Key)).SelectMany(f => f).Sum(f => f.penetration));


                        // SMB rows of all of the plan's actual wells, used for the fact counts.
                        var wellWithUnloadedWells = smbToDateTimes.Where(f => data.yearFactIds.Contains(f.uidSmbGtm)).ToArray();


                        var plannedWells = plannedByYear.Where(IsPlannedWell).ToArray();

                        var withFactFullWells = wellWithUnloadedWells.Where(IsPlannedSmbWell).ToArray();


                        // Columns K to M: plan wells drilling in the year, how many of those
                        // started before endPeriod, and actual wells drilling within the window.
                        SetExcelValue(GetWorksheet(i), 11, row,
                        plannedWells.Length);

                        SetExcelValue(GetWorksheet(i), 12, row,
                            plannedWells.Count(IsPlannedWellStarted));

                        SetExcelValue(GetWorksheet(i), 13, row,
                            withFactFullWells.Length);

                        // Columns R to T: plan wells due to finish drilling in the year, how many
                        // of those finished before endPeriod, and actual wells that finished
                        // within the window.
                        var factFullPlans = plannedByYear.Where(IsFactFullPlan).ToArray();
                        var plannedSmbWells = wellWithUnloadedWells.Where(IsFactFullSmbWell).ToArray();

                        SetExcelValue(GetWorksheet(i), 18, row,
                            factFullPlans.Length);

                        SetExcelValue(GetWorksheet(i), 19, row,
                            factFullPlans.Count(IsFactFullPlanStarted));
                        SetExcelValue(GetWorksheet(i), 20, row,
                            plannedSmbWells.Length);
                    }

                    // The year's works and wells: plan works on the year's sheet, fact works up to
                    // the actualization; wells in drilling in the year, and those to finish it,
                    // by plan (all year, by the actualization) and in fact.
                    bool IsDrawnPlanWork(PlanWellInfo.PlanWork work) => work.BeginDate < starPeriod.AddYears(1) && work.EndDate > starPeriod;
                    // A fact work starting after endPeriod is not drawn in its year.
                    bool IsDrawnFactWork(PlanWellInfo.PlanWork work) => work.BeginDate < endPeriod && work.EndDate > starPeriod;
                    // A well without a plan end counts only in the year of its start. With a begin
                    // of 2023-11-01 and an end of 2024-02-01, it counts in both 2023 and 2024.
                    bool IsPlannedWell(PlanWellInfo well) => well.DrillBegin < starPeriod.AddYears(1) && (well.DrillEnd ?? well.DrillBegin) >= starPeriod;
                    bool IsPlannedWellStarted(PlanWellInfo well) => well.DrillBegin < endPeriod;
                    // A null actual start makes the lifted comparison false, so such wells are
                    // never counted; a null actual end counts as still drilling.
                    bool IsPlannedSmbWell(CRS_smb_well well) => well.drillBeginActual < endPeriod && (well.drillEndActual == null || well.drillEndActual >= starPeriod);
                    // Wells without a plan end are never counted as finishing.
                    bool IsFactFullPlan(PlanWellInfo well) => well.DrillEnd >= starPeriod && well.DrillEnd < starPeriod.AddYears(1);
                    bool IsFactFullPlanStarted(PlanWellInfo well) => well.DrillEnd < endPeriod;
                    // Likewise, a null actual end never counts as finished.
                    bool IsFactFullSmbWell(CRS_smb_well well) => well.drillEndActual >= starPeriod && well.drillEndActual < endPeriod;

                }
                CrsHelper.WriteEntry(Log, "График ПРБ построен");
                CrsHelper.FlushLog();

                // Years and fact penetration that the sheets show: a year of the request (within
                // the report period), with plan works or fact penetration in it.
                bool IsReportYear(int year) => year >= startDateInclusive.Year && year <= finalDateExclusive.AddTicks(-1).Year;
                bool IsPlanYear(int year) => data.years.Contains(year);
                // Fact years past the actualization year are left out, e.g. 2025 when actualDate
                // falls in 2024.
                bool IsFactYear(int year) => data.years.Contains(year) && year <= actualDate.Year;
                bool HasYearData(int year) => data.allYearsWithData.Contains(year);
                // Reads data.years at call time, after the narrowing to years with data.
                bool IsReportFactWork(CRS_smb_well_penetration work) => data.years.Contains(work.year);
            }
            catch (Exception e)
            {
                // Every exception, including one from Single or from bad JSON, is logged with its
                // text and traced but not rethrown. The caller then sees a normal return with
                // whatever was already written.
                CrsHelper.WriteException(Log, e, e.ToString());
                CrsHelper.FlushLog();
                TraceError(e);

            }
        }

        /// <summary>
        /// Per-build state shared by DoBuildReport and its local functions.
        /// </summary>
        private sealed class PrbData
        {
            /// <summary>
            /// The report years, narrowed in turn: requested or from the period, within the period,
            /// then with data.
            /// </summary>
            public int[] years;
            public Guid[] yearFactIds;
            /// <summary>
            /// Per actual well, the merged interval of its actual drilling dates, drawn as the
            /// moving work.
            /// </summary>
            public Dictionary<Guid, Tuple<DateTime, DateTime>> peredvFact;
            /// <summary>
            /// Years having either fact penetration up to the actualization year, or a plan work
            /// that starts or ends in them.
            /// </summary>
            public int[] allYearsWithData;
        }

    }
}
