/*
 * Builds the request data for a drill-plan report: fixed grouping and plan-only visibility are
 * combined with the requested years, serialized to JSON and wrapped in a ReportData tied to the
 * plan id and report id. When both work dates are given, the years in the arguments come from that
 * date range instead of the array passed in.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using CodeJam;
using CodeJam.Arithmetic;
using CodeJam.Dates;
using CodeJam.Ranges;
using CodeJam.Reflection;
using Newtonsoft.Json;

using NLog;

namespace crs.reports.PlanReports
{
	public static class DrillProjectTest
	{
		#region CONST

		private static readonly ILogger Log = LogManager.GetCurrentClassLogger();

		#endregion

		#region Static methods

		public static Api.ReportData CreatePlanReportData(Guid planId, Guid rid, int[] years, DateTime? minWork, DateTime? maxWork)
		{
			var args = new Api.ReportData.DrillPlanReportArgs
			{
				GroupMode = Api.ReportData.DrillPlanReportArgs.GroupModeEnum.DrillingWzByDrillingWz,
				GroupModeSec = Api.ReportData.DrillPlanReportArgs.GroupModeEnumSecond.ByWorksNamesDesc,
				VisibleWorks = Api.ReportData.DrillPlanReportArgs.VisibleWorksEnum.Plan,
				WithFact = false,
				Years = years,
			};
			
			if (minWork.HasValue && maxWork.HasValue)
			{
				// Splitting the work range by calendar year yields one year per piece, e.g.
				// 2020-11-15 to 2022-02-01 gives 2020, 2021, 2022; the years parameter still
				// drives DateFrom below.
				args.Years = CodeJam.Ranges.Range.Create(minWork.Value, maxWork.Value)
					.SplitByYears()
					.Select(f => f.From.Value.Year)
					.Distinct()
					.ToArray();
			}

			var argsString = JsonConvert.SerializeObject(args);

			// The years array must be non-empty, since Min throws on an empty sequence; the window
			// spans one calendar year, e.g. 2021 gives 2021-01-01 to 2022-01-01.
			var minYear = years.Min();
			var reportData = new Api.ReportData
			{
				ReportID = rid,
				Objects = new[] { planId },
				ObjectsType = Api.ReportData.DrillPlan,
				DateFrom = new DateTime(minYear, 1, 1),
				InclusiveDateTo = new DateTime(minYear + 1, 1, 1),
				Args = argsString,
			};
			return reportData;
		}

		/// <summary>
		/// Reads the property named by the selector from both objects, returns true if they are
		/// equal, and otherwise appends a line with the property name, both values and extraValue
		/// before returning false.
		/// </summary>
		private static bool DebugAssertAreEqual<T, TValue>(StringBuilder sb, T old, T @new, Expression<Func<T, TValue>> selector, object extraValue = null)
		{
			var prop = InfoOf<T>.Property(selector);
			var v1 = (TValue)prop.GetValue(old);
			var v2 = (TValue)prop.GetValue(@new);
			if (Operators<TValue>.AreEqual(v1, v2))
			{
				return true;
			}
			sb.AppendFormat("{0} are not equal: {1} - {2} ({3})", prop.Name, v1, v2, extraValue).AppendLine();
			return false;
		}

		#endregion
	}
}
