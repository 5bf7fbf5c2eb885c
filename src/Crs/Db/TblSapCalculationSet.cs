using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Набор (статья) калькуляции затрат САП: верхний уровень - комплекс услуг, uidParent - у услуги.</summary>
	[Table("TblSapCalculationSet")]
	public partial class TblSapCalculationSet
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid? uidParent { get; set; }
		[Column] public string name { get; set; }
		/// <summary>Услуга относится к МТО (материально-техническое обеспечение).</summary>
		[Column] public bool isMto { get; set; }
	}
}
