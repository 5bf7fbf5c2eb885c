/*
 * Turns wells whose drilling interval overlaps the period into DbTimeUnit items, each worth one
 * rig, tagged with the well's profile type value and spanning the whole actual or planned drilling
 * interval. The filter and projection run in the database query. AsEnumerable then switches to
 * in-memory LINQ, so the DbTimeUnit constructor runs on the client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crs.Db;

namespace crs.reports.FactReports.OperativeReportPrimitives
{
    public sealed partial class DrillingRigDataCollector
    {
        /// <summary>Одна буровая на скважину на время ее фактического бурения, пересекающее период.</summary>
        private static IEnumerable<DbTimeUnit> GetFactDrillingCountData(IQueryable<CRS_smb_well> wellsUnmaterialized,
            DateTime startDateInclusive, DateTime finalDateExclusive)
        {
            // A well matches when it starts before the exclusive end and ends on or after the
            // inclusive start. For a January period, drilling from 20 Dec to 3 Jan matches. The
            // item keeps the full 20 Dec–3 Jan span and is not clipped to the period.
            return
                (from well in wellsUnmaterialized
                 where well.drillBeginActual < finalDateExclusive && well.drillEndActual >= startDateInclusive
                 select new { well.ref_profile_type.value, well.drillBeginActual, well.drillEndActual })
                .AsEnumerable()
                .Select(f => new DbTimeUnit(f.value, f.drillBeginActual, f.drillEndActual, 1));
        }

        /// <summary>Одна буровая на скважину на время ее планового бурения, пересекающее период.</summary>
        private static IEnumerable<DbTimeUnit> GetPlanDrillingCountData(IQueryable<CRS_smb_well> wellsUnmaterialized,
            DateTime startDateInclusive, DateTime finalDateExclusive)
        {
            // Same overlap rule and unclipped span as the actual variant, applied to the planned
            // begin and end dates.
            return
                (from well in wellsUnmaterialized
                 where well.drillBeginPlanned < finalDateExclusive && well.drillEndPlanned >= startDateInclusive
                 select new { well.ref_profile_type.value, well.drillBeginPlanned, well.drillEndPlanned })
                .AsEnumerable()
                .Select(f => new DbTimeUnit(f.value, f.drillBeginPlanned, f.drillEndPlanned, 1));
        }
    }
}
