/*
 * Applies color, bold or underline to a span of characters inside a cell's shared string, and
 * merges cell ranges, on worksheets that arrive as object and are dispatched dynamically. The
 * public overloads check that column and row are positive, the start is not negative and the count
 * is positive, then convert column letters with GetNumberByColumn. Input that fails these checks
 * does nothing. Every merge overload ends in the integer ExcelMerge1, which hands the rectangle to
 * MergeUnmergeCells.
 */
using System;
using System.Drawing;

namespace crs.reports
{
	internal partial class CrsOpenXmlExcelHelper : CrsExcelHelperBase, IDisposable
	{
		public override void SetCharactersColor(object worksheet, int rowCell, int colCell, int charFrom, int count, Color color)
		{
			// Arguments arrive row first but are passed column first, and the color goes as a
			// packed ARGB integer.
			if (colCell > 0 && rowCell > 0 && charFrom >= 0 && count > 0)
				SetSharedStringRichTextParameters((dynamic)worksheet, colCell, rowCell, charFrom, count, color.ToArgb());
		}
		public override void SetCharactersBold(object worksheet, string cell, int charFrom, int count, bool bold = true)
		{
			// Text that does not parse as a cell is dropped, and the integer overload does the
			// range checks.
			if (ParseCell(cell, out var col, out var row))
				SetCharactersBold((dynamic)worksheet, GetNumberByColumn(col), row, charFrom, count, bold);
		}

		public override void SetCharactersBold(object worksheet, int col, int row, int charFrom, int count,
			bool bold = true)
		{
			if (col > 0 && row > 0 && charFrom >= 0 && count > 0)
				SetSharedStringRichTextParameters((dynamic)worksheet, col, row, charFrom, count, null, bold);
		}

		public override void SetCharactersUnderline(object worksheet, int col, int row, int charFrom, int count, bool underline = true)
		{
			if (col > 0 && row > 0 && charFrom >= 0 && count > 0)
				SetSharedStringRichTextParameters((dynamic)worksheet, col, row, charFrom, count, null, underline: underline);
		}

		public override void ExcelMerge(object worksheet, string col, int startRow, int rowCount, bool merge, int orientation = 0)
		{
			// Merges one column downward, so "B", 3, 4 covers column 2, rows 3 to 6; a rowCount
			// below 2 does nothing.
			if (GetNumberByColumn(col) > 0 && startRow > 0 && rowCount > 1)
				ExcelMerge1((dynamic)worksheet, GetNumberByColumn(col), startRow, GetNumberByColumn(col),
					startRow + rowCount - 1);
		}

		public override void ExcelMerge(object worksheet, string range, bool merge, int orientation = 0)
		{
			// Parts separated by semicolons are tried as a range first, then as a single cell with
			// both corners equal; parts matching neither are skipped.
			var ranges = range.Split(';');
			foreach (var r in ranges)
			{
				if (ParseNamedRange(r, out var colFrom, out var rowFrom, out var colTo, out var rowTo))
				{
					ExcelMerge1((dynamic)worksheet, GetNumberByColumn(colFrom), rowFrom, GetNumberByColumn(colTo), rowTo);
				}
				else if (ParseNamedCell(r, out var col, out var row))
				{
					ExcelMerge1((dynamic)worksheet, GetNumberByColumn(col), row, GetNumberByColumn(col), row);
				}
			}
		}

		public override void ExcelMerge1(object worksheet, string range)
		{
			if (ParseRange(range, out var col1, out var row1, out var col2, out var row2))
				ExcelMerge1((dynamic)worksheet, GetNumberByColumn(col1), row1, GetNumberByColumn(col2), row2);
		}

		public override void ExcelMerge1(object worksheet, int colFrom, int rowFrom, int colTo, int rowTo)
		{
			// The dynamic cast picks the MergeUnmergeCells overload at run time from the
			// worksheet's actual type.
			MergeUnmergeCells((dynamic)worksheet, colFrom, rowFrom, colTo, rowTo);
		}
	}

}
