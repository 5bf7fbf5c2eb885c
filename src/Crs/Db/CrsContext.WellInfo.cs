/*
 * Adds CrsContext query roots for lost-time reasons and for drill plan wells, works, delays and
 * well costs.
 */
using LinqToDB;

namespace Crs.Db
{
	public partial class CrsContext
	{
		/// <summary>
		/// Reasons form a tree through uidParent; the root reasons have fixed ids in
		/// Integration.Smb.ref_losttime_reason.
		/// </summary>
		public ITable<REF_losttime_reason> REF_losttime_reason => this.GetTable<REF_losttime_reason>();
		public ITable<CRS_drill_plan_well> CRS_drill_plan_well => this.GetTable<CRS_drill_plan_well>();
		public ITable<CRS_drill_plan_work> CRS_drill_plan_work => this.GetTable<CRS_drill_plan_work>();
		public ITable<CRS_drill_plan_delay> CRS_drill_plan_delay => this.GetTable<CRS_drill_plan_delay>();
		public ITable<CRS_drill_plan_well_cost> CRS_drill_plan_well_cost => this.GetTable<CRS_drill_plan_well_cost>();
	}
}
