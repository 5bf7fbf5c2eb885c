using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Суточная запись работ на скважине СМБ по стволу (день работ).</summary>
	[Table("CRS_well_stat_by_set")]
	public class CRS_well_stat_by_set
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid uidSmbWell { get; set; }
		[Column] public Guid? uidWellbore { get; set; }
		[Column] public int year { get; set; }
		[Column] public int month { get; set; }
		[Column] public int day { get; set; }
	}
}
