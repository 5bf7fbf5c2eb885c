using System.Drawing;

namespace crs.reports
{
    using crs.model.Reports;

    /// <summary>
    /// Базовый класс для плоских Excel отчетов
    /// </summary>
    internal abstract partial class CrsExcelReportBuilderBase : ReportBuilderBase
    {
        #region методы

        #region работа с ячейками

        /// <summary>
        /// Делает вставку строк, копируя данные из последней вставленной строки
        /// </summary>
        /// <param name="worksheet"></param>
        /// <param name="firstRow"></param>
        /// <param name="secondRow"></param>
        /// <param name="count"></param>
        protected void InsertExcelRows(dynamic worksheet, int firstRow, int secondRow, int count = 1)
        {
            // Row insertion changes the layout that every later edit on the workbook relies on, so
            // the call runs under Locker. No other structural edit from this class can then
            // interleave with it.
            lock (Locker)
            {
                Builder.InsertExcelRows(worksheet, firstRow, secondRow, count);
            }
        }

        /// <summary>
        ///  делаес копирование строк обратоно
        /// </summary>
        /// <param name="worksheet"></param>
        /// <param name="firstRow"></param>
        /// <param name="secondRow"></param>
        /// <param name="count"></param>
        protected void CopyExcelRows2(dynamic worksheet, int firstRow, int secondRow, int count)
        {
            // CopyExcelRows2 holds the same Locker as InsertExcelRows, so a row copy and a row
            // insert never run at the same time through this class.
            lock (Locker)
            {
                Builder.CopyExcelRows2(worksheet, firstRow, secondRow, count);
            }
        }

        /// <summary>
        /// копирует столбцы
        /// </summary>
        /// <param name="worksheet"></param>
        /// <param name="firstCol"></param>
        /// <param name="secondCol"></param>
        /// <param name="count"></param>
        protected void CopyExcelColumns(dynamic worksheet, string firstCol, string secondCol, int count)
        {
            // Column copies shift cell addresses, so they are serialized on Locker together with
            // the row and sheet edits.
            lock (Locker)
            {
                Builder.CopyExcelColumns(worksheet, firstCol, secondCol, count);
            }
        }

        /// <summary>
        /// Копирует столбец с одной страницы на другую
        /// </summary>
        protected void CopyExcelColumnsToAnotherSheet(dynamic fromWorksheet, dynamic toWorksheet, 
            string firstCol, string secondCol, string pasteCol)
        {
            // The copy touches two worksheets. One lock around the whole call keeps either sheet
            // from being edited through this class halfway through the copy.
            lock (Locker)
            {
                Builder.CopyExcelColumnsToAnotherSheet(fromWorksheet, toWorksheet, firstCol, secondCol, pasteCol);
            }
        }

        /// <summary>
        /// Копирование листа
        /// </summary>
        protected void CopyExcelSheet(int numCopySheet, int count)
        {
            // Sheet copies change sheet numbering. numCopySheet and the other sheet indices are
            // read against the workbook as it stands when the lock is taken.
            lock (Locker)
            {
                Builder.CopyExcelSheet(numCopySheet, count);
            }
        }

        /// <summary>
        /// Удаление Excel листов
        /// </summary>
        protected void RemoveExcelSheets(int[] sheetsForDelete)
        {
            // Deleting sheets renumbers the remaining ones. Running under Locker keeps other
            // locked sheet operations from seeing the indices in sheetsForDelete partway through
            // the deletion.
            lock (Locker)
            {
                Builder.RemoveExcelSheets(sheetsForDelete);
            }
        }
        /// <summary>
        /// Копирование листа перед книгой
        /// </summary>
        protected void CopyExcelSheetBefore(int numCopySheet, int numBeforeSheet, int count)
        {
            // numBeforeSheet is taken from the same numbering as numCopySheet. Holding the lock
            // keeps both indices consistent for the duration of the call.
            lock (Locker)
            {
                Builder.CopyExcelSheetBefore(numCopySheet, numBeforeSheet, count);
            }
        }
        /// <summary>
        /// создает TC листы
        /// </summary>
        /// <param name="count">Кол-во листов, которые вы хотите заполнить (для отчета)</param>
        protected void CopyExcelSheets(int count)
        {
            // CopyExcelSheets takes only count, so it works from the workbook's current sheet set.
            // The lock keeps that set from changing during the copy.
            lock (Locker)
            {
                Builder.CopyExcelSheets(count);
            }
        }

        /// <summary>
        /// объединяет ячейки на одном Excel листе
        /// </summary>
        /// <param name="worksheet"></param>
        /// <param name="col"></param>
        /// <param name="startRow"></param>
        /// <param name="rowCount"></param>
        /// <param name="merge"></param>
        /// <param name="orientation"></param>
        protected void ExcelMerge(dynamic worksheet, string col, int startRow, int rowCount, bool merge = true, int orientation = 0)
        {
            // Merging is passed on without Locker, unlike the row, column and sheet edits above,
            // so the lock does not serialize merges with those edits.
            Builder.ExcelMerge(worksheet, col, startRow, rowCount, merge, orientation);
        }

        /// <summary>
        /// объединяем ячейки с регламентом
        /// че объединять описывается в пераметре range 
        /// </summary>
        protected void ExcelMerge(dynamic worksheet, string range, bool merge = true, int orientation = 0)
        {
            Builder.ExcelMerge(worksheet, range, merge, orientation);
        }

        /// <summary>
        /// объединяем ячейки 
        /// </summary>
        protected void ExcelMerge1(dynamic worksheet, string range)
        {
            Builder.ExcelMerge1(worksheet, range);
        }

        /// <summary>
        /// объединяем ячейки 
        /// </summary>
        protected void ExcelMerge1(dynamic worksheet, int rowFrom, int colFrom, int rowTo, int colTo)
        {
            Builder.ExcelMerge1(worksheet, rowFrom, colFrom, rowTo, colTo);
        }

        /// <summary>
        /// Автоподбор высоты объединенных ячеек
        /// </summary>
        protected double AutoFit_MergeCell(dynamic worksheet, string firstCell, string secondCell, 
            double minHeight = -1, bool isDynamicColWidth = false, double proportionally = -1, bool isApply = true)
        {
            // The fitted height is returned to the caller. minHeight and proportionally default to
            // -1, and those values are handed to Builder unchanged.
            return Builder.AutoFit_MergeCell(worksheet, firstCell, secondCell, minHeight, 
                isDynamicColWidth, proportionally, isApply);
        }
        /// <summary>
        /// Height_Cell forwards minHeight, which defaults to -1, and returns the height value that
        /// Builder gives back.
        /// </summary>
        protected double Height_Cell(dynamic worksheet, string cell, double minHeight = -1)
        {
            return Builder.Height_Cell(worksheet, cell, minHeight);
        }

        #endregion

        #region прочие экселевские

        /// <summary>
        /// устанавливает стиль шрифта
        /// </summary>
        public void SetFontStyle(dynamic worksheet, string range, FontStyle fontStyle)
        {
            // SetFontStyle is public and runs without Locker.
            Builder.SetFontStyle(worksheet, range, fontStyle);
        }

        /// <summary>
        /// Скрытие строк в Эксель
        /// </summary>
        public void HideExcelRows(dynamic worksheet, int[] rows, bool hide)
        {
            // The rows array is passed through as given. Passing hide as false sends the same rows
            // to Builder to be shown again.
            Builder.HideExcelRows(worksheet, rows, hide);
        }

        /// <summary>
        /// Скрытие строк в Эксель
        /// </summary>
        public void HideExcelRows(dynamic worksheet, int startRow, int endRow, bool hide)
        {
            // The startRow and endRow bounds are handed to Builder unchecked. This overload also
            // runs without Locker.
            Builder.HideExcelRows(worksheet, startRow, endRow, hide);
        }

        #endregion

        #endregion
    }
}
