// Stand-in for CodeJam (not served by NuGet here): only the members this project calls,
// written from their callers.
using System;
using System.IO;
using System.Text;

namespace CodeJam
{
	/// <summary>Temporary files that are deleted on dispose.</summary>
	public static class TempData
	{
		public static TempFile CreateFile()
		{
			return new TempFile(System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".tmp"));
		}

		public sealed class TempFile : IDisposable
		{
			public TempFile(string path) { Path = path; }
			public string Path { get; }
			public void Dispose()
			{
				if (File.Exists(Path)) File.Delete(Path);
			}
		}
	}

	public static class ExceptionExtensions
	{
		/// <summary>The exception with its inner exceptions and stack traces, for the log.</summary>
		public static string ToDiagnosticString(this Exception exception)
		{
			var sb = new StringBuilder();
			for (var e = exception; e != null; e = e.InnerException)
				sb.AppendLine(e.GetType().FullName + ": " + e.Message).AppendLine(e.StackTrace);
			return sb.ToString();
		}
	}
}
