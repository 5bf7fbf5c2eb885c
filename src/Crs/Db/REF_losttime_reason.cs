using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Причина НПВ; uidParent - вышестоящая причина (у корневых причин пусто).</summary>
	[Table("REF_losttime_reason")]
	public class REF_losttime_reason
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public string value { get; set; }
		[Column] public Guid? uidParent { get; set; }
	}
}
