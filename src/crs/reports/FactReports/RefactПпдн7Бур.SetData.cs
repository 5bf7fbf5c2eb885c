using System;
using System.Collections.Generic;
using System.Linq;
using crs.Api;
using crs.Helpers;
using Crs.Db;

namespace crs.reports.FactReports
{
	internal sealed partial class RefactПпдн7Бур : CrsExcelReportBuilderBase
	{
		/// <summary>
		/// Fills one column (a year or a month) of the sheet, as RefactПпдн7Збс.SetData does, with the
		/// well groups of this report: each block of the template is a header row (the template's sum)
		/// and a row per group in the order of the fields (9 of the oil fund, 18 of the exploration fund,
		/// the gas fund). Blocks: penetration 10-37; wells finished drilling: penetration 39-66, count
		/// 68-95; wells finished completion (ГРП) 97-124; wells put into exploitation 126-153; drilling
		/// days 179-206 (their sum, row 178, is divided by the days in row 346); drilling days of the
		/// finished wells 208-235; rig moves by kind 237-241; costs, thousands: rig moves 244-271, rig
		/// moves by service 273-278, drilling 280-307, completion 309-336. Plan data label row 7.
		/// </summary>
		private void SetData(dynamic worksheet, int column, int year, TypeOfWellInfo dataType, int? month = null)
		{
			_hasValues = _hasValues || _costsFact.Any();
			var startDate = new DateTime(year, month ?? 1, 1);
			var endDate = month == null ? startDate.AddYears(1) : startDate.AddMonths(1);
			var data = dataType == TypeOfWellInfo.FACT
				? _costsFact.Where(f => f.Year == year && (month == null || f.Month == month.Value)).ToArray()
				: new IvSapAmmountBySet[0];
			if (dataType == TypeOfWellInfo.PLAN)
			{
				SetExcelValue(worksheet, column, 7, "Прогноз");
			}

			var groups = new[]
				{
					_hdNn, _hdNnYura, _hdNnPaleoz, _hdNnBazen, _hdNnGrp, _hdNnGrpYura, _hdNnGrpPaleoz, _hdNnGrpBazen, _hdNnWater,
					_hdHorPilot, _hdHorNoPilot, _hdHorYuraPilot, _hdHorPaleozPilot, _hdHorBazenPilot, _hdHorYuraNoPilot,
					_hdHorPaleozNoPilot, _hdHorBazenNoPilot, _hdHorZabPilot, _hdHorZabNoPilot, _hdHorMgrpPilot, _hdHorMgrpNoPilot,
					_hdHorMgrpYuraPilot, _hdHorMgrpPaleozPilot, _hdHorMgrpBazenPilot, _hdHorMgrpYuraNoPilot, _hdHorMgrpPaleozNoPilot,
					_hdHorMgrpBazenNoPilot, _hdHorGas,
				}
				.Select(g => g.Where(f => f.Item1 == dataType).ToArray())
				.ToArray();

			#region ввод скв
			var inPeriod = groups.Select(g => g.SelectMany(f => f.Item2.MonthData(startDate, endDate)).ToArray()).ToArray();
			foreach (var operations in inPeriod)
			{
				CheckValues(operations);
			}
			SetColumn(worksheet, column, 10, inPeriod.Select(m => (object) m.Sum(f => WellInfoCalculator.GetEffectivePenetration(f))));
			SetColumn(worksheet, column, 179, inPeriod.Select(m => (object) (m.Sum(f => f.DrillingDuration) / (24.0 * 3600.0))));
			#endregion

			#region осв скв (о)
			// Wells finished drilling in (startDate, endDate] with their whole penetration and days.
			var drilled = groups.Select(g => g.Where(f => f.Item2.DrillEnd > startDate && f.Item2.DrillEnd <= endDate).ToArray()).ToArray();
			var drilledMonths = drilled.Select(g => g.SelectMany(f => f.Item2.MonthData()).ToArray()).ToArray();
			SetColumn(worksheet, column, 39, drilledMonths.Select(m => (object) m.Sum(f => WellInfoCalculator.GetEffectivePenetration(f))));
			SetColumn(worksheet, column, 68, drilled.Select(g => (object) g.Length));
			SetColumn(worksheet, column, 208, drilledMonths.Select(m => (object) (m.Sum(f => f.DrillingDuration) / (24.0 * 3600.0))));
			#endregion

			#region ГРП (о)
			SetColumn(worksheet, column, 97, groups.Select(g => (object) g.Count(f => f.Item2.ExplorationEnd.HasValue && f.Item2.ExplorationEnd.Value > startDate && f.Item2.ExplorationEnd.Value <= endDate)));
			SetColumn(worksheet, column, 126, groups.Select(g => (object) g.Count(f => f.Item2.ExploitationBegin.HasValue && f.Item2.ExploitationBegin.Value > startDate && f.Item2.ExploitationBegin.Value <= endDate)));
			#endregion

			#region перемонтаж (о)
			// Rig moves are known only in the actual data: mobilisations, moves, first mountings,
			// mountings, dismountings of the wells whose moving ended in [startDate, endDate).
			var moves = new object[] { 0, 0, 0, 0, 0 };
			if (dataType == TypeOfWellInfo.FACT)
			{
				var vmrEndedGuids = _wellsInfos.Where(f => f.Item1 == dataType && f.Item2.VmrEnd.HasValue && f.Item2.VmrEnd.Value >= startDate && f.Item2.VmrEnd.Value < endDate).Select(f => f.Item2.SmbGtmId).ToArray();
				var vvmrInfos = _vmrInfos.Where(f => vmrEndedGuids.Contains(f.uidSmbGtm)).ToArray();
				moves = new object[]
				{
					vvmrInfos.Sum(f => f.vmrMobilizationCountActual), vvmrInfos.Sum(f => f.vmrPereezdCountActual),
					vvmrInfos.Sum(f => f.vmrPrimaryMontageCountActual), vvmrInfos.Sum(f => f.vmrMontageCountActual),
					vvmrInfos.Sum(f => f.vmrDemontageCountActual),
				};
			}
			SetColumn(worksheet, column, 237, moves);
			#endregion

			#region затраты (ст)
			// Actual costs go to the group of their well; plan costs are the wells' own costs.
			Func<Tuple<TypeOfWellInfo, WellInfo>[], Guid[], double> factCost = (g, sets) =>
			{
				var ids = g.Select(f => f.Item2.SmbGtmId).ToArray();
				return data.Where(f => sets.Contains(f.UidSet) && ids.Contains(f.SmbGtmId)).Sum(f => f.Ammount);
			};
			SetColumn(worksheet, column, 244, groups.Select(g => (object) Math.Round((dataType == TypeOfWellInfo.FACT
				? factCost(g, new[] { TblSapCalculationSet.Вмр })
				: g.Where(f => f.Item2.VmrEnd.HasValue && f.Item2.VmrEnd.Value >= startDate && f.Item2.VmrEnd.Value < endDate).Sum(f => f.Item2.VmrCost)) / 1000.0, 5)));

			var vmrSets = data.Where(f => f.UidSet == TblSapCalculationSet.Вмр).ToArray();
			// The third service row has no SAP service and stays zero.
			SetColumn(worksheet, column, 273, new[] { TblSapCalculationSet.ВмрМобилизация, TblSapCalculationSet.ВмрПереезд, Guid.Empty, TblSapCalculationSet.ВмрМонтаж, TblSapCalculationSet.ВмрДемонтаж, TblSapCalculationSet.ВмрПрочие }
				.Select(s => (object) (vmrSets.Where(f => s != Guid.Empty && f.UidSubSet == s).Sum(f => f.Ammount) / 1000.0)));

			SetColumn(worksheet, column, 280, groups.Select(g => (object) Math.Round((dataType == TypeOfWellInfo.FACT
				? factCost(g, new[] { TblSapCalculationSet.Бурение, TblSapCalculationSet.ПодКлюч })
				: g.Where(f => f.Item2.DrillEnd.HasValue && f.Item2.DrillEnd.Value > startDate && f.Item2.DrillEnd.Value <= endDate).Sum(f => f.Item2.DrillingCost)) / 1000.0, 5)));

			SetColumn(worksheet, column, 309, groups.Select(g => (object) Math.Round((dataType == TypeOfWellInfo.FACT
				? factCost(g, new[] { TblSapCalculationSet.Освоение, TblSapCalculationSet.Грп })
				: g.Where(f => f.Item2.ExplorationEnd.HasValue && f.Item2.ExplorationEnd.Value > startDate && f.Item2.ExplorationEnd.Value <= endDate).Sum(f => f.Item2.ExplorationCost)) / 1000.0, 5)));
			#endregion
		}

		/// <summary>Writes the values down the column from firstRow.</summary>
		private void SetColumn(dynamic worksheet, int column, int firstRow, IEnumerable<object> values)
		{
			var list = values.ToArray();
			var cells = new object[list.Length, 1];
			for (var i = 0; i < list.Length; i++)
			{
				cells[i, 0] = list[i];
			}
			SetExcelValues(worksheet, GetRangeAddress(worksheet, firstRow, column) + ":" + GetRangeAddress(worksheet, firstRow + list.Length - 1, column), cells);
		}
	}
}
