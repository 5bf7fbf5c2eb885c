/*
 * Report builder tagged with a fixed report GUID that fills the .xlsx template named below, gets
 * its workbook helper from a factory, and keeps graphic parameters keyed by GUID plus a list of
 * work colours, both starting empty.
 */
using System;
using System.Collections.Generic;
using DocumentFormat.OpenXml.Drawing.Charts;
using DocumentFormat.OpenXml.Office2013.Word;
using DocumentFormat.OpenXml.Spreadsheet;
using DrillProject.Data;
using DrillProject.Data.Setting;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.SS.Util;
using crs.model.Reports;
using IFont = NPOI.SS.UserModel.IFont;
using LinqToDB;
using LinqToDB.DataProvider;

namespace crs.reports.PlanReports
{
	[ReportGuid("0E3340BD-B794-4824-9588-AF747319D3F9")]
	internal sealed partial class ГрафСтрваСкважинЭб : CrsExcelReportBuilderBase
	{
		private Dictionary<Guid, SettingGraphicParam> _settingGraphicParam = new Dictionary<Guid, SettingGraphicParam>();
		private List<SettingWorkColor> _settingsWorkColors = new List<SettingWorkColor>();

		public ГрафСтрваСкважинЭб()
		{
			// BuilderCtor holds a factory, not an instance, so each call creates a new helper.
			BuilderCtor = () => new CrsOpenXmlExcelHelper();
		}
		public override string GetReportTemplate() => "График строительства скважин ЭБ.xlsx";
	}
}
