/*
 * Supports Excel report builders with chart edits, value formatting and tracing. Every chart
 * method forwards its arguments to Builder unchanged, so what it does, and in what order calls
 * must come, is decided there. The static helpers turn numbers and ranges into cell text. The
 * Trace methods format a message and send it, with any exception, to one NLog class logger through
 * CrsHelper. GetReportTemplate derives the template file name from the runtime type.
 */
using System;
using System.Drawing;
using System.Linq;
using Crs.Db;
using crs.Helpers;
using DocumentFormat.OpenXml.Drawing;
using LinqToDB;
using crs.model;
using crs.model.Reports;
using NLog;
using Color = System.Drawing.Color;
using FontStyle = System.Drawing.FontStyle;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using DataTable = System.Data.DataTable;

namespace crs.reports
{
    internal abstract partial class CrsExcelReportBuilderBase : ReportBuilderBase
    {
        /// <summary>
        /// Both loggers come from GetCurrentClassLogger in the same class, and the Trace methods
        /// here write only through Logger.
        /// </summary>
        protected static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        protected static readonly ILogger Log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Stored as delegates so a unit conversion can be passed where a Func&lt;double,
        /// TimeSpan&gt; is expected.
        /// </summary>
        protected static readonly Func<double, TimeSpan> TimeSpanFromSeconds = TimeSpan.FromSeconds;
        public static readonly Func<double, TimeSpan> TimeSpanFromDays = TimeSpan.FromDays;
        public static readonly Func<double, TimeSpan> TimeSpanFromHours = TimeSpan.FromHours;

        private static readonly object Locker = new object();

        #region Charts

        /// <summary>
        /// The worksheet is dynamic, so the matching Builder overload is chosen at runtime.
        /// </summary>
        public void SetChartYSeries(dynamic worksheet, int chartNum, string oldValue, string newValue)
        {
            Builder.SetChartYSeries(worksheet, chartNum, oldValue, newValue);
        }

        public void SetCharactersUnderline(dynamic worksheet, int col, int row, int charFrom, int count, bool underline = true)
        {
            Builder.SetCharactersUnderline(worksheet, col, row, charFrom, count, underline);
        }

        public void SetChartAxis(dynamic worksheet, int chartNum, string axisName, object minAxisValue, object maxAxisValue)
        {
            Builder.SetChartAxis(worksheet, chartNum, axisName, minAxisValue, maxAxisValue);
        }
        
        #endregion Charts

        #region Helpers
        /// <summary>
        /// Item1 is taken as the column letters and Item2 as the row, so ("B", 6) with offset 2
        /// gives "B8".
        /// </summary>
        protected static string GetExcelRange(Tuple<string, int> range, int offset)
        {
            return range.Item1 + (range.Item2 + offset).ToString();
        }

        /// <summary>
        /// Возвращает диаметр в мм
        /// </summary>
        /// <param name="diameter">исходный диаметр в метрах (напр.: 0.171, 0.127)</param>
        protected static double? GetDiameterAs_mm(double? diameter, int digits = -1)
        {
            // A null diameter stays null instead of becoming zero.
            if (!diameter.HasValue) return null;
            // Values under 1 are read as metres, so 0.171 becomes 171.
            if (diameter < 1) diameter *= 1000;
            while (diameter > 800) diameter /= 10;
            // With the default digits of -1 the value is not rounded. The loop above divides by 10
            // until the value is at most 800, so 1270 becomes 127.
            if (digits > -1)
            {
                return Math.Round(diameter.Value, digits, MidpointRounding.AwayFromZero);
            }
            return diameter;
        }

        /// <summary>
        /// Gives a range only when both bounds exist and differ. Min 1.5 and max 2.25 give
        /// "1.5-2.25" with the "0.##" format. Equal bounds, or only one bound, give that value
        /// through plain ToString.
        /// </summary>
        protected static string GetMinMaxValueAsStr(double? min, double? max, double? avg = null)
        {
            if (!min.HasValue && !max.HasValue)
            {
                return avg.ToString();
            }

            if (min != null && (max != null && !Nullable.Equals(min, max)))
            {
                return min.Value.ToString("0.##") + "-" + max.Value.ToString("0.##");
            }

            return (min ?? max ?? avg).ToString();
        }
        #endregion Helpers
        public void ChangeChartName(string chartName, string titleNewText, int? textSize = null, bool? bold = null, bool? italic = null,
            CrsExcelHelperBase.XMLUnderlines underline = CrsExcelHelperBase.XMLUnderlines.None)
        {
            Builder.ChangeChartName(chartName, titleNewText, textSize, bold, italic, underline);
        }

        public void SetChartFromTo(string chartName, CrsOpenXmlExcelHelper.FromToElement @from,
            CrsOpenXmlExcelHelper.FromToElement to)
        {
            Builder.SetChartFromTo(chartName, @from, to);
        }

        /// <summary>
        /// Добавляет еще одну строку(dataRange) данных в существующий pie3d chart(по имени chartName) 
        /// </summary>
        /// <param name="chartName">Имя графика</param>
        /// <param name="dataRange">Строка данных, напр: "B6:E6"</param>
        public void AddPie3DChartData(string chartName, string dataRange, string namesRange, int dataOnSheetNum = 0)
        {
            // Per the summary, dataRange adds one data row to the named pie chart; namesRange and
            // dataOnSheetNum are passed on to Builder as given.
            Builder.AddPie3DChartData(chartName, dataRange, namesRange, dataOnSheetNum);
        }

        public void DeleteChart(string chartName)
        {
            Builder.DeleteChart(chartName);
        }

        protected void TraceInternal(System.Diagnostics.TraceEventType traceEventType, string message,
            params object[] args)
        {
            // Formatting runs only when args are given, so a message with literal braces and no
            // args is logged as is.
            if (args != null && args.Any())
                message = String.Format(message, args);

            CrsHelper.WriteEntry(Logger, message);
        }

        protected void TraceInformation(string message, params object[] args)
        {
            TraceInternal(System.Diagnostics.TraceEventType.Information, message, args);
        }

        protected void TraceWarning(string message, params object[] args)
        {
            TraceInternal(System.Diagnostics.TraceEventType.Warning, message, args);
        }

        protected void TraceError(string message, params object[] args)
        {
            TraceInternal(System.Diagnostics.TraceEventType.Error, message, args);
        }

        /// <summary>
        /// The stack trace is passed separately from the exception object.
        /// </summary>
        protected void TraceError(Exception error)
        {
            CrsHelper.WriteException(Logger, error, error.StackTrace);
        }

        /// <summary>
        /// A type named Pipe_Report gives "Pipe Report.xls". Subclasses can override this to use
        /// another template.
        /// </summary>
        public virtual string GetReportTemplate()
        {
            return GetType().Name.Replace('_', ' ') + ".xls";
        }
    }
}
