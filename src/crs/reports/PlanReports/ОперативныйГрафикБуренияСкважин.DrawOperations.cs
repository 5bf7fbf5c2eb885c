/*
 * Paints one row of the yearly schedule sheet, with one coloured cell range for each qualifying
 * well work in the given year. DrawOperations takes the works that overlap the year and drops the
 * excluded work kinds. It clamps and rounds their dates in place, then maps them onto a fixed
 * 366-day column grid. It fills each range with the colours and hatch from GetWorkSetting, and
 * returns the work/setting pairs it used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using crs.Helpers;
using crs.Api;
using crs.model;
using crs.model.Reports;
using System.Runtime.InteropServices;

using System.Drawing;
using Crs.Db;
using DrillProject.Chart.Base;
using DrillProject.Data.Reference;
using DrillProject.Data.Setting;
using static crs.reports.CrsExcelHelperBase;

namespace crs.reports.PlanReports
{
	internal sealed partial class ОперативныйГрафикБуренияСкважин : CrsExcelReportBuilderBase
	{
		private static Dictionary<Guid, RefPosition> _refPositionDictionary = new Dictionary<Guid, RefPosition>();
		private static Dictionary<Guid, CRS_ref_work> _refWorkDictionary = new Dictionary<Guid, CRS_ref_work>();
		private static Dictionary<Guid, CRS_ref_well_kind> _refWellKindDictionary = new Dictionary<Guid, CRS_ref_well_kind>();
		private static Dictionary<Guid, CRS_smb_well_stage> _explCasingDiam = new Dictionary<Guid, CRS_smb_well_stage>();
		private static Dictionary<Guid, CRS_ref_well_category> _refWellCategoryDictionary = new Dictionary<Guid, CRS_ref_well_category>();
		private static Dictionary<Guid, CRS_ref_formation> _refFormationDictionary = new Dictionary<Guid, CRS_ref_formation>();
		private List<Tuple<Guid, SettingWorkColor>> DrawOperations(
			int sheetNum,
			PlanWellInfo[] wells,
			int row,
			int year,
			int planMonth)
		{
			DateTime startOfYear = new DateTime(year, 1, 1);
			List<Tuple<Guid, SettingWorkColor>> list = new List<Tuple<Guid, SettingWorkColor>>();
			// The assignments below compile only because work is a reference type, so the clamping
			// and rounding change the caller's well objects.
			var tuples = wells.SelectMany(well => well.Works.Select(work => new { work, well }))
				.Where(f => f.work.RefWorkId != null)
				.Where(f => f.work.BeginDate <= startOfYear.EndOfYear() && f.work.EndDate >= startOfYear)
				.Where(f => !(f.work.RefWorkId == RefWork.Бурение || f.work.RefWorkId == RefWork.Передвижка

							|| f.work.RefWorkId == RefWork.Стаскивание || f.work.RefWorkId == RefWork.Мобилизация
							|| f.work.RefWorkId == RefWork.Демобилизация || f.work.RefWorkId == RefWork.Монтаж
							|| f.work.RefWorkId == RefWork.Демонтаж || f.work.RefWorkId == RefWork.КонсервацияСкважины
							|| f.work.RefWorkId == RefWork.ЛиквидацияСкважины
							|| f.work.RefWorkId == RefWork.СтроительствоДорог))
				.OrderBy(f => f.work.BeginDate)
				.ToArray();
			tuples.ForEach(f =>
			{
				// An end after the year becomes Jan 1 of the next year, which acts as an exclusive
				// end.
				if (f.work.BeginDate < startOfYear)
					f.work.BeginDate = startOfYear;

				if (f.work.EndDate > startOfYear.EndOfYear())
					f.work.EndDate = startOfYear.AddYears(1);
				// Rounds to the nearest midnight at noon: 13:00 on Mar 5 becomes Mar 6 00:00,
				// while 11:00 becomes Mar 5 00:00.
				if (f.work.BeginDate.TimeOfDay.Hours < 12)
					f.work.BeginDate = f.work.BeginDate.StartOfDay();
				else
					f.work.BeginDate = f.work.BeginDate.StartOfDay().AddDays(1);
				if (f.work.EndDate.TimeOfDay.Hours < 12)
					f.work.EndDate = f.work.EndDate.StartOfDay();
				else
					f.work.EndDate = f.work.EndDate.StartOfDay().AddDays(1);
			});
			// This is the number of leading non-day columns before the grid, 10 on the first sheet
			// and 8 on the others.
			int num = sheetNum > 1 ? 8 : 10;
			// Works that round to zero length are skipped and add nothing to the returned list.
			foreach (var f in tuples.Where(f => f.work.BeginDate != f.work.EndDate))
			{
				SettingWorkColor workSetting = GetWorkSetting(f.work, f.well);
				// The pair is added before the num2 range check, so works starting past the grid
				// are still returned, and repeated work ids are kept.
				list.Add(new Tuple<Guid, SettingWorkColor>(f.work.RefWorkId.Value, workSetting));
				// In a year not divisible by 4, dates after Feb 28 shift by one day so every year
				// uses a Feb 29 column. For Mar 1 2023, 59 + 1 = 60, the same column as Mar 1
				// 2024.
				int num2 = (f.work.BeginDate - startOfYear).Days
						   + (year % 4 == 0 || !(f.work.BeginDate > new DateTime(year, 2, 28)) ? 0 : 1);
				// This is the inclusive last column. For Feb 27 to Mar 2 2023: 57 + 3 - 1 + 1 =
				// 60, Mar 1's column.
				int num3 = (f.work.EndDate - f.work.BeginDate).Days + num2 - 1
						   + (year % 4 == 0 ||
							  !(f.work.BeginDate <= new DateTime(year, 2, 28))
							  || !(f.work.EndDate > new DateTime(year, 2, 28))
								? 0
								: 1);
				if (num2 <= 366)
				{
					int columnFrom = num2 + num;
					int columnTo = num3 + num;
					//заголовок
					if (f.work.RefWorkId != null
					    && f.work.RefWorkId == RefWork.Бурение)
					{
						SetExcelValue(GetWorksheet(sheetNum), columnFrom, row - 1, f.well.WellName);
						SetCellStyle(GetWorksheet(sheetNum), Help.GetColumnByNumber(columnFrom), row - 1,
							fontStyle: f.work.BeginDate.Month > planMonth
								? new[] {FontStyle.Underline, FontStyle.Italic, FontStyle.Bold}
								: new[] {FontStyle.Bold});
						if (f.well.GrpCount > 0)
						{
							SetExcelValue(GetWorksheet(sheetNum), columnFrom, row + 1,
								f.well.GrpCount == 1 ? "ГРП" : "МГРП");
							SetCellStyle(GetWorksheet(sheetNum), Help.GetColumnByNumber(columnFrom), row + 1,
								fontStyle: new[] {FontStyle.Bold});
						}
						;
					}

					// HatchStyle values missing from _patternsCell fall back to a solid fill, and
					// a pattern colour is set only when HatchStyle is positive.
					SetCellStyle(GetWorksheet(sheetNum), columnFrom, row, columnTo, row,
						backGroundColor: workSetting.BackgroundColorArgb,
						patternType: _patternsCell.ContainsKey(workSetting.HatchStyle)
										? _patternsCell[workSetting.HatchStyle]
										: PatternTypes.Solid,
						patternColor: workSetting.HatchStyle > 0 ? workSetting.ForegroundColorArgb : (int?) null,
						borderPositions:new BorderPosition[] {BorderPosition.Around},
						borderLineType:LineType.Thin,
						borderColor: workSetting.BorderColorArgb
						);
				}
			}

			return list;
		}
	}
}
