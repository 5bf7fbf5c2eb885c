using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Crs.Db;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System.Linq;
using Xunit;

namespace System.Runtime.CompilerServices
{
	/// <summary>The attribute of C# module initializers, which net48 does not declare.</summary>
	sealed class ModuleInitializerAttribute : Attribute
	{
	}
}

namespace crs.Tests
{
	/// <summary>The tests run in the culture crs.exe sets, whatever the test host's.</summary>
	static class Culture
	{
		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void RuRu() =>
			System.Threading.Thread.CurrentThread.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = CultureInfo.GetCultureInfo("ru-RU");
	}

	/// <summary>Tests that touch the PostgreSQL databases run one at a time.</summary>
	[CollectionDefinition("db", DisableParallelization = true)]
	public class DbCollection
	{
	}

	public static class Xlsx
	{
		/// <summary>Cell texts of a saved workbook's sheet, by reference (A1, B3, ...).</summary>
		public static Dictionary<string, string> Cells(byte[] body, int sheetIndex, out string sheetName)
		{
			using (var doc = SpreadsheetDocument.Open(new MemoryStream(body), false))
			{
				var wb = doc.WorkbookPart;
				var sheet = wb.Workbook.Sheets.Elements<Sheet>().ElementAt(sheetIndex - 1);
				sheetName = sheet.Name;
				var strings = wb.SharedStringTablePart?.SharedStringTable.Elements<SharedStringItem>().Select(f => f.InnerText).ToArray();
				return ((WorksheetPart)wb.GetPartById(sheet.Id)).Worksheet.Descendants<Cell>()
					.ToDictionary(c => c.CellReference.Value, c =>
						c.DataType?.Value == CellValues.SharedString ? strings[int.Parse(c.CellValue.Text)]
						: c.DataType?.Value == CellValues.InlineString ? c.InnerText
						: c.CellValue?.Text);
			}
		}

		/// <summary>Formulas of a saved workbook's sheet, by reference.</summary>
		public static Dictionary<string, string> Formulas(byte[] body, string sheetName) => Read(body, sheetName, w =>
			w.Descendants<Cell>().Where(c => c.CellFormula != null).ToDictionary(c => c.CellReference.Value, c => c.CellFormula.Text));

		/// <summary>Merged ranges of a saved workbook's sheet.</summary>
		public static string[] Merges(byte[] body, string sheetName) => Read(body, sheetName, w =>
			w.Descendants<MergeCell>().Select(f => f.Reference.Value).ToArray());

		static T Read<T>(byte[] body, string sheetName, Func<Worksheet, T> read)
		{
			using (var doc = SpreadsheetDocument.Open(new MemoryStream(body), false))
				return read(((WorksheetPart)doc.WorkbookPart.GetPartById(doc.WorkbookPart.Workbook.Sheets.Elements<Sheet>().Single(f => f.Name == sheetName).Id)).Worksheet);
		}
	}

	public static class Xls
	{
		/// <summary>
		/// Every sheet of a saved .xls/.xlsx workbook (NPOI), in order: its cell texts by reference, numbers
		/// (dates too, as OLE dates) written invariantly.
		/// </summary>
		public static Dictionary<string, Dictionary<string, string>> Sheets(byte[] body)
		{
			var wb = NPOI.SS.UserModel.WorkbookFactory.Create(new MemoryStream(body));
			return Enumerable.Range(0, wb.NumberOfSheets).Select(wb.GetSheetAt).ToDictionary(s => s.SheetName, s =>
				s.Cast<NPOI.SS.UserModel.IRow>().SelectMany(r => r.Cells).ToDictionary(c => c.Address.ToString(), c =>
					c.CellType == NPOI.SS.UserModel.CellType.Numeric ? c.NumericCellValue.ToString(CultureInfo.InvariantCulture) : c.StringCellValue));
		}
	}
}
