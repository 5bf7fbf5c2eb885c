/*
 * Maps installation operations: timeBegin is always set while timeEnd may be null, so end-time
 * filters must handle null.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Операции монтажа на скважине.</summary>
	[Table("wsr_v_install_activity")]
	public class wsr_v_install_activity
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public DateTime timeBegin { get; set; }
		[Column] public DateTime? timeEnd { get; set; }
	}
}
