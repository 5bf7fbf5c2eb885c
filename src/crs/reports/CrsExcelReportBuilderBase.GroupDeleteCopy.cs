namespace crs.reports
{
    using System.ComponentModel.DataAnnotations;
    using System.Drawing;


    using model;
    using model.Reports;


    #region  --Базовый класс Excel-отчетов--
    /// <summary>
    /// Базовый класс Excel-отчетов
    /// </summary>
    internal abstract partial class CrsExcelReportBuilderBase : model.Reports.ReportBuilderBase
    {
        #region Методы
        /// <summary>
        /// Импорт высоты строки
        /// </summary>
        /// <param name="worksheet"></param>
        /// <param name="range"></param>
        /// <returns></returns>
        protected double GetRowHeight(dynamic worksheet, string range)
        {
            // The worksheet is dynamic, so a wrong member or argument type fails only at run time,
            // inside Builder, not at compile time.
            return Builder.GetRowHeight(worksheet, range);
        }

        /// <summary>
        /// Импорт высоты строки. row и col с 1
        /// </summary>
        /// <param name="worksheet"></param>
        /// <param name="row"></param>
        /// <param name="col"></param>
        /// <returns></returns>
        protected double GetRowHeight(dynamic worksheet, int row, int col)
        {
            // This overload takes a row and column pair instead of a range string. Both pass
            // straight to Builder with no offset, so callers must supply the numbering it expects.
            return Builder.GetRowHeight(worksheet, row, col);
        }

        /// <summary>
        /// Задать высоту строки
        /// </summary>
        /// <param name="worksheet"></param>
        /// <param name="range"></param>
        /// <param name="height"></param>
        protected void SetRowHeight(dynamic worksheet, string range, double height)
        {
            // The height is passed as given. Zero, negative or very large values are neither
            // clamped nor rejected here.
            Builder.SetRowHeight(worksheet, range, height);
        }

        /// <summary>
        /// Задать высоту строки
        /// </summary>
        /// <param name="worksheet"></param>
        /// <param name="row"></param>
        /// <param name="col"></param>
        /// <param name="height"></param>
        protected void SetRowHeight(dynamic worksheet, int row, int col, double height)
        {
            Builder.SetRowHeight(worksheet, row, col, height);
        }

        /// <summary>
        /// Задать цвет вкладки листа
        /// </summary>
        /// <param name="worksheet"></param>
        /// <param name="color"></param>
        public void SetSheetColor(dynamic worksheet, Color color)
        {
            Builder.SetSheetColor(worksheet, color);
        }

        /// <summary>
        /// Задать цвет вкладки листа
        /// </summary>
        /// <param name="worksheet"></param>
        /// <param name="hexColor"></param>
        public void SetLastSheetTabColor(dynamic worksheet, string hexColor)
        {
            // Unlike SetSheetColor, this takes the colour as a hex string, and it is handed on
            // without parsing or validation.
            Builder.SetLastSheetTabColor(worksheet, hexColor);
        }

        /// <summary>
        /// Импорт ячейки отчета в double?
        /// </summary>
        /// <param name="worksheet"></param>
        /// <param name="range"></param>
        /// <returns></returns>
        protected double? GetExcelValueAsDouble(dynamic worksheet, string range)
        {
            // A null result is possible by signature. Callers must handle it instead of assuming
            // every cell yields a number.
            return Builder.GetExcelValueAsDouble(worksheet, range);
        }

        /// <summary>
        /// Группировка строк
        /// </summary>
        /// <param name="worksheet"></param>
        /// <param name="rowFrom"></param>
        /// <param name="rowTo"></param>
        protected void GroupRows(dynamic worksheet, int rowFrom, int rowTo)
        {
            Builder.GroupRows(worksheet, rowFrom, rowTo);
        }

        /// <summary>
        /// Группировка столбцов
        /// </summary>
        /// <param name="worksheet"></param>
        /// <param name="columnFrom"></param>
        /// <param name="columnTo"></param>
        protected void GroupColumns(dynamic worksheet, int columnFrom, int columnTo)
        {
            Builder.GroupColumns(worksheet, columnFrom, columnTo);
        }

        /// <summary>
        /// Удаление строк excel. Номера строк с 1
        /// </summary>
        /// <param name="worksheet"></param>
        /// <param name="firstRow"></param>
        /// <param name="count"></param>
        protected void DeleteExcelRows(dynamic worksheet, int firstRow, int count)
        {
            Builder.DeleteExcelRows(worksheet, firstRow, count);
        }

        /// <summary>
        /// Удаление массива строк excel. Номера строк с 1
        /// </summary>
        /// <param name="worksheet"></param>
        /// <param name="delRows"></param>
        protected void DeleteExcelRows(dynamic worksheet, int[] delRows)
        {
            // The array goes to Builder as is. An empty, duplicate or unsorted list gets no
            // handling in this wrapper.
            Builder.DeleteExcelRows(worksheet, delRows);
        }

        /// <summary>
        /// Удаление части строки excel.
        /// </summary>
        protected void DeleteExcelRange(dynamic worksheet, string range, int shift)
        {
            // What the shift value means is left to Builder. This method only forwards it.
            Builder.DeleteExcelRange(worksheet, range, shift);
        }

        /// <summary>
        /// Удаление столбцов excel
        /// </summary>
        /// <param name="worksheet"></param>
        /// <param name="firstCol"></param>
        /// <param name="lastCol"></param>
        protected void DeleteExcelColumns(dynamic worksheet, string firstCol, string lastCol)
        {
            Builder.DeleteExcelColumns(worksheet, firstCol, lastCol);
        }

        /// <summary>
        /// Копирование части строк excel.
        /// Если вариант используется для вставки в пустую строку, то нужно явно вставить ссылку на эту же строку
        /// </summary>
        protected void CopyExcelRange(dynamic worksheet, string firstCol, int firstRow, string secondCol, int secondRow, string distCol, int distRow)
        {
            // Copying takes the shared Locker, so only one range copy or row copy runs at a time
            // across everything that locks on it. Other wrappers in this class call Builder
            // without taking the lock.
            lock (Locker)
            {

                // The source block runs from firstCol/firstRow to secondCol/secondRow and lands at
                // distCol/distRow. Arguments pass through unchecked, so their ranges and order are
                // whatever Builder accepts.
                Builder.CopyExcelRange(worksheet, firstCol, firstRow, secondCol, secondRow, distCol, distRow);
            }
        }

        /// <summary>
        /// Копирование (перемещение без Delete) батча строк. Строки идут подряд
        /// Если вариант используется для вставки в пустую строку, то нужно явно вставить ссылку на эту же строку
        /// </summary>
        protected void CopyExcelRows(dynamic worksheet, int firstRow, int secondRow, int count, bool withData = true)
        {
            // Same lock as CopyExcelRange, so a row copy and a range copy never run at once under
            // it. Calls made while holding the lock should not wait on another thread that also
            // needs Locker.
            lock (Locker)
            {

                // withData defaults to true. A caller passing false leaves the meaning of the flag
                // to Builder.
                Builder.CopyExcelRows(worksheet, firstRow, secondRow, count, withData);
            }
        }

        #endregion
    }

    #endregion
}
