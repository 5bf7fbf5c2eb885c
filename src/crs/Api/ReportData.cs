using System;
using Crs.Db;

namespace crs.Api
{
	/// <summary>Запрос отчета: форма, период, объекты и состояние построения.</summary>
	public class ReportData
	{
		/// <summary>Тип объектов "организация".</summary>
		public static readonly Guid Company = v_company_structure.company;

		public Guid Dbid { get; set; }
		public Guid ReportID { get; set; }
		public DateTime DateFrom { get; set; }
		public DateTime InclusiveDateTo { get; set; }
		public Guid ObjectsType { get; set; }
		public Guid[] Objects { get; set; }
		public bool IsReady { get; set; }
		public string ReportName { get; set; }
		/// <summary>Дополнительные параметры отчета (JSON).</summary>
		public string Args { get; set; }
		/// <summary>Адрес готового отчета во внешней системе.</summary>
		public string AbsoluteUri { get; set; }

		/// <summary>Тип объектов "план бурения" (CRS_drill_plan).</summary>
		public static readonly Guid DrillPlan = new Guid("0A6E7C40-5B1F-4E3A-8C11-000000000008");

		/// <summary>Параметры графиков плана бурения (Args отчета, JSON).</summary>
		public class DrillPlanReportArgs
		{
			public enum GroupModeEnum
			{
				/// <summary>Скважины по ДО.</summary>
				DrillingWzByDrillingWz,
				ОуСвНгдТн = DrillingWzByDrillingWz,
				/// <summary>Скважины по подрядчикам бурения.</summary>
				ByDrillCompany,
			}

			public enum GroupModeEnumSecond
			{
				/// <summary>Строки по подрядчику и бригаде.</summary>
				Подготовчаястадия,
				ByWorksNamesDesc = Подготовчаястадия,
				/// <summary>Строки по подрядчику и бригаде, колонки "Подрядчик" и "Месторождение".</summary>
				Месторождение,
				/// <summary>Строки по месторождению.</summary>
				ByLocality,
			}

			public enum VisibleWorksEnum
			{
				/// <summary>Все работы плана.</summary>
				Plan,
				Permitted = Plan,
				/// <summary>Только работы буровой установки и запуск.</summary>
				ForecastWorks,
			}

			/// <summary>План для сравнения.</summary>
			public Guid? CompareWithPlan { get; set; }
			public GroupModeEnum GroupMode { get; set; }
			public GroupModeEnumSecond GroupModeSec { get; set; }
			public VisibleWorksEnum VisibleWorks { get; set; }
			public bool WithFact { get; set; }
			public int[] Years { get; set; }
			/// <summary>Дата, по состояние на которую берутся факты.</summary>
			public DateTime? ActualizationDate { get; set; }
			/// <summary>Только скважины (ГТМ) и кусты из списков.</summary>
			public Guid[] WellParts { get; set; }
			public Guid[] Clusters { get; set; }
		}
	}
}
