/*
 * Builds a PlanFactData for the given wells and date window by pairing the fact and plan item sets
 * from GetFact and GetPlan, both called with the same bounds.
 */
using System;
using System.Linq;
using Crs.Db;

namespace crs.reports.FactReports.OperativeReportPrimitives
{
    public partial class FinishedWellDataCollector
    {
        public PlanFactData GetData(
            IQueryable<CRS_smb_well> wellsUnmaterialized,
            DateTime startDateInclusive,
            DateTime finalDateExclusive)
        {
            return new PlanFactData
            {
                Fact = GetFact(wellsUnmaterialized, startDateInclusive, finalDateExclusive),
                Plan = GetPlan(wellsUnmaterialized, startDateInclusive, finalDateExclusive)
            };
        }
    }
}
