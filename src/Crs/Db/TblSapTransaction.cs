using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Проводка САП по элементу СПП (WorkBreakdownStructure) с рассчитанной статьей калькуляции.</summary>
	[Table("CRS_SapTransaction")]
	public partial class TblSapTransaction
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		/// <summary>Код балансовой единицы (ДО).</summary>
		[Column] public string DzoCode { get; set; }
		[Column] public string WorkBreakdownStructure { get; set; }
		[Column] public string WorkBreakdownStructureName { get; set; }
		/// <summary>Код поставщика САП (CRS_SapVendor.code).</summary>
		[Column] public string Contractor { get; set; }
		[Column] public string ContractorName { get; set; }
		[Column] public string CostItem { get; set; }
		[Column] public string CostItemName { get; set; }
		[Column] public string CostCategoryName { get; set; }
		[Column] public bool IsCreditPc { get; set; }
		[Column] public Guid? calculatedCategory { get; set; }
		[Column] public Guid? calculatedSubCategory { get; set; }
		[Column] public string EkubrdServiceName { get; set; }
		[Column] public string InternalContract { get; set; }
		[Column] public decimal Ammount { get; set; }
		[Column] public DateTime TransactionDate { get; set; }
		[Column] public DateTime? ChargeDate { get; set; }
		[Column] public DateTime? ActDate { get; set; }
		[Column] public DateTime? DocumentDate { get; set; }
		[Column] public DateTime? DeliveryDate { get; set; }
		/// <summary>
		/// Название ДО, код услуги ЕКУ БРД, отметка документа начисления (проводка по справке), скважина (ГТМ)
		/// и вид бурения (crs.DrillTypeEnum) проводки, как их определила загрузка САП; элемент СПП исключен из обработки.
		/// </summary>
		[Column] public string DzoName { get; set; }
		[Column] public string EkubrdService { get; set; }
		[Column] public string ChargeDocumentMark { get; set; }
		[Column] public Guid? uidSmbGtm { get; set; }
		[Column] public bool IsExcludedSpp { get; set; }
		[Column] public int DrillType { get; set; }
	}
}
