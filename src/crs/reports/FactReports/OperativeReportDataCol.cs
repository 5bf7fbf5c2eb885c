/*
 * One time column of a report row: nullable plan and fact values, several float totals, and a
 * difference and ratio derived from plan and fact.
 */
namespace crs.reports.FactReports
{
    public class OperativeReportDataCol
    {
        public System.DateTime Time { get; set; }
        public float? Plan { get; set; }
        public float? Fact { get; set; }
        public float FactNpvWork { get; set; }
        public float FactNpvDelay { get; set; }
        public float FactDrillingTimeDays { get; set; }
        public float FactDrillingTimeWellCount { get; set; }
        public float PlanDrillingTimeDays { get; set; }
        public float PlanDrillingTimeWellCount { get; set; }

        public float? Diff => CalcDifference(Plan, Fact);

        public float? Percent => CalcPercent(Plan, Fact);

        /// <summary>
        /// Lifted subtraction returns null if either plan or fact is null.
        /// </summary>
        private static float? CalcDifference(float? plan, float? fact) => fact - plan;

        /// <summary>
        /// Returns null unless plan is above zero; for example, plan 10 and fact 12 give (12 - 10)
        /// / 10 = 0.2, a fraction rather than a percentage.
        /// </summary>
        private static float? CalcPercent(float? plan, float? fact) => plan > 0 ? CalcDifference(plan, fact) / plan : null;
    }
}
