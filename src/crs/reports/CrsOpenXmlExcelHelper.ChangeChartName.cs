/*
 * Two workbook operations share the helper's current-sheet state in _sheet, which GetWorksheet
 * sets before any chart or sheet XML is read. ChangeChartName finds one chart on the current sheet
 * and rewrites its title as exactly one paragraph with one run, creating any missing title, text,
 * paragraph or run elements on the way. ReadConditionsFromPageToFile walks every sheet in workbook
 * order and exports its conditional formatting. For each sheet listed in its name-to-number map,
 * it writes a text file of C# SetConditionRule calls that rebuild those rules. For one of those
 * sheets it also writes the row 2 formulas as extra calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace crs.reports
{
    partial class CrsOpenXmlExcelHelper : CrsExcelHelperBase, IDisposable
    {
        public override void ChangeChartName(int chartNum, string titleNewText,
            int? textSize = null, bool? bold = null, bool? italic = null,
            XMLUnderlines underline = XMLUnderlines.None)
        {
            // With no current sheet, the first worksheet is loaded so that _sheet is set before
            // its drawings are read.
            if (_sheet == null) GetWorksheet(1);
            // A null title becomes a single space, so the run built below still gets a text
            // element.
            if (titleNewText == null) titleNewText = " ";
            // chartNum counts from 1 through the number of chart parts on the sheet; a larger
            // number, or a sheet without drawings, leaves the workbook untouched.
            if (_sheet.DrawingsPart != null && _sheet.DrawingsPart.ChartParts.Any() &&
                _sheet.DrawingsPart.ChartParts.Count() >= chartNum)
            {
                // Only the first chart element inside the chosen chart space is edited.
                var chart = _sheet.DrawingsPart.ChartParts.ElementAt(chartNum - 1).ChartSpace
                    .Descendants<DocumentFormat.OpenXml.Drawing.Charts.Chart>().FirstOrDefault();
                if (chart != null)
                {
                    var title = chart.Descendants<DocumentFormat.OpenXml.Drawing.Charts.Title>().FirstOrDefault();
                    // Setting AutoTitleDeleted to false keeps the title displayed, including one
                    // created just below.
                    chart.AutoTitleDeleted.Val = false;
                    if (title == null)
                    {
                        // The new title is prepended so that it is the chart's first child, the
                        // position the title takes in the chart markup.
                        title = chart.PrependChild(new DocumentFormat.OpenXml.Drawing.Charts.Title());
                    }

                    if (title.ChartText == null)
                    {
                        title.ChartText = new DocumentFormat.OpenXml.Drawing.Charts.ChartText();
                    }

                    if (title.ChartText.RichText == null)
                    {
                        // Rich text is created with empty body properties and list style, giving
                        // the text body its container elements before a paragraph is added.
                        title.ChartText.RichText = new DocumentFormat.OpenXml.Drawing.Charts.RichText
                        {
                            BodyProperties = new DocumentFormat.OpenXml.Drawing.BodyProperties(),
                            ListStyle = new DocumentFormat.OpenXml.Drawing.ListStyle()
                        };
                    }

                    // The query is lazy, so each Count and Last below sees the current children
                    // after the previous removal.
                    var paragraphs = title.ChartText.RichText.Descendants<DocumentFormat.OpenXml.Drawing.Paragraph>();
                    var firstP = paragraphs.FirstOrDefault();
                    // Paragraphs are removed from the end until one is left, so the first
                    // paragraph captured above survives and the title shows a single line.
                    while (paragraphs.Count() > 1)
                    {
                        paragraphs.Last().Remove();
                    }

                    if (firstP == null)
                    {
                        firstP = title.ChartText.RichText
                            .AppendChild(new DocumentFormat.OpenXml.Drawing.Paragraph());
                    }

                    var runs = firstP.Descendants<DocumentFormat.OpenXml.Drawing.Run>();
                    // As with paragraphs, trailing runs are dropped until only the first remains,
                    // so the title text sits in one run.
                    while (runs.Count() > 1)
                    {
                        runs.Last().Remove();
                    }

                    var firstRun = runs.FirstOrDefault();

                    if (firstRun == null)
                    {
                        // A new run takes the requested formatting directly; the underline enum is
                        // cast by its numeric value, so both enums must keep matching values.
                        firstRun = firstP.AppendChild(new DocumentFormat.OpenXml.Drawing.Run
                        {
                            RunProperties = new DocumentFormat.OpenXml.Drawing.RunProperties
                            {
                                Language = "ru-RU",
                                FontSize = textSize == null ? null : new DocumentFormat.OpenXml.Int32Value(textSize.Value * 100),
                                Bold = bold == null ? null : new DocumentFormat.OpenXml.BooleanValue(bold.Value),
                                Italic = italic == null ? null : new DocumentFormat.OpenXml.BooleanValue(italic.Value),
                                Underline = (DocumentFormat.OpenXml.Drawing.TextUnderlineValues) underline
                            },
                            Text = new DocumentFormat.OpenXml.Drawing.Text(titleNewText)
                        });
                    }

                    // The steps below apply only the arguments that were given, so an existing run
                    // keeps any formatting the caller did not specify.
                    if (firstRun.RunProperties == null)
                    {
                        firstRun.RunProperties = new DocumentFormat.OpenXml.Drawing.RunProperties();
                    }

                    if (textSize != null)
                    {
                        // Font size is stored in hundredths of a point, so textSize 14 becomes
                        // 1400.
                        firstRun.RunProperties.FontSize = new DocumentFormat.OpenXml.Int32Value(textSize.Value * 100);
                    }

                    if (bold != null)
                    {
                        firstRun.RunProperties.Bold = bold.Value;
                    }

                    if (italic != null)
                    {
                        firstRun.RunProperties.Italic = italic.Value;
                    }

                    // XMLUnderlines.None here means "leave the underline as it is" rather than
                    // removing it.
                    if (underline != XMLUnderlines.None)
                    {
                        firstRun.RunProperties.Underline = (DocumentFormat.OpenXml.Drawing.TextUnderlineValues) underline;
                    }

                    // The run's text element is replaced, so any previous title text is dropped.
                    firstRun.Text = new DocumentFormat.OpenXml.Drawing.Text(titleNewText);
                }
            }
        }

        void ReadConditionsFromPageToFile()
        {
            var sheets = _excel.WorkbookPart.Workbook.Sheets;
            // Maps the sheet names to be exported to the worksheet number written into the
            // generated GetWorksheet calls; sheets missing from the map are skipped even if they
            // have rules.
            var cnt = new Dictionary<string, int>()
            {
                { "Уделки ЗБС 9 типов", 1 },
                { "Уделки ЭБ 9 типов", 2 },
                { "Уделки 25 типов ЭБ", 3 },
                { "НЗС пр.лет", 6 },
                { "Текущий год", 7 },
                { "Полная ст-ть с уч.НЗС (Авто)", 8 },
                { "январь", 9 }
            };
            if (sheets != null)
            {
                // Each pass calls GetWorksheet with the 1-based position so that _sheet refers to
                // the sheet whose name is read from Sheets at index i.
                for (int i = 0; i < sheets.Count(); i++)
                {
                    GetWorksheet(i + 1);
                    var fmts = _sheet.Worksheet.Descendants<DocumentFormat.OpenXml.Spreadsheet.ConditionalFormatting>().ToArray();
                    // Differential formats are the stylesheet list that each rule's FormatId
                    // indexes into below.
                    var conFormatVal = _stylesheet.DifferentialFormats;
                    var sheetName = ((DocumentFormat.OpenXml.Spreadsheet.Sheet)sheets.ElementAt(i)).Name.Value;
                    if (fmts.Any() && cnt.ContainsKey(sheetName))
                    {
                        var path = @"c:\temp\ceres\test_reports\rulesCode\" + sheetName + ".txt";
                        // Opening and closing creates the file if it is missing; the StreamWriter
                        // then overwrites its contents.
                        File.OpenWrite(path).Close();
                        var out2 = new StreamWriter(path);
                        if (sheetName == "Полная ст-ть с уч.НЗС (Авто)")
                        {
                            // Only row 2 of this sheet is inspected for formulas to turn into
                            // separate rules.
                            var row = _sheet.Worksheet.Descendants<DocumentFormat.OpenXml.Spreadsheet.Row>().FirstOrDefault(r => r.RowIndex.Value == 2u);
                            if (row != null)
                            {
                                var cells = row.Descendants<DocumentFormat.OpenXml.Spreadsheet.Cell>().ToArray();
                                if (cells.Any())
                                {
                                    var path2 = @"c:\temp\ceres\test_reports\rulesCode\NewRules.txt";
                                    File.OpenWrite(path2).Close();
                                    var out3 = new StreamWriter(path2);
                                    var listofrefInNewRule = new List<string>();
                                    foreach (var cell in cells)
                                    {
                                        // Each formula cell in row 2 yields one ContainsText rule,
                                        // with the cell's formula as the text and a red
                                        // background.
                                        if (cell.CellFormula?.Text != null && ParseCell(cell.CellReference.Value, out var s, out var i2))
                                        {
                                            out3.WriteLine("builder.SetConditionRule(builder.GetWorksheet(8),");
                                            out3.WriteLine("new[]");
                                            out3.WriteLine("{");
                                            // The emitted range runs down the cell's column from
                                            // row 11 to wellsCount + 10: for column D it reads
                                            // $"D11: D{ wellsCount + 10}".
                                            out3.WriteLine("$\"" + s + "11: " + s + "{ wellsCount + 10}\"");
                                            out3.WriteLine("},");
                                            // Double quotes in the formula are escaped so that the
                                            // output is a valid C# string literal.
                                            out3.WriteLine("\"" + cell.CellFormula.Text.Replace("\"","\\\"") + "\",");
                                            out3.WriteLine("type: ConditionTypes.ContainsText,");
                                            out3.WriteLine("backGroundColor: Color.Red.ToArgb()");
                                            out3.WriteLine(");\n");
                                        }
                                        // Formula references on the cells are gathered and written
                                        // as one summary line after all rules.
                                        if (cell.CellFormula?.Reference != null)
                                        {
                                            listofrefInNewRule.Add(cell.CellFormula.Reference.Value);
                                        }
                                    }

                                    if (listofrefInNewRule.Any())
                                    {
                                        out3.WriteLine("FormulasWithRefs:" + string.Join(", ", listofrefInNewRule.ToArray()));
                                    }
                                    out3.Close();
                                }
                            }
                        }


                        foreach (var fmt in fmts)
                        {
                            var currentArray = new List<string>();
                            // Each conditional formatting block starts a call on the mapped
                            // worksheet: a sheet mapped to 6 opens with builder.GetWorksheet(6)
                            // and an array brace.
                            var str1 = $"builder.SetConditionRule(builder.GetWorksheet({cnt[sheetName]}),\n" + "new[]\n{";
                            if (fmt.SequenceOfReferences != null && fmt.SequenceOfReferences.Items.Any())
                            {
                                var str3 = string.Join(",\n", fmt.SequenceOfReferences.Items.Select(f =>
                                {
                                    var temp = "\"" + f.Value + "\"";
                                    // Outside the first three mapped sheets, rows 500 and 501
                                    // become interpolation holes, so the ranges follow the well
                                    // count. For example, "A500:C501" becomes $"A{wellsCount +
                                    // 10}:C{wellsCount + 11}".
                                    if (sheetName != "Уделки ЗБС 9 типов" && sheetName != "Уделки ЭБ 9 типов" && sheetName != "Уделки 25 типов ЭБ")
                                    {
                                        if (temp.Contains("500") || temp.Contains("501"))
                                        {
                                            temp = "$" + temp.Replace("500", "{wellsCount + 10}").Replace("501", "{wellsCount + 11}");
                                        }
                                    }
                                    return temp.Trim(' ');
                                })) + "}";
                                if (sheetName != "Уделки ЗБС 9 типов" && sheetName != "Уделки ЭБ 9 типов" && sheetName != "Уделки 25 типов ЭБ")
                                {
                                    if (str3.Contains("500") || str3.Contains("501"))
                                    {
                                        str3 = "$" + str3.Replace("500", "{wellsCount + 10}").Replace("501", "{wellsCount + 11}");
                                    }
                                }
                                currentArray.Add(str3);
                                // Each rule adds its arguments in a fixed order: formula, then
                                // type, pattern, background and text color.
                                var cfrules = fmt.Descendants<DocumentFormat.OpenXml.Spreadsheet.ConditionalFormattingRule>();
                                if (cfrules.Any())
                                {
                                    foreach (var cfrule in cfrules)
                                    {
                                        var frm = cfrule.Descendants<DocumentFormat.OpenXml.Spreadsheet.Formula>().FirstOrDefault();
                                        if (frm != null)
                                        {
                                            // Quotes in the rule formula are escaped, and the 500
                                            // and 501 rows are rewritten to depend on wellsCount,
                                            // as for the ranges.
                                            var str4 = frm.Text.Replace("\"", "\\\"");
                                            if (sheetName != "Уделки ЗБС 9 типов" && sheetName != "Уделки ЭБ 9 типов" && sheetName != "Уделки 25 типов ЭБ")
                                            {
                                                if (str4.Contains("500") || str4.Contains("501"))
                                                {
                                                    str4 = "$" + str4.Replace("500", "{wellsCount + 10}").Replace("501", "{wellsCount + 11}");
                                                }
                                            }

                                            currentArray.Add($"\"{str4}\"");
                                        }
                                        else
                                        {
                                            // A rule without a formula still adds an entry, which
                                            // joins as an empty argument between commas.
                                            currentArray.Add("");
                                        }

                                        // Expression rules add no type argument; any other rule
                                        // type is written by its enum name after ConditionTypes.
                                        if (cfrule.Type.Value != DocumentFormat.OpenXml.Spreadsheet.ConditionalFormatValues.Expression)
                                        {
                                            currentArray.Add("type: ConditionTypes." + cfrule.Type.Value);
                                        }

                                        if (cfrule.FormatId != null)
                                        {
                                            // FormatId is a zero-based index into the differential
                                            // formats, and only the first fill in that format is
                                            // read.
                                            var format = conFormatVal.ElementAt((int)cfrule.FormatId.Value).Descendants<DocumentFormat.OpenXml.Spreadsheet.Fill>().FirstOrDefault();
                                            if (format?.PatternFill != null)
                                            {
                                                if (format.PatternFill.PatternType != null)
                                                {
                                                    currentArray.Add("patternType: " + format.PatternFill.PatternType.Value);
                                                }

                                                if (format.PatternFill.BackgroundColor?.Rgb != null)
                                                {
                                                    // The stored hex color is prefixed with '#' and
                                                    // parsed, and only R, G and B are emitted, so any
                                                    // alpha in the value is not written out.
                                                    var clr = System.Drawing.ColorTranslator.FromHtml("#" + format.PatternFill.BackgroundColor.Rgb.Value);
                                                    currentArray.Add($"backGroundColor:Color.FromArgb({clr.R}, {clr.G}, {clr.B}).ToArgb()");
                                                }

                                                if (format.PatternFill.ForegroundColor?.Rgb != null)
                                                {
                                                    var clr = System.Drawing.ColorTranslator.FromHtml("#" + format.PatternFill.ForegroundColor.Rgb.Value);
                                                    // The pattern fill's foreground color is emitted as
                                                    // the textColor argument.
                                                    currentArray.Add($"textColor:Color.FromArgb({clr.R}, {clr.G}, {clr.B}).ToArgb()");
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            out2.WriteLine(str1);
                            // All arguments are joined with commas and line breaks, and the call
                            // is closed, giving one complete SetConditionRule statement per block.
                            out2.WriteLine(string.Join(",\n", currentArray.ToArray()) + ");\n");
                        }
                        out2.Close();
                    }
                }
            }
        }
    }
}
