/*
 * Read-only containers for an assembled report: a total entry plus one entry per named group, each
 * entry holding its list of dated columns.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace crs.reports.FactReports.OperativeReportPrimitives
{
    internal class OperativeReportFullData
    {
        public OperativeReportFullData(
            OperativeReportDzoInfo total,
            IEnumerable<OperativeReportDzoInfo> dzoItems)
        {
            // A null argument throws ArgumentNullException; the sequences are copied into new
            // lists with ToList, so later changes to the caller's source are not seen and a lazy
            // query runs only once.
            Total = total ?? throw new ArgumentNullException(nameof(total));
            DzoItems = dzoItems?.ToList() ?? throw new ArgumentNullException(nameof(dzoItems));
        }

        public OperativeReportDzoInfo Total { get; }
        public IEnumerable<OperativeReportDzoInfo> DzoItems { get; }
    }

    internal class OperativeReportDzoInfo
    {
        public OperativeReportDzoInfo(
            string dzoName,
            IEnumerable<OperativeReportDataColumn> columns)
        {
            DzoName = dzoName ?? throw new ArgumentNullException(nameof(dzoName));
            Columns = columns?.ToList() ?? throw new ArgumentNullException(nameof(columns));
        }

        public string DzoName { get; }
        public IEnumerable<OperativeReportDataColumn> Columns { get; }
    }
}
