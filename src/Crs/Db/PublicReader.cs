using System;
using System.Collections.Generic;
using System.Linq;

namespace Crs.Db
{
	/// <summary>Чтение данных бурения.</summary>
	public class PublicReader
	{
		public class DepthMark
		{
			public Guid uidSmbGtm;
			public double effPenetrationActual;
		}

		/// <summary>
		/// Эффективная проходка (без причины перебуривания) каждых суток в [from, to) по работам
		/// (CRS_smb_well_penetration).
		/// </summary>
		public IEnumerable<DepthMark> GetHookLoadDepthAndAbsoluteMark(DateTime from, DateTime to, DrillingDataContext ctx)
		{
			return ctx.CRS_smb_well_penetration
				.Where(f => f.year >= from.Year && f.year <= to.Year)
				.ToArray()
				.Where(f => new DateTime(f.year, f.month, f.day) >= from.Date && new DateTime(f.year, f.month, f.day) < to)
				.Select(f => new DepthMark { uidSmbGtm = f.uidSmbGtm, effPenetrationActual = f.drillReason == Guid.Empty ? f.penetration : 0 })
				.ToArray();
		}
	}
}
