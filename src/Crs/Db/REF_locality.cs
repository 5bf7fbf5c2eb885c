/*
 * Maps localities with full and reduced names; REF_well_cluster and REF_operator2locality reach
 * them through associations.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Месторождения.</summary>
	[Table("REF_locality")]
	public class REF_locality
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public string name { get; set; }
		[Column] public string reducedName { get; set; }
	}
}
