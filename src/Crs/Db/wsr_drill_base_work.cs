/*
 * Maps the drilling-fact tables for linq2db. A drilling work interval belongs to a drill activity
 * and a wellbore. The activity leads to a generic activity, which holds the end time, and to a
 * stage fact; from there it leads to a drill stage and then to a work stage. A wellbore leads to
 * its welltrack, whose kind tells wellbore types apart. Time-balance rows hang off a work interval
 * and an action type. Associations marked CanBeNull = false become inner joins when navigated in a
 * query, so rows without a matching parent drop out.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Работа бурения (интервал) в операции бурения: проходка и глубины по стволу.</summary>
	[Table("wsr_drill_base_work")]
	public class wsr_drill_base_work
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid uidDrillActivity { get; set; }
		[Column] public Guid uidWellbore { get; set; }
		/// <summary>
		/// All three measures may be null, and lifted arithmetic carries that through: mdFinal -
		/// mdStart gives 1350 - 1200 = 150, but null if either end is missing, both in C# and in
		/// translated SQL.
		/// </summary>
		[Column] public float? penetration { get; set; }
		[Column] public double? mdStart { get; set; }
		[Column] public double? mdFinal { get; set; }

		/// <summary>
		/// This is an inner join, so an interval whose drill activity row is missing vanishes from
		/// any query that navigates here.
		/// </summary>
		[Association(ThisKey = nameof(uidDrillActivity), OtherKey = nameof(wsr_drill_activity.dbid), CanBeNull = false)]
		public wsr_drill_activity drill_activity { get; set; }

		[Association(ThisKey = nameof(uidWellbore), OtherKey = nameof(wsr_wellbore.dbid), CanBeNull = false)]
		public wsr_wellbore wellbore { get; set; }
	}

	/// <summary>Операция бурения на этапе фактического бурения.</summary>
	[Table("wsr_drill_activity")]
	public class wsr_drill_activity
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid uidActivity { get; set; }
		/// <summary>
		/// Navigating drill_stage_fact.drill_stage.stage.complex climbs from an operation to its
		/// work complex and, through it, to the well phase.
		/// </summary>
		[Column] public Guid uidDrillStageFact { get; set; }

		[Association(ThisKey = nameof(uidActivity), OtherKey = nameof(wsr_activity.dbid), CanBeNull = false)]
		public wsr_activity activity { get; set; }

		[Association(ThisKey = nameof(uidDrillStageFact), OtherKey = nameof(wsr_drill_stage_fact.dbid), CanBeNull = false)]
		public wsr_drill_stage_fact drill_stage_fact { get; set; }
	}

	/// <summary>Операция: время окончания (null - не завершена).</summary>
	[Table("wsr_activity")]
	public class wsr_activity
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public DateTime? timeEnd { get; set; }
	}

	/// <summary>Факт этапа бурения.</summary>
	[Table("wsr_drill_stage_fact")]
	public class wsr_drill_stage_fact
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid uidDrillStage { get; set; }

		[Association(ThisKey = nameof(uidDrillStage), OtherKey = nameof(wsr_drill_stage.dbid), CanBeNull = false)]
		public wsr_drill_stage drill_stage { get; set; }
	}

	/// <summary>Этап бурения ствола.</summary>
	[Table("wsr_drill_stage")]
	public class wsr_drill_stage
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid uidStage { get; set; }
		/// <summary>
		/// Both this column and wsr_wellbore.uidWelltrack hold a welltrack key, but no association
		/// is declared, so linking a stage to its wellbore needs an explicit join on this column.
		/// </summary>
		[Column] public Guid uidWelltrack { get; set; }

		[Association(ThisKey = nameof(uidStage), OtherKey = nameof(wsr_stage.dbid), CanBeNull = false)]
		public wsr_stage stage { get; set; }
	}

	/// <summary>Ствол скважины; uidLiquidationReason - причина ликвидации (null - не ликвидирован).</summary>
	[Table("wsr_wellbore")]
	public class wsr_wellbore
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid uidWelltrack { get; set; }
		[Column] public Guid? uidLiquidationReason { get; set; }
		/// <summary>Скважина ствола.</summary>
		[Column] public Guid uidWell { get; set; }

		[Association(ThisKey = nameof(uidWelltrack), OtherKey = nameof(wsr_welltrack.dbid), CanBeNull = false)]
		public wsr_welltrack welltrack { get; set; }
	}

	/// <summary>Траектория ствола; uidKind - вид ствола (REF_wellbore_kind).</summary>
	[Table("wsr_welltrack")]
	public class wsr_welltrack
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		/// <summary>
		/// A wellbore's kind is reached only through wellbore.welltrack.uidKind; the wellbore row
		/// itself carries no kind.
		/// </summary>
		[Column] public Guid uidKind { get; set; }
	}

	/// <summary>Баланс времени работы бурения по видам операций.</summary>
	[Table("wsr_drill_time_balance")]
	public class wsr_drill_time_balance
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		/// <summary>
		/// Grouping these rows by action_specific under one drill_base_work gives that interval's
		/// time split by operation type.
		/// </summary>
		[Column] public Guid uidDrillBaseWork { get; set; }
		[Column] public Guid uidActionSpecific { get; set; }

		[Association(ThisKey = nameof(uidDrillBaseWork), OtherKey = nameof(wsr_drill_base_work.dbid), CanBeNull = false)]
		public wsr_drill_base_work drill_base_work { get; set; }

		[Association(ThisKey = nameof(uidActionSpecific), OtherKey = nameof(REF_action_specific.dbid), CanBeNull = false)]
		public REF_action_specific action_specific { get; set; }
	}

	/// <summary>Точка инклинометрии: азимут и зенитный угол на глубине по стволу.</summary>
	[Table("wsr_trajectory_point")]
	public class wsr_trajectory_point
	{
		/// <summary>
		/// No column here ties a point to a wellbore, and every value is nullable, so readers must
		/// skip points lacking depth or angles.
		/// </summary>
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public double? azimuth { get; set; }
		[Column] public double? zenith { get; set; }
		[Column] public double? depth { get; set; }
	}
}
