using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Скважина базы бурения.</summary>
	[Table("Well")]
	public class DrillingWell
	{
		[PrimaryKey, Column] public Guid ID { get; set; }
	}

	/// <summary>Шаблон скважины: ее тип (3 - эксплуатационная, 12 - разведочная, 7 и 9 - не буровые, прочие - ЗБС).</summary>
	[Table("WELL_TEMPLATE")]
	public class WELL_TEMPLATE
	{
		[PrimaryKey, Column] public Guid ID { get; set; }
		[Column] public int WELL_TYPE { get; set; }
	}
}
