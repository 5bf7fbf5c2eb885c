/*
 * Fills the report workbook for one set of wells. It writes the locality list and named ranges,
 * loads three yearly data tables into worksheets 6, 7 and 8, and either expands worksheet 9 into
 * one sheet per month or drops it. It then paints fixed column and row bands, turns the listed
 * wells red and draws borders. Every range is sized from the well count: data starts at row 11,
 * and one extra row follows the last well. When there are no wells, worksheet 9 is removed, the
 * allotment month prototypes are cleaned up, and nothing else is written.
 */
using DocumentFormat.OpenXml.Packaging;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace crs.reports.FactReports
{
    partial class ReportФактЭбЗбсBuilder
    {
        /// <summary>
        /// withoutMonthes chooses between deleting worksheet 9 and building month sheets from it;
        /// the date argument is used only for the text in cell P2 of worksheet 7.
        /// </summary>
        void SetDataAndColors(CrsExcelHelperBase builder, BenchData bench, bool withoutMonthes, DateTime data)
        {

            // The well count sets the height of every range below; bench.WellsCount is read again
            // further down and gives the same figure.
            var rowCount = bench.WellsCount;

            // Locality names are laid out as an n-by-1 object grid, one name per row in a single
            // column; with 3 localities zbs is 3x1 and zbs.Length is 3.
            var zbs = new object[bench.GetLocalitiesCurY().Length, 1];

            for (int i = 0; i < bench.GetLocalitiesCurY().Length; i++)
            {
                zbs[i, 0] = bench.GetLocalitiesCurY()[i];
            }

            // Fixed column numbers are turned into column letters; endColumn1 to endColumn4 are
            // the last columns used for worksheets 6, 7, 8 and 9 in the data writes, red fonts and
            // borders.
            var endColumn1 = CrsExcelHelperBase.GetColumnByNumber(563);
            var endColumn2 = CrsExcelHelperBase.GetColumnByNumber(704);
            var endColumn3 = CrsExcelHelperBase.GetColumnByNumber(666);
            var endColumn4 = CrsExcelHelperBase.GetColumnByNumber(564);

            // With no wells, the method returns before any range is built whose end row would sit
            // above its start row (for 0 wells the end row would be 10, start row 11). Worksheet 9
            // is removed and the month prototypes in the allotments are cleaned up instead.
            if (rowCount <= 0)
            {
                builder.RemoveExcelSheets(new[] { 9 });
                RemovePrototypeMonthsInAllotments(builder);
                return;
            }

            // Wells start at row 11, so 5 wells end at row 15; the row after it (16) is a trailing
            // line that gets its own outline further down.
            var tableEndRow = 11 + rowCount - 1;
            // This is a template with placeholders for the first and last column letters; for 5
            // wells, string.Format(range, "A", "J") gives "A11:J15".
            var range = "{0}11:{1}" + tableEndRow.ToString();

            // Conditional formats are set before any data is written, sized by the well count and
            // the month flag.
            SetConditionFormats(builder, rowCount, withoutMonthes);

            // Localities go to worksheet 5 from row 38 down, so 3 names fill A38:A40.
            builder.SetExcelFormulaValues(builder.GetWorksheet(5), $"A38:A{(38 + bench.GetLocalitiesCurY().Length - 1)}", zbs);
            // The Localities name is defined on worksheet 5 over the same 38-to-(38 + n - 1) span
            // that was just filled, so it grows with the locality count.
            AddNamedRange(builder, 5, "Localities", 1, 38, 1, 38 + bench.GetLocalitiesCurY().Length - 1);

            // This is the same row span as range, rebuilt from bench.WellsCount; each call below
            // pairs a name with one or more columns of the well rows on worksheet 7, for example
            // "B11:B15" for 5 wells.
            var formulaRange = "{0}11:{1}" + (11 + bench.WellsCount - 1);
            SetNamedRange(builder, "Localities", 7, string.Format(formulaRange, "B", "B"));
            SetNamedRange(builder, "Autonomy", 7, string.Format(formulaRange, "E", "E"));
            SetNamedRange(builder, "Autonomy", 7, string.Format(formulaRange, "F", "F"));
            SetNamedRange(builder, "WellType", 7, string.Format(formulaRange, "G", "G"));
            SetNamedRange(builder, "WellFunc", 7, string.Format(formulaRange, "H", "H"));
            SetNamedRange(builder, "ColumnCount", 7, string.Format(formulaRange, "I", "I"));
            SetNamedRange(builder, "PilotBore", 7, string.Format(formulaRange, "J", "J"));
            SetNamedRange(builder, "CountPilotBore", 7, string.Format(formulaRange, "K", "K"));
            SetNamedRange(builder, "MnogoZab", 7, string.Format(formulaRange, "L", "L"));
            SetNamedRange(builder, "ProductBoresCount", 7, string.Format(formulaRange, "M", "M"));
            SetNamedRange(builder, "Grp", 7, string.Format(formulaRange, "N", "N"));
            SetNamedRange(builder, "GrpCount", 7, string.Format(formulaRange, "O", "O"));
            SetNamedRange(builder, "GrpType", 7, string.Format(formulaRange, "P", "P"));

            // From here the names cover later columns of worksheet 7; MudType and Nnb each span
            // several columns (DU:DZ and EB:EF) rather than one.
            SetNamedRange(builder, "MudPumpType", 7, string.Format(formulaRange, "DO", "DO"));
            // MudContractor, and NnbContractor further down, are defined on worksheet 5 just
            // before SetNamedRange refers to them on worksheet 7.
            AddNamedRange(builder, 5, "MudContractor", 320, 7, 339, 7);
            SetNamedRange(builder, "MudContractor", 7, string.Format(formulaRange, "DT", "DT"));
            SetNamedRange(builder, "MudType", 7, string.Format(formulaRange, "DU", "DZ"));
            AddNamedRange(builder, 5, "NnbContractor", 236, 7, 255, 7);
            SetNamedRange(builder, "NnbContractor", 7, string.Format(formulaRange, "EA", "EA"));
            SetNamedRange(builder, "Nnb", 7, string.Format(formulaRange, "EB", "EF"));
            SetNamedRange(builder, "Perforation", 7, string.Format(formulaRange, "EU", "EU"));

            // ContractorEbZbs is given the same coordinates on worksheet 5 as MudContractor.
            AddNamedRange(builder, 5, "ContractorEbZbs", 320, 7, 339, 7);

            // Each yearly table is written from A11 through its own end column down to row 11 +
            // rowCount, which is tableEndRow + 1. The block therefore covers the well rows plus
            // the trailing row.
            builder.SetExcelFormulaValues(builder.GetWorksheet(6), $"A11:{endColumn1}{(11 + rowCount)}", bench.GetDataNzsLastYear());
            builder.SetExcelFormulaValues(builder.GetWorksheet(7), $"A11:{endColumn2}{(11 + rowCount)}", bench.GetDataCurrentYear());
            builder.SetExcelFormulaValues(builder.GetWorksheet(8), $"A11:{endColumn3}{(11 + rowCount)}", bench.GetDataFullNzs());

            // When months are left out, worksheet 9 is removed straight from the OpenXML package,
            // and only when the helper is CrsOpenXmlExcelHelper; with months, it is formatted and
            // then either copied per month or removed.
            if (withoutMonthes)
            {
                if (builder is CrsOpenXmlExcelHelper)
                {
                    // The code checks that the workbook part and its worksheet parts exist before
                    // reading the sheet list.
                    if (((SpreadsheetDocument)builder.Workbook).WorkbookPart != null && ((SpreadsheetDocument)builder.Workbook).WorkbookPart.WorksheetParts != null)
                    {
                        var sheets = ((SpreadsheetDocument)builder.Workbook).WorkbookPart.Workbook.Sheets;
                        if (sheets != null && sheets.Count() >= 8)
                        {
                            // ElementAt is zero-based, so index 8 is the ninth sheet entry in
                            // workbook order.
                            var sheet = (DocumentFormat.OpenXml.Spreadsheet.Sheet)sheets.ElementAt(8);
                            // The worksheet part is deleted by the sheet's relationship id while
                            // sheet.Id is still readable. The sheet entry is then removed, so the
                            // sheet list does not point at a part that no longer exists.
                            if (sheet != null)
                            {
                                ((SpreadsheetDocument)builder.Workbook).WorkbookPart.DeletePart(sheet.Id);
                                sheet.Remove();
                            }
                        }
                    }
                }
            }
            else
            {
                // Worksheet 9 gets the same border pattern as the yearly sheets: thin inner lines
                // over the wells plus the trailing row, and separate medium outlines around the
                // well block and around the trailing row.
                builder.SetBordersInner(builder.GetWorksheet(9), $"A11:{endColumn4}{(tableEndRow + 1)}", CrsExcelHelperBase.BorderPosition.Around, CrsExcelHelperBase.LineType.Thin);
                builder.SetBordersOuter(builder.GetWorksheet(9), $"A11:{endColumn4}{tableEndRow}", CrsExcelHelperBase.BorderPosition.Around, CrsExcelHelperBase.LineType.Medium);
                builder.SetBordersOuter(builder.GetWorksheet(9), $"A{(tableEndRow + 1)}:{endColumn4}{(tableEndRow + 1)}", CrsExcelHelperBase.BorderPosition.Around, CrsExcelHelperBase.LineType.Medium);


                // Установка цвета для колонок
                var columnsList = new List<Tuple<int, string>>
                {
                    Tuple.Create(9, string.Format(range, "A", "J")),
                    Tuple.Create(9, string.Format(range, "L", "L")),
                    Tuple.Create(9, string.Format(range, "O", "O")),
                    Tuple.Create(9, string.Format(range, "S", "S")),
                    Tuple.Create(9, string.Format(range, "Z", "Z")),
                    Tuple.Create(9, string.Format(range, "AZ", "AZ")),
                    Tuple.Create(9, string.Format(range, "BV", "BV")),
                    Tuple.Create(9, string.Format(range, "CQ", "CQ")),
                    Tuple.Create(9, string.Format(range, "DL", "DL")),
                    Tuple.Create(9, string.Format(range, "EG", "EG")),
                    Tuple.Create(9, string.Format(range, "FB", "FB")),
                    Tuple.Create(9, string.Format(range, "FW", "FW")),
                    Tuple.Create(9, string.Format(range, "GR", "GR")),
                    Tuple.Create(9, string.Format(range, "HM", "HM")),
                    Tuple.Create(9, string.Format(range, "IH", "IH")),
                    Tuple.Create(9, string.Format(range, "JC", "JC")),
                    Tuple.Create(9, string.Format(range, "JX", "JX")),
                    Tuple.Create(9, string.Format(range, "KS", "KS")),
                    Tuple.Create(9, string.Format(range, "LN", "LN")),
                    Tuple.Create(9, string.Format(range, "MK", "MK")),
                    Tuple.Create(9, string.Format(range, "NG", "NI")),
                    Tuple.Create(9, string.Format(range, "OD", "OD")),
                    Tuple.Create(9, string.Format(range, "OY", "OY")),
                    Tuple.Create(9, string.Format(range, "PT", "PT")),
                    Tuple.Create(9, string.Format(range, "QO", "QO")),
                    Tuple.Create(9, string.Format(range, "RJ", "RJ")),
                    Tuple.Create(9, string.Format(range, "SE", "SE")),
                    Tuple.Create(9, string.Format(range, "SZ", "SZ")),
                    Tuple.Create(9, string.Format(range, "TU", "TU")),
                    Tuple.Create(9, string.Format(range, "UB", "UB")),
                    Tuple.Create(9, string.Format(range, "UQ", "UQ"))
                };
                // There is one SetBackgroundColor call per range on worksheet 9. This column set
                // is the same as the first list applied to worksheet 6 below, so a change to one
                // normally belongs in both.
                foreach (var item in columnsList)
                {
                    builder.SetBackgroundColor(builder.GetWorksheet(item.Item1), item.Item2, Color.FromArgb(183, 222, 232));
                }

                // Each StornedWells entry is used directly as a sheet row number, so it has to be
                // an absolute row (11 or later for wells), not a zero-based well index.
                foreach (var best in bench.StornedWells)
                {
                    builder.SetFontColor(builder.GetWorksheet(9), $"A{best}:{endColumn4}{best}", Color.Red);
                }

                // Worksheet 9 is formatted before it is copied, so whatever CopyExcelSheet
                // duplicates already carries those borders, colors and red rows.
                var monthData = bench.GetDataMonthes();
                if (monthData.Any())
                {
                    // With 3 months, the count passed is 2, and the loop then writes worksheets 9,
                    // 10 and 11, one per month in list order.
                    builder.CopyExcelSheet(9, monthData.Count - 1);

                    // The loop counter is both the index into monthData and the offset from
                    // worksheet 9, so the month list order decides which sheet each month lands
                    // on.
                    for (var i = 0; i < monthData.Count; i++)
                    {
                        var dataUnit = monthData[i];
                        // Month names are looked up by DateTime.Month, which runs from 1 to 12, so
                        // entry 0 of Help.monthnames is never read here.
                        var monthRu = Help.monthnames[dataUnit.Time.Month];
                        var sheetTitle = $"{monthRu} {dataUnit.Time.Year}";
                        // The same month-and-year title names the sheet tab and is written to B2.
                        builder.SetExcelSheetName(builder.GetWorksheet(9 + i), sheetTitle);
                        builder.SetExcelValue(builder.GetWorksheet(9 + i), "B2", sheetTitle);
                        // Each month's grid uses the shared row span, from A11 to endColumn4 at
                        // row 11 + WellsCount, which includes the trailing row.
                        builder.SetExcelFormulaValues(builder.GetWorksheet(9 + i), $"A11:{endColumn4}{(11 + bench.WellsCount)}", monthData[i].Data);
                    }
                }
                else
                {
                    // With no month data, worksheet 9 is removed rather than left as an unfilled
                    // sheet.
                    builder.RemoveExcelSheets(new[] { 9 });
                }
            }

            // This runs once the month sheets are settled, in both branches, and before the
            // remaining coloring and borders of worksheets 6 to 8.
            ProcessMonthsInAllotments(builder, bench);

            // ЗБС колонки
            var zbsColumnsList = new List<Tuple<int, string>>
            {
                Tuple.Create(6, string.Join(";", new List<string>
                {
                    string.Format(range, "A", "J"),
                    string.Format(range, "L", "L"),
                    string.Format(range, "O", "O"),
                    string.Format(range, "S", "S"),
                    string.Format(range, "Z", "Z"),
                    string.Format(range, "AZ", "AZ"),
                    string.Format(range, "BV", "BV"),
                    string.Format(range, "CQ", "CQ"),
                    string.Format(range, "DL", "DL"),
                    string.Format(range, "EG", "EG"),
                    string.Format(range, "FB", "FB"),
                    string.Format(range, "FW", "FW"),
                    string.Format(range, "GR", "GR"),
                    string.Format(range, "HM", "HM"),
                    string.Format(range, "IH", "IH"),
                    string.Format(range, "JC", "JC"),
                    string.Format(range, "JX", "JX"),
                    string.Format(range, "KS", "KS"),
                    string.Format(range, "LN", "LN"),
                    string.Format(range, "MK", "MK"),
                    string.Format(range, "NG", "NI"),
                    string.Format(range, "OD", "OD"),
                    string.Format(range, "OY", "OY"),
                    string.Format(range, "PT", "PT"),
                    string.Format(range, "QO", "QO"),
                    string.Format(range, "RJ", "RJ"),
                    string.Format(range, "SE", "SE"),
                    string.Format(range, "SZ", "SZ"),
                    string.Format(range, "TU", "TU"),
                    string.Format(range, "UB", "UB"),
                    string.Format(range, "UQ", "UQ")
                })),
                Tuple.Create(7, string.Join(";", new List<string> {
                    string.Format(range, "Q", "Q"),
                    string.Format(range, "BJ", "BL"),
                    string.Format(range, "EY", "EY"),
                    string.Format(range, "FC", "FC"),
                    string.Format(range, "FJ", "FJ"),
                    string.Format(range, "GJ", "GJ"),
                    string.Format(range, "HF", "HF"),
                    string.Format(range, "IA", "IA"),
                    string.Format(range, "IV", "IV"),
                    string.Format(range, "JQ", "JQ"),
                    string.Format(range, "KL", "KL"),
                    string.Format(range, "LG", "LG"),
                    string.Format(range, "MB", "MB"),
                    string.Format(range, "MW", "MW"),
                    string.Format(range, "NR", "NR"),
                    string.Format(range, "OM", "OM"),
                    string.Format(range, "PH", "PH"),
                    string.Format(range, "QC", "QC"),
                    string.Format(range, "QX", "QX"),
                    string.Format(range, "RU", "RU"),
                    string.Format(range, "SQ", "SQ"),
                    string.Format(range, "SS", "SS"),
                    string.Format(range, "TN", "TN"),
                    string.Format(range, "UI", "UI"),
                    string.Format(range, "VD", "VD"),
                    string.Format(range, "VY", "VY"),
                    string.Format(range, "WT", "WT"),
                    string.Format(range, "XO", "XO"),
                    string.Format(range, "YJ", "YJ"),
                    string.Format(range, "ZE", "ZE"),
                    string.Format(range, "ZL", "ZL"),
                    string.Format(range, "AAA", "AAA")
                })),
                Tuple.Create(8, string.Join(";", new List<string> {
                    string.Format(range, "A", "DD"),
                    string.Format(range, "DF", "DG"),
                    string.Format(range, "DN", "DN"),
                    string.Format(range, "EN", "EN"),
                    string.Format(range, "FJ", "FJ"),
                    string.Format(range, "GE", "GE"),
                    string.Format(range, "GZ", "GZ"),
                    string.Format(range, "HU", "HU"),
                    string.Format(range, "IP", "IP"),
                    string.Format(range, "JK", "JK"),
                    string.Format(range, "KF", "KF"),
                    string.Format(range, "LA", "LA"),
                    string.Format(range, "LV", "LV"),
                    string.Format(range, "MQ", "MQ"),
                    string.Format(range, "NL", "NL"),
                    string.Format(range, "OG", "OG"),
                    string.Format(range, "PB", "PB"),
                    string.Format(range, "PY", "PY"),
                    string.Format(range, "QY", "QY"),
                    string.Format(range, "QW", "QW"),
                    string.Format(range, "RR", "RR"),
                    string.Format(range, "SM", "SM"),
                    string.Format(range, "TH", "TH"),
                    string.Format(range, "UC", "UC"),
                    string.Format(range, "UX", "UX"),
                    string.Format(range, "VS", "VS"),
                    string.Format(range, "WN", "WN"),
                    string.Format(range, "XI", "XI"),
                    string.Format(range, "XP", "XP"),
                    string.Format(range, "YE", "YE")
                }))
            };
            // Each entry joins its ranges with ";" and passes them as one string, so a single
            // SetBackgroundColor call colors many disjoint column bands on one worksheet.
            foreach (var item in zbsColumnsList)
            {
                builder.SetBackgroundColor(builder.GetWorksheet(item.Item1), item.Item2, Color.FromArgb(183, 222, 232));
            }

            // ЗБС строки
            var zbsRowsList = new List<Tuple<int, string>>
            {
                {Tuple.Create(7, string.Join(";", new List<string> {
                    string.Format(range, "FA", "FA"),
                    string.Format(range, "FD", "FI"),
                    string.Format(range, "FK", "GI"),
                    string.Format(range, "GK", "HE"),
                    string.Format(range, "HG", "HZ"),
                    string.Format(range, "IB", "IU"),
                    string.Format(range, "IW", "JP"),
                    string.Format(range, "JR", "KK"),
                    string.Format(range, "KM", "LF"),
                    string.Format(range, "LH", "MA"),
                    string.Format(range, "MC", "MV"),
                    string.Format(range, "MX", "NQ"),
                    string.Format(range, "NS", "OL"),
                    string.Format(range, "ON", "PG"),
                    string.Format(range, "PI", "QB"),
                    string.Format(range, "QD", "QW"),
                    string.Format(range, "QY", "RT"),
                    string.Format(range, "RV", "SP"),
                    string.Format(range, "SR", "SR"),
                    string.Format(range, "ST", "TM"),
                    string.Format(range, "TO", "UH"),
                    string.Format(range, "UJ", "VC"),
                    string.Format(range, "VE", "VX"),
                    string.Format(range, "VZ", "WS"),
                    string.Format(range, "WU", "XN"),
                    string.Format(range, "XP", "YI"),
                    string.Format(range, "YK", "ZD"),
                    string.Format(range, "ZF", "ZF")
                })) },
                {
                    Tuple.Create(8, string.Join(";", new List<string> {
                        string.Format(range, "DE", "DE"),
                        string.Format(range, "DH", "DM"),
                        string.Format(range, "DO", "EM"),
                        string.Format(range, "EO", "FI"),
                        string.Format(range, "FK", "GD"),
                        string.Format(range, "GF", "GY"),
                        string.Format(range, "HA", "HT"),
                        string.Format(range, "HV", "IO"),
                        string.Format(range, "IQ", "JJ"),
                        string.Format(range, "JL", "KE"),
                        string.Format(range, "KG", "KZ"),
                        string.Format(range, "LB", "LU"),
                        string.Format(range, "LW", "MP"),
                        string.Format(range, "MR", "NK"),
                        string.Format(range, "NM", "OF"),
                        string.Format(range, "OH", "PA"),
                        string.Format(range, "PC", "PX"),
                        string.Format(range, "PZ", "QT"),
                        string.Format(range, "QV", "QV"),
                        string.Format(range, "QX", "RQ"),
                        string.Format(range, "RS", "SL"),
                        string.Format(range, "SN", "TG"),
                        string.Format(range, "TI", "UB"),
                        string.Format(range, "UD", "UW"),
                        string.Format(range, "UY", "VR"),
                        string.Format(range, "VT", "WM"),
                        string.Format(range, "WO", "XH"),
                        string.Format(range, "XJ", "XO"),
                        string.Format(range, "XQ", "YD")
                    }))}
            };
            // Row bands get a second color and are applied after the column bands. Where a cell is
            // listed in both, for example QY on worksheet 8, the row band call is the one that
            // runs last.
            foreach (var item in zbsRowsList)
            {
                builder.SetBackgroundColor(builder.GetWorksheet(item.Item1), item.Item2, Color.FromArgb(218, 238, 243));
            }

            var zbsRowsList1 = new List<Tuple<int, string>>
            {
                {Tuple.Create(7, string.Join(";", new List<string> {
                    string.Format(range, "R", "AC"),
                    string.Format(range, "BM", "CV")
                })) }
            };
            // Two more bands on worksheet 7, R:AC and BM:CV, get a third color.
            foreach (var item in zbsRowsList1)
            {
                builder.SetBackgroundColor(builder.GetWorksheet(item.Item1), item.Item2, Color.FromArgb(253, 233, 217));
            }

            var zbsRowsList2 = new List<Tuple<int, string>>
            {
                {Tuple.Create(8, string.Format(range, "YF", "YF")) }
            };
            // The single column YF on worksheet 8 gets a fourth color of its own.
            foreach (var item in zbsRowsList2)
            {
                builder.SetBackgroundColor(builder.GetWorksheet(item.Item1), item.Item2, Color.FromArgb(252, 213, 180));
            }

            // The same StornedWells rows as on worksheet 9 are turned red on each yearly sheet,
            // across that sheet's full width up to its own end column.
            foreach (var best in bench.StornedWells)
            {
                builder.SetFontColor(builder.GetWorksheet(6), "A" + best + ":" + endColumn1 + best, Color.Red);
                builder.SetFontColor(builder.GetWorksheet(7), "A" + best + ":" + endColumn2 + best, Color.Red);
                builder.SetFontColor(builder.GetWorksheet(8), "A" + best + ":" + endColumn3 + best, Color.Red);
            }

            // Установка границ

            builder.SetBordersInner(builder.GetWorksheet(6), $"A37:A{(37 + zbs.Length - 1)}", CrsExcelHelperBase.BorderPosition.Around, CrsExcelHelperBase.LineType.Thin);

            // The border just before this is a single-column range on worksheet 6 of zbs.Length
            // cells starting at row 37, so 3 localities give A37:A39. Each yearly sheet then gets
            // thin inner lines from row 11 to tableEndRow + 1, plus two medium outlines. With 5
            // wells these ranges end at row 16, row 15 and row 16 alone.
            builder.SetBordersInner(builder.GetWorksheet(6), $"A11:{endColumn1}{(tableEndRow + 1)}", CrsExcelHelperBase.BorderPosition.Around, CrsExcelHelperBase.LineType.Thin);
            builder.SetBordersOuter(builder.GetWorksheet(6), $"A11:{endColumn1}{tableEndRow}", CrsExcelHelperBase.BorderPosition.Around, CrsExcelHelperBase.LineType.Medium);
            builder.SetBordersOuter(builder.GetWorksheet(6), $"A{(tableEndRow + 1)}:{endColumn1}{(tableEndRow + 1)}", CrsExcelHelperBase.BorderPosition.Around, CrsExcelHelperBase.LineType.Medium);

            // Worksheet 7 repeats the pattern with endColumn2 as its right edge.
            builder.SetBordersInner(builder.GetWorksheet(7), $"A11:{endColumn2}{(tableEndRow + 1)}", CrsExcelHelperBase.BorderPosition.Around, CrsExcelHelperBase.LineType.Thin);
            builder.SetBordersOuter(builder.GetWorksheet(7), $"A11:{endColumn2}{tableEndRow}", CrsExcelHelperBase.BorderPosition.Around, CrsExcelHelperBase.LineType.Medium);
            builder.SetBordersOuter(builder.GetWorksheet(7), $"A{(tableEndRow + 1)}:{endColumn2}{(tableEndRow + 1)}", CrsExcelHelperBase.BorderPosition.Around, CrsExcelHelperBase.LineType.Medium);

            // Worksheet 8 repeats the pattern with endColumn3 as its right edge.
            builder.SetBordersInner(builder.GetWorksheet(8), $"A11:{endColumn3}{(tableEndRow + 1)}", CrsExcelHelperBase.BorderPosition.Around, CrsExcelHelperBase.LineType.Thin);
            builder.SetBordersOuter(builder.GetWorksheet(8), $"A11:{endColumn3}{tableEndRow}", CrsExcelHelperBase.BorderPosition.Around, CrsExcelHelperBase.LineType.Medium);
            builder.SetBordersOuter(builder.GetWorksheet(8), $"A{(tableEndRow + 1)}:{endColumn3}{(tableEndRow + 1)}", CrsExcelHelperBase.BorderPosition.Around, CrsExcelHelperBase.LineType.Medium);

            // Ячейка с датой создания отчета
            builder.SetExcelValue(builder.GetWorksheet(7), "A2", bench.GetDzoString());
            // The line before this writes the string from bench.GetDzoString into A2. Here the
            // date argument goes into P2 as two-digit day and month and a four-digit year
            // separated by dots; the time of day is dropped.
            builder.SetExcelValue(builder.GetWorksheet(7), "P2", data.ToString("dd.MM.yyyy"));
        }
    }
}
