/*
 * Adds a CrsContext query root for the monthly per-company summary values.
 */
using LinqToDB;

namespace Crs.Db
{
	public partial class CrsContext
	{
		public ITable<CRS_summary_data> CRS_summary_data => this.GetTable<CRS_summary_data>();
	}
}
