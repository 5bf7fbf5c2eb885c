// Stand-in for DrillProject.Data.Reference (DrillProject libraries, not served): the ids of the
// works and delay reasons that the plan schedules name, and a signer's position.
using System;

namespace DrillProject.Data.Reference
{
	/// <summary>Works of a well's construction (ids of CRS_ref_work).</summary>
	public static class RefWork
	{
		public static readonly Guid Мобилизация = new Guid("7A3C1E00-0000-4000-8000-000000000001");
		public static readonly Guid СтроительствоДорог = new Guid("7A3C1E00-0000-4000-8000-000000000002");
		public static readonly Guid Монтаж = new Guid("7A3C1E00-0000-4000-8000-000000000003");
		public static readonly Guid Передвижка = new Guid("7A3C1E00-0000-4000-8000-000000000004");
		public static readonly Guid Стаскивание = new Guid("7A3C1E00-0000-4000-8000-000000000005");
		public static readonly Guid Бурение = new Guid("7A3C1E00-0000-4000-8000-000000000006");
		public static readonly Guid Демонтаж = new Guid("7A3C1E00-0000-4000-8000-000000000007");
		public static readonly Guid Демобилизация = new Guid("7A3C1E00-0000-4000-8000-000000000008");
		public static readonly Guid Освоение = new Guid("7A3C1E00-0000-4000-8000-000000000009");
		public static readonly Guid Обустройство = new Guid("7A3C1E00-0000-4000-8000-00000000000A");
		public static readonly Guid ВНР = new Guid("7A3C1E00-0000-4000-8000-00000000000B");
		public static readonly Guid ВводЭксплуатацию = new Guid("7A3C1E00-0000-4000-8000-00000000000C");
		public static readonly Guid КонсервацияСкважины = new Guid("7A3C1E00-0000-4000-8000-00000000000D");
		public static readonly Guid ЛиквидацияСкважины = new Guid("7A3C1E00-0000-4000-8000-00000000000E");

		/// <summary>The works of the drilling rig.</summary>
		public static readonly Guid[] RigWorks = { Мобилизация, Монтаж, Передвижка, Стаскивание, Бурение, Демонтаж, Демобилизация };

		/// <summary>The rig's works and the well's start-up after them.</summary>
		public static readonly Guid[] DrillingWorks = { Мобилизация, Монтаж, Передвижка, Стаскивание, Бурение, Демонтаж, Демобилизация, ВводЭксплуатацию };
	}

	/// <summary>Reasons of planned delays (CRS_drill_plan_delay.uidReason).</summary>
	public static class RefDelayReason
	{
		public static readonly Guid ОтборКерна = new Guid("7A3C1E01-0000-4000-8000-000000000001");
	}

	/// <summary>A signer's position (CRS_ref_position).</summary>
	public class RefPosition
	{
		public Guid Id { get; set; }
		public string Name { get; set; }
	}
}
