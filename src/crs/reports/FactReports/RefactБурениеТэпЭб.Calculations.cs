/*
 * Builds drilling report figures from per-well data: a text list of the three largest lost-time
 * totals, plus sums and ratios of penetration and drilling time over monthly stat items. The speed
 * helpers build on CalcPenetration and CalcDurDays, which turns seconds into days.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using crs.Api;
using crs.Helpers;
using crs.model;
using crs.model.Reports;
using DocumentFormat.OpenXml;
using LinqToDB.Data;
using static crs.Helpers.CrsHelper;

namespace crs.reports.FactReports
{
	sealed partial class RefactБурениеТэпЭб : CrsExcelReportBuilderBase
	{
		string GetLongNpv(DataConnection ctx, WellInfo[] wells)
		{
			// Items run from the month start of the day before _endDate through _endDate. Within
			// each well they are grouped by reason, and the seconds are summed into hours rounded
			// to one decimal (5400 s gives 1.5). The top three across all wells are then kept.
			var bigOne = wells.SelectMany(f => f.GetNpvItems(CrsWellsiteReportHelper.StartOfMonth(_endDate.AddDays(-1)), _endDate).Select(c=>new WellInfo.NpvBalanceItem()
			{
				Year = c.Year,
				Month = c.Month,
				LostTimeReasonId = rltr2Root.CrsGetValueOrDefault(c.LostTimeReasonId,default(Guid)),
				CauserCompanyId = c.CauserCompanyId,
				CauserCompanyLineId = c.CauserCompanyLineId, 
				Duration = c.Duration, 
				IsIncident = c.IsIncident
			}).GroupBy(g => g.LostTimeReasonId).Select(g => new {f.ClusterName, f.WellName, f.LocalityName, reasonId = g.Key, Duration = Math.Round(g.Sum(c => c.Duration) / (60*60.0d), 1) })).OrderByDescending(f => f.Duration).Take(3).ToArray();

			var npvPrefixValue = "";
			var rltrTable = CrsDataHelper.CrsGetRltrTable(ctx);
			foreach (var l in bigOne)
			{
				// When the well and cluster names match, the cluster is left out of the label.
				if (l.WellName == l.ClusterName)
				{
					npvPrefixValue += $"{l.WellName}/{l.LocalityName} - {CrsDataHelper.GetNpvTuple(rltrTable, l.reasonId).Item1} - {l.Duration}ч.\n";
				}
				else
				{
					npvPrefixValue += $"{l.WellName}/{l.ClusterName}/{l.LocalityName} - {CrsDataHelper.GetNpvTuple(rltrTable, l.reasonId).Item1} - {l.Duration}ч.\n";
				}
			}

			return npvPrefixValue;
		}

		double CalcPenetration(WellInfo.MonthStatItem[] items)
		{
			return items.Sum(f => WellInfoCalculator.GetEffectivePenetration(f));
		}

		double CalcDurDays(WellInfo.MonthStatItem[] items)
		{
			return items.Sum(f => f.DrillingDuration) / (60 * 60 * 24.0);
		}

		double CommercPenetrSpeed(WellInfo.MonthStatItem[] items)
		{
			var durDays = CalcDurDays(items);
			// The negated test also treats NaN as zero, so there is no division by zero days.
			if (!(durDays > 0))
				return 0;
			// For example, 600 penetration over 2 days gives 300 per day, times 30, which is 9000.
			return CalcPenetration(items) / durDays * 30;
		}

		double PenetrationSpeed(WellInfo.MonthStatItem[] items)
		{
			var penetration = CalcPenetration(items);
			if (!(penetration > 0))
				return 0;
			return CalcDurDays(items) / penetration / 1000d;
		}
	}
}
