/*
 * Fills the "Динамика начислений.xlsx" Excel template with unconfirmed documents up to a cut-off
 * date, one worksheet per DzoName group. Each sheet gets a title, a note cell, and row blocks
 * grouped by SetName plus SubSetName. Each block ends with a SUM total row, and the last row adds
 * those totals together. When no document has a positive amount, one sheet per operator is created
 * with only its headers filled. Errors are logged and traced but not rethrown, and the first sheet
 * is always made active at the end.
 */
using System;
using System.Linq;
using Crs.Db;
using crs.model.Reports;
using System.Drawing.Imaging;
using crs.Helpers;
using Crs.Db.Integration.Smb;

namespace crs.reports.FactReports
{
    [ReportGuid("{E4BE9C89-5A7B-4E1E-8C1C-8CCFC133E685}")]
    sealed class ДинамикаНачислений : CrsExcelReportBuilderBase
    {
        public override string GetReportTemplate()
        {
            return "Динамика начислений.xlsx";
        }

        /// <summary>
        /// Builds the workbook in place; objectsType decides which one filter array the selected
        /// objects go into before the query runs.
        /// </summary>
        protected override void DoBuildReport(CrsContext ctx, dynamic workbook, DateTime startDateInclusive, DateTime finalDateExclusive, IQueryable<Guid> objects, Guid objectsType, ReportBuilderArg stages)
        {
            TraceInformation("DoBuildReport Динамика начислений");
            try
            {
                // The exclusive bound becomes the last included day: a bound of 1 March gives the
                // last day of February. That date, its month and its year then appear in the sheet
                // names and titles, and it is the cut-off passed to the query.
                finalDateExclusive = finalDateExclusive.AddDays(-1);// Последний день
                Guid[] company = null;
                Guid[] division = null;
                Guid[] clusters = null;
                // At most one of these four arrays gets filled; the others stay null. An
                // objectsType not matched below leaves all four null.
                Guid[] wells = null;

                if (objectsType == v_company_structure.well)
                {
                    wells = objects.ToArray();
                }

                if (objectsType == v_company_structure.well_cluster)
                {
                    clusters = objects.ToArray();
                }

                // Field, OilField, Sector and Division selections all go into the division filter.
                if (objectsType == v_company_structure.Field || objectsType == v_company_structure.OilField ||
                    objectsType == v_company_structure.Sector || objectsType == v_company_structure.Division)
                {
                    division = objects.ToArray();
                }

                if (objectsType == v_company_structure.company)
                {
                    company = objects.ToArray();
                }

                // Rows whose amount rounds to 0.00 or below are dropped. The remaining rows are
                // grouped by DzoName, and each group later fills one sheet.
                var data = CrsDataHelper.GetUnconfirmedDocuments(Identity, company, division, clusters, wells, null, finalDateExclusive)
                    .Where(f => Math.Round(f.Ammount, 2) > 0).GroupBy(f => f.DzoName).ToArray();

                if (data.Any())
                {
                    if (data.Length > 1)
                    {
                        // The template sheet is copied so there is one sheet per group.
                        CopyExcelSheet(1, data.Length - 1);
                    }

                    int i = 1;

                    foreach (var d in data)
                    {
                        // The group key is DzoName, so the first element gives the same name; "-"
                        // is only kept for a group with no elements.
                        var dzoName = "-";
                        var tmpd = d.FirstOrDefault();

                        if (tmpd != null)
                        {
                            dzoName = tmpd.DzoName;
                        }

                        SetExcelSheetName(GetWorksheet(i), dzoName + " " + Help.MonthNames[finalDateExclusive.Month]);
                        SetExcelValue(GetWorksheet(i), "A1", string.Format("Информация по отражению в бухгалтерском учете объемов выполненных работ по методу начисления (по справкам)  по состоянию на {0:dd.MM.yyyy}г. по ДО {1}", finalDateExclusive, d.Key));
                        SetExcelValue(GetWorksheet(i), "H4",
                            string.Format("*Объём работ за {0}г., принятый по справкам по состоянию на {1:dd.MM.yyyy}",
                            finalDateExclusive.Year, finalDateExclusive));

                        // Data rows start at template row 7. rowNumber numbers blocks, not
                        // records, and goes into every row of its block.
                        int idx = 7;
                        int rowNumber = 1;
                        string sumFormula = "";

                        if (d.Any())
                        {
                            var dbl = d.GroupBy(
                                    f =>
                                        f.SetName + f.SubSetName)
                                .OrderBy(f => f.Key);

                            if (dbl.Count() > 1)
                            {
                                // Template rows 7–8 are copied with a count of one less than the
                                // number of blocks.
                                CopyExcelRows(GetWorksheet(i), 7, 8, dbl.Count() - 1);
                            }

                            foreach (var _d in dbl)
                            {
                                // One array row per record plus one for the total row, across the
                                // 13 columns A to M. Columns I, J, L and M stay null.
                                dynamic[,] data1 = new dynamic[_d.Count() + 1, 13];

                                var j = 0;

                                if (_d.Count() > 1)
                                {
                                    CopyExcelRows(GetWorksheet(i), idx, idx, _d.Count() - 1);
                                }

                                var idxStart = idx;

                                foreach (var sp in _d)
                                {
                                    data1[j, 0] = rowNumber;
                                    // The SubSetName goes on a second line only when it differs
                                    // from SetName.
                                    data1[j, 1] = sp.SetName == sp.SubSetName ? sp.SetName : sp.SetName + "\n" + sp.SubSetName;
                                    data1[j, 2] = sp.ContractorName;
                                    data1[j, 3] = sp.ContractId;
                                    data1[j, 4] = sp.LocalityName;
                                    data1[j, 5] = sp.ClusterName;
                                    data1[j, 6] = sp.WellName;
                                    data1[j, 7] = Math.Round(sp.Ammount, 2);
                                    data1[j, 8] = null;
                                    data1[j, 9] = null;
                                    data1[j, 10] = sp.SapravkaDateTime;
                                    data1[j, 11] = null;
                                    data1[j, 12] = null;
                                    j++;
                                    idx++;
                                }

                                data1[j, 1] = "Итого:";
                                // Writes the block total as a live formula over just this block's
                                // H cells. Each total's row is also added to sumFormula with a
                                // "{0}" placeholder for the column letter.
                                data1[j, 7] = $"=SUM(H{idxStart}:H{idx - 1})";
                                sumFormula = sumFormula + "{0}" + idx + "+";
                                SetExcelFormulaValues(GetWorksheet(i), $"A{idxStart}:M{idx}", data1);
                                if (i == 6)
                                {
                                    Console.WriteLine("There");
                                }

                                // Columns A and B are merged only when the block has at least two
                                // record rows.
                                if (idxStart < idx - 1)
                                { 
                                    ExcelMerge(GetWorksheet(i), $"B{idxStart}:B{idx - 1}"); // объединяем ячейки
                                    ExcelMerge(GetWorksheet(i), $"A{idxStart}:A{idx - 1}"); // объединяем ячейки
                                }

                                // Moves past the total row, so the next block starts right below
                                // it.
                                idx++;
                                rowNumber++;
                            }

                            // Example: two blocks of two records give totals at rows 9 and 12.
                            // sumFormula is then "{0}9+{0}12+", which is trimmed and formatted to
                            // "=H9+H12", written in H13.
                            SetExcelFormula(GetWorksheet(i), "H" + idx, string.Format($"={sumFormula.Substring(0, sumFormula.Length - 1)}", "H"));
                        }

                        // The print area runs to column S and ten rows past the last row used.
                        SetPrintArea(GetWorksheet(i), $"A1:S{idx + 10}");
                        i++;
                    }
                }
                else
                {
                    // With no positive documents, the distinct operator ids from the well-work
                    // query decide how many sheets are made.
                    var dzos = CRS_ReportHelper.GetWellWorkQuery(ctx, Identity, objects, objectsType).GroupBy(f => f.@operator.dbid)
                        .Select(f => f.Key).Distinct().ToArray();

                    // Maps each operator id to its company name for the sheet names and titles.
                    var opr = ctx.REF_operator.Where(f => dzos.Contains(f.dbid))
                        .Select(f => new bk<Guid, string> { dbid = f.dbid, name = f.company.name }).ToDictionary(f => f.dbid);

                    if (dzos.Length > 1)
                    {
                        CopyExcelSheets(dzos.Length - 1);
                    }

                    var i = 1;

                    foreach (var d in dzos)
                    {
                        SetExcelSheetName(GetWorksheet(i), opr[d].name + " " + Help.MonthNames[finalDateExclusive.Month]);
                        // Only the headers are written here; no data rows are added.
                        SetExcelValue(GetWorksheet(i), "A1", $"Информация по отражению в бухгалтерском учете объемов выполненных работ по методу начисления (по справкам)  по состоянию на {finalDateExclusive.Day}.{finalDateExclusive.Month}.{finalDateExclusive.Year}г. по ДО {opr[d].name}");
                        SetExcelValue(GetWorksheet(i), "H4", $"*Объём работ за {finalDateExclusive.Year}г., принятый по справкам по состоянию на {finalDateExclusive.Day}.{finalDateExclusive.Month}.{finalDateExclusive.Year}");
                        i++;
                    }
                }

                crs.Helpers.CrsHelper.WriteEntry(Log, "Динамика начислений построен");
                crs.Helpers.CrsHelper.FlushLog();
            }
            catch (Exception ex)
            {
                // The exception message is appended to the log text, and the exception is
                // swallowed after tracing.
                crs.Helpers.CrsHelper.WriteEntry(Log, "Динамика начислений ОШИБКА" + ex.Message);
                crs.Helpers.CrsHelper.FlushLog();
                TraceError(ex);
            }
            finally
            {
                // Runs on success and failure alike.
                SetActiveSheet(1);
            }
        }
    }
}
