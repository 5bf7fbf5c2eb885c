/*
 * Renames a worksheet in an Open XML spreadsheet package and rewrites chart and defined-name
 * formulas that pointed at its old name. The new name is built from the given parts, cleaned, cut
 * to MaxSheetNameLen, and given a numbered suffix if another sheet already holds it. The sheet is
 * found by the Id read dynamically from the passed worksheet object, and that Id also locates its
 * WorksheetPart. The old name is read before the rename because every formula match compares
 * against it.
 */
using System;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace crs.reports
{
	internal partial class CrsOpenXmlExcelHelper : CrsExcelHelperBase, IDisposable
	{
		#region Overrides of CrsExcelHelperBase

		public override void SetExcelSheetName(object worksheet, params string[] names)
		{
			// Parts are joined with dashes before cleaning, so "Sales" and "North" become
			// "Sales-North".
			var sheetName = RemoveInvalidChars(string.Join("-", names));
			 
			if (sheetName.Length > MaxSheetNameLen)
			{
				sheetName = sheetName.Substring(0, MaxSheetNameLen);
			}
			var sheets = _excel.WorkbookPart.Workbook.Sheets.Descendants<Sheet>();
			var sheet = sheets.FirstOrDefault(f => f.Id == ((dynamic) worksheet).Id);
			// Suffixing starts only when a different sheet has the name; if "Data" is taken,
			// "Data_1", "Data_2" and so on are tried until one is free.
			if (sheets.Where(f => f != sheet && f.Name == sheetName).Any())
			{
				var i = 1;
				var baseName = sheetName;
				while (sheets.Where(f => f.Name == sheetName).Any())
				{
					var s = $"_{i++}";
					// Each pass appends the suffix to the original name, cutting that name only
					// as far as needed to stay within 31 characters.
					sheetName = baseName.Substring(0, Math.Min(baseName.Length, MaxSheetNameLen - s.Length)) + s;
				}
			}
			
			var foundSheet = sheets.FirstOrDefault(f => f.Id == sheet.Id);
			var oldSheetName = foundSheet.Name;
			if (foundSheet != null)
			{
				foundSheet.Name = sheetName;
			}
			var worksheetPart = (WorksheetPart) _excel.WorkbookPart.GetPartById(sheet.Id);
			if (worksheetPart.DrawingsPart != null)
			{
				var chartparts = worksheetPart.DrawingsPart.ChartParts;
				if (chartparts.Any())
				{
					foreach (var chartpart in chartparts)
					{
						// The text before "!" with quotes trimmed is the sheet name, so 'Old
						// Name'!$A$1 matches "Old Name".
						var stringRefs = chartpart.ChartSpace
							.Descendants<DocumentFormat.OpenXml.Drawing.Charts.StringReference>().Where(f =>
								f.Formula != null && f.Formula.Text.Substring(0, f.Formula.Text.IndexOf("!"))
									.Trim('\'') == oldSheetName).ToArray();
						var numref = chartpart.ChartSpace.Descendants<DocumentFormat.OpenXml.Drawing.Charts.NumberReference>().Where(f =>
							f.Formula != null && f.Formula.Text.Substring(0, f.Formula.Text.IndexOf("!"))
								.Trim('\'') == oldSheetName).ToArray();
						foreach (var stringRef in stringRefs)
						{
							// The cell range after "!" is kept, giving 'New'!$A$1.
							stringRef.Formula.Text = $"'{sheetName}'" + stringRef.Formula.Text.Substring(stringRef.Formula.Text.IndexOf("!"));
						}
						foreach (var num in numref)
						{
							num.Formula.Text = $"'{sheetName}'" + num.Formula.Text.Substring(num.Formula.Text.IndexOf("!"));
						}
					}
				}
			}
			var definedNames = _excel.WorkbookPart.Workbook.DefinedNames;
			if (definedNames != null)
			{
				foreach (var definedName in definedNames)
				{
					// Only DefinedName children are rewritten; any other element type is skipped.
					if (definedName is DefinedName)
					{
						var name = (DefinedName) definedName;
						if (name.Text.IndexOf("!") > 0 && name.Text.Substring(0, name.Text.IndexOf("!")).Trim('\'') == oldSheetName)
						{
							// The sheet part before "!" is replaced by the new name wrapped
							// in quotes so names with spaces or dashes stay valid.
							name.Text = $"'{sheetName}'" + name.Text.Substring(name.Text.IndexOf("!"));
						}
					}
				}
			}
		}

		#endregion
	}
}
