/*
 * Carries the plan, fact and base fact timed items from a data collector to an aggregator.
 */
using System.Collections.Generic;

namespace crs.reports.FactReports.OperativeReportPrimitives
{
    public class PlanFactData
    {
        public IReadOnlyCollection<ITimedData> Plan { get; set; }
        public IReadOnlyCollection<ITimedData> Fact { get; set; }
        public IReadOnlyCollection<ITimedData> FactBase { get; set; }
    }
}
