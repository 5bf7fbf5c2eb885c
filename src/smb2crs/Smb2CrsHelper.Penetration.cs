/*
 * Derives total and effective penetration per drill base work, syncs the CRS_smb_well_penetration
 * table with a source query, and picks a well phase's trajectory. The sync first deletes target
 * rows whose uidBaseWork the source lacks, then merges on the target key. Trajectory lookup tries
 * active trajectories first.
 */
using System;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using crs.model.Api;
using Crs.Db;
using LinqToDB;
using Newtonsoft.Json;
using NLog;
using PetroViser.Well.Path;
using static crs.model.Api.GtmId;

#pragma warning disable 4014


namespace smb2crs
{
  public static partial class Smb2CrsHelper
  {
    private static IQueryable<DrillBaseWorkPenetration> GetPenetrationQuery(CrsContext ctx) {
      // Liquidation reasons that still count a wellbore's penetration as effective.
      var lArr = new[] {
        REF_liquidation_reason.ПО_ГЕОЛОГИЧЕСКИМ_ПРИЧИНАМ,
        REF_liquidation_reason.ПО_ТЕХНОЛОГИЧЕСКИМ_ПРИЧИНАМ
      };
      // Only rows with penetration are kept; effective equals total when the wellbore has no
      // liquidation reason or one listed in lArr, else 0, so penetration 120 under another reason
      // gives effective 0.
      var resQ = ctx.wsr_drill_base_work
                    .Where(f => f.penetration != null)
                    .Select(f => new DrillBaseWorkPenetration {
                      uidBaseWork = f.dbid,
                      total       = f.penetration,
                      effective =
                        (f.wellbore.uidLiquidationReason == null || lArr.Contains(f.wellbore.uidLiquidationReason.Value))
                          ? (float?)f.penetration
                          : 0f
                    });
      return resQ;
    }

    private static void FillCrsSmbPenetration(CrsContext ctx) {
      var srcQ1 = GetSmbWellPenetrations(ctx);

      // PostgreSQL (before 17) has no WHEN NOT MATCHED BY SOURCE: the rows the source lacks are
      // deleted before the merge.
      ctx.CRS_smb_well_penetration.Where(t => !srcQ1.Select(s => s.uidBaseWork).Contains(t.uidBaseWork)).Delete();
      // Matched rows are updated only when recVersion differs, so unchanged rows are not
      // rewritten.
      ctx.CRS_smb_well_penetration
         .Merge()
         .Using(srcQ1)
         .OnTargetKey()
         .InsertWhenNotMatched()
         .UpdateWhenMatchedAnd((t, s) => t.recVersion != s.recVersion)
         .Merge();
    }

    private static void UpdateDocSize(CrsContext ctx) {

    }

    /// <summary>
    /// Returns the first trajectory with points for the same well and phase, preferring an active
    /// one.
    /// </summary>
    private static TrajContainer? TryFindTraj4Gtm(this TrajContainer[] allTrajs, GtmId gtmId) {
      var currPhase = allTrajs.FirstOrDefault(
      f => {
        if (f.GtmId.WellId == gtmId.WellId
            && f.GtmId.PhaseId == gtmId.PhaseId
            && f.IsActive
            && f.Points.Any()
        ) return true;
        return false;
      }
      );

      // No active match found, so any trajectory of that well and phase with points is accepted.
      if (currPhase.Id == Guid.Empty) {
        currPhase = allTrajs.FirstOrDefault(
        f => {
          if (f.GtmId.WellId == gtmId.WellId
              && f.GtmId.PhaseId == gtmId.PhaseId
              && f.Points.Any()
          ) return true;
          return false;
        }
        );
      }

      if (currPhase.Id == Guid.Empty) return null;

      return currPhase;
    }
  }
}
