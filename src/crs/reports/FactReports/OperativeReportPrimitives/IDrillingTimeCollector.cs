/*
 * Contract that yields plan and fact drilling-time data for wells between two dates, using a
 * CrsContext.
 */
using System.Linq;
using System;
using Crs.Db;

namespace crs.reports.FactReports.OperativeReportPrimitives
{
    public interface IDrillingTimeCollector
    {
        PlanFactData GetData(CrsContext ctx, IQueryable<CRS_smb_well> wellsUnmaterialized, DateTime startDateInclusive,
            DateTime finalDateExclusive);
    }
}
