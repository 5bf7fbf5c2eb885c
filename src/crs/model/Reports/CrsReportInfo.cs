/*
 * Describes one report form in the report list: its id, title, whether it is hidden, who may open
 * it, the period and object choices offered, and the file extension produced.
 */
using System;

namespace crs.model.Reports
{
	/// <summary>Описание формы отчета для списка отчетов.</summary>
	public class CrsReportInfo
	{
		public enum Range
		{
			Day,
			Month,
			Year,
		}

		public Guid ReportId { get; set; }
		public string Title { get; set; }
		public bool Hidden { get; set; }
		/// <summary>Роли или пользователи, которым доступен отчет; null - всем.</summary>
		public string[] AllowedRolesOrUsers { get; set; }
		public bool RangeSpan { get; set; }
		public string MinRange { get; set; }
		public bool CanSelectCurrentMonth { get; set; }
		public bool CanSelectFields { get; set; }
		public bool CanSelectClusters { get; set; }
		public bool CanSelectCompanies { get; set; }
		public bool CanSelectWells { get; set; }
		public string FileExtension { get; set; }
	}
}
