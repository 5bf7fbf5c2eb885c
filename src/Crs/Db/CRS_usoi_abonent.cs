/*
 * Maps one abonent code per SMB object; smbId is the key, so an object has at most one code.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Абонент УСОИ, сопоставленный объекту СМБ.</summary>
	[Table("CRS_usoi_abonent")]
	public class CRS_usoi_abonent
	{
		[PrimaryKey, Column] public Guid smbId { get; set; }
		[Column] public string code { get; set; }
	}
}
