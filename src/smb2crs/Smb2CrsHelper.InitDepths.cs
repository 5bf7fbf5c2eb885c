/*
 * Fills actual drilling figures into well records keyed by GtmId: pilot penetration, pilot depth
 * and measured depth of non-pilot wellbores. Each method runs one grouped database query over
 * finished drill work (an activity with an end time), builds a dictionary keyed by well phase,
 * then copies the matching value into every record by its PhaseId. The three methods share no
 * state, and each writes its own field.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Crs.Db;
using crs.model.Api;
using CodeJam;
using CodeJam.Collections;
using LinqToDB;
using LinqToDB.Async;
using LinqToDB.Expressions;


namespace smb2crs
{
	public static partial class
		Smb2CrsHelper
	{
		static void InitPilotPenetration(
			CrsContext                        ctx,
			IDictionary<GtmId, CRS_smb_well>  gtms)
		{
			// Rows with no penetration are dropped, so the sum covers only recorded values and is
			// rounded to two decimals in SQL.
			var actPilots = ctx.wsr_drill_base_work
				.Where(f => 
					f.drill_activity.activity.timeEnd != null && 
					f.wellbore.welltrack.uidKind == REF_wellbore_kind.ПИЛОТНЫЙ &&
					f.penetration != null)
				.Select(f => new
				{
					uidWellPhase    = f.drill_activity.drill_stage_fact.drill_stage.stage.complex.uidWellPhase,
					f.penetration
				})
				.GroupBy(f => f.uidWellPhase)
				.Select(g => new
				{
					g.Key,
					penetration     = Sql.Round(g.Sum(e => e.penetration), 2)
				})
				.ToDictionary(
					f => f.Key,
					f => f.penetration);
			;

			// Each parallel iteration writes only its own record and only reads the dictionary,
			// which is no longer changed.
			foreach (var pair in gtms
				.AsParallel())
			{
				// A phase with no pilot work gets 0, because the missing-key default (null) is
				// then turned into zero.
				pair.Value.pilotPenetrationActual = 
					actPilots.GetValueOrDefault(pair.Key.PhaseId).GetValueOrDefault();
			}
		}

		
		static void InitPilotDepth(
			CrsContext                        ctx,
			IDictionary<GtmId, CRS_smb_well>  gtms)
		{
			// The depth is the largest final measured depth in the phase, rounded to a whole
			// number, unlike the two-decimal rounding elsewhere.
			var actPilots = ctx.wsr_drill_base_work
				.Where(f => 
					f.drill_activity.activity.timeEnd != null && 
					f.wellbore.welltrack.uidKind == REF_wellbore_kind.ПИЛОТНЫЙ)
				.Select(f => new
				{
					uidWellPhase    = f.drill_activity.drill_stage_fact.drill_stage.stage.complex.uidWellPhase,
					f.mdFinal
				})
				.GroupBy(f => f.uidWellPhase)
				.Select(g => new
				{
					g.Key,
					depth           = Sql.Round((double)g.Max(e => e.mdFinal))
				})
				.ToDictionary(
					f => f.Key,
					f => f.depth);
			;

			foreach (var pair in gtms
				.AsParallel())
			{
				pair.Value.pilotDepthActual = 
					actPilots.GetValueOrDefault(pair.Key.PhaseId);
			}
		}


		static void InitGtmDepth(
			CrsContext                        ctx,
			IDictionary<GtmId, CRS_smb_well>  gtms)
		{
			// Only wellbores with no liquidation reason that are not pilots count; this stays a
			// deferred query used as the join's inner side.
			var welltracks = ctx.wsr_wellbore
				.Where(f => 
					f.uidLiquidationReason == null && 
					f.welltrack.uidKind != REF_wellbore_kind.ПИЛОТНЫЙ);

			// For example, finished works at 1500.456 and 1820.004 give a depth of 1820.0, and a
			// null maximum is stored as 0.
			var actPhases = ctx.wsr_drill_base_work
				.Where(f => 
					f.drill_activity.activity.timeEnd != null)
				.Join( 
					welltracks, 
					o => o.drill_activity.drill_stage_fact.drill_stage.uidWelltrack, 
					i => i.dbid, 
					(o, i) => o)
				.Select(f => new
				{
					uidWellPhase    = f.drill_activity.drill_stage_fact.drill_stage.stage.complex.uidWellPhase,
					f.mdFinal
				})
				.GroupBy(f => f.uidWellPhase)
				.Select(g => new
				{
					g.Key,
					depth           = Sql.Round((double)g.Max(e => e.mdFinal), 2)
				})
				.ToDictionary(
					f => f.Key,
					f => f.depth.GetValueOrDefault());
			;

			foreach (var pair in gtms
				.AsParallel())
			{
				pair.Value.measuredDepthActual = 
					actPhases.GetValueOrDefault(pair.Key.PhaseId);
			}
		}

	}
}
