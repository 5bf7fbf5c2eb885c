/*
 * Fixed uidStageKind ids for four casing stages that code picks by name; a stage whose kind is any
 * other id matches none of them.
 */
using System;

namespace Crs.Db.Integration.Smb
{
	/// <summary>Виды этапов (колонн) скважины СМБ (CRS_smb_well_stage.uidStageKind).</summary>
	public static class ref_stage_kind
	{
		public static readonly Guid StageNapravlenie = new Guid("2C3D4E5F-6A7B-4C8D-9E0F-000000000001");
		public static readonly Guid StageConductor = new Guid("2C3D4E5F-6A7B-4C8D-9E0F-000000000002");
		public static readonly Guid StageExploatation = new Guid("2C3D4E5F-6A7B-4C8D-9E0F-000000000003");
		public static readonly Guid StageHvostovik = new Guid("2C3D4E5F-6A7B-4C8D-9E0F-000000000004");
	}
}
