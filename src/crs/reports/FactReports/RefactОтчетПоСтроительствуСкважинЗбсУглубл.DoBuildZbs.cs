/*
 * Builds one section of a worksheet that groups wells by locality and then by drilling company.
 * For each company it fills six blocks of plan-versus-fact figures: penetration for the period and
 * for the year to date, DrillEnd counts and ExplorationEnd counts. It then adds a total row per
 * locality, a grand total row, and one summary row per company across all localities. Template
 * rows are copied with CopyExcelRows before any values are written, so the sheet has room for
 * them. Values and formulas are gathered in an object buffer, with targetRow as the cursor, and
 * written in one call to SetExcelFormulaValues.
 */
using Crs.Db;
using crs.model;
using crs.model.Reports;
using OfficeOpenXml;

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using crs.Helpers;

namespace crs.reports.FactReports
{
    internal sealed partial class RefactОтчетПоСтроительствуСкважинЗбсУглубл: CrsExcelReportBuilderBase
    {
        /// <summary>
        /// Each element of hd pairs a TypeOfWellInfo tag (BP or FACT) with an Api.WellInfo.
        /// firstRow is the sheet row that maps to buffer row 0. The period runs from
        /// startDateInclusive up to, but not including, finalDateExclusive.
        /// </summary>
        private void DoBuildZbs(dynamic worksheet, Tuple<TypeOfWellInfo, Api.WellInfo>[] hd, int firstRow, DateTime startDateInclusive, DateTime finalDateExclusive)
        {
            // Cursor into bufferLines. The sheet row for a buffer row is always targetRow +
            // firstRow.
            int targetRow = 0;
            // With no wells, no rows are copied and nothing is written, so the template rows stay
            // as they are.
            if (hd.Any())
            {
                // One group per pair of company and locality, so a company that works in two
                // localities gets a separate row in each.
                var drillContractors = hd
                    .GroupBy(f => new { DrillCompanyName = f.Item2.DrillCompanyName, SmbLocalityId = f.Item2.SmbLocalityId })
                    .ToArray();
                // Maps each locality id to one entry carrying its name. Only the first name per id
                // matters for the header row.
                var localities = hd.Select(f => new { f.Item2.SmbLocalityId, f.Item2.LocalityName })
                    .Distinct(f => f.SmbLocalityId)
                    .ToDictionary(f => f.SmbLocalityId, f => f);
                // Each entry in locGroups is one locality block, and its elements are the company
                // groups inside it.
                var locGroups = drillContractors.GroupBy(f => f.Key.SmbLocalityId).ToArray();

                //company aggregates rows
                var companyToAggregateRows = hd.GroupBy(f => f.Item2.DrillCompanyName)
                    .Select(f => new { DrillCompanyName = f.Key ?? "(нет информации)", rows = new List<string>() })
                    .ToDictionary(f => f.DrillCompanyName);

                // The template holds one three-row block: locality header, one company row and the
                // total row. It is copied once for each extra locality.
                if (locGroups.Length > 1)
                {
                    // For example, with 3 localities the rows firstRow to firstRow + 2 are copied
                    // 2 more times.
                    CopyExcelRows(worksheet, firstRow, firstRow + 2, locGroups.Length - 1);
                }

                // The row count matches what the loops write. Each locality takes a header and a
                // total row (2L), each company group takes one row (D), then come one blank gap
                // row and the grand total (2), then one summary row per company (C). For example,
                // L=2, D=3 and C=2 give 4+3+2+2 = 11 rows. The 49 columns span A to AW.
                var bufferLines = new object[(locGroups.Length * 2 + drillContractors.Length + 2 + companyToAggregateRows.Count), 49];
                // Stores the absolute row of each locality total as a "{0}<row>" template for the
                // grand total.
                var companyRows = new List<string>();
                foreach (var loc in locGroups)
                {
                    // The locality header row carries only the name in column A.
                    bufferLines[targetRow, 0] = localities[loc.Key].LocalityName;
                    targetRow++;
                    // Buffer index of the first company row in this locality. The locality total
                    // sums from this row.
                    var firstLocRow = targetRow;
                    // Every extra company in the locality gets one more copy of the single company
                    // template row.
                    if (loc.Count() > 1)
                    {
                        CopyExcelRows(worksheet, targetRow + firstRow, targetRow + firstRow, loc.Count() - 1);
                    }

                    foreach (var drillingCompany in loc)
                    {
                        bufferLines[targetRow, 0] = drillingCompany.Key.DrillCompanyName ?? "(нет информации)";
                        // Records this row's sheet row, for example "{0}15", so the company
                        // summary can later turn it into "B15", "C15" and so on.
                        companyToAggregateRows[drillingCompany.Key.DrillCompanyName ?? "(нет информации)"].rows.Add(("{0}" + (targetRow + firstRow)));

                        // Wells whose Dn7WellType is neither WellBp nor Well fall into neither
                        // array, so they add nothing to any numeric column.
                        var bpWells = drillingCompany.Where(f => f.Item2.Dn7WellType == Dn7WellTypeEnum.WellBp).ToArray();
                        var factWells = drillingCompany.Where(f => f.Item2.Dn7WellType == Dn7WellTypeEnum.Well).ToArray();

                        // Columns B and C hold BP-tagged penetration. Each is summed over
                        // MonthData for the period, once for WellBp wells and once for Well wells.
                        // Columns E and F repeat this for FACT-tagged wells.
                        bufferLines[targetRow, 1] = bpWells.Where(f => f.Item1 == TypeOfWellInfo.BP)
                            .SelectMany(f => f.Item2.MonthData(startDateInclusive, finalDateExclusive))
                            .Sum(f => WellInfoCalculator.GetEffectivePenetration(f));
                        bufferLines[targetRow, 2] = factWells.Where(f => f.Item1 == TypeOfWellInfo.BP)
                            .SelectMany(f => f.Item2.MonthData(startDateInclusive, finalDateExclusive))
                            .Sum(f => WellInfoCalculator.GetEffectivePenetration(f));
                        // INDIRECT with ROW() makes the formula refer to its own row, so it stays
                        // correct in any copied template row. Here D = B + C.
                        bufferLines[targetRow, 3] = "=SUM(INDIRECT(\"B\"&ROW()):INDIRECT(\"C\"&ROW()))";
                        bufferLines[targetRow, 4] = bpWells.Where(f => f.Item1 == TypeOfWellInfo.FACT)
                             .SelectMany(f => f.Item2.MonthData(startDateInclusive, finalDateExclusive))
                             .Sum(f => WellInfoCalculator.GetEffectivePenetration(f));
                        bufferLines[targetRow, 5] = factWells.Where(f => f.Item1 == TypeOfWellInfo.FACT)
                            .SelectMany(f => f.Item2.MonthData(startDateInclusive, finalDateExclusive))
                            .Sum(f => WellInfoCalculator.GetEffectivePenetration(f));
                        bufferLines[targetRow, 6] = "=SUM(INDIRECT(\"E\"&ROW()):INDIRECT(\"F\"&ROW()))";
                        // H = G − D, the fact total minus the plan total.
                        bufferLines[targetRow, 7] = "=INDIRECT(\"G\"&ROW())-INDIRECT(\"D\"&ROW())";
                        bufferLines[targetRow, 8] = "=IF(INDIRECT(\"D\"&ROW()) <> 0, INDIRECT(\"G\"&ROW())/INDIRECT(\"D\"&ROW())*100, 0)";

                        // Columns J to Q repeat the first block from the start of the year of
                        // startDateInclusive up to finalDateExclusive.
                        bufferLines[targetRow, 9] = bpWells.Where(f => f.Item1 == TypeOfWellInfo.BP)
                            .SelectMany(f => f.Item2.MonthData(CrsWellsiteReportHelper.StartOfYear(startDateInclusive), finalDateExclusive))
                            .Sum(f => WellInfoCalculator.GetEffectivePenetration(f));
                        bufferLines[targetRow, 10] = factWells.Where(f => f.Item1 == TypeOfWellInfo.BP)
                             .SelectMany(f => f.Item2.MonthData(CrsWellsiteReportHelper.StartOfYear(startDateInclusive), finalDateExclusive))
                             .Sum(f => WellInfoCalculator.GetEffectivePenetration(f));
                        bufferLines[targetRow, 11] = "=SUM(INDIRECT(\"J\"&ROW()):INDIRECT(\"K\"&ROW()))";
                        bufferLines[targetRow, 12] = bpWells.Where(f => f.Item1 == TypeOfWellInfo.FACT)
                            .SelectMany(f => f.Item2.MonthData(CrsWellsiteReportHelper.StartOfYear(startDateInclusive), finalDateExclusive))
                            .Sum(f => WellInfoCalculator.GetEffectivePenetration(f));
                        bufferLines[targetRow, 13] = factWells.Where(f => f.Item1 == TypeOfWellInfo.FACT)
                            .SelectMany(f => f.Item2.MonthData(CrsWellsiteReportHelper.StartOfYear(startDateInclusive), finalDateExclusive))
                            .Sum(f => WellInfoCalculator.GetEffectivePenetration(f));
                        bufferLines[targetRow, 14] = "=SUM(INDIRECT(\"M\"&ROW()):INDIRECT(\"N\"&ROW()))";
                        bufferLines[targetRow, 15] = "=INDIRECT(\"O\"&ROW())-INDIRECT(\"L\"&ROW())";
                        bufferLines[targetRow, 16] = "=IF(INDIRECT(\"L\"&ROW()) <> 0, INDIRECT(\"O\"&ROW())/INDIRECT(\"L\"&ROW())*100, 0)";


                        // Columns R to Y count wells whose DrillEnd falls within the period. Wells
                        // with no DrillEnd are not counted.
                        bufferLines[targetRow, 17] = bpWells.Where(f => f.Item1 == TypeOfWellInfo.BP && f.Item2.DrillEnd.HasValue && f.Item2.DrillEnd.Value >= startDateInclusive && f.Item2.DrillEnd.Value < finalDateExclusive).Count();
                        bufferLines[targetRow, 18] = factWells.Where(f => f.Item1 == TypeOfWellInfo.BP && f.Item2.DrillEnd.HasValue && f.Item2.DrillEnd.Value >= startDateInclusive && f.Item2.DrillEnd.Value < finalDateExclusive).Count();
                        bufferLines[targetRow, 19] = "=SUM(INDIRECT(\"R\"&ROW()):INDIRECT(\"S\"&ROW()))";
                        bufferLines[targetRow, 20] = bpWells.Where(f => f.Item1 == TypeOfWellInfo.FACT && f.Item2.DrillEnd.HasValue && f.Item2.DrillEnd.Value >= startDateInclusive && f.Item2.DrillEnd.Value < finalDateExclusive).Count();
                        bufferLines[targetRow, 21] = factWells.Where(f => f.Item1 == TypeOfWellInfo.FACT && f.Item2.DrillEnd.HasValue && f.Item2.DrillEnd.Value >= startDateInclusive && f.Item2.DrillEnd.Value < finalDateExclusive).Count();
                        bufferLines[targetRow, 22] = "=SUM(INDIRECT(\"U\"&ROW()):INDIRECT(\"V\"&ROW()))";
                        bufferLines[targetRow, 23] = "=INDIRECT(\"W\"&ROW())-INDIRECT(\"T\"&ROW())";
                        bufferLines[targetRow, 24] = "=IF(INDIRECT(\"T\"&ROW()) <> 0, INDIRECT(\"W\"&ROW())/INDIRECT(\"T\"&ROW())*100, 0)";

                        // Columns Z to AG are the year-to-date counts. For example, start
                        // 2023-03-01 and final 2023-04-01 count DrillEnd dates from 2023-01-01 up
                        // to, but not including, 2023-04-01.
                        bufferLines[targetRow, 25] = bpWells.Where(f => f.Item1 == TypeOfWellInfo.BP && f.Item2.DrillEnd.HasValue && f.Item2.DrillEnd.Value.Year == startDateInclusive.Year && f.Item2.DrillEnd.Value < finalDateExclusive).Count();
                        bufferLines[targetRow, 26] = factWells.Where(f => f.Item1 == TypeOfWellInfo.BP && f.Item2.DrillEnd.HasValue && f.Item2.DrillEnd.Value.Year == startDateInclusive.Year && f.Item2.DrillEnd.Value < finalDateExclusive).Count();
                        bufferLines[targetRow, 27] = "=SUM(INDIRECT(\"Z\"&ROW()):INDIRECT(\"AA\"&ROW()))";
                        bufferLines[targetRow, 28] = bpWells.Where(f => f.Item1 == TypeOfWellInfo.FACT && f.Item2.DrillEnd.HasValue && f.Item2.DrillEnd.Value.Year == startDateInclusive.Year && f.Item2.DrillEnd.Value < finalDateExclusive).Count();
                        bufferLines[targetRow, 29] = factWells.Where(f => f.Item1 == TypeOfWellInfo.FACT && f.Item2.DrillEnd.HasValue && f.Item2.DrillEnd.Value.Year == startDateInclusive.Year && f.Item2.DrillEnd.Value < finalDateExclusive).Count();
                        bufferLines[targetRow, 30] = "=SUM(INDIRECT(\"AC\"&ROW()):INDIRECT(\"AD\"&ROW()))";
                        bufferLines[targetRow, 31] = "=INDIRECT(\"AE\"&ROW())-INDIRECT(\"AB\"&ROW())";
                        bufferLines[targetRow, 32] = "=IF(INDIRECT(\"AB\"&ROW()) <> 0, INDIRECT(\"AE\"&ROW())/INDIRECT(\"AB\"&ROW())*100, 0)";

                        // Columns AH to AO count ExplorationEnd dates within the period, built the
                        // same way as R to Y.
                        bufferLines[targetRow, 33] = bpWells.Where(f => f.Item1 == TypeOfWellInfo.BP && f.Item2.ExplorationEnd.HasValue && f.Item2.ExplorationEnd.Value >= startDateInclusive && f.Item2.ExplorationEnd.Value < finalDateExclusive).Count();
                        bufferLines[targetRow, 34] = factWells.Where(f => f.Item1 == TypeOfWellInfo.BP && f.Item2.ExplorationEnd.HasValue && f.Item2.ExplorationEnd.Value >= startDateInclusive && f.Item2.ExplorationEnd.Value < finalDateExclusive).Count();
                        bufferLines[targetRow, 35] = "=SUM(INDIRECT(\"AH\"&ROW()):INDIRECT(\"AI\"&ROW()))";
                        bufferLines[targetRow, 36] = bpWells.Where(f => f.Item1 == TypeOfWellInfo.FACT && f.Item2.ExplorationEnd.HasValue && f.Item2.ExplorationEnd.Value >= startDateInclusive && f.Item2.ExplorationEnd.Value < finalDateExclusive).Count();
                        bufferLines[targetRow, 37] = factWells.Where(f => f.Item1 == TypeOfWellInfo.FACT && f.Item2.ExplorationEnd.HasValue && f.Item2.ExplorationEnd.Value >= startDateInclusive && f.Item2.ExplorationEnd.Value < finalDateExclusive).Count();
                        bufferLines[targetRow, 38] = "=SUM(INDIRECT(\"AK\"&ROW()):INDIRECT(\"AL\"&ROW()))";
                        bufferLines[targetRow, 39] = "=INDIRECT(\"AM\"&ROW())-INDIRECT(\"AJ\"&ROW())";
                        bufferLines[targetRow, 40] = "=IF(INDIRECT(\"AJ\"&ROW()) <> 0, INDIRECT(\"AM\"&ROW())/INDIRECT(\"AJ\"&ROW())*100, 0)";

                        // Columns AP to AW count ExplorationEnd dates for the year to date, built
                        // the same way as Z to AG.
                        bufferLines[targetRow, 41] = bpWells.Where(f => f.Item1 == TypeOfWellInfo.BP && f.Item2.ExplorationEnd.HasValue && f.Item2.ExplorationEnd.Value.Year == startDateInclusive.Year && f.Item2.ExplorationEnd.Value < finalDateExclusive).Count();
                        bufferLines[targetRow, 42] = factWells.Where(f => f.Item1 == TypeOfWellInfo.BP && f.Item2.ExplorationEnd.HasValue && f.Item2.ExplorationEnd.Value.Year == startDateInclusive.Year && f.Item2.ExplorationEnd.Value < finalDateExclusive).Count();
                        bufferLines[targetRow, 43] = "=SUM(INDIRECT(\"AP\"&ROW()):INDIRECT(\"AQ\"&ROW()))";
                        bufferLines[targetRow, 44] = bpWells.Where(f => f.Item1 == TypeOfWellInfo.FACT && f.Item2.ExplorationEnd.HasValue && f.Item2.ExplorationEnd.Value.Year == startDateInclusive.Year && f.Item2.ExplorationEnd.Value < finalDateExclusive).Count();
                        bufferLines[targetRow, 45] = factWells.Where(f => f.Item1 == TypeOfWellInfo.FACT && f.Item2.ExplorationEnd.HasValue && f.Item2.ExplorationEnd.Value.Year == startDateInclusive.Year && f.Item2.ExplorationEnd.Value < finalDateExclusive).Count();
                        bufferLines[targetRow, 46] = "=SUM(INDIRECT(\"AS\"&ROW()):INDIRECT(\"AT\"&ROW()))";
                        bufferLines[targetRow, 47] = "=INDIRECT(\"AU\"&ROW())-INDIRECT(\"AR\"&ROW())";
                        bufferLines[targetRow, 48] = "=IF(INDIRECT(\"AR\"&ROW()) <> 0, INDIRECT(\"AU\"&ROW())/INDIRECT(\"AR\"&ROW())*100, 0)";

                        targetRow++;
                    }

                    bufferLines[targetRow, 0] = "Итого:";
                    // Saved so the grand total can add up the locality totals instead of every
                    // company row.
                    companyRows.Add(("{0}" + (targetRow + firstRow)));
                    // There are six blocks of eight columns. Buffer index 8·cols+k lands in sheet
                    // column number 8·cols+k+1, which is why the Help.GetColumnByNumber arguments
                    // are one higher than the buffer index.
                    for (int cols = 0; cols < 6; cols++)
                    {
                        for (int col = 0; col < 6; col++)
                        {
                            // The six data and sum columns are summed down this locality's company
                            // rows. For example, firstRow 10 with companies at buffer rows 1 and 2
                            // gives SUM(B11:B12). Column D therefore sums the D cells rather than
                            // adding B and C.
                            bufferLines[targetRow, 8 * cols + col + 1] = $"=SUM({Help.GetColumnByNumber(8 * cols + col + 2)}{firstRow + firstLocRow}:{Help.GetColumnByNumber(8 * cols + col + 2)}{firstRow + targetRow - 1})";
                        }

                        // The difference and percentage columns reuse the same INDIRECT forms as
                        // the company rows.
                        bufferLines[targetRow, 8 * cols + 7] = $"=INDIRECT(\"{Help.GetColumnByNumber(8 * cols + 7)}\"&ROW())-INDIRECT(\"{Help.GetColumnByNumber(8 * cols + 4)}\"&ROW())";
                        bufferLines[targetRow, 8 * cols + 8] = $"=IF(INDIRECT(\"{Help.GetColumnByNumber(8 * cols + 4)}\"&ROW()) <> 0, INDIRECT(\"{Help.GetColumnByNumber(8 * cols + 7)}\"&ROW())/INDIRECT(\"{Help.GetColumnByNumber(8 * cols + 4)}\"&ROW())*100, 0)";
                    }
                    targetRow++;
                }

                // Leaves one empty buffer row between the last locality and the grand total. The
                // buffer size includes this row.
                targetRow++;
                bufferLines[targetRow, 0] = "Всего по ЭБ в т.ч. по Подрядчикам :";

                for (int cols = 0; cols < 6; cols++)
                {
                    for (int col = 0; col < 6; col++)
                    {
                        int colNum = 8 * cols + col + 2;
                        // Adds the locality totals one by one, for example "=B13+B20", by filling
                        // each "{0}" template with the column letter.
                        bufferLines[targetRow, 8 * cols + col + 1] = "=" + string.Join("+", companyRows.Select(f => string.Format(f, Help.GetColumnByNumber(colNum))));
                    }

                    bufferLines[targetRow, 8 * cols + 7] = $"=INDIRECT(\"{Help.GetColumnByNumber(8 * cols + 7)}\"&ROW())-INDIRECT(\"{Help.GetColumnByNumber(8 * cols + 4)}\"&ROW())";
                    bufferLines[targetRow, 8 * cols + 8] = $"=IF(INDIRECT(\"{Help.GetColumnByNumber(8 * cols + 4)}\"&ROW()) <> 0, INDIRECT(\"{Help.GetColumnByNumber(8 * cols + 7)}\"&ROW())/INDIRECT(\"{Help.GetColumnByNumber(8 * cols + 4)}\"&ROW())*100, 0)";
                }

                targetRow++;
                // The template has one company summary row, and it is copied once for each extra
                // company.
                if (companyToAggregateRows.Count > 1)
                {
                    CopyExcelRows(worksheet, firstRow + targetRow, firstRow + targetRow, companyToAggregateRows.Count - 1);
                }
                foreach (var c in companyToAggregateRows)
                {
                    bufferLines[targetRow, 0] = c.Key;
                    for (int cols = 0; cols < 6; cols++)
                    {
                        for (int col = 0; col < 6; col++)
                        {
                            int colNum = 8 * cols + col + 2;
                            bufferLines[targetRow, 8 * cols + col + 1] = "=" + string.Join("+", c.Value.rows.Select(f => string.Format(f, Help.GetColumnByNumber(colNum))));
                        }
                        bufferLines[targetRow, 8 * cols + 7] = $"=INDIRECT(\"{Help.GetColumnByNumber(8 * cols + 7)}\"&ROW())-INDIRECT(\"{Help.GetColumnByNumber(8 * cols + 4)}\"&ROW())";
                        bufferLines[targetRow, 8 * cols + 8] = $"=IF(INDIRECT(\"{Help.GetColumnByNumber(8 * cols + 4)}\"&ROW()) <> 0, INDIRECT(\"{Help.GetColumnByNumber(8 * cols + 7)}\"&ROW())/INDIRECT(\"{Help.GetColumnByNumber(8 * cols + 4)}\"&ROW())*100, 0)";
                    }
                    targetRow++;
                }

                // At this point targetRow equals the buffer's row count. The range covers buffer
                // rows 0 to targetRow − 1, with A and AW matching the 49 columns.
                this.SetExcelFormulaValues(worksheet, $"A{firstRow}:AW{firstRow + targetRow - 1}", bufferLines);
            }
        }
    }
}
