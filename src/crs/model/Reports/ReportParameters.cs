using System;

namespace crs.model.Reports
{
	/// <summary>Параметры отчета, который строит свой файл (CreateReport): отчетные сутки.</summary>
	public class ReportParameters
	{
		public DateTime date;
	}
}
