using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>План бурения ДО на год.</summary>
	[Table("CRS_drill_plan")]
	public class CRS_drill_plan
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public int planYear { get; set; }
		[Column] public Guid uidDzo { get; set; }
		/// <summary>Вид бурения (crs.DrillTypeEnum).</summary>
		[Column] public int drillType { get; set; }
		[Column] public string planTypeName { get; set; }
		/// <summary>Вид плана (crs.DrillPlan.DrillPlanType).</summary>
		[Column] public int planType { get; set; }
		/// <summary>Состояние плана (crs.DrillPlan.DrillPlanStatus).</summary>
		[Column] public int planStatus { get; set; }
		/// <summary>Род плана (crs.DrillPlan.DrillPlanKind) и дата утверждения руководителем.</summary>
		[Column] public int planKind { get; set; }
		[Column] public DateTime? headApprovalDate { get; set; }
	}

	/// <summary>Значение параметра плана бурения за месяц по типу скважин.</summary>
	[Table("CRS_drill_plan_value")]
	public class CRS_drill_plan_value
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid uidPlan { get; set; }
		/// <summary>Код параметра (CRS_drill_plan_parameter.id).</summary>
		[Column] public string parameter { get; set; }
		[Column] public int year { get; set; }
		[Column] public int month { get; set; }
		/// <summary>Тип скважины (crs.Dn7WellTypeEnum).</summary>
		[Column] public int wellType { get; set; }
		[Column] public double? value { get; set; }
	}

	/// <summary>Параметр плана бурения: название и единица измерения.</summary>
	[Table("CRS_drill_plan_parameter")]
	public class CRS_drill_plan_parameter
	{
		[PrimaryKey, Column] public string id { get; set; }
		[Column] public string displayName { get; set; }
		[Column] public string uom { get; set; }
	}
}
