/*
 * Builds the data for two charts on one worksheet from the well headers, limited to the year of
 * the start date. The first chart gets monthly hours of NPV items split by lost-time reason, plus
 * each month's NPV share of operation duration. The second chart gets NPV ratios for each group of
 * headers sharing SmbDzoId and DzoShortName. The arrays are passed to ChartType_18A and
 * ChartType_18B on the worksheet at index slideNumber - 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crs.Db.Integration.Smb;
using crs.model;
using crs.model.Reports;
using NPOI.SS.UserModel;
using crs.Api;

namespace crs.reports.FactReports
{
	internal sealed partial class RefactДбиВр : CrsExcelReportBuilderBase
	{
		#region 6.1. Корпоративный слайд (12-й слайд отчета) 18A. Диаграмма анализа ВР

		private void DataFormLikeSlide18(Tuple<TypeOfWellInfo, WellInfo>[] headers, int slideNumber, DateTime startDateInclusive)
		{
			// The worksheet index is slideNumber - 1, so numbers below 1 skip both charts.
			if (slideNumber < 1) return;

			var opsNpv = new List<WellInfo.NpvBalanceItem>();
			headers.ForEach(f => opsNpv.AddRange(f.Item2.GetNpvItems().Where(g => g.Year == startDateInclusive.Year)));
			
			var operations = new List<WellInfo.MonthStatItem>();
			headers.ForEach(f => operations.AddRange(f.Item2.MonthData()
				.Where(g => g.Year == startDateInclusive.Year)));

			var npvLostAvarii = opsNpv.Where(f => f.LostTimeReasonId == ref_losttime_reason.Аварии).ToArray();
			var npvLostOslojneniya = opsNpv.Where(f => f.LostTimeReasonId == ref_losttime_reason.Осложнения).ToArray();
			var npvLostPostoi = opsNpv.Where(f => f.LostTimeReasonId == ref_losttime_reason.Простои).ToArray();
			var npvLostRemonty = opsNpv.Where(f => f.LostTimeReasonId == ref_losttime_reason.Ремонты).ToArray();

			// Except compares items by their type's equality and yields each distinct item once,
			// so every reason other than the four above ends up in series 4.
			var npvNprNpz = opsNpv.Except(npvLostAvarii).Except(npvLostOslojneniya).Except(npvLostPostoi).Except(npvLostRemonty).ToArray();

			var chartData = new object[6][];
			chartData[0] = new object[12]; // Ремонты
			chartData[1] = new object[12]; // Простои
			chartData[2] = new object[12]; // Осложнения
			chartData[3] = new object[12]; // Аварии
			chartData[4] = new object[12]; // Нпр+нпз
			// Row 5 holds a ratio per month, not hours.
			chartData[5] = new object[12];

			double tDuration;
			for (int i = 0; i < 12; i++)
			{
				tDuration = operations.Where(f => f.Month == i + 1).Sum(f => f.Duration);
				// Durations are divided by 3600 and rounded to three places; for example, a total
				// of 5400 gives 1.5.
				chartData[3][i] = Math.Round(npvLostAvarii.Where(f => f.Month == i + 1).Sum(f => f.Duration) / 3600.0, 3);
				chartData[2][i] = Math.Round(npvLostOslojneniya.Where(f => f.Month == i + 1).Sum(f => f.Duration) / 3600.0, 3);
				chartData[1][i] = Math.Round(npvLostPostoi.Where(f => f.Month == i + 1).Sum(f => f.Duration) / 3600.0, 3);
				chartData[0][i] = Math.Round(npvLostRemonty.Where(f => f.Month == i + 1).Sum(f => f.Duration) / 3600.0, 3);
				chartData[4][i] = Math.Round(npvNprNpz.Where(f => f.Month == i + 1).Sum(f => f.Duration) / 3600.0, 3);
				// The ratio falls back to 0 when the month has no operation duration, which avoids
				// dividing by zero.
				chartData[5][i] = tDuration > 0 ? Math.Round(opsNpv.Where(f => f.Month == i + 1).Sum(f => f.Duration) / tDuration, 3) : 0;
			}

			tDuration = operations.Sum(f => f.Duration);
			// The yearly ratio is rounded before scaling, so 0.1234 becomes 0.123 and then 12.3.
			var tNptPerc = tDuration > 0 ? Math.Round(opsNpv.Sum(f => f.Duration) / tDuration, 3)*100 : 0;

			this.ChartType_18A(GetWorksheet(slideNumber - 1), chartData, startDateInclusive, "Chart1", tNptPerc);

			var dzoGrouping = headers.GroupBy(f => new ct<Guid, string>(f.Item2.SmbDzoId, f.Item2.DzoShortName)).ToArray();
			chartData = new object[3][];
			chartData[0] = new object[dzoGrouping.Length];
			chartData[1] = new object[dzoGrouping.Length];
			chartData[2] = new object[dzoGrouping.Length];
			var cIndex = 0;
			foreach (var wdgp in dzoGrouping)
			{
				// Months up to and including the start month are summed.
				tDuration = wdgp.Select(f => f.Item2.MonthData().Where(g => g.Year == startDateInclusive.Year && g.Month <= startDateInclusive.Month).Sum(g => g.Duration)).Sum(); // Параметр является общим, но суммирование выполняется лишь до прошедшего месяца
				var npvPerMonth = wdgp.Select(f => f.Item2.GetNpvItems().Where(g => g.Year == startDateInclusive.Year && g.Month == startDateInclusive.Month).Sum(g => g.Duration)).Sum(); // Параметр считается для выбранного месяца
				var npvPerSpan = wdgp.Select(f => f.Item2.GetNpvItems().Where(g => g.Year == startDateInclusive.Year && g.Month <= startDateInclusive.Month).Sum(g => g.Duration)).Sum(); // Параметр рассчитывается до прошедшего месяца

				chartData[0][cIndex] = wdgp.Key.Field1;
				// Both ratios share the cumulative denominator, so the single-month ratio in row 2
				// is measured against duration through the start month.
				chartData[1][cIndex] = tDuration > 0 ? Math.Round(npvPerSpan / tDuration, 3) : 0;
				chartData[2][cIndex] = tDuration > 0 ? Math.Round(npvPerMonth / tDuration, 3) : 0;
				cIndex++;
			}

			this.ChartType_18B(GetWorksheet(slideNumber - 1), chartData, startDateInclusive, "Chart2");
		}
		#endregion
	}
}
