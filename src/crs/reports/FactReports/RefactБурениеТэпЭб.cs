/*
 * Fills an Excel drilling report template with one three-sheet set per operator group. It first
 * sets the period (from the start of the year before the start date to the end date) and
 * precomputes day counts for the current and previous month and year-to-date. It then joins actual
 * well records, found through the selected work items, with approved plan records into FACT- and
 * BP-tagged pairs grouped by operator id. Each group gets its EB sheet (filled by SetDataEb), its
 * ZBS sheet (filled by SetDataZbs) and a third sheet that only receives headings.
 */
using System;
using System.Linq;
using System.Security.Principal;
using Crs.Db;
using crs.model.Reports;
using LinqToDB.Common;
using crs.Api;
using crs.DrillPlan;
using crs.Helpers;

namespace crs.reports.FactReports
{
	[ReportGuid("{1DBD0CBA-C05E-47CA-ABDD-DBF378DC17F2}")]
	sealed internal partial class RefactБурениеТэпЭб : CrsExcelReportBuilderBase
	{
		enum TypeOfWellInfo
		{
			FACT, BP
		}
		
		protected override void DoBuildReport(Crs.Db.CrsContext ctx, object workbook, DateTime startDateInclusive, DateTime finalDateExclusive, IQueryable<Guid> objects, Guid objectsType, ReportBuilderArg stages)
		{
			TraceInformation("DoBuildReport Бурение ТЭП ЭБ");
			try
			{
				// Subtracting a minute moves the exclusive bound back inside the period, so an end
				// of 2024-04-01 00:00 gives March 2024 for the headings and the loops below.
				_endDate = finalDateExclusive.AddMinutes(-1);
				

				// A start date of 2024-03-01 gives 2023-01-01, so the report covers the previous
				// and current years.
				_startDate = CrsWellsiteReportHelper.StartOfYear(startDateInclusive).AddYears(-1);
				SetExcelValue(GetWorksheet(1), "N1", _startDate.Year);
				SetExcelValue(GetWorksheet(1), "O1", _endDate.Year);
				SetExcelValue(GetWorksheet(1), "D2", Help.MonthNames[_endDate.Month]);
				SetExcelValue(GetWorksheet(2), "N1", _startDate.Year);
				SetExcelValue(GetWorksheet(2), "O1", _endDate.Year);
				SetExcelValue(GetWorksheet(2), "D2", Help.MonthNames[_endDate.Month]);


				_daysCurM = DateTime.DaysInMonth(startDateInclusive.Year, startDateInclusive.Month);
				// Uses the start date's month in the previous year, so the month comparison covers
				// the same calendar month.
				_daysPrevM = DateTime.DaysInMonth(_startDate.Year, startDateInclusive.Month);
				_daysCurY = 0;
				_daysPrevY = 0;
				// Year-to-date day counts up to the end month; for March 2024 this adds
				// 31+29+31=91, and for 2023 it adds 90.
				for (var i = 1; i <= _endDate.Month; i++)
				{
					_daysCurY += DateTime.DaysInMonth(_endDate.Year, i);
					_daysPrevY += DateTime.DaysInMonth(_startDate.Year, i);
				}

				rltr2Root = CrsDataHelper.CreateLostTimeReason2RootReasonMap(
					ctx.CrsGetTableFromCache<REF_losttime_reason>(
						f => new REF_losttime_reason { dbid = f.dbid, value = f.value, uidParent = f.uidParent }).ToArray());

				var gtms = CRS_ReportHelper.GetWellWorkQuery(ctx, Identity,objects,objectsType).Select(f =>new { gtm = f.dbid, DzoId = f.@operator.dbid }).ToArray();
				var gtmIds = gtms.Select(f => f.gtm).ToArray();
				var dzoIds = gtms.GroupBy(f => f.DzoId).Select(f => f.Key).ToArray();
				var wellInfos = CrsDataHelper.GetWellInfos(ctx, Identity,false,true).Where(f=> gtmIds.Contains(f.SmbGtmId)).ToArray();
				// Only approved plans for the end year are read; the next line keeps those of the
				// selected operators whose drilling overlaps the report period.
				var planWi = CrsDataHelper.GetPlannedWellInfos(ctx, Identity,_startDate.Year, _endDate.Year,null,DrillPlanType.Well,
					DrillPlanStatus.Approved, null, null, f => f.PlanYear == _endDate.Year).ToArray();						
				var planWellInfos = planWi.Where(f=> dzoIds.Contains(f.SmbDzoId) && f.DrillBegin < _endDate && f.DrillEnd >= _startDate).ToArray();
				var allWell =
					wellInfos.Select(f =>
							new Tuple<TypeOfWellInfo,WellInfo>(TypeOfWellInfo.FACT,f)).Concat(planWellInfos.Select(f =>
							new Tuple<TypeOfWellInfo,WellInfo>(TypeOfWellInfo.BP,f)
								)).ToArray();

				// This changes the shared WellInfo objects, so later grouping and sheet code sees
				// the placeholder and not an empty name.
				allWell.ForEach(f=> { if(string.IsNullOrEmpty(f.Item2.DrillCompanyName)) f.Item2.DrillCompanyName = "(нет информации)";});

				var allDzo = allWell.GroupBy(f => f.Item2.SmbDzoId).ToArray();
				var dzosIds = allDzo.Select(g => g.Key).Distinct().ToArray(); 

				
				
				var dzoo =
					ctx.REF_operator.Where(f => dzosIds.Contains(f.dbid)).Select(
						f => new { f.dbid, f.company.name }).ToDictionary(f=>f.dbid);
				var start = 1;
				// The template holds one set of three sheets; extra copies are added for every
				// subsidiary beyond the first. Each sheet of the set is copied in turn (the OpenXml
				// helper's CopyExcelSheets copies only the first sheet).
				if (allDzo.Any() && allDzo.Length > 1)
				{
					for (var copy = 1; copy < allDzo.Length; copy++)
						for (var s = 1; s <= 3; s++)
							CopyExcelSheet(s, 1);
				}


				// Sheets are used in fixed triples: the first group writes sheets 1 to 3, the next
				// writes 4 to 6, and so on. This order must match the copies made above.
				foreach (var welllsDzo in allDzo)
				{
					dynamic sheet;
					SetExcelValue(sheet = GetWorksheet(start), "A1", $"Производственные показатели по эксплуатационному бурению за  {_startDate.Year}-{_endDate.Year} по {dzoo[welllsDzo.Key].name}");										

					SetExcelSheetName(sheet, "ТЭП ЭБ ", dzoo[welllsDzo.Key].name);
					var eb = welllsDzo.Where(f => f.Item2.DrillType == DrillTypeEnum.Eb).ToArray();
					// Only FACT entries go to GetLongNpv; plan entries reach SetDataEb just
					// through eb.
					var cur = GetLongNpv(ctx,eb.Where(f=>f.Item1 == TypeOfWellInfo.FACT).Select(f=>f.Item2).ToArray());
					SetDataEb(sheet, eb, cur);


					start++;
					SetExcelSheetName(sheet = GetWorksheet(start), "ТЭП ЗБС ", dzoo[welllsDzo.Key].name);
					SetExcelValue(sheet, "A1", $"Производственные показатели по ЗБС за  {_startDate.Year}-{_endDate.Year} по {dzoo[welllsDzo.Key].name}");
					SetExcelValue(sheet, "D2", Help.MonthNames[_endDate.Month]);

					var zbc = welllsDzo.Where(f => f.Item2.DrillType == DrillTypeEnum.Zbs).ToArray();
					var curZbs = GetLongNpv(ctx, zbc.Where(f => f.Item1 == TypeOfWellInfo.FACT).Select(f => f.Item2).ToArray());
					SetDataZbs(sheet, zbc, curZbs);

					start++;
					SetExcelSheetName(sheet = GetWorksheet(start), "ТЭП Угл. ", dzoo[welllsDzo.Key].name);
					SetExcelValue(sheet, "A1", $"Производственные показатели по Углублениям за  {_startDate.Year}-{_endDate.Year} по {dzoo[welllsDzo.Key].name}");
					SetExcelValue(sheet, "D2", Help.MonthNames[startDateInclusive.Month]);
					start++;
				}


				CrsHelper.WriteEntry(Log, $"Бурение ТЭП ЭБ построен");
				CrsHelper.FlushLog();
			}
			catch (Exception ex)
			{
				CrsHelper.WriteEntry(Log, "Бурение ТЭП ЭБ Ошибка :" + ex.Message);
				CrsHelper.FlushLog();
				TraceError(ex);
			}
			finally
			{
				// Runs on both success and failure so the workbook opens on the first sheet.
				SetActiveSheet(1);
			}
		}
	  
	}
}
