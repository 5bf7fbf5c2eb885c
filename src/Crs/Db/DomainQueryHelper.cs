using System;
using System.Linq;
using System.Security.Principal;
using crs.Helpers;

namespace Crs.Db
{
	/// <summary>Запросы к предметной области с учетом прав пользователя.</summary>
	public static partial class DomainQueryHelper
	{
		/// <summary>Права пользователя на работы: null в CompanyId - все организации.</summary>
		public class UserAcl
		{
			public Guid? CompanyId { get; set; }
		}

		/// <summary>
		/// Пользователь ДО видит только работы своей организации-оператора; остальные - все.
		/// С includeAll=false пользователь без привязки к организации не видит ничего.
		/// </summary>
		public static UserAcl GetUserAcl(CrsContext ctx, IIdentity identity, bool includeAll)
		{
			var company = CrsDataHelper.GetUserCompany(identity);
			return company == null && !includeAll ? null : new UserAcl { CompanyId = company };
		}

		public static IQueryable<wsr_well_work> FilterByAcl(this IQueryable<wsr_well_work> query, UserAcl acl)
		{
			if (acl == null)
				return query.Where(f => false);
			if (acl.CompanyId == null)
				return query;
			var companyId = acl.CompanyId.Value;
			return query.Where(f => f.@operator.uidCompany == companyId);
		}
	}
}
