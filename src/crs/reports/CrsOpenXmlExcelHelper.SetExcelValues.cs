/*
 * Writes values, formulas, cell styles and column outline levels into an Open XML spreadsheet,
 * addressed either by A1-style text or by 1-based column and row numbers. Text addresses are
 * parsed with ParseRange or ParseCell and converted with GetNumberByColumn; numeric ones are
 * turned back into letters with GetColumnByNumber. The worksheet argument is cast to dynamic, so
 * the runtime type picks the SetValue, SetValues and SetNewCellStyles overload. Formula setters
 * reuse the value path. Bad addresses and failed bulk writes are logged through TraceError instead
 * of throwing.
 */
using System;
using System.Drawing;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Worksheet = DocumentFormat.OpenXml.Spreadsheet.Worksheet;

namespace crs.reports {
    partial class CrsOpenXmlExcelHelper : CrsExcelHelperBase, IDisposable {

        /// <summary>
        /// A range such as "A1:C3" is tried first. A single cell becomes a one-cell rectangle whose
        /// two corners are the same. Text that parses as neither is ignored without any message.
        /// </summary>
        public override void SetCellStyle(object worksheet, string range, Int32? backGroundColor = null, Boolean? wrapText = null,
            Int32? newFontColor = null, String nNewFontType = null, Double? newFontSize = null,
            FontStyle[] fontStyle = null, PatternTypes patternType = CrsExcelHelperBase.PatternTypes.DntRead, Int32? patternColor = null,
            BorderPosition[] borderPositions = null, LineType borderLineType = LineType.None, Int32? borderColor = null) {
            string colLeft, colRight;
            Int32 rowLeft, rowRight;
            if (ParseRange(range, out colLeft, out rowLeft, out colRight, out rowRight)) {
                this.SetNewCellStyles((dynamic)worksheet, rowLeft, GetNumberByColumn(colLeft), rowRight, GetNumberByColumn(colRight), backGroundColor, wrapText, newFontColor, nNewFontType, newFontSize,
                    fontStyle, patternType, patternColor, borderPositions, borderLineType, borderColor);
            } else if (ParseCell(range, out colLeft, out rowLeft)) {
                this.SetNewCellStyles((dynamic)worksheet, rowLeft, GetNumberByColumn(colLeft), rowLeft, GetNumberByColumn(colLeft), backGroundColor, wrapText, newFontColor, nNewFontType, newFontSize,
                    fontStyle, patternType, patternColor, borderPositions, borderLineType, borderColor);
            }
        }

        public override void SetExcelFormula(object worksheet, string range, string formula) {
            // The formula text goes through the same path as a plain value.
            this.SetExcelValue(worksheet, range, formula);
        }

        public override void SetExcelFormula(object worksheet, int col, int row, string formula) {
            this.SetExcelValue(worksheet, col, row, formula);
        }

        protected override void SetExcelValue(object worksheet, string cellAddress, Object value) {
            string col;
            int row;
            if (ParseCell(cellAddress, out col, out row)) {
                this.SetValue((dynamic)worksheet, col, row, value);
            }
        }

        protected override void SetExcelValue(object worksheet, int col, int row, Object value) {
            // A zero or negative column or row is skipped silently.
            if ((col > 0) && (row > 0)) {
                this.SetValue((dynamic)worksheet, GetColumnByNumber(col), row, value);
            }
        }

        public override void GroupColumns(Object worksheet, int columnFrom, int columnTo) {

            // Works on the helper's _sheet field, not on the worksheet argument. A Column element
            // matches when its Min or Max falls within the range, or when it spans the whole
            // range. For columns 3 to 5, Min=4/Max=8 and Min=1/Max=10 both match. No new Column
            // elements are created, so only existing definitions get outline level 1.
            var cols = this._sheet.Worksheet.Descendants<Column>().Where(c => (c.Min >= columnFrom && c.Min <= columnTo) || (c.Max >= columnFrom && c.Max <= columnTo)
                    || (c.Min < columnFrom && c.Max > columnTo)).ToList();
            foreach (var col in cols) {
                col.OutlineLevel = 1;
            }
        }

        public override void SetExcelValues(object worksheet, string range, Object[,] values) {
            string colLeft, colRight;
            Int32 rowLeft, rowRight;
            if (ParseRange(range, out colLeft, out rowLeft, out colRight, out rowRight)) {
                // Uses SetValuesOptimized, which takes no worksheet argument. When it returns
                // false, the log records the target range and the array size, with rows from
                // GetLength(0) and columns from GetLength(1).
                if (!this.SetValuesOptimized(values, GetNumberByColumn(colLeft), rowLeft, GetNumberByColumn(colRight), rowRight)) {
                    this.TraceError($"Ошибка загрузки значений.(range string) PlaceRange = {colLeft}{rowLeft}:{colRight}{rowRight}, DataRange(rows/cols) = {values.GetLength(0)}/{values.GetLength(1)}");
                }
            } else {
                // Finds the sheet's 1-based position, which is used only in the error message. It
                // stays 0 if _sheetPart is not among the sheets.
                var sheets = this._excel.WorkbookPart.Workbook.Sheets.Descendants<Sheet>().ToList();
                int position = 0;
                if (sheets.Contains(this._sheetPart)) {
                    position = sheets.IndexOf(this._sheetPart) + 1;
                }

                this.TraceError(
                    $"Неверно задан формат диапазона. Лист {position}, диапазон {range}, массив данных {values.GetLength(0)}Х{values.GetLength(1)}");
            }
        }

        public override void SetExcelValues(object worksheet, int col1, int row1, int col2, int row2, Object[,] values) {
            // Needs a positive top-left corner and a rectangle that is not inverted. For example,
            // col1=3 with col2=2 logs an error and writes nothing.
            if ((col1 > 0) && (row1 > 0) && (col2 >= col1) && (row2 >= row1)) {
                if (!this.SetValues((dynamic)worksheet, values, col1, row1, col2, row2)) {
                    this.TraceError($"Ошибка загрузки значений.(range int) PlaceRange = {GetColumnByNumber(col1)}{row1}:{GetColumnByNumber(col2)}{row2}, DataRange(rows/cols) = {values.GetLength(0)}/{values.GetLength(1)}");
                }
            } else {
                this.TraceError("Неверно задан формат диапазона.");
            }
        }

        public override void SetExcelFormulaValues(object worksheet, string range, Object[,] values) {
            // Formula arrays are written through the same range path as values.
            this.SetExcelValues(worksheet, range, values);
        }
    }
}
