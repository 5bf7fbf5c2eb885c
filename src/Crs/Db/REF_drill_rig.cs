using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Буровая установка: название (CRS_smb_well.drillRig) и допустимая нагрузка на крюке, Н.</summary>
	[Table("REF_drill_rig")]
	public class REF_drill_rig
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public string name { get; set; }
		[Column] public double? maxHeave { get; set; }
	}
}
