using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Security.Principal;
using crs.Common;
using Crs.Db;
using Crs.Db.Integration.Smb;
using LinqToDB;

namespace crs.Helpers
{
	public static partial class CrsDataHelper
	{
		private static readonly NLog.ILogger EventLogger = NLog.LogManager.GetCurrentClassLogger();
		private static readonly ConcurrentQueue<string> Messages = new ConcurrentQueue<string>();

		/// <summary>Дочерние общества СМБ, данные которых загружает интеграция.</summary>
		public static readonly Guid[] IncludedSmbDzo =
		{
			company.SolroniaНефть, company.PeldaniaМуравленко, company.PeldaniaRenvanex, company.PeldaniaХантос,
			company.PeldaniaВосток, company.PeldaniaОренбург, company.PeldaniaНовыйПорт,
		};

		/// <summary>
		/// Запись в журнал событий (udp_Log) с подробностями; сообщение пишется и в журнал программы и
		/// остается в сообщениях текущего запуска интеграции (GetAllMessages).
		/// </summary>
		public static void LogEvent(IIdentity identity, Guid moduleId, string moduleName, string msgText, string msgDetails)
		{
			Messages.Enqueue(string.IsNullOrEmpty(msgDetails) ? msgText : msgText + Environment.NewLine + msgDetails);
			CrsHelper.WriteEntry(EventLogger, msgText);
			InsertLogEvent(identity, moduleId, moduleName, msgText, msgDetails);
		}

		/// <summary>Сообщения LogEvent с подробностями с окончания предыдущего запуска интеграции.</summary>
		public static string GetAllMessages()
		{
			return string.Join(Environment.NewLine, Messages.ToArray());
		}

		/// <summary>Сохраняет запись журнала интеграции; запись с итогом закрывает сообщения запуска.</summary>
		public static void FlushIntegrationLog(IntegrationLogBuilder logBuilder)
		{
			using (var ctx = CreateWellsiteContext())
				ctx.InsertOrReplace(logBuilder.Log);
			if (logBuilder.Log.isSuccess != null)
				while (Messages.TryDequeue(out _)) { }
		}
	}
}
