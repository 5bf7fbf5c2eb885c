/*
 * Fills one column of a report worksheet with well and cost figures for one year or one month.
 * SetData works out a date window from year and month. Each block then builds a small object[n,1]
 * array with one slot per well group (_hdNn, _hdHor, _hdMgrp) plus extra slots, and writes it to a
 * fixed row range of the column through SetExcelValues and GetRangeAddress. Figures come from the
 * shared well-info collections, filtered by dataType; for FACT they also come from the period's
 * _costsFact records and _vmrInfos. SetData only raises _hasValues and never clears it.
 */
namespace crs.reports.FactReports
{
    using System;
    using System.Linq;
    using crs.Helpers;
    using crs.model.Reports;
    using Crs.Db;
    using crs.Api;

    sealed partial class RefactПпдн7Збс : CrsExcelReportBuilderBase
    {        
        /// <summary>
        /// column is the worksheet column to fill, and a null month means the whole year. Every row
        /// number below is fixed, so each call overwrites the same rows of that column.
        /// </summary>
        private void SetData(dynamic worksheet, int column, int year, TypeOfWellInfo dataType, int? month = null)
        {
            // Becomes true as soon as any fact cost exists at all, whatever the period or dataType
            // of this call.
            _hasValues = _hasValues || _costsFact.Any();
            // The window starts on the 1st of month, or on 1 January when month is null.
            var startDate = new DateTime(year, month ?? 1, 1); 
            // The end is the first day after the period: month 5 of 2023 gives 2023-06-01, month
            // 12 gives 2024-01-01, and null also gives 2024-01-01 so the whole year is covered.
            // Most blocks below use (startDate, endDate]; the VmrEnd-based sums use [startDate,
            // endDate).
            var endDate = new DateTime((month != null && month != 12) ? year : year+1, (month == null || month == 12) ? 1 : month.Value+1, 1); 
            // Stays empty for every dataType but FACT, so every sum taken from data below comes
            // out 0 for those columns.
            IvSapAmmountBySet[] data = new IvSapAmmountBySet[0];
            if (dataType == TypeOfWellInfo.FACT)
            {
                // With a month, only records of that year and month are kept; without one, records
                // of every month of the year are kept.
                data = _costsFact
                    .Where(f => { if (month != null) { if (f.Year == year) return f.Month == month.Value; else return false; } return f.Year == year; })
                    .ToArray();
            }
            // Only plan columns get a label in row 7; other columns leave that cell untouched.
            if (dataType == TypeOfWellInfo.PLAN)
            {
                SetExcelValue(worksheet, column, 7, "Прогноз");
            }

            // i walks the slots of each block, always in the order _hdNn, _hdHor, _hdMgrp,
            // followed by the block's extra slots.
            var i = 0;
            var values = new object[4, 1];
            var drillTimesValues = new object[4, 1];

            #region ввод скв
            // MonthData(startDate, endDate) is asked only for the window, so this penetration
            // covers the period alone, even for wells that started or finished outside it.
            var vvodMonthInfoNn = _hdNn.Where(f => f.Item1 == dataType).SelectMany(f => f.Item2.MonthData(startDate,endDate)).ToArray();
            CheckValues(vvodMonthInfoNn);
            values[i, 0] = vvodMonthInfoNn.Sum(f => WellInfoCalculator.GetEffectivePenetration(f));
            // Dividing by 24*3600 turns a summed duration of 172800 into 2.0.
            drillTimesValues[i, 0] = vvodMonthInfoNn.Sum(f => f.DrillingDuration) / (24.0 * 3600.0);
            i++;

            var vvodMonthInfoDoO = _hdHor.Where(f => f.Item1 == dataType).SelectMany(f => f.Item2.MonthData(startDate, endDate)).ToArray();
            CheckValues(vvodMonthInfoDoO);
            values[i, 0] = vvodMonthInfoDoO.Sum(f => WellInfoCalculator.GetEffectivePenetration(f));
            drillTimesValues[i, 0] = vvodMonthInfoDoO.Sum(f => f.DrillingDuration) / (24.0 * 3600.0);
            i++;

            var vvodMonthInfoMgrp = _hdMgrp.Where(f => f.Item1 == dataType).SelectMany(f => f.Item2.MonthData(startDate, endDate)).ToArray();
            CheckValues(vvodMonthInfoMgrp);
            values[i, 0] = vvodMonthInfoMgrp.Sum(f => WellInfoCalculator.GetEffectivePenetration(f));
            drillTimesValues[i, 0] = vvodMonthInfoMgrp.Sum(f => f.DrillingDuration) / (24.0 * 3600.0);
            i++;

            // The fourth slot is written as 0, not as a total of the three groups.
            values[i, 0] = 0;
            drillTimesValues[i, 0] = 0;
            // Penetration goes to rows 10-13 and drilling time to rows 40-43; both ranges span
            // four rows to match the arrays.
            SetExcelValues(worksheet, GetRangeAddress(worksheet, 10, column) + ":" + GetRangeAddress(worksheet, 13, column), values);
            SetExcelValues(worksheet, string.Format("{0}:{1}", GetRangeAddress(worksheet, 40, column), GetRangeAddress(worksheet, 43, column)), drillTimesValues);
            #endregion

            #region осв скв (о)
            var wellCounts = new object[4, 1];
            values = new object[4, 1];
            drillTimesValues = new object[4, 1];
            i = 0;
            // Wells are picked by DrillEnd in (startDate, endDate]. A null DrillEnd fails the
            // lifted comparison and drops the well, and a DrillEnd of exactly 2023-06-01 00:00
            // falls in May, not June.
            var vvodMonthInfoNnOsv = _hdNn.Where(f => f.Item1 == dataType && f.Item2.DrillEnd > startDate && f.Item2.DrillEnd <= endDate).ToArray();
            var vvodMonthInfoDooOsv = _hdHor.Where(f => f.Item1 == dataType && f.Item2.DrillEnd > startDate && f.Item2.DrillEnd <= endDate).ToArray();
            var vvodMonthInfoMgrpOsv = _hdMgrp.Where(f =>f.Item1 == dataType && f.Item2.DrillEnd > startDate && f.Item2.DrillEnd <= endDate).ToArray();

            // Unlike the block above, MonthData() is called without bounds, so a well finished in
            // this period contributes the penetration and drilling time of all its months here.
            var vvodMonthInfoOsvNn = vvodMonthInfoNnOsv.SelectMany(f => f.Item2.MonthData()).ToArray();
            // Counts wells, not monthly entries, so a well with several months still adds 1.
            wellCounts[i, 0] = vvodMonthInfoNnOsv.Length;
            values[i, 0] = vvodMonthInfoOsvNn.Sum(f => WellInfoCalculator.GetEffectivePenetration(f));
            drillTimesValues[i, 0] = vvodMonthInfoOsvNn.Sum(f => f.DrillingDuration) / (24.0 * 3600.0);
            i++;
            var vvodMonthInfoOsvDoO = vvodMonthInfoDooOsv.SelectMany(f => f.Item2.MonthData()).ToArray();
            wellCounts[i, 0] = vvodMonthInfoDooOsv.Length;
            values[i, 0] = vvodMonthInfoOsvDoO.Sum(f => WellInfoCalculator.GetEffectivePenetration(f));
            drillTimesValues[i, 0] = vvodMonthInfoOsvDoO.Sum(f => f.DrillingDuration) / (24.0 * 3600.0);
            i++;
            var vvodMonthInfoOsvMgrp = vvodMonthInfoMgrpOsv.SelectMany(f => f.Item2.MonthData()).ToArray();
            wellCounts[i, 0] = vvodMonthInfoMgrpOsv.Length;
            values[i, 0] = vvodMonthInfoOsvMgrp.Sum(f => WellInfoCalculator.GetEffectivePenetration(f));
            drillTimesValues[i, 0] = vvodMonthInfoOsvMgrp.Sum(f => f.DrillingDuration) / (24.0 * 3600.0);
            i++;
            wellCounts[i, 0] = 0;
            values[i, 0] = 0;
            drillTimesValues[i, 0] = 0;

            // Penetration goes to rows 15-18, well counts to rows 20-23 and drilling time to rows
            // 55-58.
            SetExcelValues(worksheet, string.Format("{0}:{1}",GetRangeAddress(worksheet, 15, column), GetRangeAddress(worksheet, 18, column)), values);
            SetExcelValues(worksheet, string.Format("{0}:{1}", GetRangeAddress(worksheet, 20, column), GetRangeAddress(worksheet, 23, column)), wellCounts);
            SetExcelValues(worksheet, string.Format("{0}:{1}", GetRangeAddress(worksheet, 55, column), GetRangeAddress(worksheet, 58, column)), drillTimesValues);
            #endregion

            #region ГРП (о)
            i = 0;
            var krsValues = new object[4, 1];
            // Counts wells whose ExplorationEnd falls in (startDate, endDate]; wells with no
            // ExplorationEnd are skipped. These counts go to rows 25-28.
            krsValues[i, 0] = _hdNn.Count(f => f.Item1 == dataType && f.Item2.ExplorationEnd.HasValue && f.Item2.ExplorationEnd.Value > startDate && f.Item2.ExplorationEnd.Value <= endDate);
            i++;
            krsValues[i, 0] = _hdHor.Count(f => f.Item1 == dataType && f.Item2.ExplorationEnd.HasValue && f.Item2.ExplorationEnd.Value > startDate && f.Item2.ExplorationEnd.Value <= endDate);
            i++;
            krsValues[i, 0] = _hdMgrp.Count(f => f.Item1 == dataType && f.Item2.ExplorationEnd.HasValue && f.Item2.ExplorationEnd.Value > startDate && f.Item2.ExplorationEnd.Value <= endDate);
            i++;
            krsValues[i, 0] = 0;
            SetExcelValues(worksheet, string.Format("{0}:{1}", GetRangeAddress(worksheet, 25, column), GetRangeAddress(worksheet, 28, column)), krsValues);

            // Selects _gtmsInfos entries whose ExploitationBegin falls in the window, without
            // regard to well group.
            var grpEffect = _gtmsInfos.Where(f => f.Item1 == dataType && f.Item2.ExploitationBegin.HasValue && f.Item2.ExploitationBegin.Value > startDate && f.Item2.ExploitationBegin.Value <= endDate).ToArray();
            i = 0;
            // Intersect keeps each distinct element of grpEffect that equals some element of the
            // group's collection under its Equals. An entry therefore counts for a group only when
            // an equal element is in that group, and duplicates count once. krsValues is reused,
            // and every slot is overwritten before rows 30-33 are written.
            krsValues[i, 0] = grpEffect.Intersect(_hdNn).Count();
            i++;
            krsValues[i, 0] = grpEffect.Intersect(_hdHor).Count();
            i++;
            krsValues[i, 0] = grpEffect.Intersect(_hdMgrp).Count();
            i++;
            krsValues[i, 0] = 0;
            SetExcelValues(worksheet, string.Format("{0}:{1}", GetRangeAddress(worksheet, 30, column), GetRangeAddress(worksheet, 33, column)), krsValues);
            #endregion

            #region перемонтаж (о)
            i = 0;
            values = new object[5, 1];

            // Rig-move counts come from _vmrInfos only for fact; every other dataType writes five
            // zeros.
            if (dataType == TypeOfWellInfo.FACT)
            {
                // This window is [startDate, endDate): a VmrEnd of exactly startDate counts in
                // this period, while one equal to endDate goes to the next.
                var vmrEndedGuids = _gtmsInfos.Where(f => f.Item1 == dataType && f.Item2.VmrEnd.HasValue && f.Item2.VmrEnd.Value >= startDate && f.Item2.VmrEnd.Value < endDate).Select(f => f.Item2.SmbGtmId).ToArray();
                // Links move records to the events ended in the window through SmbGtmId. Contains
                // scans the array, so the work grows with both counts.
                var vvmrInfos = _vmrInfos.Where(f => vmrEndedGuids.Contains(f.uidSmbGtm)).ToArray();

                values[i, 0] = vvmrInfos.Sum(f => f.vmrMobilizationCountActual);
                i++;
                values[i, 0] = vvmrInfos.Sum(f => f.vmrPereezdCountActual);
                i++;
                values[i, 0] = vvmrInfos.Sum(f => f.vmrPrimaryMontageCountActual);
                i++;
                values[i, 0] = vvmrInfos.Sum(f => f.vmrMontageCountActual);
                i++;
                values[i, 0] = vvmrInfos.Sum(f => f.vmrDemontageCountActual);
            }
            else
            {
                values[i, 0] = 0;
                i++;
                values[i, 0] = 0;
                i++;
                values[i, 0] = 0;
                i++;
                values[i, 0] = 0;
                i++;
                values[i, 0] = 0;
            }
            
            // Rows 65-69 take the five sums in the order they were computed above.
            SetExcelValues(worksheet, string.Format("{0}:{1}", GetRangeAddress(worksheet, 65, column), GetRangeAddress(worksheet, 69, column)), values);

            // Shared by the next two blocks; it is empty for non-fact columns because data is.
            var vmrSets = data.Where(f => f.UidSet == TblSapCalculationSet.Вмр).ToArray();

            #endregion
                        
            #region перемонтаж (ст)
            i = 0;
            values = new object[4, 1];
            // For fact, cost records are summed by well type, and horizontal records are split
            // between the second and third slot by whether their subtype is in _gsDn7Mgrp. Other
            // dataTypes instead sum VmrCost over the group's wells with VmrEnd in [startDate,
            // endDate).
            var voVmrOsvNn = (dataType == TypeOfWellInfo.FACT
                ? vmrSets.Where(f => f.SapDn7WellType == Dn7WellTypeEnum.NaklonnayaScvazhina).Sum(f => f.Ammount)
                : _hdNn.Where(f => f.Item1 == dataType && f.Item2.VmrEnd.HasValue && f.Item2.VmrEnd.Value >= startDate && f.Item2.VmrEnd.Value < endDate).Sum(f => f.Item2.VmrCost));
            // The sum is scaled down by 1000 and rounded to 5 places, so 1234567.891234 becomes
            // 1234.56789.
            values[i, 0] = Math.Round(voVmrOsvNn / 1000.0, 5);
            i++;
            var voVmrOsvDoO = (dataType == TypeOfWellInfo.FACT
                ? vmrSets.Where(f => f.SapDn7WellType == Dn7WellTypeEnum.Gorizontalny && !_gsDn7Mgrp.Contains(f.SapDn7WellSubType)).Sum(f => f.Ammount)
                : _hdHor.Where(f => f.Item1 == dataType && f.Item2.VmrEnd.HasValue && f.Item2.VmrEnd.Value >= startDate && f.Item2.VmrEnd.Value < endDate).Sum(f => f.Item2.VmrCost));
            values[i, 0] = Math.Round(voVmrOsvDoO / 1000.0, 5);
            i++;
            var voVmrOsvMgrp = (dataType == TypeOfWellInfo.FACT
                ? vmrSets.Where(f => f.SapDn7WellType == Dn7WellTypeEnum.Gorizontalny && _gsDn7Mgrp.Contains(f.SapDn7WellSubType)).Sum(f => f.Ammount)
                : _hdMgrp.Where(f => f.Item1 == dataType && f.Item2.VmrEnd.HasValue && f.Item2.VmrEnd.Value >= startDate && f.Item2.VmrEnd.Value < endDate).Sum(f => f.Item2.VmrCost));
            values[i, 0] = Math.Round(voVmrOsvMgrp / 1000.0, 5);
            i++;
            values[i, 0] = 0;
            SetExcelValues(worksheet, string.Format("{0}:{1}", GetRangeAddress(worksheet, 81, column), GetRangeAddress(worksheet, 84, column)), values);
            #endregion

            #region перемонтаж (затр)
            i = 0;
            // Six rows, 86-91, are selected by UidSubSet; here the sums are scaled by 1000 but not
            // rounded.
            values = new object[6, 1];

            if (dataType == TypeOfWellInfo.FACT)
            {
                values[i, 0] = vmrSets.Where(f => f.UidSubSet == TblSapCalculationSet.ВмрМобилизация).Sum(f => f.Ammount) / 1000.0;
                i++;
                values[i, 0] = vmrSets.Where(f => f.UidSubSet == TblSapCalculationSet.ВмрПереезд).Sum(f => f.Ammount) / 1000.0;
                i++;
                // The third row is always 0, even for fact.
                values[i, 0] = 0;
                i++;
                values[i, 0] = vmrSets.Where(f => f.UidSubSet == TblSapCalculationSet.ВмрМонтаж).Sum(f => f.Ammount) / 1000.0;
                i++;
                values[i, 0] = vmrSets.Where(f => f.UidSubSet == TblSapCalculationSet.ВмрДемонтаж).Sum(f => f.Ammount) / 1000.0;
                i++;
                values[i, 0] = vmrSets.Where(f => f.UidSubSet == TblSapCalculationSet.ВмрПрочие).Sum(f => f.Ammount) / 1000.0;
            }
            else
            {
                values[i, 0] = 0;
                i++;
                values[i, 0] = 0;
                i++;
                values[i, 0] = 0;
                i++;
                values[i, 0] = 0;
                i++;
                values[i, 0] = 0;
                i++;
                values[i, 0] = 0;
            }            
            SetExcelValues(worksheet, string.Format("{0}:{1}", GetRangeAddress(worksheet, 86, column), GetRangeAddress(worksheet, 91, column)), values);
            #endregion
                        
            #region бурение (ст)
            // Drilling cost takes records of both the Бурение and ПодКлюч sets.
            var burenieSets = new[] { TblSapCalculationSet.Бурение, TblSapCalculationSet.ПодКлюч };
            var burenieTableSets = data.Where(f => burenieSets.Contains(f.UidSet)).ToArray();
            i = 0;
            values = new object[4, 1];
            // The split is the same as in the VMR block. Fact uses record well type and subtype.
            // Other dataTypes use the DrillingCost of wells whose DrillEnd lies in (startDate,
            // endDate], the same window that picks the wells counted in rows 20-23.
            var vsBurNn = dataType == TypeOfWellInfo.FACT 
                ? burenieTableSets.Where(f => f.SapDn7WellType == Dn7WellTypeEnum.NaklonnayaScvazhina).Sum(f => f.Ammount)
                : _hdNn.Where(f => f.Item1 == dataType && f.Item2.DrillEnd.HasValue && f.Item2.DrillEnd.Value > startDate && f.Item2.DrillEnd.Value <= endDate).Sum(f => f.Item2.DrillingCost);
            values[i, 0] = Math.Round(vsBurNn / 1000.0, 5);
            i++;
            var voBurOsvDoO = dataType == TypeOfWellInfo.FACT 
                ? burenieTableSets.Where(f => f.SapDn7WellType == Dn7WellTypeEnum.Gorizontalny && !_gsDn7Mgrp.Contains(f.SapDn7WellSubType)).Sum(f => f.Ammount)
                : _hdHor.Where(f => f.Item1 == dataType && f.Item2.DrillEnd.HasValue && f.Item2.DrillEnd.Value > startDate && f.Item2.DrillEnd.Value <= endDate).Sum(f => f.Item2.DrillingCost);
            values[i, 0] = Math.Round(voBurOsvDoO / 1000.0, 5);
            i++;
            var voBurOsvMgrp = dataType == TypeOfWellInfo.FACT 
                ? burenieTableSets.Where(f => f.SapDn7WellType == Dn7WellTypeEnum.Gorizontalny && _gsDn7Mgrp.Contains(f.SapDn7WellSubType)).Sum(f => f.Ammount)
                : _hdMgrp.Where(f => f.Item1 == dataType && f.Item2.DrillEnd.HasValue && f.Item2.DrillEnd.Value > startDate && f.Item2.DrillEnd.Value <= endDate).Sum(f => f.Item2.DrillingCost);
            values[i, 0] = Math.Round(voBurOsvMgrp / 1000.0,5);
            SetExcelValues(worksheet, string.Format("{0}:{1}", GetRangeAddress(worksheet, 93, column), GetRangeAddress(worksheet, 96, column)), values);
            #endregion

            #region освоение и ГТМ (ст)
            // Development cost takes records of both the Освоение and Грп sets. Non-fact columns
            // instead sum ExplorationCost over the ExplorationEnd window already used for rows
            // 25-28.
            var osvoeineSets = new[] { TblSapCalculationSet.Освоение, TblSapCalculationSet.Грп };
            var osvoeineTableSets = data.Where(f => osvoeineSets.Contains(f.UidSet)).ToArray();
            i = 0;
            values = new object[4, 1];
            var vsBurNnOsvoenie = dataType == TypeOfWellInfo.FACT
                ? osvoeineTableSets.Where(f => f.SapDn7WellType == Dn7WellTypeEnum.NaklonnayaScvazhina).Sum(f => f.Ammount)
                : _hdNn.Where(f => f.Item1 == dataType && f.Item2.ExplorationEnd.HasValue && f.Item2.ExplorationEnd.Value > startDate && f.Item2.ExplorationEnd.Value <= endDate).Sum(f => f.Item2.ExplorationCost);
            values[i, 0] = Math.Round(vsBurNnOsvoenie / 1000.0, 5);
            i++;
            var voBurOsvDoOOsvoenie = dataType == TypeOfWellInfo.FACT
                ? osvoeineTableSets.Where(f => f.SapDn7WellType == Dn7WellTypeEnum.Gorizontalny && !_gsDn7Mgrp.Contains(f.SapDn7WellSubType)).Sum(f => f.Ammount)
                : _hdHor.Where(f => f.Item1 == dataType && f.Item2.ExplorationEnd.HasValue && f.Item2.ExplorationEnd.Value > startDate && f.Item2.ExplorationEnd.Value <= endDate).Sum(f => f.Item2.ExplorationCost);
            values[i, 0] = Math.Round(voBurOsvDoOOsvoenie / 1000.0, 5);
            i++;
            var voBurOsvMgrpOsvoenie = dataType == TypeOfWellInfo.FACT
                ? osvoeineTableSets.Where(f => f.SapDn7WellType == Dn7WellTypeEnum.Gorizontalny && _gsDn7Mgrp.Contains(f.SapDn7WellSubType)).Sum(f => f.Ammount)
                : _hdMgrp.Where(f => f.Item1 == dataType && f.Item2.ExplorationEnd.HasValue && f.Item2.ExplorationEnd.Value > startDate && f.Item2.ExplorationEnd.Value <= endDate).Sum(f => f.Item2.ExplorationCost);
            values[i, 0] = Math.Round(voBurOsvMgrpOsvoenie / 1000.0, 5);

            // Rows 98-101 get the three group sums, scaled and rounded like the blocks above.
            SetExcelValues(worksheet, string.Format("{0}:{1}", GetRangeAddress(worksheet, 98, column), GetRangeAddress(worksheet, 101, column)), values);
            #endregion
        }
    }
}
