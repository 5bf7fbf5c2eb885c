using System;
using System.Linq;
using crs;

namespace Crs.Db
{
	public partial class TblSapCalculationSet
	{
		/// <summary>Комплексы услуг, затраты которых входят в форму ДН-7 (свойство: их поля заданы в другой части класса).</summary>
		public static Guid?[] Dn7Categories => new Guid?[] { Бурение, Освоение, Вмр };

		/// <summary>Затраты входят в ДН-7: комплекс ДН-7, не кредит ПЦ, бурение не ПРБ.</summary>
		public static bool IsDn7Item(DrillTypeEnum drillType, Guid? calculatedCategory, bool isCreditPc)
		{
			return drillType != DrillTypeEnum.Prb && Dn7Categories.Contains(calculatedCategory) && !isCreditPc;
		}
	}
}
