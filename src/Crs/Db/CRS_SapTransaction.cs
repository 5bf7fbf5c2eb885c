using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Проводки САП (таблица CRS_SapTransaction, как TblSapTransaction) в том виде, в каком их читает интеграция СМБ: статья калькуляции без пустых значений.</summary>
	[Table("CRS_SapTransaction")]
	public class CRS_SapTransaction
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public string WorkBreakdownStructure { get; set; }
		[Column] public string ContractorName { get; set; }
		[Column] public Guid calculatedSubCategory { get; set; }
	}
}
