using System;
using System.Configuration;
using System.IO;
using System.Security.Principal;

namespace crs.model.Reports
{
	/// <summary>Построитель отчета: по аргументам запроса строит тело отчета.</summary>
	public abstract class ReportBuilderBase
	{
		/// <summary>Пользователь, для которого строится отчет.</summary>
		public IIdentity Identity { get; set; }

		public abstract ReportInfo BuildReport(ReportBuilderArg args);

		/// <summary>Папка шаблонов из настройки TemplateFolder; относительный путь берется от папки программы.</summary>
		public static string TemplateFolder =>
			Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["TemplateFolder"] ?? "templates");
	}
}
