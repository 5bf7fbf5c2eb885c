/*
 * Builds an Excel report from a workbook template: the constructor installs a factory for the
 * OpenXml helper, and GetReportTemplate names the template file. The three collection fields start
 * empty rather than null.
 */
using System;
using System.Collections.Generic;
using Crs.Db;
using crs.model.Reports;
using DrillProject.Data;
using DrillProject.Data.Setting;

namespace crs.reports.PlanReports
{
    [ReportGuid("{CE7019E2-BC91-431A-8B1A-A2EAFA32C849}")]
    internal sealed partial class ГрафикПрб : CrsExcelReportBuilderBase
    {
        private Dictionary<Guid, SettingGraphicParam>
            _settingGraphicParam = new Dictionary<Guid, SettingGraphicParam>();

        private List<SettingWorkColor> _settingsWorkColors = new List<SettingWorkColor>();
        private CRS_smb_well_penetration[] _factWorks = new CRS_smb_well_penetration[0];

        public ГрафикПрб()
        {
            // A factory rather than an instance, so each call to BuilderCtor creates a new helper.
            BuilderCtor = () => new CrsOpenXmlExcelHelper();
        }
        
        public override string GetReportTemplate()
        {
            return "График ПРБ.xlsx";
        }
    }
}
