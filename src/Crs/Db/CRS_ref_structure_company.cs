using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Организации структуры компании (ДО) с сокращенными названиями.</summary>
	[Table("CRS_ref_structure_company")]
	public class CRS_ref_structure_company
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public string reducedName { get; set; }
	}
}
