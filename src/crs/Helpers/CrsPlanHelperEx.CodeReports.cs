/*
 * Lists the drill plans a user may see, without parameter values. Each plan carries its
 * subsidiary's short name and a display name joined from plan type name, year and that short name.
 */
using System.Linq;
using System.Security.Principal;
using Crs.Db;
using crs.Api;
using crs.DrillPlan;

namespace crs.Helpers
{
	public static partial class CrsPlanHelperEx
	{
		/// <summary>Планы бурения (без параметров), доступные пользователю: пользователь ДО видит только планы своей организации.</summary>
		public static DrillPlanItem[] GetDrillPlans(CrsContext ctx, IIdentity identity)
		{
			var acl = DomainQueryHelper.GetUserAcl(ctx, identity, true);
			var plans = ctx.CRS_drill_plan.AsQueryable();
			// A null ACL gives an empty array.
			if (acl == null)
				return new DrillPlanItem[0];
			if (acl.CompanyId != null)
				plans = plans.Where(f => f.uidDzo == acl.CompanyId.Value);
			// The left join keeps plans without a company row; their short name is null, and the
			// display name then has no company part.
			return (from p in plans
					from c in ctx.REF_company.Where(c => c.dbid == p.uidDzo).DefaultIfEmpty()
					select new { p, dzoShortName = c.abbrName ?? c.name })
				.ToArray()
				.Select(f => new DrillPlanItem
				{
					PlanId = f.p.dbid,
					PlanYear = f.p.planYear,
					DzoShortName = f.dzoShortName,
					PlanDzoId = f.p.uidDzo.ToString(),
					PlanDrillType = (DrillTypeEnum) f.p.drillType,
					PlanTypeName = f.p.planTypeName,
					PlanTypeId = (DrillPlanType) f.p.planType,
					PlanStatus = (DrillPlanStatus) f.p.planStatus,
					PlanName = f.p.planTypeName + " " + f.p.planYear + " " + f.dzoShortName,
					Kind = (DrillPlanKind) f.p.planKind,
					HeadApprovalDate = f.p.headApprovalDate,
				})
				.ToArray();
		}
	}
}
