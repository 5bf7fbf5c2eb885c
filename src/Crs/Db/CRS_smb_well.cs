using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Скважина СМБ (загружается интеграцией).</summary>
	[Table("CRS_smb_well")]
	public class CRS_smb_well
	{
		[PrimaryKey, Column] public Guid uidSmbGtm { get; set; }
		[Column] public string localityName { get; set; }
		[Column] public string clusterName { get; set; }
		[Column] public string wellName { get; set; }
		[Column] public string drillRig { get; set; }
		[Column] public DateTime? drillBeginActual { get; set; }
		[Column] public DateTime? drillEndActual { get; set; }
		[Column] public DateTime? explorationEndActual { get; set; }
		[Column] public DateTime? vnrBeginActual { get; set; }
		[Column] public DateTime? vnrEndActual { get; set; }
		[Column] public DateTime? exploitationBeginActual { get; set; }
		[Column] public int drillType { get; set; }
		[Column] public int profileType { get; set; }
		[Column] public int categoryType { get; set; }
		[Column] public double? measuredDepthActual { get; set; }
		[Column] public string dzoName { get; set; }
		[Column] public Guid uidSmbCompany { get; set; }
		[Column] public DateTime? drillBeginPlanned { get; set; }
		[Column] public DateTime? drillEndPlanned { get; set; }
		[Column] public Guid? uidProfileType { get; set; }

		[Association(ThisKey = nameof(uidProfileType), OtherKey = nameof(CRS_ref_profile_type.dbid))]
		public CRS_ref_profile_type ref_profile_type { get; set; }
	}

	/// <summary>Этап скважины СМБ.</summary>
	[Table("CRS_smb_well_stage")]
	public class CRS_smb_well_stage
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid uidSmbGtm { get; set; }
	}
}
