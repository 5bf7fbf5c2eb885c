/*
 * Fills one presentation slide with plan-versus-fact summaries for wells, then with data for two
 * charts. The slide part is fetched by the zero-based index slideNumber-1. Two named text boxes,
 * SquareInfo1 and SquareInfo2, get their text in the order of the calls below. Each section has a
 * header paragraph, one line per SmbDzoId group (captioned from dos) with a signed, colour-coded
 * value, and a total line. Two passes over all headers for the calendar year of startDateInclusive
 * then build four rows of twelve monthly values each, which go to ChartType_5A and ChartType_5B.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using crs.Api;

namespace crs.reports.FactReports
{
    internal sealed partial class RefactДбиВр : CrsExcelReportBuilderBase
    {
        /// <summary>
        /// Each header pairs a record kind (FACT, BP or PLAN) with a well. The text sections only
        /// count wells whose date falls in the half-open window [startDateInclusive,
        /// finalDateExclusive). The charts instead use the whole year of startDateInclusive, split
        /// at its month. Every group key must be present in dos, or the indexer throws before the
        /// slide is finished.
        /// </summary>
        private void DataFormLikeSlide5(
            Tuple<TypeOfWellInfo, WellInfo>[] headers, 
            IDictionary<Guid, string> dos, 
            int slideNumber, 
            DateTime startDateInclusive, 
            DateTime finalDateExclusive)
        {
            // A slide number below 1 would turn into a negative index for GetWorksheet, so the
            // method writes nothing in that case.
            if (slideNumber < 1) return;
            
            // Header paragraphs pass true as the last flag and data lines pass false. Colour
            // 545353 is the neutral text colour used throughout.
            AddParagraphInTextBox(
                GetWorksheet(slideNumber-1) as SlidePart, "SquareInfo1",
                $"Прирост добычи\nот ввода новых скважин:",
                "545353", 800, true);
            
            // act0balan is one shared accumulator for the total line of each section. It is reset
            // to zero before the second, third and fourth sections.
            var act0balan = 0d;
            // GroupBy keeps keys in the order of their first appearance in headers. All four
            // sections group the same array the same way, so the groups are listed in the same
            // order in every section.
            foreach (var subs0 in headers.GroupBy(f => f.Item2.SmbDzoId).ToArray())
            {
                var productionGrowthAfterNewWellsPutIntoOps = 0d;
                
                AddParagraphInTextBox(
                    GetWorksheet(slideNumber-1) as SlidePart, "SquareInfo1",
                    $"{dos[subs0.Key]}:",
                    "545353", 800, false);
                // The prefix is "+" for a positive value and "0" for zero, with green, red or
                // neutral colour chosen by sign. The "#.###" format rounds to three decimals, so
                // 1.2345 is shown as "+1.235 тыс. т.", and zero formats as an empty string after
                // the "0" prefix.
                AddRunInTextBox(
                    GetWorksheet(slideNumber-1) as SlidePart, "SquareInfo1",
                    $" {(productionGrowthAfterNewWellsPutIntoOps > 0 ? "+" : productionGrowthAfterNewWellsPutIntoOps < 0 ? "-" : "0")}{productionGrowthAfterNewWellsPutIntoOps:#.###} тыс. т.",
                    productionGrowthAfterNewWellsPutIntoOps > 0 ? "00B050" : productionGrowthAfterNewWellsPutIntoOps < 0 ? "FF0000" : "545353", 800, false);
                AddRunInTextBox(
                    GetWorksheet(slideNumber-1) as SlidePart, "SquareInfo1",
                    $";",
                    "545353", 800, false);
                
                act0balan += productionGrowthAfterNewWellsPutIntoOps;
            }
            
            // ByMonthNames is indexed by the one-based month number of startDateInclusive.
            AddParagraphInTextBox(
                GetWorksheet(slideNumber-1) as SlidePart, "SquareInfo1",
                $"ИТОГО с учетом {Help.ByMonthNames[startDateInclusive.Month]} по PELDEREN:",
                "545353", 800, true);
            AddRunInTextBox(
                GetWorksheet(slideNumber-1) as SlidePart, "SquareInfo1",
                $"{(act0balan > 0 ? "+" : act0balan < 0 ? "-" : "0")}{act0balan:#.###} тыс. т.",
                act0balan > 0 ? "00B050" : act0balan < 0 ? "FF0000" : "545353", 800, false);
            AddRunInTextBox(
                GetWorksheet(slideNumber-1) as SlidePart, "SquareInfo1",
                $";\n",
                "545353", 800, false);

            AddParagraphInTextBox(
                GetWorksheet(slideNumber-1) as SlidePart, "SquareInfo1",
                $"Ввод скважин в эксплуатацию\n(накопительно):",
                "545353", 800, true);
            
            act0balan = 0;
            foreach (var subs in headers.GroupBy(f => f.Item2.SmbDzoId).ToArray())
            {
                // Per group, FACT wells put into operation inside the window minus BP wells put
                // into operation inside it. For example, 5 FACT and 3 BP wells give +2. Wells with
                // no ExploitationBegin are not counted.
                var cntExploitationBegin_out = subs.Count(f => f.Item1 == TypeOfWellInfo.FACT && f.Item2.ExploitationBegin.HasValue 
                && f.Item2.ExploitationBegin.Value >= startDateInclusive && f.Item2.ExploitationBegin.Value < finalDateExclusive)
                    -
                    subs.Count(f => f.Item1 == TypeOfWellInfo.BP && f.Item2.ExploitationBegin.HasValue
                    && f.Item2.ExploitationBegin.Value >= startDateInclusive && f.Item2.ExploitationBegin.Value < finalDateExclusive);

                AddParagraphInTextBox(
                    GetWorksheet(slideNumber-1) as SlidePart, "SquareInfo1",
                    $"{dos[subs.Key]}:",
                    "545353", 800, false);
                AddRunInTextBox(
                    GetWorksheet(slideNumber-1) as SlidePart, "SquareInfo1",
                    $" {(cntExploitationBegin_out > 0 ? "+" : cntExploitationBegin_out < 0 ? "-" : "0")}{cntExploitationBegin_out}  скв.",
                    cntExploitationBegin_out > 0 ? "00B050" : cntExploitationBegin_out < 0 ? "FF0000" : "545353", 800, false);
                AddRunInTextBox(
                    GetWorksheet(slideNumber-1) as SlidePart, "SquareInfo1",
                    $";",
                    "545353", 800, false);
                
                act0balan += cntExploitationBegin_out;
            }

            AddParagraphInTextBox(
                GetWorksheet(slideNumber-1) as SlidePart, "SquareInfo1",
                $"ИТОГО накопленным итогом с\nучетом {Help.ByMonthNames[startDateInclusive.Month]} по PELDEREN:",
                "545353", 800, true);
            AddRunInTextBox(
                GetWorksheet(slideNumber-1) as SlidePart, "SquareInfo1",
                $"{(act0balan > 0 ? "+" : act0balan < 0 ? "-" : "0")}{act0balan} скв.",
                act0balan > 0 ? "00B050" : act0balan < 0 ? "FF0000" : "545353", 800, false);
            AddRunInTextBox(
                GetWorksheet(slideNumber-1) as SlidePart, "SquareInfo1",
                $";\n",
                "545353", 800, false);
            
            // The drilling sections go to the second text box, SquareInfo2, with the same layout
            // as the first.
            AddParagraphInTextBox(
                GetWorksheet(slideNumber-1) as SlidePart, "SquareInfo2",
                $"Количество среднедействующих\n буровых бригад:",
                "545353", 800, true);
            
            act0balan = 0;
            foreach (var subs0 in headers.GroupBy(f => f.Item2.SmbDzoId).ToArray())
            {
                // FACT wells of this group whose drilling ended inside the window. They are kept
                // as wells, not a count, because their month data is summed below.
                var actual_values = subs0.Where(f => f.Item1 == TypeOfWellInfo.FACT && f.Item2.DrillEnd.HasValue
                    && f.Item2.DrillEnd.Value >= startDateInclusive && f.Item2.DrillEnd.Value < finalDateExclusive).Select(f => f.Item2).ToArray();
                
                // The DrillingDuration of every month record of the BP wells is summed, then
                // divided by 86400 and by 30, and rounded to one decimal. For example, 5,184,000
                // gives 60 and then 2.0.
                var plan_total = Math.Round(subs0.Where(f => f.Item1 == TypeOfWellInfo.BP && f.Item2.DrillEnd.HasValue
                                                          && f.Item2.DrillEnd.Value >= startDateInclusive && f.Item2.DrillEnd.Value < finalDateExclusive)
                                                  .Select(f => f.Item2).ToArray().Sum(f => f.MonthData().Sum(g => g.DrillingDuration)) / 86400d / 30d, 1);
                // The FACT side is converted the same way and rounded before the subtraction, so
                // the delta is a difference of two one-decimal values. For example, 3.4 − 2.0
                // gives 1.4.
                var delta_total = Math.Round(actual_values.Sum(f => f.MonthData().Sum(g => g.DrillingDuration)) / 86400d / 30d, 1) - plan_total;
                
                AddParagraphInTextBox(
                    GetWorksheet(slideNumber-1) as SlidePart, "SquareInfo2",
                    $"{dos[subs0.Key]}:",
                    "545353", 800, false);
                AddRunInTextBox(
                    GetWorksheet(slideNumber-1) as SlidePart, "SquareInfo2",
                    $" {(delta_total > 0 ? "+" : delta_total < 0 ? "-" : "0")}{delta_total:#.#}  бр.",
                    delta_total > 0 ? "00B050" : delta_total < 0 ? "FF0000" : "545353", 800, false);
                AddRunInTextBox(
                    GetWorksheet(slideNumber-1) as SlidePart, "SquareInfo2",
                    $";",
                    "545353", 800, false);
                
                // The total adds the rounded per-group deltas and is printed with the "#.##"
                // format.
                act0balan += delta_total;
            }
            
            AddParagraphInTextBox(
                GetWorksheet(slideNumber-1) as SlidePart, "SquareInfo2",
                $"ИТОГО на {Help.ByMonthNames[startDateInclusive.Month]} по PELDEREN:",
                "545353", 800, true);
            AddRunInTextBox(
                GetWorksheet(slideNumber-1) as SlidePart, "SquareInfo2",
                $"{(act0balan > 0 ? "+" : act0balan < 0 ? "-" : "0")}{act0balan:#.##} бр.",
                act0balan > 0 ? "00B050" : act0balan < 0 ? "FF0000" : "545353", 800, false);
            AddRunInTextBox(
                GetWorksheet(slideNumber-1) as SlidePart, "SquareInfo2",
                $";\n",
                "545353", 800, false);

            AddParagraphInTextBox(
                GetWorksheet(slideNumber-1) as SlidePart, "SquareInfo2",
                $"Количество скважин,\nзаконченных бурением:",
                "545353", 800, true);
            
            act0balan = 0;
            foreach (var subs0 in headers.GroupBy(f => f.Item2.SmbDzoId).ToArray())
            {
                // Same FACT-minus-BP count as the commissioning section, but keyed on DrillEnd
                // instead of ExploitationBegin.
                var cntDrillEnd_out = subs0.Count(f => f.Item1 == TypeOfWellInfo.FACT && f.Item2.DrillEnd.HasValue
                && f.Item2.DrillEnd.Value >= startDateInclusive && f.Item2.DrillEnd.Value < finalDateExclusive)
                    -
                    subs0.Count(f => f.Item1 == TypeOfWellInfo.BP && f.Item2.DrillEnd.HasValue
                    && f.Item2.DrillEnd.Value >= startDateInclusive && f.Item2.DrillEnd.Value < finalDateExclusive);

                AddParagraphInTextBox(
                    GetWorksheet(slideNumber-1) as SlidePart, "SquareInfo2",
                    $"{dos[subs0.Key]}:",
                    "545353", 800, false);
                AddRunInTextBox(
                    GetWorksheet(slideNumber-1) as SlidePart, "SquareInfo2",
                    $" {(cntDrillEnd_out > 0 ? "+" : cntDrillEnd_out < 0 ? "-" : "0")}{cntDrillEnd_out}  скв.",
                    cntDrillEnd_out > 0 ? "00B050" : cntDrillEnd_out < 0 ? "FF0000" : "545353", 800, false);
                AddRunInTextBox(
                    GetWorksheet(slideNumber-1) as SlidePart, "SquareInfo2",
                    $";",
                    "545353", 800, false);
                
                act0balan += cntDrillEnd_out;
            }

            AddParagraphInTextBox(
                GetWorksheet(slideNumber-1) as SlidePart, "SquareInfo2",
                $"ИТОГО накопленным итогом с\nучетом {Help.ByMonthNames[startDateInclusive.Month]} по PELDEREN:",
                "545353", 800, true);
            AddRunInTextBox(
                GetWorksheet(slideNumber-1) as SlidePart, "SquareInfo2",
                $"{(act0balan > 0 ? "+" : act0balan < 0 ? "-" : "0")}{act0balan} скв.",
                act0balan > 0 ? "00B050" : act0balan < 0 ? "FF0000" : "545353", 800, false);
            AddRunInTextBox(
                GetWorksheet(slideNumber-1) as SlidePart, "SquareInfo2",
                $";\n",
                "545353", 800, false);
            
            /*
             * данные для графика 0
             */
            var result1 = new object[][] { 
                new object[12], 
                new object[12],
                new object[12],
                new object[12],
            };
            // pre1 mirrors result1 row for row: result1 holds running totals and pre1 holds each
            // month's own value. Both are passed to the chart builder.
            var pre1 = new object[][]
            {
                new object[12],
                new object[12],
                new object[12],
                new object[12],
            };

            var act0 = 0;
            var act1 = 0;

            var sum_i1 = 0d;
            var sum1 = 0d;

            // Slot mi is month mi+1 of the year of startDateInclusive. These loops check only year
            // and month, not the finalDateExclusive window.
            for (var mi = 0; mi < 12; mi++)
            {
                // actual counts BP wells whose ExploitationBegin falls in this month.
                var actual = headers.Count(f => f.Item1 == TypeOfWellInfo.BP && f.Item2.ExploitationBegin.HasValue
                && f.Item2.ExploitationBegin.Value.Year == startDateInclusive.Year && f.Item2.ExploitationBegin.Value.Month == mi + 1);
                // Because mi is zero-based, mi < Month covers months up to and including the start
                // month, and those take FACT counts. Later months take PLAN counts. With a March
                // start, slots 0–2 use FACT and slots 3–11 use PLAN.
                var plan = mi < startDateInclusive.Month
                    ?
                    headers.Count(f => f.Item1 == TypeOfWellInfo.FACT && f.Item2.ExploitationBegin.HasValue
                    && f.Item2.ExploitationBegin.Value.Year == startDateInclusive.Year && f.Item2.ExploitationBegin.Value.Month == mi + 1)
                    :
                    headers.Count(f => f.Item1 == TypeOfWellInfo.PLAN && f.Item2.ExploitationBegin.HasValue
                    && f.Item2.ExploitationBegin.Value.Year == startDateInclusive.Year && f.Item2.ExploitationBegin.Value.Month == mi + 1);
                // act1 and act0 carry running totals across months, so row 0 and row 1 of result1
                // rise cumulatively while pre1 keeps the monthly figures.
                act1 += plan;
                act0 += actual;

                result1[0][mi] = act0;
                pre1[0][mi] = actual;
                result1[1][mi] = act1;
                pre1[1][mi] = plan;

                // Rows 2 and 3 are filled from running sums that start at zero, adding actual1 and
                // plan1 each month. The same value goes into result1 and pre1.
                var actual1 = 0d;
                var plan1 = 0d;
                sum1 += actual1;
                sum_i1 += plan1;
                result1[2][mi] = sum_i1;
                pre1[2][mi] = sum_i1;
                result1[3][mi] = sum1;
                pre1[3][mi] = sum1;
            }
            
            // The first chart gets the slide part without a cast, the chart name Chart1, and the
            // box name SquareLastMonthChart1.
            ChartType_5A(GetWorksheet(slideNumber-1),result1, startDateInclusive, "Chart1", "SquareLastMonthChart1", pre1);

            /*
             * данные для графикаы 1
             */
            result1[0] = new object[12];
            result1[1] = new object[12];
            result1[2] = new object[12];
            result1[3] = new object[12];
            pre1[0] = new object[12];
            pre1[1] = new object[12];
            pre1[2] = new object[12];
            pre1[3] = new object[12];

            // Every row has been replaced with a new empty array and the counters are reset, so
            // the second chart starts from nothing left over by the first.
            act0 = 0;
            act1 = 0;

            var sum_i2 = 0d;
            var sum2 = 0d;
            
            for (var mi = 0; mi < 12; mi++)
            {
                // Same month split as the first chart, keyed on DrillEnd. The wells are kept as
                // arrays so their month data can be summed as well as counted.
                var actual = headers.Where(f => f.Item1 == TypeOfWellInfo.BP && f.Item2.DrillEnd.HasValue
                && f.Item2.DrillEnd.Value.Year == startDateInclusive.Year && f.Item2.DrillEnd.Value.Month == mi + 1).Select(f => f.Item2).ToArray();
                var plan = mi < startDateInclusive.Month
                    ?
                    headers.Where(f => f.Item1 == TypeOfWellInfo.FACT && f.Item2.DrillEnd.HasValue
                    && f.Item2.DrillEnd.Value.Year == startDateInclusive.Year && f.Item2.DrillEnd.Value.Month == mi + 1).Select(f => f.Item2).ToArray()
                    :
                    headers.Where(f => f.Item1 == TypeOfWellInfo.PLAN && f.Item2.DrillEnd.HasValue
                    && f.Item2.DrillEnd.Value.Year == startDateInclusive.Year && f.Item2.DrillEnd.Value.Month == mi + 1).Select(f => f.Item2).ToArray();
                // Counts go into rows 0 and 1, cumulative in result1 and monthly in pre1, as in
                // the first chart.
                act1 += plan.Length;
                act0 += actual.Length;

                result1[0][mi] = act0;
                pre1[0][mi] = actual.Length;
                result1[1][mi] = act1;
                pre1[1][mi] = plan.Length;

                // Durations are converted as in the rig section above: sum of Duration over month
                // records, divided by 86400 and 30, rounded to one decimal. actual1 is taken from
                // the wells in plan, the FACT/PLAN side. plan1 below is taken from the wells in
                // actual, the BP side.
                var actual1 = Math.Round(plan.Sum(f => f.MonthData().Sum(g => g.Duration)) / 86400d / 30d, 1);
                var plan1 = Math.Round(actual.Sum(f => f.MonthData().Sum(g => g.Duration)) / 86400d / 30d, 1);
                // Row 3 accumulates the FACT/PLAN figure and row 2 the BP figure. pre1 stores the
                // unaccumulated monthly values in the matching rows.
                sum2 += actual1;
                sum_i2 += plan1;
                result1[2][mi] = sum_i2;
                pre1[2][mi] = plan1;
                result1[3][mi] = sum2;
                pre1[3][mi] = actual1;
            }
            
            // The second chart uses Chart2 and SquareLastMonthChart2, with the same argument
            // layout as the first.
            ChartType_5B(GetWorksheet(slideNumber-1),result1, startDateInclusive, "Chart2", "SquareLastMonthChart2", pre1);
        }
    }
}
