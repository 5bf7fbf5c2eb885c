/*
 * Describes an Excel report by returning the name of its workbook template and, on construction,
 * assigning a factory that creates a CrsOpenXmlExcelHelper.
 */
using System;
using System.Collections.Generic;
using crs.model.Reports;
using DrillProject.Chart;
using DrillProject.Data;
using DrillProject.Data.Setting;
using PetroViser.Well.Path;

namespace crs.reports.PlanReports
{
    [ReportGuid("{15F159FF-D58E-4468-8FE8-8CB9337464E1}")]
    internal sealed partial class СравнениеГрафиковСтроительстваСкважин : CrsExcelReportBuilderBase
    {
        /// <summary>
        /// Starts empty and is keyed by Guid; readonly fixes only the reference, so entries can
        /// still be added.
        /// </summary>
        readonly Dictionary<Guid, SettingGraphicParam> _settingGraphicParam = new Dictionary<Guid, SettingGraphicParam>();
        readonly List<SettingWorkColor> _settingsWorkColors = new List<SettingWorkColor>();

        public СравнениеГрафиковСтроительстваСкважин()
        {
            // A lambda is stored rather than an instance, so each invocation yields a new helper.
            BuilderCtor = () => new CrsOpenXmlExcelHelper();
        }

        public override string GetReportTemplate()
        {
            // Returned as a bare file name with no directory.
            return "Сравнение графиков строительства скважин.xlsx";
        }

    }
}
