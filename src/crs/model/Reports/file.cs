using OfficeOpenXml;

namespace crs.model.Reports
{
	/// <summary>Файл, который строит отчет (CreateReport): тип содержимого, имя и книга EPPlus.</summary>
	public class file
	{
		public file(string mimeType, string name)
		{
			MimeType = mimeType;
			Name = name;
		}

		public string MimeType { get; }
		public string Name { get; }
		public ExcelPackage Package { get; } = new ExcelPackage();

		public ExcelWorksheet AddWorksheet(string name)
		{
			return Package.Workbook.Worksheets.Add(name);
		}
	}
}
