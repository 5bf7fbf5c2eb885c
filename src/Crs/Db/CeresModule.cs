using System;

namespace Crs.Db
{
	/// <summary>Модули системы, от имени которых пишется журнал событий.</summary>
	public static class CeresModule
	{
		public static readonly Guid WebId = new Guid("3C9D1E27-8A4B-4F60-B5D2-000000000001");
		public const string WebName = "CRS Web";
		/// <summary>Служба интеграции (журнал событий) и системы, с которыми она обменивается данными (журнал интеграции).</summary>
		public static readonly Guid SvcId = new Guid("3C9D1E27-8A4B-4F60-B5D2-000000000002");
		public const string SvcName = "CRS Service";
		public static readonly Guid SmbServiceAppId = new Guid("3C9D1E27-8A4B-4F60-B5D2-000000000011");
		public static readonly Guid EraServiceAppId = new Guid("3C9D1E27-8A4B-4F60-B5D2-000000000012");
		public static readonly Guid OisServiceAppId = new Guid("3C9D1E27-8A4B-4F60-B5D2-000000000013");
	}
}
