/*
 * Adds CrsContext query roots for planning references (works, well kinds, categories, formations,
 * positions and well owners), the three UI settings tables and drill runs. As in the other partial
 * files, each property just calls GetTable, so no query reaches the database until it is
 * enumerated.
 */
using LinqToDB;

namespace Crs.Db
{
	public partial class CrsContext
	{
		public ITable<CRS_ref_work> CRS_ref_work => this.GetTable<CRS_ref_work>();
		public ITable<CRS_ref_well_kind> CRS_ref_well_kind => this.GetTable<CRS_ref_well_kind>();
		public ITable<CRS_ref_well_category> CRS_ref_well_category => this.GetTable<CRS_ref_well_category>();
		public ITable<CRS_ref_formation> CRS_ref_formation => this.GetTable<CRS_ref_formation>();
		public ITable<CRS_ref_position> CRS_ref_position => this.GetTable<CRS_ref_position>();
		public ITable<REF_v_well_owner> REF_v_well_owner => this.GetTable<REF_v_well_owner>();
		public ITable<CRS_ui_work_settings> CRS_ui_work_settings => this.GetTable<CRS_ui_work_settings>();
		public ITable<CRS_ui_graphic_params_settings> CRS_ui_graphic_params_settings => this.GetTable<CRS_ui_graphic_params_settings>();
		public ITable<CRS_ui_report_signature_settings> CRS_ui_report_signature_settings => this.GetTable<CRS_ui_report_signature_settings>();
		public ITable<wsr_drill_run> wsr_drill_run => this.GetTable<wsr_drill_run>();
	}
}
