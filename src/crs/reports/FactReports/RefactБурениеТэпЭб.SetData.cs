using System;
using System.Linq;
using crs.Api;

namespace crs.reports.FactReports
{
	sealed partial class RefactБурениеТэпЭб
	{
		/// <summary>
		/// Fills rows 4-9 of a ТЭП sheet: for the month of _endDate (C-E) and for its year up to the
		/// month's end (F-H), the fact of the previous year, the plan and the fact of footage, wells
		/// drilled, drilling days, commercial speed, drilling time per metre and the average number of
		/// crews drilling (drilling days over the calendar days of the period); C10 gets the three
		/// largest lost times of the month.
		/// </summary>
		void SetDataEb(dynamic sheet, Tuple<TypeOfWellInfo, WellInfo>[] wells, string longNpv)
		{
			var month = CrsWellsiteReportHelper.StartOfMonth(_endDate);
			var next = month.AddMonths(1);
			var year = CrsWellsiteReportHelper.StartOfYear(_endDate);
			var columns = new[]
			{
				Tuple.Create(TypeOfWellInfo.FACT, month.AddYears(-1), next.AddYears(-1), _daysPrevM),
				Tuple.Create(TypeOfWellInfo.BP, month, next, _daysCurM),
				Tuple.Create(TypeOfWellInfo.FACT, month, next, _daysCurM),
				Tuple.Create(TypeOfWellInfo.FACT, year.AddYears(-1), next.AddYears(-1), _daysPrevY),
				Tuple.Create(TypeOfWellInfo.BP, year, next, _daysCurY),
				Tuple.Create(TypeOfWellInfo.FACT, year, next, _daysCurY),
			};
			var values = new object[6, columns.Length];
			for (var c = 0; c < columns.Length; c++)
			{
				var column = columns[c];
				var set = wells.Where(f => f.Item1 == column.Item1).Select(f => f.Item2).ToArray();
				var items = set.SelectMany(f => f.MonthData(column.Item2, column.Item3)).ToArray();
				values[0, c] = CalcPenetration(items);
				values[1, c] = (double) set.Count(f => f.DrillEnd >= column.Item2 && f.DrillEnd < column.Item3);
				values[2, c] = CalcDurDays(items);
				values[3, c] = CommercPenetrSpeed(items);
				values[4, c] = PenetrationSpeed(items);
				values[5, c] = CalcDurDays(items) / column.Item4;
			}
			SetExcelValues(sheet, "C4:H9", values);
			SetExcelValue(sheet, "C10", longNpv);
		}

		/// <summary>The ЗБС sheet has the rows of the ЭБ sheet.</summary>
		void SetDataZbs(dynamic sheet, Tuple<TypeOfWellInfo, WellInfo>[] wells, string longNpv)
		{
			SetDataEb(sheet, wells, longNpv);
		}
	}
}
