/*
 * Maps operators, each tied to one company; FilterByAcl compares the operator's uidCompany with
 * the user's company to limit well works.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Операторы (недропользователи) - организации, ведущие работы.</summary>
	[Table("REF_operator")]
	public class REF_operator
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid uidCompany { get; set; }

		[Association(ThisKey = nameof(uidCompany), OtherKey = nameof(REF_company.dbid), CanBeNull = false)]
		public REF_company company { get; set; }
	}
}
