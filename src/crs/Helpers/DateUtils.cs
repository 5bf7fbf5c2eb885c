using System;

namespace crs.Helpers
{
	/// <summary>Границы периодов.</summary>
	public static partial class DateUtils
	{
		/// <summary>31 декабря года даты.</summary>
		public static DateTime EndOfYear(this DateTime date)
		{
			return new DateTime(date.Year, 12, 31);
		}
	}
}
