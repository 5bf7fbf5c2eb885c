/*
 * Extension method that returns midnight of a date's day, keeping its Kind.
 */
using System;

namespace crs.Helpers
{
	public static partial class DateUtils
	{
		/// <summary>Полночь дня даты.</summary>
		public static DateTime StartOfDay(this DateTime date)
		{
			return date.Date;
		}
	}
}
