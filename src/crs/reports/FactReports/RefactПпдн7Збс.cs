/*
 * Builds an Excel report from a template with one worksheet per group of objects. A company
 * selection gets one sheet for the whole selection, then one per field owned by those companies;
 * any other selection gets one sheet for the whole set, then one per object. For each group,
 * TryPrepareData runs first and then GetWorksheetTitle, and the group is skipped if either fails.
 * Otherwise the sheet gets the year and title, and FillWorksheet fills it. _hasValues is checked
 * after each sheet and cleared before the next group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crs.Db;
using Crs.Db.Integration.Smb;
using crs.Api;
using crs.Helpers;
using crs.model.Reports;
using crs.reports.FactReports.Models;
using LinqToDB;

namespace crs.reports.FactReports
{
    [ReportGuid("{5E66D281-131E-4BD5-980B-3F62D21A698F}")]
    sealed partial class RefactПпдн7Збс : CrsExcelReportBuilderBase
    {
        private bool _hasValues;
        private IEnumerable<IvSapAmmountBySet> _costsFact;
        private IEnumerable<IvSapAmmountBySet> _costsFactTotal;
        private IEnumerable<WellInfo> _headers;
        private IEnumerable<PlanWellInfo> _headersBench;
        private IEnumerable<PlanWellInfo> _headersPlan;
        /// <summary>
        /// Start as empty arrays so they are never null before any data is prepared.
        /// </summary>
        private Tuple<TypeOfWellInfo, WellInfo>[] _hdHor = new Tuple<TypeOfWellInfo, WellInfo>[0];
        private Tuple<TypeOfWellInfo, WellInfo>[] _hdMgrp = new Tuple<TypeOfWellInfo, WellInfo>[0];
        private Tuple<TypeOfWellInfo, WellInfo>[] _hdNn = new Tuple<TypeOfWellInfo, WellInfo>[0];
        private Tuple<TypeOfWellInfo, WellInfo>[] _gtmsInfos = new Tuple<TypeOfWellInfo, WellInfo>[0];

        private CRS_smb_well[] _vmrInfos = new CRS_smb_well[0];

        private readonly int[] _gsDn7Mgrp = { 11, 15, 17, 13, 10, 14, 16, 12 };

        public RefactПпдн7Збс()
        {
            BuilderCtor = () => new CrsOpenXmlExcelHelper();
        }

        public override string GetReportTemplate() => "ППДН-7_ЗБС.xlsx";

        protected override void DoBuildReport(CrsContext ctx, dynamic workbook, DateTime startDateInclusive, DateTime finalDateExclusive, IQueryable<Guid> objects, Guid objectsType, ReportBuilderArg stages)
        {
            TraceInformation("DoBuildReport ППДН-7_ЗБС");
            try
            {
                var ppdnObjectGroups = new List<PpdnObjectGroup>();

                if (objectsType == v_company_structure.company)
                {
                    ppdnObjectGroups.Add(new PpdnObjectGroup(v_company_structure.company, objects));

                    // Takes a snapshot of the selection before objects is reassigned, because the
                    // lambda below captures the variable and would otherwise refer to the new
                    // query.
                    var oldObjects = objects.ToList();
                    objects = ctx.CRS_ref_field.Where(f => oldObjects.Contains(f.uidOwner.Value)).Select(t => t.dbid).Distinct();
                }
                else
                {
                    ppdnObjectGroups.Add(new PpdnObjectGroup(v_company_structure.Field, objects));
                }

                // Each object becomes its own field-level group. For example, a company selection
                // with 3 fields yields 4 groups: the company group plus 3 single-field groups.
                ppdnObjectGroups.AddRange(objects.Select(guid => new PpdnObjectGroup(v_company_structure.Field, new[] { guid }.AsQueryable())));

                var startOfYear = CrsWellsiteReportHelper.StartOfYear(startDateInclusive);
                var year = startOfYear.Year;

                // Counts only the sheets actually written, so skipped groups leave no gap in sheet
                // indices.
                var idx = 1;

                foreach (var ppdnObjectGroup in ppdnObjectGroups)
                {
                    var isTryed = TryPrepareData(ctx, startDateInclusive, ppdnObjectGroup.Objects, ppdnObjectGroup.ObjectType, startOfYear);
                    var worksheetTitle = GetWorksheetTitle(ctx);
                    if (!isTryed || string.IsNullOrEmpty(worksheetTitle))
                        continue;

                    if (idx > 1)
                    {
                        // Sheets after the first are produced with CopyExcelSheets(1) before
                        // GetWorksheet(idx) fetches them.
                        CopyExcelSheets(1);
                    }

                    dynamic worksheet = GetWorksheet(idx);

                    SetExcelValue(worksheet, "F5", year);
                    SetExcelValue(worksheet, "B3", worksheetTitle);
                    // The first sheet keeps the template's name, and each later sheet is named
                    // after the field of its single object.
                    if (idx > 1)
                    {
                        var fieldName = CRS_ReportHelper.GetFieldName(ctx, ppdnObjectGroup.Objects.First());
                        SetExcelSheetName(worksheet, fieldName);
                    }

                    FillWorksheet(startDateInclusive, worksheet, startOfYear);
                    // A red tab marks a sheet for which FillWorksheet left _hasValues false.
                    if (!_hasValues)
                    {
                        SetLastSheetTabColor(worksheet, "ff0000");
                    }
                    // Cleared so the next group starts without a carried-over flag.
                    _hasValues = false;
                    idx++;
                }

                TraceInformation("Report ППДН-7_ЗБС Builded");
                CrsHelper.WriteEntry(Log, "ППДН-7_ЗБС Построен");
                CrsHelper.FlushLog();
            }
            catch (Exception ex)
            {
                // Errors are logged and traced but not rethrown, so sheets written before the
                // failure remain in the workbook.
                CrsHelper.WriteEntry(Log, "ППДН-7_ЗБС ошибка:" + ex.Message);
                CrsHelper.FlushLog();
                TraceError(ex);
            }
            finally
            {
                // Runs on success and on error, leaving sheet 1 active.
                SetActiveSheet(1);
            }
        }
    }
}
