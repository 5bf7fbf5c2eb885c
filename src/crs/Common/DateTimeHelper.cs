using System;

namespace crs.Common
{
	/// <summary>Сравнение интервалов времени.</summary>
	public static class DateTimeHelper
	{
		/// <summary>Пересекаются ли интервалы [begin1, end1] и [begin2, end2] (концы включаются).</summary>
		public static bool IsOverlap(DateTime begin1, DateTime end1, DateTime begin2, DateTime end2)
		{
			return begin1 <= end2 && begin2 <= end1;
		}
	}
}
