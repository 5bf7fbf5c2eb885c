/*
 * Builds a presentation from the ДБиВР.pptx template. DoBuildReport loads fact well records, their
 * SAP amounts and two approved drill-plan well sets, keeps only wells whose SmbDzoId is a key of
 * Help.Dzos or Help.Dkps, and tags each row FACT, BP or PLAN. It writes the month and year into
 * named text boxes, then splits the wells by dictionary and drill type and passes each group to
 * DataFormLikeSlide methods with fixed slide indexes. The static helpers edit a chart's embedded
 * workbook through EditWorkbook, which rewrites the whole part stream on every call.
 */
using crs.Api;
using crs.DrillPlan;
using Crs.Db;
using crs.Helpers;
using crs.model.Reports;
using DocumentFormat.OpenXml.Drawing.Charts;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Presentation;
using System;
using System.IO;
using System.Linq;
using System.Security.Principal;
using DocumentFormat.OpenXml.Office2013.Excel;
using NPOI.OpenXmlFormats.Dml;
using NPOI.OpenXmlFormats.Dml.Spreadsheet;
using NPOI.XWPF.UserModel;
using Paragraph = DocumentFormat.OpenXml.Drawing.Paragraph;
using Run = DocumentFormat.OpenXml.Drawing.Run;
using Shape = DocumentFormat.OpenXml.Presentation.Shape;
using TextBody = DocumentFormat.OpenXml.Presentation.TextBody;
using SpreadSheet = NPOI.SS.UserModel;

using d = DocumentFormat.OpenXml.Drawing;
using ss = DocumentFormat.OpenXml.Spreadsheet;

namespace crs.reports.FactReports {
    [ReportGuid("{B0C5EC79-910B-4652-ABFF-013B8148F2E0}")]
    internal sealed partial class RefactДбиВр : CrsExcelReportBuilderBase {
        public RefactДбиВр() {
            // The builder factory is the pptx helper, and GetWorksheet casts each result to
            // SlidePart, so the two must agree.
            BuilderCtor = () => new CrsOpenXmlPptxHelper();
        }
        public override string GetReportTemplate() {

            // The template's slides must hold the shape names, placeholders and slide order that
            // DoBuildReport writes to.
            return "ДБиВР.pptx";
        }

        protected override void DoBuildReport(CrsContext ctx, object pptx, DateTime startDateInclusive, DateTime finalDateExclusive,
            IQueryable<Guid> objects, Guid objectsType, ReportBuilderArg stages) {
            // Any exception below is caught, logged to Log and the trace, and not rethrown, so the
            // caller gets no error and slides filled before the failure keep their changes.
            TraceInformation("DoBuildReport ДБиВР");
            try {
                Console.WriteLine("StartBuild+");
                // Materialized once because the SAP query and the later groupings both read it.
                var wellsInfoNotN = CrsDataHelper.GetWellInfos(ctx, Identity).Where(f => Help.Dkps.ContainsKey(f.SmbDzoId) || Help.Dzos.ContainsKey(f.SmbDzoId))
                    .ToArray();
                var objs = wellsInfoNotN.Select(f => f.SmbGtmId).ToArray();
                // SAP amounts cover everything from CrsDataHelper.MidanoMinDate up to the
                // exclusive final date, not only the report period.
                var wellsSap = CrsDataHelper.GetIvSapAmmountBySet(ctx, Identity, objs, CrsDataHelper.MidanoMinDate, finalDateExclusive);
                // Approved master plan for the start year. The query stays lazy and runs once, in
                // the ToArray that builds wells.
                var wellsPlanned =
                    CrsDataHelper.GetPlannedWellInfos(ctx, Identity, planYear: CrsDataHelper.MidanoMinDate.Year,
                            actualYear: startDateInclusive.Year, @type: DrillPlanType.Master, status: DrillPlanStatus.Approved)
                        .Where(f => Help.Dkps.ContainsKey(f.SmbDzoId) || Help.Dzos.ContainsKey(f.SmbDzoId));
                // The plan type is the final date's month plus 2 cast to DrillPlanType, so a final
                // date in May selects enum value 7.
                var wellsActual =
                    CrsDataHelper.GetPlannedWellInfos(ctx, Identity, planYear: CrsDataHelper.MidanoMinDate.Year,
                            actualYear: startDateInclusive.Year, type: (DrillPlanType)((int)finalDateExclusive.Month + 2),
                            status: DrillPlanStatus.Approved)
                        .Where(f => Help.Dkps.ContainsKey(f.SmbDzoId) || Help.Dzos.ContainsKey(f.SmbDzoId));
                // The cast to WellInfo lets plan rows share one tuple type with fact rows. The
                // same well can appear under several tags.
                var wells = wellsInfoNotN.Select(f => new Tuple<TypeOfWellInfo, WellInfo>(TypeOfWellInfo.FACT, f))
                    .Concat(wellsPlanned.Select(f => new Tuple<TypeOfWellInfo, WellInfo>(TypeOfWellInfo.BP, (WellInfo)f)))
                    .Concat(wellsActual.Select(f => new Tuple<TypeOfWellInfo, WellInfo>(TypeOfWellInfo.PLAN, (WellInfo)f))).ToArray();


                // Each call changes only the first run that contains the placeholder, inside the
                // first paragraph that contains it.
                ChangeTextInTexbox(GetWorksheet(0) as SlidePart, "Headline", "monthes", startDateInclusive.Month.ToString());
                // Russian plural for the month count: 1 gives месяц, 2 to 4 give месяца, 5 and
                // more give месяцев. For example, a start in March gives месяца.
                ChangeTextInTexbox(GetWorksheet(0) as SlidePart, "Headline", "mCount", startDateInclusive.Month == 1 ? "месяц" : startDateInclusive.Month > 4 ? "месяцев" : "месяца");
                ChangeTextInTexbox(GetWorksheet(0) as SlidePart, "Headline", "year", startDateInclusive.Year.ToString());
                // Slide 2 shows the start year, and TreLast shows the year before it.
                ChangeTextInTexbox(GetWorksheet(2) as SlidePart, "SquareAccident", "cur", startDateInclusive.Year.ToString());
                ChangeTextInTexbox(GetWorksheet(2) as SlidePart, "TreCur", "cur", startDateInclusive.Year.ToString());
                ChangeTextInTexbox(GetWorksheet(2) as SlidePart, "TreLast", "last", (startDateInclusive.Year - 1).ToString());


                // Three series of twelve boxed zeros, so ChartLtif on slide 2 is drawn with every
                // value 0.
                var arrayForChartLtif = new object[][] { new object[12], new object[12], new object[12] };
                for (int i = 0; i < 12; i++) {
                    arrayForChartLtif[0][i] = 0;
                    arrayForChartLtif[1][i] = 0;
                    arrayForChartLtif[2][i] = 0;
                }
                ChartType_3(GetWorksheet(2), arrayForChartLtif, startDateInclusive, "ChartLtif");
                // Help.Dzos wells of drill type Pb, with all three tags kept for slides 5, 7 and
                // 9.
                var well_БелГТМ = wells.Where(f => Help.Dzos.ContainsKey(f.Item2.SmbDzoId) && f.Item2.DrillType == DrillTypeEnum.Pb).ToArray();
                var well_БелГТМ_GtmId = well_БелГТМ.Select(f => f.Item2.SmbGtmId).ToArray();

                // SAP rows for this group only. Contains scans the id array once per SAP row.
                var wellsSapWRK = wellsSap.Where(f => well_БелГТМ_GtmId.Contains(f.SmbGtmId)).ToArray();

                DataFormLikeSlide5(well_БелГТМ, Help.Dzos, 5, startDateInclusive, finalDateExclusive);
                DataFormLikeSlide7(well_БелГТМ, 7, startDateInclusive, finalDateExclusive);
                DataFormLikeSlide9(well_БелГТМ, wellsSapWRK, 9, startDateInclusive, finalDateExclusive);
                // Slides 11 and 12 get only FACT rows. Slide 11 is also passed for the Zr group
                // below, with the suffix _Zbs instead of _Eb.
                DataFormLikeSlide11_12(well_БелГТМ.Where(f => f.Item1 == TypeOfWellInfo.FACT).ToArray(), Help.Dzos, 11, 12, "_Eb", startDateInclusive, finalDateExclusive);
                // Same steps for Help.Dzos wells of drill type Zr, on slides 6, 8, 10, 11 and 13.
                var well_БелГТМ_зарезки = wells.Where(f => Help.Dzos.ContainsKey(f.Item2.SmbDzoId) && f.Item2.DrillType == DrillTypeEnum.Zr).ToArray();
                var well_БелГТМ_зарезки_GtmId = well_БелГТМ_зарезки.Select(f => f.Item2.SmbGtmId).ToArray();

                var wellsSapWRK_Zbs = wellsSap.Where(f => well_БелГТМ_зарезки_GtmId.Contains(f.SmbGtmId)).ToArray();
                DataFormLikeSlide5(well_БелГТМ_зарезки, Help.Dzos, 6, startDateInclusive, finalDateExclusive);
                DataFormLikeSlide7(well_БелГТМ_зарезки, 8, startDateInclusive, finalDateExclusive);
                DataFormLikeSlide9(well_БелГТМ_зарезки, wellsSapWRK_Zbs, 10, startDateInclusive, finalDateExclusive);
                DataFormLikeSlide11_12(well_БелГТМ_зарезки.Where(f => f.Item1 == TypeOfWellInfo.FACT).ToArray(),
                    Help.Dzos, 11, 13, "_Zbs", startDateInclusive, finalDateExclusive);
                // These FACT Zr rows are the same wells as wrkZr below, here written to slide 19
                // with the suffix _Zbs.
                DataFormLikeSlide19(well_БелГТМ_зарезки.Where(f => f.Item1 == TypeOfWellInfo.FACT).Select(f => f.Item2).ToArray(), 19, "_Zbs", startDateInclusive, finalDateExclusive);

                // Help.Dkps wells of drill type Pb. They use DataFormLikeSlide15 for SAP data, and
                // 0 is passed as the second slide index.
                var well_РНПЦРМОНЗ = wells.Where(f => Help.Dkps.ContainsKey(f.Item2.SmbDzoId) && f.Item2.DrillType == DrillTypeEnum.Pb).ToArray();
                var well_РНПЦРМОНЗ_GtmId = well_РНПЦРМОНЗ.Select(f => f.Item2.SmbGtmId).ToArray();

                var wellsSapWRK_РНПЦРМОНЗ = wellsSap.Where(f => well_РНПЦРМОНЗ_GtmId.Contains(f.SmbGtmId)).ToArray();
                DataFormLikeSlide5(well_РНПЦРМОНЗ, Help.Dkps, 14, startDateInclusive, finalDateExclusive);
                DataFormLikeSlide15(well_РНПЦРМОНЗ, wellsSapWRK_РНПЦРМОНЗ, 15, startDateInclusive, finalDateExclusive);
                DataFormLikeSlide11_12(well_РНПЦРМОНЗ.Where(f => f.Item1 == TypeOfWellInfo.FACT).ToArray(),
                    Help.Dkps, 16, 0, "_Dkp", startDateInclusive, finalDateExclusive);
                // Help.Dzos wells of drill type Kapital. Slide 17 takes all tags, and slide 18
                // takes FACT rows only.
                var well_ЭГС = wells.Where(f => Help.Dzos.ContainsKey(f.Item2.SmbDzoId) && f.Item2.DrillType == DrillTypeEnum.Kapital).ToArray();
                DataFormLikeSlide17(well_ЭГС, 17, startDateInclusive, finalDateExclusive);
                DataFormLikeSlide18(well_ЭГС.Where(f => f.Item1 == TypeOfWellInfo.FACT).ToArray(), 18, startDateInclusive);

                // Untagged fact wells of Help.Dzos, split into Pb and Zr for slides 19 to 22.
                var wrk = wellsInfoNotN.Where(f => Help.Dzos.ContainsKey(f.SmbDzoId)).ToArray();
                var wrkPb = wrk.Where(f => f.DrillType == DrillTypeEnum.Pb).ToArray();
                var wrkZr = wrk.Where(f => f.DrillType == DrillTypeEnum.Zr).ToArray();

                DataFormLikeSlide19(wrkPb, 19, "", startDateInclusive, finalDateExclusive);

                DataFormLikeSlide20(wrkPb, 20, "_Eb", startDateInclusive, finalDateExclusive);
                DataFormLikeSlide20(wrkZr, 20, "_Zbs", startDateInclusive, finalDateExclusive);

                // Slide 21 pairs Pb wells with the Nnb contractor type and Zr wells with Mud, each
                // under its own suffix.
                DataFormLikeSlide20(wrkPb, 21, "_Nnb", startDateInclusive, finalDateExclusive, ContractorType.Nnb);
                DataFormLikeSlide20(wrkZr, 21, "_Mud", startDateInclusive, finalDateExclusive, ContractorType.Mud);
                DataFormLikeSlide22(wrkPb, 22, "_Eb", startDateInclusive);
                DataFormLikeSlide22(wrkZr, 22, "_Zbs", startDateInclusive);

                // Reached only when every slide call succeeded.
                CrsHelper.WriteEntry(Log, "ДБиВР построен");
                CrsHelper.FlushLog();
            }
            catch (Exception e) {
                // Only the message is logged, not the stack trace.
                CrsHelper.WriteEntry(Log, "ДБиВР ОШИБКА:" + e.Message);
                CrsHelper.FlushLog();
                TraceError(e.Message);
                TraceInformation(e.Message);

                Console.WriteLine("BuildedFalse-");
            }
            finally {

                // Runs on both success and failure.
                TraceInformation("End BuildReport ДБиВР");
            }
        }
        /// <summary>
        /// Converts a 1-based column number to letters, and returns an empty string for 0 or less.
        /// </summary>
        private static string GetColumnByNumber(int num) {
            if (num > 0) {
                string result = "";
                while (num > 0) {
                    // Subtracting 1 makes the digits run 1 to 26 with no zero. For example, 26
                    // gives Z, 27 gives AA, and 28 gives B and then A, so AB.
                    int rem = (num - 1) % 26;
                    result = ((char)(65 + rem)).ToString() + result;
                    num = (num - 1) / 26;
                }
                return result;
            }
            else
                return "";
        }

        /// <summary>
        /// Replaces a placeholder in a named slide shape and can recolor that run. A null slide, or
        /// a missing shape, paragraph or run, leaves the slide unchanged.
        /// </summary>
        private void ChangeTextInTexbox(SlidePart slidePart, string name, string textToReplace, string newText, string color = null) {
            if (slidePart != null) {
                // Matches the first shape whose non-visual Name equals name.
                var shape = slidePart.Slide.CommonSlideData.ShapeTree.Descendants<Shape>().FirstOrDefault(f => (string)f.NonVisualShapeProperties.NonVisualDrawingProperties.Name == name);
                if (shape != null) {
                    var textBody = shape.Elements<TextBody>().FirstOrDefault();
                    if (textBody != null) {
                        // Only this first matching paragraph is searched. If the placeholder is
                        // split over several runs, its text matches here but no run does, and
                        // nothing changes.
                        var p = textBody.Elements<Paragraph>().FirstOrDefault(f => f.InnerText.Contains(textToReplace));
                        if (p != null) {
                            var r = p.Elements<Run>().FirstOrDefault(f => f.Text.Text.Contains(textToReplace));
                            if (r != null) {
                                // Replaces every occurrence within this one run.
                                r.Text.Text = r.Text.Text.Replace(textToReplace, newText);
                                // The color goes only into an existing RgbColorModelHex under an
                                // existing SolidFill. No fill or color element is created.
                                if (color != null) {
                                    var rpr = r.Elements<d.RunProperties>().FirstOrDefault();
                                    if (rpr != null) {
                                        var c = rpr.Elements<d.SolidFill>().FirstOrDefault();
                                        if (c != null) {
                                            var cc = c.Elements<d.RgbColorModelHex>().FirstOrDefault();
                                            if (cc != null)
                                                cc.Val = color;
                                        }
                                    }
                                }
                            }
                        }
                    }

                }
            }
        }
        public static void SetNumberSetInCell(Stream docStream, int colNum, int rowIndex, string newText) {
            // A column number of 0 or less gives an empty column name, so the reference is just
            // the row number.
            SetNumberSetInCell(docStream, GetColumnByNumber(colNum), rowIndex, newText);
        }

        /// <summary>
        /// Writes a number into a cell of the first sheet of the chart's embedded workbook; an
        /// empty text leaves the cell without a value.
        /// </summary>
        public static void SetNumberSetInCell(Stream docStream, string colName, int rowIndex, string newText) {
            EditWorkbook(docStream, doc => {
                var wbPart = doc.WorkbookPart;
                // The first sheet is chosen by workbook order, not by sheet id.
                var sheet = wbPart.Workbook.Sheets.Elements<ss.Sheet>().First();
                var cell = GetCell(((WorksheetPart)wbPart.GetPartById(sheet.Id)).Worksheet, colName, (uint)rowIndex);
                cell.InlineString = null;
                // With no data type or inline string left, the cell value is read as a number.
                cell.DataType = null;
                // The text is stored unparsed, so it must already use the file's number form, for
                // example 1234.5 and not a comma decimal.
                cell.CellValue = string.IsNullOrEmpty(newText) ? null : new ss.CellValue(newText);
            });
        }

        /// <summary>
        /// Writes text into a cell of the embedded workbook's sheet with the given sheet id: the
        /// whole text when textToReplace is null, else in place of textToReplace in the cell's text.
        /// </summary>
        private static void ChangeTextInCell(Stream docStream, int sheetId, string colName, uint rowIndex, string newText, string textToReplace = null) {
            EditWorkbook(docStream, doc => {
                var wbPart = doc.WorkbookPart;
                // The sheet is chosen by SheetId, not position. First throws
                // InvalidOperationException when no sheet has that id.
                var sheet = wbPart.Workbook.Sheets.Elements<ss.Sheet>().First(f => f.SheetId == (uint)sheetId);
                var cell = GetCell(((WorksheetPart)wbPart.GetPartById(sheet.Id)).Worksheet, colName, rowIndex);
                var text = cell.InlineString?.InnerText ?? cell.CellValue?.Text ?? "";
                // For shared-string cells, the value is a 0-based index into the shared string
                // table, so 3 reads the fourth item.
                if (cell.DataType != null && cell.DataType.Value == ss.CellValues.SharedString && cell.CellValue != null)
                    text = wbPart.SharedStringTablePart.SharedStringTable.Elements<ss.SharedStringItem>().ElementAt(int.Parse(cell.CellValue.Text)).InnerText;
                // If the placeholder is absent, the text is unchanged, but the cell is still
                // rewritten as an inline string.
                text = textToReplace == null ? newText : text.Replace(textToReplace, newText);
                // Storing the result inline leaves the shared string table untouched, including
                // any item the cell used before.
                cell.CellValue = null;
                cell.DataType = ss.CellValues.InlineString;
                cell.InlineString = new ss.InlineString(new ss.Text(text));
            });
        }

        private static void ChangeTextInCell(Stream docStream, int sheetId, int colNum, uint rowIndex, string newText, string textToReplace = null) {
            ChangeTextInCell(docStream, sheetId, GetColumnByNumber(colNum), rowIndex, newText, textToReplace);
        }

        /// <summary>
        /// Merges the cells from (rowFrom, colFrom) to (rowTo, colTo) of the embedded workbook's
        /// sheet with the given sheet id; a range of one cell is left as it is.
        /// </summary>
        private static void MergeCellsInRange(Stream docStream, int sheetId, int rowFrom, int colFrom, int rowTo, int colTo) {
            // A one-cell range returns before the workbook is opened.
            if (rowFrom == rowTo && colFrom == colTo) return;
            EditWorkbook(docStream, doc => {
                var wbPart = doc.WorkbookPart;
                var sheet = wbPart.Workbook.Sheets.Elements<ss.Sheet>().First(f => f.SheetId == (uint)sheetId);
                var ws = ((WorksheetPart)wbPart.GetPartById(sheet.Id)).Worksheet;
                // An existing MergeCells element is reused. A new one goes directly after
                // SheetData, which SpreadsheetML requires to come first.
                var mergeCells = ws.Elements<ss.MergeCells>().FirstOrDefault() ?? ws.InsertAfter(new ss.MergeCells(), ws.Elements<ss.SheetData>().First());
                // For example, rowFrom 2, colFrom 1, rowTo 2, colTo 3 gives A2:C2.
                mergeCells.AppendChild(new ss.MergeCell { Reference = $"{GetColumnByNumber(colFrom)}{rowFrom}:{GetColumnByNumber(colTo)}{rowTo}" });
            });
        }

        /// <summary>
        /// Edits the chart's embedded workbook in memory and writes it back to its part stream
        /// once: saving a package straight into a part stream of the open presentation saves the
        /// whole presentation on every flush.
        /// </summary>
        private static void EditWorkbook(Stream docStream, Action<SpreadsheetDocument> edit) {
            var copy = new MemoryStream();
            // Rewinds first, because the stream may have been read before. The stream must be
            // seekable and writable.
            docStream.Position = 0;
            docStream.CopyTo(copy);
            // Disposing the document saves it into copy, so the edit has to finish inside this
            // using.
            using (var doc = SpreadsheetDocument.Open(copy, true))
                edit(doc);
            docStream.Position = 0;
            // Truncating first keeps old bytes from lingering past the end when the new workbook
            // is shorter.
            docStream.SetLength(0);
            copy.WriteTo(docStream);
        }

        /// <summary>The cell at the column and row, added in order where the sheet has none.</summary>
        private static ss.Cell GetCell(ss.Worksheet ws, string colName, uint rowIndex) {
            var sheetData = ws.GetFirstChild<ss.SheetData>();
            // Rows are matched by RowIndex.
            var row = sheetData.Elements<ss.Row>().FirstOrDefault(f => f.RowIndex == rowIndex);
            if (row == null) {
                row = new ss.Row { RowIndex = rowIndex };
                // A new row goes before the first row with a higher index, or at the end when
                // there is none. For example, with rows 1 and 3, row 2 lands between them.
                sheetData.InsertBefore(row, sheetData.Elements<ss.Row>().FirstOrDefault(f => f.RowIndex > rowIndex));
            }
            var reference = colName + rowIndex;
            var cell = row.Elements<ss.Cell>().FirstOrDefault(f => f.CellReference == reference);
            if (cell == null) {
                cell = new ss.Cell { CellReference = reference };
                // Cells stay in column order. For example, C5 added to a row holding A5 and D5 is
                // placed before D5.
                row.InsertBefore(cell, row.Elements<ss.Cell>().FirstOrDefault(f => ColumnIndex(f.CellReference) > ColumnIndex(reference)));
            }
            return cell;
        }

        /// <summary>
        /// Takes the leading letters of a reference, so AB12 gives AB, and converts them to a
        /// column number.
        /// </summary>
        private static int ColumnIndex(string reference) =>
            CrsExcelHelperBase.GetNumberByColumn(new string(reference.TakeWhile(char.IsLetter).ToArray()));

        /// <summary>The presentation helper's worksheets are slides.</summary>
        private new SlidePart GetWorksheet(int index) => (SlidePart)base.GetWorksheet(index);

    }
}
