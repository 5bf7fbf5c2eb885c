/*
 * Builds the worksheet title from the reduced company names linked to the entries in _gtmsInfos.
 */
using System;
using System.Data;
using System.Linq;
using Crs.Db;
using crs.model;
using crs.model.Reports;
using LinqToDB;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;

namespace crs.reports.FactReports
{
    sealed internal partial class RefactПпдн7Збс : CrsExcelReportBuilderBase
    {
        private string GetWorksheetTitle(CrsContext ctx)
        {
            // Distinct ids avoid repeated values in the IN filter that LinqToDB builds from
            // Contains.
            var dzosIds = _gtmsInfos.Select(f => f.Item2.SmbDzoId).Distinct().ToArray();

            // With no OrderBy, the names come back in whatever order the database returns.
            var refs = ctx.GetTable<CRS_ref_structure_company>().Where(f => dzosIds.Contains(f.dbid)).Select(f => f.reducedName).ToArray();

            return string.Join(", ", refs);
        }
    }
}
