/*
 * Builds an Excel workbook of SAP transactions for the companies in the request. BuildReport maps
 * each SMB company to SAP unit codes and registers the shared named styles. It then fills a
 * detailed "Проводки" sheet and a "ДН-7" sheet of monthly totals per drill type, both limited to
 * the requested date range and to the same set of codes. Both sheets depend on the named styles,
 * and the header style used by the ДН-7 sheet is only created while the transactions sheet is
 * built, so that sheet has to come first. The finished package is returned as the bytes of an
 * .xlsx file.
 */
using Crs.Db;
using Crs.Db.Integration.Smb;
using crs.Helpers;
using crs.model.Reports;
using Newtonsoft.Json;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using OfficeOpenXml.Style.XmlAccess;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using NLog;
using System.ComponentModel.DataAnnotations;

namespace crs.reports.FactReports
{
    [ReportGuid("BCB742F6-D62C-489F-AD9E-80C6775DA25E")]
    class CrsВыгрузкаСап : CrsReportBase
    {
        /// <summary>
        /// Used only to record a failure while the Excel table is created over the transaction
        /// rows; the report is still returned after that failure.
        /// </summary>
        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Supplies the Russian month names used in the ДН-7 column headers.
        /// </summary>
        private static readonly CultureInfo CultureInfo = CultureInfo.GetCultureInfo("ru-RU");

        /// <summary>
        /// Named style with a "0.00" number format, applied to transaction columns whose enum
        /// member yields no data type.
        /// </summary>
        private const string NumStyleName = "crsNumericStyle";

        private const string DateStyleName = "crsDateStyle";

        /// <summary>
        /// The header style is registered inside CreateTransactionsSheet rather than beside the
        /// other Check methods, so the ДН-7 sheet relies on that sheet being built first.
        /// </summary>
        private const string HdrStyleName = "crsHeaderStyle";
        private const string CurrencyStyleName = "crsCurrencyStyle";

        /// <summary>
        /// Each member's numeric value is also its 1-based Excel column on the transactions sheet,
        /// so DzoName = 1 puts it in column A and later members follow in order. The Display name
        /// becomes the header text, and the DataType picks the cell style applied to the data rows.
        /// </summary>
        internal enum ВыгрузкаСапReportColumn
        {
            [Display(Name = "ДО")]
            [DataType(DataType.Text)]
            DzoName = 1,
            [Display(Name = "SPP-код")]
            [DataType(DataType.Text)]
            Spp,
            [Display(Name = "SPP-название")]
            [DataType(DataType.Text)]
            SppName,
            [Display(Name = "Цель бурения")]
            [DataType(DataType.DateTime)]
            ЦельБурения,
            [Display(Name = "Дата проводки")]
            [DataType(DataType.DateTime)]
            TransactionDate,
            [Display(Name = "Дата документа")]
            [DataType(DataType.DateTime)]
            DocumentDate,
            [Display(Name = "По справке")]
            [DataType(DataType.DateTime)]
            IsSpravka,
            [Display(Name = "Дата справки")]
            [DataType(DataType.DateTime)]
            SpravkaDate,
            [Display(Name = "Подрядчик")]
            [DataType(DataType.Text)]
            ПодрядчикСап,
            [Display(Name = "Номер договора")]
            [DataType(DataType.Text)]
            НомерДоговора,
            [Display(Name = "Категория затрат")]
            [DataType(DataType.Text)]
            КатегорияЗатрат,
            [Display(Name = "Код статьи затрат")]
            [DataType(DataType.Text)]
            КодСтатьиЗатрат,
            [Display(Name = "Статья затрат")]
            [DataType(DataType.Text)]
            СтатьяЗатрат,
            [Display(Name = "Код ЕКУ БРД")]
            [DataType(DataType.Text)]
            КодЕкуБрд,
            [Display(Name = "ЕКУ БРД")]
            [DataType(DataType.Text)]
            ЕкуБрд,
            [Display(Name = "Комплекс Услуг")]
            [DataType(DataType.Text)]
            КомплексУслуг,
            [Display(Name = "Услуга")]
            [DataType(DataType.Text)]
            Услуга,
            [Display(Name = "ДН-7")]
            [DataType(DataType.Text)]
            Dn7,
            [Display(Name = "Исключен из обработки")]
            [DataType(DataType.Text)]
            SkipInCalculation,
            [Display(Name = "Стоимость")]
            [DataType(DataType.Currency)]
            Ammount,
            [Display(Name = "ДО СМБ")]
            [DataType(DataType.Text)]
            ДО,
            [Display(Name = "Месторождение СМБ")]
            [DataType(DataType.Text)]
            Месторождение,
            [Display(Name = "Куст СМБ")]
            [DataType(DataType.Text)]
            Куст,
            [Display(Name = "Скважина СМБ")]
            [DataType(DataType.Text)]
            Скважина,
            [Display(Name = "Тип скважины")]
            [DataType(DataType.Text)]
            ТипCкважины,
        }

        /// <summary>
        /// Only company selections are accepted; any other object type throws before a database
        /// context is opened.
        /// </summary>
        public override ReportInfo BuildReport(ReportBuilderArg args)
        {
            if (args.ObjectType != v_company_structure.company)
                throw new ArgumentOutOfRangeException(nameof(args));

            // Each selected company can give several SAP codes; blank codes are dropped so they
            // can't match rows with empty unit codes.
            var dzoCodesSet = args.Objects.SelectMany(CrsIntegrationHelper.GetSapBeFromSmbCompany).Where(f => !string.IsNullOrWhiteSpace(f)).ToList();
            // When exactly six codes are collected, "1000" is added to the list; with any other
            // count the list is used as it stands.
            if (dzoCodesSet.Count == 6)
            {
                dzoCodesSet.Add("1000");
            }
            // The context and the package are both disposed on return, so the workbook bytes must
            // be copied out before leaving the using blocks.
            using (var ctx = CrsDataHelper.CreateWellsiteContext())
            {
                using (var p = new ExcelPackage())
                {
                    var ws = p.Workbook;
                    // Registers the number, currency and date named styles once per workbook,
                    // before any cell refers to them by name.
                    ChechNumStyle(ws);
                    CheckCurrencyStyle(ws);
                    CheckDateStyle(ws);

                    // Must run before CreateDn7Sheet, because it registers HdrStyleName, which the
                    // ДН-7 headers use.
                    CreateTransactionsSheet(ctx, ws, args, dzoCodesSet);

                    CreateDn7Sheet(ctx, ws, args, dzoCodesSet);

                    // ToArray copies the saved bytes, so the returned report doesn't depend on the
                    // stream or the disposed package.
                    var mst = new System.IO.MemoryStream();
                    p.SaveAs(mst);
                    var report = new ReportInfo()
                    {
                        Body = mst.ToArray(),
                        Format = ".xlsx"
                    };
                    return report;
                }
            }
        }

        /// <summary>
        /// Writes one block per year that has data. Each block has a header row of month names and
        /// one row each for the ЭБ and ЗБС totals. Columns are filled only for months that have
        /// data, in ascending order, starting at column B.
        /// </summary>
        private void CreateDn7Sheet(CrsContext ctx, ExcelWorkbook workbook, ReportBuilderArg args, ICollection<string> dzoCodes)
        {
            var wsDn = workbook.Worksheets.Add("ДН-7");
            // Keeps only ДН-7 transactions of the selected units whose transaction date falls in
            // the half-open range [DtMinInclusive, DtMaxExclusive).
            var summaryTbl = CrsDataHelper.Dn7TransationOnly(CrsDataHelper.GetTableSapTransaction(ctx, Identity).Where(f => dzoCodes.Contains(f.DzoCode)))
                .Where(f => f.TransactionDate >= args.DtMinInclusive && f.TransactionDate < args.DtMaxExclusive);
            // Year and month are taken with LinqToDB date parts, so they are worked out in the
            // database query rather than in memory.
            var summ = summaryTbl
            .Select(f => new
            {
                f.DrillType,
                Year = LinqToDB.Sql.DatePart(LinqToDB.Sql.DateParts.Year, f.TransactionDate),
                Month = LinqToDB.Sql.DatePart(LinqToDB.Sql.DateParts.Month, f.TransactionDate),
                f.Ammount
            });

            var footerRow = 0;
            // Sums amounts per drill type, year and month, then groups the sums by year and orders
            // the years ascending.
            var summGm = summ.GroupBy(f => new { f.DrillType, f.Month, f.Year }).Select(g => new
            {
                DrillType = (DrillTypeEnum)g.Key.DrillType,
                g.Key.Year,
                g.Key.Month,
                Ammount = g.Sum(f => f.Ammount)
            }).ToLookup(f => f.Year).OrderBy(g => g.Key);
            // Row layout: footerRow goes 0→1, so the first block uses rows 1–3 and then jumps to
            // 5. The next year's block starts at 6 and uses rows 6–8, leaving two empty rows
            // between blocks.
            foreach (var idMonth in summGm)
            {
                footerRow++;
                wsDn.Cells[footerRow, 1].Value = "Цель бурения";
                wsDn.Cells[footerRow, 1].StyleName = HdrStyleName;
                wsDn.Cells[footerRow + 1, 1].Value = "ЭБ";
                wsDn.Cells[footerRow + 1, 1].StyleName = HdrStyleName;
                wsDn.Cells[footerRow + 2, 1].Value = "ЗБС";
                wsDn.Cells[footerRow + 2, 1].StyleName = HdrStyleName;
                // Starts at 1 and is raised before each use, so the first month lands in column 2
                // and column 1 keeps the row labels.
                int monthIndex = 1;
                foreach (var row in idMonth
                    .ToLookup(f => f.Month)
                    .OrderBy(f => f.Key))
                {
                    monthIndex++;
                    // The month number from the query is turned into a Russian month name, for
                    // example 3 gives "март", and then joined with the year.
                    var monthName = CultureInfo.DateTimeFormat.GetMonthName(row.Key.GetValueOrDefault());
                    var hdrValue = $"{monthName} {idMonth.Key}";
                    wsDn.Cells[footerRow, monthIndex].Value = hdrValue;
                    wsDn.Cells[footerRow, monthIndex].StyleName = HdrStyleName;

                    // Amounts for DrillTypeEnum.Gm go in the row labelled "ЭБ"; if a month has no
                    // amounts of that type, the sum is 0.
                    wsDn.Cells[footerRow + 1, monthIndex].Value = row
                        .Where(f => f.DrillType == DrillTypeEnum.Gm)
                        .Sum(f => f.Ammount);
                    wsDn.Cells[footerRow + 1, monthIndex].StyleName = CurrencyStyleName;
                    wsDn.Cells[footerRow + 2, monthIndex].Value = row
                        .Where(f => f.DrillType == DrillTypeEnum.ZBS)
                        .Sum(f => f.Ammount);
                    wsDn.Cells[footerRow + 2, monthIndex].StyleName = CurrencyStyleName;
                }

                // Moves past the three rows just written plus a gap; the ++ at the top of the next
                // pass adds the second empty row.
                footerRow += 4;
            }

            // With no years written, the sheet has no used range, so auto-fit runs only when at
            // least one block exists.
            if (footerRow>0)
            {
                wsDn.Cells[wsDn.Dimension.Address].AutoFitColumns();
            }

        }

        /// <summary>
        /// Writes one row per matching transaction, below a header taken from the column enum. Each
        /// row adds SMB well details when its well is found, and the rows become an Excel table
        /// with a totals row. Rows are sorted by unit name, WBS name, transaction date and then
        /// charge date.
        /// </summary>
        private void CreateTransactionsSheet(CrsContext ctx, ExcelWorkbook workbook, ReportBuilderArg args, ICollection<string> dzoCodes)
        {
            int rowIndex = 1;
            var wsCost = workbook.Worksheets.Add("Проводки");
            // Enum.GetValues returns the members in ascending value order, so headers fill columns
            // 1, 2, 3 and so on, matching each member's number.
            var headerArr = ((ВыгрузкаСапReportColumn[])Enum.GetValues(typeof(ВыгрузкаСапReportColumn))).ToArray();
            var colIndex = 1;
            foreach (var f in headerArr)
            {
                var v = f.GetEnumDisplayName(true);
                wsCost.Cells[1, colIndex++].Value = v;
            }
            // Named styles are added only when missing, because the same name can't be registered
            // twice in one workbook.
            if (wsCost.Workbook.Styles.NamedStyles.FirstOrDefault(f => f.Name == HdrStyleName) == null)
            {
                var hdrStyle = wsCost.Workbook.Styles.CreateNamedStyle(HdrStyleName);
                hdrStyle.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
                hdrStyle.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
            }
            // Red fill that marks the cost-item cell of rows where IsCreditPc is set.
            var redStyle = wsCost.Workbook.Styles.CreateNamedStyle("crsRedStyle");
            redStyle.Style.Fill.PatternType = ExcelFillStyle.Solid;
            redStyle.Style.Fill.BackgroundColor.SetColor(Color.Red);
            // Cached cost-category set, used later to turn the calculated category and
            // sub-category of each row into service-complex and service names.
            var smbCostId = CrsDataHelper.CrsGetTableFromCache<Guid, TblSapCalculationSet>(ctx, f => f.dbid);
            // The same unit and half-open date filters as the ДН-7 sheet, so both sheets cover the
            // same transactions.
            var tbl = CrsDataHelper.GetTableSapTransaction(ctx, Identity, true, true)
                .Where(f => dzoCodes.Contains(f.DzoCode))
                .Where(f => f.TransactionDate >= args.DtMinInclusive && f.TransactionDate < args.DtMaxExclusive)
                .Select(f => new
                {
                    f.DzoName,
                    f.TransactionDate,
                    f.DocumentDate,
                    f.ChargeDate,
                    f.WorkBreakdownStructure,
                    WorkBreakdownStructureName = f.WorkBreakdownStructureName ?? f.WorkBreakdownStructure,
                    f.Ammount,
                    f.calculatedCategory,
                    f.calculatedSubCategory,
                    f.ContractorName,
                    f.InternalContract,
                    f.CostCategoryName,
                    f.CostItem,
                    f.CostItemName,
                    f.EkubrdService,
                    f.EkubrdServiceName,
                    f.ChargeDocumentMark,
                    f.IsCreditPc,
                    f.uidSmbGtm,
                    f.IsExcludedSpp,
                    drillType = (DrillTypeEnum)f.DrillType,
                    // ДН-7 
                    isDn7Transation = !f.IsExcludedSpp && TblSapCalculationSet.Dn7Categories.Contains(f.calculatedCategory) && !f.IsCreditPc && f.DrillType != 2
                })
                .OrderBy(f => f.DzoName)
                .ThenBy(f => f.WorkBreakdownStructureName)
                .ThenBy(f => f.TransactionDate)
                .ThenBy(f => f.ChargeDate).ToList();


            // Loads every SMB well into memory keyed by uidSmbGtm; ToDictionary throws if two
            // wells share the same key.
            var smbContext = DomainQueryHelper.GetTableSmbWell(ctx, Identity);
            var wellDic = smbContext.Select(f => new
            {
                f.uidSmbGtm,
                f.dzoShortName,
                f.localityName,
                f.clusterName,
                f.isInCluster,
                f.wellName,
                dn7Type = (Dn7WellTypeEnum)f.profileType
            }).ToDictionary(f => f.uidSmbGtm);
            // Row 1 holds the headers, so the first transaction goes to row 2.
            foreach (var f in tbl)
            {
                rowIndex++;
                wsCost.Cells[rowIndex, ((int)ВыгрузкаСапReportColumn.Ammount)].Value = f.Ammount;
                wsCost.Cells[rowIndex, ((int)ВыгрузкаСапReportColumn.DzoName)].Value = f.DzoName;
                wsCost.Cells[rowIndex, ((int)ВыгрузкаСапReportColumn.Spp)].Value = f.WorkBreakdownStructure;
                wsCost.Cells[rowIndex, ((int)ВыгрузкаСапReportColumn.SppName)].Value = f.WorkBreakdownStructureName;
                // Shown as a boolean: true whenever a charge-document mark is present, whatever
                // its value.
                wsCost.Cells[rowIndex, ((int)ВыгрузкаСапReportColumn.IsSpravka)].Value = f.ChargeDocumentMark != null;
                wsCost.Cells[rowIndex, ((int)ВыгрузкаСапReportColumn.SpravkaDate)].Value = f.ChargeDate;
                wsCost.Cells[rowIndex, ((int)ВыгрузкаСапReportColumn.TransactionDate)].Value = f.TransactionDate;
                wsCost.Cells[rowIndex, ((int)ВыгрузкаСапReportColumn.КодЕкуБрд)].Value = f.EkubrdService;
                wsCost.Cells[rowIndex, ((int)ВыгрузкаСапReportColumn.ЕкуБрд)].Value = f.EkubrdServiceName;
                wsCost.Cells[rowIndex, ((int)ВыгрузкаСапReportColumn.КатегорияЗатрат)].Value = f.CostCategoryName;
                wsCost.Cells[rowIndex, ((int)ВыгрузкаСапReportColumn.КодСтатьиЗатрат)].Value = f.CostItem;
                wsCost.Cells[rowIndex, ((int)ВыгрузкаСапReportColumn.СтатьяЗатрат)].Value = f.CostItemName;
                // The per-column style loop below sets styles only for date, currency or untyped
                // columns, so this red fill on the text column isn't overwritten.
                if (f.IsCreditPc)
                {
                    wsCost.Cells[rowIndex, ((int)ВыгрузкаСапReportColumn.СтатьяЗатрат)].StyleName = redStyle.Name;
                }
                wsCost.Cells[rowIndex, ((int)ВыгрузкаСапReportColumn.ПодрядчикСап)].Value = f.ContractorName;
                wsCost.Cells[rowIndex, ((int)ВыгрузкаСапReportColumn.НомерДоговора)].Value = f.InternalContract;
                wsCost.Cells[rowIndex, ((int)ВыгрузкаСапReportColumn.DocumentDate)].Value = f.DocumentDate;
                wsCost.Cells[rowIndex, ((int)ВыгрузкаСапReportColumn.ЦельБурения)].Value =
                    f.drillType.GetEnumDisplayName(true);
                // When no name pair comes back, the service-complex and service cells stay empty.
                var clc = CrsDataHelper.GetCostCategoryName(smbCostId, f.calculatedCategory, f.calculatedSubCategory);
                if (clc != null)
                {
                    wsCost.Cells[rowIndex, ((int)ВыгрузкаСапReportColumn.КомплексУслуг)].Value = clc.Item1;
                    wsCost.Cells[rowIndex, ((int)ВыгрузкаСапReportColumn.Услуга)].Value = clc.Item2;
                }
                wsCost.Cells[rowIndex, ((int)ВыгрузкаСапReportColumn.Dn7)].Value = f.isDn7Transation;
                wsCost.Cells[rowIndex, ((int)ВыгрузкаСапReportColumn.SkipInCalculation)].Value = f.IsExcludedSpp;
                // Rows without a linked well, or whose well isn't in the dictionary, leave the
                // five SMB columns blank.
                if (f.uidSmbGtm != null)
                {
                    var well = wellDic.CrsGetValueOrDefault(f.uidSmbGtm.Value);
                    if (well != null)
                    {
                        wsCost.Cells[rowIndex, ((int)ВыгрузкаСапReportColumn.ДО)].Value = well.dzoShortName;
                        wsCost.Cells[rowIndex, ((int)ВыгрузкаСапReportColumn.Месторождение)].Value = well.localityName;
                        // The cluster name is written only for wells marked as part of a cluster;
                        // otherwise the Куст cell stays empty.
                        if (well.isInCluster)
                        {
                            wsCost.Cells[rowIndex, ((int)ВыгрузкаСапReportColumn.Куст)].Value = well.clusterName;
                        }
                        wsCost.Cells[rowIndex, ((int)ВыгрузкаСапReportColumn.Скважина)].Value = well.wellName;
                        wsCost.Cells[rowIndex, ((int)ВыгрузкаСапReportColumn.ТипCкважины)].Value =
                            well.dn7Type.GetEnumDisplayName(true);
                    }
                }

                // Applies styles by column type: date-like types get the date format and Currency
                // gets the ruble format. Text and other types get no style, and a member with no
                // data type gets the numeric style.
                foreach (var col in headerArr)
                {
                    var dtype = col.GetEnumDataType();
                    if (dtype == null)
                    {
                        wsCost.Cells[rowIndex, (int)col].StyleName = NumStyleName;
                        continue;
                    }
                    switch (dtype)
                    {
                        case DataType.Date:
                        case DataType.Time:
                        case DataType.DateTime:
                            wsCost.Cells[rowIndex, (int)col].StyleName = DateStyleName;
                            break;
                        case DataType.Currency:
                            wsCost.Cells[rowIndex, (int)col].StyleName = CurrencyStyleName;
                            break;
                    }
                }
            }

            try
            {
                // рисуем таблицу
                var rowCount = rowIndex - 1;
                // The highest enum value is the last column, so the table spans from A1 to that
                // column on the last written row.
                var maxColumn = headerArr.Max();
                var tblRange = wsCost.Cells[1, 1, 1 + rowCount, (int)maxColumn];
                // Any exception here is logged and swallowed, so the workbook is still returned,
                // just without the table.
                var ws = wsCost.Tables.Add(tblRange, "table_cost");
                // Adds Excel's totals row directly below the last data row.
                ws.ShowTotal = true;
            }
            catch (Exception e)
            {
                Log.WriteException(e);
            }

        }

        /// <summary>
        /// Registers the ruble format with digit groups separated by spaces, for example 1234567.5
        /// shows as 1 234 567.50 ₽. Does nothing if the style already exists.
        /// </summary>
        private static void CheckCurrencyStyle(ExcelWorkbook workbook)
        {
            var styleSetup = workbook.Styles.NamedStyles.FirstOrDefault(f => f.Name == CurrencyStyleName);
            if (styleSetup != null)
                return;

            var newStyle = workbook.Styles.CreateNamedStyle(CurrencyStyleName);
            newStyle.Style.Numberformat.Format = "### ### ### ##0.00 ₽";
        }

        /// <summary>
        /// Registers a day.month.year date format, so a date such as 5 March shows as 05.03
        /// followed by the year. Does nothing if the style is already present.
        /// </summary>
        private static void CheckDateStyle(ExcelWorkbook workbook)
        {
            var styleSetup = workbook.Styles.NamedStyles.FirstOrDefault(f => f.Name == DateStyleName);
            if (styleSetup != null)
                return;

            var newStyle = workbook.Styles.CreateNamedStyle(DateStyleName);
            newStyle.Style.Numberformat.Format = "dd.MM.yyyy";
        }

        /// <summary>
        /// Registers the two-decimal numeric style used for transaction columns whose enum member
        /// yields no data type; it is skipped when a style with that name exists.
        /// </summary>
        private static void ChechNumStyle(ExcelWorkbook workbook)
        {
            var styleSetup = workbook.Styles.NamedStyles.FirstOrDefault(f => f.Name == NumStyleName);
            if (styleSetup != null)
                return;

            var newStyle = workbook.Styles.CreateNamedStyle(NumStyleName);
            newStyle.Style.Numberformat.Format = "0.00";
        }
    }
}
