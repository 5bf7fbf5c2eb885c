/*
 * Collects the wells of the chosen objects, plus cost-only SPP elements, with their costs,
 * casings, daily stats, mud, runs, rigs, pumps, cleaning equipment and design texts, and passes
 * them to BenchData. SetDataAndColors then writes them. Cost rows must have their work ids
 * rewritten to well ids before BenchData gets them, since all per-well data here is keyed by well.
 * SetConditionFormats shrinks the template's conditional formats from its placeholder rows 500/501
 * to the report's row count.
 */
using System;
using Color = System.Drawing.Color;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Principal;
using System.Text.RegularExpressions;
using Crs.Db;
using crs.Api;
using crs.Common;
using crs.Helpers;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Tuple = System.Tuple;

namespace crs.reports.FactReports
{
    internal partial class ReportФактЭбЗбсBuilder
    {
        /// <summary>
        /// Собирает данные скважин объектов за период и пишет их в книгу: скважины, бурившиеся в
        /// периоде или с затратами САП в нем, и элементы СПП ДО с затратами в периоде, не
        /// сопоставленные скважинам (строки без скважины, СПП в графе куста). Затраты берутся за все
        /// годы до конца периода: текущий год - на лист текущего года и месяцев, прошлые - на лист НЗС.
        /// withoutMonthes - краткий (годовой) вариант, без листов месяцев.
        /// </summary>
        /// <returns>журнал сопоставлений СПП скважинам</returns>
        public string CalcAndWriteBenchData(CrsExcelHelperBase builder, CrsContext ctx, IQueryable<Guid> objects, Guid objectsType,
            IIdentity identity, DateTime startDateInclusive, DateTime finalDateExclusive, bool withoutMonthes)
        {
            // A null start leaves allCosts covering every year up to the period end; only
            // periodCosts decides which wells and SPP rows appear.
            var allCosts = ctx.GetContractorCostsByObjects(objects, objectsType, identity, null, finalDateExclusive);
            var periodCosts = allCosts.Where(f => f.Date >= startDateInclusive).ToArray();
            // Guid.Empty is left out because those costs belong to SPP rows, not to works.
            var costGtms = periodCosts.Select(f => f.SmbGtmId).Where(f => f != Guid.Empty).Distinct().ToArray();

            var gtms = ctx.GetWellWorkQuery(identity, objects, objectsType).Select(f => f.dbid);
            // Drilling overlaps the period when it began before the end and had not ended before
            // the start, or is still open. For a January period, a well drilled from 20 December
            // to 5 January is kept. The sort runs in memory with the natural comparer, so cluster
            // 2 precedes cluster 10.
            var wells = DomainQueryHelper.GetTableSmbWell(ctx, identity)
                .Where(f => gtms.Contains(f.uidSmbGtm))
                .Where(f => f.drillBeginActual < finalDateExclusive && (f.drillEndActual == null || f.drillEndActual >= startDateInclusive)
                            || costGtms.Contains(f.uidSmbGtm))
                .ToArray()
                .OrderBy(f => f.dzoName).ThenBy(f => f.localityName)
                .ThenBy(f => f.clusterName, NaturalStringComparer.Default).ThenBy(f => f.wellName, NaturalStringComparer.Default)
                .ToList();
            // Maps each work to its well; a repeated work id would make ToDictionary throw.
            var wellOf = wells.ToDictionary(f => f.uidSmbGtm, f => f.uidSmbWell);
            var gtmIds = wellOf.Keys.ToArray();
            // Several works can share one well, hence Distinct.
            var wellIds = wells.Select(f => f.uidSmbWell).Distinct().ToArray();

            // Элементы СПП без скважины: строка без uidSmbWell, код СПП - в графе куста.
            var sppIds = periodCosts.Where(f => f.SmbGtmId == Guid.Empty && f.WorkBreakdownStructure != null)
                .Select(f => f.WorkBreakdownStructure).Distinct().OrderBy(f => f, NaturalStringComparer.Default).ToArray();
            // SPP rows are appended after the sorted wells, so they come last, in natural order of
            // their codes.
            foreach (var spp in sppIds)
            {
                Guid dzo;
                // The company comes from the first period cost of that SPP; an unparsable code
                // leaves dzo as Guid.Empty.
                Guid.TryParse(periodCosts.First(f => f.SmbGtmId == Guid.Empty && f.WorkBreakdownStructure == spp).SapDzoCode, out dzo);
                wells.Add(new CRS_smb_well { clusterName = spp, uidSmbCompany = dzo });
            }

            // Затраты строк отчета, по скважине строки (проводки СПП без скважины - с пустой скважиной).
            var costs = allCosts.Where(f => f.SmbGtmId == Guid.Empty ? sppIds.Contains(f.WorkBreakdownStructure) : wellOf.ContainsKey(f.SmbGtmId)).ToArray();
            // After this loop SmbGtmId holds the well id, so costs of several works of one well
            // fall on the same row.
            foreach (var cost in costs.Where(f => f.SmbGtmId != Guid.Empty))
                cost.SmbGtmId = wellOf[cost.SmbGtmId];

            var casings = ctx.CRS_smb_well_stage.Where(f => wellIds.Contains(f.uidSmbWell) && f.casingDiameterActual != null).ToArray();
            var daily = ctx.CRS_well_stat_by_set.Where(f => wellIds.Contains(f.uidSmbWell)).ToArray().ToLookup(f => f.uidSmbWell);
            // Grouping by well merges the month stats and NPV items of all its works; the tuple's
            // first item is the well id.
            var effPenAndNpv = ctx.GetWellInfos(identity, filters: new Expression<Func<CRS_smb_well, bool>>[] { f => gtmIds.Contains(f.uidSmbGtm) })
                .GroupBy(f => wellOf[f.SmbGtmId])
                .ToDictionary(f => f.Key, f => Tuple.Create(f.Key, f.SelectMany(g => g.MonthStats).ToArray(), f.SelectMany(g => g.NpvItems).ToArray()));

            // wellbores and wellboreIds stay queries and are consumed inside the mud and run
            // queries.
            var wellbores = ctx.wsr_wellbore.Where(f => wellIds.Contains(f.uidWell));
            var wellboreIds = wellbores.Select(f => f.dbid);
            // Mud, runs and installation operations are limited to the period and looked up by
            // well.
            var muds = ctx.EnumerateMudParameters(wellboreIds, startDateInclusive, finalDateExclusive).ToLookup(f => f.UidWell);
            var runs = ctx.EnumerateRuns(wellboreIds, startDateInclusive, finalDateExclusive).ToLookup(f => f.UidWell);
            var opsVmr = ctx.EnumerateWellboreInstallOperation(wellIds.AsQueryable(), startDateInclusive, finalDateExclusive).ToLookup(f => f.UidWell);

            // A rig name missing from REF_drill_rig gives a Rig with a null R.
            var rigNames = wells.Where(f => f.drillRig != null).Select(f => f.drillRig).Distinct().ToArray();
            var rigs = ctx.REF_drill_rig.Where(f => rigNames.Contains(f.name)).ToArray();
            var rigsCurY = wells.Where(f => f.drillRig != null)
                .Select(f => new Rig { R = rigs.FirstOrDefault(r => r.name == f.drillRig), UidGtm = f.uidSmbGtm })
                .ToLookup(f => wellOf[f.UidGtm]);
            // The gtmIds filter ensures every uidWellPhase here is a key of wellOf.
            var pumps = ctx.wsr_drill_pump.Where(f => gtmIds.Contains(f.rig_component.equipment_work.uidWellPhase))
                .Select(f => new { f.rig_component.equipment_work.uidWellPhase, f.rig_component.equipment_work.equipment.name })
                .ToArray()
                .Select(f => new Pump { UidGtm = f.uidWellPhase, Mark = f.name })
                .ToLookup(f => wellOf[f.UidGtm]);
            var cleans = ctx.wsr_cleaning_component.Where(f => gtmIds.Contains(f.rig_component.equipment_work.uidWellPhase))
                .Select(f => new { f.rig_component.equipment_work.uidWellPhase, f.rig_component.equipment_work.equipment.uidClass, f.rig_component.equipment_work.equipment.name })
                .ToArray()
                .Select(f => new Clean { UidGtm = f.uidWellPhase, UidClass = f.uidClass, Марка = f.name })
                .ToLookup(f => wellOf[f.UidGtm]);

            // Design texts load in full and are filtered in memory. Those without a work must be
            // among the report's SPP rows, and those with one must belong to a report well, whose
            // work id is replaced by the well id.
            var sppDesign = ctx.CRS_sap_spp.Where(f => f.designSolution != null).ToArray()
                .Where(f => f.uidSmbGtm == null ? sppIds.Contains(f.uidSpp) : wellOf.ContainsKey(f.uidSmbGtm.Value))
                .Select(f => new SppDesign { sppId = f.uidSpp, uidSmbGtm = f.uidSmbGtm == null ? (Guid?)null : wellOf[f.uidSmbGtm.Value], text = f.designSolution })
                .ToArray();

            // Подрядчики затрат - в строку 7 листа списков и листов данных, по столбцам своих затрат.
            var costContractors = GetCostContractorsNames(builder, 5, costs, 155);
            GetCostContractorsNames(builder, 6, costs, 15);
            GetCostContractorsNames(builder, 7, costs, 155);
            GetCostContractorsNames(builder, 8, costs, 107);
            GetCostContractorsNames(builder, PROTOTYPE_MONTH_SHEET_INDEX, costs, 15);

            // wells.ToArray() includes the SPP rows at its end.
            var bench = new BenchData(ctx, wells.ToArray(), casings, daily, effPenAndNpv, startDateInclusive, finalDateExclusive,
                wellbores, muds, runs, rigsCurY, cleans, pumps, opsVmr, costs, costContractors, sppDesign, withoutMonthes);
            SetDataAndColors(builder, bench, withoutMonthes, DateTime.Today);
            return bench.Log;
        }

        /// <summary>
        /// Условное форматирование строк скважин (11..wellsCount + 10, итог - wellsCount + 11) листов
        /// НЗС пр.лет, Текущий год, Полная ст-ть с уч.НЗС (Авто) и, с месяцами, листа месяца: правила
        /// шаблона, заданные до строк 500 (скважины) и 501 (итог), сжимаются до строк отчета; формулы
        /// строки 2 листа Полная ст-ть с уч.НЗС (Авто) становятся правилами ContainsText с красной
        /// заливкой на строках скважин своего столбца.
        /// </summary>
        private void SetConditionFormats(CrsExcelHelperBase builder, int wellsCount, bool withoutMonthes)
        {
            var workbookPart = ((SpreadsheetDocument)builder.Workbook).WorkbookPart;
            // Resolves a sheet number to its worksheet through the Sheet's relationship Id.
            Func<int, Worksheet> worksheet = n => ((WorksheetPart)workbookPart.GetPartById(((Sheet)builder.GetWorksheet(n)).Id)).Worksheet;
            // Replaces 500 or 501 that follows a column letter (optionally with $) and is not
            // followed by a digit: 500 becomes the last well row, 501 the total row. With 3 wells,
            // A11:A500 becomes A11:A13 and $B$501 becomes $B$14; A1500 and A5000 stay unchanged.
            Func<string, string> toReportRows = f => Regex.Replace(f, @"(?<=[A-Z]\$?)50[01](?!\d)", m => (wellsCount + (m.Value == "500" ? 10 : 11)).ToString());

            // The month prototype sheet is adjusted only when month sheets are built.
            foreach (var sheetNum in withoutMonthes ? new[] { 6, 7, 8 } : new[] { 6, 7, 8, PROTOTYPE_MONTH_SHEET_INDEX })
            {
                foreach (var format in worksheet(sheetNum).Elements<ConditionalFormatting>())
                {
                    // Both the ranges the rule covers and its formulas are rewritten, so they stay
                    // consistent.
                    format.SequenceOfReferences = new ListValue<StringValue>(format.SequenceOfReferences.Items.Select(f => new StringValue(toReportRows(f.Value))));
                    foreach (var formula in format.Descendants<Formula>())
                        formula.Text = toReportRows(formula.Text);
                }
            }

            // Each formula cell in row 2 of sheet 8 yields one rule.
            var checks = worksheet(8).Descendants<Row>().Where(f => f.RowIndex == 2).SelectMany(f => f.Elements<Cell>())
                .Where(f => f.CellFormula?.Text != null).ToArray();
            foreach (var cell in checks)
            {
                // Stripping the digits leaves the column letters, e.g. AB2 gives AB.
                var column = Regex.Replace(cell.CellReference.Value, @"\d", "");
                // The rule covers only the well rows 11..wellsCount + 10, not the total row, and
                // uses the formula text as the text to look for.
                builder.SetConditionRule(builder.GetWorksheet(8), new[] { $"{column}11:{column}{wellsCount + 10}" }, cell.CellFormula.Text,
                    CrsExcelHelperBase.ConditionTypes.ContainsText, backGroundColor: Color.Red.ToArgb());
            }
        }
    }
}
