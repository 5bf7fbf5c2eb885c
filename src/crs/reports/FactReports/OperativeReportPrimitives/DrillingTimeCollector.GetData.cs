/*
 * Collects plan and fact drilling-time data for a well query and a half-open date range into one
 * PlanFactData. Fact data comes from GetFactDrillingTimeData in this partial class. The plan side
 * joins wells to reference wells and keeps only wells whose planned drilling lies wholly in the
 * range. Each kept well becomes a DbTimeUnit carrying its planned days net of the planNPV share.
 */
using Crs.Db;
using DrillProject.Chart.Base;
using LinqToDB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace crs.reports.FactReports.OperativeReportPrimitives
{
    public partial class DrillingTimeCollector : IDrillingTimeCollector
    {
        public PlanFactData GetData(CrsContext ctx, IQueryable<CRS_smb_well> wellsUnmaterialized, DateTime startDateInclusive, DateTime finalDateExclusive)
        {
            return new PlanFactData
            {
                Fact = GetFactDrillingTimeData(ctx, wellsUnmaterialized, startDateInclusive, finalDateExclusive),
                Plan = GetPlanDrillingTimeData(ctx, wellsUnmaterialized, startDateInclusive, finalDateExclusive),
            };
        }

        private static IReadOnlyCollection<DbTimeUnit> GetPlanDrillingTimeData(
            CrsContext ctx,
            IQueryable<CRS_smb_well> wellsUnmaterialized,
            DateTime startDateInclusive,
            DateTime finalDateExclusive)
        {
            // This is an inner join, so a well without a matching reference well drops out, and
            // one with several matches appears once per match.
            var itemsUnmaterilized =
                from well in wellsUnmaterialized
                join refWell in ctx.CRS_ref_well on well.uidSmbGtm equals refWell.uidWSWell
                where well.drillBeginPlanned >= startDateInclusive && well.drillEndPlanned < finalDateExclusive
                select new
                {
                    well.ref_profile_type.value,
                    well.drillBeginPlanned,
                    well.drillEndPlanned,
                    refWell.planNPV,
                };

            // The query runs once here; the day calculation below runs in memory on the loaded
            // rows.
            var items = itemsUnmaterilized.ToList();
            // Days run from the planned begin to the planned end, scaled by the share not marked
            // as planNPV percent. Example: end 40 days after begin with planNPV 25 gives
            // 40 × 75 / 100 = 30 days. A null end gives 0 days.
            var days = items
                .Select(item =>
                    new
                    {
                        item,
                        totalDays = 
                            (float)(item.drillEndPlanned - item.drillBeginPlanned).GetValueOrDefault().TotalDays
                            * (100 - item.planNPV) / 100
                    });

            // A null planNPV makes the scaled total null, which GetValueOrDefault turns into 0
            // days.
            var result = days.Select(a => new DbTimeUnit(a.item.value, a.item.drillBeginPlanned, a.item.drillEndPlanned, a.totalDays.GetValueOrDefault())).ToArray();
            return result;
        }
    }
}
