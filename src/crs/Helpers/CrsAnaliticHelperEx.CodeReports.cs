using System;
using crs.Api;

namespace crs.Helpers
{
	public static partial class CrsAnaliticHelperEx
	{
		/// <summary>
		/// Функции группировки по периодам: месяц -> первый месяц его периода, год -> год периода,
		/// дата -> та же дата следующего периода (год, квартал; иначе месяц).
		/// </summary>
		public static void GetPeriodFunctions(ParameterOut.PeriodGroupModeEnum mode, out Func<int, int> monthSelector,
			out Func<int, int> yearSelector, out Func<DateTime, DateTime> nextPeriod)
		{
			yearSelector = year => year;
			switch (mode)
			{
				case ParameterOut.PeriodGroupModeEnum.Year:
					monthSelector = month => 1;
					nextPeriod = date => date.AddYears(1);
					break;
				case ParameterOut.PeriodGroupModeEnum.Quarter:
					monthSelector = month => (month - 1) / 3 * 3 + 1;
					nextPeriod = date => date.AddMonths(3);
					break;
				default:
					monthSelector = month => month;
					nextPeriod = date => date.AddMonths(1);
					break;
			}
		}
	}
}
