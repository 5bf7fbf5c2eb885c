using System;

namespace Crs.Db
{
	public partial class TblSapCalculationSet
	{
		/// <summary>Комплексы услуг, по которым считаются затраты скважины (WellInfo).</summary>
		public static readonly Guid Бурение = new Guid("7C1E2D30-4A5B-4C6D-8E9F-000000000001");
		public static readonly Guid Освоение = new Guid("7C1E2D30-4A5B-4C6D-8E9F-000000000002");
		public static readonly Guid Вмр = new Guid("7C1E2D30-4A5B-4C6D-8E9F-000000000003");
	}
}
