// Stand-in for DrillProject.Data.Setting and DrillProject.Common.Helper (DrillProject libraries, not
// served): the user settings of the plan schedules (work colours, shape captions, report
// signatures) and the choice of a work's colour, as the plan schedule builders use them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DrillProject.Data.Setting
{
	/// <summary>Colours and hatch of a work's bar, for the work alone or for wells of given traits.</summary>
	public class SettingWorkColor
	{
		/// <summary>The colours of a work that no setting names: black border and text on white.</summary>
		public static readonly SettingWorkColor Default = new SettingWorkColor { BackgroundColorArgb = unchecked((int) 0xFFFFFFFF), BorderColorArgb = unchecked((int) 0xFF000000), TextColorArgb = unchecked((int) 0xFF000000), IsBase = true };

		public Guid WorkId { get; set; }
		public Guid? WellKindId { get; set; }
		public Guid? WellCategoryId { get; set; }
		public Guid? FormationId { get; set; }
		/// <summary>Rig move distance, m: the setting holds for moves up to it.</summary>
		public double? Movement { get; set; }
		/// <summary>Well offset range, m.</summary>
		public double? OffsetFrom { get; set; }
		public double? OffsetTo { get; set; }
		public bool? HasPilot { get; set; }
		public bool? HasGas { get; set; }
		public bool? HasHydrofracturing { get; set; }
		/// <summary>Geological target (0: any).</summary>
		public int IdGeoTarget { get; set; }
		/// <summary>The work's setting for wells that no other setting of the work fits.</summary>
		public bool IsBase { get; set; }
		public int HatchStyle { get; set; }
		public int TextColorArgb { get; set; }
		public int ForegroundColorArgb { get; set; }
		public int BorderColorArgb { get; set; }
		public int BackgroundColorArgb { get; set; }
	}

	/// <summary>What a user shows on a work's bar in a plan schedule (TypeReport: the schedule).</summary>
	public class SettingGraphicParam
	{
		public Guid? PlanId { get; set; }
		public string UserId { get; set; }
		public int TypeReport { get; set; }
		public Guid WorkId { get; set; }
		public bool? NumberWell { get; set; }
		public bool? Penetration { get; set; }
		public bool? Duration { get; set; }
		public bool? Datetime { get; set; }
	}

	public enum SettingReportSignatureHorizontalAlignment
	{
		Left = 1,
		Левый = Left,
		Center = 0,
		Центральный = Center,
		Right = 2,
		Правый = Right,
	}

	public enum SettingReportSignatureVerticalAlignment
	{
		Top = 1,
		Верхний = Top,
		Bottom = 0,
		Нижний = Bottom,
	}

	/// <summary>A signature of a company's reports: who signs (name, position) and where.</summary>
	public class SettingReportSignature
	{
		public Guid? CompanyId { get; set; }
		public string Name { get; set; }
		public Guid? PositionId { get; set; }
		public int Order { get; set; }
		public SettingReportSignatureHorizontalAlignment HorizontalAlignment { get; set; }
		public SettingReportSignatureVerticalAlignment VerticalAlignment { get; set; }
	}
}

namespace DrillProject.Common.Helper
{
	using DrillProject.Data.Setting;

	public static class WorkColorHelper
	{
		/// <summary>
		/// The setting of a work for a well: of the work's settings whose every given trait fits the
		/// well (kind, category, offset range, gas, pilot, hydrofracturing, geological target, and for
		/// a rig move its distance up to the setting's), the one that names the most traits; else,
		/// when useBase, the work's base setting; else SettingWorkColor.Default.
		/// </summary>
		public static SettingWorkColor GetColor(IEnumerable<SettingWorkColor> settings, Guid workId, double? movement,
			Guid? wellKindId, Guid? wellCategoryId, double? offset, bool hasGas, bool hasPilot, bool hasHydrofracturing,
			int? idGeoTarget, bool useBase = true)
		{
			var workSettings = settings.Where(f => f.WorkId == workId).ToArray();
			var fitting = workSettings
				.Where(f => !f.IsBase)
				.Where(f => f.WellKindId == null || f.WellKindId == wellKindId)
				.Where(f => f.WellCategoryId == null || f.WellCategoryId == wellCategoryId)
				.Where(f => f.OffsetFrom == null || offset >= f.OffsetFrom)
				.Where(f => f.OffsetTo == null || offset <= f.OffsetTo)
				.Where(f => f.HasGas == null || f.HasGas == hasGas)
				.Where(f => f.HasPilot == null || f.HasPilot == hasPilot)
				.Where(f => f.HasHydrofracturing == null || f.HasHydrofracturing == hasHydrofracturing)
				.Where(f => f.IdGeoTarget == 0 || f.IdGeoTarget == idGeoTarget)
				.Where(f => f.Movement == null || movement <= f.Movement)
				.OrderByDescending(f => new object[] { f.WellKindId, f.WellCategoryId, f.OffsetFrom, f.OffsetTo, f.HasGas, f.HasPilot, f.HasHydrofracturing, f.Movement }.Count(v => v != null) + (f.IdGeoTarget != 0 ? 1 : 0))
				.FirstOrDefault();
			return fitting ?? (useBase ? workSettings.FirstOrDefault(f => f.IsBase) : null) ?? SettingWorkColor.Default;
		}
	}
}
