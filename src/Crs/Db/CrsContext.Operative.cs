/*
 * Adds a CrsContext query root for the CRS_ref_well table.
 */
using LinqToDB;

namespace Crs.Db
{
	public partial class CrsContext
	{
		public ITable<CRS_ref_well> CRS_ref_well => this.GetTable<CRS_ref_well>();
	}
}
