/*
 * Extension that lets callers enumerate a possibly null sequence without checking null.
 */
using System.Collections.Generic;
using System.Linq;

namespace crs.Common
{
	public static class EnumerableHelper
	{
		/// <summary>Пустая последовательность вместо null.</summary>
		public static IEnumerable<T> EmptyIfNull<T>(this IEnumerable<T> source)
		{
			return source ?? Enumerable.Empty<T>();
		}
	}
}
