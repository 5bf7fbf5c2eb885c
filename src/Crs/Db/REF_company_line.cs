/*
 * Maps contractor service lines, each with a full and an abbreviated text; code names the ids
 * through the Integration.Smb class.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Направление услуг подрядчиков (идентификаторы - Crs.Db.Integration.Smb.ref_company_line).</summary>
	[Table("REF_company_line")]
	public class REF_company_line
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public string value { get; set; }
		[Column] public string abbrValue { get; set; }
	}
}
