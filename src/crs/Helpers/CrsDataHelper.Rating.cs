using System;
using System.Linq;
using System.Security.Principal;

namespace crs.Helpers
{
	public static partial class CrsDataHelper
	{
		/// <summary>Пользователь: дочерние общества, данные которых ему доступны.</summary>
		public class UserInfo
		{
			/// <summary>Идентификаторы организаций (строкой).</summary>
			public string[] AllowedDzo { get; set; }
		}

		/// <summary>
		/// Пользователю ДО доступна его организация (профиль udp_Profiles), остальным - все
		/// организации профилей udpsys.
		/// </summary>
		public static UserInfo GetUserInfo(IIdentity identity)
		{
			var company = GetUserCompany(identity);
			using (var ctx = CreateUdpsysContext())
			{
				var allowed = company != null
					? new[] { company.Value }
					: ctx.udp_Profiles.Where(f => f.uidCompany != null).Select(f => f.uidCompany.Value).Distinct().ToArray();
				return new UserInfo { AllowedDzo = allowed.Select(f => f.ToString()).ToArray() };
			}
		}
	}
}
