/*
 * Builds chart data for two report slides by grouping wells by drilling company, either alone or
 * within each SmbDzoId/DzoShortName group. Each group gets the ratio of NPV duration to total
 * month duration, both summed from the start of the year of startDateInclusive up to
 * finalDateExclusive. Both methods address the worksheet at the zero-based index slideNumber - 1.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using crs.Api;
using crs.model;
using DocumentFormat.OpenXml.Presentation;
using DocumentFormat.OpenXml.Wordprocessing;
using crs.model.Reports;
using DrawingTable = DocumentFormat.OpenXml.Wordprocessing.Table;
using DrawingText = DocumentFormat.OpenXml.Drawing.Text;
using DrawingPresentation = DocumentFormat.OpenXml.Presentation.Presentation;
using Point = System.Drawing.Point;

namespace crs.reports.FactReports
{
    using NLog;
	internal sealed partial class RefactДбиВр : CrsExcelReportBuilderBase
	{
		private void DataFormLikeSlide19(WellInfo[] headers, int slideNumber, string prefix, DateTime startDateInclusive, DateTime finalDateExclusive)
		{
			// A slide number below 1 skips the slide, so nothing is written.
			if (slideNumber < 1) return;
		    // "month1" always receives index 1 of Help.monthnames, whatever the dates; "month"
		    // receives the start date's month.
		    ChangeTextInTexbox(GetWorksheet(slideNumber -1), "Text1", "month1", Help.monthnames[1]);
		    ChangeTextInTexbox(GetWorksheet(slideNumber - 1), "Text1", "month", Help.monthnames[startDateInclusive.Month]);

		    // Groups with zero NPV or zero total duration are dropped, which also keeps the
		    // division off zero. For example, npvDur 30 and duration 400 give Squaring 0.075.
		    var data =  
			    headers
				    .GroupBy(f => new { f.DrillCompanyId, f.DrillCompanyName })
				    .ToArray()
				    .Select(drillCmp => new { drillCmp, npvDur = drillCmp.Sum(f => f.GetNpvItems(CrsWellsiteReportHelper.StartOfYear(startDateInclusive), finalDateExclusive).Sum(g => g.Duration)) })
				    .Select(a => new { a, duration = a.drillCmp.Sum(f => f.MonthData(CrsWellsiteReportHelper.StartOfYear(startDateInclusive), finalDateExclusive).Sum(g => g.Duration)) })
				    .Where(a => a.a.npvDur > 0 && a.duration > 0)
				    .Select(a => new
				    {
					    CompanyName = a.a.drillCmp.Key.DrillCompanyName,
					    Squaring = Math.Round((double)a.a.npvDur / (double)a.duration, 3)
				    }).ToList();

		    // Pairs are sorted ascending by ratio before charting. Chart names combine a fixed
		    // word with prefix, so each prefix targets its own chart objects.
		    ChartType_19(
			    GetWorksheet(slideNumber -1), data.Select(f => new Tuple<string, double>(f.CompanyName, (double)f.Squaring)).OrderBy(f => f.Item2).ToList(), startDateInclusive, 
			    "Chart" + prefix, "SquareNpv" + prefix);
		}

		private void DataFormLikeSlide20(WellInfo[] headers, int slideNumber, string prefix, DateTime startDateInclusive, DateTime finalDateExclusive, ContractorType? cntrType = null)
		{
			if (slideNumber < 1) return;

			// A company working in several groups yields one row per group, each computed only
			// from that group's wells.
			var data =
				headers
					.GroupBy(f => new { f.SmbDzoId, f.DzoShortName })
					.ToArray()
					.Select(dzo => new { dzo, drillCmps = dzo.GroupBy(f => new { f.DrillCompanyId, f.DrillCompanyName }).ToArray() })
					.SelectMany(a => a.drillCmps, (a, drillCmp) => new { a, drillCmp })
					.Select(a => new { a, npvDur = a.drillCmp.Sum(f => f.GetNpvItems(CrsWellsiteReportHelper.StartOfYear(startDateInclusive), finalDateExclusive).Sum(g => g.Duration)) })
					.Select(a => new { a, duration = a.a.drillCmp.Sum(f => f.MonthData(CrsWellsiteReportHelper.StartOfYear(startDateInclusive), finalDateExclusive).Sum(g => g.Duration)) })
					.Where(a => a.a.npvDur > 0 && a.duration > 0)
					.Select(a => new
					{
						DzoName = a.a.a.a.dzo.Key.DzoShortName,
						VrName = a.a.a.drillCmp.Key.DrillCompanyName,
						Squaring = Math.Round((double)a.a.npvDur / (double)a.duration, 3)
					}).ToList();
            // Unlike slide 19, rows keep grouping order, and only one chart name is passed.
            ChartType_20(GetWorksheet(slideNumber - 1), data.Select(f => new Tuple<string, string, double>(f.DzoName, f.VrName, (double)f.Squaring)).ToList(), startDateInclusive, "Chart" + prefix);
		}
	}
}
