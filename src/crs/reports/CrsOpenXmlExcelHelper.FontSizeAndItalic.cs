/*
 * Applies font size, italic and outer-border changes to worksheet cells by turning every address
 * form into one rectangular row-and-column call. String addresses are parsed first as a range,
 * then as a single cell, and a single cell becomes a range whose two corners are the same. Font
 * size and italic ranges end in SetNewCellStyles with only the matching named argument set. Each
 * cast to dynamic leaves the overload choice to run time, based on the worksheet's actual type.
 */
using System;
using System.Drawing;
using System.IO;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using NPOI.XSSF.UserModel;
using LinqToDB;
using Cell = DocumentFormat.OpenXml.Spreadsheet.Cell;
using Hyperlink = DocumentFormat.OpenXml.Spreadsheet.Hyperlink;
using Path = System.IO.Path;
using FontStyle = System.Drawing.FontStyle;

namespace crs.reports {
    internal partial class CrsOpenXmlExcelHelper : CrsExcelHelperBase, IDisposable {
        public override void SetFontSize(object worksheet, string range, int size) {
            // The text part of each corner goes through GetNumberByColumn into the column
            // position, and the integer part goes into the row position.
            if (ParseRange(range, out string rowFrom, out int colFrom, out string rowTo, out int colTo))
                SetFontSize((dynamic)worksheet, colFrom, GetNumberByColumn(rowFrom), colTo, GetNumberByColumn(rowTo), size);
            else {
                // If the text is not a range, it is tried as a single cell; an address that
                // neither parser accepts changes nothing.
                if (ParseCell(range, out rowFrom, out int rowOrCol))
                    SetFontSize((dynamic)worksheet, rowOrCol, GetNumberByColumn(rowFrom), rowOrCol, GetNumberByColumn(rowFrom), size);
            }
        }
        public override void SetFontSize(object worksheet, int row, int col, int size) {
            SetFontSize((dynamic)worksheet, row, col, row, col, size);
        }
        public override void SetFontSize(object worksheet, int rowFrom, int colFrom, int rowTo, int colTo, int size) {
            SetNewCellStyles((dynamic)worksheet, rowFrom, colFrom, rowTo, colTo, newFontSize: size);
        }
        public override void SetFontItalic(object worksheet, string range, bool set) {
            if (ParseRange(range, out string rowFrom, out int colFrom, out string rowTo, out int colTo))
                SetFontItalic((dynamic)worksheet, colFrom, GetNumberByColumn(rowFrom), colTo, GetNumberByColumn(rowTo), set);
            else {
                // A single cell goes through the four-argument overload, which repeats it as both
                // corners.
                if (ParseCell(range, out rowFrom, out int rowOrCol))
                    SetFontItalic((dynamic)worksheet, rowOrCol, GetNumberByColumn(rowFrom), set);
            }
        }
        public override void SetFontItalic(object worksheet, int row, int col, bool set) {
            SetFontItalic((dynamic)worksheet, row, col, row, col, set);
        }
        public override void SetFontItalic(object worksheet, int rowFrom, int colFrom, int rowTo, int colTo, bool set) {
            // Clearing italic passes a one-element array holding the default FontStyle value,
            // Regular, not an empty array.
            FontStyle[] newFontStyle = set ? new[] { FontStyle.Italic } : new FontStyle[1];
            SetNewCellStyles((dynamic)worksheet, rowFrom, colFrom, rowTo, colTo, fontStyle: newFontStyle);
        }

        /// <summary>
        /// The outer border of one cell is drawn as a range whose two corners are that cell.
        /// </summary>
        public override void SetBordersOuter(object worksheet, int row, int col, BorderPosition bType, LineType type, int? color = null) {
            SetBordersOuter((dynamic)worksheet, row, col, row, col, bType, type, color);
        }
    }
}
