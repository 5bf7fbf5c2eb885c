/*
 * A drill plan with its parameters given twice, by month and by quarter, each value keyed by year,
 * period and DN-7 well type, together with plan identity, kind, status and head approval date.
 */
using System;

namespace crs.Api
{
	/// <summary>План бурения с параметрами по месяцам и кварталам.</summary>
	public class DrillPlanItem
	{
		/// <summary>
		/// One point of a parameter series; the same parameter can hold several points per period,
		/// one for each WellType.
		/// </summary>
		public class ParameterValue
		{
			public int Year { get; set; }
			public int Quarter { get; set; }
			public int Month { get; set; }
			public Dn7WellTypeEnum WellType { get; set; }
			/// <summary>
			/// Null keeps an absent value apart from a real zero.
			/// </summary>
			public double? Value { get; set; }
		}

		public class Parameter
		{
			public string Id { get; set; }
			public string DisplayName { get; set; }
			public string Uom { get; set; }
			public ParameterValue[] Values { get; set; }
		}

		public Guid PlanId { get; set; }
		public int PlanYear { get; set; }
		public string DzoShortName { get; set; }
		public DrillTypeEnum PlanDrillType { get; set; }
		public string PlanTypeName { get; set; }
		public Parameter[] ParsByMonth { get; set; }
		public Parameter[] ParsByQuarter { get; set; }
		/// <summary>ДО плана (строка с Guid), вид, род плана и дата утверждения руководителем.</summary>
		public string PlanDzoId { get; set; }
		/// <summary>
		/// These types are written with their full namespace.
		/// </summary>
		public crs.DrillPlan.DrillPlanType PlanTypeId { get; set; }
		public crs.DrillPlan.DrillPlanKind Kind { get; set; }
		public DateTime? HeadApprovalDate { get; set; }
		public crs.DrillPlan.DrillPlanStatus PlanStatus { get; set; }
		public string PlanName { get; set; }
	}
}
