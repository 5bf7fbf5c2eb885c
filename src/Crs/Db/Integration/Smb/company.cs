/*
 * Holds fixed SMB company ids that code compares against by name, and the group-wide PeldaNia id,
 * which REF_company.RootCompany reuses. A Guid cannot be a C# constant, so these are static
 * readonly fields and cannot appear in switch case labels or attribute arguments.
 */
using System;

namespace Crs.Db.Integration.Smb
{
	/// <summary>Организации СМБ, которые код называет по имени.</summary>
	public static class company
	{
		public static readonly Guid SolroniaНефть = new Guid("5B2E9A10-0C3D-4E8F-A1B2-000000000001");
		public static readonly Guid PeldaniaМуравленко = new Guid("5B2E9A10-0C3D-4E8F-A1B2-000000000002");
		public static readonly Guid PeldaniaRenvanex = new Guid("5B2E9A10-0C3D-4E8F-A1B2-000000000003");
		public static readonly Guid PeldaniaХантос = new Guid("5B2E9A10-0C3D-4E8F-A1B2-000000000004");
		public static readonly Guid PeldaniaВосток = new Guid("5B2E9A10-0C3D-4E8F-A1B2-000000000005");
		public static readonly Guid PeldaniaОренбург = new Guid("5B2E9A10-0C3D-4E8F-A1B2-000000000006");
		public static readonly Guid PeldaniaНовыйПорт = new Guid("5B2E9A10-0C3D-4E8F-A1B2-000000000007");
		/// <summary>Группа в целом.</summary>
		public static readonly Guid PeldaNia = new Guid("5B2E9A10-0C3D-4E8F-A1B2-000000000000");
	}
}
