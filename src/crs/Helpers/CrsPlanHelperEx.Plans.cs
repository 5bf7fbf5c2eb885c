using System.Linq;
using System.Security.Principal;
using Crs.Db;
using crs.Api;
using crs.DrillPlan;

namespace crs.Helpers
{
	public static partial class CrsPlanHelperEx
	{
		/// <summary>Планы бурения, доступные пользователю (пользователю ДО - планы его организации), без параметров.</summary>
		public static DrillPlanItem[] GetDrillPlans(IIdentity identity)
		{
			using (var ctx = CrsDataHelper.CreateWellsiteContext())
			{
				var acl = DomainQueryHelper.GetUserAcl(ctx, identity, true);
				if (acl == null)
					return new DrillPlanItem[0];
				var plans = ctx.CRS_drill_plan.AsQueryable();
				if (acl.CompanyId != null)
					plans = plans.Where(f => f.uidDzo == acl.CompanyId.Value);
				return (from p in plans
						from c in ctx.REF_company.Where(c => c.dbid == p.uidDzo).DefaultIfEmpty()
						select new { p, dzo = c.abbrName ?? c.name })
					.ToArray()
					.Select(f => new DrillPlanItem
					{
						PlanId = f.p.dbid,
						PlanYear = f.p.planYear,
						DzoShortName = f.dzo,
						PlanDzoId = f.p.uidDzo.ToString(),
						PlanDrillType = (DrillTypeEnum) f.p.drillType,
						PlanTypeName = f.p.planTypeName,
						PlanTypeId = (DrillPlanType) f.p.planType,
						Kind = (DrillPlanKind) f.p.planKind,
						HeadApprovalDate = f.p.headApprovalDate,
					})
					.ToArray();
			}
		}
	}
}
