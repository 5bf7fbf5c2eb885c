/*
 * Maps three settings tables: chart colours and hatching for a work, optionally narrowed by well
 * traits; which captions a user's chart shows for each work; and signatories placed on reports.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Цвета и штриховка работы на графиках (для работы или для скважин с указанными признаками).</summary>
	[Table("CRS_ui_work_settings")]
	public class CRS_ui_work_settings
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid uidWork { get; set; }
		/// <summary>
		/// The well-kind, category, formation, geo-target, movement, offset and flag columns are
		/// all nullable, so a row may leave any of them unset.
		/// </summary>
		[Column] public Guid? uidWellKind { get; set; }
		[Column] public Guid? uidWellCategory { get; set; }
		[Column] public Guid? uidFormation { get; set; }
		[Column] public int? uidGeoTarget { get; set; }
		[Column] public double? movement { get; set; }
		[Column] public double? offsetFrom { get; set; }
		[Column] public double? offsetTo { get; set; }
		[Column] public bool? hasPilot { get; set; }
		[Column] public bool? hasGas { get; set; }
		[Column] public bool? hasHydrofracturing { get; set; }
		[Column] public bool? isBase { get; set; }
		[Column] public int? hatchStyle { get; set; }
		/// <summary>
		/// Colours are stored as signed 32-bit ARGB integers, the layout
		/// System.Drawing.Color.ToArgb produces; an opaque colour has alpha 255 in the top byte and
		/// so is stored as a negative number.
		/// </summary>
		[Column] public int? textColorARGB { get; set; }
		[Column] public int? foregroundColorARGB { get; set; }
		[Column] public int? borderColorARGB { get; set; }
		[Column] public int? backgroundColorARGB { get; set; }
	}

	/// <summary>Подписи работ на графиках пользователя (uidTypeReport - график).</summary>
	[Table("CRS_ui_graphic_params_settings")]
	public class CRS_ui_graphic_params_settings
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid? uidDrillPlan { get; set; }
		/// <summary>
		/// uidUser is a string rather than a Guid like the other ids, and uidDrillPlan is optional.
		/// </summary>
		[Column] public string uidUser { get; set; }
		[Column] public int uidTypeReport { get; set; }
		[Column] public Guid uidWork { get; set; }
		[Column] public bool? numberWell { get; set; }
		[Column] public bool? penetration { get; set; }
		[Column] public bool? duration { get; set; }
		[Column] public bool? datetime { get; set; }
	}

	/// <summary>Подписи отчетов ДО: подписант, должность, место (1 - слева/вверху, 2 - справа).</summary>
	[Table("CRS_ui_report_signature_settings")]
	public class CRS_ui_report_signature_settings
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid? uidOwner { get; set; }
		[Column] public string name { get; set; }
		[Column] public Guid? uidPosition { get; set; }
		/// <summary>
		/// Per the summary, num 1 places a signatory left or top and 2 right; the two alignments
		/// are stored as plain integers.
		/// </summary>
		[Column] public int? num { get; set; }
		[Column] public int? horizontalAlignment { get; set; }
		[Column] public int? verticalAlignment { get; set; }
	}
}
