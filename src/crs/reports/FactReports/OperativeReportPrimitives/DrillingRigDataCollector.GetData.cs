/*
 * Builds the plan and fact drilling-count data for a well query and a half-open date range by
 * calling two helpers of this partial class, fact first, then copying each result into an array.
 */
using System;
using System.Linq;
using Crs.Db;
using LinqToDB;

namespace crs.reports.FactReports.OperativeReportPrimitives
{
    public sealed partial class DrillingRigDataCollector : IDrillingRigDataCollector
    {
        public PlanFactData GetData(IQueryable<CRS_smb_well> wellsUnmaterialized, DateTime startDateInclusive, DateTime finalDateExclusive)
        {
            var factData = GetFactDrillingCountData(wellsUnmaterialized, startDateInclusive, finalDateExclusive);
            var planData = GetPlanDrillingCountData(wellsUnmaterialized, startDateInclusive, finalDateExclusive);

            // ToArray fixes each sequence at this point, so the returned object holds plain arrays
            // rather than sequences still to be enumerated.
            return new PlanFactData
            {
                Plan = planData.ToArray(),
                Fact = factData.ToArray(),
            };
        }
    }
}
