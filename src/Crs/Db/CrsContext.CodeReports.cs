/*
 * Adds the tables used by code reports to CrsContext; each property wraps GetTable, which builds a
 * query root and reads nothing until the query is enumerated.
 */
using LinqToDB;

namespace Crs.Db
{
	public partial class CrsContext
	{
		public ITable<CRS_smb_well_contractor> CRS_smb_well_contractor => this.GetTable<CRS_smb_well_contractor>();
		public ITable<REF_company_line> REF_company_line => this.GetTable<REF_company_line>();
		public ITable<REF_v_drill_rig> REF_v_drill_rig => this.GetTable<REF_v_drill_rig>();
		public ITable<CRS_rd_doc> CRS_rd_doc => this.GetTable<CRS_rd_doc>();
		public ITable<TblSapCalculationSetItems> TblSapCalculationSetItems => this.GetTable<TblSapCalculationSetItems>();
	}
}
