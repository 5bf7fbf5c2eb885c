// Stand-in for DrillProject.Chart.Base.DrillPlanWell (DrillProject libraries, not served):
// the base of CRS_ReportHelper.PlanWellData, which uses none of its members.
namespace DrillProject.Chart.Base
{
	public class DrillPlanWell
	{
	}
}
