/*
 * Gathers the three item sets an NPV report needs for the given wells and date window: plan items,
 * fact items and base fact production items, each from a query method of this partial class called
 * with the same context and dates. Each result is materialized with ToList, so enumeration happens
 * here, once, and PlanFactData receives lists that satisfy IReadOnlyCollection.
 */
using Crs.Db;
using System;
using System.Linq;

namespace crs.reports.FactReports.OperativeReportPrimitives
{
    public partial class NpvDataCollector : INpvDataCollector
    {
        public PlanFactData GetData(
            CrsContext ctx,
            IQueryable<CRS_smb_well> wellsUnmaterialized,
            DateTime startDateInclusive,
            DateTime finalDateExclusive)
        {
            var planNpvEnumerator =
                GetPlanNpvItems(
                    ctx,
                    wellsUnmaterialized,
                    startDateInclusive,
                    finalDateExclusive)
                .ToList();

            var factNpvEnumerator =
                GetFactNpvData(
                    ctx,
                    wellsUnmaterialized,
                    startDateInclusive,
                    finalDateExclusive)
                .ToList();

            var baseFactNpvEnumerator =
                GetWellFactProductionItems(
                    ctx,
                    wellsUnmaterialized,
                    startDateInclusive,
                    finalDateExclusive)
                .ToList();

            return new PlanFactData
            {
                Plan = planNpvEnumerator,
                Fact = factNpvEnumerator,
                FactBase = baseFactNpvEnumerator
            };
        }
    }
}
