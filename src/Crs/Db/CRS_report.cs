/*
 * Maps one row per report request, holding the period, the objects and arguments it covers, and,
 * once built, the report file as bytes with its extension.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Запрос на построение отчета и построенный отчет.</summary>
	[Table("CRS_report")]
	public class CRS_report
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid uidReport { get; set; }
		[Column] public string creatorName { get; set; }
		[Column] public string editorName { get; set; }
		[Column] public DateTime timeCreation { get; set; }
		[Column] public DateTime timeEditing { get; set; }
		[Column] public DateTime dateFrom { get; set; }
		[Column] public DateTime inclusiveDateTo { get; set; }
		[Column] public Guid objectsType { get; set; }
		/// <summary>Идентификаторы объектов через ';'.</summary>
		[Column] public string objects { get; set; }
		[Column] public string name { get; set; }
		[Column] public string reportArgs { get; set; }
		[Column] public DateTime? timeCreationBegin { get; set; }
		[Column] public DateTime? timeCreationEnd { get; set; }
		[Column] public string reportExtension { get; set; }
		/// <summary>
		/// Kept in the row itself as a byte array; reportExtension above names its file type.
		/// </summary>
		[Column] public byte[] reportBytes { get; set; }
	}
}
