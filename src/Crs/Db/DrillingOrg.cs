using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Организация (версия): ДО, подрядчик, куст (ГТМ). Одна организация может иметь несколько строк.</summary>
	[Table("Org")]
	public class DrillingOrg
	{
		[Column] public Guid ORG_MODIF_ID { get; set; }
		[Column] public string NAME { get; set; }
	}

	/// <summary>Подчиненность организаций: организация и ее ДО.</summary>
	[Table("UpperOrgs")]
	public class DrillingUpperOrg
	{
		[Column] public Guid ORG_MODIF_ID { get; set; }
		[Column] public Guid UPPER_ORG { get; set; }
	}
}
