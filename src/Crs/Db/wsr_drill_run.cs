/*
 * Maps drilling runs and the drill schema. Each run is numbered within a work complex and has an
 * optional time span. A drill-run row gives the depth interval drilled on its run, and a drill
 * schema optionally points to a well kind. The run-to-complex and drill-run-to-run links are inner
 * joins.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Рейс (спуск инструмента) на комплексе работ.</summary>
	[Table("wsr_run")]
	public class wsr_run
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid uidComplex { get; set; }
		[Column] public int num { get; set; }
		[Column] public DateTime? timeBegin { get; set; }
		[Column] public DateTime? timeEnd { get; set; }

		[Association(ThisKey = nameof(uidComplex), OtherKey = nameof(wsr_complex.dbid), CanBeNull = false)]
		public wsr_complex complex { get; set; }
	}

	/// <summary>Бурение в рейсе: интервал (mdTop - mdBottom).</summary>
	[Table("wsr_drill_run")]
	public class wsr_drill_run
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid uidRun { get; set; }
		/// <summary>
		/// Either depth may be null; an interval length such as mdBottom - mdTop = 2100 - 1800 =
		/// 300 is then null as well.
		/// </summary>
		[Column] public double? mdTop { get; set; }
		[Column] public double? mdBottom { get; set; }

		[Association(ThisKey = nameof(uidRun), OtherKey = nameof(wsr_run.dbid), CanBeNull = false)]
		public wsr_run run { get; set; }
	}

	/// <summary>Схема бурения фазы: вид скважины.</summary>
	[Table("wsr_drill_schema")]
	public class wsr_drill_schema
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid? uidWellKind { get; set; }

		/// <summary>
		/// Without CanBeNull = false this is a left join, so well_kind is null when uidWellKind is
		/// null or has no match.
		/// </summary>
		[Association(ThisKey = nameof(uidWellKind), OtherKey = nameof(CRS_ref_well_kind.dbid))]
		public CRS_ref_well_kind well_kind { get; set; }
	}
}
