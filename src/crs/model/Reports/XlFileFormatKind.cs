namespace crs.model.Reports
{
	/// <summary>Формат сохраняемой книги.</summary>
	public enum XlFileFormatKind
	{
		xlOpenXMLWorkbook = 51
	}
}
