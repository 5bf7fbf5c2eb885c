/*
 * Maps companies with their names and an optional uidParent, so rows form a hierarchy walked by
 * following uidParent; a null value has no parent here.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Организации с иерархией (uidParent - вышестоящая).</summary>
	[Table("REF_v_company")]
	public class REF_v_company
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid? uidParent { get; set; }
		[Column] public string name { get; set; }
		[Column] public string abbrName { get; set; }
		[Column] public string fullName { get; set; }
	}
}
