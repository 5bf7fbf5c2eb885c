using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Crs.Db;
using crs.model.Reports;
using OfficeOpenXml;
using OfficeOpenXml.Style;

namespace crs.reports.FactReports
{
	internal sealed partial class RefactОперативнаяИнформацияПоБурениюПроходка
	{
		/// <summary>
		/// The report makes an EPPlus workbook of its own (CreateReport); its builder is the EPPlus one,
		/// into whose workbook AddFileToResult copies the sheets made.
		/// </summary>
		public RefactОперативнаяИнформацияПоБурениюПроходка()
		{
			BuilderCtor = () => new CrsEpPlusExcelHelper();
		}

		/// <summary>Builds the report for the last day of the period.</summary>
		protected override void DoBuildReport(CrsContext ctx, object workbook, DateTime startDateInclusive, DateTime finalDateExclusive,
			IQueryable<Guid> objects, Guid objectsType, ReportBuilderArg stages)
		{
			CreateReport(new ReportParameters { date = finalDateExclusive.AddDays(-1) });
		}

		/// <summary>The sheets of the file made take the place of the template's sheets in the report.</summary>
		private file AddFileToResult(string fileName, file result)
		{
			var workbook = (ExcelWorkbook) Builder.Workbook;
			var templateSheets = workbook.Worksheets.Select(f => f.Name).ToArray();
			foreach (var sheet in result.Package.Workbook.Worksheets)
				workbook.Worksheets.Add(sheet.Name, sheet);
			foreach (var name in templateSheets)
				workbook.Worksheets.Delete(name);
			return result;
		}

		/// <summary>
		/// Fills a subsidiary's column from address(0): its name; the plan and fact wells finished in
		/// the month; the plan and fact footage of the day, month and year for ЗБС, ПРБ and ЭБ, summed
		/// over its contractors; the contractors.
		/// </summary>
		private void InsertRow(ExcelWorksheet sheet, Func<int, string> address, int index, List<DrillDoInfo> contractors, DateTime finalDateExclusive)
		{
			var values = new object[]
			{
				contractors.First().DzoShortName,
				contractors.Sum(f => f.PlanWells), contractors.Sum(f => f.FactWells),
				contractors.Sum(f => f.DayPlanZbs), contractors.Sum(f => f.DayFactZbs), contractors.Sum(f => f.MonthPlanZbs),
				contractors.Sum(f => f.MonthFactZbs), contractors.Sum(f => f.YearPlanZbs), contractors.Sum(f => f.YearFactZbs),
				contractors.Sum(f => f.DayPlanPrb), contractors.Sum(f => f.DayFactPrb), contractors.Sum(f => f.MonthPlanPrb),
				contractors.Sum(f => f.MonthFactPrb), contractors.Sum(f => f.YearPlanPrb), contractors.Sum(f => f.YearFactPrb),
				contractors.Sum(f => f.DayPlanEb), contractors.Sum(f => f.DayFactEb), contractors.Sum(f => f.MonthPlanEb),
				contractors.Sum(f => f.MonthFactEb), contractors.Sum(f => f.YearPlanEb), contractors.Sum(f => f.YearFactEb),
				string.Join("; ", contractors.Select(f => f.CmpName)),
			};
			for (var f = 0; f < values.Length; f++)
				sheet.Cells[address(f)].Value = values[f];
		}

		/// <summary>Writes text into column B of the row with the given alignment, borders (top, bottom, left, right), fill and boldness.</summary>
		private void InsetFormattedCell(ExcelWorksheet sheet, int row, string text, ExcelHorizontalAlignment horizontal, ExcelVerticalAlignment vertical,
			ExcelBorderStyle top, ExcelBorderStyle bottom, ExcelBorderStyle left, ExcelBorderStyle right, ExcelFillStyle fill, Color color, bool bold)
		{
			var cell = sheet.Cells[row, 2];
			cell.Value = text;
			cell.Style.HorizontalAlignment = horizontal;
			cell.Style.VerticalAlignment = vertical;
			cell.Style.WrapText = true;
			cell.Style.Border.Top.Style = top;
			cell.Style.Border.Bottom.Style = bottom;
			cell.Style.Border.Left.Style = left;
			cell.Style.Border.Right.Style = right;
			cell.Style.Fill.PatternType = fill;
			if (fill != ExcelFillStyle.None)
				cell.Style.Fill.BackgroundColor.SetColor(color);
			cell.Style.Font.Bold = bold;
		}
	}
}
