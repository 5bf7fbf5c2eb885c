/*
 * Gathers the rows for a horizontal-well report and tracks whether any operation has data.
 * TryPrepareData resolves the GTM ids for the selected objects. It tags fact, bench-plan and
 * monthly-plan well records, keeps only horizontal wells and filters contractor costs to them. It
 * then splits the wells into the _hdNn, _hdMgrp and _hdHor groups. Headers, plan sets and total
 * costs are cached in fields and reused by later calls, so only the per-call selections are
 * rebuilt each time.
 */
using System;
using System.Linq;
using System.Security.Principal;
using Crs.Db;
using Crs.Db.Integration.Smb;
using crs.Api;
using crs.DrillPlan;
using crs.Helpers;
using crs.model.Reports;
using LinqToDB.Data;

namespace crs.reports.FactReports
{
    internal sealed partial class RefactПпдн7Збс : CrsExcelReportBuilderBase
    {
        /// <summary>
        /// The flag only ever moves from false to true, so once set it stays set across calls.
        /// </summary>
        private void CheckValues(WellInfo.MonthStatItem[] operations)
        {
            // The flag becomes true when it was already set or any operation has positive
            // effective penetration; otherwise it rests on drilling duration.
            if (!_hasValues && operations.Any(o => WellInfoCalculator.GetEffectivePenetration(o) > 0) == false)
                _hasValues = operations.Any(f => f.DrillingDuration > 0);
            else
                _hasValues = true;
        }

        private bool TryPrepareData(CrsContext ctx, DateTime startDateInclusive, IQueryable<Guid> objects,
            Guid objectsType, DateTime currentDate)
        {
            var gtmIds = ctx.GetWellWorkQuery(Identity, objects, objectsType)
                .Select(f => f.dbid)
                .ToArray();

            // With no GTM ids there is nothing to report, and the caller gets false before any
            // field is touched.
            if (gtmIds.Length < 1)
                return false;

            if (_headers == null)
            {
                _headers = ctx.GetWellInfos(Identity, false, true,

                        new System.Linq.Expressions.Expression<Func<CRS_smb_well, bool>>[] { well => gtmIds.Contains(well.uidSmbGtm) })

                    .AsEnumerable();
            }
            else
            {
                // Later calls load only the GTMs not loaded yet.
                var missingGtmIds = gtmIds.Except(_headers.Select(f => f.SmbGtmId)).ToArray();
                // If every id is already cached, _headers is left as it was.
                if (missingGtmIds.Any())
                {
                    _headers = _headers.Concat(ctx.GetWellInfos(Identity, false, true,
                        new System.Linq.Expressions.Expression<Func<CRS_smb_well, bool>>[] { well => missingGtmIds.Contains(well.uidSmbGtm) })).ToArray();
                }
            }

            var oilFieldFacts = _headers.Where(f => gtmIds.Contains(f.SmbGtmId)).Select(f => new Tuple<TypeOfWellInfo, WellInfo>(TypeOfWellInfo.FACT, f)).ToArray();
            // Plan records below are limited to these fields, so the fact wells decide which
            // fields' plans are considered.
            var oilFieldIds = oilFieldFacts.Select(f => f.Item2.SmbDzoId).Distinct().ToArray();
            if (_headersBench == null)
                _headersBench = ctx.GetPlannedWellInfos(Identity, CrsDataHelper.MidanoMinDate.Year, currentDate.AddYears(3).Year, null, DrillPlanType.Bench, DrillPlanStatus.Sok).AssignPlanCosts(ctx).Where(f => oilFieldIds.Contains(f.SmbDzoId));

            var oilFieldBenchs = _headersBench.Where(f => CRS_ReportHelper.HasObjectIn(objects, objectsType, f)).Select(f => new Tuple<TypeOfWellInfo, WellInfo>(TypeOfWellInfo.BP, f)).ToArray();

            // The plan type is offset from May by the start month, e.g. a start date in month 3
            // selects May + 3.
            if (_headersPlan == null)
                _headersPlan = ctx.GetPlannedWellInfos(Identity, CrsDataHelper.MidanoMinDate.Year, currentDate.AddYears(3).Year, null, DrillPlanType.May + startDateInclusive.Month, DrillPlanStatus.Sok).AssignPlanCosts(ctx).Where(f => oilFieldIds.Contains(f.SmbDzoId));

            var oilFieldPlans = _headersPlan.Where(f => CRS_ReportHelper.HasObjectIn(objects, objectsType, f)).Select(f => new Tuple<TypeOfWellInfo, WellInfo>(TypeOfWellInfo.PLAN, f)).ToArray();

            // Union drops tuples equal by Tuple equality, so a record reached twice under the same
            // tag appears once.
            _gtmsInfos = oilFieldFacts.Union(oilFieldBenchs).Union(oilFieldPlans).ToArray();

            if (_costsFactTotal == null)
            {
                // Keeping one entry per GTM lets ToDictionary build without duplicate-key
                // failures.
                var dictWellType = _gtmsInfos.Select(f => new { f.Item2.SmbGtmId, f.Item2.DrillType }).Distinct(f => f.SmbGtmId).ToDictionary(f => f.SmbGtmId);

                // A cost row counts as horizontal by its GTM's drill type when known, otherwise by
                // the type read from its work breakdown code.
                _costsFactTotal = CRS_ReportHelper.GetContractorCostsByObjects(ctx, objects, objectsType,
                        Identity, null, currentDate.AddYears(3))
                    .Where(f => dictWellType.ContainsKey(f.SmbGtmId) ? dictWellType[f.SmbGtmId].DrillType == DrillTypeEnum.Horizontal : f.WorkBreakdownStructure.GetDrillTypeFromSpp() == DrillTypeEnum.Horizontal)
                    .AsEnumerable();
            }

            var isNotField = objectsType != v_company_structure.Field &&
                             objectsType != v_company_structure.OilField;

            // For Field or OilField selections, costs are limited to localities in the selection;
            // other object types keep every cost.
            _costsFact = _costsFactTotal
                .Where(f => isNotField || objects.Contains(f.SmbLocalityId))
                .ToArray();

            _gtmsInfos = _gtmsInfos
                .Where(f => f.Item2.DrillType == DrillTypeEnum.Horizontal)
                .ToArray();

            var headersIds = oilFieldFacts.Where(f => f.Item2.DrillType == DrillTypeEnum.Horizontal).Select(f => f.Item2.SmbGtmId).ToArray();
            // Raw well rows are loaded only for horizontal fact GTMs, not for plan records.
            _vmrInfos = ctx.GetTableSmbWell(Identity).Where(wl => headersIds.Contains(wl.uidSmbGtm)).ToArray();

            _hdNn = _gtmsInfos
                .Where(a => a.Item2.Dn7WellType == Dn7WellTypeEnum.Vertical)
                .ToArray();
            // Horizontal wells with Dn7Code 10 through 17, or with no code, fall into this group.
            _hdMgrp = _gtmsInfos.Where(a => a.Item2.Dn7WellType == Dn7WellTypeEnum.Horizontal && (a.Item2.Dn7Code == 11 || a.Item2.Dn7Code == 15 || a.Item2.Dn7Code == 17 || a.Item2.Dn7Code == 13 || a.Item2.Dn7Code == 10 || a.Item2.Dn7Code == 14 || a.Item2.Dn7Code == 16 || a.Item2.Dn7Code == 12 || !a.Item2.Dn7Code.HasValue)).ToArray();
            // Every horizontal well not placed in _hdMgrp lands here, so the two groups never
            // overlap.
            _hdHor = _gtmsInfos.Where(a => a.Item2.Dn7WellType == Dn7WellTypeEnum.Horizontal)
                        .Except(_hdMgrp)
                        .ToArray();

            return true;
        }
    }
}
