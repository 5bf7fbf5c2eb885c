/*
 * Adds CrsContext query roots for the daily per-wellbore work records and the drill rig reference.
 */
using LinqToDB;

namespace Crs.Db
{
	public partial class CrsContext
	{
		public ITable<CRS_well_stat_by_set> CRS_well_stat_by_set => this.GetTable<CRS_well_stat_by_set>();
		public ITable<REF_drill_rig> REF_drill_rig => this.GetTable<REF_drill_rig>();
	}
}
