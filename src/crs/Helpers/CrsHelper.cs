using System;
using System.Collections.Generic;
using NLog;

namespace crs.Helpers
{
	/// <summary>Общие вспомогательные методы: журнал и коллекции.</summary>
	public static partial class CrsHelper
	{
		public static void WriteEntry(ILogger logger, string message)
		{
			logger.Info(message);
		}

		public static void WriteException(this ILogger logger, Exception exception, string message = null)
		{
			logger.Error(exception, message ?? exception.Message);
		}

		public static void FlushLog()
		{
			LogManager.Flush();
		}

		public static HashSet<T> CrsToHashSet<T>(this IEnumerable<T> source)
		{
			return new HashSet<T>(source);
		}
	}
}
