using System;
using System.Linq;
using System.Security.Principal;
using Crs.Db;
using LinqToDB;

namespace crs.Helpers
{
	/// <summary>Доступ к базам данных CRS и udpsys, роли пользователей и журнал событий.</summary>
	public static partial class CrsDataHelper
	{
		/// <summary>Самая ранняя дата данных системы.</summary>
		public static readonly DateTime MidanoMinDate = new DateTime(2000, 1, 1);

		/// <summary>Контекст базы CRS; connectionStringName - другая строка подключения (null - "Crs").</summary>
		public static CrsContext CreateWellsiteContext(string connectionStringName = null)
		{
			return new CrsContext(connectionStringName ?? "Crs");
		}

		public static UdpsysContext CreateUdpsysContext()
		{
			return new UdpsysContext();
		}

		/// <summary>Роли пользователя (udp_UserRoles базы udpsys).</summary>
		public static string[] GetRolesForUser(IIdentity identity)
		{
			using (var ctx = CreateUdpsysContext())
				return ctx.udp_UserRoles.Where(f => f.userName == identity.Name).Select(f => f.roleName).ToArray();
		}

		/// <summary>Пользователь дочернего общества: его профиль привязан к организации.</summary>
		public static bool IsDoUser(IIdentity identity)
		{
			return GetUserCompany(identity) != null;
		}

		/// <summary>Организация из профиля пользователя (udp_Profiles), null - без привязки.</summary>
		public static Guid? GetUserCompany(IIdentity identity)
		{
			using (var ctx = CreateUdpsysContext())
				return ctx.udp_Profiles.Where(f => f.userName == identity.Name).Select(f => f.uidCompany).FirstOrDefault();
		}

		/// <summary>Запись в журнал событий (udp_Log).</summary>
		public static void LogEvent(IIdentity identity, Guid moduleId, string moduleName, string operation)
		{
			InsertLogEvent(identity, moduleId, moduleName, operation, null);
		}

		private static void InsertLogEvent(IIdentity identity, Guid moduleId, string moduleName, string msgText, string msgDetails)
		{
			using (var ctx = CreateUdpsysContext())
				ctx.Insert(new udp_Log
				{
					dbid = Guid.NewGuid(),
					timeEvent = DateTime.Now,
					userName = identity.Name,
					uidModule = moduleId,
					moduleName = moduleName,
					msgText = msgText,
					msgDetails = msgDetails,
				});
		}

		/// <summary>Номер квартала (1-4) по номеру месяца (1-12).</summary>
		public static int GetQuarterFromMonth(int month)
		{
			return (month - 1) / 3 + 1;
		}
	}
}
