using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>
	/// Классификация проводок САП: сочетание категории затрат, статьи затрат и услуги ЕКУ БРД (с его
	/// первой проводкой, числом и суммой проводок) и статья калькуляции (TblSapCalculationSet), к
	/// которой оно отнесено; без статьи - не классифицировано.
	/// </summary>
	[Table("TblSapCalculationSetItems")]
	public class TblSapCalculationSetItems
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public string CostCategoryItem { get; set; }
		[Column] public string CategoryItemName { get; set; }
		[Column] public string CostItem { get; set; }
		[Column] public string CostItemName { get; set; }
		[Column] public string EkubrdService { get; set; }
		[Column] public string EcuBrdServiceName { get; set; }
		[Column] public string Uoms { get; set; }
		[Column] public string ContractorName { get; set; }
		[Column] public string DzoName { get; set; }
		[Column] public DateTime? TransactionDate { get; set; }
		[Column] public int TransactionCount { get; set; }
		[Column] public decimal Ammount { get; set; }
		/// <summary>Статья калькуляции (TblSapCalculationSet), к которой отнесено сочетание; null - не отнесено.</summary>
		[Column] public Guid? uidSet { get; set; }

		public bool Uncategorized => uidSet == null;
	}
}
