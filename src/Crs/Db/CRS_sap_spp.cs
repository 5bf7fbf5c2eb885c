using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Связь скважины (ГТМ) СМБ с элементом СПП САП.</summary>
	[Table("CRS_sap_spp")]
	public class CRS_sap_spp
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid? uidSmbGtm { get; set; }
		/// <summary>Код элемента СПП (TblSapTransaction.WorkBreakdownStructure).</summary>
		[Column] public string uidSpp { get; set; }
		/// <summary>Проектное решение о сопоставлении элемента СПП скважине.</summary>
		[Column] public string designSolution { get; set; }
	}
}
