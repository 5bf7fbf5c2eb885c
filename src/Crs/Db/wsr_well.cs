using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Скважина.</summary>
	[Table("wsr_well")]
	public class wsr_well
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid uidCluster { get; set; }

		[Association(ThisKey = nameof(uidCluster), OtherKey = nameof(wsr_well_cluster.dbid), CanBeNull = false)]
		public wsr_well_cluster well_cluster { get; set; }
	}

	/// <summary>Куст скважин.</summary>
	[Table("wsr_well_cluster")]
	public class wsr_well_cluster
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid uidLocality { get; set; }
	}
}
