/*
 * Times the code between construction and Dispose, typically a using block, and logs a warning
 * with the elapsed milliseconds when it exceeds the threshold.
 */
using System;
using System.Diagnostics;
using NLog;

namespace crs.Helpers
{
	/// <summary>Пишет в журнал время выполнения блока запросов, если оно больше порога (мс).</summary>
	public sealed class QueryMonitor : IDisposable
	{
		private static readonly ILogger Log = LogManager.GetCurrentClassLogger();
		/// <summary>
		/// Starts at construction, so timing begins when the monitor is created.
		/// </summary>
		private readonly Stopwatch _watch = Stopwatch.StartNew();
		private readonly long _thresholdMs;

		public QueryMonitor(long thresholdMs)
		{
			_thresholdMs = thresholdMs;
		}

		public void Dispose()
		{
			// Strictly greater: a block lasting exactly the threshold is not logged.
			if (_watch.ElapsedMilliseconds > _thresholdMs)
				Log.Warn($"Запросы выполнялись {_watch.ElapsedMilliseconds} мс (порог {_thresholdMs} мс)");
		}
	}
}
