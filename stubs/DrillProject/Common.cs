// Stand-in for DrillProject.Common.Helper (DrillProject libraries, not served here): the range check
// that the Эталонный отчет uses to pick the plans of the report's years.
using System;

namespace DrillProject.Common.Helper
{
	public static class MathHelper
	{
		/// <summary>value lies in [min, max], bounds included.</summary>
		public static bool InRange<T>(T value, T min, T max) where T : IComparable<T>
		{
			return value.CompareTo(min) >= 0 && value.CompareTo(max) <= 0;
		}
	}
}
