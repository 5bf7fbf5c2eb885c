/*
 * Runs actions so that any exception is logged through NLog instead of escaping, turning trace
 * event types into NLog levels; SafeExecute reports success as a bool and can also collect the
 * error text.
 */
using System;
using System.Diagnostics;
using System.Text;
using NLog;

namespace crs.Helpers
{
	public static partial class CrsHelper
	{
		/// <summary>
		/// Fixed named logger, so every SafeExecute failure is logged under this name whatever the
		/// caller.
		/// </summary>
		private static readonly ILogger SafeLog = LogManager.GetLogger("crs.Helpers.CrsHelper");

		public static void WriteException(this ILogger logger, Exception exception, TraceEventType eventType, string message)
		{
			// A null message falls back to the exception's own message.
			logger.Log(ToLogLevel(eventType), exception, message ?? exception.Message);
		}

		public static bool SafeExecute(Action action)
		{
			return SafeExecute(action, TraceEventType.Error, null);
		}

		/// <summary>
		/// Выполняет action; исключение не выходит наружу, а пишется в журнал с уровнем eventType и в
		/// errors (если он задан). false - action завершилось исключением.
		/// </summary>
		public static bool SafeExecute(Action action, TraceEventType eventType, StringBuilder errors)
		{
			try
			{
				action();
				return true;
			}
			catch (Exception ex)
			{
				WriteException(SafeLog, ex, eventType, null);
				// ex.ToString() keeps the exception type and stack trace, not just the message.
				errors?.AppendLine(ex.ToString());
				return false;
			}
		}

		private static LogLevel ToLogLevel(TraceEventType eventType)
		{
			switch (eventType)
			{
				case TraceEventType.Critical: return LogLevel.Fatal;
				case TraceEventType.Error: return LogLevel.Error;
				case TraceEventType.Warning: return LogLevel.Warn;
				case TraceEventType.Information: return LogLevel.Info;
				// Verbose, Start, Stop and other activity types all become Debug.
				default: return LogLevel.Debug;
			}
		}
	}
}
