/*
 * Supplies the helpers of a report builder. They compose the Russian commentary text written to a
 * slide's "comments" textbox, convert floats, find the reporting month, and collapse lost-time
 * reasons to their second-level names. WellHead holds one well's OperationInfo rows and splits
 * them into ordinary work (no incident) and non-productive items (with an incident), optionally
 * limited to a start-time window. NpvInfo is the three-level reason record that GetNpvLvl2Descr
 * reads through NpvDictionary.
 */
namespace crs.reports.FactReports
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using DocumentFormat.OpenXml;
    using DocumentFormat.OpenXml.Drawing;
    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.Presentation;
    using DocumentFormat.OpenXml.Spreadsheet;
    using crs.Api;
    using Crs.Db;
    using CrsModel = crs.model;
    using Run = DocumentFormat.OpenXml.Drawing.Run;
    using A = DocumentFormat.OpenXml.Drawing;
    using DataTable = System.Data.DataTable;
    using OpenXmlElement = DocumentFormat.OpenXml.OpenXmlElement;


    sealed internal partial class КПЭ_По_Бурению_И_ЗБС : CrsExcelReportBuilderBase
    {
        /// <summary>
        /// Each reason id in the items must be a key of NpvDictionary. Reasons that share a level-2
        /// parent collapse into one entry, so two distinct third-level reasons under the same
        /// level-2 node yield a single string.
        /// </summary>
        private string[] GetNpvLvl2Descr(OperationInfo[] items)
        {
            return items.Select(f => f.uidLostTimeReason)
                .Distinct()
                .Select(f => NpvDictionary[f])
                .GroupBy(f => new { f.UidLtr2, f.Ltr2Ref })
                .Select(f => f.Key.Ltr2Ref)
                .ToArray();
        }

        /// <summary>
        /// Replaces the slide's "comments" textbox with the lines built here. When isEb is false,
        /// the well-type labels gain the prefix "Б".
        /// </summary>
        private void SetComment(int slideNum, CommentsEnum[] reasonsGs, CommentsEnum[] reasonsNns, Tuple<NpvEnum, string[]>[] npvs, DateTime finalDate, bool isEb = true)
        {
            var curMonth = GetCurMonth(finalDate);
            var text = new List<string>();
            var postfix = isEb ? "" : "Б";

            if (reasonsGs.Any() || reasonsNns.Any())
            {
                // Names only the well types that actually have reasons: both arrays non-empty
                // gives "ГС и ННС", otherwise whichever one is non-empty.
                var textGsGns = (reasonsGs.Any() && reasonsNns.Any() ? $"{postfix}ГС и {postfix}ННС" : (reasonsGs.Any() ? $"{postfix}ГС" : $"{postfix}ННС"));
                // Union already drops duplicates, so a reason found for both well types is
                // mentioned once.
                var union = reasonsGs.Union(reasonsNns).Distinct().ToArray();
                var textReason = string.Join(" и ", union.Select(f => CommentsRefs[f]));
                text.Add($"Ухудшение сут./1000м по {textGsGns} относительно БП связан с {textReason}.");
                // The per-reason NPV breakdown is added only when a deviation in NPV is among the
                // stated reasons and there is something to list.
                if (union.Contains(CommentsEnum.DeviationNPV) && npvs.Any())
                {
                    // The comparison is against the same number of months of the previous year,
                    // with curMonth taken from GetCurMonth.
                    text.Add($"Рост НПВ по сравнению с {curMonth} мес. {finalDate.Year - 1} года связан с:");
                    foreach (var npv in npvs)
                        text.Add($"• {NpvRefs[npv.Item1]} ({string.Join(", ", npv.Item2)})");
                }
            }
            else
            {
                // Reached only when both reason arrays are empty.
                text.Add($"Показатели сут./1000м ({postfix}ГС и/или {postfix}ННС) соответствуют БП.");
            }
            ChangeTextInTexbox(slideNum, "comments", text.ToArray());
        }


        private double GetDoubleFromFloat(float? flVal)
        {
            var result = 0.0;
            if (flVal != null)
            {
                // Going through the string keeps the float's short decimal form, so 0.1f gives 0.1
                // rather than 0.100000001490116. Both ToString and TryParse use the current
                // culture. A null input, or a failed parse, leaves 0.
                double.TryParse(flVal.Value.ToString(), out result);
            }

            return result;
        }

        private int GetCurMonth(DateTime finalDate)
        {
            var result = 1;
            var startOfYear = CrsWellsiteReportHelper.StartOfYear(finalDate);
            // Returns the month of the last month-start before finalDate. If the year starts on 1
            // January, then finalDate 1 April yields 3 and 15 April yields 4. When finalDate is
            // not after the start of the year, the result stays 1.
            for (var d = startOfYear; d < finalDate; d = d.AddMonths(1))
                result = d.Month;
            return result;
        }

        private class WellHead
        {
            public Guid SmbDzoId;

            public string DzoShortName;

            public DateTime? DrillBegin;

            public DateTime? DrillEnd;

            public Guid SmbWellId;

            public string WellName;

            public DrillTypeEnum DrillType;

            public Dn7WellTypeEnum Dn7WellType;
            public OperationInfo[] Operations = new OperationInfo[]{};

            /// <summary>
            /// Ordinary operations are those without an incident; GetNpvItems returns the
            /// complement.
            /// </summary>
            public OperationInfo[] MonthData() => Operations.Where(f => f.uidIncident == null).ToArray();

            public OperationInfo[] MonthData(DateTime begin, DateTime end)
            {
                // The window is half-open on timeBegin only, so an operation that starts before
                // end but runs past it is still included.
                return Operations.Where(f => f.uidIncident == null && f.timeBegin < end && f.timeBegin >= begin).ToArray();
            }

            public OperationInfo[] GetNpvItems() => Operations.Where(f => f.uidIncident != null).ToArray();

            public OperationInfo[] GetNpvItems(DateTime begin, DateTime end)
            {
                return Operations.Where(f => f.uidIncident != null && f.timeBegin < end && f.timeBegin >= begin).ToArray();
            }
        }

        private class OperationInfo
        {
            public Guid uidWork;

            public Guid UidGtm;

            public Guid uidDZO;

            public string DZOName;

            public Guid? uidIncident;



            public Guid uidLostTimeReason;

            public DateTime timeBegin;
            public DateTime timeEnd;

            public string wellName;

            /// <summary>
            /// Result is in days, and redrillDuration is subtracted in seconds. Example: 36 h span
            /// with 43200 s redrill gives (129600 − 43200) / 86400 = 1.
            /// </summary>
            public float Duration => ((float)(timeEnd - timeBegin).TotalSeconds - redrillDuration) / 86400;

            public float redrillDuration;

            /// <summary>
            /// Проходка.
            /// </summary>
            public float penetration;

            public Guid drillType;
            public Guid wellKind;
        }

        /// <summary>
        /// Values of NpvDictionary; GetNpvLvl2Descr groups on UidLtr2 and Ltr2Ref.
        /// </summary>
        private class NpvInfo
        {
            /// <summary>
            /// Первый уровень: ННВ по причине
            /// </summary>
            public Guid UidLtr1;

            /// <summary>
            /// Второй уровень: (например) ГЛУШЕНИЕ СКВАЖИН
            /// </summary>
            public Guid UidLtr2;

            /// <summary>
            /// Третий уровень: (например) Глушение скважины ERD
            /// </summary>
            public Guid UidLtr3;


            public string Ltr1Ref;
            public string Ltr2Ref;
            public string Ltr3Ref;
        }

        /// <summary>
        /// Класс, описывающий элемент Run。
        /// </summary>
        public class RunElement
        {
            /// <summary>
            /// Bold。
            /// </summary>
            public bool? Bold;

            /// <summary>
            /// Dirty。
            /// </summary>
            public bool? Dirty;

            /// <summary>
            /// FontSize。
            /// </summary>
            public int? FontSize;

            /// <summary>
            /// Italic。
            /// </summary>
            public bool? Italic;

            /// <summary>
            /// Language。
            /// </summary>
            public string Language;

            /// <summary>
            /// Text。
            /// </summary>
            public string Text;

            /// <summary>
            /// TextColor。
            /// </summary>
            public int? TextColor;

            /// <summary>
            /// Underline。
            /// </summary>
            public bool? Underline;
        }
    }
}
