using System;
using System.Linq;

namespace crs.Helpers
{
	/// <summary>Элементы СПП (WorkBreakdownStructure) проводок САП.</summary>
	public static class SppHelper
	{
		private static readonly char[] Separators = { '-', '.', '/', '_', ' ' };

		/// <summary>
		/// Вид бурения по коду элемента СПП: часть кода (между "-", ".", "/", "_", пробелами) с кратким
		/// названием вида (ЭБ, ЗБС, ПРБ, Угл., ВЗС); код без такой части - эксплуатационное бурение.
		/// </summary>
		public static DrillTypeEnum GetDrillTypeFromSpp(this string spp)
		{
			var parts = (spp ?? "").Split(Separators, StringSplitOptions.RemoveEmptyEntries);
			foreach (var type in Enum.GetValues(typeof(DrillTypeEnum)).Cast<DrillTypeEnum>().Distinct())
			{
				var shortName = type.GetEnumDisplayName(true).TrimEnd('.');
				if (parts.Any(f => string.Equals(f, shortName, StringComparison.OrdinalIgnoreCase)))
					return type;
			}
			return DrillTypeEnum.Eb;
		}
	}
}
