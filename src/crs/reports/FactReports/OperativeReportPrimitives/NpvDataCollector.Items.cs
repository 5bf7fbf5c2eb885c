/*
 * Builds NPV DbTimeUnit series for wells. One series gives each well's planned NPV share over its
 * actual drilling. Another gives actual incident hours per month. A third gives productive hours
 * per month, meaning drilling hours minus incident hours. GetNpvIncidents is the shared incident
 * source, and DrillingTimeCollector also calls it. SplitByMonths clips an interval to the period,
 * cuts it at calendar-month boundaries, and subtracts whatever hours its callback returns for each
 * piece.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crs.Db;
using crs.Helpers;
using LinqToDB;

namespace crs.reports.FactReports.OperativeReportPrimitives
{
    public partial class NpvDataCollector
    {
        /// <summary>
        /// Плановая доля НПВ скважины (CRS_ref_well.planNPV, %) на время ее фактического бурения,
        /// если оно пересекает период.
        /// </summary>
        private static IEnumerable<DbTimeUnit> GetPlanNpvItems(CrsContext ctx, IQueryable<CRS_smb_well> wellsUnmaterialized,
            DateTime startDateInclusive, DateTime finalDateExclusive)
        {
            // This is an inner join, so a well with no CRS_ref_well row yields no item. A null
            // planNPV becomes 0. The item spans the whole actual drilling interval, not clipped to
            // the period.
            return
                (from well in wellsUnmaterialized
                 join refWell in ctx.CRS_ref_well on well.uidSmbGtm equals refWell.uidWSWell
                 where well.drillBeginActual < finalDateExclusive && well.drillEndActual >= startDateInclusive
                 select new { well.ref_profile_type.value, well.drillBeginActual, well.drillEndActual, refWell.planNPV })
                .AsEnumerable()
                .Select(f => new DbTimeUnit(f.value, f.drillBeginActual, f.drillEndActual, f.planNPV.GetValueOrDefault()));
        }

        /// <summary>Часы инцидентов НПВ скважин в периоде, по месяцам.</summary>
        private static IEnumerable<DbTimeUnit> GetFactNpvData(CrsContext ctx, IQueryable<CRS_smb_well> wellsUnmaterialized,
            DateTime startDateInclusive, DateTime finalDateExclusive)
        {
            // The callback excludes nothing, so each monthly piece carries its full clipped
            // incident hours.
            return GetNpvIncidents(ctx, wellsUnmaterialized, startDateInclusive, finalDateExclusive)
                .SelectMany(npv => SplitByMonths(npv.ProfileType, npv.FactTimeBegin.Value, npv.FactTimeEnd.Value, startDateInclusive, finalDateExclusive, (b, e) => 0));
        }

        /// <summary>
        /// Производительное время скважин в периоде, по месяцам: часы фактического бурения за
        /// вычетом часов НПВ того же месяца.
        /// </summary>
        private static IEnumerable<DbTimeUnit> GetWellFactProductionItems(CrsContext ctx, IQueryable<CRS_smb_well> wellsUnmaterialized,
            DateTime startDateInclusive, DateTime finalDateExclusive)
        {
            // Only incidents overlapping the period are needed, because the drilling pieces below
            // lie inside the period.
            var npvByWell = GetNpvIncidents(ctx, wellsUnmaterialized, startDateInclusive, finalDateExclusive).ToLookup(f => f.UidWellPhase);
            // For each monthly piece [b, e), the hours of the same well's incidents that overlap
            // that piece are subtracted. A 744-hour January piece containing a 10-hour incident
            // gives 734.
            return
                (from well in wellsUnmaterialized
                 where well.drillBeginActual < finalDateExclusive && well.drillEndActual >= startDateInclusive
                 select new { well.uidSmbGtm, well.ref_profile_type.value, well.drillBeginActual, well.drillEndActual })
                .AsEnumerable()
                .SelectMany(f => SplitByMonths(f.value, f.drillBeginActual.Value, f.drillEndActual.Value, startDateInclusive, finalDateExclusive,
                    (b, e) => npvByWell[f.uidSmbGtm].Sum(npv => WellInfoCalculator.Overlap(b, e, npv.FactTimeBegin.Value, npv.FactTimeEnd.Value).TotalHours)));
        }

        /// <summary>Инциденты НПВ на фазах скважин (фаза = ГТМ скважины), пересекающие период.</summary>
        internal static IReadOnlyCollection<NpvData> GetNpvIncidents(CrsContext ctx, IQueryable<CRS_smb_well> wellsUnmaterialized,
            DateTime startDateInclusive, DateTime finalDateExclusive)
        {
            // Incidents link to wells through stage.complex.uidWellPhase. timeEnd must be strictly
            // after the start, so an incident ending exactly at the period start is excluded. The
            // result is materialised as a list because callers enumerate it again and build
            // lookups from it.
            return
                (from incident in ctx.wsr_losttime_incident
                 join well in wellsUnmaterialized on incident.stage.complex.uidWellPhase equals well.uidSmbGtm
                 where incident.timeBegin < finalDateExclusive && incident.timeEnd > startDateInclusive
                 select new { well.ref_profile_type, incident.stage.complex.uidWellPhase, incident.dbid, incident.uidReason, incident.timeBegin, incident.timeEnd })
                .AsEnumerable()
                .Select(f => new NpvData(f.ref_profile_type, f.uidWellPhase, f.dbid, f.uidReason, f.timeBegin, f.timeEnd))
                .ToList();
        }

        /// <summary>
        /// Части интервала [begin, end) внутри периода, по одной на календарный месяц; значение части -
        /// ее часы без часов, что дает excludedHours.
        /// </summary>
        private static IEnumerable<DbTimeUnit> SplitByMonths(string profileType, DateTime begin, DateTime end,
            DateTime startDateInclusive, DateTime finalDateExclusive, Func<DateTime, DateTime, double> excludedHours)
        {
            // The interval is clipped to the period first. For an incident from 30 Jan 12:00 to 2
            // Feb 00:00 in a 1 Jan–1 Mar period, both ends stay as they are.
            var from = begin > startDateInclusive ? begin : startDateInclusive;
            var to = end < finalDateExclusive ? end : finalDateExclusive;
            // In that example the pieces are 30 Jan 12:00–1 Feb (36 h) and 1 Feb–2 Feb (24 h),
            // each reduced by excludedHours of its own bounds.
            return WellInfoCalculator.SplitByMonth(from, to).Select(f => new DbTimeUnit(profileType, f.Item1, f.Item2,
                (float)((f.Item2 - f.Item1).TotalHours - excludedHours(f.Item1, f.Item2))));
        }
    }
}
