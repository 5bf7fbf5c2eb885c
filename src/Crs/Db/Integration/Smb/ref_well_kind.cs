using System;

namespace Crs.Db.Integration.Smb
{
	/// <summary>Виды скважин (CRS_ref_well_kind), которые код называет по имени: два вида горизонтальных.</summary>
	public static class ref_well_kind
	{
		public static readonly Guid Горизонтальная = new Guid("6C1D2E30-4F5A-4B6C-8D7E-000000000001");
		public static readonly Guid горизонтальная = new Guid("6C1D2E30-4F5A-4B6C-8D7E-000000000002");
	}

	/// <summary>Виды обсадных колонн (CRS_smb_well_stage.uidCasingKind), которые код называет по имени.</summary>
	public static class ref_casing_kind
	{
		public static readonly Guid ЭКСПЛУАТАЦИОННАЯ_КОЛОННА = new Guid("6C1D2E31-4F5A-4B6C-8D7E-000000000001");
	}
}
