/*
 * Maps equipment and where it works. Each equipment row has a class and a brand name. An
 * equipment-work row places it on a well phase. Bottom-hole-assembly components and rig components
 * each point to an equipment work. Bits and motors hang off assembly elements, while pumps and
 * mud-cleaning units hang off rig components. Rig positions and work fluids belong to a work
 * complex, and mud fluids to a work fluid. Every association in this file is declared CanBeNull =
 * false, so navigation is an inner join and drops rows whose parent is missing.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Оборудование (uidClass - класс, REF_equipment_class).</summary>
	[Table("wsr_equipment")]
	public class wsr_equipment
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		/// <summary>
		/// ref_equipment_class names six values of this column, for example equipment_shaker and
		/// equipment_bottomhole_motor.
		/// </summary>
		[Column] public Guid uidClass { get; set; }
		/// <summary>Марка оборудования.</summary>
		[Column] public string name { get; set; }
	}

	/// <summary>Работа оборудования на фазе скважины.</summary>
	[Table("wsr_equipment_work")]
	public class wsr_equipment_work
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		/// <summary>
		/// No association is declared for the well phase, so filtering by phase or complex needs an
		/// explicit join on this column.
		/// </summary>
		[Column] public Guid uidWellPhase { get; set; }
		[Column] public Guid uidEquipment { get; set; }

		[Association(ThisKey = nameof(uidEquipment), OtherKey = nameof(wsr_equipment.dbid), CanBeNull = false)]
		public wsr_equipment equipment { get; set; }
	}

	/// <summary>Элемент компоновки низа бурильной колонны (КНБК).</summary>
	[Table("wsr_bha_component")]
	public class wsr_bha_component
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid uidEquipmentWork { get; set; }

		/// <summary>
		/// A bit's class takes four hops: bha_element, then bha_component, then equipment_work,
		/// then equipment.uidClass.
		/// </summary>
		[Association(ThisKey = nameof(uidEquipmentWork), OtherKey = nameof(wsr_equipment_work.dbid), CanBeNull = false)]
		public wsr_equipment_work equipment_work { get; set; }
	}

	/// <summary>Позиция КНБК.</summary>
	[Table("wsr_bha_element")]
	public class wsr_bha_element
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid uidBhaComponent { get; set; }

		[Association(ThisKey = nameof(uidBhaComponent), OtherKey = nameof(wsr_bha_component.dbid), CanBeNull = false)]
		public wsr_bha_component bha_component { get; set; }
	}

	/// <summary>Долото в КНБК.</summary>
	[Table("wsr_drill_tool_BIT")]
	public class wsr_drill_tool_BIT
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid uidBhaElement { get; set; }

		/// <summary>
		/// Comparing bha_element.bha_component.equipment_work.equipment.uidClass against
		/// ref_equipment_class values tells which class an assembly position holds.
		/// </summary>
		[Association(ThisKey = nameof(uidBhaElement), OtherKey = nameof(wsr_bha_element.dbid), CanBeNull = false)]
		public wsr_bha_element bha_element { get; set; }
	}

	/// <summary>Забойный двигатель в КНБК.</summary>
	[Table("wsr_drill_tool_BHM")]
	public class wsr_drill_tool_BHM
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid uidBhaElement { get; set; }

		/// <summary>
		/// Motor rows have the same chain as bits, so an element can be found as a motor only if a
		/// row exists here for it.
		/// </summary>
		[Association(ThisKey = nameof(uidBhaElement), OtherKey = nameof(wsr_bha_element.dbid), CanBeNull = false)]
		public wsr_bha_element bha_element { get; set; }
	}

	/// <summary>Оборудование буровой установки.</summary>
	[Table("wsr_rig_component")]
	public class wsr_rig_component
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid uidEquipmentWork { get; set; }

		[Association(ThisKey = nameof(uidEquipmentWork), OtherKey = nameof(wsr_equipment_work.dbid), CanBeNull = false)]
		public wsr_equipment_work equipment_work { get; set; }
	}

	/// <summary>Буровой насос.</summary>
	[Table("wsr_drill_pump")]
	public class wsr_drill_pump
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid uidRigComponent { get; set; }

		/// <summary>
		/// A pump's brand is reached as rig_component.equipment_work.equipment.name.
		/// </summary>
		[Association(ThisKey = nameof(uidRigComponent), OtherKey = nameof(wsr_rig_component.dbid), CanBeNull = false)]
		public wsr_rig_component rig_component { get; set; }
	}

	/// <summary>Оборудование очистки бурового раствора.</summary>
	[Table("wsr_cleaning_component")]
	public class wsr_cleaning_component
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid uidRigComponent { get; set; }

		/// <summary>
		/// Shakers, centrifuges and cyclone separators can be told apart only by the class of the
		/// equipment behind rig_component.equipment_work.
		/// </summary>
		[Association(ThisKey = nameof(uidRigComponent), OtherKey = nameof(wsr_rig_component.dbid), CanBeNull = false)]
		public wsr_rig_component rig_component { get; set; }
	}

	/// <summary>Положение буровой установки на комплексе работ (uidKind - REF_rig_position_kind).</summary>
	[Table("wsr_rig_position")]
	public class wsr_rig_position
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid uidKind { get; set; }
		[Column] public Guid uidComplex { get; set; }

		/// <summary>
		/// A rig position reaches its well phase only through complex.uidWellPhase.
		/// </summary>
		[Association(ThisKey = nameof(uidComplex), OtherKey = nameof(wsr_complex.dbid), CanBeNull = false)]
		public wsr_complex complex { get; set; }
	}

	/// <summary>Рабочая жидкость комплекса работ.</summary>
	[Table("wsr_work_fluid")]
	public class wsr_work_fluid
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid uidComplex { get; set; }

		[Association(ThisKey = nameof(uidComplex), OtherKey = nameof(wsr_complex.dbid), CanBeNull = false)]
		public wsr_complex complex { get; set; }
	}

	/// <summary>Буровой раствор (uidKind - вид раствора).</summary>
	[Table("wsr_mud_fluid")]
	public class wsr_mud_fluid
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid uidWorkFluid { get; set; }
		/// <summary>
		/// A nullable kind means mud rows without a kind still join to their work fluid and
		/// complex.
		/// </summary>
		[Column] public Guid? uidKind { get; set; }

		[Association(ThisKey = nameof(uidWorkFluid), OtherKey = nameof(wsr_work_fluid.dbid), CanBeNull = false)]
		public wsr_work_fluid work_fluid { get; set; }
	}
}
