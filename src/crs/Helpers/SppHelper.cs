using System;
using System.Collections.Generic;
using System.Linq;

namespace crs.Helpers
{
	/// <summary>Элементы СПП САП.</summary>
	public static class SppHelper
	{
		private static readonly TimeSpan MapLifetime = TimeSpan.FromMinutes(5);
		private static readonly object MapLock = new object();
		private static Tuple<DateTime, Dictionary<string, DrillTypeEnum>> _sppDrillTypes;

		/// <summary>
		/// Вид бурения элемента СПП: вид бурения скважин (CRS_smb_well), связанных с ним (CRS_sap_spp); несвязанный
		/// элемент - эксплуатационное бурение. Соответствие перечитывается раз в 5 минут.
		/// </summary>
		public static DrillTypeEnum GetDrillTypeFromSpp(this string spp)
		{
			lock (MapLock)
			{
				if (_sppDrillTypes == null || DateTime.Now - _sppDrillTypes.Item1 > MapLifetime)
				{
					using (var ctx = CrsDataHelper.CreateWellsiteContext())
						_sppDrillTypes = Tuple.Create(DateTime.Now,
							(from l in ctx.CRS_sap_spp
							 from w in ctx.CRS_smb_well.Where(w => w.uidSmbGtm == l.uidSmbGtm)
							 select new { l.uidSpp, w.drillType })
							.ToArray()
							.Where(f => f.uidSpp != null)
							.GroupBy(f => f.uidSpp)
							.ToDictionary(f => f.Key, f => (DrillTypeEnum) f.Min(g => g.drillType)));
				}
				return spp != null ? _sppDrillTypes.Item2.CrsGetValueOrDefault(spp, DrillTypeEnum.Eb) : DrillTypeEnum.Eb;
			}
		}
	}
}
