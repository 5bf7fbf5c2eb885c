/*
 * Lists fixed REF_company_line.dbid values for contractor service lines that code refers to by
 * name, among them well drilling, mud work, casing cementing, liner rigging, supervising and bit
 * supply.
 */
using System;

namespace Crs.Db.Integration.Smb
{
	/// <summary>Направления (линии услуг) подрядчиков, которые код называет по имени.</summary>
	public static class ref_company_line
	{
		public static readonly Guid бурение_скважин = new Guid("4E5F6071-8B9C-4DAE-9F10-000000000001");
		public static readonly Guid ННБ = new Guid("4E5F6071-8B9C-4DAE-9F10-000000000002");
		public static readonly Guid работа_с_буровым_раствором = new Guid("4E5F6071-8B9C-4DAE-9F10-000000000003");
		public static readonly Guid цементирование_колонн = new Guid("4E5F6071-8B9C-4DAE-9F10-000000000004");
		public static readonly Guid оснастка_хвостовика = new Guid("4E5F6071-8B9C-4DAE-9F10-000000000005");
		public static readonly Guid супервайзинг = new Guid("4E5F6071-8B9C-4DAE-9F10-000000000006");
		public static readonly Guid поставщик_долот = new Guid("4E5F6071-8B9C-4DAE-9F10-000000000007");
		/// <summary>
		/// ГТИ and ГТИ_на_скважине are two separate ids, so a test for one does not match rows
		/// carrying the other.
		/// </summary>
		public static readonly Guid ГТИ = new Guid("4E5F6071-8B9C-4DAE-9F10-000000000008");
		public static readonly Guid ГТИ_на_скважине = new Guid("4E5F6071-8B9C-4DAE-9F10-000000000009");
	}
}
