using System;

namespace crs.Helpers
{
	public static partial class DateUtils
	{
		/// <summary>Номер квартала даты (1-4).</summary>
		public static int Quarter(DateTime date)
		{
			return (date.Month - 1) / 3 + 1;
		}

		/// <summary>Номер квартала, если месяц даты последний в квартале (март, июнь, сентябрь, декабрь), иначе null.</summary>
		public static int? OnlyLastMonthQuarter(DateTime date)
		{
			return date.Month % 3 == 0 ? Quarter(date) : (int?)null;
		}
	}
}
