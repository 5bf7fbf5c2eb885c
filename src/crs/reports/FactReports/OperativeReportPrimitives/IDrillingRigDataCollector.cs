/*
 * Contract that yields plan and fact data for a queryable set of wells between the given start and
 * final dates.
 */
using crs.model;
using Crs.Db;
using System.Linq;
using System;

namespace crs.reports.FactReports.OperativeReportPrimitives
{
    public interface IDrillingRigDataCollector
    {
        PlanFactData GetData(IQueryable<CRS_smb_well> wellsUnmaterialized, DateTime startDateInclusive, DateTime finalDateExclusive);
    }
}
