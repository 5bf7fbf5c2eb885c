using System.Globalization;
using System.Linq;
using System.Security.Principal;
using crs.Api;
using crs.model.Reports;
using Crs.Db;

namespace crs.reports
{
	public static partial class CrsReportHelper
	{
		/// <summary>
		/// Имя отчета: название формы и период по ее шагу (MinRange, по умолчанию месяц); для
		/// форм с диапазоном (RangeSpan) - начало и конец периода.
		/// </summary>
		private static string CreateReportName(CrsContext ctx, IIdentity identity, ReportData report)
		{
			var info = CeresReports.FirstOrDefault(f => f.ReportId == report.ReportID);
			var cultureInfo = CultureInfo.GetCultureInfo("ru-RU");
			var minRange = info?.MinRange ?? CrsReportInfo.Range.Month.ToString();
			var name = (info?.Title ?? report.ReportID.ToString()) + " " + GetTimePeriodDisplayName(minRange, report.DateFrom, cultureInfo);
			if (info != null && info.RangeSpan)
				name += " - " + GetTimePeriodDisplayName(minRange, report.InclusiveDateTo, cultureInfo);
			// Расширение файла добавляется через Path.ChangeExtension, поэтому точек (сокращения
			// месяцев вида "янв.") в имени быть не должно.
			return name.Replace(".", "");
		}
	}
}
