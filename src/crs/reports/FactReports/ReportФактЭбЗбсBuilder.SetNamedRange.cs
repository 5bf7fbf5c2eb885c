/*
 * Adds a dropdown list validation to a cell range on one sheet of the builder's workbook, but only
 * when the named range it draws its choices from already exists in the workbook. The builder is
 * reached through dynamic calls for its Workbook and for GetWorksheet.
 */
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace crs.reports.FactReports
{
	internal partial class ReportФактЭбЗбсBuilder
	{
		private void SetNamedRange(object builder, string nameOfDefinedRange, int sheetNumToSet,
			string rangeOnSheetToValidate)
		{
			// DefinedNames is null when the workbook has no names, so the next check tests for
			// null before searching.
			var definedNames = (DefinedNames)((dynamic)builder).Workbook.WorkbookPart.Workbook.DefinedNames;
			// If no name matches, the sheet is left unchanged.
			if ((definedNames != null) && definedNames.Where(f => (string)((DefinedName)f).Name == nameOfDefinedRange).ToList().Any())
			{
				// Formula1 holds the name, so the list shows that range's cells, while
				// SequenceOfReferences holds the cells that get the dropdown, such as "C2:C50".
				var dataValidation = new DataValidation
				{
					Formula1 = new Formula1(nameOfDefinedRange),
					Type = DataValidationValues.List,
					ShowInputMessage = true,
					ShowErrorMessage = true,
					SequenceOfReferences = new ListValue<StringValue> { InnerText = rangeOnSheetToValidate }
				};
				var workbookPart = ((SpreadsheetDocument)((dynamic)builder).Workbook).WorkbookPart;
				var worksheetPart = (WorksheetPart)workbookPart.GetPartById(((dynamic)builder).GetWorksheet(sheetNumToSet).Id);
				// Margins and page setup are taken out and inserted again after the validations,
				// so they stay behind the DataValidations element, as the worksheet schema orders
				// them.
				var pageMargins = worksheetPart.Worksheet.GetFirstChild<PageMargins>();
				pageMargins?.Remove();
				var pageSetup = worksheetPart.Worksheet.GetFirstChild<PageSetup>();
				pageSetup?.Remove();
				// The DataValidations container is created only on the first call for a sheet, and
				// later calls add their rules to it.
				if (!worksheetPart.Worksheet.Descendants<DataValidations>().Any())
				{
					worksheetPart.Worksheet.AddChild(new DataValidations { Count = 1 });
				}
				worksheetPart.Worksheet.Descendants<DataValidations>().First().Append(dataValidation);
				// Margins go back before page setup, keeping their original order.
				if (pageMargins != null)
					worksheetPart.Worksheet.AddChild(pageMargins);
				if (pageSetup != null)
					worksheetPart.Worksheet.AddChild(pageSetup);
			}
		}
	}
}
