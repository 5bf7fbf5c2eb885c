/*
 * Gathers fixed ids that code names for equipment classes, wellbore kinds, liquidation reasons,
 * rig position kinds and rational actions, along with the mapped REF_action_specific table, which
 * carries one named id of its own.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Классы оборудования, которые код называет по имени.</summary>
	public static class REF_equipment_class
	{
		/// <summary>
		/// ДОЛОТО and БУРИЛЬНАЯ_ГОЛОВКА are distinct ids, so a test for one class does not cover
		/// the other; the same holds for the two drive classes below.
		/// </summary>
		public static readonly Guid ДОЛОТО = new Guid("6C1D2E30-7A4B-4C5D-9E0F-000000000001");
		public static readonly Guid БУРИЛЬНАЯ_ГОЛОВКА = new Guid("6C1D2E30-7A4B-4C5D-9E0F-000000000002");
		public static readonly Guid ЗАБОЙНЫЙ_ДВИГАТЕЛЬ = new Guid("6C1D2E30-7A4B-4C5D-9E0F-000000000003");
		public static readonly Guid РОТОРНАЯ_УПРАВЛЯЕМАЯ_СИСТЕМА = new Guid("6C1D2E30-7A4B-4C5D-9E0F-000000000004");
	}

	/// <summary>Виды стволов.</summary>
	public static class REF_wellbore_kind
	{
		public static readonly Guid ПИЛОТНЫЙ = new Guid("6C1D2E30-7A4B-4C5D-9E0F-000000000011");
		public static readonly Guid БОКОВОЙ = new Guid("6C1D2E30-7A4B-4C5D-9E0F-000000000012");
	}

	/// <summary>Причины ликвидации стволов.</summary>
	public static class REF_liquidation_reason
	{
		public static readonly Guid ПО_ГЕОЛОГИЧЕСКИМ_ПРИЧИНАМ = new Guid("6C1D2E30-7A4B-4C5D-9E0F-000000000021");
		public static readonly Guid ПО_ТЕХНОЛОГИЧЕСКИМ_ПРИЧИНАМ = new Guid("6C1D2E30-7A4B-4C5D-9E0F-000000000022");
	}

	/// <summary>Виды положения буровой установки.</summary>
	public static class REF_rig_position_kind
	{
		public static readonly Guid МОНТАЖ_БУ = new Guid("6C1D2E30-7A4B-4C5D-9E0F-000000000031");
	}

	/// <summary>Рациональные действия (виды работ).</summary>
	public static class ref_rational_action
	{
		public static readonly Guid Бурение_ЗБС = new Guid("6C1D2E30-7A4B-4C5D-9E0F-000000000041");
	}

	/// <summary>Вид операции: действие и его уточнение.</summary>
	[Table("REF_action_specific")]
	public class REF_action_specific
	{
		/// <summary>
		/// Being static, this field is not mapped as a column; it only names one dbid value of this
		/// table.
		/// </summary>
		public static readonly Guid МЕХ_БУРЕНИЕ_СВП = new Guid("6C1D2E30-7A4B-4C5D-9E0F-000000000051");

		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid uidAction { get; set; }
		/// <summary>
		/// uidDetail is optional, so an action may appear with no refinement.
		/// </summary>
		[Column] public Guid? uidDetail { get; set; }
	}
}
