/*
 * Fills a monthly Excel workbook from a template, one sheet per group of wells plus a summary
 * sheet. It takes the well-work records for the selected objects and keeps the well infos that
 * refer to them. It groups those infos by the pair SmbDzoId and DzoShortName and writes each group
 * to its own sheet, copied from sheet 2, with one column per drilling company and a SUM total
 * column. Sheet 1 then gets one column per group and its own total column. Any exception is logged
 * and traced rather than rethrown, and sheet 1 is made active on every exit.
 */
using System;
using System.Drawing;
using System.Linq;
using crs.Helpers;
using Crs.Db;
using crs.model;
using crs.model.Reports;
using crs.reports;

namespace crs.reports.FactReports
{
	[ReportGuid("{B42E7B6B-337D-40D4-9CB2-6049CB3EF0E6}")]
	sealed internal class RefactБэр4 : CrsExcelReportBuilderBase
	{
		/// <summary>
		/// Names the template file that DoBuildReport fills; the code treats sheet 1 as the summary
		/// and sheet 2 as the per-group sheet.
		/// </summary>
		public override string GetReportTemplate()
		{
			return "БЭР-4.xlsx";
		}

		/// <summary>
		/// Of the period arguments, only the month and year of startDateInclusive reach the sheets,
		/// in the A6 titles.
		/// </summary>
		protected override void DoBuildReport(
			CrsContext ctx,
			object workbook,
			DateTime startDateInclusive,
			DateTime finalDateExclusive,
			IQueryable<Guid> objects,
			Guid objectsType,
			ReportBuilderArg stages)
		{
			TraceInformation("DoBuildReport БЭР_4");
			try
			{
				// Ids of the well-work records for the selected objects; they filter the well
				// infos on the next line.
				var allGtms =
					CRS_ReportHelper.GetWellWorkQuery(ctx, Identity, objects, objectsType).Select(f => f.dbid).ToArray();
				var allDzos = CrsDataHelper.GetWellInfos(ctx, Identity).Where(f => allGtms.Contains(f.SmbGtmId)).ToArray();
				// The key is the id together with the short name, so one id under two names forms
				// two groups, and so two sheets.
				var allDzosGroup = allDzos.GroupBy(f => new { f.SmbDzoId, f.DzoShortName }).ToArray();
				// The template already holds one group sheet, so only Length - 1 more copies of
				// sheet 2 are requested; with zero or one group nothing is copied.
				if (allDzosGroup.Length > 1)
					CopyExcelSheet(2, allDzosGroup.Length - 1);

				SetExcelValue(GetWorksheet(1), "A6",
				              "Учет скважин по балансу буровых предприятий по ПAO \"Северный Альянс\" за " +
				              Help.MonthNames[startDateInclusive.Month] + " " + startDateInclusive.Year + " года");
				int index = 0;
				// A single row with one cell per group, written later to row 8 of the summary
				// starting at column B.
				object[,] mainValues = new object[1, allDzosGroup.Length];
				foreach (var oDzo in allDzosGroup)
				{
					// Group number index lands on sheet index + 2, which matches the copies made
					// above.
					var currSheet = GetWorksheet(index + 2);
					SetExcelSheetName(currSheet, oDzo.Key.DzoShortName);
					SetExcelValue(currSheet, "A6",
					              "Учет скважин по балансу буровых предприятий по " + oDzo.Key.DzoShortName + " за " +
					              Help.MonthNames[startDateInclusive.Month] + " " + startDateInclusive.Year + " года");
					mainValues[0, index] = oDzo.Key.DzoShortName;
					if (oDzo.Any())
					{
						var allDrlComps = oDzo.GroupBy(
							f => new { f.DrillCompanyId, f.DrillCompanyName });
						var groups = allDrlComps.ToArray();
						if (groups.Any())
						{
							object[,] drillContractors = new object[1, groups.Length];
							int j = 0;
							// Names take columns 2 through n + 1 and the total column is n + 2;
							// with 3 companies the names fill B to D and the totals go in E.
							string lastColumn = Help.GetColumnByNumber(groups.Length + 2);
							SetBordersInner(currSheet, "B12:" + lastColumn + "13", CrsExcelHelperBase.BorderPosition.Around,
							                CrsExcelHelperBase.LineType.Thin);
							SetBordersInner(currSheet, "B17:" + lastColumn + "18", CrsExcelHelperBase.BorderPosition.Around,
							                CrsExcelHelperBase.LineType.Thin);
							SetCellStyle(currSheet, range: "B8:" + lastColumn + "8",
							             newFontColor: System.Drawing.Color.FromArgb(0, 0, 128).ToArgb(),
							             newFontSize: 10, nNewFontType: "Times New Roman",
							             wrapText: true,
							             borderPositions: new[] { CrsExcelHelperBase.BorderPosition.Around },
							             borderLineType: CrsExcelHelperBase.LineType.Medium);
							TextAligmentX(currSheet, "B8:" + lastColumn + "8", CrsExcelHelperBase.AligmentX.Center);
							TextAligmentY(currSheet, "B8:" + lastColumn + "8", CrsExcelHelperBase.AligmentY.Center);
							SetWrapText(currSheet, "B8:" + lastColumn + "8", true);
							SetBackgroundColor(currSheet, "B8:" + lastColumn + "19", System.Drawing.Color.White);
							foreach (var drlComp in groups)
							{
								// Companies without a name still get a column, headed with
								// placeholder text.
								drillContractors[0, j] = drlComp.Key.DrillCompanyName ?? "(нет информации)";
								j++;
							}
							SetExcelValues(currSheet, "B8:" + Help.GetColumnByNumber(groups.Length + 1) + "8",
							               drillContractors);

							SetBackgroundColor(currSheet, "B8:" + lastColumn + "8", Color.FromArgb(255, 255, 204));
							SetFontItalic(currSheet, "B8:" + lastColumn + "8", true);
							SetExcelValue(currSheet, lastColumn + "8", "Бригады бурения");
							SetCellStyle(currSheet, range: "B8:" + lastColumn + "8",
							             borderPositions: new[]
							             {
								             CrsExcelHelperBase.BorderPosition.Bottom, CrsExcelHelperBase.BorderPosition.Top,
								             CrsExcelHelperBase.BorderPosition.Right
							             },
							             borderLineType: CrsExcelHelperBase.LineType.Medium);
							SetCellStyle(currSheet, range: lastColumn + "8:" + lastColumn + "19",
							             borderPositions: new[] { CrsExcelHelperBase.BorderPosition.Right },
							             borderLineType: CrsExcelHelperBase.LineType.Medium);
							SetCellStyle(currSheet, range: "B19:" + lastColumn + "19",
							             borderPositions: new[] { CrsExcelHelperBase.BorderPosition.Bottom },
							             borderLineType: CrsExcelHelperBase.LineType.Medium);
							
							var lastColumn2 = Help.GetColumnByNumber(groups.Length + 1);
							// The seven rows map to rows 12 through 18. Rows 14 to 16 get null and
							// no total, while rows 12, 13, 17 and 18 sum the company columns B
							// through lastColumn2.
							SetExcelValues(currSheet, lastColumn + "12:" + lastColumn + "18", new[,]
							               {
								{"=SUM(B12:" + lastColumn2 + "12)"},
								{"=SUM(B13:" + lastColumn2 + "13)"},

								{null},
								{null},
								{null},

								{"=SUM(B17:" + lastColumn2 + "17)"},
								{"=SUM(B18:" + lastColumn2 + "18)"}
							               });
						}
					}
					// Advanced for every group, so the sheet number and the summary column stay in
					// step.
					index++;
				}
				var mainWorksheet = GetWorksheet(1);

				// The same column arithmetic as the group sheets, with one column per group
				// instead of one per company.
				var lastColumnMain = Help.GetColumnByNumber(allDzosGroup.Length + 2);
				SetExcelValues(mainWorksheet, "B8:" + Help.GetColumnByNumber(allDzosGroup.Length + 1) + "8",
				               mainValues);

				SetBackgroundColor(mainWorksheet, "B8:" + lastColumnMain + "8", Color.FromArgb(255, 255, 204));
				SetExcelValue(mainWorksheet, lastColumnMain + "8", "ИТОГО ПАО \"Северный Альянс\"");
				SetCellStyle(mainWorksheet, range: "B8:" + lastColumnMain + "8",
				             newFontColor: Color.FromArgb(0, 0, 128).ToArgb(), newFontSize: 10, nNewFontType: "Times New Roman",
				             fontStyle: new[] { FontStyle.Italic },
				             wrapText: true, borderPositions: new[] { CrsExcelHelperBase.BorderPosition.Around },
				             borderLineType: CrsExcelHelperBase.LineType.Medium);
				TextAligmentX(mainWorksheet, "B8:" + lastColumnMain + "8", CrsExcelHelperBase.AligmentX.Center);
				TextAligmentY(mainWorksheet, "B8:" + lastColumnMain + "8", CrsExcelHelperBase.AligmentY.Center);
				SetWrapText(mainWorksheet, "B8:" + lastColumnMain + "8", true);

				// The white body fill is applied before the header fill on the next line, so row 8
				// keeps its colour.
				SetBackgroundColor(mainWorksheet, "B8:" + lastColumnMain + "19", System.Drawing.Color.White);
				SetBackgroundColor(mainWorksheet, "B8:" + lastColumnMain + "8", Color.FromArgb(255, 255, 204));
				SetBordersInner(mainWorksheet, "B12:" + lastColumnMain + "13",
				                CrsExcelHelperBase.BorderPosition.Around, CrsExcelHelperBase.LineType.Thin);
				SetBordersInner(mainWorksheet, "B17:" + lastColumnMain + "18",
				                CrsExcelHelperBase.BorderPosition.Around, CrsExcelHelperBase.LineType.Thin);
				SetCellStyle(mainWorksheet, range: "B8:" + lastColumnMain + "8",
				             borderPositions: new[]
				             {
					             CrsExcelHelperBase.BorderPosition.Bottom, CrsExcelHelperBase.BorderPosition.Top,
					             CrsExcelHelperBase.BorderPosition.Right
				             },
				             borderLineType: CrsExcelHelperBase.LineType.Medium);
				SetCellStyle(mainWorksheet, range: lastColumnMain + "8:" + lastColumnMain + "19",
				             borderPositions: new[] { CrsExcelHelperBase.BorderPosition.Right },
				             borderLineType: CrsExcelHelperBase.LineType.Medium);
				SetCellStyle(mainWorksheet, range: "B19:" + lastColumnMain + "19",
				             borderPositions: new[] { CrsExcelHelperBase.BorderPosition.Bottom },
				             borderLineType: CrsExcelHelperBase.LineType.Medium);
				string lastColumn3 = Help.GetColumnByNumber(allDzosGroup.Length + 1);
				// Totals on the summary sum its own row 12, 13, 17 and 18 cells across the group
				// columns, which this method leaves unwritten; it does not link to the group
				// sheets.
				SetExcelValues(mainWorksheet, lastColumnMain + "12:" + lastColumnMain + "18", new[,]
				               {
					{"=SUM(B12:" + lastColumn3 + "12)"},
					{"=SUM(B13:" + lastColumn3 + "13)"},

					{null},
					{null},
					{null},

					{"=SUM(B17:" + lastColumn3 + "17)"},
					{"=SUM(B18:" + lastColumn3 + "18)"}
				               });
				CrsHelper.WriteEntry(Log, "БЭР-4 построен");
				CrsHelper.FlushLog();
			}
			catch (Exception e)
			{
				// The exception is not rethrown, so the workbook keeps whatever was written before
				// the failure.
				CrsHelper.WriteEntry(Log, "БЭР-4 ОШИБКА:" + e.Message);
				CrsHelper.FlushLog();
				TraceError(e);
			}
			finally
			{
				// Runs on success and on failure, so the workbook always opens on the summary
				// sheet.
				SetActiveSheet(1);
			}
		}
	}
}
