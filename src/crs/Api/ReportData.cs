using System;
using Crs.Db;

namespace crs.Api
{
	/// <summary>Запрос отчета: форма, период, объекты и состояние построения.</summary>
	public class ReportData
	{
		/// <summary>Тип объектов "организация".</summary>
		public static readonly Guid Company = v_company_structure.company;

		public Guid Dbid { get; set; }
		public Guid ReportID { get; set; }
		public DateTime DateFrom { get; set; }
		public DateTime InclusiveDateTo { get; set; }
		public Guid ObjectsType { get; set; }
		public Guid[] Objects { get; set; }
		public bool IsReady { get; set; }
		public string ReportName { get; set; }
		/// <summary>Дополнительные параметры отчета (JSON).</summary>
		public string Args { get; set; }
		/// <summary>Адрес готового отчета во внешней системе.</summary>
		public string AbsoluteUri { get; set; }
	}
}
