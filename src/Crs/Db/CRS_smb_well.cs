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
		[Column] public Guid uidSmbCompany { get; set; }
		[Column] public string dzoName { get; set; }
		[Column] public string dzoShortName { get; set; }
		[Column] public Guid? uidSmbLocality { get; set; }
		[Column] public DateTime? explorationBeginActual { get; set; }
		[Column] public DateTime? vmrEndActual { get; set; }
		[Column] public DateTime? dataVvodaVOsnovnyeFondy { get; set; }
		/// <summary>Код подтипа скважины по ДН-7.</summary>
		[Column] public int? dn7CodeActual { get; set; }
		[Column] public Guid? uidDrillCompany { get; set; }
		[Column] public string drillCompany { get; set; }
		/// <summary>Смещение забоя, м.</summary>
		[Column] public double? offsetActual { get; set; }
		[Column] public int? pilotCount { get; set; }
		[Column] public int? grpCount { get; set; }
	}

	/// <summary>Проходка скважины СМБ за сутки; drillReason - причина перебуривания (пусто - основное бурение).</summary>
	[Table("CRS_smb_well_penetration")]
	public class CRS_smb_well_penetration
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid uidSmbGtm { get; set; }
		[Column] public int year { get; set; }
		[Column] public int month { get; set; }
		[Column] public int day { get; set; }
		[Column] public double penetration { get; set; }
		[Column] public Guid drillReason { get; set; }
	}

	/// <summary>Этап скважины СМБ.</summary>
	[Table("CRS_smb_well_stage")]
	public class CRS_smb_well_stage
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid uidSmbGtm { get; set; }
	}
}
