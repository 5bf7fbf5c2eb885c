/*
 * Builds the БЭР-1 Excel workbook from the template named in GetReportTemplate. Drilling records
 * linked to the selected objects' well works are combined with approved base-plan records of the
 * same operators (DZO), and each record's effective penetration for the period is summed. Records
 * are grouped by DZO. Sheet 1 gets one column per DZO plus a totals column, and each later sheet
 * covers one DZO, with one column per drilling company plus totals. Values and SUM formulas are
 * gathered into 8-row arrays that map to sheet rows 3 to 10 and written once per sheet. Any
 * exception is logged and traced instead of rethrown, and sheet 1 is made active in every case.
 */
using System;
using System.Linq;
using NLog;
using crs.Helpers;
using System.Drawing;
using System.Windows.Forms;
using Crs.Db;
using crs.Api;

namespace crs.reports.FactReports
{
	[crs.model.Reports.ReportGuidAttribute("{713533B7-C007-4A17-8888-308D953FAF05}")]
	sealed class RefactБэр1 : CrsExcelReportBuilderBase
	{
		/// <summary>
		/// Template file for this report; DoBuildReport writes into fixed rows 3 to 10 of its
		/// sheets 1 and 2.
		/// </summary>
		public override string GetReportTemplate()
		{
			return "БЭР-1.xlsx";
		}

		protected override void DoBuildReport(Crs.Db.CrsContext ctx, object workbook, DateTime startDateInclusive,
					DateTime finalDateExclusive, IQueryable<Guid> objects, Guid objectsType, crs.model.Reports.ReportBuilderArg stages)
		{
			TraceInformation($"DoBuildReport БЭР-1");
			try
			{
				TraceInformation($"БЭР-1");
				var q1 = crs.reports.CRS_ReportHelper.GetWellWorkQuery(ctx, this.Identity, objects, objectsType);
				// Loads each well work as its id and its operator's id; gtmIds keeps one entry per
				// work, while dzoIds is deduplicated through GroupBy.
				var q2 = q1.Select(f => new { gtm = f.dbid, DzoId = f.@operator.dbid }).ToArray();
				var gtmIds = q2.Select(f => f.gtm).ToArray();
				var dzoIds = q2.Select(f => f.DzoId).GroupBy(f => f).Select(f => f.Key).ToArray();
				// Fact records are kept only if they belong to one of the selected well works.
				var facts = crs.Helpers.CrsDataHelper.GetWellInfos(ctx, Identity, false, true, null, null, true)
					.Where(f => gtmIds.Contains(f.SmbGtmId)).ToArray();
				// Plans are matched by operator, not by well work, so every approved base-plan
				// record of a DZO with at least one selected work is included; only the year of
				// startDateInclusive is requested.
				var plans = crs.Helpers.CrsDataHelper.GetPlannedWellInfos(ctx, Identity, startDateInclusive.Year, startDateInclusive.Year, null,
		DrillPlan.DrillPlanType.Основной, DrillPlan.DrillPlanStatus.Утвержден).Where(f => dzoIds.Contains(f.SmbDzoId)).ToArray();
				// Each record is tagged FACT or BP, and the MonthData entries for the period are
				// summed through WellInfoCalculator and divided by 1000. Records with no positive
				// total are dropped before grouping by DZO id and short name, so a DZO whose
				// records all sum to zero gets no column and no sheet.
				var ress =
			facts
				.Select(f => new Tuple<TypeOfWellInfo, WellInfo>(TypeOfWellInfo.FACT, f))
				.Concat(plans.Select(g => new Tuple<TypeOfWellInfo, WellInfo>(TypeOfWellInfo.BP, g)))
				.Select(f => new { Item1 = f.Item1, f.Item2, EffectivePenetration = f.Item2.MonthData(startDateInclusive, finalDateExclusive)
					.Sum(g => crs.Helpers.WellInfoCalculator.GetEffectivePenetration (g)) / 1000 })
				.Where(f => f.EffectivePenetration > 0)
				.GroupBy(f => new { DzoId = f.Item2.SmbDzoId, f.Item2.DzoShortName })
				.ToArray();
				var ws1 = GetWorksheet(1);
				// Caption in A2 is the month name and year of the period start.
				SetExcelValue(ws1, "A2", $"{Help.MonthNames[startDateInclusive.Month]} {startDateInclusive.Year}");
				// With no groups, only the A2 caption is written.
				if (ress.Length > 0)
				{
					// f3 sums one row across the data columns from B to the given column; f2 is
					// the write range from B3 to row 10 of the totals column.
					const string f3 = "=SUM(B{0}:{1}{0})";
					const string f2 = "B3:{0}10";
					// Rows 0 to 7 map to sheet rows 3 to 10; column i holds DZO i and the extra
					// last column holds the totals.
					var vals = new object[8, ress.Length + 1];
					// Borders, fills and the ИТОГО caption on sheet 1 are applied only when there
					// are two or more DZOs.
					if (ress.Length > 1)
					{
						// Column number 3 + n - 1 = n + 2 is the same number used for the totals
						// column below; for example, 4 DZOs give column 6.
						var lastCol = CrsExcelHelperBase.GetColumnByNumber(3 + ress.Length - 1);
						SetBordersInner(ws1, $"D3:{lastCol}10", CrsExcelHelperBase.BorderPosition.Around, CrsExcelHelperBase.LineType.Thin);
						//Ограничивающие линии вокруг заголовка
						SetBordersOuter(ws1, $"A3:{lastCol}3", CrsExcelHelperBase.BorderPosition.Around, CrsExcelHelperBase.LineType.Medium);
						//Ограничивающие линии вокруг обобщающей информации
						SetBordersOuter(ws1, $"A4:{lastCol}7", CrsExcelHelperBase.BorderPosition.Around, CrsExcelHelperBase.LineType.Medium);
						//Ограничивающие линии вокруг резюме
						SetBordersOuter(ws1, $"A8:{lastCol}10", CrsExcelHelperBase.BorderPosition.Around, CrsExcelHelperBase.LineType.Medium);
						//Закрашиваем заголовки
						SetBackgroundColor(ws1, $"D3:{lastCol}3", Color.FromArgb(51, 102, 255));
						SetBackgroundColor(ws1, $"D4:{lastCol}4", Color.FromArgb(217, 217, 217));  //D9D9D9 
						SetBackgroundColor(ws1, $"D8:{lastCol}8", Color.FromArgb(217, 217, 217));  //D9D9D9 
						SetExcelValue(ws1, $"{lastCol}4", "ИТОГО");
						SetFontSize(ws1, $"D3:{lastCol}10", 8);
						TextAligmentX(ws1, $"D3:{lastCol}10", CrsExcelHelperBase.AligmentX.Center);
						TextAligmentY(ws1, $"D3:{lastCol}3", CrsExcelHelperBase.AligmentY.Center);
						// The loop below reads worksheets 2 to n+1, one per DZO, so this step runs
						// before it.
						CopyExcelSheet(2, ress.Length - 1);
					}
					for (var i = 0; i < ress.Length; i++)
					{
						var g = ress[i];
						// Sheet i+2 belongs to group i and is renamed to the DZO short name.
						var ws = GetWorksheet(i + 2);
						SetExcelSheetName(ws, g.Key.DzoShortName);
						SetExcelValue(ws, "A1", $"Сведения о показателях бурения скважин по \"{g.Key.DzoShortName}\"");
						SetExcelValue(ws, "A2", startDateInclusive);
						// Splits this DZO's records by drilling company; a null company name is
						// shown as placeholder text.
						var drillers = g.GroupBy(f => new { DrillCompanyId = f.Item2.DrillCompanyId, DrillCompanyName = f.Item2.DrillCompanyName }).ToArray();
						if (drillers.Length > 0)
						{
							const string header = "ИТОГО";
							var drillersVals = new object[8, drillers.Length + 1];
							var lastCol = CrsExcelHelperBase.GetColumnByNumber(3 + drillers.Length - 1);
							SetBordersInner(ws, $"D3:{lastCol}10", CrsExcelHelperBase.BorderPosition.Around, CrsExcelHelperBase.LineType.Thin);
							//Ограничивающие линии вокруг заголовка
							SetBordersOuter(ws, $"A3:{lastCol}3", CrsExcelHelperBase.BorderPosition.Around, CrsExcelHelperBase.LineType.Medium);
							//Ограничивающие линии вокруг обобщающей информации
							SetBordersOuter(ws, $"A4:{lastCol}7", CrsExcelHelperBase.BorderPosition.Around, CrsExcelHelperBase.LineType.Medium);
							//Ограничивающие линии вокруг резюме
							SetBordersOuter(ws, $"A8:{lastCol}10", CrsExcelHelperBase.BorderPosition.Around, CrsExcelHelperBase.LineType.Medium);
							//Закрашиваем заголовки
							SetBackgroundColor(ws, $"D3:{lastCol}3", Color.FromArgb(51, 102, 255));
							SetBackgroundColor(ws, $"D4:{lastCol}4", Color.FromArgb(217, 217, 217));  //D9D9D9 
							SetBackgroundColor(ws, $"D8:{lastCol}8", Color.FromArgb(217, 217, 217));  //D9D9D9 
							SetExcelValue(ws, $"{lastCol}4", header);
							SetFontSize(ws, $"D3:{lastCol}10", 8);
							TextAligmentX(ws, $"D3:{lastCol}10", CrsExcelHelperBase.AligmentX.Center);
							TextAligmentY(ws, $"D3:{lastCol}3", CrsExcelHelperBase.AligmentY.Center);
							// j counts driller columns and, after the loop, is the index of the
							// totals column.
							var j = 0;
							foreach (var f in drillers)
							{
								drillersVals[0, j] = f.Key.DrillCompanyName??"(нет информации)";
								// Rows 2 to 4 hold horizontal plan, horizontal fact and horizontal
								// producing fact; rows 6 and 7 hold exploratory plan and fact.
								// Rows 1 and 5 (sheet rows 4 and 8) stay empty for drillers and
								// get formulas only in the totals column.
								drillersVals[2, j] = f.Where(w => w.Item1 == TypeOfWellInfo.BP && w.Item2.DrillType == DrillTypeEnum.Горизонтальная).Sum(f0 => f0.EffectivePenetration);
								drillersVals[3, j] = f.Where(w => w.Item1 == TypeOfWellInfo.FACT && w.Item2.DrillType == DrillTypeEnum.Горизонтальная).Sum(f0 => f0.EffectivePenetration);
								drillersVals[4, j] = f.Where(w => w.Item1 == TypeOfWellInfo.FACT && w.Item2.DrillType == DrillTypeEnum.Горизонтальная && w.Item2.Dn7WellType == Dn7WellTypeEnum.Добывающая).Sum(f0 => f0.EffectivePenetration);
								drillersVals[6, j] = f.Where(w => w.Item1 == TypeOfWellInfo.BP && w.Item2.DrillType == DrillTypeEnum.Разведочная).Sum(f0 => f0.EffectivePenetration);
								drillersVals[7, j] = f.Where(w => w.Item1 == TypeOfWellInfo.FACT && w.Item2.DrillType == DrillTypeEnum.Разведочная).Sum(f0 => f0.EffectivePenetration);
								j++;
							}
							drillersVals[0, j] = $"Итого:";
							// In the totals column, row 4 sums rows 5 to 7 and row 8 sums rows 9
							// and 10, while the other rows sum across columns B to j+1. For
							// example, with 3 drillers j is 3, the range ends at column 5, and row
							// 5's total sums B5 through column 4.
							drillersVals[1, j] = $"=SUM({Help.GetColumnByNumber(j + 2)}5:{Help.GetColumnByNumber(j + 2)}7)";
							drillersVals[2, j] = string.Format(f3, 5, Help.GetColumnByNumber(j + 1));
							drillersVals[3, j] = string.Format(f3, 6, Help.GetColumnByNumber(j + 1));
							drillersVals[4, j] = string.Format(f3, 7, Help.GetColumnByNumber(j + 1));
							drillersVals[5, j] = string.Format("=SUM({0}9:{0}10)", Help.GetColumnByNumber(j + 2));
							drillersVals[6, j] = string.Format(f3, 9, Help.GetColumnByNumber(j + 1));
							drillersVals[7, j] = string.Format(f3, 10, Help.GetColumnByNumber(j + 1));
							// Writes the whole 8 by (j+1) block in one call, starting at B3.
							SetExcelFormulaValues(ws, string.Format(f2, Help.GetColumnByNumber(j + 2)), drillersVals);
						}
						// On sheet 1, the DZO's own column gets the same sums over all of its
						// records, regardless of driller.
						vals[0, i] = g.Key.DzoShortName??"(нет информации)";
						vals[2, i] = g.Where(f => f.Item1 == TypeOfWellInfo.BP && f.Item2.DrillType == DrillTypeEnum.Горизонтальная).Sum(f => f.EffectivePenetration);
						vals[3, i] = g.Where(f => f.Item1 == TypeOfWellInfo.FACT && f.Item2.DrillType == DrillTypeEnum.Горизонтальная).Sum(f => f.EffectivePenetration);
						vals[4, i] = g.Where(f => f.Item1 == TypeOfWellInfo.FACT && f.Item2.DrillType == DrillTypeEnum.Горизонтальная && f.Item2.Dn7WellType == Dn7WellTypeEnum.Добывающая).Sum(f => f.EffectivePenetration);
						vals[6, i] = g.Where(f => f.Item1 == TypeOfWellInfo.BP && f.Item2.DrillType == DrillTypeEnum.Разведочная).Sum(f => f.EffectivePenetration);
						vals[7, i] = g.Where(f => f.Item1 == TypeOfWellInfo.FACT && f.Item2.DrillType == DrillTypeEnum.Разведочная).Sum(f => f.EffectivePenetration);
					}
					// The totals column on sheet 1 uses the same formula layout as each DZO sheet,
					// at index ress.Length.
					vals[0, ress.Length] = $"Итого:";
					vals[1, ress.Length] = $"=SUM({Help.GetColumnByNumber(ress.Length + 2)}5:{Help.GetColumnByNumber(ress.Length + 2)}7)";
					vals[2, ress.Length] = string.Format(f3, 5, Help.GetColumnByNumber(ress.Length + 1));
					vals[3, ress.Length] = string.Format(f3, 6, Help.GetColumnByNumber(ress.Length + 1));
					vals[4, ress.Length] = string.Format(f3, 7, Help.GetColumnByNumber(ress.Length + 1));
					vals[5, ress.Length] = string.Format("=SUM({0}9:{0}10)", Help.GetColumnByNumber(ress.Length + 2));
					vals[6, ress.Length] = string.Format(f3, 9, Help.GetColumnByNumber(ress.Length + 1));
					vals[7, ress.Length] = string.Format(f3, 10, Help.GetColumnByNumber(ress.Length + 1));
					SetExcelFormulaValues(GetWorksheet(1), string.Format(f2, Help.GetColumnByNumber(ress.Length + 2)), vals);
				}
				// Success is logged only when no exception occurred.
				CrsHelper.WriteEntry(CrsExcelReportBuilderBase.Log, "БЭР-1 построен");
				CrsHelper.FlushLog();
			}
			catch (Exception e)
			{
				// The exception is not rethrown after logging and tracing, so the caller sees a
				// normal return and the workbook may be only partly filled.
				CrsHelper.WriteEntry(CrsExcelReportBuilderBase.Log, $"БЭР-1 ОШИБКА:{e.Message}");
				CrsHelper.FlushLog();
				TraceError(e);
			}
			finally
			{
				// Runs after both success and failure, leaving sheet 1 active.
				SetActiveSheet(1);
			}
		}
	}
}
