/*
 * Adapts the spreadsheet-helper base class to a PowerPoint file, using the Open XML SDK.
 * TryCreateExcelFromTemplate opens the given file for editing and keeps the PresentationDocument
 * in a dynamic field, which Workbook exposes. GetWorksheet maps a sheet index to a slide part.
 * SaveWorkbook writes the changes back to the same file and closes it, and DisposeBuilder then
 * releases the document. Calls must come in that order, open before any other step, because every
 * other member reads the stored document. The cell, formatting, sheet and chart overrides do
 * nothing and return fixed defaults, so only opening, slide lookup and saving touch the file.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using DocumentFormat.OpenXml.Packaging;
using NLog;
using crs.Helpers;
using crs.model.Reports;

namespace crs.reports
{
    partial class CrsOpenXmlPptxHelper : CrsExcelHelperBase, IDisposable
    {
        /// <summary>
        /// Shared by every instance and passed to CrsHelper.WriteException whenever opening or
        /// saving throws.
        /// </summary>
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Set to the template path on each open; the shown code only writes it.
        /// </summary>
        private string _fileName;
        /// <summary>
        /// Holds the PresentationDocument as dynamic to match the base signatures. It is null until
        /// an open succeeds, and methods cast it back to PresentationDocument before calling SDK
        /// members.
        /// </summary>
        dynamic _pptxPresentation;

        /// <summary>
        /// Declares the Win32 call that returns the id of the thread that created a window and
        /// writes the owning process id to the out parameter.
        /// </summary>
        [DllImport("user32.dll")]
        static extern int GetWindowThreadProcessId(int hWnd, out int lpdwProcessId);

        /// <summary>
        /// Returns the opened presentation, not a workbook, so callers get a PresentationDocument
        /// or null.
        /// </summary>
        public override dynamic Workbook
        {
            get
            {
                return _pptxPresentation;
            }
        }

        /// <summary>
        /// Releases nothing; the document is freed only by DisposeBuilder, so a using block around
        /// this helper leaves the file open.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Opens the file itself with editing enabled, so edits and the later save change that file
        /// rather than a copy; lcid is not read. Returns true once Open succeeds. Returns false
        /// after logging if Open throws, for example on a missing or locked file or one that is not
        /// a valid package.
        /// </summary>
        public override bool TryCreateExcelFromTemplate(string fileName, int lcid)
        {
            _fileName = fileName;
            // Cleared before opening, so after a failed open Workbook returns null instead of an
            // earlier document.
            _pptxPresentation = null;

            try
            {
                // The second argument, true, is isEditable in the SDK, which is what lets
                // SaveWorkbook write back to the same path.
                _pptxPresentation = PresentationDocument.Open(fileName, true);
                try
                {
                }
                catch (Exception ex)
                {
                    CrsHelper.WriteException(Logger, ex);
                }
                
                return true;
            }
            catch (Exception ex)
            {
                // Failures are reported through the return value rather than an exception, so
                // callers must check it before using Workbook.
                CrsHelper.WriteException(Logger, ex);
                return false;
            }
        }

        /// <summary>
        /// The format argument is not read, because the output is always the presentation package
        /// that was opened. The order matters: saving the Presentation element writes its in-memory
        /// XML back into its part, then saving the package flushes all parts to the file, and Close
        /// ends the session.
        /// </summary>
        public override byte[] SaveWorkbook(XlFileFormatKind xlFileFormat = XlFileFormatKind.xlOpenXMLWorkbook)
        {
            try
            {
                ((PresentationDocument)_pptxPresentation).PresentationPart.Presentation.Save();
                ((PresentationDocument)_pptxPresentation).Save();
                ((PresentationDocument)_pptxPresentation).Close();
            }
            catch (Exception ex)
            {
                CrsHelper.WriteException(Logger, ex);
                // Unlike opening, a save failure is logged and rethrown, so the caller cannot
                // mistake it for success.
                throw;
            }

            // No bytes are returned; the result exists only as the file at the path given to
            // TryCreateExcelFromTemplate.
            return null;
        }

        /// <summary>
        /// Casts and disposes the stored document. It needs a successful open first, because with
        /// the field still null the cast yields null and the Dispose call throws.
        /// </summary>
        public override void DisposeBuilder()
        {
            ((PresentationDocument) _pptxPresentation).Dispose();
        }

        #region excel helper

        /// <summary>
        /// Treats the index as zero-based into the presentation's slide id list and returns the
        /// SlidePart the matching id refers to. Example: with three slides, index 0 gives the first
        /// slide, and index 3 fails the Count check and yields null. The index is expected to be
        /// zero or more.
        /// </summary>
        public override dynamic GetWorksheet(int index)
        {
            // Accessed dynamically; a package without a main presentation part skips straight to
            // returning null.
            if (_pptxPresentation.PresentationPart != null)
            {
                var slideIdList = ((PresentationDocument)_pptxPresentation).PresentationPart.Presentation.SlideIdList;
                // Count() and ElementAt() are LINQ over the list's child elements, so each call
                // walks the children in document order.
                if (slideIdList != null && slideIdList.Count() > index)
                {
                    // Kept dynamic so RelationshipId is bound at run time and its value can be
                    // passed to GetPartById.
                    dynamic slideId = slideIdList.ElementAt(index);
                    if (slideId != null)
                    {
                        // The relationship id links the presentation part to the slide's own part;
                        // GetPartById resolves it to that SlidePart.
                        return _pptxPresentation.PresentationPart.GetPartById(slideId.RelationshipId);
                    }
                }
            }
            // Reached when there is no presentation part, no slide list, or the index is past the
            // last slide.
            return null;
        }

        /// <summary>
        /// The range, column and row copy, insert and delete operations that follow do nothing
        /// here, so slide content is left unchanged by them.
        /// </summary>
        public override void CopyExcelRange(dynamic worksheet, string firstCol, int firstRow, string secondCol, int secondRow,
            string distCol, int distRow)
        {
        }

        public override void CopyExcelColumns(dynamic worksheet, string firstColIndexValue, string secondCol,
            int count)
        {
        }

        public override void CopyExcelColumnsToAnotherSheet(dynamic fromWorksheet, dynamic toWorksheet,
            string firstCol, string secondCol, string pasteCol)
        {
        }

        public override void CopyExcelRows(dynamic worksheet, int firstRow, int secondRow, int count, bool withData = true)
        {
        }

        public override void CopyExcelRows2(dynamic worksheet, int firstRow, int secondRow, int count)
        {
        }

        public override void InsertExcelRows(dynamic worksheet, int firstRow, int secondRow, int count = 1)
        {
        }

        /// <summary>
        /// The sheet copy overloads add no slides; the slide count stays what the template had.
        /// </summary>
        public override void CopyExcelSheet(int numCopySheet, int count)
        {
        }

        public override void CopyExcelSheetBefore(int numCopySheet, int numBeforeSheet, int count)
        {
        }

        public override void CopyExcelSheets(int count)
        {
        }

        public override void DeleteExcelColumns(dynamic worksheet, string firstCol, string lastCol)
        {
        }

        public override void DeleteExcelRows(dynamic worksheet, int firstRow, int count)
        {
        }

        public override void DeleteExcelRows(dynamic worksheet, int[] rows)
        {
        }

        public override void DeleteExcelRange(dynamic worksheet, string range, int shift)
        {
        }

        /// <summary>
        /// Merge requests are accepted and ignored for every overload.
        /// </summary>
        public override void ExcelMerge(dynamic worksheet, string col, int startRow, int rowCount, bool merge, int orientation = 0)
        {
        }

        public override void ExcelMerge(dynamic worksheet, string range, bool merge, int orientation = 0)
        {
        }

        public override void ExcelMerge1(dynamic worksheet, string range)
        {
        }

        public override void ExcelMerge1(dynamic worksheet, int rowFrom, int colFrom, int rowTo, int colTo)
        {
        }

        /// <summary>
        /// Reports a height of 0 whatever the arguments, so callers sizing rows from it get no
        /// adjustment.
        /// </summary>
        public override double AutoFit_MergeCell(dynamic worksheet, string firstCell, string secondCell, double minHeight = -1, bool isDynamicColWidth = false,
            double proportionally = -1, bool isApply = true)
        {
            return 0;
        }

        public override double Height_Cell(dynamic worksheet, string cell, double minHeight = -1)
        {
            return 0;
        }

        /// <summary>
        /// Null here means no numeric value, whatever range is asked for.
        /// </summary>
        public override double? GetExcelValueAsDouble(dynamic worksheet, string range)
        {
            return null;
        }

        /// <summary>
        /// Both formula setters do nothing, and the getter below returns an empty string.
        /// </summary>
        public override void SetExcelFormula(dynamic worksheet, string range, string formula)
        {
        }

        public override string GetExcelFormula(dynamic worksheet, string range)
        {
            return "";
        }

        public override void SetExcelFormula(dynamic worksheet, int col, int row, string formula)
        {
        }

        public override void SetExcelSheetName(dynamic worksheet, params string[] names)
        {
        }

        /// <summary>
        /// Writing a single value does nothing in either overload, so any value sent through them
        /// is dropped.
        /// </summary>
        protected override void SetExcelValue(dynamic worksheet, string range, object value)
        {
        }

        protected override void SetExcelValue(dynamic worksheet, int col, int row, object value)
        {
        }

        public override void SetFontStyle(dynamic worksheet, string range, FontStyle fontStyle)
        {
        }

        /// <summary>
        /// Every address overload returns an empty string rather than a cell reference.
        /// </summary>
        public override string GetRangeAddress(dynamic worksheet, string range)
        {
            return "";
        }

        public override string GetRangeAddress(dynamic worksheet, int row, int col)
        {
            return "";
        }

        public override string GetRangeAddress(dynamic worksheet, int rowFrom, int colFrom, int rowTo, int colTo)
        {
            return "";
        }

        /// <summary>
        /// The bold, size, italic and colour setters that follow, in name, single-cell and
        /// rectangle forms, change nothing.
        /// </summary>
        public override void SetFontBold(dynamic worksheet, string range, bool set)
        {
        }

        public override void SetFontBold(dynamic worksheet, int row, int col, bool set)
        {
        }

        public override void SetFontBold(dynamic worksheet, int rowFrom, int colFrom, int rowTo, int colTo, bool set)
        {
        }

        public override void SetFontSize(dynamic worksheet, string range, int size)
        {
        }

        public override void SetFontSize(dynamic worksheet, int row, int col, int size)
        {
        }

        public override void SetFontSize(dynamic worksheet, int rowFrom, int colFrom, int rowTo, int colTo, int size)
        {
        }

        public override void SetFontItalic(dynamic worksheet, string range, bool set)
        {
        }

        public override void SetFontItalic(dynamic worksheet, int row, int col, bool set)
        {
        }

        public override void SetFontItalic(dynamic worksheet, int rowFrom, int colFrom, int rowTo, int colTo, bool set)
        {
        }

        public override void SetFontColor(dynamic worksheet, string range, Color color)
        {
        }

        public override void SetFontColor(dynamic worksheet, int row, int col, Color color)
        {
        }

        public override void SetFontColor(dynamic worksheet, int rowFrom, int colFrom, int rowTo, int colTo, Color color)
        {
        }

        public override void SetFontColor(dynamic worksheet, string range, int index)
        {
        }

        public override void SetFontColor(dynamic worksheet, int row, int col, int index)
        {
        }

        public override void SetFontColor(dynamic worksheet, int rowFrom, int colFrom, int rowTo, int colTo, int index)
        {
        }

        /// <summary>
        /// Background colour setters do nothing; the getters below always report 0.
        /// </summary>
        public override void SetBackgroundColor(dynamic worksheet, string range, Color color)
        {
        }

        public override void SetBackgroundColor(dynamic worksheet, int row, int col, Color color)
        {
        }

        public override void SetBackgroundColor(dynamic worksheet, int rowFrom, int colFrom, int rowTo, int colTo, Color color)
        {
        }

        public override void SetBackgroundColor(dynamic worksheet, string range, int index)
        {
        }

        public override void SetBackgroundColor(dynamic worksheet, int row, int col, int index)
        {
        }

        public override void SetBackgroundColor(dynamic worksheet, int rowFrom, int colFrom, int rowTo, int colTo, int index)
        {
        }

        public override int GetBackgroundColor(dynamic worksheet, string range)
        {
            return 0;
        }

        public override int GetBackgroundColor(dynamic worksheet, int row, int col)
        {
            return 0;
        }

        public override int GetBackgroundColor(dynamic worksheet, int rowFrom, int colFrom, int rowTo, int colTo)
        {
            return 0;
        }

        /// <summary>
        /// There is no active-sheet concept here, so this call does nothing.
        /// </summary>
        public override void SetActiveSheet(int worksheetNum)
        {
        }

        public override void SetPrintArea(dynamic worksheet, string pArea)
        {
        }

        /// <summary>
        /// Wrapping, orientation, width and alignment settings are ignored in every overload.
        /// </summary>
        public override void SetWrapText(dynamic worksheet, string range, bool set)
        {
        }

        public override void SetWrapText(dynamic worksheet, int row, int col, bool set)
        {
        }

        public override void SetWrapText(dynamic worksheet, int rowFrom, int colFrom, int rowTo, int colTo, bool set)
        {
        }

        public override void SetTextOrientation(dynamic worksheet, string range, int grad)
        {
        }

        public override void SetTextOrientation(dynamic worksheet, int row, int col, int grad)
        {
        }

        public override void SetTextOrientation(dynamic worksheet, int rowFrom, int colFrom, int rowTo, int colTo, int grad)
        {
        }

        public override void SetColumnWidth(dynamic worksheet, int row, int col, int width)
        {
        }

        public override void TextAligmentX(dynamic worksheet, string range, CrsExcelHelperBase.AligmentX aligment)
        {
        }

        public override void TextAligmentX(dynamic worksheet, int row, int col, CrsExcelHelperBase.AligmentX aligment)
        {
        }

        public override void TextAligmentY(dynamic worksheet, string range, CrsExcelHelperBase.AligmentY aligment)
        {
        }

        public override void TextAligmentY(dynamic worksheet, int row, int col, CrsExcelHelperBase.AligmentY aligment)
        {
        }

        /// <summary>
        /// Outer and inner border requests do nothing, whatever position, line type or colour is
        /// passed.
        /// </summary>
        public override void SetBordersOuter(dynamic worksheet, string range, CrsExcelHelperBase.BorderPosition bType, CrsExcelHelperBase.LineType type, int? color = null)
        {
        }

        public override void SetBordersOuter(dynamic worksheet, int row, int col, CrsExcelHelperBase.BorderPosition bType, CrsExcelHelperBase.LineType type, int? color = null)
        {
        }

        public override void SetBordersOuter(dynamic worksheet, int rowFrom, int colFrom, int rowTo, int colTo, CrsExcelHelperBase.BorderPosition bType,
             CrsExcelHelperBase.LineType type, int? color = null)
        {
        }

        public override void SetBordersInner(dynamic worksheet, string range, CrsExcelHelperBase.BorderPosition bType, CrsExcelHelperBase.LineType type, int? color = null)
        {
        }

        public override void SetBordersInner(dynamic worksheet, int row, int col, CrsExcelHelperBase.BorderPosition bType, CrsExcelHelperBase.LineType type, int? color = null)
        {
        }

        public override void SetBordersInner(dynamic worksheet, int rowFrom, int colFrom, int rowTo, int colTo, CrsExcelHelperBase.BorderPosition bType,
            CrsExcelHelperBase.LineType type, int? color = null)
        {
        }

        /// <summary>
        /// Character-level colour and bold requests do nothing, whatever the start and count.
        /// </summary>
        public override void SetCharactersColor(dynamic worksheet, string cell, int charFrom, int count, Color color)
        {
        }

        public override void SetCharactersColor(dynamic worksheet, int rowCell, int colCell, int charFrom, int count, Color color)
        {
        }

        public override void SetCharactersBold(dynamic worksheet, string cell, int charFrom, int count, bool bold = true)
        {
        }

        public override void SetCharactersBold(dynamic worksheet, int rowCell, int colCell, int charFrom, int count, bool bold = true)
        {
        }

        /// <summary>
        /// Returns an empty string, not null, so a caller testing for null never sees a missing
        /// value.
        /// </summary>
        public override dynamic GetExcelValue(dynamic worksheet, string range)
        {
            return "";
        }

        public override dynamic GetExcelValue(dynamic worksheet, int row, int col)
        {
            return "";
        }

        /// <summary>
        /// Row height reads return 0, and the setters below do nothing.
        /// </summary>
        public override double GetRowHeight(dynamic worksheet, string range)
        {
            return 0;
        }

        public override double GetRowHeight(dynamic worksheet, int row, int col)
        {
            return 0;
        }

        public override void SetRowHeight(dynamic worksheet, string range, double height)
        {
        }

        public override void SetRowHeight(dynamic worksheet, int row, int col, double height)
        {
        }

        /// <summary>
        /// Grouping, bulk value and formula writes, sheet colour and hiding are all ignored.
        /// </summary>
        public override void GroupRows(dynamic worksheet, int rowFrom, int rowTo)
        {
        }

        public override void SetExcelValues(dynamic worksheet, string range, object[,] values)
        {
        }

        public override void SetExcelValues(dynamic worksheet, int col1, int row1, int col2, int row2, object[,] values)
        {
        }

        public override void SetSheetColor(dynamic worksheet, Color color)
        {  
        }

        public override void SetExcelFormulaValues(dynamic worksheet, string range, object[,] values)
        {
        }

        public override void SetExcelFormulaValues(dynamic worksheet, int col1, int row1, int col2, int row2, object[,] values)
        {
        }

        public override void HideExcelRows(dynamic worksheet, int[] rows, bool hide)
        {
        }

        public override void HideExcelRows(dynamic worksheet, int startRow, int endRow, bool hide)
        {
        }

        public override void HideExcelColumns(dynamic worksheet, string[] cols, bool hide)
        {
        }

        /// <summary>
        /// Always reports 0 charts, whatever chart number is asked for.
        /// </summary>
        public override int GetChartsCount(dynamic worksheet, int numChart)
        {
            return 0;
        }

        /// <summary>
        /// Series assignments do nothing.
        /// </summary>
        public override void SetSeries(dynamic worksheet, int numChart, string series, string xSeries)
        {
        }

        #endregion

        /// <summary>
        /// Sets nothing; all state comes from TryCreateExcelFromTemplate, which must run before any
        /// other member.
        /// </summary>
        public CrsOpenXmlPptxHelper()
        {
        }
    }
}
