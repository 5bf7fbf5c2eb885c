/*
 * Fills one presentation slide with well statistics and two monthly charts. It counts FACT wells
 * in drilling and in testing at the start date, sums the year-to-date penetration, and counts the
 * BP and FACT tests completed this year. These lines go into the text boxes SquareInfo1 and
 * SquareInfo2. Twelve-month series for completed drilling and completed testing are then built and
 * passed to ChartType_5B and ChartType_17. Every write targets slide index slideNumber - 1.
 */
using crs.Api;
using DocumentFormat.OpenXml.Packaging;
using System;
using System.Linq;

namespace crs.reports.FactReports
{
	internal sealed partial class RefactДбиВр : CrsExcelReportBuilderBase
	{
		/// <summary>
		/// headers pairs a type (FACT, BP or PLAN) with well data. startDateInclusive fixes the
		/// calendar year of the monthly series and the month after which PLAN rows replace FACT
		/// rows.
		/// </summary>
		private void DataFormLikeSlide17(Tuple<TypeOfWellInfo, WellInfo>[] headers, int slideNumber, DateTime startDateInclusive, DateTime finalDateExclusive)
		{
			// The slide index is slideNumber - 1, so a value below 1 leaves the slide untouched.
			if (slideNumber < 1)
				return;
			//скважин в бурении
			var val =
				headers.Count(f => f.Item1 == TypeOfWellInfo.FACT && (
				                        (!f.Item2.DrillEnd.HasValue && f.Item2.DrillBegin.HasValue && f.Item2.DrillBegin.Value <= startDateInclusive) ||
				                   (f.Item2.DrillEnd.HasValue && f.Item2.DrillEnd.Value > startDateInclusive)));
			// A FACT well counts as drilling if it began by the start date and has no end yet, or
			// if its end falls after the start date; the second case does not check the begin
			// date.
			AddParagraphInTextBox(GetWorksheet(slideNumber - 1) as SlidePart, "SquareInfo1", $"Скважин в бурении – {val}", "545353", 800, true);
			//скважин в испытании
			val = headers.Count(f => f.Item1 == TypeOfWellInfo.FACT && (
				( !f.Item2.ExplorationEnd.HasValue && f.Item2.ExplorationBegin.HasValue && f.Item2.ExplorationBegin.Value <= startDateInclusive) ||
				( f.Item2.ExplorationEnd.HasValue && f.Item2.ExplorationEnd.Value > startDateInclusive)
				));
			// Uses the same rule as the drilling count, applied to the exploration dates.
			AddParagraphInTextBox(GetWorksheet(slideNumber - 1) as SlidePart, "SquareInfo1", $"Скважин в испытании – {val}", "545353", 800, true);

			//Фактическая проходка с начала года

            var val1 = headers.Where(f => f.Item1 == TypeOfWellInfo.FACT).Select(
				f => f.Item2.MonthData(CrsWellsiteReportHelper.StartOfYear(startDateInclusive), finalDateExclusive).Sum(g => g.Penetration)).Sum();
			// Sums Penetration over MonthData from the start of the start date's year up to
			// finalDateExclusive, for FACT wells only.
			AddParagraphInTextBox(GetWorksheet(slideNumber - 1) as SlidePart, "SquareInfo1", $"Фактическая проходка с начала года – {val1} м.", "545353", 800, true);

			//Закончено испытанием объектов с начала года: план- X объекта(ов)
			val = headers.Count(f => f.Item1 == TypeOfWellInfo.BP && f.Item2.ExplorationEnd.HasValue && f.Item2.ExplorationEnd.Value < finalDateExclusive && f.Item2.ExplorationEnd.Value >= CrsWellsiteReportHelper.StartOfYear(startDateInclusive));
			// Counts BP wells whose ExplorationEnd lies in [start of year, finalDateExclusive).
			// The next call appends the matching FACT line to the same box.
			AddParagraphInTextBox(GetWorksheet(slideNumber - 1) as SlidePart, "SquareInfo2", $"Закончено испытанием объектов\n с начала года:\n - план – {val} объекта(ов)", "545353", 800, true);

            //Закончено испытанием объектов с начала года: факт- X объекта(ов)
		        val = headers.Count(f => f.Item1 == TypeOfWellInfo.FACT && f.Item2.ExplorationEnd.HasValue && f.Item2.ExplorationEnd.Value < finalDateExclusive && f.Item2.ExplorationEnd.Value >= CrsWellsiteReportHelper.StartOfYear(startDateInclusive));
            AddParagraphInTextBox(GetWorksheet(slideNumber - 1) as SlidePart, "SquareInfo2", $" - факт – {val} объекта(ов)\n", "545353", 800, true);
            // Rows 0 and 1 hold running counts of BP and FACT/PLAN wells drilled, and their text
            // rows hold that month's own count. Rows 2 and 3 hold running duration totals in both
            // arrays.
            var resultDrill = new object[4][];
			resultDrill[0] = new object[12];
			resultDrill[1] = new object[12];
			resultDrill[2] = new object[12];
			resultDrill[3] = new object[12];
            var resultDrillText = new object[4][];
            resultDrillText[0] = new object[12];
            resultDrillText[1] = new object[12];
            resultDrillText[2] = new object[12];
            resultDrillText[3] = new object[12];
			double monthFactCount = 0;
		    double monthPlanCount = 0;

            double daysSpudYearTotal = 0;
            double daysSpudPlanYearTotal = 0;
            
            for (var ix = 0; ix < 12; ++ix)
		    {
		        // wells drilled in current month
                var wells = headers.Where(f => f.Item1 == TypeOfWellInfo.BP && f.Item2.DrillEnd.HasValue && f.Item2.DrillEnd.Value.Year == startDateInclusive.Year && f.Item2.DrillEnd.Value.Month == ix + 1).ToArray();
		        // Months up to and including the start month take FACT wells, later months take
		        // PLAN wells. For an April start, ix 0–3 (January–April) use FACT and ix 4–11 use
		        // PLAN.
		        var planFact = headers.Where(f => (ix < startDateInclusive.Month ? f.Item1 == TypeOfWellInfo.FACT : f.Item1 == TypeOfWellInfo.PLAN) && f.Item2.DrillEnd.HasValue &&
		                                          f.Item2.DrillEnd.Value.Year == startDateInclusive.Year && f.Item2.DrillEnd.Value.Month == ix + 1).ToArray();
		        monthFactCount += planFact.Length;
                monthPlanCount += wells.Length;
		        resultDrill[0][ix] = monthPlanCount;
                resultDrillText[0][ix] = wells.Length;
		        resultDrill[1][ix] = monthFactCount;
                resultDrillText[1][ix] = planFact.Length;
                // MonthData always spans the start of the year to finalDateExclusive, so each
                // well's whole year-to-date Duration lands in its drill-end month. The sum is
                // divided by 24·3600·30 = 2,592,000 and rounded to one decimal, so 3,888,000 gives
                // 1.5.
                var daysSpud = Math.Round(planFact.Select(f => f.Item2.MonthData(CrsWellsiteReportHelper.StartOfYear(startDateInclusive), finalDateExclusive).Sum(g => g.Duration)).Sum() / 24.0/3600.0/30.0,1);
                var daysSpudPlan = Math.Round(wells.Select(f => f.Item2.MonthData(CrsWellsiteReportHelper.StartOfYear(startDateInclusive), finalDateExclusive).Sum(g => g.Duration)).Sum()/24.0 / 3600.0 / 30.0, 1);
                daysSpudYearTotal += daysSpud;
		        daysSpudPlanYearTotal += daysSpudPlan;
                resultDrill[2][ix] = daysSpudPlanYearTotal;
                resultDrillText[2][ix] = daysSpudPlanYearTotal;
                resultDrill[3][ix] = daysSpudYearTotal;
                resultDrillText[3][ix] = daysSpudYearTotal;
            }

            // Chart1 receives the cumulative values and Square1 is passed alongside, together with
            // the per-month text values.
            ChartType_5B(GetWorksheet(slideNumber - 1), resultDrill, startDateInclusive, "Chart1", "Square1",
                resultDrillText);

		    // New 3×12 arrays are built for the testing chart, and the counters are reset so
		    // drilling totals don't carry over. Row 0 is all zeros, row 1 holds BP tests and row 2
		    // holds FACT/PLAN tests, using the same FACT-then-PLAN month split as above.
		    resultDrill = new object[3][];
		    resultDrill[0] = new object[12];
		    resultDrill[1] = new object[12];
		    resultDrill[2] = new object[12];
		    resultDrillText = new object[3][];
		    resultDrillText[0] = new object[12];
		    resultDrillText[1] = new object[12];
		    resultDrillText[2] = new object[12];
            monthFactCount = 0;
		    monthPlanCount = 0;

		    for (var ix = 0; ix < 12; ++ix)
		    {
		        // wells tested in current month
                var wells = headers.Where(f => f.Item1 == TypeOfWellInfo.BP && f.Item2.ExplorationEnd.HasValue && f.Item2.ExplorationEnd.Value.Year == startDateInclusive.Year && f.Item2.ExplorationEnd.Value.Month == ix + 1).ToArray();
		        var planFact = headers.Where(f => (ix < startDateInclusive.Month ? f.Item1 == TypeOfWellInfo.FACT : f.Item1 == TypeOfWellInfo.PLAN) && f.Item2.ExplorationEnd.HasValue &&
		                                          f.Item2.ExplorationEnd.Value.Year == startDateInclusive.Year && f.Item2.ExplorationEnd.Value.Month == ix + 1).ToArray();
		        monthFactCount += planFact.Length;
		        monthPlanCount += wells.Length;
		        resultDrill[0][ix] = 0;
		        resultDrill[1][ix] = monthPlanCount;
		        resultDrill[2][ix] = monthFactCount;
                resultDrillText[0][ix] = 0;
                resultDrillText[1][ix] = wells.Length;
		        resultDrillText[2][ix] = planFact.Length;
		    }

            // The testing series goes to Chart2, with SquareLastMonthChart2 passed as the
            // companion box name.
            ChartType_17(GetWorksheet(slideNumber - 1), resultDrill, startDateInclusive, "Chart2",
                "SquareLastMonthChart2",
                resultDrillText);
        }
    }
}
