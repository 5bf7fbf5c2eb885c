/*
 * Builds a worksheet title from the reduced names of the companies whose ids appear as SmbDzoId in
 * _wellsInfos, joined with commas.
 */
using Crs.Db;
using DrillProject;
using LinqToDB;
using LinqToDB.Data;
using OfficeOpenXml;
using PetroViser;
using System;
using System.Linq;

namespace crs.reports.FactReports
{
    internal sealed partial class RefactПпдн7Бур
        : CrsExcelReportBuilderBase
    {
        string GetWorksheetTitle(CrsContext ctx)
        {
            // Distinct only shortens the id list sent with the query.
            var dzosIds = _wellsInfos.Select(f => f.Item2.SmbDzoId).Distinct().ToArray();
            var subscribers = (from f in ctx.GetTable<CRS_ref_structure_company>()
                               where dzosIds.Contains(f.dbid)
                               select f.reducedName).ToArray();

            // No matching companies gives an empty title.
            return string.Join(", ", subscribers);
        }
    }
}
