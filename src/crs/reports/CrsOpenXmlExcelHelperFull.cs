/*
 * Makes sure the worksheet has Row and Cell elements for a block of row and column positions,
 * writes values into them and applies styles. GetCellMatrix turns a range into sets of row and
 * column numbers, creates any missing rows and cells in the sheet data, then re-sorts them.
 * SetNewCellStyles passes the resulting cells to SetCellStyles. SetValues and GetOrCreateCell
 * insert new rows before the next higher RowIndex and keep cells in reference order. Cells are
 * ordered by the length of the reference, then by its text, so "B2" (key "2B2") comes before "AA2"
 * (key "3AA2").
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using CodeJam;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Font = DocumentFormat.OpenXml.Spreadsheet.Font;
using Border = DocumentFormat.OpenXml.Spreadsheet.Border;
using crs.Helpers;

namespace crs.reports
{
	internal partial class CrsOpenXmlExcelHelper : CrsExcelHelperBase, IDisposable
	{
		#region Get-/Build-ing grid

		/// <summary> Analyzes worksheet and builds 2D matrix of cells that already exist. Creates missing ones. </summary>
		/// <param name="rowsAndCells">Number of rows and their cells to process </param>
		/// <returns>Dictionary with rowIndex as Key and dictionary of cellIndex/cell as Value</returns>
		private Dictionary<int, Dictionary<int, Cell>> GetCellMatrix(
			Dictionary<int, HashSet<int>> rowsAndCells)
		{
			var ws = _sheet.Worksheet;
			var sd = _sheetData;
			var rowIndexes = rowsAndCells.Select(x => x.Key).CrsToHashSet();
			// Existing rows among the requested indexes, keyed by RowIndex; ToDictionary throws if
			// two rows share the same RowIndex.
			var rowsInWs = ws.Descendants<Row>().Where(r => rowIndexes.Contains((int)r.RowIndex.Value)).ToDictionary(r => (int)r.RowIndex.Value);

            // Create empty Row elements if not exists
			foreach (var rowIndex in rowIndexes)
			{
				if (!rowsInWs.ContainsKey(rowIndex))
				{
					// New rows are appended at the end of the sheet data, so they can be out of
					// order until SortRowsAndCells runs below.
					var row = new Row { RowIndex = (UInt32)rowIndex };
					rowsInWs[rowIndex] = row;
					sd.Append(row);
				}
			}

			var wsMatrix = new Dictionary<int, Dictionary<int, Cell>>();
			var cellReferenceNameRegex = new Regex(@"([a-zA-Z]+)([0-9]+)");

			foreach (KeyValuePair<int, Row> r in rowsInWs)
			{
				var rowIndex = r.Key;
				var row = r.Value;
				var expectedCellIndexes = rowsAndCells[rowIndex];
				// Column numbers come from the letter part of each CellReference (regex group 1).
				// Cells outside the expected set are left out of the result but stay in the row.
				var cells = row.Elements<Cell>()
					.Select(x=> (GetNumberByColumn(cellReferenceNameRegex.Match(x.CellReference.Value).Groups[1].Value), x))
					.Where(x=> expectedCellIndexes.Contains(x.Item1))
					.ToDictionary(x=>x.Item1, x=>x.Item2);

				var missedCellIndexes = expectedCellIndexes.Where(x => !cells.ContainsKey(x));
				foreach (var cellIndex in missedCellIndexes)
				{
					// The reference is the column letters from GetColumnByNumber followed by the
					// row's RowIndex. The cell is appended at the end of the row and is reordered
					// later.
					var cellReferenceName = GetColumnByNumber(cellIndex) + row.RowIndex;
					var cell = new Cell { CellReference = cellReferenceName };
					cells[cellIndex] = cell;
					row.Append(cell);
				}

				wsMatrix[rowIndex] = cells;
			}
			// Needed because rows and cells created above were appended rather than inserted in
			// position.
			SortRowsAndCells(ws, sd);

			return wsMatrix;
		}

		private Dictionary<int, Dictionary<int, Cell>> GetCellMatrix(int colFrom, int colTo, int rowFrom, int rowTo)
		{
			// Since we know number of rows and cell in each row
			// building matirix of row-cells with consecutive indexes
			var rowsAndCells = new Dictionary<int, HashSet<int>>();
			// Example: colFrom 2, colTo 3, rowFrom 1, rowTo 2 gives {1: {2, 3}, 2: {2, 3}}. An
			// empty range gives an empty matrix.
			for (var r = rowFrom; r <= rowTo; r++)
			{
				var cells = new HashSet<int>();
				rowsAndCells[r] = cells;
				for (var c = colFrom; c <= colTo; c++)
					cells.Add(c);
			}

			return GetCellMatrix(rowsAndCells);
		}

		#endregion

		private void SortRowsAndCells(Worksheet worksheet, SheetData sheetData)
		{
			// The rows are copied to a list first because the loop removes them and appends them
			// again. Appending them in ascending RowIndex order leaves the sheet data sorted.
			foreach (var row in worksheet.Descendants<Row>().OrderBy(x => x.RowIndex).ToList())
			{
				var array = row.Elements<Cell>().ToArray().OrderBy(f => f.CellReference.Value.Length.ToString() + f.CellReference.Value);
				row.RemoveAllChildren<Cell>();
				foreach (var item in array)
					row.AppendChild(item);

				//помещаем строку в SheetData в соответствии с индексом
				sheetData.RemoveChild(row);
				sheetData.Append(row);
			}

		}

		/// <summary>
		/// Writes nothing and returns false unless obj matches the range exactly. For example, rows
		/// 3..4 and columns 1..3 need a [2, 3] array. obj is indexed relative to rowFrom and
		/// colFrom.
		/// </summary>
		private bool SetValues(dynamic worksheet, object[,] obj, int colFrom, int rowFrom, int colTo = 0, int rowTo = 0)
		{
			if (obj.GetLength(0) == rowTo - rowFrom + 1 && obj.GetLength(1) == colTo - colFrom + 1)
			{
				// Once no existing row lies after r, every later row in the range must be new as
				// well, so lookups are skipped and rows are simply appended.
				bool secondary = false;
				var rows = _sheet.Worksheet.Descendants<Row>().ToList();
				var cols = _sheet.Worksheet.Descendants<Column>()
					.Where(f => f.Style != null)
					.ToArray();
				for (var r = rowFrom; r <= rowTo; r++)
				{
					Row newRow = null;

					//see if first Row with RowIndex == r exists check
					if (!secondary)
						newRow = rows.FirstOrDefault(f => f.RowIndex == r);

					//if null = create
					if (newRow == null)
					{
						newRow = new Row { RowIndex = (uint)r };
						if (!secondary)
						{
							// The new row goes before the existing row with the smallest RowIndex
							// greater than r, which keeps the rows in order.
							var nraf = rows.Where(f => f.RowIndex > r).ToList();
							if (nraf.Any())
								_sheetData?.InsertBefore(newRow, nraf.MinBy(f => f.RowIndex.Value).FirstOrDefault());
							else
							{
								secondary = true;
								_sheetData.Append(newRow);
							}
						}
						else
						{
							_sheetData.Append(newRow);
						}
					}

					var newRowCells = newRow.Elements<Cell>().ToList();
					var prop = newRowCells.Any();

					for (var c = colFrom; c <= colTo; c++)
					{
						SetValue(worksheet, GetColumnByNumber(c), r, obj[r - rowFrom, c - colFrom]);
					}

					// sort all cell
					var Array =
						 newRow.Elements<Cell>().ToArray()
							 .OrderBy(f => f.CellReference.Value.Length.ToString() + f.CellReference.Value);
					newRow.RemoveAllChildren<Cell>();
					foreach (var item in Array)
						newRow.AppendChild(item);
				}

				return true;
			}
			else
			{
				return false;
			}
		}


        /// <summary>
        /// Returns true when the cell was found or was added to a row that already existed. When
        /// the row itself is missing and createIfNotExist is set, the row and cell are created and
        /// cell is set, but the method still returns false.
        /// </summary>
        private bool GetOrCreateCell(object worksheet, string col, int row, out Cell cell, bool createIfNotExist = true)
        {
            var ws = _sheet.Worksheet;
            var rRow = ws.Descendants<Row>().FirstOrDefault(r => r.RowIndex == row);
            var colNum = GetNumberByColumn(col);
            // Finds the column definition whose Min..Max span covers colNum. Its Style becomes the
            // StyleIndex of any cell created here.
            var oCol = ws.Descendants<Column>().FirstOrDefault(f => f.Min <= colNum && !(f.Max < colNum));

            // if cells row does not exist, insert it before the row with the next bigger index
            if (rRow == null)
            {
                if (!createIfNotExist)
                {
                    cell = null;
                    return false;
                }
                rRow = new Row { RowIndex = (uint)row };
                cell = new Cell { CellReference = col + row };

                if (oCol?.Style != null)
                    cell.StyleIndex = oCol.Style;
                rRow.Append(cell);

                // Keeps row order by inserting before the first row with a higher index, or
                // appending when none exists.
                var toBef = ws.Descendants<Row>().Where(f => f.RowIndex > row).OrderBy(f => f.RowIndex.Value).FirstOrDefault();
                if (toBef != null)
                    _sheetData?.InsertBefore(rRow, toBef);
                else
                    _sheetData.Append(rRow);

                return false;
            }
            // if row exists, we have access to its cells
            // make sure we are dealing with IEnumerable type
            var rCells = rRow.Elements<Cell>();

            // find cell with the given index starting from the first
            cell = rCells.FirstOrDefault(c => c.CellReference.Value == col + row);

            // if cell exists, return it
            if (cell != null)
                return true;

            // otherwise, create cell and insert it before next highest cell
            if (createIfNotExist)
            {
	            cell = new Cell { CellReference = col + row };
	            if (oCol?.Style != null)
		            cell.StyleIndex = oCol.Style;

	            // Finds the first cell whose length-prefixed reference sorts after the new one.
	            // For example, "B2" (key "2B2") goes before "AA2" (key "3AA2").
	            var refCell = rRow.Elements<Cell>()
		            .Where(f => string.CompareOrdinal(f.CellReference.Value.Length.ToString() + f.CellReference.Value, (col + row).Length.ToString() + col + row) > 0)
		            .OrderBy(f => f.CellReference.Value.Length.ToString() + f.CellReference.Value)
		            .FirstOrDefault();
				if (refCell != null)
					rRow.InsertBefore(cell, refCell);
	            else
		            rRow.Append(cell);

				return true;
			}

            return false;
        }


		private void SetNewCellStyles(object worksheet,
						int rowFrom, int colFrom, int rowTo, int colTo, int? backGroundColor = null,
						bool? wrapText = null, int? newFontColor = null, string nNewFontType = null,
						double? newFontSize = null, FontStyle[] fontStyle = null,
						PatternTypes patternType = PatternTypes.DntRead, int? patternColor = null,
						BorderPosition[] borderPositions = null, LineType borderLineType = LineType.None, int? borderColor = null)
		{
			// Positions are 1-based. An empty or inverted range is ignored without any error.
			if (rowFrom > 0 && rowTo >= rowFrom && colFrom > 0 && colTo >= colFrom)
			{
				// Creates any missing cells in the range, then flattens the row-by-column matrix
				// into a single list for styling.
				var cells = GetCellMatrix(colFrom, colTo, rowFrom, rowTo).SelectMany(x => x.Value.Values).ToList();
				SetCellStyles(cells, backGroundColor, wrapText, newFontColor, nNewFontType, newFontSize, fontStyle, patternType, patternColor, borderPositions, borderLineType, borderColor);
			}
		}
	}
}
