/*
 * Gives each report builder instance its own Guid-keyed lookup, built once at construction.
 */
using System;
using System.Collections.Generic;
using crs.model.Reports;

namespace crs.reports.FactReports
{
  internal abstract partial class RefactНпз : CrsExcelReportBuilderBase
  {
    /// <summary>
    /// The reference is readonly, and each key maps to a Guid-and-string pair.
    /// </summary>
    private readonly IDictionary<Guid, Tuple<Guid, string>> _companiesNames = CRS_ReportHelper.CreateCompany2RootMap();
  }
}
