/*
 * Maps lost-time incidents and their context. An incident points to a work stage, and a stage to a
 * work complex. The complex carries the well phase and its own time span. Both associations are
 * inner joins, so an incident whose stage or complex row is missing drops out.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Инцидент НПВ на этапе работы.</summary>
	[Table("wsr_losttime_incident")]
	public class wsr_losttime_incident
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid uidStage { get; set; }
		/// <summary>
		/// Both ends are nullable; a duration such as timeEnd - timeBegin = 14:00 - 10:30 = 3.5
		/// hours becomes null if either is missing.
		/// </summary>
		[Column] public DateTime? timeBegin { get; set; }
		[Column] public DateTime? timeEnd { get; set; }
		[Column] public Guid uidReason { get; set; }
		/// <summary>Организация - виновник НПВ и ее направление (линия услуг).</summary>
		[Column] public Guid? uidCauserCompany { get; set; }
		/// <summary>
		/// Either causer field can be null independently of the other.
		/// </summary>
		[Column] public Guid? uidCauserCompanyLine { get; set; }

		[Association(ThisKey = nameof(uidStage), OtherKey = nameof(wsr_stage.dbid), CanBeNull = false)]
		public wsr_stage stage { get; set; }
	}

	/// <summary>Этап работы.</summary>
	[Table("wsr_stage")]
	public class wsr_stage
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid uidComplex { get; set; }

		[Association(ThisKey = nameof(uidComplex), OtherKey = nameof(wsr_complex.dbid), CanBeNull = false)]
		public wsr_complex complex { get; set; }
	}

	/// <summary>Комплекс работ фазы скважины.</summary>
	[Table("wsr_complex")]
	public class wsr_complex
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid uidWellPhase { get; set; }
		[Column] public DateTime? timeBegin { get; set; }
		[Column] public DateTime? timeEnd { get; set; }
	}
}
