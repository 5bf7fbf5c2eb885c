/*
 * Maps wells and well clusters: a well belongs to one cluster and a cluster to one locality, so a
 * query can go from well to cluster to locality through associations.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Скважина.</summary>
	[Table("REF_well")]
	public class REF_well
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid uidCluster { get; set; }
		[Column] public string name { get; set; }

		[Association(ThisKey = nameof(uidCluster), OtherKey = nameof(REF_well_cluster.dbid), CanBeNull = false)]
		public REF_well_cluster well_cluster { get; set; }
	}

	/// <summary>Куст скважин.</summary>
	[Table("REF_well_cluster")]
	public class REF_well_cluster
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid uidLocality { get; set; }
		[Column] public string name { get; set; }

		/// <summary>
		/// Unlike the well-to-cluster link, this association leaves CanBeNull at its default, so
		/// LinqToDB uses a left join and locality may be null.
		/// </summary>
		[Association(ThisKey = nameof(uidLocality), OtherKey = nameof(REF_locality.dbid))]
		public REF_locality locality { get; set; }
	}
}
