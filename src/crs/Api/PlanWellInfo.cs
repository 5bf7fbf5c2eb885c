using System;

namespace crs.Api
{
	/// <summary>Плановая скважина и ее работы.</summary>
	public class PlanWellInfo : WellInfo
	{
		public class PlanWork
		{
			public DateTime BeginDate { get; set; }
			public DateTime EndDate { get; set; }
			/// <summary>Вид работы (справочник работ).</summary>
			public Guid? RefWorkId { get; set; }
			public string WorkName { get; set; }
			/// <summary>Расстояние передвижки, м.</summary>
			public double? Movement { get; set; }
			public string ContractorName { get; set; }
			public string BrigadeName { get; set; }
			public string RigName { get; set; }
		}

		/// <summary>Плановая задержка работ: причина и объем отбора керна.</summary>
		public class PlanDelay
		{
			public Guid ReasonRefId { get; set; }
			public double CountCoring { get; set; }
		}

		public Guid PlanId { get; set; }
		public int PlanYear { get; set; }
		public Guid DrillWellId { get; set; }
		public Guid SmbClusterId { get; set; }
		public Guid? ActualSmbLocalityId { get; set; }
		/// <summary>Фактический ГТМ СМБ, когда скважина пробурена.</summary>
		public Guid? ActualSmbWellId { get; set; }

		/// <summary>Вид и категория скважины по справочникам плана.</summary>
		public Guid? DpWellKind { get; set; }
		public Guid? DpWellCategory { get; set; }
		public bool DpIsGasWell { get; set; }
		public double? DpDepth { get; set; }
		public string DrillBrigade { get; set; }
		public string DrillRig { get; set; }
		public int? IdGeoTarget { get; set; }
		/// <summary>Диаметр эксплуатационной колонны, м.</summary>
		public double? ДиамЭксплКолонны { get; set; }
		public DateTime? VmrBegin { get; set; }
		/// <summary>Фаза скважины (wsr_well_phase) и начало монтажа буровой установки.</summary>
		public Guid? WelSpPhaseId { get; set; }
		public DateTime? RigUpActual { get; set; }
		/// <summary>Автономное энергоснабжение.</summary>
		public bool? AutonomyOnPower { get; set; }
		/// <summary>Глубина отбора керна: плановая и фактическая, м.</summary>
		public double PlnCorGlub { get; set; }
		public double ActCorGlub { get; set; }

		public PlanWork[] Works { get; set; } = new PlanWork[0];
		public PlanDelay[] Delays { get; set; } = new PlanDelay[0];
		/// <summary>Скважина удалена из плана (1).</summary>
		public int IsDeleted { get; set; }
	}
}
