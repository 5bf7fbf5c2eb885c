using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Скважина справочника CRS: плановая доля НПВ (в процентах) скважины wsr.</summary>
	[Table("CRS_ref_well")]
	public class CRS_ref_well
	{
		[Column] public Guid uidWSWell { get; set; }
		[Column] public float? planNPV { get; set; }
	}

	/// <summary>Тип профиля скважины (ННС, ГС, БННС, БГС).</summary>
	[Table("CRS_ref_profile_type")]
	public class CRS_ref_profile_type
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public string value { get; set; }
	}
}
