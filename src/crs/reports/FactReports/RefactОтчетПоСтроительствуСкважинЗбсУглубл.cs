/*
 * Builds a monthly Excel report from the template named below. It loads the well works for the
 * chosen objects and the operators behind them. It then joins fact well data for those works with
 * approved plan data for the same operators. Wells with activity since the start of the year are
 * kept and grouped by operator. Each group fills its own worksheet, and a total sheet may be added
 * when the groups cover a full known set of operators.
 */
using Crs.Db;
using crs.model.Reports;
using System;
using System.Linq;
using System.Security.Principal;

namespace crs.reports.FactReports {
    using Api;
    using DrillPlan;
    using Help = crs.reports.Help;

    /// <summary>
    /// Отчет по строительству скважин ЗБС УГЛУБЛ
    /// </summary>
    [ReportGuid("{D68C0423-428D-4EF2-9D32-CA84C35D2CEF}")]
    internal sealed partial class RefactОтчетПоСтроительствуСкважинЗбсУглубл : CrsExcelReportBuilderBase {
        /// <summary>
        /// The template file is the workbook that sheets are copied from and filled in.
        /// </summary>
        public override string GetReportTemplate() {
            return "Отчет по строительству скважин ЗБС УГЛУБЛ.xlsx";
        }

        /// <summary>
        /// Создание отчета
        /// </summary>
        /// <param name="ctx">Контекст БД</param>
        /// <param name="workbook">Книга в которой нужно строить</param>
        /// <param name="startDateInclusive">Начало периода</param>
        /// <param name="finalDateExclusive">Окончание периода</param>
        /// <param name="objects">Объекты, по которым строится отчет</param>
        /// <param name="objectsType">Тип объектов отчета (месторождение, площадь,...), Guid.Empty - все</param>
        /// <param name="stages"></param>
        protected override void DoBuildReport(CrsContext ctx, dynamic workbook, DateTime startDateInclusive, DateTime finalDateExclusive, IQueryable<Guid> objects, Guid objectsType, ReportBuilderArg stages) {
            TraceInformation("DoBuildReport Отчет_по_строительству_скважин_ЗБС_УГЛУБЛ");
            try {
                // The query is limited by the objects, the object type and the current Identity.
                // It is reused below for both the work ids and the operator ids.
                var gtmQ = CRS_ReportHelper.GetWellWorkQuery(ctx, Identity, objects, objectsType);
                Guid[] gtmIds = gtmQ.Select(f => f.dbid).ToArray();

                Guid[] dzoIds = gtmQ.Select(f => f.@operator.dbid).Distinct().ToArray();
                // Maps each operator id to its company name. The loop below reads the worksheet
                // title from here by group key.
                var dzoForF = (from f in ctx.REF_operator
                               where dzoIds.Contains(f.dbid)
                               select new { f.dbid, name = f.company.name })
                                        .ToDictionary(f => f.dbid, f => f);
                // Fact well infos are kept only when they belong to one of the selected works, and
                // each is tagged FACT.
                var ind = crs.Helpers.CrsDataHelper.GetWellInfos(ctx, Identity, false, true)
                    .Select(f => f)
                    .Where(f => gtmIds.Contains(f.SmbGtmId))
                    .Select(f => new System.Tuple<TypeOfWellInfo, Api.WellInfo>(TypeOfWellInfo.FACT, f))
                    .ToArray();
                // Approved ASTR plan data, taken from the MidanoMinDate year up to the report's
                // start year. It is limited to the selected operators and tagged BP.
                var a = crs.Helpers.CrsDataHelper.GetPlannedWellInfos(ctx, Identity, crs.Helpers.CrsDataHelper.MidanoMinDate.Year, startDateInclusive.Year, null, DrillPlanType.ASTR, DrillPlanStatus.APPROVED)
                    .Where(f => dzoIds.Contains(f.SmbDzoId))
                    .Select(f => new System.Tuple<TypeOfWellInfo, Api.WellInfo>(TypeOfWellInfo.BP, f))
                    .ToArray();
                // Union compares the Tuples by value, so equal entries collapse. A well stays when
                // its effective penetration summed over months from StartOfYear(start) up to
                // finalDateExclusive is above zero, or when its drill or exploration end falls in
                // [StartOfYear(start), finalDateExclusive).
                var inA = ind.Union(a)
                    .Where(f => f.Item2.MonthData(CrsWellsiteReportHelper.StartOfYear(startDateInclusive), finalDateExclusive).Sum(g => crs.Helpers.WellInfoCalculator.GetEffectivePenetration(g)) > 0
                            || (f.Item2.DrillEnd.HasValue && f.Item2.DrillEnd.Value < finalDateExclusive && f.Item2.DrillEnd.Value >= CrsWellsiteReportHelper.StartOfYear(startDateInclusive))
                            || (f.Item2.ExplorationEnd.HasValue && f.Item2.ExplorationEnd.Value < finalDateExclusive && f.Item2.ExplorationEnd.Value >= CrsWellsiteReportHelper.StartOfYear(startDateInclusive)))
                    .GroupBy(f => f.Item2.SmbDzoId)
                    .ToArray();
                // The month name is looked up by the start month, 1 to 12, and written to the
                // first sheet.
                SetExcelValue(GetWorksheet(1), "B12", Help.MonthNames[startDateInclusive.Month]);
                // With a single group, sheet 1 is enough. In the full-set cases, one more copy is
                // made so there is room for the total sheet.
                if (inA.Length > 1) {
                    if (inA.Select(f => f.Key).Where(f => Help.Dzos.ContainsKey(f)).ToArray().Length == Help.Dzos.Count
                        || inA.Select(f => f.Key).Where(f => Help.Dzos.ContainsKey(f) || Help.Dkps.ContainsKey(f)).ToArray().Length == Help.Dzos.Count + Help.Dkps.Count) {
                        CopyExcelSheet(1, inA.Length);
                    } else {
                        CopyExcelSheet(1, inA.Length - 1);
                    }
                }
                // k is the 1-based sheet index. Groups fill sheets 1..n in order, and the total,
                // if any, goes on sheet n+1.
                int k = 1;
                foreach (var dzo in inA) {
                    SetData(k, dzoForF[dzo.Key].name, startDateInclusive, finalDateExclusive, dzo.ToArray());
                    k++;
                }
                // A total is written only when the group count equals the set size and every key
                // belongs to that set: Dzos alone, or Dzos plus Dkps.
                if (inA.Length == Help.Dzos.Count) {
                    if (inA.Select(f => f.Key).Where(f => Help.Dzos.ContainsKey(f)).ToArray().Length == Help.Dzos.Count) {
                        SetData(k, "Итого по ТА (5 ДО)", startDateInclusive, finalDateExclusive, inA.SelectMany(f => f).ToArray());
                    }
                } else if (inA.Length == Help.Dzos.Count + Help.Dkps.Count) {
                    if (inA.Select(f => f.Key).Where(f => Help.Dzos.ContainsKey(f) || Help.Dkps.ContainsKey(f)).ToArray().Length == Help.Dzos.Count + Help.Dkps.Count) {
                        SetData(k, "Итого по PELDEREN", startDateInclusive, finalDateExclusive, inA.SelectMany(f => f).ToArray());
                    }
                }
                // objects.Count() runs the query again just for this log entry.
                crs.Helpers.CrsHelper.WriteEntry(Log, "\n\n\n" + "Отчет_по_строительству_скважин_ЗБС_УГЛУБЛ построен" + string.Format("Тип объекта:{0}, число объектов:{1}\n", objectsType, objects.Count())
                    + (Identity == null ? "Идентити пуст!" : "Дата окончания = " + finalDateExclusive.ToString("yyyy MMM d") + "\n Identity = " + Identity.Name)
                    + "\nДата окончания = " + finalDateExclusive.ToString("yyyy MMM d")
                    + string.Format("\nДанные сформированы скв. факт:{0}; план:{1}; На дату:{2:yyyy MM dd} ", ind.Length, a.Length, startDateInclusive)
                    + ("\n\n"));
                crs.Helpers.CrsHelper.FlushLog();
            }
            catch (Exception e) {
                crs.Helpers.CrsHelper.WriteEntry(Log, "Отчет_по_строительству_скважин_ЗБС_УГЛУБЛ ошибка:" + e.Message);
                crs.Helpers.CrsHelper.FlushLog();
                TraceError(e);
            } finally {
                // Runs on success and on failure alike, so the first sheet is the active one when
                // the workbook is opened.
                SetActiveSheet(1);
            }
        }
    }
}
