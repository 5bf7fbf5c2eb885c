/*
 * Builds a worksheet with one row per well per calendar month in the requested range, holding
 * reference data, contractor names, lost-time hours, penetration and time totals, Excel formula
 * ratios, optional financial amounts and incident counts. The enum CrsEtalonReportColumn drives
 * the layout: its values are both the header order and the 1-based column numbers that data cells
 * are written to. For each month the method loads the GTM ids in scope, filters the well infos to
 * them, and builds lookups keyed by the well's SmbGtmId. Each well then gets a row filled from
 * those lookups. After all months, columns are auto-fitted and the header plus data rows are
 * wrapped in an Excel table with a totals row.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using crs.Api;
using static crs.Api.ParameterOut;
using crs.Helpers;
using Crs.Db;
using Crs.Db.Integration.Smb;
using crs.model.Reports;
using LinqToDB;
using NPOI.SS.Util;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using OfficeOpenXml.Style.XmlAccess;
using OfficeOpenXml.Table;
using DataType = System.ComponentModel.DataAnnotations.DataType;

#endregion

namespace crs.reports.FactReports
{
    internal partial class CrsEtalonReport:CrsReportBase
	{
        /// <summary>
        /// Adds a sheet to the given workbook and fills it from ctx. tMaxExclusive bounds the month
        /// list, objects and objectType narrow the GTM selection, and cultureInfo supplies the
        /// month names written in column 2.
        /// </summary>
        private void CreateMonthByMonthSheet(DateTime tMinInclusive, DateTime tMaxExclusive, Guid[] objects, Guid objectType, CrsContext ctx, ExcelWorkbook workbook, System.Globalization.CultureInfo cultureInfo)
        {
            Func<int, int> mkFuncMonth, mkFuncYear;
            Func<DateTime, DateTime> mkFuncGenerator;
            // Takes only the month-step generator for the month grouping mode; the month and year
            // functions are received but not used below.
            CrsAnaliticHelperEx.GetPeriodFunctions(PeriodGroupModeEnum.Month, out mkFuncMonth, out mkFuncYear, out mkFuncGenerator);
            // Steps from tMinInclusive with the generator while the date is below tMaxExclusive,
            // keeps one date per year/month pair and sorts them chronologically; each resulting
            // date starts one report month.
            var mkItems = EnumerableEx.Generate(tMinInclusive, f => f < tMaxExclusive, mkFuncGenerator, f => f).Distinct(f => new {f.Year, f.Month}).OrderBy(f=>f.Year).ThenBy(f=>f.Month).ToArray();
            // Maps each lost-time reason id to its root reason id, so the NPV columns below can
            // group items by root reason rather than by detailed reason.
            var lttRootNameMap = CrsDataHelper.CreateLostTimeReason2RootReasonMap(ctx);
            // Keeps only the Item2 part of each root-company entry; contractor cells prefer this
            // value and fall back to the contractor's own name when the company is not found.
            var company2RootLookup = CrsDataHelper.CreateCompany2RootMap(ctx).ToDictionary(f => f.Key, f => f.Value.Item2);
            // Groups documents by object id; indexing an ILookup with an absent key yields an
            // empty sequence, so wells with no documents get default values in the document date
            // columns.
            var gtmRdDocs = CrsDataHelper.GetRdDocsQuery(ctx).ToLookup(f => f.ObjectId);
            var workSheet = workbook.Worksheets.Add("Данные");
            // Distinct drops enum members that share a numeric value, so each header is written
            // once; Enum.GetValues returns values in ascending numeric order.
            var columns = Enum.GetValues(typeof(CrsEtalonReportColumn)).Cast<CrsEtalonReportColumn>().Distinct().ToArray();
            // Headers are written by position 1, 2, 3… while data cells use (int)column, so they
            // line up only while the enum values run from 1 without gaps.
            var idx = 1;
            foreach (var column in columns)
            {
                var displayName = column.GetEnumDisplayName(true);
                workSheet.Cells[2, idx++].Value = displayName;
            }

            // The named style is created only when no style of that name exists yet, so a workbook
            // that already holds it reuses it.
            if (workSheet.Workbook.Styles.NamedStyles.FirstOrDefault(f => f.Name == "crsHeaderStyle") == null)
            {
                var headerStyle = workSheet.Workbook.Styles.CreateNamedStyle("crsHeaderStyle");
                headerStyle.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                headerStyle.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
            }

            // Row 1 holds group captions merged over fixed column spans above the per-column
            // headers in row 2.
            workSheet.Cells[1, 1].Value = "Справочная информация";
            var cmnMerge = workSheet.Cells[1, 1, 1, 22];
            cmnMerge.Merge = true;
            cmnMerge.StyleName = "crsHeaderStyle";

            workSheet.Cells[1, 37].Value = "Подрядчики";
            var wbsMerge = workSheet.Cells[1, 37, 1, 47];
            wbsMerge.Merge = true;
            wbsMerge.StyleName = "crsHeaderStyle";

            workSheet.Cells[1, 48].Value = "НПВ общее, ч";
            var wlsMerge = workSheet.Cells[1, 48, 1, 54];
            wlsMerge.Merge = true;
            wlsMerge.StyleName = "crsHeaderStyle";

            workSheet.Cells[1, 55].Value = "НПВ, ч";
            var wrkMerge = workSheet.Cells[1, 55, 1, 61];
            wrkMerge.Merge = true;
            wrkMerge.StyleName = "crsHeaderStyle";

            workSheet.Cells[1, 62].Value = "Затраты";
            var wwpMerge = workSheet.Cells[1, 62, 1, 66];
            wwpMerge.Merge = true;
            wwpMerge.StyleName = "crsHeaderStyle";

            // Row 2 is the header row; idx is incremented before each well is written, so the
            // first data row is 3.
            idx = 2;

            foreach (var mkItem in mkItems)
            {
                var tp = mkItem;
                // Each month window is [tp, tp + 1 month); nextTp is also the cut-off for all
                // cumulative values below.
                var nextTp = tp.AddMonths(1);
                // The GTM ids in scope for this month; every per-month query below is filtered to
                // them.
                var uidGtms = GetGtmIds(ctx, Identity, tp, nextTp, objects: objects, objectType: objectType);
                var smbWells = CrsDataHelper.GetWellInfos(ctx, Identity);
                // Rows are ordered by the four name columns, so within a month the sheet reads
                // grouped by those names in turn.
                var smb = smbWells.Where(f => uidGtms.Contains(f.SmbGtmId)).OrderBy(f => f.DzoShortName)
                    .ThenBy(f => f.LocalityName).ThenBy(f => f.ClusterName).ThenBy(f => f.WellName).ToArray();
                // Contractor rows for the month's GTMs, keyed by GTM id; the short contractor name
                // is preferred over the full one.
                var smbWellContractor = ctx.CRS_smb_well_contractor.Where(f => uidGtms.Contains(f.uidSmbGtm))
                    .Select(f => new
                    {
                        f.uidSmbGtm,
                        f.uidContractorLine,
                        f.uidContractor,
                        contractorName = f.contractorShortName ?? f.contractorName,
                    })
                    .ToLookup(f => f.uidSmbGtm);

                // Cementing contractors per well stage, keyed by GTM id, for the casing-stage
                // contractor columns.
                var stageContractorMap = 
                    ctx.GetTable<CRS_smb_well_stage>().Where(f => uidGtms.Contains(f.uidSmbGtm))
                        .Select(f => new {
                            f.uidSmbGtm,
                            f.uidStageKind,
                            f.uidCementContractor,
                            contractorName = f.cementContractorName,
                        })
                    .ToLookup(f => f.uidSmbGtm);

                var spp = CrsDataHelper.GetSmbWell2SppLookup(ctx, Identity);

                // Only incident start times are kept per GTM id; they are counted against the
                // month window further down.
                var incidentCache = CrsDataHelper.GetIncidentsFromCache(ctx)
                    .ToLookup(f => f.UidGtm, f => f.TimeBegin);

                var t1 = tp;
                var t2 = nextTp;

                // Number, date and currency styles are checked by name before each month and
                // created at most once for the workbook.
                if (workSheet.Workbook.Styles.NamedStyles.FirstOrDefault(f => f.Name == "crsNumericStyle") == null)
                {
                    var numericStyle = workSheet.Workbook.Styles.CreateNamedStyle("crsNumericStyle");
                    numericStyle.Style.Numberformat.Format = "0.00";
                }

                if (workSheet.Workbook.Styles.NamedStyles.FirstOrDefault(f => f.Name == "crsDateStyle") == null)
                {
                    var dateStyle = workSheet.Workbook.Styles.CreateNamedStyle("crsDateStyle");
                    dateStyle.Style.Numberformat.Format = "dd.MM.yyyy";
                }

                if (workSheet.Workbook.Styles.NamedStyles.FirstOrDefault(f => f.Name == "crsCurrencyStyle") == null)
                {
                    var currencyStyle = workSheet.Workbook.Styles.CreateNamedStyle("crsCurrencyStyle");
                    currencyStyle.Style.Numberformat.Format = "### ### ### ##0.00 ₽";
                }
                // Stays null unless the identity may read financial data; every use below sits
                // inside the same applyFinData check.
                ILookup<Guid, IvSapAmmountBySet> sapAmmountLookup = null;
                var applyFinData = CrsDataHelper.IsFinReader(Identity);
                if (applyFinData)
                {
                    var gtmIds1 = CrsHelper.CrsToHashSet(smb.Select(f => f.SmbGtmId));
                    sapAmmountLookup =
                        CrsDataHelper.GetIvSapAmmountBySet(ctx, Identity, gtmIds1)
                            .ToLookup(f => f.SmbGtmId);
                }

                // One row per well; idx advances even if later cell writes leave most of the row
                // blank.
                foreach (var wellInfo in smb)
                {
                    idx++;
                    // True only when drilling ended in this month. The cumulative "since start"
                    // columns are filled only on that row, so each well's totals appear once, in
                    // its completion month.
                    var isDrilledInPeriod = wellInfo.DrillEnd.HasValue && wellInfo.DrillEnd.Value.Year == tp.Year &&
                                            wellInfo.DrillEnd.Value.Month == tp.Month;
                    var isExploratedInPeriod = wellInfo.ExplorationEnd.HasValue &&
                                               wellInfo.ExplorationEnd.Value.Year == tp.Year &&
                                               wellInfo.ExplorationEnd.Value.Month == tp.Month;
                    // Month-only slices (local…) feed the per-month columns; slices up to nextTp
                    // (till…) feed the cumulative ones.
                    var localData = wellInfo.MonthData().Where(f => f.Year == tp.Year && f.Month == tp.Month).ToArray();
                    var localNpvs =
                        wellInfo.GetNpvItems().Where(f => f.Year == tp.Year && f.Month == tp.Month).ToArray();
                    
                    var tillData = wellInfo.MonthData().Where(f => f.Date < nextTp).ToArray();
                    var tillNpvs = wellInfo.GetNpvItems().Where(f => f.Date < nextTp).ToArray();
                    
                    var localMonthData = wellInfo.MonthData().Where(f => f.Year == tp.Year && f.Month == tp.Month).ToArray();
                    var tillMonthData = wellInfo.MonthData().Where(f => f.Date < nextTp).ToArray();
                    
                    workSheet.Cells[idx, 1].Value = tp.Year; //год
                    workSheet.Cells[idx, 2].Value = cultureInfo.DateTimeFormat.GetMonthName(tp.Month); // месяц
                    workSheet.Cells[idx, 3].Value = wellInfo.DzoShortName; //дзо
                    workSheet.Cells[idx, 4].Value = wellInfo.LocalityName; // лпдс
                    workSheet.Cells[idx, 5].Value = wellInfo.ClusterName; // куст
                    workSheet.Cells[idx, 6].Value = wellInfo.WellName; // скважина
                    workSheet.Cells[idx, 7].Value = wellInfo.DrillType.GetEnumDisplayName(true); // тип бурения
                    workSheet.Cells[idx, 8].Value = wellInfo.Dn7WellType.GetEnumDisplayName(true); // тип по ДН-7
                    workSheet.Cells[idx, 9].Value = GetDn7DisplayName(wellInfo.Dn7WellType, wellInfo.Dn7Code); // код по ДН-7
                    workSheet.Cells[idx, 10].Value = wellInfo.WellCategory.GetEnumDisplayName(true); // категория скважины
                    // The drilling contractor column is filled from the well's own drill company
                    // id, resolved to its root company when possible, instead of from the
                    // contractor lookup loop below.
                    if (wellInfo.DrillCompanyId != null) workSheet.Cells[idx, 37].Value = company2RootLookup.CrsGetValueOrDefault(wellInfo.DrillCompanyId.Value) ?? wellInfo.DrillCompanyName;
                    workSheet.Cells[idx, 11].Value = wellInfo.DrillBegin; // нчпр
                    workSheet.Cells[idx, 12].Value = wellInfo.DrillEnd; // квпр
                    workSheet.Cells[idx, 13].Value = wellInfo.ExplorationBegin; // начпск
                    workSheet.Cells[idx, 14].Value = wellInfo.ExplorationEnd; // кончпск
                    workSheet.Cells[idx, 15].Value = wellInfo.VnrBegin; // начвнр
                    workSheet.Cells[idx, 16].Value = wellInfo.VnrEnd; // конвнр
                    workSheet.Cells[idx, 17].Value = wellInfo.ExploitationBegin; // начэкс
                    workSheet.Cells[idx, 18].Value = wellInfo.DataVvodaVOsnovnyeFondy; // квоф
                    // Takes the first document date of the given type for this GTM, or the default
                    // value when none exists.
                    workSheet.Cells[idx, 19].Value = gtmRdDocs[wellInfo.SmbGtmId].Where(f=>f.DocTypeId == RefDocObject.Кс11).Select(f=>f.DocDate).FirstOrDefault(); // кс-11
                    workSheet.Cells[idx, 20].Value = gtmRdDocs[wellInfo.SmbGtmId].Where(f=>f.DocTypeId == RefDocObject.Кс14).Select(f=>f.DocDate).FirstOrDefault(); // кс-14
                    workSheet.Cells[idx, 21].Value = gtmRdDocs[wellInfo.SmbGtmId].Where(f=>f.DocTypeId == RefDocObject.Кс23).Select(f=>f.DocDate).FirstOrDefault(); // кс-16
                    workSheet.Cells[idx, 22].Value = wellInfo.MeasuredDepth; // глубина ствола

                    #region Подрядчики

                    // Maps each contractor column to the company-line ids whose contractors are
                    // listed in it; the GTI column accepts two lines.
                    var col2LineMap = new Dictionary<CrsEtalonReportColumn, Guid[]>();
                    col2LineMap.Add(CrsEtalonReportColumn.ПодрядчикПоБурению, new[] { ref_company_line.бурение_скважин});
                    col2LineMap.Add(CrsEtalonReportColumn.ПодрядчикПоСупервайзингу, new[] { ref_company_line.супервайзинг});
                    col2LineMap.Add(CrsEtalonReportColumn.ПодрядчикПоРастворномуСервису, new[] { ref_company_line.работа_с_буровым_раствором});
                    col2LineMap.Add(CrsEtalonReportColumn.ПодрядчикПоНнб, new[] { ref_company_line.ННБ});
                    col2LineMap.Add(CrsEtalonReportColumn.ПодрядчикПоДолотам, new[] { ref_company_line.поставщик_долот});
                    col2LineMap.Add(CrsEtalonReportColumn.ПодрядчикПоГти,
                        new[] {ref_company_line.ГТИ, ref_company_line.ГТИ_на_скважине});
                    col2LineMap.Add(CrsEtalonReportColumn.ПодрядчикПоЦементированию, new[] {ref_company_line.цементирование_колонн});

                    var lineMap = col2LineMap;

                    // Iterates the enum range by incrementing, so every value between the first
                    // and last contractor column must be a key in lineMap, or the indexer throws.
                    for (var col = CrsEtalonReportColumn.ПодрядчикПоБурению;
                        col <= CrsEtalonReportColumn.ПодрядчикПоЦементированию;
                        col++)
                    {
                        // The drilling contractor column is skipped here because it was already
                        // written from the well's drill company.
                        if (col != CrsEtalonReportColumn.ПодрядчикПоБурению)
                        {
                            // Resolves each contractor to its root-company value or name, drops
                            // blanks and duplicates and sorts; e.g. two rows for the same
                            // contractor and one for another give "A, B".
                            var items = smbWellContractor[wellInfo.SmbGtmId]
                                .Where(f => lineMap[col].Contains(f.uidContractorLine))
                                .Select(f => company2RootLookup.CrsGetValueOrDefault(f.uidContractor) ?? f.contractorName)
                                .Where(f => !string.IsNullOrWhiteSpace(f)).Distinct().OrderBy(f => f).ToArray();
                            // An empty join leaves the cell untouched, so wells without a
                            // contractor of that line show a blank cell.
                            var text = string.Join(", ", items);
                            if (!string.IsNullOrWhiteSpace(text)) workSheet.Cells[idx, (int) col].Value = text;
                        }
                    }

                    var stageMap = new Dictionary<CrsEtalonReportColumn, Guid[]>();
                    stageMap.Add(CrsEtalonReportColumn.ПодрядчикПоКреплениюНаправления, new[] { ref_stage_kind.StageNapravlenie});
                    stageMap.Add(CrsEtalonReportColumn.ПодрядчикПоКреплениюКондуктора, new[] { ref_stage_kind.StageConductor});
                    stageMap.Add(CrsEtalonReportColumn.ПодрядчикПоКреплениюЭк, new[] { ref_stage_kind.StageExploatation});
                    stageMap.Add(CrsEtalonReportColumn.ПодрядчикПоКреплениюХвостовика, new[] { ref_stage_kind.StageHvostovik});

                    var stageMap1 = stageMap;
                    for (var col = CrsEtalonReportColumn.ПодрядчикПоКреплениюНаправления;
                        col <= CrsEtalonReportColumn.ПодрядчикПоКреплениюХвостовика;
                        col++)
                    {
                        // Same joining as above for the casing-stage columns; each column matches
                        // one stage kind, and a null cement contractor id is coerced before lookup
                        // with the stage's contractor name as fallback.
                        var items1 = stageContractorMap[wellInfo.SmbGtmId].Where(f => stageMap1[col].Contains(f.uidStageKind))
                            .Select(f => company2RootLookup.CrsGetValueOrDefault(f.uidCementContractor ?? Guid.Empty) ?? f.contractorName)
                            .Where(f => !string.IsNullOrWhiteSpace(f)).Distinct().OrderBy(f => f).ToArray();
                        var text1 = string.Join(", ", items1);
                        if (!string.IsNullOrWhiteSpace(text1)) workSheet.Cells[idx, (int) col].Value = text1;
                    }
                    
                    #region ННБ

                    // Cumulative NPV hours by root reason are written only in the month drilling
                    // ended.
                    if (isDrilledInPeriod)
                    {
                        var col2ReasonMap = new Dictionary<CrsEtalonReportColumn, Guid>();
                        col2ReasonMap.Add(CrsEtalonReportColumn.АварииПоЗакБур, ref_losttime_reason.Аварии);
                        col2ReasonMap.Add(CrsEtalonReportColumn.ОсложненияПоЗакБур, ref_losttime_reason.Осложнения);
                        col2ReasonMap.Add(CrsEtalonReportColumn.ОсложненияГеологичПоЗакБур, ref_losttime_reason.ГеологическиеОсложнения);
                        col2ReasonMap.Add(CrsEtalonReportColumn.ЛиквБракаПоЗакБур, ref_losttime_reason.ЛиквидацияБрака);
                        col2ReasonMap.Add(CrsEtalonReportColumn.ПростоиПоЗакБур, ref_losttime_reason.Простои);
                        // ПростоиМетео holds several reasons; only the first one is matched here.
                        col2ReasonMap.Add(CrsEtalonReportColumn.ПростоиМетеоПоЗакБур, ref_losttime_reason.ПростоиМетео.FirstOrDefault());
                        col2ReasonMap.Add(CrsEtalonReportColumn.РемонтПоЗакБур, ref_losttime_reason.Ремонты);

                        var npvMap = col2ReasonMap;
                        for (var col = CrsEtalonReportColumn.АварииПоЗакБур;
                            col <= CrsEtalonReportColumn.РемонтПоЗакБур;
                            col++)
                        {
                            // Sums seconds of NPV items whose reason maps to this column's root
                            // reason and divides by 3600; e.g. 5400 s becomes 1.5 h. Zero sums
                            // leave the cell blank.
                            var value =
                                tillNpvs.Where(
                                        f => npvMap[col] ==
                                             lttRootNameMap.CrsGetValueOrDefault(f.LostTimeReasonId))
                                    .Sum(f => f.Duration)/3600d;
                            if (!value.IsZero()) workSheet.Cells[idx, (int) col].Value = value;
                        }
                    }

                    {
                        // Same per-reason hours, restricted to the current month and written for
                        // every well regardless of completion.
                        var col2ReasonMap = new Dictionary<CrsEtalonReportColumn, Guid>();
                        col2ReasonMap.Add(CrsEtalonReportColumn.АварииЗаКалПериод, ref_losttime_reason.Аварии);
                        col2ReasonMap.Add(CrsEtalonReportColumn.ОсложненияЗаКалПериод, ref_losttime_reason.Осложнения);
                        col2ReasonMap.Add(CrsEtalonReportColumn.ОсложненияГеологичЗаКалПериод, ref_losttime_reason.ГеологическиеОсложнения);
                        col2ReasonMap.Add(CrsEtalonReportColumn.ЛиквБракаЗаКалПериод, ref_losttime_reason.ЛиквидацияБрака);
                        col2ReasonMap.Add(CrsEtalonReportColumn.ПростоиЗаКалПериод, ref_losttime_reason.Простои);
                        col2ReasonMap.Add(CrsEtalonReportColumn.ПростоиМетеоЗаКалПериод, ref_losttime_reason.ПростоиМетео.FirstOrDefault());
                        col2ReasonMap.Add(CrsEtalonReportColumn.РемонтЗаКалПериод, ref_losttime_reason.Ремонты);

                        var npvMap = col2ReasonMap;
                        for (var col = CrsEtalonReportColumn.АварииЗаКалПериод;
                            col <= CrsEtalonReportColumn.РемонтЗаКалПериод;
                            col++)
                        {
                            var value =
                                localNpvs.Where(
                                        f => npvMap[col] ==
                                             lttRootNameMap.CrsGetValueOrDefault(f.LostTimeReasonId))
                                    .Sum(f => f.Duration) / 3600d;
                            if (!value.IsZero()) workSheet.Cells[idx, (int) col].Value = value;
                        }
                    }

                    #endregion
                    #endregion

                    // Penetration counts only intervals passing IsEffectivePenetration, while the
                    // combined column sums total penetration of every interval.
                    workSheet.Cells[idx, (int) CrsEtalonReportColumn.РотСкв].Value = localData.Where(f => f.IsEffectivePenetration()).Sum(f => f.Penetration); //рот скважины
                    workSheet.Cells[idx, (int) CrsEtalonReportColumn.РотСкнСовм].Value = localData.Sum(f => f.TotalPenetration); //рот скн совмест
                    // Durations are stored in seconds and written as days; 86400 s becomes 1.0.
                    workSheet.Cells[idx, (int) CrsEtalonReportColumn.ВремяРотСкв].Value = TimeSpan.FromSeconds(localData.Sum(f => f.Duration)).TotalDays; // время рот скважины
                    if (isDrilledInPeriod)
                    {
                        workSheet.Cells[idx, (int) CrsEtalonReportColumn.РотСкв_Закбур].Value = tillData.Where(f => f.IsEffectivePenetration()).Sum(f => f.Penetration); // рот скважины с начала бурения
                        workSheet.Cells[idx, (int) CrsEtalonReportColumn.РотСкнСовм_Закбур].Value = tillData.Sum(f => f.TotalPenetration); // рот скв совмест с начала бурения
                        workSheet.Cells[idx, (int) CrsEtalonReportColumn.ВремяРотСкв_Закбур].Value = TimeSpan.FromSeconds(tillData.Sum(f => f.Duration)).TotalDays; // время рот скн с начала бурения
                    }
                    // Month NPV in days; these day columns are the inputs of the ratio formulas
                    // below.
                    workSheet.Cells[idx, (int) CrsEtalonReportColumn.Нпв].Value = TimeSpan.FromSeconds(localNpvs.Sum(f => f.Duration)).TotalDays;
                    if (isDrilledInPeriod) workSheet.Cells[idx, (int) CrsEtalonReportColumn.Нпв_Закбур].Value = TimeSpan.FromSeconds(tillNpvs.Sum(f => f.Duration)).TotalDays; // нпв с начала бурения

                    // NPOI's ConvertNumToColString is zero-based, hence the "- 1": a column
                    // numbered 27 becomes index 26, i.e. "AA", and the row number is appended to
                    // form an address such as "AA5".
                    var addressPen = string.Concat(CellReference.ConvertNumToColString((int) CrsEtalonReportColumn.ВремяРотСкв - 1), idx.ToString());
                    var rotColAddress = string.Concat(CellReference.ConvertNumToColString((int) CrsEtalonReportColumn.Нпв - 1), idx.ToString());
                    var depthAddress = string.Concat(CellReference.ConvertNumToColString((int) CrsEtalonReportColumn.РотСкв - 1), idx.ToString());
                    // NPV time as a percent of rotation time; with 2 NPV days over 20 rotation
                    // days the cell shows 10. IFERROR turns division by zero or empty inputs into
                    // #N/A.
                    workSheet.Cells[idx, (int) CrsEtalonReportColumn.ДоляНпвВремениРбскв].Formula = $"IFERROR(({rotColAddress}*100)/{addressPen}, NA())"; // доля нпв от времени рб скважины
                    // NPV days per 1000 units of penetration; e.g. 2 days over 500 gives 4.
                    workSheet.Cells[idx, (int) CrsEtalonReportColumn.УдельныйРасходНпвМ].Formula = $"IFERROR({rotColAddress}/{depthAddress}*1000, NA())"; //удельный расход нпв
                    // Penetration per 30 days of rotation time; 600 over 15 days gives 600 / 0.5 =
                    // 1200.
                    workSheet.Cells[idx, (int) CrsEtalonReportColumn.Скоростьбурения].Formula = $"IFERROR({depthAddress}/({addressPen}/30), NA())"; // скорость бурения, м/мес

                    // The same three formulas are rebuilt on the cumulative columns; in months
                    // other than completion those inputs are blank, so the formulas return #N/A
                    // there.
                    addressPen = string.Concat(CellReference.ConvertNumToColString((int) CrsEtalonReportColumn.ВремяРотСкв_Закбур - 1), idx.ToString());
                    rotColAddress = string.Concat(CellReference.ConvertNumToColString((int) CrsEtalonReportColumn.Нпв_Закбур - 1), idx.ToString());
                    depthAddress = string.Concat(CellReference.ConvertNumToColString((int) CrsEtalonReportColumn.РотСкв_Закбур - 1), idx.ToString());
                    workSheet.Cells[idx, (int) CrsEtalonReportColumn.ДоляНпвВремениРбсквЗакбур].Formula = $"IFERROR(({rotColAddress}*100)/{addressPen}, NA())"; // доля нпв от времени рб скважины
                    workSheet.Cells[idx, (int) CrsEtalonReportColumn.УдельныйРасходНпвМЗакбур].Formula = $"IFERROR({rotColAddress}/{depthAddress}*1000, NA())"; //удельный расход нпв
                    workSheet.Cells[idx, (int) CrsEtalonReportColumn.СкоростьбурстьЗакбур].Formula = $"IFERROR({depthAddress}/({addressPen}/30), NA())"; // скорость бурения, м/мес

                    #region Сапы
                    // Financial columns are filled only for identities allowed to read them;
                    // otherwise they stay blank.
                    if (applyFinData)
                    {
                        // Cumulative amounts up to the end of the month; unlike the drilling
                        // totals they are written on every month's row.
                        var ivs = sapAmmountLookup[wellInfo.SmbGtmId].Where(f => f.Date < nextTp).ToArray();
                        var total = ivs.Sum(f => f.Ammount);
                        if (!total.IsZero())
                        {
                            workSheet.Cells[idx, (int) CrsEtalonReportColumn.СапВсегоЗакбур].Value =
                                total;
                            // Breakdown groups amounts by set name, sorts by descending sum and
                            // prints each with three decimals; sets A=10 and B=25.5 give B first,
                            // then A.
                            var texts =
                                ivs.GroupBy(f => f.SetName).Select(g => new {g.Key, sum = g.Sum(f => f.Ammount)})
                                    .OrderByDescending(f => f.sum).Select(f => $"{f.Key}: {f.sum:F3} т.р.")
                                    .ToArray();
                            workSheet.Cells[idx, (int) CrsEtalonReportColumn.СапРасшифЗакбур].Value =
                                string.Join(", ", texts);
                        }
                        // Same total and breakdown for amounts dated within the current month
                        // only.
                        ivs = sapAmmountLookup[wellInfo.SmbGtmId].Where(f => f.Year == tp.Year && f.Month == tp.Month).ToArray();
                        total = ivs.Sum(f => f.Ammount);
                        if (!total.IsZero())
                        {
                            workSheet.Cells[idx, (int) CrsEtalonReportColumn.СапВсего].Value =
                                total;
                            var texts = 
                                ivs.GroupBy(f => f.SetName).Select(g => new {g.Key, sum=g.Sum(f=>f.Ammount)}).OrderByDescending(f=>f.sum).Select(f=> $"{f.Key}: {f.sum:F3} т.р." ).ToArray();
                            workSheet.Cells[idx, (int)CrsEtalonReportColumn.СапРасшифровка].Value =
                                string.Join(", ", texts);
                        }
                        // Joins every value from the SPP lookup for this GTM; an absent key gives
                        // an empty string.
                        workSheet.Cells[idx, (int)CrsEtalonReportColumn.Спп].Value = string.Join(", ", spp[wellInfo.SmbGtmId]);

                    }
                    #endregion

                    // Counts incident start times falling inside [t1, t2), the current month
                    // window.
                    workSheet.Cells[idx, (int) CrsEtalonReportColumn.Нрв].Value = incidentCache[wellInfo.SmbGtmId].Count(f => f >= t1 && f < t2);
                    if (isDrilledInPeriod)
                    {
                        // Cumulative incident count uses every cached incident for the GTM with no
                        // date limit, written only in the completion month.
                        workSheet.Cells[idx, (int) CrsEtalonReportColumn.Нрв_Закбур].Value = incidentCache[wellInfo.SmbGtmId].Count();
                    }


                    // True when the well has any month data in this month.
                    workSheet.Cells[idx, (int) CrsEtalonReportColumn.КолонкаПробитаЭкс].Value = localData.Any();
                    workSheet.Cells[idx, (int) CrsEtalonReportColumn.Задвоений1].Value =
                        localMonthData.Any(f => f.Date >= tp && f.Date < nextTp && f.ExplorationDuration > 0);
                    // Cumulative exploration days are written only in the month exploration ended,
                    // mirroring the drilling-end rule.
                    if (isExploratedInPeriod) {
                        workSheet.Cells[idx, (int)CrsEtalonReportColumn.ВремяЗадв1].Value = TimeSpan.FromSeconds(
                                                                                             tillMonthData.Sum(
                                                                                                 f => f.ExplorationDuration))
                                                                                         .TotalDays;
                    }
                    workSheet.Cells[idx, (int) CrsEtalonReportColumn.ВремяЗадв2].Value = TimeSpan.FromSeconds(localMonthData.Sum(f=>f.ExplorationDuration)).TotalDays;

                    // Styles each row cell by the column's declared data type: no type gives the
                    // number style, date/time kinds the date style, currency the currency style;
                    // other types keep the default.
                    foreach (var column in columns)
                    {
                        var type = column.GetEnumDataType();
                        if (!type.HasValue)
                        {
                            workSheet.Cells[idx, (int) column].StyleName = "crsNumericStyle";
                            continue;
                        }

                        switch (type.Value)
                        {
                            case DataType.DateTime:
                            case DataType.Date:
                            case DataType.Time:
                                workSheet.Cells[idx, (int) column].StyleName = "crsDateStyle";
                                break;
                            case DataType.Currency:
                                workSheet.Cells[idx, (int) column].StyleName = "crsCurrencyStyle";
                                break;
                        }
                    }
                }
            }
            
            // Auto-fits every column in the used range, headers and merged caption row included.
            workSheet.Cells[workSheet.Dimension.Address].AutoFitColumns();

		    try
		    {
		        // idx now equals the last data row, so idx - 2 is the data row count; with 3 wells
		        // idx is 5 and the range covers rows 2 to 5, header plus data.
		        var maxRow = idx - 2;
		        var maxCol = columns.Max();
		        var dataRange = workSheet.Cells[2, 1, 2 + maxRow, (int) maxCol];
		        // The range ends at the largest enum value, which matches the header width only
		        // while enum values have no gaps.
		        var table = workSheet.Tables.Add(dataRange, "table_");

		        // Excel adds the totals row directly under the table range.
		        table.ShowTotal = true;
            }
		    catch (Exception e)
		    {
		        // Failures while creating the table are logged and swallowed, so the filled sheet
		        // is still returned with the workbook.
		        CrsHelper.WriteException(Log, e);
		    }
		}
	}
}
