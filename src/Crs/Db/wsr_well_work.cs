/*
 * Maps a well work and its phase. A work points to its well and, optionally, to an operator. It
 * shares its dbid with the wsr_well_phase row, which holds the drill type, an optional schema and
 * an optional well category.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Работа на скважине (ГТМ): бурение, ЗБС, углубление.</summary>
	[Table("wsr_well_work")]
	public class wsr_well_work
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid uidWell { get; set; }
		[Column] public Guid? uidOperator { get; set; }

		[Association(ThisKey = nameof(uidWell), OtherKey = nameof(REF_well.dbid), CanBeNull = false)]
		public REF_well well { get; set; }

		[Association(ThisKey = nameof(uidOperator), OtherKey = nameof(REF_operator.dbid))]
		public REF_operator @operator { get; set; }

		/// <summary>
		/// The work and its phase share one key, dbid to dbid, so they are one-to-one; the inner
		/// join drops works that lack a phase row.
		/// </summary>
		[Association(ThisKey = nameof(dbid), OtherKey = nameof(wsr_well_phase.dbid), CanBeNull = false)]
		public wsr_well_phase well_phase { get; set; }
	}

	/// <summary>Фаза работы: вид бурения (REF_drill_type).</summary>
	[Table("wsr_well_phase")]
	public class wsr_well_phase
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid uidType { get; set; }
		[Column] public Guid? uidDrillSchema { get; set; }
		[Column] public Guid? uidWellCategory { get; set; }

		/// <summary>
		/// Both this link and well_category are left joins, so a phase with no schema still
		/// appears, with drill_schema set to null.
		/// </summary>
		[Association(ThisKey = nameof(uidDrillSchema), OtherKey = nameof(wsr_drill_schema.dbid))]
		public wsr_drill_schema drill_schema { get; set; }

		[Association(ThisKey = nameof(uidWellCategory), OtherKey = nameof(CRS_ref_well_category.dbid))]
		public CRS_ref_well_category well_category { get; set; }
	}
}
