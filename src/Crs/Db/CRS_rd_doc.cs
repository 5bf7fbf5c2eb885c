using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Документ по объекту (работе на скважине): вид (RefDocObject) и дата.</summary>
	[Table("CRS_rd_doc")]
	public class CRS_rd_doc
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid uidObject { get; set; }
		[Column] public Guid uidDocType { get; set; }
		[Column] public DateTime? docDate { get; set; }
	}

	/// <summary>Виды документов по объекту (CRS_rd_doc.uidDocType).</summary>
	public static class RefDocObject
	{
		/// <summary>Акт приемки законченного строительством объекта КС-11.</summary>
		public static readonly Guid Кс11 = new Guid("6A7B8C9D-0E1F-4A2B-9C3D-000000000011");
		/// <summary>Акт приемки законченного строительством объекта приемочной комиссией КС-14.</summary>
		public static readonly Guid Кс14 = new Guid("6A7B8C9D-0E1F-4A2B-9C3D-000000000014");
		/// <summary>Акт КС-23.</summary>
		public static readonly Guid Кс23 = new Guid("6A7B8C9D-0E1F-4A2B-9C3D-000000000023");
	}
}
