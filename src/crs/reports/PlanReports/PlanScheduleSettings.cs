using System;
using System.Collections.Generic;
using System.Linq;
using Crs.Db;
using DrillProject.Data.Reference;
using DrillProject.Data.Setting;

namespace crs.reports.PlanReports
{
	/// <summary>
	/// The settings that the plan schedules built here (График строительства скважин ЭБ, Сравнение
	/// графиков строительства скважин) read: work colours, the user's captions of works, the DZO's
	/// signatures and the signers' positions, in the forms that ГрафикПрб and the оперативный график
	/// read them.
	/// </summary>
	internal static class PlanScheduleSettings
	{
		/// <summary>CRS_ui_graphic_params_settings.uidTypeReport of the schedules (ГрафикПрб reads 1).</summary>
		public const int ГрафСтрваСкважинЭб = 2;
		public const int СравнениеГрафиков = 3;

		public static List<SettingWorkColor> WorkColors(CrsContext ctx)
		{
			return ctx.CRS_ui_work_settings.Select(f => new SettingWorkColor
			{
				WorkId = f.uidWork,
				WellKindId = f.uidWellKind,
				WellCategoryId = f.uidWellCategory,
				TextColorArgb = f.textColorARGB ?? 0,
				Movement = f.movement,
				IsBase = f.isBase ?? false,
				HatchStyle = f.hatchStyle ?? 0,
				HasPilot = f.hasPilot,
				HasGas = f.hasGas,
				HasHydrofracturing = f.hasHydrofracturing,
				FormationId = f.uidFormation,
				IdGeoTarget = f.uidGeoTarget ?? 0,
				ForegroundColorArgb = f.foregroundColorARGB ?? 0,
				BorderColorArgb = f.borderColorARGB ?? 0,
				BackgroundColorArgb = f.backgroundColorARGB ?? 0,
				OffsetFrom = f.offsetFrom,
				OffsetTo = f.offsetTo,
			}).ToList();
		}

		/// <summary>The user's captions of works on the schedule typeReport, one per work.</summary>
		public static Dictionary<Guid, SettingGraphicParam> GraphicParams(CrsContext ctx, string user, int typeReport)
		{
			return ctx.CRS_ui_graphic_params_settings
				.Where(f => f.uidUser == user && f.uidTypeReport == typeReport)
				.Select(f => new SettingGraphicParam
				{
					PlanId = f.uidDrillPlan,
					UserId = f.uidUser,
					TypeReport = f.uidTypeReport,
					NumberWell = f.numberWell,
					Penetration = f.penetration,
					Duration = f.duration,
					Datetime = f.datetime,
					WorkId = f.uidWork,
				})
				.AsEnumerable()
				.Distinct(f => f.WorkId)
				.ToDictionary(f => f.WorkId);
		}

		/// <summary>
		/// The signatures of the companies' reports in their order: horizontal 1 left, 2 right, else
		/// centre; vertical 1 top, else bottom.
		/// </summary>
		public static SettingReportSignature[] Signatures(CrsContext ctx, Guid[] companies)
		{
			return ctx.CRS_ui_report_signature_settings
				.Where(f => f.uidOwner != null && companies.Contains(f.uidOwner.Value))
				.OrderBy(f => f.num)
				.AsEnumerable()
				.Select(f => new SettingReportSignature
				{
					CompanyId = f.uidOwner,
					Name = f.name,
					PositionId = f.uidPosition,
					Order = f.num ?? 0,
					HorizontalAlignment = f.horizontalAlignment == 1 ? SettingReportSignatureHorizontalAlignment.Left
						: f.horizontalAlignment == 2 ? SettingReportSignatureHorizontalAlignment.Right
						: SettingReportSignatureHorizontalAlignment.Center,
					VerticalAlignment = f.verticalAlignment == 1 ? SettingReportSignatureVerticalAlignment.Top : SettingReportSignatureVerticalAlignment.Bottom,
				})
				.ToArray();
		}

		public static Dictionary<Guid, RefPosition> Positions(CrsContext ctx)
		{
			return ctx.CRS_ref_position.AsEnumerable()
				.Select(p => new RefPosition { Id = p.hid ?? Guid.Empty, Name = p.value })
				.Distinct(f => f.Id)
				.ToDictionary(f => f.Id);
		}
	}
}
