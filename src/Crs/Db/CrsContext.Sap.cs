/*
 * Adds CrsContext query roots for SAP calculation sets, transactions, vendors, the SapBe and
 * sap_spp tables, and drill plans with their values and parameters.
 */
using LinqToDB;

namespace Crs.Db
{
	public partial class CrsContext
	{
		public ITable<TblSapCalculationSet> TblSapCalculationSet => this.GetTable<TblSapCalculationSet>();
		/// <summary>
		/// The property is named CRS_SapTransaction but maps TblSapTransaction, so queries reach
		/// that table under this name.
		/// </summary>
		public ITable<TblSapTransaction> CRS_SapTransaction => this.GetTable<TblSapTransaction>();
		public ITable<CRS_SapVendor> CRS_SapVendor => this.GetTable<CRS_SapVendor>();
		public ITable<CRS_SapBe> CRS_SapBe => this.GetTable<CRS_SapBe>();
		public ITable<CRS_sap_spp> CRS_sap_spp => this.GetTable<CRS_sap_spp>();
		public ITable<CRS_drill_plan> CRS_drill_plan => this.GetTable<CRS_drill_plan>();
		public ITable<CRS_drill_plan_value> CRS_drill_plan_value => this.GetTable<CRS_drill_plan_value>();
		public ITable<CRS_drill_plan_parameter> CRS_drill_plan_parameter => this.GetTable<CRS_drill_plan_parameter>();
	}
}
