using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Балансовая единица САП (код ДО) и ее организация в СМБ.</summary>
	[Table("CRS_SapBe")]
	public class CRS_SapBe
	{
		[PrimaryKey, Column] public string code { get; set; }
		[Column] public Guid uidSmbCompany { get; set; }
	}
}
