/*
 * Builds the drilling penetration Excel report for one chosen day, with day, month-to-date and
 * year-to-date plan and fact figures. The reporting window ends at the next day or at the latest
 * recorded data row, whichever is earlier. Fact wells come from the actual azimuth survey list
 * joined with well tables. Plan wells come from non-deleted plan records. Both are tagged FACT or
 * BP, grouped per subsidiary and drilling company into DrillDoInfo rows, and written to one
 * worksheet block per subsidiary through InsertRow. A notes cell showing the window end is added
 * last.
 */
using System;
using System.Data;
using System.Linq;
using crs.Api;
using Crs.Db;
using crs.Helpers;
using crs.model.Reports;
using DocumentFormat.OpenXml.Drawing;
using NLog;
using OfficeOpenXml;
using OfficeOpenXml.Style;

namespace crs.reports.FactReports
{
    [ReportGuid("{3B816F6C-1AEB-4D8B-96A2-47CC415DC228}")]
    internal sealed partial class RefactОперативнаяИнформацияПоБурениюПроходка : CrsExcelReportBuilderBase
    {
        /// <summary>
        /// One output row per (subsidiary, drilling company) pair, holding plan and fact totals
        /// filled in the grouping step of CreateReport.
        /// </summary>
        private class DrillDoInfo
        {
            /// <summary>
            /// Guid.Empty when the source record had no subsidiary id; rows with that id still form
            /// their own group.
            /// </summary>
            public Guid DzoId;
            public string DzoShortName;
            /// <summary>
            /// Empty string when the company id was not found among the upper-org names, so all
            /// such wells for one subsidiary share a single row.
            /// </summary>
            public string CmpName;
            /// <summary>
            /// Count of wells whose ExplorationEnd falls from the start of the month up to, but not
            /// including, the window end; BP records count toward PlanWells and FACT records toward
            /// FactWells.
            /// </summary>
            public int PlanWells;
            public int FactWells;

            /// <summary>
            /// Zbs fields hold totals for DrillTypeEnum.ЗБС wells, which are all wells whose
            /// WELL_TYPE is neither 3 nor 12.
            /// </summary>
            public double DayPlanZbs;
            public double DayFactZbs;
            public double MonthPlanZbs;
            public double MonthFactZbs;
            public double YearPlanZbs;
            public double YearFactZbs;

            /// <summary>
            /// Prb fields hold totals for wells mapped to DrillTypeEnum.ПРБ (WELL_TYPE 12).
            /// </summary>
            public double DayPlanPrb;
            public double DayFactPrb;
            public double MonthPlanPrb;
            public double MonthFactPrb;
            public double YearPlanPrb;
            public double YearFactPrb;

            /// <summary>
            /// Eb fields hold totals for wells mapped to DrillTypeEnum.Нафта (WELL_TYPE 3).
            /// </summary>
            public double DayPlanEb;
            public double DayFactEb;
            public double MonthPlanEb;
            public double MonthFactEb;
            public double YearPlanEb;
            public double YearFactEb;
        }

        /// <summary>
        /// Template workbook name handed to the base builder.
        /// </summary>
        public override string GetReportTemplate() => "Оперативная информация по бурению.xlsx";

        /// <summary>
        /// Runs the whole pipeline inside one DrillingDataContext, from window bounds through org
        /// lookups, well loading and grouping to worksheet output, then returns the file registered
        /// by AddFileToResult.
        /// </summary>
        protected override file CreateReport(ReportParameters parameters)
        {
            var dateParameter = parameters.date;

            // Tick counter shared by the three timing log lines below, which convert the elapsed
            // ticks to milliseconds.
            long startTime = DateTime.Now.Ticks;
            Log.Info("Запущено построение отчёта Оперативная информация по бурению");

            DateTime latestRowReport;
            // The cache source is disposed right after the single value is read. Only the latest
            // row time is kept, as the upper limit of the window.
            using (var calc = KnownSideTableCacheSource.For<AzimuthSurveyInfo, DateTime>(МодельАзСтанции.GetMaxRowTime))
            {
                latestRowReport = calc.SingleValue();
            }

            Log.Info($"Время получения maxRowDateTime: {(DateTime.Now.Ticks - startTime) / TimeSpan.TicksPerMillisecond} мс");

            // Keeps the window from running past data that exists. When the latest row falls
            // inside the chosen day, the window ends at that row instead of at the next day. The
            // next-day value keeps any time-of-day carried by the parameter.
            DateTime finalDateExclusive = dateParameter.AddDays(1);
            if (finalDateExclusive > latestRowReport)
            {
                finalDateExclusive = latestRowReport;
            }
            // The leading carriage return puts this line under the notes heading when it is joined
            // into the text written near the end of the method.
            string SourceReport = "\rКонец отчётного (текущего) дня: " + finalDateExclusive.ToString("yyyy-MM-dd HH:mm");

            // All three window starts drop the time of day, so they begin at midnight. The end
            // bound is finalDateExclusive in every case.
            var startOfDay = new DateTime(dateParameter.Year, dateParameter.Month, dateParameter.Day);
            var startOfMonth = new DateTime(dateParameter.Year, dateParameter.Month, 1);
            var startOfYear = new DateTime(dateParameter.Year, 1, 1);

            var reader = new PublicReader();
            const string fileName = "data.xlsx";
            // The workbook is built in memory under a fixed name and becomes the result only
            // through AddFileToResult.
            var myFile = new file(CrsExcelReportBuilderBase.XlsxMimeType, fileName);

            file report;
            using (DrillingDataContext ddc = new DrillingDataContext())
            using (var _ = new QueryMonitor(1000))
            {
                // Each upper-org row links an org id (gtm) to its parent subsidiary (DzoId). The
                // two id arrays derived from it decide which fact and plan wells enter the report.
                var allGtms = ddc.UpperOrgs
                    .Select(o => new { gtm = o.ORG_MODIF_ID, DzoId = o.UPPER_ORG })
                    .ToArray();

                var gtmIds = allGtms.Select(g => g.gtm).ToArray();
                // Distinct subsidiary ids: several orgs can share one parent.
                var dzoIds = allGtms.GroupBy(g => g.DzoId).Select(g => g.Key).ToArray();

                // Org can hold several rows for one id, so only the first per id is kept. Without
                // this, ToDictionary would throw on the duplicate key.
                var allGtmsNames = ddc.Org
                    .Where(s => gtmIds.Contains(s.ORG_MODIF_ID))
                    .GroupBy(p => p.ORG_MODIF_ID)
                    .Select(p => p.First())
                    .Select(p => new {dbid = (Guid)p.ORG_MODIF_ID, name = p.NAME})
                    .ToDictionary(p => p.dbid);

                var dzosNamesDict = ddc.Org
                    .Where(s => dzoIds.Contains(s.ORG_MODIF_ID))
                    .GroupBy(p => p.ORG_MODIF_ID)
                    .Select(p => p.First())
                    .Select(p => new {dbid = (Guid)p.ORG_MODIF_ID, name = p.NAME})
                    .ToDictionary(p => p.dbid);

                // Local predicates run in memory, which is why both queries below call ToArray
                // before applying them.
                bool IsApprovedWell(WellInfo f) => gtmIds.Contains(f.SmbGtmId);
                bool IsApprovedDzoWellWeb(PlanWellInfo f) => dzoIds.Contains(f.SmbDzoId);
                bool BPActiveNow(Tuple<TypeOfWellInfo, WellInfo> f) => f.Item2.MonthData(startOfYear, finalDateExclusive).Sum(g => WellInfoCalculator.GetEffectivePenetration(g)) > 0;

                // Actual effective penetration inside the day window, keyed by gtm id. A key with
                // several rows is summed in full when the day fact totals are built.
                var dayData = reader
                    .GetHookLoadDepthAndAbsoluteMark(startOfDay, finalDateExclusive, ddc)
                    .Select(p => new { p.uidSmbGtm, p.effPenetrationActual })
                    .ToLookup(p => p.uidSmbGtm);

                // Fact wells, excluding templates with WELL_TYPE 7 or 9. Type 3 maps to Нафта,
                // type 12 to ПРБ and every other type to ЗБС.
                var statItems = (from f in ddc.AzimuthSurveyInfo.GetActualAzimuthSurveyList()
                                 join m in ddc.Well on f.WellID equals m.ID
                                 join w in ddc.WELL_TEMPLATE on m.ID equals w.ID
                                 where (w.WELL_TYPE != 7 && w.WELL_TYPE != 9)
                                 select new WellInfo
                                 {
                                     // Missing ids become Guid.Empty, which fails IsApprovedWell
                                     // unless Guid.Empty is itself a listed gtm id.
                                     SmbGtmId = f.PAD_ID ?? Guid.Empty,
                                     DrillType = w.WELL_TYPE == 3 ? DrillTypeEnum.Нафта : w.WELL_TYPE == 12 ? DrillTypeEnum.ПРБ : DrillTypeEnum.ЗБС,
                                     Deep = f.WELL_DEPTH.ToSingle(),
                                     DeepTvd = f.TZAB.ToSingle(),
                                     DrillEnd = f.DRILL_END,
                                     SmbDzoId = f.DZO_ID ?? Guid.Empty,
                                     SmbOrgId = f.TBU_ID ?? Guid.Empty,
                                     DrillCompanyName = (allGtmsNames.ContainsKey(f.TBU_ID ?? Guid.Empty) ? allGtmsNames[f.TBU_ID ?? Guid.Empty].name : ""),
                                     SmbAzimuthSurveyUID = f.AZIMUTH_SURVEY_ID,
                                     IsExportToExcel = true
                                 })
                    .Where(IsApprovedWell)
                    .ToArray()
                    .Select(f => new Tuple<TypeOfWellInfo, WellInfo>(TypeOfWellInfo.FACT, f));
                // Only plan rows with IsDeleted equal to 0 whose subsidiary is among the listed
                // parents are kept.
                var planItems = ddc.PlanWellInfos.Where(f => f.IsDeleted == 0).ToArray().Where(IsApprovedDzoWellWeb).Select(f => new Tuple<TypeOfWellInfo, WellInfo>(TypeOfWellInfo.BP, f));

                // Fact and plan tuples share one sequence, so the grouping sees both kinds in the
                // same group and each total filters on Item1.
                var allItems = statItems.Concat(planItems);

                // Groups by subsidiary and company name. Month and year totals sum
                // GetEffectivePenetration over MonthData from the period start to the window end.
                // Day fact sums the dayData entries whose gtm id belongs to a FACT well of that
                // type in the group. Day plan is the month-to-window-end plan divided by the days
                // in the month: a 620 plan in a 31-day month gives 20. Rows are then grouped per
                // subsidiary and ordered by name, then id.
                var dzoTree = allItems.GroupBy(
                    g => new { g.Item2.SmbDzoId, g.Item2.DrillCompanyName })
                    .Select(
                        f => new DrillDoInfo()
                        {
                            CmpName = f.Key.DrillCompanyName,
                            DzoId = f.Key.SmbDzoId,
                            DzoShortName = dzosNamesDict.ContainsKey(f.Key.SmbDzoId) ? dzosNamesDict[f.Key.SmbDzoId].name : "",

                            DayFactEb = dayData.Where(a => f.Where(g => g.Item1 == TypeOfWellInfo.FACT && g.Item2.DrillType == DrillTypeEnum.Нафта).Select(g => g.Item2.SmbGtmId).ToArray().Contains(a.Key)).Sum(a => a.Sum(g => g.effPenetrationActual)),
                            DayPlanEb =
                                f.Where(g => g.Item1 == TypeOfWellInfo.BP && g.Item2.DrillType == DrillTypeEnum.Нафта)
                                    .SelectMany(g => g.Item2.MonthData(startOfMonth, finalDateExclusive))
                                    .Sum(g => WellInfoCalculator.GetEffectivePenetration(g)) / DateTime.DaysInMonth(startOfMonth.Year, startOfMonth.Month),
                            MonthPlanEb =
                                f.Where(g => g.Item1 == TypeOfWellInfo.BP && g.Item2.DrillType == DrillTypeEnum.Нафта)
                                    .SelectMany(g => g.Item2.MonthData(startOfMonth, finalDateExclusive))
                                    .Sum(g => WellInfoCalculator.GetEffectivePenetration(g)),
                            MonthFactEb =
                                f.Where(g => g.Item1 == TypeOfWellInfo.FACT && g.Item2.DrillType == DrillTypeEnum.Нафта)
                                    .SelectMany(g => g.Item2.MonthData(startOfMonth, finalDateExclusive))
                                    .Sum(g => WellInfoCalculator.GetEffectivePenetration(g)),
                            YearFactEb =
                                f.Where(g => g.Item1 == TypeOfWellInfo.FACT && g.Item2.DrillType == DrillTypeEnum.Нафта)
                                    .SelectMany(g => g.Item2.MonthData(startOfYear, finalDateExclusive))
                                    .Sum(g => WellInfoCalculator.GetEffectivePenetration(g)),
                            YearPlanEb =
                                f.Where(g => g.Item1 == TypeOfWellInfo.BP && g.Item2.DrillType == DrillTypeEnum.Нафта)
                                    .SelectMany(g => g.Item2.MonthData(startOfYear, finalDateExclusive))
                                    .Sum(g => WellInfoCalculator.GetEffectivePenetration(g)),

                            DayFactZbs = dayData.Where(a => f.Where(g => g.Item1 == TypeOfWellInfo.FACT && g.Item2.DrillType == DrillTypeEnum.ЗБС).Select(g => g.Item2.SmbGtmId).ToArray().Contains(a.Key)).Sum(a => a.Sum(g => g.effPenetrationActual)),
                            DayPlanZbs =
                                f.Where(g => g.Item1 == TypeOfWellInfo.BP && g.Item2.DrillType == DrillTypeEnum.ЗБС)
                                    .SelectMany(g => g.Item2.MonthData(startOfMonth, finalDateExclusive))
                                    .Sum(g => WellInfoCalculator.GetEffectivePenetration(g)) / DateTime.DaysInMonth(startOfMonth.Year, startOfMonth.Month),
                            MonthPlanZbs =
                                f.Where(g => g.Item1 == TypeOfWellInfo.BP && g.Item2.DrillType == DrillTypeEnum.ЗБС)
                                    .SelectMany(g => g.Item2.MonthData(startOfMonth, finalDateExclusive))
                                    .Sum(g => WellInfoCalculator.GetEffectivePenetration(g)),
                            MonthFactZbs =
                                f.Where(g => g.Item1 == TypeOfWellInfo.FACT && g.Item2.DrillType == DrillTypeEnum.ЗБС)
                                    .SelectMany(g => g.Item2.MonthData(startOfMonth, finalDateExclusive))
                                    .Sum(g => WellInfoCalculator.GetEffectivePenetration(g)),
                            YearFactZbs =
                                f.Where(g => g.Item1 == TypeOfWellInfo.FACT && g.Item2.DrillType == DrillTypeEnum.ЗБС)
                                    .SelectMany(g => g.Item2.MonthData(startOfYear, finalDateExclusive))
                                    .Sum(g => WellInfoCalculator.GetEffectivePenetration(g)),
                            YearPlanZbs =
                                f.Where(g => g.Item1 == TypeOfWellInfo.BP && g.Item2.DrillType == DrillTypeEnum.ЗБС)
                                    .SelectMany(g => g.Item2.MonthData(startOfYear, finalDateExclusive))
                                    .Sum(g => WellInfoCalculator.GetEffectivePenetration(g)),

                            DayFactPrb = dayData.Where(a => f.Where(g => g.Item1 == TypeOfWellInfo.FACT && g.Item2.DrillType == DrillTypeEnum.ПРБ).Select(g => g.Item2.SmbGtmId).ToArray().Contains(a.Key)).Sum(a => a.Sum(g => g.effPenetrationActual)),
                            DayPlanPrb =
                                f.Where(g => g.Item1 == TypeOfWellInfo.BP && g.Item2.DrillType == DrillTypeEnum.ПРБ)
                                    .SelectMany(g => g.Item2.MonthData(startOfMonth, finalDateExclusive))
                                    .Sum(g => WellInfoCalculator.GetEffectivePenetration(g)) / DateTime.DaysInMonth(startOfMonth.Year, startOfMonth.Month),
                            MonthPlanPrb =
                                f.Where(g => g.Item1 == TypeOfWellInfo.BP && g.Item2.DrillType == DrillTypeEnum.ПРБ)
                                    .SelectMany(g => g.Item2.MonthData(startOfMonth, finalDateExclusive))
                                    .Sum(g => WellInfoCalculator.GetEffectivePenetration(g)),
                            MonthFactPrb =
                                f.Where(g => g.Item1 == TypeOfWellInfo.FACT && g.Item2.DrillType == DrillTypeEnum.ПРБ)
                                    .SelectMany(g => g.Item2.MonthData(startOfMonth, finalDateExclusive))
                                    .Sum(g => WellInfoCalculator.GetEffectivePenetration(g)),
                            YearFactPrb =
                                f.Where(g => g.Item1 == TypeOfWellInfo.FACT && g.Item2.DrillType == DrillTypeEnum.ПРБ)
                                    .SelectMany(g => g.Item2.MonthData(startOfYear, finalDateExclusive))
                                    .Sum(g => WellInfoCalculator.GetEffectivePenetration(g)),
                            YearPlanPrb =
                                f.Where(g => g.Item1 == TypeOfWellInfo.BP && g.Item2.DrillType == DrillTypeEnum.ПРБ)
                                    .SelectMany(g => g.Item2.MonthData(startOfYear, finalDateExclusive))
                                    .Sum(g => WellInfoCalculator.GetEffectivePenetration(g)),

                            PlanWells = f.Count(g => g.Item1 == TypeOfWellInfo.BP && g.Item2.ExplorationEnd.HasValue && g.Item2.ExplorationEnd.Value < finalDateExclusive && g.Item2.ExplorationEnd.Value >= startOfMonth),
                            FactWells = f.Count(g => g.Item1 == TypeOfWellInfo.FACT && g.Item2.ExplorationEnd.HasValue && g.Item2.ExplorationEnd.Value < finalDateExclusive && g.Item2.ExplorationEnd.Value >= startOfMonth),
                        })
                    .GroupBy(p => new { p.DzoId, p.DzoShortName })
                    .OrderBy(f => f.Key.DzoShortName)
                    .ThenBy(f => f.Key.DzoId);

                // All subsidiary blocks go on this single worksheet.
                var wsDzoProd = myFile.AddWorksheet("Производственное бурение");

                // dzoTree is a deferred query, so both Count and Skip re-run the grouping on each
                // pass.
                for (int i = 0; i < dzoTree.Count(); i++)
                {
                    // Builds an address in column number i+1 at row f+9. For the third subsidiary
                    // (i=2) and offset 0, the row is 9 in column number 3.
                    string GetCellAddress(int f) => Help.GetColumnByNumber(i + 1) + (f + 9);

                    // Takes the i-th subsidiary group as the list of its company rows.
                    var cmpTreeProd = dzoTree.Skip(i).First().ToList();

                    // Writes one subsidiary's company rows through the address builder for column
                    // i.
                    InsertRow(wsDzoProd, GetCellAddress, i, cmpTreeProd, finalDateExclusive);
                }

                // Writes the notes heading plus the window end text, left and top aligned, with no
                // borders or fill.
                InsetFormattedCell(wsDzoProd, 120, $"\rДополнительные пояснения\r{SourceReport}", ExcelHorizontalAlignment.Left, ExcelVerticalAlignment.Top, ExcelBorderStyle.None, ExcelBorderStyle.None, ExcelBorderStyle.None, ExcelBorderStyle.None, ExcelFillStyle.None, System.Drawing.Color.White, false);
                // Merges a fixed block below the data as the notes area.
                wsDzoProd.Cells[$"B128:H132"].Merge = true;

                // The returned file is what the method hands back to the caller.
                report = AddFileToResult(fileName, myFile);
            }

            // Logs total elapsed time and the produced file name once the data context has been
            // disposed.
            Log.Info($"Завершено построение отчёта Оперативная информация по бурению: {(DateTime.Now.Ticks - startTime) / TimeSpan.TicksPerMillisecond} мс, имя файла: {report.Name}");
            return report;
        }
    }
}
