/*
 * Maps field reference rows: a Guid key, optional owner and locality links, and a full and a
 * reduced name.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Месторождения CRS.</summary>
	[Table("CRS_ref_field")]
	public class CRS_ref_field
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid? uidOwner { get; set; }
		[Column] public Guid? uidWSLocality { get; set; }
		[Column] public string value { get; set; }
		[Column] public string reducedValue { get; set; }
	}
}
