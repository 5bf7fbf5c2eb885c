using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using crs.Common;
using crs.model.Api;
using Crs.Db;
using DrillProject.Common;
using LinqToDB;

namespace smb2crs
{
	public static partial class Smb2CrsHelper
	{
		/// <summary>
		/// The SMB load: the facts of every CRS_smb_well that the Init* helpers compute from the
		/// drilling (wsr_*), SAP and OIS tables, written back for the wells where a fact changed; then
		/// the penetration table. Returns the number of wells changed.
		/// </summary>
		private static int FillCrsDbStat(CrsContext ctx)
		{
			var members = GetDbMembers<CRS_smb_well>(new[] { nameof(CRS_smb_well.timeEditing), nameof(CRS_smb_well.editorName) });
			var stored = ctx.CRS_smb_well.ToDictionary(f => f.uidSmbGtm);
			// The work on a well (uidSmbGtm) is the well phase of the drilling data.
			IDictionary<GtmId, CRS_smb_well> gtms = ctx.CRS_smb_well.ToDictionary(f => new GtmId(f.uidSmbGtm, f.uidSmbGtm));

			InitSmbDates(ctx, gtms, _sb);
			InitPilotPenetration(ctx, gtms);
			InitPilotDepth(ctx, gtms);
			InitGtmDepth(ctx, gtms);
			InitKickoffDepth(ctx, gtms);
			InitFromSap(ctx, gtms);
			InitRusAndSvp(ctx, gtms);
			InitEquipmentAndMuds(ctx, gtms);
			InitOisDatesAndDebits(ctx, gtms.Values);
			DumpEmptyParams(gtms.Values);

			var changed = gtms.Values.Where(f => GetDiffMembers(members, f, stored[f.uidSmbGtm]).Any()).ToArray();
			foreach (var well in changed)
			{
				well.timeEditing = DateTime.Now;
				well.editorName = Identity.Name;
				ctx.Update(well);
			}

			FillCrsSmbPenetration(ctx);
			return changed.Length;
		}

		/// <summary>The penetration of every drilling work with its well phase, versioned by its data.</summary>
		private static CRS_smb_well_penetration[] GetSmbWellPenetrations(CrsContext ctx)
		{
			return GetPenetrationQuery(ctx)
				.Join(ctx.wsr_drill_base_work, p => p.uidBaseWork, w => w.dbid, (p, w) => new CRS_smb_well_penetration
				{
					uidBaseWork = p.uidBaseWork,
					uidSmbGtm = w.drill_activity.drill_stage_fact.drill_stage.stage.complex.uidWellPhase,
					total = p.total,
					effective = p.effective,
					year = (w.drill_activity.activity.timeEnd ?? DateTime.MinValue).Year,
					month = (w.drill_activity.activity.timeEnd ?? DateTime.MinValue).Month,
					day = (w.drill_activity.activity.timeEnd ?? DateTime.MinValue).Day,
					penetration = p.total ?? 0,
					// Footage the load does not count as effective (a wellbore liquidated for other
					// reasons) carries the liquidation reason, as re-drilled footage carries its reason.
					drillReason = p.effective == p.total ? Guid.Empty : w.wellbore.uidLiquidationReason.Value,
				})
				.ToArray()
				.CheckRecVersions()
				.ToArray();
		}

		/// <summary>The wells the ERA load asks about: drilled within the last year, not yet in exploitation.</summary>
		private static int GetAllItemsCount(CrsContext ctx)
		{
			return ctx.CRS_smb_well
				.Where(i => i.drillEndActual != null && i.drillEndActual >= DateTime.Today.AddYears(-1))
				.Count(i => i.exploitationBeginActual == null);
		}

		/// <summary>
		/// Asks ERA about those wells and writes what it answers (EraIntegration); without a config,
		/// at HttpHelper.Uri. Returns the number of wells changed; a run that stopped on a failure
		/// throws.
		/// </summary>
		private static int LoadWells(CrsContext ctx, EraIntegrationConfig config)
		{
			var changed = EraIntegration(ctx, config ?? new EraIntegrationConfig { Url = HttpHelper.Uri });
			if (changed < 0)
				throw new InvalidOperationException("Загрузка данных Эра-ремонты прервана (подробности в журнале)");
			return changed;
		}

		/// <summary>The number of SMB wells that hold ERA dates (exploration, ВНР or exploitation, planned or actual).</summary>
		private static int LoadEraWells(this CrsContext ctx)
		{
			return ctx.CRS_smb_well.Count(f =>
				f.explorationBeginPlanned != null || f.explorationBeginActual != null ||
				f.vnrBeginPlanned != null || f.vnrBeginActual != null ||
				f.exploitationBeginPlanned != null || f.exploitationBeginActual != null);
		}

		/// <summary>
		/// The ERA settings of App.config (EraUrl, EraDays, EraUser, EraPassword); the given
		/// credentials, when there are any, take the place of the user and password. null when
		/// EraUrl is not set.
		/// </summary>
		public static EraIntegrationConfig LoadEraIntegrationConfig(SecurityCredentials credentials)
		{
			var settings = ConfigurationManager.AppSettings;
			if (string.IsNullOrEmpty(settings["EraUrl"]))
				return null;
			return new EraIntegrationConfig
			{
				Url = settings["EraUrl"],
				Days = settings["EraDays"],
				User = credentials != null ? credentials.UserName : settings["EraUser"],
				Password = credentials != null ? credentials.Password : settings["EraPassword"],
			};
		}
	}
}
