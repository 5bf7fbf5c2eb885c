/*
 * Gives this partial Excel report builder two static NLog loggers named after the class, plus a
 * constructor that does nothing itself.
 */
using crs.Api;
using crs.model;
using crs.model.Reports;
using NLog;
using OfficeOpenXml;
using System.ComponentModel.DataAnnotations;

namespace crs.reports.FactReports
{
    sealed partial class RefactБурениеТэпЭб : CrsExcelReportBuilderBase
    {
        /// <summary>
        /// Static, so all instances share one logger.
        /// </summary>
        private static readonly ILogger Logger = NLog.LogManager.GetCurrentClassLogger();

        public RefactБурениеТэпЭб()
        {
        }

        private static readonly ILogger Log = LogManager.GetCurrentClassLogger();
    }
}
