using System;
using System.Collections.Generic;
using System.Linq;

namespace crs.Api
{
	/// <summary>
	/// Факты одной работы на скважине (ГТМ): сроки, глубины, затраты, помесячный баланс времени с
	/// проходкой и НПВ. Для плановой скважины (PlanWellInfo) - ее плановые значения.
	/// </summary>
	public class WellInfo
	{
		/// <summary>
		/// Баланс времени скважины за месяц по категории времени: длительность (с), из нее время
		/// бурения и время освоения (с), и проходка (м), сделанная в это время.
		/// </summary>
		public class MonthStatItem
		{
			public Guid SmbDzo { get; set; }
			public int Year { get; set; }
			public int Month { get; set; }
			/// <summary>Первое число месяца.</summary>
			public DateTime Date => new DateTime(Year, Month, 1);
			/// <summary>Категория времени (WellOperationCategoryEnum).</summary>
			public int WellOperationCategoryId { get; set; }
			public long Duration { get; set; }
			public long DrillingDuration { get; set; }
			public long ExplorationDuration { get; set; }
			/// <summary>Проходка записи; эффективная ли она - WellInfoCalculator.IsEffectivePenetration.</summary>
			public double Penetration { get; set; }
			/// <summary>Вся проходка записи, эффективная или нет.</summary>
			public double TotalPenetration => Penetration;
		}

		/// <summary>НПВ скважины (часть инцидента в пределах одного месяца): начало, длительность (с), причина, виновник.</summary>
		public class NpvBalanceItem
		{
			public Guid SmbDzo { get; set; }
			public int Year { get; set; }
			public int Month { get; set; }
			public DateTime Date { get; set; }
			public Guid LostTimeReasonId { get; set; }
			public Guid? CauserCompanyId { get; set; }
			public Guid? CauserCompanyLineId { get; set; }
			public bool IsIncident { get; set; }
			public long Duration { get; set; }
		}

		public Guid SmbGtmId { get; set; }
		public Guid SmbDzoId { get; set; }
		public string DzoShortName { get; set; }
		public Guid SmbLocalityId { get; set; }
		public string LocalityName { get; set; }
		public string ClusterName { get; set; }
		public string WellName { get; set; }

		public DrillTypeEnum DrillType { get; set; }
		public Dn7WellTypeEnum Dn7WellType { get; set; }
		public int? Dn7Code { get; set; }
		public WellCategoryEnum WellCategory { get; set; }
		public bool IsGasWell { get; set; }

		public DateTime? DrillBegin { get; set; }
		public DateTime? DrillEnd { get; set; }
		public DateTime? ExplorationBegin { get; set; }
		public DateTime? ExplorationEnd { get; set; }
		public DateTime? VmrEnd { get; set; }
		public DateTime? VnrBegin { get; set; }
		public DateTime? VnrEnd { get; set; }
		public DateTime? ExploitationBegin { get; set; }
		public DateTime? DataVvodaVOsnovnyeFondy { get; set; }

		public double? MeasuredDepth { get; set; }
		/// <summary>Вся проходка скважины по балансу времени, м.</summary>
		public double Penetration => MonthStats.Sum(f => f.TotalPenetration);
		public double? OffsetActual { get; set; }
		public int PilotCount { get; set; }
		public int GrpCount { get; set; }

		public Guid? DrillCompanyId { get; set; }
		public string DrillCompanyName { get; set; }

		/// <summary>Затраты по комплексам услуг Бурение, Освоение и ВМР, руб.</summary>
		public double DrillingCost { get; set; }
		public double ExplorationCost { get; set; }
		public double VmrCost { get; set; }

		/// <summary>Помесячный баланс времени (заполняет запрос, создающий объект).</summary>
		public MonthStatItem[] MonthStats { get; set; } = new MonthStatItem[0];

		/// <summary>НПВ по месяцам (заполняет запрос, создающий объект).</summary>
		public NpvBalanceItem[] NpvItems { get; set; } = new NpvBalanceItem[0];

		/// <summary>Баланс времени за все месяцы.</summary>
		public MonthStatItem[] MonthData()
		{
			return MonthStats;
		}

		/// <summary>Баланс времени месяцев, пересекающих период [from, toExclusive).</summary>
		public MonthStatItem[] MonthData(DateTime from, DateTime toExclusive)
		{
			return MonthStats.Where(f => f.Date < toExclusive && f.Date.AddMonths(1) > from).ToArray();
		}

		/// <summary>Все НПВ скважины.</summary>
		public NpvBalanceItem[] GetNpvItems()
		{
			return NpvItems;
		}

		/// <summary>НПВ в пределах периода [from, toExclusive): части НПВ, выходящие за период, обрезаются.</summary>
		public NpvBalanceItem[] GetNpvItems(DateTime from, DateTime toExclusive)
		{
			var result = new List<NpvBalanceItem>();
			foreach (var item in NpvItems)
			{
				var begin = item.Date;
				var end = item.Date.AddSeconds(item.Duration);
				if (begin >= from && end <= toExclusive)
					result.Add(item);
				else if (begin < toExclusive && end > from)
				{
					var clippedBegin = begin < from ? from : begin;
					var clippedEnd = end > toExclusive ? toExclusive : end;
					result.Add(new NpvBalanceItem
					{
						SmbDzo = item.SmbDzo,
						Year = clippedBegin.Year,
						Month = clippedBegin.Month,
						Date = clippedBegin,
						LostTimeReasonId = item.LostTimeReasonId,
						CauserCompanyId = item.CauserCompanyId,
						CauserCompanyLineId = item.CauserCompanyLineId,
						IsIncident = item.IsIncident,
						Duration = (long) (clippedEnd - clippedBegin).TotalSeconds,
					});
				}
			}
			return result.ToArray();
		}

		/// <summary>Все НПВ скважины (то же, что GetNpvItems()).</summary>
		public NpvBalanceItem[] OpsNpv => GetNpvItems();

		/// <summary>Баланс времени за все месяцы (то же, что MonthData()).</summary>
		public MonthStatItem[] OpsByKind => MonthData();

		/// <summary>НПВ по вине заказчика: виновник - ДО скважины.</summary>
		public NpvBalanceItem[] OpsNpvZak => NpvItems.Where(f => f.CauserCompanyId == SmbDzoId).ToArray();

		/// <summary>По замеру инклинометрии: глубина по стволу и по вертикали, м, подрядчик (ТБУ), замер, выгружать ли в Excel.</summary>
		public float Deep { get; set; }
		public float DeepTvd { get; set; }
		public Guid SmbOrgId { get; set; }
		public Guid SmbAzimuthSurveyUID { get; set; }
		public bool IsExportToExcel { get; set; }
	}
}
