/*
 * Adds CrsContext query roots for OIS wells and wellbores, daily penetration per work, and the
 * wsr_ tables for base work, wellbores, time balance, BHA components, rig positions, pumps,
 * cleaning components, BIT and BHM tools and mud fluid.
 */
using LinqToDB;

namespace Crs.Db
{
	public partial class CrsContext
	{
		public ITable<CRS_ois_well> CRS_ois_well => this.GetTable<CRS_ois_well>();
		public ITable<CRS_ois_wellbore> CRS_ois_wellbore => this.GetTable<CRS_ois_wellbore>();
		/// <summary>
		/// Rows carry year, month, day, uidSmbGtm, penetration and drillReason; PublicReader counts
		/// penetration only where drillReason is Guid.Empty and reports 0 otherwise.
		/// </summary>
		public ITable<CRS_smb_well_penetration> CRS_smb_well_penetration => this.GetTable<CRS_smb_well_penetration>();
		public ITable<wsr_drill_base_work> wsr_drill_base_work => this.GetTable<wsr_drill_base_work>();
		public ITable<wsr_wellbore> wsr_wellbore => this.GetTable<wsr_wellbore>();
		public ITable<wsr_drill_time_balance> wsr_drill_time_balance => this.GetTable<wsr_drill_time_balance>();
		public ITable<wsr_bha_component> wsr_bha_component => this.GetTable<wsr_bha_component>();
		public ITable<wsr_rig_position> wsr_rig_position => this.GetTable<wsr_rig_position>();
		public ITable<wsr_drill_pump> wsr_drill_pump => this.GetTable<wsr_drill_pump>();
		public ITable<wsr_cleaning_component> wsr_cleaning_component => this.GetTable<wsr_cleaning_component>();
		public ITable<wsr_drill_tool_BIT> wsr_drill_tool_BIT => this.GetTable<wsr_drill_tool_BIT>();
		public ITable<wsr_drill_tool_BHM> wsr_drill_tool_BHM => this.GetTable<wsr_drill_tool_BHM>();
		public ITable<wsr_mud_fluid> wsr_mud_fluid => this.GetTable<wsr_mud_fluid>();
	}
}
