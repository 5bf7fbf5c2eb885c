/*
 * Holds seven fixed Guids for the levels of the company structure, running from company through
 * division, sector and the two field levels to a well cluster and a single well.
 */
using System;

namespace Crs.Db
{
	/// <summary>Типы объектов структуры компании (ReportData.ObjectsType).</summary>
	public static class v_company_structure
	{
		/// <summary>
		/// The OBJECTS_TYPE argument of the crs queue and build commands is parsed as a Guid into
		/// the field these ids classify.
		/// </summary>
		public static readonly Guid company = new Guid("0A6E7C40-5B1F-4E3A-8C11-000000000001");
		public static readonly Guid Division = new Guid("0A6E7C40-5B1F-4E3A-8C11-000000000002");
		public static readonly Guid Sector = new Guid("0A6E7C40-5B1F-4E3A-8C11-000000000003");
		public static readonly Guid Field = new Guid("0A6E7C40-5B1F-4E3A-8C11-000000000004");
		public static readonly Guid OilField = new Guid("0A6E7C40-5B1F-4E3A-8C11-000000000005");
		public static readonly Guid well_cluster = new Guid("0A6E7C40-5B1F-4E3A-8C11-000000000006");
		public static readonly Guid well = new Guid("0A6E7C40-5B1F-4E3A-8C11-000000000007");
	}
}
