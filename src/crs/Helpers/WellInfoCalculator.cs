using System;
using System.Collections.Generic;
using System.Linq;
using Crs.Db;
using crs.Api;

namespace crs.Helpers
{
	/// <summary>Правила расчета показателей скважины по ее помесячному балансу времени.</summary>
	public static class WellInfoCalculator
	{
		/// <summary>
		/// Проходка эффективна, если сделана в производительное время; проходка при перебуривании
		/// (в НПВ) в эффективную не входит.
		/// </summary>
		public static bool IsEffectivePenetration(this WellInfo.MonthStatItem item)
		{
			return item.WellOperationCategoryId == (int) WellOperationCategoryEnum.ПР;
		}

		/// <summary>Эффективная проходка записи баланса, м.</summary>
		public static double GetEffectivePenetration(this WellInfo.MonthStatItem item)
		{
			return IsEffectivePenetration(item) ? item.Penetration : 0;
		}

		/// <summary>Интервал [begin, end), разбитый по границам календарных месяцев.</summary>
		internal static IEnumerable<Tuple<DateTime, DateTime>> SplitByMonth(DateTime begin, DateTime end)
		{
			while (begin < end)
			{
				var next = new DateTime(begin.Year, begin.Month, 1).AddMonths(1);
				var pieceEnd = next < end ? next : end;
				yield return Tuple.Create(begin, pieceEnd);
				begin = pieceEnd;
			}
		}

		/// <summary>
		/// Баланс времени фактической скважины по месяцам. Бурение - от начала до окончания бурения,
		/// освоение - от начала до окончания освоения (незаконченные - до now). НПВ в них - части
		/// инцидентов (well.NpvItems), остальное - производительное время. Суточная проходка без
		/// причины перебуривания относится к производительному времени, с причиной - к НПВ.
		/// </summary>
		internal static WellInfo.MonthStatItem[] CalcMonthStats(WellInfo well, IEnumerable<CRS_smb_well_penetration> penetrations, DateTime now)
		{
			var npv = well.NpvItems.Select(f => Tuple.Create(f.Date, f.Date.AddSeconds(f.Duration))).ToArray();
			var pens = penetrations.ToArray();
			return CalcMonthStats(well, well.DrillEnd ?? now, well.ExplorationEnd ?? now, npv,
				pens.Select(f => Tuple.Create(new DateTime(f.year, f.month, 1), f.drillReason == Guid.Empty, f.penetration)));
		}

		/// <summary>
		/// Баланс времени плановой скважины: сроки бурения и освоения по плану, без НПВ; плановая
		/// глубина распределена по месяцам пропорционально времени бурения в них.
		/// </summary>
		internal static WellInfo.MonthStatItem[] CalcPlanMonthStats(WellInfo well)
		{
			var pens = new List<Tuple<DateTime, bool, double>>();
			if (well.DrillBegin != null && well.DrillEnd > well.DrillBegin)
			{
				var total = (well.DrillEnd.Value - well.DrillBegin.Value).TotalSeconds;
				pens.AddRange(SplitByMonth(well.DrillBegin.Value, well.DrillEnd.Value)
					.Select(f => Tuple.Create(new DateTime(f.Item1.Year, f.Item1.Month, 1), true,
						(well.MeasuredDepth ?? 0) * (f.Item2 - f.Item1).TotalSeconds / total)));
			}
			return CalcMonthStats(well, well.DrillEnd ?? well.DrillBegin ?? DateTime.MinValue, well.ExplorationEnd ?? well.ExplorationBegin ?? DateTime.MinValue,
				new Tuple<DateTime, DateTime>[0], pens);
		}

		/// <summary>
		/// Записи баланса по месяцам, где есть бурение, освоение или проходка: производительное время
		/// (с эффективной проходкой) и, если есть, НПВ (с проходкой перебуривания).
		/// penetrations - (месяц, эффективная ли, метры).
		/// </summary>
		private static WellInfo.MonthStatItem[] CalcMonthStats(WellInfo well, DateTime drillEnd, DateTime explorationEnd,
			Tuple<DateTime, DateTime>[] npv, IEnumerable<Tuple<DateTime, bool, double>> penetrations)
		{
			var drill = well.DrillBegin != null ? SplitByMonth(well.DrillBegin.Value, drillEnd).ToArray() : new Tuple<DateTime, DateTime>[0];
			var expl = well.ExplorationBegin != null ? SplitByMonth(well.ExplorationBegin.Value, explorationEnd).ToArray() : new Tuple<DateTime, DateTime>[0];
			var pens = penetrations.ToArray();
			Func<DateTime, DateTime> monthOf = f => new DateTime(f.Year, f.Month, 1);
			Func<Tuple<DateTime, DateTime>[], DateTime, long> seconds = (pieces, month) => pieces.Where(f => monthOf(f.Item1) == month)
				.Sum(f => (long) (f.Item2 - f.Item1).TotalSeconds);
			Func<Tuple<DateTime, DateTime>[], DateTime, long> npvSeconds = (pieces, month) => pieces.Where(f => monthOf(f.Item1) == month)
				.Sum(f => npv.Sum(n => (long) Overlap(f.Item1, f.Item2, n.Item1, n.Item2).TotalSeconds));

			var result = new List<WellInfo.MonthStatItem>();
			foreach (var month in drill.Concat(expl).Select(f => monthOf(f.Item1)).Union(pens.Select(f => f.Item1)).Distinct().OrderBy(f => f))
			{
				long drillNpv = npvSeconds(drill, month), explNpv = npvSeconds(expl, month);
				result.Add(new WellInfo.MonthStatItem
				{
					SmbDzo = well.SmbDzoId,
					Year = month.Year,
					Month = month.Month,
					WellOperationCategoryId = (int) WellOperationCategoryEnum.ПР,
					DrillingDuration = seconds(drill, month) - drillNpv,
					ExplorationDuration = seconds(expl, month) - explNpv,
					Duration = seconds(drill, month) - drillNpv + seconds(expl, month) - explNpv,
					Penetration = pens.Where(f => f.Item1 == month && f.Item2).Sum(f => f.Item3),
				});
				var npvPenetration = pens.Where(f => f.Item1 == month && !f.Item2).Sum(f => f.Item3);
				if (drillNpv + explNpv > 0 || npvPenetration > 0)
					result.Add(new WellInfo.MonthStatItem
					{
						SmbDzo = well.SmbDzoId,
						Year = month.Year,
						Month = month.Month,
						WellOperationCategoryId = (int) WellOperationCategoryEnum.НПВ,
						DrillingDuration = drillNpv,
						ExplorationDuration = explNpv,
						Duration = drillNpv + explNpv,
						Penetration = npvPenetration,
					});
			}
			return result.ToArray();
		}

		/// <summary>Общая часть интервалов [begin1, end1) и [begin2, end2).</summary>
		internal static TimeSpan Overlap(DateTime begin1, DateTime end1, DateTime begin2, DateTime end2)
		{
			var begin = begin1 > begin2 ? begin1 : begin2;
			var end = end1 < end2 ? end1 : end2;
			return end > begin ? end - begin : TimeSpan.Zero;
		}
	}
}
