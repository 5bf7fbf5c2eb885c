using System;
using crs.model.Reports;

namespace crs.reports
{
	internal abstract partial class CrsExcelReportBuilderBase
	{
		public const string XlsxMimeType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";

		/// <summary>
		/// Строит отчет в свой файл, а не в шаблон; его переопределяет отчет, который так строится
		/// (его DoBuildReport вызывает CreateReport).
		/// </summary>
		protected virtual file CreateReport(ReportParameters parameters)
		{
			throw new NotSupportedException(GetType().Name + ": отчет заполняет шаблон");
		}
	}
}
