/*
 * Adds a workbook-level defined name that points at a rectangular cell block on one sheet of the
 * builder's spreadsheet. The reference is absolute and has the form 'SheetName'!$col$row:$col$row,
 * built from 1-based sheet, column and row numbers.
 */
using System;
using System.Linq;

using System.Windows.Forms;
using CodeJam.Strings;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml.Drawing;
using DocumentFormat.OpenXml.Office;
using DocumentFormat.OpenXml.Presentation;
using DocumentFormat.OpenXml.Bibliography;
using DocumentFormat.OpenXml.ExtendedProperties;
using DocumentFormat.OpenXml.CustomXmlSchemaReferences;
using DocumentFormat.OpenXml.CustomProperties;

namespace crs.reports.FactReports
{
    partial class ReportФактЭбЗбсBuilder
    {
        private void AddNamedRange(dynamic builder, int numOfSheet, string nameOfNewDefRange, int colFrom, int rowFrom, int colTo, int rowTo)
        {
            // A non-positive index, a reversed bound or an empty name leaves the workbook
            // unchanged.
            if (colFrom > 0 && colTo >= colFrom && rowFrom > 0 && rowTo >= rowFrom && numOfSheet > 0 && !nameOfNewDefRange.IsNullOrEmpty())
            {
                Sheet[] sheets = ((SpreadsheetDocument)builder.Workbook).WorkbookPart.Workbook.Sheets.Descendants<Sheet>().ToArray<Sheet>();

                string nameOfSheet_FullName = String.Empty;
                // numOfSheet is 1-based, so sheet 2 reads element 1, and a number past the last
                // sheet returns without adding anything.
                if (sheets.Any() && sheets.Count() >= numOfSheet) nameOfSheet_FullName = @"'" + (string)sheets.ElementAt(numOfSheet - 1).Name + @"'!";
                else return;

                DefinedNames definedNames = (DefinedNames)((SpreadsheetDocument)builder.Workbook).WorkbookPart.Workbook.DefinedNames;
                // A workbook that has no DefinedNames element gets one first, and it is read back
                // so the append lands on the attached instance.
                if (definedNames == null)
                {
                    ((SpreadsheetDocument)builder.Workbook).WorkbookPart.Workbook.DefinedNames = new DefinedNames();
                    definedNames = (DefinedNames)((SpreadsheetDocument)builder.Workbook).WorkbookPart.Workbook.DefinedNames;
                }
                // The name is not checked against existing entries, so adding the same name twice
                // appends a second entry.
                definedNames.Append(
                    new DefinedName() { Name = nameOfNewDefRange, Text = $@"{nameOfSheet_FullName}${Help.GetColumnByNumber(colFrom)}${rowFrom}:${Help.GetColumnByNumber(colTo)}${rowTo}" }
                    );
            }
        }
    }
}
