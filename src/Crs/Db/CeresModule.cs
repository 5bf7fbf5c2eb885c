using System;

namespace Crs.Db
{
	/// <summary>Модули системы, от имени которых пишется журнал событий.</summary>
	public static class CeresModule
	{
		public static readonly Guid WebId = new Guid("3C9D1E27-8A4B-4F60-B5D2-000000000001");
		public const string WebName = "CRS Web";
	}
}
