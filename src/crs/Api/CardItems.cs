/*
 * Card and export row types: a unit-tagged parameter, SAP costs by service set and service and by
 * well, agreements from SAP postings, NPV incidents and well documents. Display attributes give
 * each column its caption and Order.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace crs.Api
{
	/// <summary>Показатель карточки: название, единица измерения, значение.</summary>
	public class CardParameter
	{
		public string DisplayName { get; set; }
		public string Uom { get; set; }
		/// <summary>
		/// TrendValue is a non-nullable double, so a parameter created without a value holds 0.
		/// </summary>
		public double TrendValue { get; set; }
	}

	/// <summary>Затраты САП по комплексу услуг и услуге.</summary>
	public class BenchItem
	{
		[Display(Name = "Комплекс услуг", Order = 10)]
		public string SetName { get; set; }
		[Display(Name = "Услуга", Order = 11)]
		public string SubSetName { get; set; }
		[Display(Name = "Сумма, руб.", Order = 12)]
		public double Ammount { get; set; }
	}

	/// <summary>Затраты САП по скважине.</summary>
	public class BenchWellItem : BenchItem
	{
		/// <summary>
		/// Orders 0-2 come before the inherited Orders 10-12, so sorting columns by Order puts
		/// locality, cluster and well ahead of service set, service and amount.
		/// </summary>
		[Display(Name = "Месторождение", Order = 0)]
		public string LocalityName { get; set; }
		[Display(Name = "Куст", Order = 1)]
		public string ClusterName { get; set; }
		[Display(Name = "Скважина", Order = 2)]
		public string WellName { get; set; }
	}

	/// <summary>Договор по проводкам САП.</summary>
	public class CardAgreementItem
	{
		[Display(Name = "Номер договора", Order = 0)]
		public string Number { get; set; }
		[Display(Name = "Подрядчик", Order = 1)]
		public string ContractorName { get; set; }
		[Display(Name = "Скважина", Order = 2)]
		public string WellName { get; set; }
		/// <summary>
		/// FirstDate and LastDate are nullable, and either can be null on its own.
		/// </summary>
		[Display(Name = "Первая проводка", Order = 3)]
		public DateTime? FirstDate { get; set; }
		[Display(Name = "Последняя проводка", Order = 4)]
		public DateTime? LastDate { get; set; }
		[Display(Name = "Сумма, руб.", Order = 5)]
		public double Ammount { get; set; }
	}

	/// <summary>Инцидент НПВ.</summary>
	public class NpvItem
	{
		[Display(Name = "Скважина", Order = 0)]
		public string WellName { get; set; }
		[Display(Name = "Начало", Order = 1)]
		public DateTime? TimeBegin { get; set; }
		[Display(Name = "Окончание", Order = 2)]
		public DateTime? TimeEnd { get; set; }
		/// <summary>
		/// DurationHours is a separate nullable value; nothing here computes it from TimeBegin and
		/// TimeEnd.
		/// </summary>
		[Display(Name = "Длительность, ч", Order = 3)]
		public double? DurationHours { get; set; }
	}

	/// <summary>Документ скважины (ПСД, РД, ЭДС).</summary>
	public class DocumentItem
	{
		[Display(Name = "Документ", Order = 0)]
		public string Name { get; set; }
		[Display(Name = "Дата", Order = 1)]
		public DateTime? Date { get; set; }
		/// <summary>
		/// The hyperlink attribute names DocumentId itself, so the cell text and its link target
		/// come from this one value.
		/// </summary>
		[Display(Name = "Файл", Order = 2)]
		[HyperlinkMember(nameof(DocumentId), IsDocumentApi = true)]
		public string DocumentId { get; set; }
	}
}
