/*
 * Maps a drilling plan's wells and three child tables: the works scheduled for each plan well, its
 * planned delays, and its planned costs per service set. Each child row names its plan well in
 * uidPlanWell, and each plan well names its plan in uidPlan. None of these links is declared as an
 * association, so queries must join the tables explicitly on these Guid columns. Each table is
 * keyed by its own dbid alone.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Скважина (ГТМ) плана бурения с плановыми сроками работ.</summary>
	[Table("CRS_drill_plan_well")]
	public class CRS_drill_plan_well
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		/// <summary>
		/// Non-nullable, so every plan well row names a plan; dbid alone is the key, so nothing
		/// here makes a pair of uidPlan and uidSmbGtm unique.
		/// </summary>
		[Column] public Guid uidPlan { get; set; }
		/// <summary>Плановый ГТМ (часть скважины).</summary>
		[Column] public Guid uidSmbGtm { get; set; }
		/// <summary>Фактический ГТМ СМБ, когда скважина пробурена.</summary>
		[Column] public Guid? uidActualSmbWell { get; set; }
		[Column] public Guid uidDrillWell { get; set; }
		[Column] public Guid uidSmbCluster { get; set; }
		[Column] public Guid? uidSmbLocality { get; set; }
		[Column] public string localityName { get; set; }
		[Column] public string clusterName { get; set; }
		[Column] public string wellName { get; set; }
		[Column] public int drillType { get; set; }
		[Column] public int profileType { get; set; }
		[Column] public int categoryType { get; set; }
		[Column] public int? dn7Code { get; set; }
		[Column] public Guid? uidWellKind { get; set; }
		[Column] public Guid? uidWellCategory { get; set; }
		[Column] public bool isGasWell { get; set; }
		[Column] public Guid? uidDrillCompany { get; set; }
		[Column] public string drillCompany { get; set; }
		[Column] public string drillBrigade { get; set; }
		[Column] public string drillRig { get; set; }
		/// <summary>
		/// Depth and offset are nullable doubles, while plnCorGlub and actCorGlub below are
		/// non-nullable, so those two read as plain numbers and code summing them meets no null
		/// case.
		/// </summary>
		[Column] public double? depth { get; set; }
		[Column] public double? offset { get; set; }
		[Column] public int pilotCount { get; set; }
		[Column] public int grpCount { get; set; }
		[Column] public int? idGeoTarget { get; set; }
		[Column] public double? prodCasingDiameter { get; set; }
		/// <summary>
		/// Each stage has a nullable begin and end pair, and either side may be missing on its own,
		/// so a duration calculation has to check both values before subtracting.
		/// </summary>
		[Column] public DateTime? drillBegin { get; set; }
		[Column] public DateTime? drillEnd { get; set; }
		[Column] public DateTime? explorationBegin { get; set; }
		[Column] public DateTime? explorationEnd { get; set; }
		[Column] public DateTime? vmrBegin { get; set; }
		[Column] public DateTime? vmrEnd { get; set; }
		[Column] public DateTime? vnrBegin { get; set; }
		[Column] public DateTime? vnrEnd { get; set; }
		[Column] public DateTime? exploitationBegin { get; set; }
		[Column] public Guid? uidWellPhase { get; set; }
		[Column] public DateTime? rigUpActual { get; set; }
		[Column] public bool? autonomyOnPower { get; set; }
		[Column] public double plnCorGlub { get; set; }
		[Column] public double actCorGlub { get; set; }
		/// <summary>
		/// Stored as int rather than bool, so filters compare it with a number.
		/// </summary>
		[Column] public int isDeleted { get; set; }
	}

	/// <summary>Работа плановой скважины (бурение, освоение, передвижка...).</summary>
	[Table("CRS_drill_plan_work")]
	public class CRS_drill_plan_work
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid uidPlanWell { get; set; }
		/// <summary>Вид работы (справочник работ).</summary>
		[Column] public Guid? uidWork { get; set; }
		[Column] public string workName { get; set; }
		/// <summary>
		/// Unlike the plan well's stage dates, a work's begin and end are non-nullable, so every
		/// work row carries both.
		/// </summary>
		[Column] public DateTime beginDate { get; set; }
		[Column] public DateTime endDate { get; set; }
		/// <summary>Расстояние передвижки, м.</summary>
		[Column] public double? movement { get; set; }
		[Column] public string contractorName { get; set; }
		[Column] public string brigadeName { get; set; }
		[Column] public string rigName { get; set; }
	}

	/// <summary>Плановая задержка (остановка) работ плановой скважины.</summary>
	[Table("CRS_drill_plan_delay")]
	public class CRS_drill_plan_delay
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid uidPlanWell { get; set; }
		[Column] public Guid uidReason { get; set; }
		[Column] public double countCoring { get; set; }
	}

	/// <summary>Плановые затраты скважины плана по комплексу услуг (TblSapCalculationSet).</summary>
	[Table("CRS_drill_plan_well_cost")]
	public class CRS_drill_plan_well_cost
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid uidPlanWell { get; set; }
		[Column] public Guid uidSet { get; set; }
		[Column] public double cost { get; set; }
	}
}
