/*
 * Builds a PowerPoint report that ranks subsidiaries by drilling results. It loads yearly summary
 * rows for every company from January to the start month, plus the same months of the year before
 * for drill speed, and sums them per company. DzoRateCalculator turns those sums into ratios and
 * rank-based scores. The template's title boxes and the tables table2 and table3 are then filled.
 * GetSlideByNumber stores the selected slide in shared fields that the text and table helpers read
 * straight after calling it. Table cells are rewritten from clones of the template's own
 * paragraphs and runs so their formatting survives.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml.Packaging;
using crs.model.Reports;
using crs.Api;
using Crs.Db;
using LinqToDB;
using LinqToDB.Data;
using NLog;
using crs.Helpers;
using Color = System.Drawing.Color;

namespace crs.reports.FactReports
{
    [ReportGuid("{91E44618-3301-42A3-96A1-43C45D578344}")]
    sealed class Рейтинг_ДО_по_Бурению : CrsExcelReportBuilderBase
    {
        /// <summary>
        /// Set only at the start of DoBuildReport from its workbook argument; every helper reaches
        /// the document through pPart, so none of them may run before that assignment.
        /// </summary>
        private PresentationDocument pptxPresentation;
        /// <summary>
        /// Written by GetSlideByNumber and read right after it by ChangeTextInTexbox and
        /// GetTableByName. An out-of-range slide number does not reset it, so callers then use
        /// whichever slide was selected before (null if none was).
        /// </summary>
        private SlidePart curSlidePart;
        private DocumentFormat.OpenXml.Presentation.SlideId curSlideId;

        /// <summary>
        /// Shorthand for the presentation part; it dereferences pptxPresentation, so it needs
        /// DoBuildReport to have run first.
        /// </summary>
        private PresentationPart pPart
        {
            get
            {
                return pptxPresentation.PresentationPart;
            }
        }

        public Рейтинг_ДО_по_Бурению()
        {
            // Gives the base class a factory for the pptx helper; DoBuildReport later casts its
            // workbook argument to PresentationDocument, so the two must match.
            BuilderCtor = () => new CrsOpenXmlPptxHelper();
        }
        /// <summary>
        /// The slide, shape and table names used below ("ReportName", "Comments", "pageName",
        /// "table2", "table3") must exist in this template, or those writes are skipped.
        /// </summary>
        public override string GetReportTemplate() => "Рейтинг ДО по Бурению.pptx";

        /// <summary>
        /// Keys compared against CRS_summary_data.uidParam to pick out each input series.
        /// </summary>
        public static class SummaryParam
        {
            public static readonly Guid ComplianceRequirements = Guid.Parse("A059025A-2D11-42C3-BAB6-AA0A4C711B4D");
            public static readonly Guid LostTime = Guid.Parse("30D389F8-1445-4965-8ACA-FBA9D8FF9017");
            public static readonly Guid WorkedTime = Guid.Parse("147711E5-2969-4244-996A-157A67518214");
            public static readonly Guid FatalAccident = Guid.Parse("E377B2A9-1A0A-441B-AE38-821182EC35FB");
            public static readonly Guid ProdutionPlan = Guid.Parse("C4D3387D-3831-42B9-94BA-D62179AAB479");
            public static readonly Guid IncreaseProductionNewWells = Guid.Parse("7DA4FA3F-A86B-4383-A351-DBA09B978F8A");
            public static readonly Guid IncreaseProductionNewWellsBP = Guid.Parse("A903D22F-9A66-46B3-9D86-0777F40E6D7D");
            public static readonly Guid InvestmentEfficiency = Guid.Parse("18954FB8-0D60-4559-BE6C-4D6F58DB0361");
            public static readonly Guid IncreaseRate = Guid.Parse("09E2A374-10A9-423D-9BB6-B1412C241EB6");
            public static readonly Guid IncreaseRateBP = Guid.Parse("7821D898-02E7-4AB3-AC4D-6B4BB5EEA384");
            public static readonly Guid EfficientDrilling = Guid.Parse("B547A7BD-3673-4538-9118-08890087794C");
            public static readonly Guid DrillSpeed = Guid.Parse("ACC93388-7356-4960-8FA1-6040DE6B5CD0");
            public static readonly Guid SNU = Guid.Parse("1CE6DB04-79AC-4B41-ADF1-03EF6CB32A8F");
            public static readonly Guid ImplementedIdeas = Guid.Parse("826DE463-D101-4AFA-B8B7-3C638BDFB1A8");

            public static Guid[] Parents = new Guid[] { ComplianceRequirements,ProdutionPlan,InvestmentEfficiency,EfficientDrilling,SNU };
        }

        /// <summary>
        /// Uses only startDateInclusive to define the period, as year Y and months 1..month. The
        /// company set comes from the user's allowed list rather than from objects, which is only
        /// written to the trace.
        /// </summary>
        protected override void DoBuildReport(CrsContext ctx, object workbook, DateTime startDateInclusive, DateTime finalDateExclusive, IQueryable<Guid> objects, Guid objectsType, ReportBuilderArg stages)
        {
            TraceInformation($"DoBuildReport Рейтинг_ДО_по_Бурению_2019");
            // Any exception is logged with its message and traced but not rethrown, so the caller
            // gets the presentation in whatever state it had reached.
            try
            {
                // A workbook of another type throws InvalidCastException here, which the catch
                // below handles.
                pptxPresentation = (PresentationDocument)workbook;

                TraceInformation($"Рейтинг_ДО_по_Бурению_LAST");
                
                var dateS = startDateInclusive;

                // Example: a start date of 15 March 2020 gives Y = 2020 and month = 3, so 2020
                // rows for months 1–3 are loaded, and 2019 rows for months 1–3 for the
                // previous-year drill speed.
                var Y = dateS.Year;
                var month = dateS.Month;
                // Two month-name tables indexed by month number: ms1 goes into slide titles, ms2
                // into the table3 row labels.
                string ms1 = Help.MonthNames[month];
                string ms2 = Help.monthnames[month];
                
                TraceInformation($"Дата:Y = {Y}; month = {month}; ms1 = {ms1}; ms2 = {ms2};");

                // выбор параметров с начала года по выбранный месяц, по Компаниям

                // company, summaryParam
                CRS_summary_data[] summaryDatas;
                // Previous-year rows for the same months; only the DrillSpeed series is taken from
                // them.
                CRS_summary_data[] summaryDatasP;

                // даннные по дочкам
                DzoRateInputData[] dzoRates;

                // Оптимизация для шарика, чтобы каждый раз не запрашивать значения
                var lostTimes = (ILookup<Guid, CRS_summary_data>)null;
                var workedTimes = (ILookup<Guid, CRS_summary_data>)null;
                var fatalAccidents = (ILookup<Guid, CRS_summary_data>)null;
                var incNewWells = (ILookup<Guid, CRS_summary_data>)null;
                var incNewWellsBPs = (ILookup<Guid, CRS_summary_data>)null;
                var incRatesBP = (ILookup<Guid, CRS_summary_data>)null;
                var increaseRates = (ILookup<Guid, CRS_summary_data>)null;
                var drillSpeeds = (ILookup<Guid, CRS_summary_data>)null;
                var drillSpeedsOY = (ILookup<Guid, CRS_summary_data>)null;
                var ideas = (ILookup<Guid, CRS_summary_data>)null;

                Table table2 = null, table3 = null;

                DzoRateCalculator DzoRate;

                // Guid.Parse throws FormatException on a malformed entry, which ends the build
                // through the outer catch.
                var user = CrsDataHelper.GetUserInfo(Identity);
                var AllowDZOIds = user.AllowedDzo.Select(f => Guid.Parse(f)).ToArray();
                // Narrows the allowed ids to companies that have a profile with both uidCompany
                // and Be set, excluding the root company. The udpsys context is disposed once the
                // array is built. A company with several such profiles appears more than once,
                // which the Contains filter below tolerates.
                using (var ctxUdpsys = CrsDataHelper.CreateUdpsysContext())
                {
                    // Получаем только те дочки, котоыре относятся к выбранным ДО
                    var CompanyList = ctxUdpsys.GetTable<udp_Profiles>()
                        .Where(cmp => cmp.uidCompany != null && cmp.Be != null )
                        .Where(cmp => AllowDZOIds.Contains(cmp.uidCompany.Value))
                        .Where(cmp => cmp.uidCompany != REF_company.RootCompany)
                        .Select(cmp => cmp.uidCompany.Value)
                        .ToArray();
                    AllowDZOIds = CompanyList;
                }
                // string.Join enumerates objects just for this trace line.
                TraceInformation($"Рейтинг_ДО_по_Бурению objType:All DZO; Objs:" + string.Join(", ", objects));
                // По прежнему выгружаем все данные. 
                summaryDatas = ctx.CRS_summary_data
                    .Where(f => (f.year == Y) && (f.month <= month))
                    .ToArray();
                // Both queries load every parameter for the period; the per-parameter split
                // happens in memory below.
                summaryDatasP = ctx.CRS_summary_data
                    .Where(f => (f.year == (Y - 1)) && (f.month <= month))
                    .ToArray();

                // выборка ДЗО
                var cmpDzoIds = ctx.REF_company
                        .Where(cmp => AllowDZOIds.Contains(cmp.dbid));


                // One input record per allowed company. The display name falls back from name to
                // abbrName to fullName.
                dzoRates = cmpDzoIds.Select(cmp =>
                new DzoRateInputData
                {
                    DzoId = cmp.dbid,
                    DzoName = cmp.name ?? (cmp.abbrName ?? cmp.fullName)
                }).Distinct().ToArray();

                // Each lookup is keyed by company id. Indexing a lookup with a missing key gives
                // an empty sequence, so a company without rows gets sums of 0 and an empty
                // fatalAccident array instead of an error.
                lostTimes = summaryDatas.Where(f => f.uidParam == SummaryParam.LostTime).ToLookup(f => f.uidCompany);
                workedTimes = summaryDatas.Where(f => f.uidParam == SummaryParam.WorkedTime).ToLookup(f => f.uidCompany);
                fatalAccidents = summaryDatas.Where(f => f.uidParam == SummaryParam.FatalAccident).ToLookup(f => f.uidCompany);

                incNewWells = summaryDatas.Where(f => f.uidParam == SummaryParam.IncreaseProductionNewWells).ToLookup(f => f.uidCompany);
                incNewWellsBPs = summaryDatas.Where(f => f.uidParam == SummaryParam.IncreaseProductionNewWellsBP).ToLookup(f => f.uidCompany);

                increaseRates = summaryDatas.Where(f => f.uidParam == SummaryParam.IncreaseRate).ToLookup(f => f.uidCompany);
                incRatesBP = summaryDatas.Where(f => f.uidParam == SummaryParam.IncreaseRateBP).ToLookup(f => f.uidCompany);

                drillSpeeds = summaryDatas.Where(f => f.uidParam == SummaryParam.DrillSpeed).ToLookup(f => f.uidCompany);
                // Previous-year drill speed, the base of the Day1000 percentage.
                drillSpeedsOY = summaryDatasP.Where(f => f.uidParam == SummaryParam.DrillSpeed).ToLookup(f => f.uidCompany);

                ideas = summaryDatas.Where(f => f.uidParam == SummaryParam.ImplementedIdeas).ToLookup(f => f.uidCompany);

                foreach (var dzoRate in dzoRates)
                {
                    // Every series is summed over all months in the period; values that are null
                    // or unparsable count as 0.
                    dzoRate.lostTime = lostTimes[dzoRate.DzoId].Sum(f => getFloatFromSqlVariant(f.value));
                    dzoRate.workedTime = workedTimes[dzoRate.DzoId].Sum(f => getFloatFromSqlVariant(f.value));
                    // Fatal accidents are kept as one (month, sum) tuple per month.
                    // DzoRateCalculator needs both the total and the number of months that have a
                    // positive count.
                    dzoRate.fatalAccident = fatalAccidents[dzoRate.DzoId].GroupBy(f => f.month).Select(f => new Tuple<int, float>((int)f.Key, f.Sum(g => getFloatFromSqlVariant(g.value)))).ToArray();
                    dzoRate.increaseProductionNewWell = incNewWells[dzoRate.DzoId].Sum(f => getFloatFromSqlVariant(f.value));
                    dzoRate.increaseProductionNewWells_BP = incNewWellsBPs[dzoRate.DzoId].Sum(f => getFloatFromSqlVariant(f.value));
                    dzoRate.increaseRate = increaseRates[dzoRate.DzoId].Sum(f => getFloatFromSqlVariant(f.value));
                    dzoRate.increaseRateBP = incRatesBP[dzoRate.DzoId].Sum(f => getFloatFromSqlVariant(f.value));
                    dzoRate.drillSpeed = drillSpeeds[dzoRate.DzoId].Sum(f => getFloatFromSqlVariant(f.value));
                    dzoRate.drillSpeed_PrevY = drillSpeedsOY[dzoRate.DzoId].Sum(f => getFloatFromSqlVariant(f.value));
                    dzoRate.implementedIdea = ideas[dzoRate.DzoId].Sum(f => getFloatFromSqlVariant(f.value));
                }

                // Each array element becomes one line of the first paragraph, joined by breaks.
                ChangeTextInTexbox(
                   slideNum: 1,
                   shapeName: "ReportName",
                   newText: new[]{
                       $"Рейтинг ДО по бурению за",
                       $"{Help.MonthNames[1]} – {ms1} {Y} год"});
                // The last line stamps the build date in dd.MM.yyyy form.
                ChangeTextInTexbox(
                   slideNum: 1,
                   shapeName: "Comments",
                   newText: new[]{
                       $"ООО «Северный Технический Центр» ",
                       $"   ",
                       $"Управление эффективное бурение",
                       $"внутрискважинных работ",
                       DateTime.Now.ToString("dd.MM.yyyy")});

                ChangeTextInTexbox(
                   slideNum: 2,
                   shapeName: "pageName",
                   newText: new[]{
                       $"Актуализированная методология рейтинга ДО по бурению на {Y} г."});
                
                // table2 is optional: if the slide has no frame with that name, its labels are
                // skipped.
                table2 = GetTableByName(2, "table2");
                if (table2 != null)
                {
                    // Row and column numbers are 1-based; column 1 holds the row captions.
                    SetValueInTableCell(table2, 2, 1, new[] { new RunElement { Text = $"Место в рейтинге в зависимости от значения LTIF в {Y} году" } });
                    // Several RunElements with runForPar left false become runs of a single
                    // paragraph, so their texts run on in one line rather than stacking.
                    SetValueInTableCell(table2, 3, 1, new[] { new RunElement { Text = "Место в рейтинге:" }, new RunElement { Text = $"-в зависимости от значения" }, new RunElement { Text = $"Q = Изменение прироста добычи от ввода новых скважин т.тонн" }, new RunElement { Text = $"(факт {Y} / БП {Y})" } });
                    SetValueInTableCell(table2, 4, 1, new[] { new RunElement { Text = "Место в рейтинге:" }, new RunElement { Text = $"-в зависимости от значения" }, new RunElement { Text = $"N = Изменение показателя руб./ тонну(факт {Y} / БП {Y})" }, new RunElement { Text = "По ЭБ и ЗБС." } });
                    SetValueInTableCell(table2, 5, 1, new[] { new RunElement { Text = "Место в рейтинге:" }, new RunElement { Text = $"-в зависимости от значения" }, new RunElement { Text = $"T = Изменение показателя сутки/ 1000 м(факт {Y} / факт {Y-1}), накопительным итогом с начала года" } });
                    SetValueInTableCell(table2, 6, 1, new[] { new RunElement { Text = "Место в рейтинге:" }, new RunElement { Text = $"-в зависимости от количества реализованных в {Y} году идей на 100 чел., направленных на повышение эффективности" } });
                }

                ChangeTextInTexbox(
                    slideNum: 3,
                    shapeName: "pageName",
                    newText: new[] { 
                        $"Расчет рейтинга блоков ЗГД по бурению ДО за Январь-{ms1} {Y} г."});
                // table3 is laid out with companies as columns and metrics as rows. Row 1 holds
                // names, row 2 places, rows 3–14 scores and values, and column 1 captions.
                // SetValueInTableCell and CloneColumns do nothing if it is null.
                table3 = GetTableByName(3, "table3");

                SetValueInTableCell(table3, 3, 1, new[] { new RunElement { Text = $"Итоговый балл" } });
                SetValueInTableCell(table3, 4, 1, new[] { new RunElement { Text = $"LTIF январь-{ms2} {Y} г." } });
                SetValueInTableCell(table3, 5, 1, new[] { new RunElement { Text = $"Балл за LTIF" } });
                SetValueInTableCell(table3, 6, 1, new[] { new RunElement { Text = $"Прирост добычи от ввода новых скважин ({Y}/ БП {Y})" } });
                SetValueInTableCell(table3, 7, 1, new[] { new RunElement { Text = $"Балл за изменение прироста добычи" } });
                SetValueInTableCell(table3, 8, 1, new[] { new RunElement { Text = $"Изменение показателя руб./тонну ({Y}г/ БП {Y}г),%" } });
                SetValueInTableCell(table3, 9, 1, new[] { new RunElement { Text = $"Балл за изменение показателя руб./тонну" } });
                SetValueInTableCell(table3, 10, 1, new[] { new RunElement { Text = $"Изменение показателя сут./1000 м ({Y}г/{Y-1}г),%" } });
                SetValueInTableCell(table3, 11, 1, new[] { new RunElement { Text = $"Балл за изменение показателя сут./1000м" } });
                SetValueInTableCell(table3, 12, 1, new[] { new RunElement { Text = $"Количество реализованный идей " }, new RunElement { Text = $"январь -{ms2} {Y}, идей/100 чел." } });
                SetValueInTableCell(table3, 13, 1, new[] { new RunElement { Text = $"Балл за количество реализованных идей/чел. " } });
                SetValueInTableCell(table3, 14, 1, new[] { new RunElement { Text = $"Количество смертельных несчастных случаев," }, new RunElement { Text = $"январь - {ms2} {Y}" } });

                // All ratios and scores are computed in the constructor; DzoCalculated comes back
                // already ordered by total score.
                DzoRate = new DzoRateCalculator(dzoRates);
                // The template has one data column; count − 1 copies give one column per company.
                // For zero or one company no copies are added.
                CloneColumns(table3, DzoRate.count - 1);
                var firstColor = Color.FromArgb(146, 208, 80).ToArgb();
                var yellowColor = Color.FromArgb(255, 255, 0).ToArgb();
                var redColor = Color.Red.ToArgb();
                // Colors columns z + 2 for z from 1 to count − 1. Worked for count = 6: z = 1
                // paints column 3 green, z = 2–3 paint columns 4–5 yellow, and z = 4–5 paint
                // columns 6–7 red. Column 2, the first place, keeps the template fill.
                for (int z = 1; z < DzoRate.count; z++)
                {
                    var color = firstColor;
                    if (z > 1 && z <= DzoRate.count - 3) color = yellowColor;
                    if (z > DzoRate.count - 3) color = redColor;
                    SetBackGroundColorTblCell(table3, 1, z+2, color);
                    SetBackGroundColorTblCell(table3, 2, z+2, color);
                }

                // iDz is the 0-based position in score order, so each company's values go into
                // column 2 + iDz and its place is iDz + 1. Equal totals still get consecutive
                // places.
                var iDz = 0;
                foreach (var dzo in DzoRate.DzoCalculated)
                {
                    SetValueInTableCell(table3, 2, 2 + iDz,
                        new[] { new RunElement { Text = (iDz + 1).ToString() } });
                    SetValueInTableCell(table3, 1, 2 + iDz,
                        new[] { new RunElement { Text = dzo.DzoName } });

                    SetValueInTableCell(table3, 3, 2 + iDz,
                        new[] { new RunElement { Text = dzo.TotalScore.ToString() } });

                    // LTIF, RubTonn and Day1000 are rounded to two decimals here. The other floats
                    // are written with the default float ToString of the current culture.
                    SetValueInTableCell(table3, 4, 2 + iDz,
                        new[] { new RunElement { Text = $"{Math.Round((double)dzo.LTIF, 2)}" } });
                    SetValueInTableCell(table3, 5, 2 + iDz,
                        new[] { new RunElement { Text = dzo.LTIFScore.ToString() } });

                    SetValueInTableCell(table3, 6, 2 + iDz,
                        new[] { new RunElement { Text = dzo.WellsEnter.ToString() } });
                    SetValueInTableCell(table3, 7, 2 + iDz,
                        new[] { new RunElement { Text = dzo.WellsEnterScore.ToString() } });

                    SetValueInTableCell(table3, 8, 2 + iDz,
                        new[] { new RunElement { Text = $"{Math.Round((double)dzo.RubTonn, 2)}" } });
                    SetValueInTableCell(table3, 9, 2 + iDz,
                        new[] { new RunElement { Text = dzo.RubTonnScore.ToString() } });

                    SetValueInTableCell(table3, 10, 2 + iDz,
                        new[] { new RunElement { Text = $"{Math.Round((double)dzo.Day1000, 2)}" } });
                    SetValueInTableCell(table3, 11, 2 + iDz,
                        new[] { new RunElement { Text = dzo.Day1000Score.ToString() } });
                    SetValueInTableCell(table3, 12, 2 + iDz,
                        new[] { new RunElement { Text = dzo.Ideas.ToString() } });
                    SetValueInTableCell(table3, 13, 2 + iDz,
                        new[] { new RunElement { Text = dzo.IdeasScore.ToString() } });
                    SetValueInTableCell(table3, 14, 2 + iDz,
                        new[] { new RunElement { Text = dzo.Deads.ToString() } });
                    iDz++;
                }

                CrsHelper.WriteEntry(Log, "КПЭ_По_Бурению_И_ЗБС построен");
                CrsHelper.FlushLog();
            }
            catch (Exception ex)
            {
                CrsHelper.WriteEntry(Log, "КПЭ_По_Бурению_И_ЗБС ОШИБКА:" + ex.Message);
                CrsHelper.FlushLog();                
                TraceError(ex);
            }
            
        }
        /// <summary>
        /// Converts a stored value through its string form with float.TryParse, which uses the
        /// current culture's number format. Null or unparsable input yields 0; for example, a value
        /// whose text is "12.5" gives 12.5 under a culture that uses a dot separator.
        /// </summary>
        float getFloatFromSqlVariant(object value)
        {
            float ret = 0;
            if (value != null)
            {
                if(!float.TryParse(value.ToString(),out ret))
                {
                    ret = 0;
                }
            }
            return ret;
        }

        /// <summary>
        /// GetDrawRun applies only Text and TextColor; other formatting comes from the cloned
        /// template run and from the paragraph's end-run properties.
        /// </summary>
        public class RunElement
        {
            public bool? Bold;
            public bool? Dirty;
            public int? FontSize;
            public bool? Italic;
            public string Language;
            public string Text;
            public int? TextColor;
            public bool? Underline;
        }

        /// <summary>
        /// Replaces the text of the first paragraph of the named shape on the given slide with one
        /// run per line, separated by breaks. Other paragraphs of the shape stay as they are. A
        /// missing slide, shape, text body or paragraph leaves the document unchanged without any
        /// log entry.
        /// </summary>
        void ChangeTextInTexbox(int slideNum, string shapeName, string[] newText)
        {
            GetSlideByNumber(slideNum);
            if (curSlidePart != null)
            {
                // Получаем одну фигуру по имени.
                var shape = curSlidePart.Slide.CommonSlideData.ShapeTree
                        .Descendants<DocumentFormat.OpenXml.Presentation.Shape>()
                        .FirstOrDefault(f => (string)f.NonVisualShapeProperties.NonVisualDrawingProperties.Name == shapeName);

                if (shape != null)
                {
                    var textBody = shape.Elements<DocumentFormat.OpenXml.Presentation.TextBody>().FirstOrDefault();

                    if (textBody != null)
                    {
                        var curPar = textBody.Elements<Paragraph>().FirstOrDefault();
                        if (curPar != null)
                        {
                            // Non-run, non-break children are kept. The paragraph properties go
                            // first; the others, such as the end-of-paragraph properties, are
                            // re-appended after the new text. Keeping them last preserves the
                            // paragraph's end formatting.
                            var clonedElements = curPar.ChildElements.Select(f => f.CloneNode(true)).Where(f => !(f is Run) && !(f is Break)).ToList();
                            // The new runs are modelled on the first existing run. If there is
                            // none, an empty run takes the first break's run properties so the
                            // text keeps the break's formatting. Failing both, a plain run is
                            // used.
                            var clonedRuns = curPar.Elements<Run>().Select(f => f.CloneNode(true)).ToList();
                            var clonedBreaks = curPar.Descendants<Break>().Select(f => f.CloneNode(true)).ToList();
                            curPar.RemoveAllChildren();

                            Run run = null;
                            if (clonedRuns.Any())
                            {
                                run = (Run)clonedRuns.First();
                            }
                            else if (clonedBreaks.Any())
                            {
                                var br = (Break)clonedBreaks.First();
                                run = new Run();
                                run.Text = new Text();
                                if (br.RunProperties != null)
                                {
                                    run.RunProperties = (RunProperties)br.RunProperties.CloneNode(true);
                                }
                            }

                            if (run == null)
                                run = new Run();
                            curPar.Append(clonedElements.Where(f => f is ParagraphProperties));
                            // pCount adds a break after every line except the last. For example,
                            // three lines give run, break, run, break, run; an empty array leaves
                            // no runs.
                            int pCount = newText.Length;
                            foreach (var txt in newText)
                            {
                                var newRun = (Run)run.CloneNode(true);
                                newRun.Text = new Text(txt);
                                curPar.AppendChild(newRun);
                                pCount--;
                                if (pCount != 0)
                                    curPar.AppendChild(new Break());
                            }

                            curPar.Append(clonedElements.Where(f => !(f is ParagraphProperties)));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Numbers slides from 1 in SlideIdList order and resolves the slide's relationship id to
        /// its SlidePart. A number outside 1..slide count is only logged, and the current-slide
        /// fields keep their previous values.
        /// </summary>
        void GetSlideByNumber(int number)
        {
            if ((number > 0) && (pPart.Presentation.SlideIdList.Count() >= number))
            {
                curSlideId = (DocumentFormat.OpenXml.Presentation.SlideId)pPart.Presentation.SlideIdList.ElementAt(number - 1);
                curSlidePart = (SlidePart)pPart.GetPartById((string)curSlideId.RelationshipId);
            }
            else
            {
                CrsHelper.WriteEntry(Log, "КПЭ_По_Бурению_И_ЗБС ОШИБКА: Необходимо задать номер слайда, нумерация от 1.");
            }
        }

        /// <summary>
        /// Searches only the top-level graphic frames of the shape tree, since Elements is used
        /// rather than Descendants, so a table inside a group is not found. It returns the first
        /// table in the frame with the matching name, or null.
        /// </summary>
        Table GetTableByName(int slideNum, string tableName)
        {
            Table table = null;
            GetSlideByNumber(slideNum);
            if (curSlidePart != null)
            {
                var graphicFrames = curSlidePart.Slide.CommonSlideData.ShapeTree.Elements<DocumentFormat.OpenXml.Presentation.GraphicFrame>();

                var graphicFrame = graphicFrames.FirstOrDefault(f => (string)f.NonVisualGraphicFrameProperties.NonVisualDrawingProperties.Name == tableName);
                if (graphicFrame != null)
                {
                    var tbl = graphicFrame.Descendants<Table>().FirstOrDefault();
                    if (tbl != null)
                    {
                        table = tbl;
                    }
                }

            }
            return table;
        }

        /// <summary>
        /// Drops the alpha channel and gives RRGGBB in uppercase; for example, Color.Red (ARGB
        /// FFFF0000) becomes "FF0000".
        /// </summary>
        public static string GetColorHex(int color)
        {
            Color _color = Color.FromArgb(color);
            return _color.R.ToString("X2") + _color.G.ToString("X2") + _color.B.ToString("X2");
        }

        /// <summary>
        /// Builds a run from a RunElement. With a template run, it starts from a deep copy of it so
        /// the formatting carries over. A null RunElement gives an empty run with empty properties.
        /// A TextColor overwrites the color of the first SolidFill in the run properties, adding
        /// one if none exists.
        /// </summary>
        private DocumentFormat.OpenXml.Drawing.Run GetDrawRun(RunElement run, DocumentFormat.OpenXml.Drawing.Run clonedRun = null)
        {
            var newRun = new DocumentFormat.OpenXml.Drawing.Run();
            newRun.RunProperties = new RunProperties();
            if (run != null)
            {
                if (clonedRun != null)
                {
                    newRun = (DocumentFormat.OpenXml.Drawing.Run)clonedRun.CloneNode(true);
                }
                if (newRun.RunProperties == null) newRun.RunProperties = new RunProperties();
                newRun.Text = new Text { Text = run.Text };
                if (run.TextColor != null)
                {
                    var sF = newRun.RunProperties.Descendants<DocumentFormat.OpenXml.Drawing.SolidFill>().FirstOrDefault();
                    if (sF == null)
                    {
                        sF = new DocumentFormat.OpenXml.Drawing.SolidFill();
                        newRun.RunProperties.Append(sF);
                    }

                    sF.RgbColorModelHex = new DocumentFormat.OpenXml.Drawing.RgbColorModelHex { Val = GetColorHex(run.TextColor.Value) };
                }
            }
            return newRun;
        }

        /// <summary>
        /// Builds a paragraph from a copy of the template paragraph with all its runs removed; the
        /// first removed run serves as the formatting model for the new ones. A null newRuns gives
        /// the copy one empty run and keeps its end-run properties.
        /// </summary>
        private DocumentFormat.OpenXml.Drawing.Paragraph GetDrawParagraph(RunElement[] newRuns, DocumentFormat.OpenXml.Drawing.Paragraph clonedPar = null)
        {
            var newPar = new DocumentFormat.OpenXml.Drawing.Paragraph();

            DocumentFormat.OpenXml.Drawing.Run clonedRun = null;
            EndParagraphRunProperties endPar = null;

            if (clonedPar != null)
            {
                newPar = (DocumentFormat.OpenXml.Drawing.Paragraph)clonedPar.CloneNode(true);
                var runs = newPar.Descendants<DocumentFormat.OpenXml.Drawing.Run>();
                endPar = newPar.Descendants<EndParagraphRunProperties>().FirstOrDefault();
                if (runs.Any())
                {
                    clonedRun = (DocumentFormat.OpenXml.Drawing.Run)runs.First().CloneNode(true);
                    // runs is a lazy query that is evaluated again on every check, so removing the
                    // first match each time empties the paragraph of runs.
                    while (runs.Any())
                    {
                        runs.First().Remove();
                    }
                }
            }

            if (newRuns != null)
            {
                foreach (var rn in newRuns)
                {
                    var newRun = GetDrawRun(rn, clonedRun);
                    if (endPar != null)
                    {
                        // The end-paragraph properties override the cloned run's attributes,
                        // copied as they stand, so an attribute missing on endPar is also cleared
                        // on the run.
                        newRun.RunProperties.Language = endPar.Language;
                        newRun.RunProperties.FontSize = endPar.FontSize;
                        newRun.RunProperties.Bold = endPar.Bold;
                        newRun.RunProperties.Underline = endPar.Underline;
                        newRun.RunProperties.Italic = endPar.Italic;
                        newRun.RunProperties.Strike = endPar.Strike;
                        newRun.RunProperties.Dirty = endPar.Dirty;
                    }
                    newPar.Append(newRun);
                }
                // Once the new runs are added, the end-run properties are dropped from the new
                // paragraph.
                if (endPar != null)
                {
                    endPar.Remove();
                }
            }
            else
            {
                newPar.Append(new DocumentFormat.OpenXml.Drawing.Run());
            }
            return newPar;
        }

        /// <summary>
        /// Year-to-date sums for one company, filled in by the loop in DoBuildReport; fatalAccident
        /// is never null there, as the calculator needs.
        /// </summary>
        private class DzoRateInputData
        {
            public Guid DzoId;
            public string DzoName;

            public float lostTime;
            public float workedTime;
            public Tuple<int, float>[] fatalAccident;
            public float increaseProductionNewWell;
            public float increaseProductionNewWells_BP;
            public float increaseRate;
            public float increaseRateBP;
            public float drillSpeed;
            public float drillSpeed_PrevY;
            public float implementedIdea;
        }

        /// <summary>
        /// Does all its work in the constructor. It derives the five metrics per company and scores
        /// each metric by rank, with tied values sharing the average of their positions' points. It
        /// adds a fatality penalty and orders companies by total score.
        /// </summary>
        class DzoRateCalculator
        {
            public class DzoCalculatedData
            {
                public Guid DzoId;
                public string DzoName;

                public float LTIF;
                public float LTIFScore;

                public float WellsEnter;
                public float WellsEnterScore;

                public float RubTonn;
                public float RubTonnScore;

                public float Day1000;
                public float Day1000Score;

                public float Ideas;
                public float IdeasScore;

                public float Deads;
                public int DeadsRate;
                /// <summary>
                /// Computed on every read from the scores the constructor assigns: the five metric
                /// scores plus the fatality penalty, rounded to two decimals.
                /// </summary>
                public float TotalScore
                {
                    get
                    {
                        return (float)Math.Round
                            (
                            (LTIFScore) +
                            (DeadsRate) +
                            (WellsEnterScore) +
                            (RubTonnScore) +
                            (Day1000Score) +
                            (IdeasScore),
                            2);
                    }
                }
            }

            DzoRateInputData[] _dzoRatesp;
            int _count;

            /// <summary>
            /// Starts as an empty array, so DzoCalculated is never null even before scoring.
            /// </summary>
            public DzoCalculatedData[] DzoCalculated = new DzoCalculatedData[0];

            public DzoRateCalculator(DzoRateInputData[] dzoRates)
            {
                var DzoCalculatedTemp = new List<DzoCalculatedData>();
                foreach (var dzoRate in dzoRates)
                {
                    var calculatedData = new DzoCalculatedData();
                    calculatedData.DzoId = dzoRate.DzoId;
                    calculatedData.DzoName = dzoRate.DzoName;
                       
                    // LTIF = (lost time + total fatal accidents) × 1,000,000 / worked time,
                    // rounded to 2; for example, 3 + 1 over 2,000,000 gives 2.00. Zero worked time
                    // gives 0.
                    calculatedData.LTIF = dzoRate.workedTime > 0 ? (float)Math.Round((((dzoRate.lostTime + dzoRate.fatalAccident.Sum(f => f.Item2)) * 1000000) / dzoRate.workedTime), 2) : 0;
                    // Plain ratio of fact to plan, not a percentage; for example, 120 / 100 gives
                    // 1.2. A plan of 0 or less gives 0.
                    calculatedData.WellsEnter = (float)Math.Round(dzoRate.increaseProductionNewWells_BP > 0 ? dzoRate.increaseProductionNewWell / dzoRate.increaseProductionNewWells_BP : 0, 2);
                    // Percentage of plan, not rounded; for example, 95 / 100 gives 95. A base of 0
                    // or less gives 0, which ranks first in the ascending ranking below.
                    calculatedData.RubTonn = (dzoRate.increaseRateBP > 0) ? ((dzoRate.increaseRate / dzoRate.increaseRateBP) * 100) : 0;
                    // Current drill-speed sum as a percentage of the previous year's; for example,
                    // 45 / 50 gives 90. A previous year of 0 or less gives 0.
                    calculatedData.Day1000 = ((dzoRate.drillSpeed_PrevY > 0) ? ((dzoRate.drillSpeed / dzoRate.drillSpeed_PrevY) * 100) : 0);
                    // For example, 250 implemented ideas give 2.5.
                    calculatedData.Ideas = (dzoRate.implementedIdea / 100);
                    calculatedData.Deads = dzoRate.fatalAccident.Sum(f => f.Item2);
                    // −20 for each month with a positive fatal count. For example, 2 in February
                    // and 1 in May give Deads = 3 and DeadsRate = −40.
                    calculatedData.DeadsRate = dzoRate.fatalAccident.Sum(f => f.Item2 > 0 ? -20 : 0);
                    DzoCalculatedTemp.Add(calculatedData);
                }

                // With no companies, scoring is skipped, count becomes 0, and DoBuildReport adds
                // no columns and writes no company data.
                if(DzoCalculatedTemp.Any())
                {
                    var dzoTemp = DzoCalculatedTemp;
                    
                    // LTIF is ranked ascending, so lower is better, and equal values form one
                    // group. k counts companies across groups. Positions 1–4 earn 20, 15, 10, 5.
                    // From position 5 on, only the highest LTIF gets −10 and the second highest
                    // −5. Example: LTIFs 0, 0, 1, 2, 3, 4 give 17.5 each to the two zeros, then
                    // 10, 5, −5 and −10.
                    var ltifs = dzoTemp.GroupBy(f => f.LTIF).OrderBy(f => f.Key).ToList();
                    // The two companies with the highest LTIF; with a single company, last2 stays
                    // null.
                    var lasts2 = dzoTemp.OrderBy(f => f.LTIF).TakeLast(2).OrderBy(f => f.LTIF);
                    var last1 = lasts2.LastOrDefault();
                    var last2 = lasts2.Count() > 1 ? lasts2.First() : null;
                    var ltif_start = 20;
                    var k = 1;
                    foreach (var ltif in ltifs)
                    {
                        float ltif_avg = 0;
                        foreach (var t in ltif)
                        {
                            if (k < 5)
                            {
                                var ltif_dop = 5 * (k - 1);
                                ltif_avg += (ltif_start - ltif_dop);
                            }
                            else
                            {
                                if(k >= 5 && last1 == t) ltif_avg += -10;
                                if(k >= 5 && last2 == t) ltif_avg += -5;
                            }
                            k++;
                        }
                        // Each group member gets the mean of the points earned by the positions
                        // the group covers, rounded to two decimals.
                        ltif_avg = (float)Math.Round(ltif_avg != 0 ? ltif_avg / ltif.Count() : 0, 2);
                        foreach (var t in ltif)
                        {
                            t.LTIFScore = ltif_avg;
                        }
                    }

                    // WellsEnter is ranked descending, so higher is better. Positions 1–5 earn 25,
                    // 20, 15, 10, 5. From position 6 on, only the company with the lowest value
                    // gets −5; last1 is the last in descending order.
                    var wellsEnter = dzoTemp.GroupBy(f => f.WellsEnter).OrderByDescending(f => f.Key).ToList();
                    last1 = dzoTemp.OrderByDescending(f => f.WellsEnter).LastOrDefault();
                    ltif_start = 25;
                    k = 1;
                    foreach (var ltif in wellsEnter)
                    {
                        float ltif_avg = 0;
                        foreach (var t in ltif)
                        {
                            if (k < 6)
                            {
                                var ltif_dop = 5 * (k - 1);
                                ltif_avg += (ltif_start - ltif_dop);
                            }
                            else if (last1 == t) ltif_avg += -5;

                            k++;
                        }

                        ltif_avg = (float)Math.Round(ltif_avg != 0 ? ltif_avg / ltif.Count() : 0, 2);
                        foreach (var t in ltif)
                        {
                            t.WellsEnterScore = ltif_avg;
                        }
                    }

                    // RubTonn is ranked ascending, so lower is better. Points are 25 down to 5 for
                    // positions 1–5, and −5 goes to the company with the highest value if it sits
                    // at position 6 or later.
                    var rubTonns = dzoTemp.GroupBy(f => f.RubTonn).OrderBy(f => f.Key).ToList();
                    last1 = dzoTemp.OrderBy(f => f.RubTonn).LastOrDefault();
                    ltif_start = 25;
                    k = 1;
                    foreach (var ltif in rubTonns)
                    {
                        float ltif_avg = 0;
                        foreach (var t in ltif)
                        {
                            if (k < 6)
                            {
                                var ltif_dop = 5 * (k - 1);
                                ltif_avg += (ltif_start - ltif_dop);
                            }
                            else if (last1 == t) ltif_avg += -5;

                            k++;
                        }

                        ltif_avg = (float)Math.Round(ltif_avg != 0 ? ltif_avg / ltif.Count() : 0, 2);
                        foreach (var t in ltif)
                        {
                            t.RubTonnScore = ltif_avg;
                        }
                    }

                    // Day1000 is ranked ascending, so lower is better, with the same 25 to 5
                    // points and a −5 for the highest value from position 6 on.
                    var day1000 = dzoTemp.GroupBy(f => f.Day1000).OrderBy(f => f.Key).ToList();
                    last1 = dzoTemp.OrderBy(f => f.Day1000).LastOrDefault();
                    ltif_start = 25;
                    k = 1;
                    foreach (var ltif in day1000)
                    {
                        float ltif_avg = 0;
                        foreach (var t in ltif)
                        {
                            if (k < 6)
                            {
                                var ltif_dop = 5 * (k - 1);
                                ltif_avg += (ltif_start - ltif_dop);
                            }
                            else if (last1 == t) ltif_avg += -5;

                            k++;
                        }

                        ltif_avg = (float)Math.Round(ltif_avg != 0 ? ltif_avg / ltif.Count() : 0, 2);
                        foreach (var t in ltif)
                        {
                            t.Day1000Score = ltif_avg;
                        }
                    }

                    // Ideas is ranked descending, so more is better. Positions 1–5 earn 5, 4, 3,
                    // 2, 1, and the lowest value gets −1 if it sits at position 6 or later.
                    var ideas = dzoTemp.GroupBy(f => f.Ideas).OrderByDescending(f => f.Key).ToList();
                    last1 = dzoTemp.OrderByDescending(f => f.Ideas).LastOrDefault();
                    ltif_start = 5;
                    k = 1;
                    foreach (var ltif in ideas)
                    {
                        float ltif_avg = 0;
                        foreach (var idea in ltif)
                        {
                            if (k < 6)
                            {
                                var ltif_dop = ltif_start - (k - 1);
                                ltif_avg += (ltif_dop);
                            }
                            else if (last1 == idea) ltif_avg += -1;

                            k++;
                        }
                        ltif_avg = (float)Math.Round(ltif_avg != 0 ? ltif_avg / ltif.Count() : 0, 2);
                        foreach (var idea in ltif)
                        {
                            idea.IdeasScore = ltif_avg;
                        }
                    }
                }

                // DzoId breaks ties in total score, so equal totals still come out in a repeatable
                // order.
                DzoCalculated = DzoCalculatedTemp.OrderByDescending(f => f.TotalScore).ThenBy(f => f.DzoId).ToArray();
                _count = DzoCalculated.Count();
            }
            
            /// <summary>
            /// Number of scored companies; DoBuildReport uses it for column cloning and coloring.
            /// </summary>
            public int count
            {
                get
                {
                    return _count;
                }
            }
        }

        /// <summary>
        /// Adds count copies of the second grid column and of each row's second cell. All columns
        /// after the first are resized to share 4564560 EMU; for example, count 5 gives 4564560 / 6
        /// = 760760 each. It needs at least two grid columns and two cells in every row, since
        /// ElementAt throws otherwise.
        /// </summary>
        void CloneColumns(Table table, int count)
        {
            if (table != null && count > 0)
            {
                var gridcolumns = table.TableGrid.Descendants<GridColumn>().ToList();
                var col = gridcolumns.ElementAt(1);
                for (int i = 0; i < count; i++)
                {
                    // Each copy is inserted directly after the original, so all copies sit between
                    // column 2 and the columns that followed it.
                    table.TableGrid.InsertAfter(col.CloneNode(true), col);
                }

                var newWidth = Math.Round(4564560.0 / (count + 1), 0);

                gridcolumns = table.TableGrid.Descendants<GridColumn>().ToList();
                for (int i = 1; i < gridcolumns.Count(); i++)
                {
                    (gridcolumns.ElementAt(i)).Width = new Int64Value((long)newWidth);
                }

                var rows = table.Descendants<TableRow>();

                // With more than seven data columns, text sized 1200 (12 pt, as DrawingML sizes
                // are in hundredths of a point) drops to 1000. This runs before the cells are
                // cloned so the copies inherit the smaller size.
                if (count > 6)
                {
                    foreach (RunProperties runProperties in rows.SelectMany(f => f.Descendants<RunProperties>()).Where(f => f.FontSize == 1200).ToList())
                    {
                        runProperties.FontSize = new Int32Value(1000);
                    }
                    foreach (EndParagraphRunProperties newRun in rows.SelectMany(f => f.Descendants<EndParagraphRunProperties>()).Where(f => f.FontSize == 1200).ToList())
                    {
                        newRun.FontSize = new Int32Value(1000);
                    }
                }

                foreach (var row in rows)
                {
                    // The second cell of each row serves as the template, including any text
                    // already written into it.
                    var cell = row.Descendants<TableCell>().ToList().ElementAt(1);
                    for (int i = 0; i < count; i++)
                    {
                        row.InsertAfter(cell.CloneNode(true), cell);
                    }
                }
            }
        }

        /// <summary>
        /// Recolors a cell by its 1-based row and column. It needs rowNum below the row count and
        /// colNum within the row, and otherwise returns silently. It only rewrites SolidFill
        /// elements already present in the cell's properties, so a cell whose template has no fill
        /// stays uncolored.
        /// </summary>
        void SetBackGroundColorTblCell(Table table, int rowNum, int colNum, int color)
        {
            if (rowNum > 0 && colNum > 0)
            {
                var rows = table.Descendants<TableRow>().ToList();
                if (rowNum >= rows.Count())
                {
                    return;
                }
                var tableRow = rows.ElementAt(rowNum - 1);
                if (tableRow != null)
                {
                    var tableCells = tableRow.Descendants<TableCell>().ToList();
                    if (colNum -1 >= tableCells.Count())
                    {
                        return;
                    }
                    var tableCell = tableCells.ElementAt(colNum - 1);

                    if (tableCell != null)
                    {
                        if (tableCell.TableCellProperties != null)
                        {
                            foreach (var solidFill in tableCell.TableCellProperties.Descendants<SolidFill>().ToList())
                            {
                                // The alpha channel is dropped; only RRGGBB is written, as in
                                // GetColorHex.
                                var _color = Color.FromArgb(color);
                                string hexColor = _color.R.ToString("X2") + _color.G.ToString("X2") + _color.B.ToString("X2");
                                solidFill.RgbColorModelHex = new RgbColorModelHex { Val = hexColor };
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Replaces the text of a cell given by 1-based row and cell numbers. A null table or
        /// out-of-range numbers leave it untouched. All existing paragraphs are removed and the
        /// first is kept as the formatting template. With runForPar, each RunElement becomes its
        /// own paragraph; otherwise all go into one.
        /// </summary>
        void SetValueInTableCell(Table table, int rowNum, int cellNum, RunElement[] runs, bool runForPar = false)
        {
            if (table != null)
            {
                var tableRows = table.Descendants<TableRow>();
                if (tableRows != null)
                {
                    if (tableRows.Count() >= rowNum)
                    {
                        var tableCells = tableRows.ElementAt(rowNum - 1).Descendants<TableCell>();
                        if (tableCells != null)
                        {
                            if (tableCells.Count() >= cellNum)
                            {
                                var cell = tableCells.ElementAt(cellNum - 1);
                                if (cell != null)
                                {
                                    // A cell that continues a vertical merge is only logged; the
                                    // value is still written.
                                    if (cell.VerticalMerge != null && cell.VerticalMerge.Value)
                                    {
                                        CrsHelper.WriteEntry(Log, $"PresentationDocumentHelper.SetValueInTableCell:Ячейка {cellNum} строки {rowNum} в таблице является второй частью объединения, невозможно установить в нее значения!");
                                    }
                                    DocumentFormat.OpenXml.Drawing.Paragraph clonedPar = null;
                                    if (cell.TextBody == null)
                                    {
                                        // A cell without a text body gets a new empty one, and
                                        // GetDrawParagraph then builds its paragraph without a
                                        // template.
                                        cell.TextBody = new TextBody();
                                    }
                                    else
                                    {
                                        var pars = cell.TextBody.Descendants<DocumentFormat.OpenXml.Drawing.Paragraph>();
                                        if (pars != null)
                                        {
                                            if (pars.Any())
                                            {
                                                clonedPar = (DocumentFormat.OpenXml.Drawing.Paragraph)pars.First().CloneNode(true);
                                                while (pars.Any())
                                                {
                                                    pars.First().Remove();
                                                }
                                            }
                                        }
                                    }
                                    // An empty array still produces one empty paragraph, so the
                                    // cell keeps the paragraph its text body needs.
                                    if (!runs.Any())
                                    {
                                        runs = new[] { new RunElement { Text = "" } };
                                    }
                                    if (runForPar)
                                    {
                                        foreach (var rn in runs)
                                        {
                                            cell.TextBody.AppendChild(GetDrawParagraph(new[] { rn }, clonedPar));
                                        }
                                    }
                                    else
                                    {
                                        cell.TextBody.AppendChild(GetDrawParagraph(runs, clonedPar));
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
