using System.Collections.Generic;
using System.Security.Principal;
using crs.Api;
using crs.DrillPlan;
using crs.Helpers;
using LinqToDB;

namespace Crs.Db
{
	/// <summary>
	/// Данные бурения: организации и их подчиненность, инклинометрия скважин, шаблоны скважин, и
	/// плановые скважины утвержденных бизнес-планов (в базе CRS).
	/// </summary>
	public class DrillingDataContext : CrsContext
	{
		public ITable<DrillingOrg> Org => this.GetTable<DrillingOrg>();
		public ITable<DrillingUpperOrg> UpperOrgs => this.GetTable<DrillingUpperOrg>();
		public ITable<AzimuthSurveyInfo> AzimuthSurveyInfo => this.GetTable<AzimuthSurveyInfo>();
		public ITable<DrillingWell> Well => this.GetTable<DrillingWell>();
		public ITable<WELL_TEMPLATE> WELL_TEMPLATE => this.GetTable<WELL_TEMPLATE>();

		/// <summary>Скважины утвержденных бизнес-планов всех лет, доступные пользователю процесса.</summary>
		public IEnumerable<PlanWellInfo> PlanWellInfos =>
			this.GetPlannedWellInfos(WindowsIdentity.GetCurrent(), type: DrillPlanType.BusinessPlan, status: DrillPlanStatus.Approved);
	}
}
