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
		/// <summary>Скважина СМБ, на которой ведется работа (ГТМ), и ее куст.</summary>
		[Column] public Guid uidSmbWell { get; set; }
		[Column] public Guid uidSmbCluster { get; set; }
		[Column] public Guid? uidNarZakazWell { get; set; }
		/// <summary>Код скважины в OIS Production (CRS_ois_well.wellId).</summary>
		[Column] public string uidProduction { get; set; }
		[Column] public double? pilotPenetrationActual { get; set; }
		[Column] public double? pilotDepthActual { get; set; }
		[Column] public double? stadyKickoffDepth { get; set; }
		[Column] public string vmrCompanyName { get; set; }
		[Column] public string explorationCompanyName { get; set; }
		[Column] public bool useRUS { get; set; }
		[Column] public bool useSVP { get; set; }
		[Column] public int? oisWellbore { get; set; }
		[Column] public DateTime? vmrBeginActual { get; set; }
		[Column] public DateTime? vmrEndActual { get; set; }
		[Column] public DateTime? explorationBeginPlanned { get; set; }
		[Column] public DateTime? explorationEndPlanned { get; set; }
		[Column] public DateTime? explorationBeginActual { get; set; }
		[Column] public DateTime? vnrBeginPlanned { get; set; }
		[Column] public DateTime? vnrEndPlanned { get; set; }
		[Column] public DateTime? exploitationBeginPlanned { get; set; }
		[Column] public double? debitMassActual { get; set; }
		[Column] public double? debitMassPlanned { get; set; }
		[Column] public double? debitVolumeActual { get; set; }
		[Column] public double? debitVolumePlanned { get; set; }
		[Column] public string mudTypes { get; set; }
		[Column] public string equipmentPumps { get; set; }
		[Column] public string equipmentCleaning { get; set; }
		[Column] public string equipmentBits { get; set; }
		[Column] public string equipmentDownholeMotors { get; set; }
		[Column] public int? grpCount { get; set; }
		[Column] public double? proppantVolumePlanned { get; set; }
		[Column] public double? proppantVolumeActual { get; set; }
		[Column] public double? perforationIntervalActual { get; set; }
		[Column] public DateTime timeCreation { get; set; }
		[Column] public DateTime timeEditing { get; set; }
		[Column] public string creatorName { get; set; }
		[Column] public string editorName { get; set; }
		[Column] public string dzoShortName { get; set; }
		[Column] public Guid? uidSmbLocality { get; set; }
		[Column] public DateTime? dataVvodaVOsnovnyeFondy { get; set; }
		/// <summary>Код подтипа скважины по ДН-7.</summary>
		[Column] public int? dn7CodeActual { get; set; }
		[Column] public Guid? uidDrillCompany { get; set; }
		[Column] public string drillCompany { get; set; }
		/// <summary>Смещение забоя, м.</summary>
		[Column] public double? offsetActual { get; set; }
		[Column] public int? pilotCount { get; set; }
		/// <summary>Число мобилизаций, переездов, первичных монтажей, монтажей и демонтажей буровой (ручной ввод).</summary>
		[Column] public int? vmrMobilizationCountActual { get; set; }
		[Column] public int? vmrPereezdCountActual { get; set; }
		[Column] public int? vmrPrimaryMontageCountActual { get; set; }
		[Column] public int? vmrMontageCountActual { get; set; }
		[Column] public int? vmrDemontageCountActual { get; set; }
	}


	/// <summary>Этап скважины СМБ.</summary>
	[Table("CRS_smb_well_stage")]
	public class CRS_smb_well_stage
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid uidSmbGtm { get; set; }
	}
}
