/*
 * Maps the many-to-many link between operators and localities; the two-column key allows each pair
 * only once.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Оператор месторождения.</summary>
	[Table("REF_operator2locality")]
	public class REF_operator2locality
	{
		[PrimaryKey(0), Column] public Guid uidOperator { get; set; }
		[PrimaryKey(1), Column] public Guid uidLocality { get; set; }

		/// <summary>
		/// CanBeNull = false makes LinqToDB use an inner join here, so a link whose operator row is
		/// missing drops out of queries that use this association.
		/// </summary>
		[Association(ThisKey = nameof(uidOperator), OtherKey = nameof(REF_operator.dbid), CanBeNull = false)]
		public REF_operator @operator { get; set; }

		[Association(ThisKey = nameof(uidLocality), OtherKey = nameof(REF_locality.dbid), CanBeNull = false)]
		public REF_locality locality { get; set; }
	}
}
