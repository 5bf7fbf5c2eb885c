using System;

namespace Crs.Db
{
	public partial class TblSapCalculationSet
	{
		/// <summary>Услуги комплекса "Бурение" (uidParent = Бурение), по которым отчеты делят затраты подрядчиков.</summary>
		public static readonly Guid БурениеПодрядчикПоБурению = new Guid("7E3F4050-9C6D-4E7F-B021-000000000001");
		public static readonly Guid БурениеЦементирование = new Guid("7E3F4050-9C6D-4E7F-B021-000000000002");
		public static readonly Guid БурениеДолотноеСопровождение = new Guid("7E3F4050-9C6D-4E7F-B021-000000000003");
		public static readonly Guid БурениеРастворноеСопровождение = new Guid("7E3F4050-9C6D-4E7F-B021-000000000004");
		public static readonly Guid БурениеНнбТелеметрия = new Guid("7E3F4050-9C6D-4E7F-B021-000000000005");
		public static readonly Guid БурениеПодрядчикПоСупервайзингу = new Guid("7E3F4050-9C6D-4E7F-B021-000000000006");
	}
}
