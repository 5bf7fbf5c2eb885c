using crs.Api;
using crs.Helpers;
using CodeJam;
using Crs.Db;
using Crs.Db.Integration.Smb;
using crs.model.Reports;
using crs.model;
using OfficeOpenXml;
using OfficeOpenXml.Drawing;
using OfficeOpenXml.Drawing.Chart;
using OfficeOpenXml.Style;

using P = DocumentFormat.OpenXml.Drawing.Spreadsheet;

namespace crs.reports.FactReports
{
	partial class CrsEtalonReport: CrsReportBase
	{}
}
