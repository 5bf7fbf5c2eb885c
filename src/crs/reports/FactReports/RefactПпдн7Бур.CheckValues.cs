/*
 * Sets the report's shared _hasValues flag when any operation shows positive effective penetration
 * or drilling time; once set, later calls keep it true.
 */
#nullable disable
using System.Linq;
using Microsoft.CSharp.RuntimeBinder;
using crs.Api;
using static crs.Api.WellInfo;
using crs.Helpers;
using crs.model.Reports;
#region Used assemblies

#endregion

namespace crs.reports.FactReports;

internal sealed partial class RefactПпдн7Бур : CrsExcelReportBuilderBase
{
	private void CheckValues(MonthStatItem[] operations)
	{
		// Short-circuits: a set flag skips both scans. An empty array leaves the flag unchanged,
		// and a null one throws unless the flag is already set.
		_hasValues = _hasValues || operations.Any((MonthStatItem o) => WellInfoCalculator.GetEffectivePenetration(o) > 0.0) || operations.Any((MonthStatItem f) => f.DrillingDuration > 0);
	}
}
