/*
 * Maps company reference rows with three name forms; RootCompany holds the same value as
 * Integration.Smb.company.PeldaNia.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Справочник организаций.</summary>
	[Table("REF_company")]
	public class REF_company
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public string name { get; set; }
		[Column] public string abbrName { get; set; }
		[Column] public string fullName { get; set; }

		/// <summary>Головная организация группы.</summary>
		public static readonly Guid RootCompany = Integration.Smb.company.PeldaNia;
	}
}
