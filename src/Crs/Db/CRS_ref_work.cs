/*
 * Maps six small reference tables for works, well kinds, well categories, formations, signer
 * positions and well owners. Most pair a Guid dbid key with one text value; well kinds add an
 * abbreviation and owners use name instead.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Вид работы (бурение, освоение, передвижка...): ids - DrillProject.Data.Reference.RefWork.</summary>
	[Table("CRS_ref_work")]
	public class CRS_ref_work
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public string value { get; set; }
	}

	/// <summary>Вид скважины (наклонно-направленная, горизонтальная...).</summary>
	[Table("CRS_ref_well_kind")]
	public class CRS_ref_well_kind
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public string value { get; set; }
		[Column] public string abbrValue { get; set; }
	}

	/// <summary>Категория скважины.</summary>
	[Table("CRS_ref_well_category")]
	public class CRS_ref_well_category
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public string value { get; set; }
	}

	/// <summary>Пласт (опорный геологический объект).</summary>
	[Table("CRS_ref_formation")]
	public class CRS_ref_formation
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public string value { get; set; }
	}

	/// <summary>Должность подписанта отчетов.</summary>
	[Table("CRS_ref_position")]
	public class CRS_ref_position
	{
		/// <summary>
		/// Unlike the other classes here, no column is marked as primary key, and hid is nullable,
		/// so rows cannot be addressed by key through this mapping.
		/// </summary>
		[Column] public Guid? hid { get; set; }
		[Column] public string value { get; set; }
	}

	/// <summary>Владелец скважин (ДО).</summary>
	[Table("REF_v_well_owner")]
	public class REF_v_well_owner
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public string name { get; set; }
	}
}
