using System;
using System.Collections.Generic;
using System.Linq;
using Crs.Db;

namespace crs.reports.FactReports.OperativeReportPrimitives
{
    public partial class FinishedWellDataCollector
    {
        /// <summary>Скважины, фактически законченные бурением в периоде: по одной на месяц окончания.</summary>
        private static IReadOnlyCollection<DbTimeUnit> GetFact(IQueryable<CRS_smb_well> wellsUnmaterialized,
            DateTime startDateInclusive, DateTime finalDateExclusive)
        {
            return
                (from well in wellsUnmaterialized
                 where well.drillEndActual >= startDateInclusive && well.drillEndActual < finalDateExclusive
                 select new { well.ref_profile_type.value, well.drillEndActual })
                .AsEnumerable()
                .Select(f => ToMonthItem(f.value, f.drillEndActual.Value))
                .ToArray();
        }

        /// <summary>Скважины, окончание бурения которых запланировано в периоде: по одной на месяц окончания.</summary>
        private static IReadOnlyCollection<DbTimeUnit> GetPlan(IQueryable<CRS_smb_well> wellsUnmaterialized,
            DateTime startDateInclusive, DateTime finalDateExclusive)
        {
            return
                (from well in wellsUnmaterialized
                 where well.drillEndPlanned >= startDateInclusive && well.drillEndPlanned < finalDateExclusive
                 select new { well.ref_profile_type.value, well.drillEndPlanned })
                .AsEnumerable()
                .Select(f => ToMonthItem(f.value, f.drillEndPlanned.Value))
                .ToArray();
        }

        /// <summary>
        /// Законченная скважина занимает весь месяц окончания: агрегатор, беря наибольшее за день
        /// месяца число скважин, так считает все законченные в нем.
        /// </summary>
        private static DbTimeUnit ToMonthItem(string profileType, DateTime drillEnd)
        {
            return new DbTimeUnit(profileType, drillEnd.StartOfMonth(), drillEnd.EndOfMonth(), 1);
        }
    }
}
