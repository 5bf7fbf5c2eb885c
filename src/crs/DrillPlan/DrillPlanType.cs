namespace crs.DrillPlan
{
	/// <summary>
	/// Вид плана бурения (CRS_drill_plan.planType). Бизнес-план (эталонный) известен коду под
	/// несколькими именами; месячные планы идут подряд: план месяца m имеет значение May + m.
	/// </summary>
	public enum DrillPlanType
	{
		BusinessPlan = 0,
		Master = BusinessPlan,
		Bench = BusinessPlan,
		Основной = BusinessPlan,
		Well = BusinessPlan,
		ASTR = BusinessPlan,
		AnnualDistribution = 1,
		May = 2,
		FiveYears = 3,
		YearNextPeriod = 4,
		QuarterYear = 5,
		QuarterQuarter = 6,
		MonthQuarter = 7,
		FromGtmOfficeMonth = 8,
		SmbMonthMonth = 9,
		SmbPrevYearQ1Assignment = 10,
		SmbPrevYearQ2Assignment = 11,
		SmbPrevYearQ3Assignment = 12,
		SmbPrevYearQ4Assignment = 13,
		SmbAnnualQuarter = 14,
		YearAssignment = 15,
	}

	/// <summary>Состояние плана бурения (CRS_drill_plan.planStatus).</summary>
	public enum DrillPlanStatus
	{
		Approved = 1,
		APPROVED = Approved,
		Утвержден = Approved,
		Sok = 2,
	}

	/// <summary>Род плана бурения (CRS_drill_plan.planKind): план или задание.</summary>
	public enum DrillPlanKind
	{
		Plan = 0,
		Assignment = 1,
	}
}
