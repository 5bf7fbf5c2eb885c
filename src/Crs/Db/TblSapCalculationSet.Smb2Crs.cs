using System;

namespace Crs.Db
{
	public partial class TblSapCalculationSet
	{
		/// <summary>Статьи калькуляции, по подрядчикам которых интеграция СМБ заполняет исполнителей ВМР и освоения.</summary>
		public static readonly Guid ВмрМонтаж = new Guid("7D2E3F40-8B5C-4D6E-AF10-000000000001");
		public static readonly Guid ОсвоениеСтоимостьУслугБригадОсвоенияТкрс = new Guid("7D2E3F40-8B5C-4D6E-AF10-000000000002");
	}
}
