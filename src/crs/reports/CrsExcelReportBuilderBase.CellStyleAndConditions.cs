/*
 * Gives report builders worksheet operations: column visibility, underlining, conditional
 * formatting, cell styles, chart series and drawing-object removal. Each one is forwarded
 * unchanged to Builder. Nothing is stored here, and every method passes its arguments through in
 * the order it received them. Because the worksheet parameter is dynamic, each forwarding call is
 * bound at run time. If a Builder overload stops matching these arguments, the failure is a
 * runtime binder exception rather than a compile error.
 */
using System.Drawing;
using crs.model.Reports;

namespace crs.reports
{
    internal abstract partial class CrsExcelReportBuilderBase : ReportBuilderBase
    {
        /// <summary>
        /// Скрывает или показывает колонки в Excel
        /// </summary>
        /// <param name="worksheet"></param>
        /// <param name="cols"></param>
        /// <param name="hide"></param>
        public void HideExcelColumns(dynamic worksheet, string[] cols, bool hide)
        {
            // The same call serves both hiding and showing, chosen by hide. The cols array is
            // passed on without any check, so an empty or null array reaches Builder as is.
            Builder.HideExcelColumns(worksheet, cols, hide);
        }

        //выделение подчеркиванием для диапазона ячеек
        public void SetTextUnderline(dynamic worksheet, string range, bool underline = true)
        {
            // The range string is passed through unparsed. Callers that want underlining turned
            // off must pass false explicitly, because the default is true.
            Builder.SetTextUnderline(worksheet, range, underline);
        }

        //выделение подчеркиванием для ячейки
        public void SetTextUnderline(dynamic worksheet, int row, int col, bool underline = true)
        {
            // The single-cell form takes row before col, matching the range overload below.
            Builder.SetTextUnderline(worksheet, row, col, underline);
        }

        //выделение подчеркиванием для диапазона ячеек
        public void SetTextUnderline(dynamic worksheet, int rowFrom, int colFrom, int rowTo, int colTo, bool underline = true)
        {
            // Corners are given as rowFrom, colFrom, rowTo, colTo. The integer SetCellStyle
            // overload takes colFrom, rowFrom first, so the same four numbers, such as 1, 2, 3, 4,
            // name different rectangles in the two methods.
            Builder.SetTextUnderline(worksheet, rowFrom, colFrom, rowTo, colTo, underline);
        }

        //условное форматирование для диапазона
        public void SetConditionRule(dynamic worksheet, string[] ranges, string condition,
            CrsExcelHelperBase.ConditionTypes type = CrsExcelHelperBase.ConditionTypes.Expression,
            CrsExcelHelperBase.PatternTypes patternType = CrsExcelHelperBase.PatternTypes.None,
            int? textColor = null, int? backGroundColor = null, int? patternColor = null)
        {
            // Every argument is passed explicitly, so the defaults declared here (Expression, None
            // and null colours) are what Builder receives when callers omit them. Builder's own
            // defaults never take effect. One condition is applied to each address in ranges.
            Builder.SetConditionRule(worksheet, ranges, condition, type, patternType, textColor, backGroundColor,
                patternColor);
        }

        /// <summary>
        /// Метод для задания стиля ячейке Excel
        /// </summary>
        /// <param name="worksheet"></param>
        /// <param name="col"></param>
        /// <param name="row"></param>
        /// <param name="backGroundColor"></param>
        /// <param name="wrapText"></param>
        /// <param name="newFontColor"></param>
        /// <param name="nNewFontType"></param>
        /// <param name="newFontSize"></param>
        /// <param name="fontStyle"></param> 
        /// <param name="patternType"></param>
        /// <param name="patternColor"></param>
        /// <param name="borderPositions"></param>
        /// <param name="borderLineType"></param>
        /// <param name="borderColor"></param>
        public void SetCellStyle(dynamic worksheet, string col, int row, int? backGroundColor = null, bool? wrapText = null,
            int? newFontColor = null, string nNewFontType = null, double? newFontSize = null, FontStyle[] fontStyle = null, CrsExcelHelperBase.PatternTypes patternType = CrsExcelHelperBase.PatternTypes.DntRead, int? patternColor = null, CrsExcelHelperBase.BorderPosition[] borderPositions = null, CrsExcelHelperBase.LineType borderLineType = CrsExcelHelperBase.LineType.None, int? borderColor = null)
        {
            // All fourteen values are forwarded, so the defaults declared here are the ones in
            // effect, for example patternType DntRead and borderLineType None. Null colours, fonts
            // and border arrays are passed on for Builder to interpret. The cell is addressed by a
            // column string plus a row number.
            Builder.SetCellStyle(worksheet, col, row, backGroundColor, wrapText, newFontColor, nNewFontType, newFontSize, fontStyle, patternType, patternColor, borderPositions, borderLineType, borderColor);
        }
        //range вида $A$1:$D$1
        public void SetCellStyle(dynamic worksheet, string range, int? backGroundColor = null, bool? wrapText = null,
            int? newFontColor = null, string nNewFontType = null, double? newFontSize = null, FontStyle[] fontStyle = null, CrsExcelHelperBase.PatternTypes patternType = CrsExcelHelperBase.PatternTypes.DntRead, int? patternColor = null, CrsExcelHelperBase.BorderPosition[] borderPositions = null, CrsExcelHelperBase.LineType borderLineType = CrsExcelHelperBase.LineType.None, int? borderColor = null)
        {
            // The range text is forwarded without parsing or validation.
            Builder.SetCellStyle(worksheet, range, backGroundColor, wrapText, newFontColor, nNewFontType, newFontSize, fontStyle, patternType, patternColor, borderPositions, borderLineType, borderColor);
        }

        public void SetCellStyle(dynamic worksheet, int colFrom, int rowFrom, int colTo, int rowTo, int? backGroundColor = null, bool? wrapText = null,
            int? newFontColor = null, string nNewFontType = null, double? newFontSize = null, FontStyle[] fontStyle = null, CrsExcelHelperBase.PatternTypes patternType = CrsExcelHelperBase.PatternTypes.DntRead, int? patternColor = null, CrsExcelHelperBase.BorderPosition[] borderPositions = null, CrsExcelHelperBase.LineType borderLineType = CrsExcelHelperBase.LineType.None, int? borderColor = null)
        {
            // Column comes before row in both corners, the opposite of the four-integer
            // SetTextUnderline overload.
            Builder.SetCellStyle(worksheet, colFrom, rowFrom, colTo, rowTo, backGroundColor, wrapText, newFontColor,
                nNewFontType, newFontSize, fontStyle, patternType, patternColor, borderPositions, borderLineType, borderColor);
        }

        /// <summary>
        /// Задает серию X графика на листе
        /// </summary>
        /// <param name="worksheet"></param>
        /// <param name="chartNum"></param>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        public void SetChartXSeries(dynamic worksheet, int chartNum, string oldValue, string newValue)
        {
            // The chart is chosen by chartNum. The oldValue and newValue strings go to Builder
            // untouched, and Builder does any matching of oldValue.
            Builder.SetChartXSeries(worksheet, chartNum, oldValue, newValue);
        }

        public void RemoveDrawObjectsFromSheet(dynamic worksheet, int[] objectNums)
        {
            // The objectNums array is forwarded as is, so its order, duplicates or emptiness are
            // left to Builder.
            Builder.RemoveDrawObjectsFromSheet(worksheet, objectNums);
        }

    }
}
