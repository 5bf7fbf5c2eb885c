// Stand-in for CodeJam ranges, dates, arithmetic and reflection (CodeJam is not served by NuGet
// here): only the members DrillProjectTest calls, written from their callers.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;

namespace CodeJam.Ranges
{
	/// <summary>A range boundary: its value.</summary>
	public struct RangeBoundary<T>
	{
		public RangeBoundary(T value) { Value = value; }
		public T Value { get; }
	}

	/// <summary>A closed range [From, To].</summary>
	public struct Range<T>
	{
		public Range(T from, T to)
		{
			From = new RangeBoundary<T>(from);
			To = new RangeBoundary<T>(to);
		}

		public RangeBoundary<T> From { get; }
		public RangeBoundary<T> To { get; }
	}

	public static class Range
	{
		public static Range<T> Create<T>(T from, T to) => new Range<T>(from, to);
	}
}

namespace CodeJam.Dates
{
	using CodeJam.Ranges;

	public static class DateRangeExtensions
	{
		/// <summary>The range cut at each new year: one piece per calendar year it touches.</summary>
		public static IEnumerable<Range<DateTime>> SplitByYears(this Range<DateTime> range)
		{
			var from = range.From.Value;
			var to = range.To.Value;
			while (from.Year < to.Year)
			{
				var yearEnd = new DateTime(from.Year + 1, 1, 1);
				yield return Range.Create(from, yearEnd.AddTicks(-1));
				from = yearEnd;
			}
			yield return Range.Create(from, to);
		}
	}
}

namespace CodeJam.Arithmetic
{
	public static class Operators<T>
	{
		/// <summary>Equality of two values by the type's default comparer.</summary>
		public static bool AreEqual(T a, T b) => EqualityComparer<T>.Default.Equals(a, b);
	}
}

namespace CodeJam.Reflection
{
	public static class InfoOf<T>
	{
		/// <summary>The property that the selector reads.</summary>
		public static PropertyInfo Property<TValue>(Expression<Func<T, TValue>> selector)
		{
			var body = selector.Body is UnaryExpression u ? u.Operand : selector.Body;
			return (PropertyInfo) ((MemberExpression) body).Member;
		}
	}
}
