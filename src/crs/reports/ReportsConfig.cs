/*
 * Lists the report ids allowed in this module, each taken from CrsReportHelper.
 */
using System;

namespace crs.reports
{
	public static class ReportsConfig
	{
		#region Fields

		/// <summary>
		/// The expression body builds a new array on every read, so a caller that changes its copy
		/// does not alter the list seen by other callers.
		/// </summary>
		public static Guid[] AllowedReports =>new[]
		{
			CrsReportHelper.ЭталонныйОтчет,
			CrsReportHelper.БалансПвНпвПоПодрядчикам,
			CrsReportHelper.СтатьиЗатратЦерера,
			CrsReportHelper.SapRawData,
			CrsReportHelper.ЕрофеевЦерера,
			CrsReportHelper.RefactОперативнаяИнформацияПоБурениюПроходка,
			CrsReportHelper.RefactОтчетПоСтроительствуСкважинЗбсИУглублениям,
			CrsReportHelper.RefactФормаЕжемесячнойОтчетности,
			CrsReportHelper.RefactТэп,
			CrsReportHelper.RefactПпдн7Бур,
			CrsReportHelper.RefactПпдн7Збс,
			CrsReportHelper.RefactФактЭбЗбсНовый,
			CrsReportHelper.RefactФактЭбЗбсГод,
			CrsReportHelper.RefactБэр1,
			CrsReportHelper.RefactБэр2,
			CrsReportHelper.RefactБэр4,
			CrsReportHelper.ИтогиКапВложений,
			CrsReportHelper.ШтрафыПретензии,
			CrsReportHelper.ДинамикаНачислений,
			CrsReportHelper.RefactНпз,
			CrsReportHelper.КПЭ_По_Бурению_И_ЗБС,
			CrsReportHelper.RefactДбиВр,
			CrsReportHelper.РейтингДоПоБурению,
			CrsReportHelper.OperativeReportGuid,
		};

		#endregion
	}
}
