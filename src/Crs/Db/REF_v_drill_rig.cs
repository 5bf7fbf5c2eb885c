using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Буровая установка: марка, грузоподъемность (т) и допустимая глубина бурения (м).</summary>
	[Table("REF_v_drill_rig")]
	public class REF_v_drill_rig
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public string name { get; set; }
		[Column] public double? maxHeave { get; set; }
		[Column] public double? drillDepth { get; set; }
	}
}
