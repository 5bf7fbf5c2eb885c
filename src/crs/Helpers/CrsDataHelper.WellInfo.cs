/*
 * Builds actual and planned well descriptions for reports. GetWellInfos loads the visible wells
 * from CRS_smb_well. It can add monthly lost-time items from incidents, monthly statistics from
 * penetrations, and SAP costs for three sets taken from GetIvSapAmmountBySet. GetPlannedWellInfos
 * joins plan wells with the filtered drill plans. It loads company names, works and delays in
 * bulk, then computes the plan month statistics for each well. AssignPlanCosts is applied to plan
 * wells afterwards and fills costs from CRS_drill_plan_well_cost, keyed by plan, well and set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Principal;
using Crs.Db;
using crs.Api;
using crs.DrillPlan;

namespace crs.Helpers
{
	public static partial class CrsDataHelper
	{
		/// <summary>
		/// Факты работ на скважинах (CRS_smb_well), доступных пользователю. onlyDrilled - только
		/// законченные бурением; withStatistics - помесячный баланс времени и НПВ; filters - условия
		/// на CRS_smb_well; withCosts - затраты САП по комплексам Бурение, Освоение, ВМР за период
		/// [costsFrom, costsTo) (null - без ограничения).
		/// </summary>
		public static WellInfo[] GetWellInfos(this CrsContext ctx, IIdentity identity, bool onlyDrilled = false, bool withStatistics = true,
			Expression<Func<CRS_smb_well, bool>>[] filters = null, DateTime? costsFrom = null, bool withCosts = false, DateTime? costsTo = null)
		{
			var query = DomainQueryHelper.GetTableSmbWell(ctx, identity);
			if (onlyDrilled)
				query = query.Where(f => f.drillEndActual != null);
			// A null filters array means no extra conditions; each given filter is added with AND.
			foreach (var filter in filters ?? new Expression<Func<CRS_smb_well, bool>>[0])
				query = query.Where(filter);

			// Wells are loaded first and mapped in memory. Missing counts become 0 and a missing
			// locality becomes Guid.Empty.
			var wells = query.ToArray().Select(f => new WellInfo
			{
				SmbGtmId = f.uidSmbGtm,
				SmbDzoId = f.uidSmbCompany,
				DzoShortName = f.dzoShortName ?? f.dzoName,
				SmbLocalityId = f.uidSmbLocality ?? Guid.Empty,
				LocalityName = f.localityName,
				ClusterName = f.clusterName,
				WellName = f.wellName,
				DrillType = (DrillTypeEnum) f.drillType,
				Dn7WellType = (Dn7WellTypeEnum) f.profileType,
				Dn7Code = f.dn7CodeActual,
				WellCategory = (WellCategoryEnum) f.categoryType,
				IsGasWell = f.categoryType == (int) WellCategoryEnum.GasApprCond,
				DrillBegin = f.drillBeginActual,
				DrillEnd = f.drillEndActual,
				ExplorationBegin = f.explorationBeginActual,
				ExplorationEnd = f.explorationEndActual,
				VmrEnd = f.vmrEndActual,
				VnrBegin = f.vnrBeginActual,
				VnrEnd = f.vnrEndActual,
				ExploitationBegin = f.exploitationBeginActual,
				DataVvodaVOsnovnyeFondy = f.dataVvodaVOsnovnyeFondy,
				MeasuredDepth = f.measuredDepthActual,
				OffsetActual = f.offsetActual,
				PilotCount = f.pilotCount ?? 0,
				GrpCount = f.grpCount ?? 0,
				DrillCompanyId = f.uidDrillCompany,
				DrillCompanyName = f.drillCompany,
			}).ToArray();

			var ids = wells.Select(f => f.SmbGtmId).ToArray();
			// With no wells the statistics and cost queries are skipped entirely.
			if (withStatistics && ids.Any())
			{
				// The well query itself is reused as a subquery, so the database filters
				// penetrations and no id list is sent.
				var penetrations = ctx.CRS_smb_well_penetration.Where(f => query.Any(w => w.uidSmbGtm == f.uidSmbGtm)).ToArray().ToLookup(f => f.uidSmbGtm);
				// An incident belongs to the well whose id equals the well phase of the incident's
				// complex. Incidents without a start time are ignored.
				var incidents = ctx.wsr_losttime_incident.Where(f => query.Any(w => w.uidSmbGtm == f.stage.complex.uidWellPhase) && f.timeBegin != null)
					.Select(f => new { gtm = f.stage.complex.uidWellPhase, f.timeBegin, f.timeEnd, f.uidReason, f.uidCauserCompany, f.uidCauserCompanyLine })
					.ToArray()
					.ToLookup(f => f.gtm);
				// One moment is taken for every open incident and every month statistic, so all
				// wells end at the same time.
				var now = DateTime.Now;
				foreach (var well in wells)
				{
					// Each incident is cut into the pieces returned by SplitByMonth, and an open
					// incident ends at now. Each piece becomes one item: its month comes from the
					// piece start, and its duration in seconds is end minus start.
					well.NpvItems = incidents[well.SmbGtmId]
						.SelectMany(f => WellInfoCalculator.SplitByMonth(f.timeBegin.Value, f.timeEnd ?? now)
							.Select(p => new WellInfo.NpvBalanceItem
							{
								SmbDzo = well.SmbDzoId,
								Year = p.Item1.Year,
								Month = p.Item1.Month,
								Date = p.Item1,
								LostTimeReasonId = f.uidReason,
								CauserCompanyId = f.uidCauserCompany,
								CauserCompanyLineId = f.uidCauserCompanyLine,
								// НПВ берутся из записей об инцидентах.
								IsIncident = true,
								Duration = (long) (p.Item2 - p.Item1).TotalSeconds,
							}))
						.OrderBy(f => f.Date)
						.ToArray();
					// Penetrations are looked up by well id; a well without penetrations gets an
					// empty sequence, not an error.
					well.MonthStats = WellInfoCalculator.CalcMonthStats(well, penetrations[well.SmbGtmId], now);
				}
			}

			if (withCosts && ids.Any())
			{
				var sets = new[] { TblSapCalculationSet.Бурение, TblSapCalculationSet.Освоение, TblSapCalculationSet.Вмр };
				// Passing the well ids as gtms means only linked postings count, whatever
				// withUnlinked is. Amounts are then summed per well and set over all days,
				// contracts and contractors.
				var costs = GetIvSapAmmountBySet(ctx, identity, ids, costsFrom, costsTo, sets)
					.GroupBy(f => new { f.SmbGtmId, f.UidSet })
					.ToDictionary(f => f.Key, f => f.Sum(g => g.Ammount));
				foreach (var well in wells)
				{
					// The lookup key is an anonymous type with the same property names, types and
					// order as the grouping key, so it matches by value. A well with no postings
					// in a set gets 0.
					well.DrillingCost = costs.CrsGetValueOrDefault(new { well.SmbGtmId, UidSet = TblSapCalculationSet.Бурение }, 0);
					well.ExplorationCost = costs.CrsGetValueOrDefault(new { well.SmbGtmId, UidSet = TblSapCalculationSet.Освоение }, 0);
					well.VmrCost = costs.CrsGetValueOrDefault(new { well.SmbGtmId, UidSet = TblSapCalculationSet.Вмр }, 0);
				}
			}
			return wells;
		}

		/// <summary>
		/// Скважины планов бурения (CRS_drill_plan_well) с их работами. Планы: годов [planYear, actualYear],
		/// ДО dzoId, вида type, в состоянии status, planId - один план (null - без ограничения); скважины:
		/// вида wellTypeId и удовлетворяющие filter. Пользователь ДО видит только планы своей организации.
		/// Помесячная проходка и время бурения плана равномерно распределены по сроку бурения.
		/// </summary>
		public static PlanWellInfo[] GetPlannedWellInfos(this CrsContext ctx, IIdentity identity, int? planYear = null, int? actualYear = null,
			Guid? dzoId = null, DrillPlanType? type = null, DrillPlanStatus? status = null, Guid? wellTypeId = null, Guid? planId = null,
			Func<PlanWellInfo, bool> filter = null)
		{
			// The user's company, when set, limits plans before any other filter.
			var acl = DomainQueryHelper.GetUserAcl(ctx, identity, true);
			var plans = ctx.CRS_drill_plan.AsQueryable();
			if (acl.CompanyId != null)
				plans = plans.Where(f => f.uidDzo == acl.CompanyId.Value);
			// planYear and actualYear are both inclusive bounds on the plan year.
			if (planYear != null)
				plans = plans.Where(f => f.planYear >= planYear.Value);
			if (actualYear != null)
				plans = plans.Where(f => f.planYear <= actualYear.Value);
			if (dzoId != null)
				plans = plans.Where(f => f.uidDzo == dzoId.Value);
			if (type != null)
				plans = plans.Where(f => f.planType == (int) type.Value);
			if (status != null)
				plans = plans.Where(f => f.planStatus == (int) status.Value);
			if (planId != null)
				plans = plans.Where(f => f.dbid == planId.Value);

			// This is an inner join, so wells of plans removed by the filters are dropped.
			var wellsQuery = from w in ctx.CRS_drill_plan_well
				from p in plans.Where(p => p.dbid == w.uidPlan)
				select new { w, p };
			if (wellTypeId != null)
				wellsQuery = wellsQuery.Where(f => f.w.uidWellKind == wellTypeId.Value);
			var rows = wellsQuery.ToArray();

			var dzoIds = rows.Select(f => f.p.uidDzo).Distinct().ToArray();
			// The short name falls back to the full company name when there is no abbreviation.
			var dzoNames = ctx.REF_company.Where(f => dzoIds.Contains(f.dbid)).ToDictionary(f => f.dbid, f => f.abbrName ?? f.name);
			var wellIds = rows.Select(f => f.w.dbid).ToArray();
			// Works and delays for all selected wells are loaded in two queries and grouped by
			// plan well. A well without any gets an empty array.
			var works = ctx.CRS_drill_plan_work.Where(f => wellIds.Contains(f.uidPlanWell)).ToArray().ToLookup(f => f.uidPlanWell);
			var delays = ctx.CRS_drill_plan_delay.Where(f => wellIds.Contains(f.uidPlanWell)).ToArray().ToLookup(f => f.uidPlanWell);

			// Mapping is lazy until the final ToArray, and month statistics are computed before
			// filter runs, so filter can use them.
			var result = rows.Select(f =>
			{
				var w = f.w;
				var well = new PlanWellInfo
				{
					PlanId = f.p.dbid,
					PlanYear = f.p.planYear,
					SmbGtmId = w.uidSmbGtm,
					SmbDzoId = f.p.uidDzo,
					DzoShortName = dzoNames.CrsGetValueOrDefault(f.p.uidDzo, null),
					SmbLocalityId = w.uidSmbLocality ?? Guid.Empty,
					ActualSmbLocalityId = w.uidSmbLocality,
					SmbClusterId = w.uidSmbCluster,
					DrillWellId = w.uidDrillWell,
					ActualSmbWellId = w.uidActualSmbWell,
					LocalityName = w.localityName,
					ClusterName = w.clusterName,
					WellName = w.wellName,
					DrillType = (DrillTypeEnum) w.drillType,
					Dn7WellType = (Dn7WellTypeEnum) w.profileType,
					Dn7Code = w.dn7Code,
					WellCategory = (WellCategoryEnum) w.categoryType,
					IsGasWell = w.isGasWell,
					DpIsGasWell = w.isGasWell,
					DpWellKind = w.uidWellKind,
					DpWellCategory = w.uidWellCategory,
					DpDepth = w.depth,
					MeasuredDepth = w.depth,
					OffsetActual = w.offset,
					PilotCount = w.pilotCount,
					GrpCount = w.grpCount,
					IdGeoTarget = w.idGeoTarget,
					ДиамЭксплКолонны = w.prodCasingDiameter,
					DrillCompanyId = w.uidDrillCompany,
					DrillCompanyName = w.drillCompany,
					DrillBrigade = w.drillBrigade,
					DrillRig = w.drillRig,
					DrillBegin = w.drillBegin,
					DrillEnd = w.drillEnd,
					ExplorationBegin = w.explorationBegin,
					ExplorationEnd = w.explorationEnd,
					VmrBegin = w.vmrBegin,
					VmrEnd = w.vmrEnd,
					VnrBegin = w.vnrBegin,
					VnrEnd = w.vnrEnd,
					ExploitationBegin = w.exploitationBegin,
					WelSpPhaseId = w.uidWellPhase,
					RigUpActual = w.rigUpActual,
					AutonomyOnPower = w.autonomyOnPower,
					PlnCorGlub = w.plnCorGlub,
					ActCorGlub = w.actCorGlub,
					Works = works[w.dbid].OrderBy(g => g.beginDate).Select(g => new PlanWellInfo.PlanWork
					{
						BeginDate = g.beginDate,
						EndDate = g.endDate,
						RefWorkId = g.uidWork,
						WorkName = g.workName,
						Movement = g.movement,
						ContractorName = g.contractorName,
						BrigadeName = g.brigadeName,
						RigName = g.rigName,
					}).ToArray(),
					Delays = delays[w.dbid].Select(g => new PlanWellInfo.PlanDelay { ReasonRefId = g.uidReason, CountCoring = g.countCoring }).ToArray(),
					IsDeleted = w.isDeleted,
				};
				well.MonthStats = WellInfoCalculator.CalcPlanMonthStats(well);
				return well;
			});
			if (filter != null)
				result = result.Where(filter);
			// Wells are ordered by drill start, then by name.
			return result.OrderBy(f => f.DrillBegin).ThenBy(f => f.WellName).ToArray();
		}

		/// <summary>Плановые затраты скважин плана (CRS_drill_plan_well_cost) по комплексам Бурение, Освоение, ВМР.</summary>
		public static IEnumerable<PlanWellInfo> AssignPlanCosts(this IEnumerable<PlanWellInfo> wells, CrsContext ctx)
		{
			// The wells are materialized once, so the same objects get their costs and are
			// returned.
			var list = wells.ToArray();
			var planIds = list.Select(f => f.PlanId).Distinct().ToArray();
			// Costs are read for every well of the plans involved and summed per plan, well and
			// set, so several cost rows add up.
			var costs = (from c in ctx.CRS_drill_plan_well_cost
					from w in ctx.CRS_drill_plan_well.Where(w => w.dbid == c.uidPlanWell)
					where planIds.Contains(w.uidPlan)
					select new { w.uidPlan, w.uidSmbGtm, c.uidSet, c.cost })
				.ToArray()
				.GroupBy(f => new { f.uidPlan, f.uidSmbGtm, f.uidSet })
				.ToDictionary(f => f.Key, f => f.Sum(g => g.cost));
			foreach (var well in list)
			{
				// A well with no cost row for a set gets 0.
				well.DrillingCost = costs.CrsGetValueOrDefault(new { uidPlan = well.PlanId, uidSmbGtm = well.SmbGtmId, uidSet = TblSapCalculationSet.Бурение }, 0);
				well.ExplorationCost = costs.CrsGetValueOrDefault(new { uidPlan = well.PlanId, uidSmbGtm = well.SmbGtmId, uidSet = TblSapCalculationSet.Освоение }, 0);
				well.VmrCost = costs.CrsGetValueOrDefault(new { uidPlan = well.PlanId, uidSmbGtm = well.SmbGtmId, uidSet = TblSapCalculationSet.Вмр }, 0);
			}
			return list;
		}
	}
}
