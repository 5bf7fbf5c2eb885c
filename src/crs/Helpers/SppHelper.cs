using System;
using System.Linq;

namespace crs.Helpers
{
	/// <summary>Элементы СПП САП.</summary>
	public static class SppHelper
	{
		/// <summary>
		/// Вид бурения по коду элемента СПП: одна из частей кода (между точками, дефисами, "/" или
		/// пробелами) - краткое имя вида бурения (ЭБ, ЗБС, ПРБ, Угл, ВЗС), без учета регистра. Код без
		/// такой части - эксплуатационное бурение.
		/// </summary>
		public static DrillTypeEnum GetDrillTypeFromSpp(this string spp)
		{
			var parts = (spp ?? "").Split('.', '-', '/', ' ');
			foreach (DrillTypeEnum type in Enum.GetValues(typeof(DrillTypeEnum)))
			{
				var shortName = type.GetEnumDisplayName(true).TrimEnd('.');
				if (parts.Any(f => string.Equals(f, shortName, StringComparison.OrdinalIgnoreCase)))
					return type;
			}
			return DrillTypeEnum.Eb;
		}
	}
}
