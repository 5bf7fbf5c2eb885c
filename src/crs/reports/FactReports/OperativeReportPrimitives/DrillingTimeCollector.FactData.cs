/*
 * For each well whose actual drilling ended within the period, computes its drilling days minus
 * the lost-time (NPV) days that overlap its drilling interval. Incidents are loaded in one query
 * and grouped by well phase. Each well then finds its incidents through uidSmbGtm, the same key
 * the incident query joins on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crs.Db;
using crs.Helpers;

namespace crs.reports.FactReports.OperativeReportPrimitives
{
    public partial class DrillingTimeCollector
    {
        /// <summary>
        /// Скважины, законченные бурением в периоде: сутки от начала до окончания бурения без суток
        /// НПВ за это время (как план без планового НПВ).
        /// </summary>
        private static IReadOnlyCollection<DbTimeUnit> GetFactDrillingTimeData(
            CrsContext ctx,
            IQueryable<CRS_smb_well> wellsUnmaterialized,
            DateTime startDateInclusive,
            DateTime finalDateExclusive)
        {
            // Incidents are taken from DateTime.MinValue rather than the period start, because
            // drilling that ends inside the period may have begun long before it. A well with no
            // incidents gets an empty group, so nothing is subtracted for it.
            var npvByWell = NpvDataCollector.GetNpvIncidents(ctx, wellsUnmaterialized, DateTime.MinValue, finalDateExclusive)
                .ToLookup(f => f.UidWellPhase);
            // The value is interval days minus overlap hours divided by 24. For example, a 10-day
            // interval with 12 overlapping incident hours gives 10 − 12/24 = 9.5. The interval
            // comes from DrillingTimeData's FactTimeBegin and FactTimeEnd.
            return
                (from well in wellsUnmaterialized
                 where well.drillBeginActual != null && well.drillEndActual >= startDateInclusive && well.drillEndActual < finalDateExclusive
                 select new { well.uidSmbGtm, well.ref_profile_type, well.drillBeginActual, well.drillBeginPlanned, well.drillEndActual, well.drillEndPlanned })
                .AsEnumerable()
                .Select(f => new { f.uidSmbGtm, data = new DrillingTimeData(f.ref_profile_type, f.drillBeginActual, f.drillBeginPlanned, f.drillEndActual, f.drillEndPlanned) })
                .Select(f => new DbTimeUnit(f.data.ProfileType, f.data.FactTimeBegin, f.data.FactTimeEnd,
                    (float)((f.data.FactTimeEnd.Value - f.data.FactTimeBegin.Value).TotalDays
                            - npvByWell[f.uidSmbGtm].Sum(npv => WellInfoCalculator.Overlap(f.data.FactTimeBegin.Value, f.data.FactTimeEnd.Value, npv.FactTimeBegin.Value, npv.FactTimeEnd.Value).TotalHours) / 24)))
                .ToArray();
        }
    }
}
