using System.Security.Principal;
using crs.Api;

namespace crs.Helpers
{
	public static partial class CrsPlanHelperEx
	{
		/// <summary>Планы бурения, доступные пользователю (пользователю ДО - планы его организации), без параметров.</summary>
		public static DrillPlanItem[] GetDrillPlans(IIdentity identity)
		{
			using (var ctx = CrsDataHelper.CreateWellsiteContext())
				return GetDrillPlans(ctx, identity);
		}
	}
}
