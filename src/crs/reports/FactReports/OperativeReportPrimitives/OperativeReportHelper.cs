/*
 * Shared helpers for the report aggregators: selecting the items current at a month step, grouping
 * by profile type, stepping dates, and mapping a profile type string to a row group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DrillProject.Chart.Base;

namespace crs.reports.FactReports.OperativeReportPrimitives
{
    public static class OperativeReportHelper
    {
        /// <summary>
        /// An item is current when it has a Begin, the start of Begin's month is at or before
        /// currentTime, and currentTime is before End; for example, Begin 20 Mar with End 10 Apr is
        /// current at 1 Mar. A null group gives an empty sequence.
        /// </summary>
        public static IEnumerable<ITimedData> GetCurrentItems(
            IGrouping<string, ITimedData> npvDataGroup, DateTime currentTime)
        {
            return npvDataGroup == null
                ? Enumerable.Empty<ITimedData>()
                : npvDataGroup
                    .Where(npvDataGroupItem => npvDataGroupItem.Begin.HasValue &&
                                               CrsWellsiteReportHelper.StartOfMonth(npvDataGroupItem.Begin.Value) <= currentTime &&
                                               currentTime < npvDataGroupItem.End);
        }

        /// <summary>
        /// A null items collection is treated as empty and yields no groups.
        /// </summary>
        public static IEnumerable<IGrouping<string, ITimedData>> GetItemsFactDataGroupedByType(
            IEnumerable<ITimedData> items)
        {
            return (items ?? Enumerable.Empty<ITimedData>())
                .GroupBy(npvDataItem => npvDataItem.ProfileType)
                .Select(g => g);
        }

        public static DateTime GetMax(DateTime a, DateTime b)
        {
            return a >= b ? a : b;
        }

        public static DateTime GetMin(DateTime a, DateTime b)
        {
            return a <= b ? a : b;
        }

        public static DateTime GetNextDayDate(DateTime currentTime)
        {
            return currentTime.AddDays(1);
        }

        /// <summary>
        /// AddMonths clamps to the last valid day, so stepping from 31 Jan gives 28 or 29 Feb and
        /// then stays on that day in later months.
        /// </summary>
        public static DateTime GetNextMonthDate(DateTime currentTime)
        {
            return currentTime.AddMonths(1);
        }

        /// <summary>
        /// Matches the exact string; any other value, including null, maps to Undefined.
        /// </summary>
        public static OperativeReportDataRowGroups GetGroupByWellType(string type)
        {
            switch (type)
            {
                case "ГС":
                {
                    return OperativeReportDataRowGroups.GS;
                }

                case "ННС":
                {
                    return OperativeReportDataRowGroups.NNS;
                }

                case "БННС":
                {
                    return OperativeReportDataRowGroups.BNNS;
                }

                case "БГС":
                {
                    return OperativeReportDataRowGroups.BGS;
                }

                default:
                {
                    return OperativeReportDataRowGroups.Undefined;
                }
            }
        }
    }
}
