/*
 * Holds fixed ids of root lost-time reasons, the REF_losttime_reason rows with no uidParent, so
 * code can pick them out by name.
 */
using System;

namespace Crs.Db.Integration.Smb
{
	/// <summary>Корневые причины НПВ (REF_losttime_reason без родителя), которые код называет по имени.</summary>
	public static class ref_losttime_reason
	{
		public static readonly Guid Аварии = new Guid("3D4E5F60-7A8B-4C9D-8E0F-000000000001");
		public static readonly Guid Осложнения = new Guid("3D4E5F60-7A8B-4C9D-8E0F-000000000002");
		public static readonly Guid ГеологическиеОсложнения = new Guid("3D4E5F60-7A8B-4C9D-8E0F-000000000003");
		public static readonly Guid ЛиквидацияБрака = new Guid("3D4E5F60-7A8B-4C9D-8E0F-000000000004");
		/// <summary>
		/// Простои is a single root, while weather stoppages are the separate ПростоиМетео roots
		/// below; a check against Простои alone does not cover them.
		/// </summary>
		public static readonly Guid Простои = new Guid("3D4E5F60-7A8B-4C9D-8E0F-000000000005");
		public static readonly Guid Ремонты = new Guid("3D4E5F60-7A8B-4C9D-8E0F-000000000006");
		/// <summary>Простои по метеоусловиям: несколько корневых причин.</summary>
		public static readonly Guid[] ПростоиМетео =
		{
			new Guid("3D4E5F60-7A8B-4C9D-8E0F-000000000007"),
			new Guid("3D4E5F60-7A8B-4C9D-8E0F-000000000008"),
		};
	}

}
