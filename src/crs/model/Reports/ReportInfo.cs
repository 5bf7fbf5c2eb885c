namespace crs.model.Reports
{
	/// <summary>Построенный отчет: тело и расширение файла.</summary>
	public class ReportInfo
	{
		public string Format { get; set; }
		public byte[] Body { get; set; }
	}
}
