/*
 * A SAP posting row for export, with fifteen columns ordered 0 to 14: service set, service,
 * amount, contract, Lotus link, cost category and item, WBS element, EKU BRD service, five dates
 * and the contractor's SAP code.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace crs.Api
{
	/// <summary>Проводка САП для выгрузки (лист "Проводки").</summary>
	public class TransactionInfo
	{
		[Display(Name = "Комплекс услуг", Order = 0)]
		public string SetName { get; set; }
		[Display(Name = "Услуга", Order = 1)]
		public string SubSetName { get; set; }
		[Display(Name = "Сумма, руб.", Order = 2)]
		public double Ammount { get; set; }
		/// <summary>
		/// The next column, LotusLink, is a hyperlink whose address is its own value, since its
		/// attribute names itself and leaves IsDocumentApi false.
		/// </summary>
		[Display(Name = "Номер договора", Order = 3)]
		public string ContractId { get; set; }
		/// <summary>Ссылка на договор в Lotus (AssignLotusLink).</summary>
		[Display(Name = "Договор в Lotus", Order = 4)]
		[HyperlinkMember(nameof(LotusLink))]
		public string LotusLink { get; set; }
		[Display(Name = "Категория затрат", Order = 5)]
		public string CostCategory { get; set; }
		[Display(Name = "Статья затрат", Order = 6)]
		public string CostItemName { get; set; }
		[Display(Name = "Элемент СПП", Order = 7)]
		public string WorkBreakdownStructureName { get; set; }
		[Display(Name = "Услуга ЕКУ БРД", Order = 8)]
		public string EkuBrd { get; set; }
		/// <summary>
		/// Each of the five dates is nullable, so any of them can be empty in a row.
		/// </summary>
		[Display(Name = "Дата начисления", Order = 9)]
		public DateTime? ChargeDate { get; set; }
		[Display(Name = "Дата проводки", Order = 10)]
		public DateTime? TransactionDate { get; set; }
		[Display(Name = "Дата акта", Order = 11)]
		public DateTime? ActDate { get; set; }
		[Display(Name = "Дата документа", Order = 12)]
		public DateTime? DocumentDate { get; set; }
		[Display(Name = "Дата поставки", Order = 13)]
		public DateTime? DeliveryDate { get; set; }
		/// <summary>
		/// The SAP contractor code is kept as a string.
		/// </summary>
		[Display(Name = "Код подрядчика САП", Order = 14)]
		public string ContractorId { get; set; }
	}
}
