// Stand-in for CodeJam.Collections (CodeJam is not served by NuGet here): only the members this
// project calls, written from their callers.
using System.Collections.Generic;
using System.Linq;

namespace CodeJam.Collections
{
	public struct IndexedItem<T>
	{
		public IndexedItem(T item, int index)
		{
			Item = item;
			Index = index;
		}

		public T Item { get; }
		public int Index { get; }
	}

	public static class EnumerableExtensions
	{
		/// <summary>Pairs each item with its 0-based position.</summary>
		public static IEnumerable<IndexedItem<T>> WithIndex<T>(this IEnumerable<T> source)
		{
			return source.Select((item, index) => new IndexedItem<T>(item, index));
		}
	}
}

namespace CodeJam.Collections
{
	/// <summary>Shared empty arrays.</summary>
	public static class Array<T>
	{
		public static readonly T[] Empty = new T[0];
	}
}
