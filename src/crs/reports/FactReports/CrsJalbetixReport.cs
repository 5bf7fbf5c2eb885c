/*
 * Builds an .xls workbook with one sheet per drill type, listing drilled wells with their
 * reference data, contractors, non-productive time and monthly penetration. BuildReport opens one
 * wellsite context, reads the GTM id set for the requested period once, calls
 * CreateJalbetixReportSheet three times with that same set and a different DrillTypeEnum, and then
 * writes the whole workbook into a byte array. Each sheet has a group header row and a column name
 * row, then one row per well. Fixed columns take their index from the JalbetixReportColumn
 * ordinals. Month columns follow them, and fin readers also get a cost column after the months.
 */
using crs.Api;
using Crs.Db;
using Crs.Db.Integration.Smb;
using crs.Helpers;
using crs.model.Reports;
using LinqToDB;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Expressions;


namespace crs.reports.FactReports
{
    [crs.model.Reports.ReportGuid("C995117E-392D-40CB-80C1-937183AF890D")]
    class CrsJalbetixReport : CrsReportBase
    {
        /// <summary>
        /// Each member's ordinal is its column index on the sheet, because cells are created with
        /// (int)col. Reordering or inserting members shifts the columns, the merged header ranges
        /// and the col++ loops below. CrsHelper.GetEnumDisplayName supplies the header text for row
        /// 1.
        /// </summary>
        enum JalbetixReportColumn
        {
            [Display(Name = "№")]
            Пп,
            [Display(Name = "ДО")]
            Dzo,
            Месторождение,
            [Display(Name = "")]
            Куст,
            [Display(Name = "")]
            Скважина,
            [Display(Name = "Тип скважины")]
            ТипСкважины,
            [Display(Name = "Подтип скважины")]
            ТипСкважины2,
            [Display(Name = "Дата начала бурения")]
            ДатаНачалаБурения,
            [Display(Name = "Дата окончания бурения")]
            ДатаОкончанияБурения,
            [Display(Name = "Забой, м")]
            ПробуренныйЗабой,
            /// <summary>
            /// ПодрядчикПоБурению through ПодрядчикПоЦементированию must stay contiguous. The loop
            /// that fills them steps with col++ and indexes lineMap, so any member inserted between
            /// them would throw KeyNotFoundException.
            /// </summary>
            [Display(Name = "По бурению")]
            ПодрядчикПоБурению,
            [Display(Name = "По супервайзингу")]
            ПодрядчикПоСупервайзингу,
            [Display(Name = "По растворам")]
            ПодрядчикПоРастворномуСервису,
            [Display(Name = "По ННБ")]
            ПодрядчикПоНнб,
            [Display(Name = "По долотам")]
            ПодрядчикПоДолотам,
            [Display(Name = "По ГТИ")]
            ПодрядчикПоГти,
            [Display(Name = "По цементированию")]
            ПодрядчикПоЦементированию,
            /// <summary>
            /// These four cementing-stage columns are walked by a col++ loop over stageMap and must
            /// stay adjacent, just like the contractor columns above.
            /// </summary>
            [Display(Name = "По цем. Направления")]
            ПодрядчикПоКреплениюНаправления,
            [Display(Name = "По цем. Кондуктора")]
            ПодрядчикПоКреплениюКондуктора,
            [Display(Name = "По цем. Экспл. колонны")]
            ПодрядчикПоКреплениюЭк,
            [Display(Name = "По цем. Хвостовика")]
            ПодрядчикПоКреплениюХвостовика,
            /// <summary>
            /// Аварии through Ремонт form the NPV block. A col++ loop over npvMap fills them, and
            /// the header merge spans this same range, so they must stay contiguous.
            /// </summary>
            Аварии,
            Осложнения,
            [Display(Name = "Геол. осложнения")]
            ОсложненияГеологич,
            [Display(Name = "Ликвидация брака")]
            ЛиквБрака,
            Простои,
            [Display(Name = "Простои метео")]
            ПростоиМетео,
            /// <summary>
            /// Ремонт has the highest ordinal (27). colOffset is derived from it, so month columns
            /// start right after it at index 28.
            /// </summary>
            Ремонт,
        }

        public override ReportInfo BuildReport(ReportBuilderArg args)
        {
            MemoryStream ms = new MemoryStream();
            HSSFWorkbook workbook = new HSSFWorkbook();
            using (var ctx = CrsDataHelper.CreateWellsiteContext())
            {
                // The same id set is reused for all three sheets, and each sheet keeps only the
                // wells of its own drill type. The upper bound passed is the date part of
                // DtMaxExclusive.
                var uidGtms = GetGtmIds(ctx, Identity, args.DtMinInclusive, args.DtMaxExclusive.Date, WellStateEnum.Production, args.Objects, args.ObjectType, null, true);
                CreateJalbetixReportSheet(workbook, "ЭБ", ctx, uidGtms, DrillTypeEnum.Exploratory, args.DtMaxExclusive);
                CreateJalbetixReportSheet(workbook, "ЗБС", ctx, uidGtms, DrillTypeEnum.WorkOver, args.DtMaxExclusive);
                CreateJalbetixReportSheet(workbook, "ПРБ", ctx, uidGtms, DrillTypeEnum.Production, args.DtMaxExclusive);
            }
            // The context is already disposed at this point. The workbook is held entirely in
            // memory and is serialised only here.
            workbook.Write(ms);
            return new ReportInfo
            {
                Body = ms.ToArray(),
                Format = ".xls"
            };
        }
        
        void CreateJalbetixReportSheet(IWorkbook workbook, string sheetName, CrsContext ctx, ICollection<Guid> uidGtms, DrillTypeEnum drillType, DateTime tMaxExclusive)
        {
            var sheet = workbook.CreateSheet(sheetName);
            // These reference maps are loaded again for every sheet, so three times per report.
            // From the company map only Item2 of each value is kept, and line names prefer
            // abbrValue over value.
            var rltr2Root = CrsDataHelper.CreateLostTimeReason2RootReasonMap(ctx);
            var company2Root = CrsDataHelper.CreateCompany2RootMap(ctx).ToDictionary(f => f.Key, f => f.Value.Item2);
            var lineNameMap = ctx.REF_company_line.ToDictionary(f => f.dbid, f => f.abbrValue ?? f.value);
            // Only wells whose actual drill begin and end are both set get into the query, and the
            // GTM and drill type filters are applied after that.
            Expression<Func<CRS_smb_well, bool>>[] requestFilter =
            {
                f => f.drillBeginActual != null && f.drillEndActual != null
            };
            // This sort order fixes the row order and therefore the running numbers in the №
            // column.
            var wells = CrsDataHelper.GetWellInfos(ctx, Identity, false, true, requestFilter)
                .Where(f => uidGtms.Contains(f.SmbGtmId))
                .Where(f => f.DrillType == drillType)
                .OrderBy(f => f.DzoShortName)
                .ThenBy(f => f.LocalityName)
                .ThenBy(f => f.ClusterName)
                .ThenBy(f => f.WellName)
                .ToArray();
            // Contractor rows are grouped by GTM id. A well with no rows gets an empty sequence
            // from the lookup, so its contractor cells simply stay empty.
            var cnts = ctx.CRS_smb_well_contractor.Where(f => uidGtms.Contains(f.uidSmbGtm))
                .Select(f => new 
                {
                    f.uidSmbGtm,
                    f.uidContractor,
                    f.uidContractorLine,
                    contractorName = f.contractorShortName ?? f.contractorName,
                })
                .ToLookup(f => f.uidSmbGtm);
            // Cementing contractors come per well stage, grouped by GTM id the same way. They are
            // used raw and are not mapped to a root company.
            var stgs = ctx.GetTable<CRS_smb_well_stage>().Where(f => uidGtms.Contains(f.uidSmbGtm))
                .Select(f => new
                {
                    f.uidSmbGtm,
                    f.uidStageKind,
                    contractorName = f.cementContractorName,
                })
                .ToLookup(f => f.uidSmbGtm);

            // Row 0 holds the merged group headers and row 1 the column names, so well data starts
            // at row 2.
            var columnHeaderRow = sheet.CreateRow(0);
            var columnNameRow = sheet.CreateRow(1);
            var columns = Enum.GetValues(typeof(JalbetixReportColumn));
            // With 28 enum members numbered 0 to 27, colOffset is 28.
            int colOffset = columns.Cast<int>().Max() + 1;
            
            // A month gets a column only if at least one well on this sheet has non-zero
            // TotalPenetration in it. The cells themselves sum Penetration, so a listed month can
            // still be blank for a given well.
            var months = wells
                .SelectMany(f => f.MonthData())
                .Where(f => !f.TotalPenetration.IsZero())
                .Select(f => new { f.Year, f.Month })
                .Distinct()
                .OrderBy(f => f.Year)
                .ThenBy(f => f.Month)
                .ToList();

            // i matches each member's ordinal because Enum.GetValues returns the members in value
            // order and the values run from 0 without gaps.
            int i = 0;
            foreach (JalbetixReportColumn col in columns)
            {
                var colName = CrsHelper.GetEnumDisplayName(col);
                columnNameRow.CreateCell(i++).SetCellValue(colName);
            }

            // The three merges below span columns 0–9 for reference info, 10–20 for contractors
            // and 21–27 for NPV hours. Only the first cell of each merged range carries the text.
            var headerStyle = workbook.CreateCellStyle();
            headerStyle.Alignment = HorizontalAlignment.Center;
            var headerCell1 = columnHeaderRow.CreateCell(0);
            headerCell1.CellStyle = headerStyle;
            headerCell1.SetCellValue("Справочная информация");
            columnHeaderRow.CreateCellWithStyle((int)JalbetixReportColumn.ПодрядчикПоБурению, headerStyle).SetCellValue("Подрядчики");
            var headerCell2 = columnHeaderRow.CreateCell((int)JalbetixReportColumn.Аварии);
            headerCell2.CellStyle = headerStyle;
            headerCell2.SetCellValue("НПВ, ч");
            sheet.AddMergedRegion(new CellRangeAddress(columnHeaderRow.RowNum, columnHeaderRow.RowNum
                , (int)JalbetixReportColumn.Пп, (int)JalbetixReportColumn.ПробуренныйЗабой));
            sheet.AddMergedRegion(new CellRangeAddress(columnHeaderRow.RowNum, columnHeaderRow.RowNum
                , (int)JalbetixReportColumn.ПодрядчикПоБурению, (int)JalbetixReportColumn.ПодрядчикПоКреплениюХвостовика));
            sheet.AddMergedRegion(new CellRangeAddress(columnHeaderRow.RowNum, columnHeaderRow.RowNum
                , (int)JalbetixReportColumn.Аварии, (int)JalbetixReportColumn.Ремонт));
            // ToLookup keeps the order in which keys first appear and the order of elements within
            // each key, so the month sort survives the grouping.
            var monthGroups = months.ToLookup(f => f.Year);
            // Month names are written in the ru-RU culture through GetMonthName, which takes
            // months numbered 1 to 12.
            CultureInfo culture = CultureInfo.GetCultureInfo("ru-RU");
            {
                // Years come in ascending order because months were sorted by year first. Each
                // year header of two or more months is merged across as many columns as it has
                // months, for example two months give a span of index to index + 1; a one-month
                // year keeps its single header cell.
                int index = colOffset;
                foreach (var group in monthGroups)
                {
                    var yearCell = columnHeaderRow.CreateCellWithStyle(index, headerStyle);
                    yearCell.SetCellValue(group.Key + " Проходка, м");
                    int count = group.Count();
                    int to = index + count - 1;
                    if (count > 1)
                        sheet.AddMergedRegion(new CellRangeAddress(columnHeaderRow.RowNum, columnHeaderRow.RowNum, index, to));

                    var j = index;
                    foreach (var pair in group)
                    {
                        var monthCell = columnNameRow.CreateCell(j++);
                        monthCell.SetCellValue(culture.DateTimeFormat.GetMonthName(pair.Month));
                    }
                    // For example, with colOffset 28 and months 2023‑11, 2023‑12 and 2024‑01, the
                    // 2023 header spans 28–29 and the 2024 header starts at 30.
                    index = to + 1;
                }
            }
            var doubleStyle = workbook.CreateCellStyle();
            // The built-in "0.00" format is used for hours, penetration and cost. The date style
            // is applied to the two drilling date cells.
            doubleStyle.DataFormat = HSSFDataFormat.GetBuiltinFormat("0.00");
            var dtStyle = workbook.CreateCellStyle();
            dtStyle.DataFormat = HSSFDataFormat.GetBuiltinFormat("m/d/yy h:mm");
            {
                // costColumn stays null for users who are not fin readers, and then no cost
                // header, query or cells are produced. Otherwise it sits right after the last
                // month, so three months give column 31.
                int? costColumn = null;
                ILookup<Guid, IvSapAmmountBySet> ammounts = null;
                if (CrsDataHelper.IsFinReader(Identity))
                {
                    costColumn = colOffset + months.Count;
                    var uidConsts = wells.Select(f => f.SmbGtmId).CrsToHashSet();
                    // Amounts are fetched only for the wells on this sheet and grouped by GTM id
                    // for the lookup per row.
                    ammounts = CrsDataHelper.GetIvSapAmmountBySet(ctx, Identity, uidConsts, null, null).ToLookup(f => f.SmbGtmId);
                    var cell = columnHeaderRow.CreateCell(costColumn.Value);
                    cell.CellStyle = headerStyle;
                    cell.SetCellValue("Стоимость, руб");
                }
                // r is incremented before each row is created, so the first well lands on row 2
                // and is numbered r - 1 = 1.
                int r = 1;
                foreach (var well in wells)
                {
                    r++;

                    var dataRow = sheet.CreateRow(r);
                    dataRow.CreateCell((int)JalbetixReportColumn.Пп).SetCellValue(r - 1);
                    dataRow.CreateCell((int)JalbetixReportColumn.Dzo).SetCellValue(well.DzoShortName);
                    dataRow.CreateCell((int)JalbetixReportColumn.Месторождение).SetCellValue(well.LocalityName);
                    dataRow.CreateCell((int)JalbetixReportColumn.Куст).SetCellValue(well.ClusterName);
                    dataRow.CreateCell((int)JalbetixReportColumn.Скважина).SetCellValue(well.WellName);
                    dataRow.CreateCell((int)JalbetixReportColumn.ТипСкважины).SetCellValue(CrsHelper.GetEnumDisplayName(well.Dn7WellType));
                    // The subtype cell is written only when a Dn7 code exists. Otherwise it is
                    // left absent.
                    if (well.Dn7Code != null)
                    {
                        string dn7 = GetDn7DisplayName(well.Dn7WellType, well.Dn7Code);
                        dataRow.CreateCell((int)JalbetixReportColumn.ТипСкважины2).SetCellValue(dn7);
                    }
                    dataRow.CreateCellWithStyle((int)JalbetixReportColumn.ДатаНачалаБурения, dtStyle).SetCellValue(well.DrillBegin.Value);
                    dataRow.CreateCellWithStyle((int)JalbetixReportColumn.ДатаОкончанияБурения, dtStyle).SetCellValue(well.DrillEnd.Value);
                    // A missing depth is written as 0 rather than left blank.
                    dataRow.CreateCell((int)JalbetixReportColumn.ПробуренныйЗабой).SetCellValue(well.MeasuredDepth.GetValueOrDefault());
                    
                    {
                        // Each contractor column maps to one or more company lines. The GTI column
                        // accepts both of its line ids.
                        var lineMap = new Dictionary<JalbetixReportColumn, Guid[]>
                        {
                            { JalbetixReportColumn.ПодрядчикПоБурению, new []{ ref_company_line.бурение_скважин } },
                            { JalbetixReportColumn.ПодрядчикПоСупервайзингу, new []{ ref_company_line.супервайзинг } },
                            { JalbetixReportColumn.ПодрядчикПоРастворномуСервису, new []{ ref_company_line.работа_с_буровым_раствором } },
                            { JalbetixReportColumn.ПодрядчикПоНнб, new[] { ref_company_line.ННБ } },
                            { JalbetixReportColumn.ПодрядчикПоДолотам, new[] { ref_company_line.поставщик_долот } },
                            { JalbetixReportColumn.ПодрядчикПоГти, new[] { ref_company_line.ГТИ, ref_company_line.ГТИ_на_скважине } },
                            { JalbetixReportColumn.ПодрядчикПоЦементированию, new[] { ref_company_line.цементирование_колонн } },
                        };
                        for (var col = JalbetixReportColumn.ПодрядчикПоБурению; col <= JalbetixReportColumn.ПодрядчикПоЦементированию; col++)
                        {
                            // The suffix is the first non-blank line name among the column's
                            // lines, or "сервис не указан". For GTI, if the first line has no name
                            // the second line's name is used.
                            var lineName = lineMap[col]
                                .Select(f => lineNameMap.CrsGetValueOrDefault(f))
                                .FirstOrDefault(f => !string.IsNullOrWhiteSpace(f)) ?? "сервис не указан";
                            // A contractor's root company name is preferred over the row's own
                            // name. Names are de-duplicated and sorted, each gets the line suffix,
                            // and they are joined as "A (L), B (L)".
                            var val1 = cnts[well.SmbGtmId]
                                .Where(f => lineMap[col].Contains(f.uidContractorLine))
                                .Select(f => company2Root.CrsGetValueOrDefault(f.uidContractor) ?? f.contractorName)
                                .Where(f => !string.IsNullOrWhiteSpace(f))
                                .Distinct()
                                .OrderBy(f => f)
                                .Select(f => f + $" ({lineName})")
                                .ToArray();
                            var val2 = string.Join(", ", val1);
                            // When no named contractor matches, no cell is created, so the cell
                            // stays truly empty.
                            if (!string.IsNullOrWhiteSpace(val2))
                            {
                                dataRow.CreateCell((int)col).SetCellValue(val2);
                            }
                        }
                    }
                    {
                        var stageMap = new Dictionary<JalbetixReportColumn, Guid[]>
                        {
                            { JalbetixReportColumn.ПодрядчикПоКреплениюНаправления, new []{ ref_stage_kind.StageNapravlenie } },
                            { JalbetixReportColumn.ПодрядчикПоКреплениюКондуктора, new []{ ref_stage_kind.StageConductor } },
                            { JalbetixReportColumn.ПодрядчикПоКреплениюЭк, new []{ ref_stage_kind.StageExploatation } },
                            { JalbetixReportColumn.ПодрядчикПоКреплениюХвостовика, new []{ ref_stage_kind.StageHvostovik } },
                        };
                        // All four stage columns share the suffix of the column-cementing line.
                        var lineName = lineNameMap.CrsGetValueOrDefault(ref_company_line.цементирование_колонн) ?? "сервис не указан";
                        for (var col = JalbetixReportColumn.ПодрядчикПоКреплениюНаправления; col <= JalbetixReportColumn.ПодрядчикПоКреплениюХвостовика; col++)
                        {
                            var val1 = stgs[well.SmbGtmId]
                                .Where(f => stageMap[col].Contains(f.uidStageKind))
                                .Select(f => f.contractorName)
                                .Where(f => !string.IsNullOrWhiteSpace(f))
                                .Distinct()
                                .OrderBy(f => f)
                                .Select(f => f + $" ({lineName})")
                                .ToArray();
                            var val2 = string.Join(", ", val1);
                            if (!string.IsNullOrWhiteSpace(val2))
                            {
                                dataRow.CreateCell((int)col).SetCellValue(val2);
                            }
                        }
                    }
                    {
                        // Each NPV column matches exactly one root lost-time reason. For
                        // ПростоиМетео the first id of its collection is used.
                        var npvMap = new Dictionary<JalbetixReportColumn, Guid>
                        {
                            { JalbetixReportColumn.Аварии, ref_losttime_reason.Аварии },
                            { JalbetixReportColumn.Осложнения, ref_losttime_reason.Осложнения },
                            { JalbetixReportColumn.ОсложненияГеологич, ref_losttime_reason.ГеологическиеОсложнения },
                            { JalbetixReportColumn.ЛиквБрака, ref_losttime_reason.ЛиквидацияБрака },
                            { JalbetixReportColumn.Простои, ref_losttime_reason.Простои },
                            { JalbetixReportColumn.ПростоиМетео, ref_losttime_reason.ПростоиМетео.FirstOrDefault() },
                            { JalbetixReportColumn.Ремонт, ref_losttime_reason.Ремонты },
                        };
                        for (var col = JalbetixReportColumn.Аварии; col <= JalbetixReportColumn.Ремонт; col++)
                        {
                            // NPV items are kept when their reason's root equals the column's
                            // root, and their Duration values are summed and divided by 3600 to
                            // give hours. For example, 5400 becomes 1.5.
                            var val1 = well.GetNpvItems()
                                .Where(f => rltr2Root.CrsGetValueOrDefault(f.LostTimeReasonId) == npvMap[col])
                                .Sum(f => f.Duration) / 3600.0;
                            // Zero totals leave the cell blank instead of writing 0.00.
                            if (!val1.IsZero())
                            {
                                dataRow.CreateCellWithStyle((int)col, doubleStyle).SetCellValue(val1);
                            }
                        }
                    }
                    // The month data is materialised once per well and then scanned once for each
                    // month column.
                    var monthData = well.MonthData().ToArray();
                    // cnt is incremented at the top of the loop, so cnt - 1 is the current month's
                    // column. A month with no data for this well still advances it, which keeps
                    // later months aligned.
                    int cnt = colOffset;
                    foreach (var col in months)
                    {
                        cnt++;
                        var ms = monthData.Where(f => f.Year == col.Year && f.Month == col.Month).ToArray();
                        if (!ms.Any())
                            continue;
                        // If several entries share the same year and month, their Penetration
                        // values are added together.
                        var val = ms.Sum(f => f.Penetration);
                        dataRow.CreateCellWithStyle(cnt - 1, doubleStyle).SetCellValue(val);
                    }
                    if (costColumn != null)
                    {
                        // Every amount dated before tMaxExclusive counts, since there is no lower
                        // date bound, and the sum is taken in double. A well with no amounts sums
                        // to 0, and its cell is skipped below.
                        var val = ammounts[well.SmbGtmId]
                            .Where(f => f.Date < tMaxExclusive)
                            .Sum(f => (double)f.Ammount);
                        if (!val.IsZero())
                        {
                            dataRow.CreateCellWithStyle(costColumn.Value, doubleStyle).SetCellValue(val);
                        }
                    }
                }
            }
        }
    }
}
