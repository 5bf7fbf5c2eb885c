// Stand-in for CodeJam.Strings (CodeJam is not served by NuGet here): only the members this
// project calls, written from their callers.
using System.Collections.Generic;

namespace CodeJam.Strings
{
	public static class StringExtensions
	{
		/// <summary>The strings joined with the separator between them.</summary>
		public static string Join(this IEnumerable<string> values, string separator)
		{
			return string.Join(separator, values);
		}

		/// <summary>True for null or an empty string.</summary>
		public static bool IsNullOrEmpty(this string str)
		{
			return string.IsNullOrEmpty(str);
		}
	}
}
