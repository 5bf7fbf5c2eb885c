using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Поставщик (подрядчик) САП и его организация в СМБ.</summary>
	[Table("CRS_SapVendor")]
	public class CRS_SapVendor
	{
		[PrimaryKey, Column] public string code { get; set; }
		[Column] public Guid? uidSmbCompany { get; set; }
		[Column] public string VendorName { get; set; }
	}
}
