using System;
using System.Collections.Generic;
using System.Linq;
using Crs.Db;
using crs.Api;
using crs.DrillPlan;
using crs.Helpers;
using crs.model.Reports;
using DocumentFormat.OpenXml.Packaging;

namespace crs.reports.FactReports
{
    sealed partial class КПЭ_По_Бурению_И_ЗБС
    {
        /// <summary>
        /// Slides of the template: 1 - days per 1000 m of the new wells (charts Chart_GS and
        /// Chart_NNS, captions GS_name and NNS_name, the shape comments), 2 - their lost time (chart
        /// Chart_NPV, table NPV_table); 3 and 4 - the same for the sidetracks. Facts of the wells
        /// drilled, against the approved master plan of the report's year.
        /// </summary>
        protected override void DoBuildReport(CrsContext ctx, object workbook, DateTime startDateInclusive, DateTime finalDateExclusive, IQueryable<Guid> objects, Guid objectsType, ReportBuilderArg stages)
        {
            TraceInformation("DoBuildReport КПЭ_По_Бурению_И_ЗБС");
            pptxPresentation = (PresentationDocument)workbook;

            // Each lost-time reason with its level-1 and level-2 ancestors.
            var reasons = ctx.REF_losttime_reason.ToArray();
            var reasonById = reasons.ToDictionary(f => f.dbid);
            foreach (var reason in reasons)
            {
                var chain = new List<REF_losttime_reason> { reason };
                while (chain[0].uidParent != null && reasonById.ContainsKey(chain[0].uidParent.Value))
                    chain.Insert(0, reasonById[chain[0].uidParent.Value]);
                var level2 = chain.Count > 1 ? chain[1] : chain[0];
                NpvDictionary[reason.dbid] = new NpvInfo
                {
                    UidLtr1 = chain[0].dbid, Ltr1Ref = chain[0].value,
                    UidLtr2 = level2.dbid, Ltr2Ref = level2.value,
                    UidLtr3 = reason.dbid, Ltr3Ref = reason.value,
                };
            }

            var year = startDateInclusive.Year;
            var headers = CrsDataHelper.GetWellInfos(ctx, Identity).Select(f => Tuple.Create(TypeOfWellInfo.FACT, GetWellHead(f)))
                .Concat(CrsDataHelper.GetPlannedWellInfos(ctx, Identity, planYear: year, actualYear: year, type: DrillPlanType.Master, status: DrillPlanStatus.Approved)
                    .Select(f => Tuple.Create(TypeOfWellInfo.BP, GetWellHead(f))))
                .ToArray();

            var slide = 1;
            foreach (var drillType in new[] { DrillTypeEnum.Eb, DrillTypeEnum.Zbs })
            {
                var wells = headers.Where(f => f.Item2.DrillType == drillType).ToArray();
                var isEb = drillType == DrillTypeEnum.Eb;
                var reasonsGs = SetDataDayChart(slide, "Chart_GS", wells.Where(f => f.Item2.Dn7WellType == Dn7WellTypeEnum.Horizontal).ToArray(), finalDateExclusive, !isEb);
                var reasonsNns = SetDataDayChart(slide, "Chart_NNS", wells.Where(f => f.Item2.Dn7WellType == Dn7WellTypeEnum.NaklonnayaScvazhina).ToArray(), finalDateExclusive, !isEb);
                var npvs = SetDataNpvChart(slide + 1, "Chart_NPV", wells, finalDateExclusive);
                SetComment(slide, reasonsGs, reasonsNns, npvs, finalDateExclusive, isEb);
                slide += 2;
            }
        }

        /// <summary>
        /// The well's productive time by month and its lost time as operations; the lost time of
        /// the well facts carries no incident id, so Guid.Empty marks it.
        /// </summary>
        private static WellHead GetWellHead(WellInfo well)
        {
            Func<DateTime, long, Guid?, Guid, float, OperationInfo> operation = (begin, seconds, incident, reason, penetration) => new OperationInfo
            {
                UidGtm = well.SmbGtmId, uidDZO = well.SmbDzoId, DZOName = well.DzoShortName, wellName = well.WellName,
                uidIncident = incident, uidLostTimeReason = reason, timeBegin = begin, timeEnd = begin.AddSeconds(seconds), penetration = penetration,
            };
            return new WellHead
            {
                SmbDzoId = well.SmbDzoId,
                DzoShortName = well.DzoShortName,
                DrillBegin = well.DrillBegin,
                DrillEnd = well.DrillEnd,
                SmbWellId = well.SmbGtmId,
                WellName = well.WellName,
                DrillType = well.DrillType,
                Dn7WellType = well.Dn7WellType,
                Operations = well.MonthData().Where(f => f.WellOperationCategoryId == (int)WellOperationCategoryEnum.ПР)
                    .Select(f => operation(f.Date, f.Duration, null, Guid.Empty, (float)f.Penetration))
                    .Concat(well.GetNpvItems().Select(f => operation(f.Date, f.Duration, Guid.Empty, f.LostTimeReasonId, 0)))
                    .ToArray(),
            };
        }
    }
}
