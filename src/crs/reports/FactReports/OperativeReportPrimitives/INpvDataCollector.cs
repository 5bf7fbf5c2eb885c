/*
 * Contract that yields plan and fact data for the NPV group for a queryable set of wells between
 * two dates, using a CrsContext.
 */
using crs.reports.FactReports.OperativeReportPrimitives;
using System.Linq;
using System;
using Crs.Db;

namespace crs.reports.FactReports.OperativeReportPrimitives
{
    public interface INpvDataCollector
    {
        PlanFactData GetData(CrsContext ctx, IQueryable<CRS_smb_well> wellsUnmaterialized, DateTime startDateInclusive,
            DateTime finalDateExclusive);
    }
}
