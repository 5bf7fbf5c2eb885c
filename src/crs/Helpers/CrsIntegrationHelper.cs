using System;
using System.Collections.Generic;
using System.Linq;

namespace crs.Helpers
{
	/// <summary>Соответствие организаций СМБ и балансовых единиц (кодов ДО) САП (таблица CRS_SapBe).</summary>
	public static partial class CrsIntegrationHelper
	{
		private static readonly TimeSpan MapLifetime = TimeSpan.FromMinutes(5);
		private static readonly object MapLock = new object();
		private static Tuple<DateTime, Dictionary<string, Guid>> _sapBeMap;

		/// <summary>Коды балансовых единиц САП организации; пусто - нет соответствия.</summary>
		public static IEnumerable<string> GetSapBeFromSmbCompany(Guid uidSmbCompany)
		{
			return GetSapBeMap().Where(f => f.Value == uidSmbCompany).Select(f => f.Key).ToArray();
		}

		/// <summary>Организация СМБ по коду балансовой единицы САП; null - код неизвестен.</summary>
		public static Guid? TryGetSmbCompanyFromSapBe(string sapBe)
		{
			Guid company;
			return sapBe != null && GetSapBeMap().TryGetValue(sapBe, out company) ? company : (Guid?) null;
		}

		/// <summary>Таблица соответствия, перечитывается раз в 5 минут.</summary>
		private static Dictionary<string, Guid> GetSapBeMap()
		{
			lock (MapLock)
			{
				if (_sapBeMap == null || DateTime.Now - _sapBeMap.Item1 > MapLifetime)
				{
					using (var ctx = CrsDataHelper.CreateWellsiteContext())
						_sapBeMap = Tuple.Create(DateTime.Now, ctx.CRS_SapBe.ToDictionary(f => f.code, f => f.uidSmbCompany));
				}
				return _sapBeMap.Item2;
			}
		}
	}
}
