using System;
using System.Security.Cryptography;
using System.Text;
using Crs.Db;

namespace crs.Common
{
	/// <summary>Запись журнала интеграции (CRS_integration_log) одного запуска: начало, затем итог.</summary>
	public class IntegrationLogBuilder
	{
		public IntegrationLogBuilder(Guid appId, string systemName)
		{
			Log = new CRS_integration_log { dbid = Guid.NewGuid(), uidApp = appId, systemName = systemName, timeBegin = DateTime.Now };
		}

		public CRS_integration_log Log { get; }

		public void Success(int changesCount)
		{
			Log.isSuccess = true;
			Log.changesCount = changesCount;
			Log.timeEnd = DateTime.Now;
		}

		public void Fail(string messages)
		{
			Log.isSuccess = false;
			Log.messages = messages;
			Log.timeEnd = DateTime.Now;
		}
	}

	/// <summary>Адрес веб-службы, к которому запросы интеграции добавляют свою часть.</summary>
	public static class HttpHelper
	{
		public static string Uri { get; set; }
	}

	public static class QueryHelper
	{
		/// <summary>Идентификатор, однозначно вычисляемый по строке (MD5 ее UTF-8): одна строка - один идентификатор.</summary>
		public static Guid CreateUniqueId(string text)
		{
			using (var md5 = MD5.Create())
				return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(text)));
		}
	}
}
