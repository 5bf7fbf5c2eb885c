/*
 * Builds Excel workbooks with EPPlus from cost transactions. BuildReport walks each month of the
 * requested range, sums that month's transactions per group of key fields, and writes one row per
 * group into the "Затраты" sheet. It matches each row to a well through a lookup from work
 * breakdown structure code to well-task ids, then wraps all rows in an Excel table with a totals
 * row. Column positions, header captions and cell formats all come from CrsCostEtalonReportColumn,
 * whose integer values are the 1-based column numbers. The CreateUncatExcelStm overloads write a
 * separate classification sheet: the identity overload picks the transaction items and hands them
 * to the array overload.
 */
using System;
using System.Linq;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.IO;
using System.Security.Principal;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using crs.model.Reports;
using static crs.Api.ParameterOut;
using Crs.Db;
using LinqToDB;
using LinqToDB.Data;
using NLog;
using crs.Helpers;
using DataType = System.ComponentModel.DataAnnotations.DataType;

namespace crs.reports.FactReports
{
    /// <summary>
    /// Report registered under a fixed GUID. Identity, read from CrsReportBase, is passed to every
    /// data query below, so the rows depend on the calling user.
    /// </summary>
    [ReportGuid("83FAA7CD-C094-4178-A098-AB630801C375")]
    public class CrsСтатьиЗатратЦерера : CrsReportBase
    {
        /// <summary>
        /// Used only to record an exception thrown while the final Excel table is added.
        /// </summary>
        private static readonly NLog.ILogger Log = NLog.LogManager.GetCurrentClassLogger();
        
        /// <summary>
        /// Returns the finished workbook as a byte array tagged ".xlsx". The data context and the
        /// package are disposed on exit, so the bytes are copied out with ToArray before the using
        /// blocks close.
        /// </summary>
        public override ReportInfo BuildReport(ReportBuilderArg args)
        {
            // Supplies Russian month names for the Month column.
            var ru = CultureInfo.GetCultureInfo("ru-RU");
            
            using (var ctx = CrsDataHelper.CreateWellsiteContext(null))
            using (var package = new ExcelPackage())
            {
                var workbook = package.Workbook;
                #region вспомогательные функции и данные
                // Only the third output, the step function for Month grouping, is kept. It is used
                // both to generate the periods and as the exclusive upper bound of each month
                // passed to GetGtmIds.
                CrsAnaliticHelperEx.GetPeriodFunctions(PeriodGroupModeEnum.Month, out _, out _, out var nextPeriod);

                // Steps from DtMinInclusive while the value stays below DtMaxExclusive. It keeps
                // one date per distinct year and month and sorts them chronologically. Each
                // element keeps whatever day it has; later code reads only Year and Month, except
                // that the element itself goes to GetGtmIds as the period start.
                var pers = EnumerableEx.Generate(args.DtMinInclusive, f => f < args.DtMaxExclusive, nextPeriod, f => f)
                            .Distinct(f => new {f.Year, f.Month})
                            .OrderBy(f => f.Year)
                            .ThenBy(f => f.Month)
                            .ToArray();

                // Maps vendor code to vendor name. It is the fallback for a transaction group
                // whose ContractorName is blank. ToDictionary throws if the cache holds two
                // vendors with the same code.
                var sapVendors = ctx.CrsGetTableFromCache<CRS_SapVendor>(f => f, false)
                    .ToDictionary(f => f.code, f => f.VendorName);
                // Pairs each well-task id with its work breakdown structure code, taken from the
                // SPP query filtered by the current Identity.
                var smbGtmToSpps = from src in CrsDataHelper.GetSppWithSmbWellsQuery(ctx, Identity)
                                   select new {uidSmbGtm = src.uidSmbGtm.Value, src.uidSpp};
                // ToLookup runs the query once for the whole report. A code with no entry yields
                // an empty sequence, so its rows get no well data and fall back to the non-well
                // branch below.
                var sppToGtms = smbGtmToSpps
                    .ToLookup(f => f.uidSpp, f => f.uidSmbGtm);
                #endregion
                
                // Row 1 holds two merged group captions, row 2 the column captions, and data
                // starts at row 3.
                var sheet = workbook.Worksheets.Add("Затраты");
                // заполняем заголовок
                {
                    // Members come back in ascending value order. Values run consecutively from 1,
                    // so the counter puts each caption in the column equal to its member's integer
                    // value, which the data rows also use.
                    var columns = ((CrsCostEtalonReportColumn[]) Enum.GetValues(typeof(CrsCostEtalonReportColumn))).ToArray();

                    var col = 1;
                    foreach (var crsCostEtalonReportColumn in columns)
                    {
                        var name = crsCostEtalonReportColumn.GetEnumDisplayName();
                        sheet.Cells[2, col++].Value = name;
                    }

                    // создаем стили
                    if (sheet.Workbook.Styles.NamedStyles.FirstOrDefault(f => f.Name == "crsHeaderStyle") == null)
                    {
                        // Centered style for the two merged caption bands in row 1.
                        var style = sheet.Workbook.Styles.CreateNamedStyle("crsHeaderStyle");
                        style.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                        style.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
                    }
                    
                    // объединяем столбцы
                    sheet.Cells[1, 1].Value = "Справочная информация";
                    // Reference band covers columns 1 up to one before КомплексУслуг, that is 1 to
                    // 21 with the current enum; moving КомплексУслуг moves this boundary.
                    var range = sheet.Cells[1, 1, 1, (int)CrsCostEtalonReportColumn.КомплексУслуг-1];
                    range.Merge = true;
                    range.StyleName = "crsHeaderStyle";
                    
                    sheet.Cells[1, (int)CrsCostEtalonReportColumn.КомплексУслуг].Value = "Затраты";
                    // Dimension.End.Column is the last used column after the caption row is
                    // written, 28 (Ammount) with the current enum, so the cost band spans columns
                    // 22 to 28.
                    range = sheet.Cells[1, (int)CrsCostEtalonReportColumn.КомплексУслуг, 1, sheet.Dimension.End.Column];
                    range.Merge = true;
                    range.StyleName = "crsHeaderStyle";

                    if (sheet.Workbook.Styles.NamedStyles.FirstOrDefault(f => f.Name == "crsNumericStyle") == null)
                    {
                        var style = sheet.Workbook.Styles.CreateNamedStyle("crsNumericStyle");
                        // Applied in the per-row style pass to any column whose enum member yields
                        // no DataType.
                        style.Style.Numberformat.Format = "0.00";
                    }
                    
                    if (sheet.Workbook.Styles.NamedStyles.FirstOrDefault(f => f.Name == "crsDateStyle") == null)
                    {
                        var style = sheet.Workbook.Styles.CreateNamedStyle("crsDateStyle");
                        // Applied to columns marked Date, DateTime or Time.
                        style.Style.Numberformat.Format = "dd.MM.yyyy";
                    }
                    
                    if (sheet.Workbook.Styles.NamedStyles.FirstOrDefault(f => f.Name == "crsCurrencyStyle") == null)
                    {
                        var style = sheet.Workbook.Styles.CreateNamedStyle("crsCurrencyStyle");
                        // Format string with spaces as digit-group separators and a ruble sign
                        // suffix, applied to Currency columns.
                        style.Style.Numberformat.Format = "### ### ### ##0.00 ₽";
                    }
                }
                
                // заполняем ячейки
                var cLine = 2;
                {
                    // cLine starts on the caption row and is incremented before each write, so the
                    // first data row is 3 and, after the loop, cLine is the last written row.
                    foreach (var per in pers)
                    {
                        // Without the fin-reader right every month is skipped. The sheet then
                        // keeps only its captions and the table below covers row 2 alone.
                        if (!CrsDataHelper.IsFinReader(Identity))
                            continue;

                        // Well-task ids for this month, from the period start up to
                        // nextPeriod(per) as the exclusive end, filtered to the Success state and
                        // the requested objects and object type.
                        var uidGtms = GetGtmIds(ctx, Identity, per, nextPeriod(per), WellStateEnum.Success, args.Objects,
                            args.ObjectType, null, true);
                        
                        // Company codes from each selected object, with blank codes dropped. The
                        // transaction query matches only these codes, so an empty array produces
                        // no rows for the month.
                        var dzos = args.Objects.SelectMany(CrsIntegrationHelper.GetSapBeFromSmbCompany)
                            .Where(f => !string.IsNullOrWhiteSpace(f))
                            .ToArray();
                        // Restricts well rows to the ids found for this month, so smbwells is
                        // rebuilt per month.
                        var querySmbWell = DomainQueryHelper.GetTableSmbWell(ctx, Identity)
                            .Where(f => uidGtms.Contains(f.uidSmbGtm));
                        // Projects only the fields written to the sheet. ToDictionary throws if
                        // two well rows share a uidSmbGtm.
                        var smbwells = querySmbWell
                            .Select(f => new CRS_smb_well
                            {
                                uidSmbGtm = f.uidSmbGtm,
                                uidSmbWell = f.uidSmbWell,
                                dzoShortName = f.dzoShortName,
                                localityName = f.localityName,
                                clusterName = f.clusterName,
                                wellName = f.wellName,
                                profileType = f.profileType,
                                dn7CodeActual = f.dn7CodeActual,
                                categoryType = f.categoryType,
                                drillCompany = f.drillCompany,
                                drillBeginActual = f.drillBeginActual,
                                drillEndActual = f.drillEndActual,
                                measuredDepthActual = f.measuredDepthActual,
                                drillType = f.drillType,
                                explorationBeginActual = f.explorationBeginActual,
                                explorationEndActual = f.explorationEndActual,
                                vnrBeginActual = f.vnrBeginActual,
                                vnrEndActual = f.vnrEndActual,
                                exploitationBeginActual = f.exploitationBeginActual,
                                dataVvodaVOsnovnyeFondy = f.dataVvodaVOsnovnyeFondy
                            })
                            .ToDictionary(f => f.uidSmbGtm);
                        
                        // Filters on year and month of TransactionDate inside the SQL, and groups
                        // by 13 descriptive fields. Each group becomes one sheet row with the
                        // summed Ammount. Two transactions that differ in any key field, even only
                        // in contract number, give separate rows.
                        var query1 = CrsDataHelper.GetTableSapTransaction(ctx, Identity, false, false)
                            .Where(f => dzos.Contains(f.DzoCode))
                            .Where(st => Sql.DatePart(Sql.DateParts.Year, st.TransactionDate) == per.Year)
                            .Where(st => Sql.DatePart(Sql.DateParts.Month, st.TransactionDate) == per.Month)
                            .Select(st => new
                            {
                                st.DzoCode, st.WorkBreakdownStructure, st.WorkBreakdownStructureName, st.Contractor,
                                st.ContractorName, st.CostItem, st.IsCreditPc, st.calculatedCategory, st.calculatedSubCategory,
                                st.CostCategoryName, st.CostItemName,
                                st.EkubrdServiceName, st.InternalContract, st.Ammount
                            })
                            .GroupBy(f => new
                            {
                                f.DzoCode, f.WorkBreakdownStructure, f.WorkBreakdownStructureName, f.Contractor,
                                f.ContractorName, f.CostItem, f.IsCreditPc, f.calculatedCategory, f.calculatedSubCategory,
                                f.CostCategoryName, f.CostItemName,
                                f.EkubrdServiceName, f.InternalContract
                            })
                            .Select(f => new {f.Key, Ammount = f.Sum(z => z.Ammount)});

                        // Calculation-set cache keyed by dbid, passed to GetCostCategoryName to
                        // resolve the service complex and service for each group.
                        var sapSets = ctx.CrsGetTableFromCache<Guid, TblSapCalculationSet>(z => z.dbid);

                        // дальше работаем только с клиентом, т.к. может понадобиться SppHelper.GetDrillTypeFromSpp(x)
                        foreach (var pair in query1.ToList()
                            .Select(f => new
                            {
                                f.Key,
                                f.Ammount,
                                contractorName = string.IsNullOrWhiteSpace(f.Key.ContractorName)
                                    ? sapVendors.CrsGetValueOrDefault(f.Key.Contractor ?? "")
                                    : f.Key.ContractorName,
                                categoryCalc = f.Key.calculatedCategory,
                                subCategoryCalc = f.Key.calculatedSubCategory,
                                topLvl = CrsDataHelper.GetCostCategoryName(sapSets, f.Key.calculatedCategory, f.Key.calculatedSubCategory),
                            }))
                        {
                            // ToList pulls the groups to the client before the per-row enrichment.
                            // A blank contractor name is replaced from the vendor dictionary, with
                            // a null code looked up as "". topLvl carries the (complex, service)
                            // pair used in columns 22 and 23.
                            cLine++;
                            sheet.Cells[cLine, (int) CrsCostEtalonReportColumn.Year].Value = per.Year;
                            sheet.Cells[cLine, (int) CrsCostEtalonReportColumn.Month].Value = ru.DateTimeFormat.GetMonthName(per.Month);
                            
                            sheet.Cells[cLine, (int) CrsCostEtalonReportColumn.Spp].Value =
                                pair.Key.WorkBreakdownStructure;
                            // Several well-task ids may share one work breakdown structure code.
                            // The first id present in this month's smbwells is used. If none is
                            // present, the lookup receives the default key with an explicit null
                            // fallback, so smbWell is null.
                            var uidSmbGtms = sppToGtms[pair.Key.WorkBreakdownStructure].ToArray();
                            var smbWell = smbwells.CrsGetValueOrDefault(uidSmbGtms.FirstOrDefault(g => smbwells.ContainsKey(g)), (CRS_smb_well) null);
                            // A matched well supplies the drill type. Otherwise it is derived from
                            // the code string itself. The result also feeds the ДН-7 flag further
                            // down.
                            var drillType = smbWell != null
                                ? (DrillTypeEnum) smbWell.drillType
                                : SppHelper.GetDrillTypeFromSpp(pair.Key.WorkBreakdownStructure);
                            // Cast and display-name lookup happen for every row, whether or not a
                            // well was matched.
                            sheet.Cells[cLine, (int) CrsCostEtalonReportColumn.ЦельБурения].Value =
                                drillType.GetEnumDisplayName();
                            // With a matched well the row gets the well's descriptive fields and
                            // dates. Without one it gets only a company name and the work
                            // breakdown structure name in the Скважина column.
                            if (smbWell != null)
                            {
                                // Сокращенное название
                                sheet.Cells[cLine, (int) CrsCostEtalonReportColumn.Dzo].Value = smbWell.dzoShortName;
                                sheet.Cells[cLine, (int) CrsCostEtalonReportColumn.Месторождение].Value =
                                    smbWell.localityName;
                                sheet.Cells[cLine, (int) CrsCostEtalonReportColumn.Куст].Value = smbWell.clusterName;
                                sheet.Cells[cLine, (int) CrsCostEtalonReportColumn.Скважина].Value = smbWell.wellName;
                                sheet.Cells[cLine, (int) CrsCostEtalonReportColumn.ТипСкважины].Value =
                                    ((Dn7WellTypeEnum) smbWell.profileType).GetEnumDisplayName();
                                if (smbWell.dn7CodeActual.HasValue)
                                {
                                    // profileType 0 decodes dn7CodeActual with Dn7GsEnum, any
                                    // other value with Dn7NnsEnum. Without a code, the subtype
                                    // cell stays empty.
                                    var dn7CodeName = smbWell.profileType == 0
                                        ? ((Dn7GsEnum) smbWell.dn7CodeActual.Value).GetEnumDisplayName()
                                        : ((Dn7NnsEnum) smbWell.dn7CodeActual.Value).GetEnumDisplayName();
                                    sheet.Cells[cLine, (int) CrsCostEtalonReportColumn.ТипСкважины2].Value = dn7CodeName;
                                }

                                // Casts the stored category number to WellCategoryEnum for its
                                // display name.
                                sheet.Cells[cLine, (int) CrsCostEtalonReportColumn.КатегорияСкважины].Value =
                                    ((WellCategoryEnum) smbWell.categoryType).GetEnumDisplayName();
                                // Dates are written as raw values. Their display format comes from
                                // the style pass at the end of the row, not from here.
                                sheet.Cells[cLine, (int) CrsCostEtalonReportColumn.ДатаНачалаБурения].Value =
                                    smbWell.drillBeginActual;
                                sheet.Cells[cLine, (int) CrsCostEtalonReportColumn.ДатаОкончанияБурения].Value =
                                    smbWell.drillEndActual;
                                sheet.Cells[cLine, (int) CrsCostEtalonReportColumn.ДатаНачалаОсвоения].Value =
                                    smbWell.explorationBeginActual;
                                sheet.Cells[cLine, (int) CrsCostEtalonReportColumn.ДатаОкончанияОсвоения].Value =
                                    smbWell.explorationEndActual;
                                // v2.1.2 Добавить на вкладку "Затраты"  поля "Дата начала ВНР" и "Дата окончания ВНР"
                                sheet.Cells[cLine, (int) CrsCostEtalonReportColumn.ДатаНачалаВнр].Value =
                                    smbWell.vnrBeginActual;
                                sheet.Cells[cLine, (int) CrsCostEtalonReportColumn.ДатаОкончанияВнр].Value =
                                    smbWell.vnrEndActual;
                                sheet.Cells[cLine, (int) CrsCostEtalonReportColumn.ДатаВвода].Value =
                                    smbWell.exploitationBeginActual;
                                sheet.Cells[cLine, (int) CrsCostEtalonReportColumn.ДатаВводаОф].Value =
                                    smbWell.dataVvodaVOsnovnyeFondy;
                            }
                            else
                            {
                                // Maps the group's company code back to a company id. If there is
                                // no mapping, the ДО cell is left empty.
                                var uidSmbCompany = CrsIntegrationHelper.TryGetSmbCompanyFromSapBe(pair.Key.DzoCode);
                                if (uidSmbCompany != null)
                                {
                                    // Company id to full name, falling back to the abbreviation.
                                    // ToDictionary throws if two cached companies share a dbid.
                                    var allCompanies =
                                        CrsDataHelper.GetCompaniesFromCache(ctx)
                                            .ToDictionary(f => f.dbid,
                                                f => f.name ?? f.abbrName);
                                    sheet.Cells[cLine, (int) CrsCostEtalonReportColumn.Dzo].Value =
                                        allCompanies.CrsGetValueOrDefault(uidSmbCompany.Value);
                                }
                                // Without a well, the Скважина column shows the work breakdown
                                // structure name instead.
                                sheet.Cells[cLine, (int) CrsCostEtalonReportColumn.Скважина].Value =
                                    pair.Key.WorkBreakdownStructureName;
                            }

                            // Either the transaction's own contractor name or the
                            // vendor-dictionary fallback computed above.
                            sheet.Cells[cLine, (int) CrsCostEtalonReportColumn.ПодрядчикСап].Value =
                                pair.contractorName;
                            sheet.Cells[cLine, (int) CrsCostEtalonReportColumn.НомерДоговора].Value =
                                pair.Key.InternalContract;
                            // Item1 and Item2 of the GetCostCategoryName result fill the complex
                            // and service columns.
                            sheet.Cells[cLine, (int) CrsCostEtalonReportColumn.КомплексУслуг].Value = pair.topLvl.Item1;
                            sheet.Cells[cLine, (int) CrsCostEtalonReportColumn.Услуга].Value = pair.topLvl.Item2;
                            // Sum of Ammount over all transactions in the group.
                            sheet.Cells[cLine, (int) CrsCostEtalonReportColumn.Ammount].Value = pair.Ammount;

                            sheet.Cells[cLine, (int) CrsCostEtalonReportColumn.ЕкуБрд].Value =
                                pair.Key.EkubrdServiceName;
                            sheet.Cells[cLine, (int) CrsCostEtalonReportColumn.КатегорияЗатрат].Value =
                                pair.Key.CostCategoryName;
                            sheet.Cells[cLine, (int) CrsCostEtalonReportColumn.СтатьяЗатрат].Value =
                                pair.Key.CostItemName;
                            // Stores whatever IsDn7Item returns for the drill type, calculated
                            // category and credit flag.
                            sheet.Cells[cLine, (int) CrsCostEtalonReportColumn.Dn7].Value =
                                TblSapCalculationSet.IsDn7Item(drillType, pair.Key.calculatedCategory, pair.Key.IsCreditPc);

                            // Styles every column of the current row from its DataType attribute.
                            // No attribute gives the numeric style, Currency gives the ruble
                            // format, and Date, DateTime or Time give dd.MM.yyyy. Text members
                            // match no case and stay unstyled. With the current enum that means
                            // columns 12 to 19 get dates and column 28 gets currency.
                            var columns = ((CrsCostEtalonReportColumn[]) Enum.GetValues(typeof(CrsCostEtalonReportColumn)));
                            foreach (var crsCostEtalonReportColumn in columns)
                            {
                                var type = crsCostEtalonReportColumn.GetEnumDataType();
                                if (type == null)
                                    sheet.Cells[cLine, (int) crsCostEtalonReportColumn].StyleName =
                                        "crsNumericStyle";
                                else
                                    switch (type)
                                    {
                                        case DataType.Currency:
                                            sheet.Cells[cLine, (int) crsCostEtalonReportColumn].StyleName =
                                                "crsCurrencyStyle";
                                            break;

                                        case DataType.Date:
                                        case DataType.DateTime:
                                        case DataType.Time:
                                            sheet.Cells[cLine, (int) crsCostEtalonReportColumn].StyleName =
                                                "crsDateStyle";
                                            break;
                                    }
                            }
                        }
                    }
                }
                
                // добавление таблицы
                try
                {
                    // Number of data rows. Example: five groups leave cLine at 7, so rows is 5 and
                    // the table covers rows 2 to 7.
                    var rows = cLine - 2;
                    // Highest enum value, 28 now, so the table width follows the enum.
                    var lastCol = ((CrsCostEtalonReportColumn[]) Enum.GetValues(typeof(CrsCostEtalonReportColumn))).Max();
                    
                    // Range from the caption row down to the last data row, across all report
                    // columns.
                    ExcelRange source = sheet.Cells[2, 1, 2 + rows, (int)lastCol];
                    
                    // An exception here is logged and swallowed, so the workbook is still returned
                    // without the table.
                    var tbl = sheet.Tables.Add(source, "table_cost");
                    // Adds the Excel totals row under the last data row.
                    tbl.ShowTotal = true;
                }
                catch (Exception ex)
                {
                    Log.WriteException(ex);
                }
                
                // Package contents are copied out with ToArray before the package is disposed.
                var ms1 = new MemoryStream();
                package.SaveAs(ms1);

                return new ReportInfo {Body = ms1.ToArray(), Format = ".xlsx"};
            }
        }

        /// <summary>
        /// Numbers 1 to 13 in the same order as the columns CreateUncatExcelStm writes, from
        /// transaction date through calcCat and calcSubCat; that method writes literal column
        /// numbers rather than these members.
        /// </summary>
        private enum XlsxColEnum
        {
            transactionDate = 1,
            categoryItemName,
            costItemName,
            costItemCode,
            ekubrdService,
            ecuBrdServiceName,
            uoms,
            contractorName,
            dzoName,
            transactionCount,
            ammount,
            calcCat,
            calcSubCat,
        }

        /// <summary>
        /// Each integer value is the 1-based sheet column. Display gives the caption and DataType
        /// selects the cell style. Inserting a member shifts every later column, and moving
        /// КомплексУслуг moves the split between the two caption bands.
        /// </summary>
        private enum CrsCostEtalonReportColumn
        {
            // Год
            [Display(Name = "Год")]
            [DataType(DataType.Text)]
            Year = 1,
            /// <summary>
            /// Filled with the Russian month name, not a number.
            /// </summary>
            [Display(Name = "Месяц")]
            [DataType(DataType.Text)]
            Month,
            /// <summary>
            /// Holds the well's short company name or, without a well, the company name mapped from
            /// the transaction code.
            /// </summary>
            [Display(Name = "ДО")]
            [DataType(DataType.Text)]
            Dzo,
            [Display(Name = "Месторождение")]
            [DataType(DataType.Text)]
            Месторождение,
            [Display(Name = "Куст")]
            [DataType(DataType.Text)]
            Куст,
            /// <summary>
            /// Also receives the work breakdown structure name when no well is matched.
            /// </summary>
            [Display(Name = "Скважина")]
            [DataType(DataType.Text)]
            Скважина,
            /// <summary>
            /// Work breakdown structure code of the group; it is the key into the code-to-well
            /// lookup.
            /// </summary>
            [Display(Name = "SPP")]
            [DataType(DataType.Text)]
            Spp,
            [Display(Name = "Цель бурения")]
            [DataType(DataType.Text)]
            ЦельБурения,
            [Display(Name = "Тип скважины")]
            [DataType(DataType.Text)]
            ТипСкважины,
            /// <summary>
            /// Filled only when the well has a dn7CodeActual; its decoding enum depends on
            /// profileType.
            /// </summary>
            [Display(Name = "Подтип скважины")]
            [DataType(DataType.Text)]
            ТипСкважины2,
            [Display(Name = "Категория")]
            [DataType(DataType.Text)]
            КатегорияСкважины,
            // "Дата начала бурения"
            [Display(Name = "Дата начала бурения")]
            [DataType(DataType.DateTime)]
            ДатаНачалаБурения,
            // "Дата окончания бурения"
            [Display(Name = "Дата окончания бурения")]
            [DataType(DataType.DateTime)]
            ДатаОкончанияБурения,
            // "Дата начала освоения"
            [Display(Name = "Дата начала освоения")]
            [DataType(DataType.DateTime)]
            ДатаНачалаОсвоения,
            // "Дата окончания освоения"
            [Display(Name = "Дата окончания освоения")]
            [DataType(DataType.DateTime)]
            ДатаОкончанияОсвоения,
            // "Дата начала ВНР"
            [Display(Name = "Дата начала ВНР")]
            [DataType(DataType.DateTime)]
            ДатаНачалаВнр,
            // "Дата окончания ВНР"
            [Display(Name = "Дата окончания ВНР")]
            [DataType(DataType.DateTime)]
            ДатаОкончанияВнр,
            // "Дата ввода"
            [Display(Name = "Дата ввода")]
            [DataType(DataType.DateTime)]
            ДатаВвода,
            // "Дата ввода в ОФ"
            [Display(Name = "Дата ввода в ОФ")]
            [DataType(DataType.DateTime)]
            ДатаВводаОф,
            /// <summary>
            /// Contractor name from the transaction or from the vendor dictionary.
            /// </summary>
            [Display(Name = "Подрядчик")]
            [DataType(DataType.Text)]
            ПодрядчикСап,
            [Display(Name = "Номер договора")]
            [DataType(DataType.Text)]
            НомерДоговора,
            /// <summary>
            /// First item of the GetCostCategoryName result. Its position also marks where the cost
            /// caption band starts.
            /// </summary>
            [Display(Name = "КомплексУслуг")]
            [DataType(DataType.Text)]
            КомплексУслуг,
            [Display(Name = "Услуга")]
            [DataType(DataType.Text)]
            Услуга,
            // Тип затрат ДН-7
            [Display(Name = "ДН-7")]
            [DataType(DataType.Text)]
            Dn7,
            [Display(Name = "Категория затрат (за период)")]
            [DataType(DataType.Text)]
            КатегорияЗатрат,
            [Display(Name = "Статья затрат (за период)")]
            [DataType(DataType.Text)]
            СтатьяЗатрат,
            [Display(Name = "ЕКУ БРД (за период)")]
            [DataType(DataType.Text)]
            ЕкуБрд,
            /// <summary>
            /// The only Currency member, so the only column with the ruble format; it is also the
            /// last column and sets the table width.
            /// </summary>
            [Display(Name = "Стоимость (за период)")]
            [DataType(DataType.Currency)]
            Ammount,
        }

        /// <summary>
        /// Takes transaction items from the calculation set visible to the identity. When
        /// uncategorizedOnly is true it keeps just those flagged Uncategorized, then delegates to
        /// the array overload.
        /// </summary>
        public static MemoryStream CreateUncatExcelStm(CrsContext ctx, IIdentity identity, bool uncategorizedOnly = false)
        {
            var trans = CrsIntegrationHelper.GetSapCalculationSetInfo(ctx, identity).Transactions;
            if (uncategorizedOnly)
                trans = trans.Where(f => f.Uncategorized).ToArray();
            return CreateUncatExcelStm(ctx, trans);
        }

        /// <summary>
        /// Writes captions in row 1 and one row per item from row 2 on, using fixed column numbers.
        /// Columns 3 and 4 are assigned out of order, but their positions stay fixed. The caller
        /// owns the returned stream.
        /// </summary>
        public static MemoryStream CreateUncatExcelStm(DataConnection ctx, TblSapCalculationSetItems[] trans)
        {
            MemoryStream ms1 = new MemoryStream();
            using (ExcelPackage package = new ExcelPackage())
            {
                // Named styles are created on this new workbook separately, since BuildReport's
                // styles live in a different package.
                var sheet = package.Workbook.Worksheets.Add("Классификация затрат");


                if (sheet.Workbook.Styles.NamedStyles.FirstOrDefault(f => f.Name == "crsDateStyle") == null)
                {
                    var style = sheet.Workbook.Styles.CreateNamedStyle("crsDateStyle");
                    style.Style.Numberformat.Format = "dd.MM.yyyy";
                }
                
                if (sheet.Workbook.Styles.NamedStyles.FirstOrDefault(f => f.Name == "crsCurrencyStyle") == null)
                {
                    var style = sheet.Workbook.Styles.CreateNamedStyle("crsCurrencyStyle");
                    style.Style.Numberformat.Format = "### ### ### ##0.00 ₽";
                }
                
                
                var cLine = 1;
                
                sheet.Cells[cLine, 1].Value = "Дата первой проводки";
                sheet.Cells[cLine, 2].Value = "Категория затрат";
                sheet.Cells[cLine, 4].Value = "Код статьи затрат";
                sheet.Cells[cLine, 3].Value = "Статья затрат";
                sheet.Cells[cLine, 5].Value = "Код ЕКУ БРД";
                sheet.Cells[cLine, 6].Value = "ЕКУ БРД";
                sheet.Cells[cLine, 7].Value = "ЕИ";
                sheet.Cells[cLine, 8].Value = "Контрагент";
                sheet.Cells[cLine, 9].Value = "ДО";
                sheet.Cells[cLine, 10].Value = "Кол-во проводок";
                sheet.Cells[cLine, 11].Value = "Сумма проводок";
                sheet.Cells[cLine, 12].Value = "Комплекс услуг";
                sheet.Cells[cLine, 13].Value = "Услуга";
                cLine++;
                foreach (var i in trans)
                {
                    sheet.Cells[cLine, 1].Value = i.TransactionDate;
                    // Only the date column and the amount column get a named style.
                    sheet.Cells[cLine, 1].StyleName = "crsDateStyle";
                    sheet.Cells[cLine, 2].Value = i.CategoryItemName;
                    sheet.Cells[cLine, 4].Value = i.CostItem;
                    sheet.Cells[cLine, 3].Value = i.CostItemName;
                    sheet.Cells[cLine, 5].Value = i.EkubrdService;
                    sheet.Cells[cLine, 6].Value = i.EcuBrdServiceName;
                    sheet.Cells[cLine, 7].Value = i.Uoms;
                    sheet.Cells[cLine, 8].Value = i.ContractorName;
                    sheet.Cells[cLine, 9].Value = i.DzoName;
                    sheet.Cells[cLine, 10].Value = i.TransactionCount;
                    sheet.Cells[cLine, 11].Value = i.Ammount;
                    sheet.Cells[cLine, 11].StyleName = "crsCurrencyStyle";
                    
                    // Category lookup runs once per item. Items with no category leave the complex
                    // and service columns 12 and 13 empty.
                    var cat = CrsIntegrationHelper.GetCostCategory(ctx, i.CostCategoryItem, i.CostItem, i.EkubrdService);
                    if(cat!= null)
                    {
                        // Item2 and Item4 of the returned tuple fill the complex and service
                        // columns.
                        sheet.Cells[cLine, 12].Value = cat.Item2;
                        sheet.Cells[cLine, 13].Value = cat.Item4;
                    }
                    
                    cLine++;
                }
                
                package.SaveAs(ms1);
            }

            // The package is already disposed here; the stream holds the saved workbook.
            return ms1;
        }
    }
}
