/*
 * Returns one drill plan with its parameter values by month and by quarter. The plan's existence
 * is checked first, then access through GetDrillPlans, so a missing plan and a hidden plan raise
 * different exceptions. Monthly values are grouped by parameter code. Each quarter comes from
 * GetQuarterFromMonth, and a quarterly value is the sum of the monthly values for the same year,
 * quarter and well type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Crs.Db;
using crs.Api;

namespace crs.Helpers
{
	/// <summary>Планы бурения (CRS_drill_plan).</summary>
	public static partial class CrsPlanHelperEx
	{
		/// <summary>
		/// План бурения с параметрами по месяцам и кварталам (квартальные значения - суммы месячных).
		/// Пользователь ДО получает только планы своей организации.
		/// </summary>
		public static DrillPlanItem GetDrillPlan(IIdentity identity, Guid planId)
		{
			using (var ctx = CrsDataHelper.CreateWellsiteContext())
			{
				if (!ctx.CRS_drill_plan.Any(f => f.dbid == planId))
					throw new KeyNotFoundException("План бурения " + planId + " не найден.");
				var item = GetDrillPlans(ctx, identity).FirstOrDefault(f => f.PlanId == planId);
				if (item == null)
					throw new UnauthorizedAccessException("План бурения " + planId + " недоступен пользователю.");

				var parameters = ctx.CRS_drill_plan_parameter.ToDictionary(f => f.id);
				var values = ctx.CRS_drill_plan_value.Where(f => f.uidPlan == planId).ToArray();

				Func<IEnumerable<DrillPlanItem.ParameterValue>, string, DrillPlanItem.Parameter> createParameter = (vals, id) =>
				{
					// An unknown parameter code is shown by the code itself and has no unit.
					var par = parameters.TryGetValue(id, out var p) ? p : null;
					return new DrillPlanItem.Parameter
					{
						Id = id,
						DisplayName = par?.displayName ?? id,
						Uom = par?.uom,
						Values = vals.OrderBy(f => f.Year).ThenBy(f => f.Month).ThenBy(f => f.Quarter).ThenBy(f => f.WellType).ToArray(),
					};
				};

				var byMonth = values
					.GroupBy(f => f.parameter)
					.OrderBy(f => f.Key)
					.Select(g => createParameter(g.Select(f => new DrillPlanItem.ParameterValue
					{
						Year = f.year,
						Quarter = CrsDataHelper.GetQuarterFromMonth(f.month),
						Month = f.month,
						WellType = (Dn7WellTypeEnum) f.wellType,
						Value = f.value,
					}), g.Key))
					.ToArray();
				var byQuarter = byMonth
					.Select(p => createParameter(p.Values
						.GroupBy(f => new { f.Year, f.Quarter, f.WellType })
						.Select(g => new DrillPlanItem.ParameterValue
						{
							Year = g.Key.Year,
							Quarter = g.Key.Quarter,
							WellType = g.Key.WellType,
							Value = g.Any(f => f.Value != null) ? g.Sum(f => f.Value) : null,
						}), p.Id))
					.ToArray();

				item.ParsByMonth = byMonth;
				item.ParsByQuarter = byQuarter;
				return item;
			}
		}
	}
}
