using System;
using System.Collections.Generic;
using System.Linq;
using Crs.Db;
using crs.Api;

namespace crs.Helpers
{
	public static partial class CrsDataHelper
	{
		/// <summary>
		/// Транспортно-заготовительные расходы на МТО в проводках saps по месяцам: (первое число месяца,
		/// ТЗР бурения, ТЗР освоения).
		/// </summary>
		public static IEnumerable<Tuple<DateTime, double, double>> GetMtoTzr(CrsContext ctx, IvSapAmmountBySet[] saps)
		{
			return saps
				.Where(f => f.UidSubSet == TblSapCalculationSet.БурениеМТО_ТЗР || f.UidSubSet == TblSapCalculationSet.ОсвоениеМтоТзр)
				.GroupBy(f => new DateTime(f.Year, f.Month, 1))
				.Select(g => Tuple.Create(g.Key,
					g.Where(f => f.UidSubSet == TblSapCalculationSet.БурениеМТО_ТЗР).Sum(f => f.Ammount),
					g.Where(f => f.UidSubSet == TblSapCalculationSet.ОсвоениеМтоТзр).Sum(f => f.Ammount)));
		}
	}
}
