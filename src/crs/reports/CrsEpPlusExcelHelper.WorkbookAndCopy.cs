/*
 * Wraps an EPPlus package opened from a template file so report code can read and write cells,
 * copy rows, columns and sheets, and save the result. TryCreateExcelFromTemplate must run first:
 * it sets _fileName, _excel and _workbook, which every other method reads. SaveWorkbook serializes
 * the package and writes it back to the same path, and DisposeBuilder releases it. The row and
 * column copy methods insert space first and then copy styles, values or formulas into it. Sheet
 * copies get names from GetUniqueName, which checks the names already in the workbook.
 */
using BLToolkit.Common;
using crs.Common;
using crs.Helpers;
using crs.model.Reports;
using NLog;
using OfficeOpenXml;
using OfficeOpenXml.Drawing;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace crs.reports
{
	partial class CrsEpPlusExcelHelper : CrsExcelHelperBase
	{
		/// <summary>
		/// Package opened from the template; null until TryCreateExcelFromTemplate succeeds and
		/// again after DisposeBuilder.
		/// </summary>
		private ExcelPackage _excel;
		/// <summary>
		/// Path opened by TryCreateExcelFromTemplate; SaveWorkbook writes back to this same path.
		/// </summary>
		private string _fileName;

		private ExcelWorkbook _workbook;

		public override object Workbook => _workbook;

		/// <summary>
		/// Returns false and logs the exception if the file cannot be opened as a package.
		/// </summary>
		public override bool TryCreateExcelFromTemplate(string fileName, int lcid)
		{
			// Fields are reset before the attempt, so a failed open leaves _excel and _workbook
			// null rather than holding an earlier workbook.
			_fileName = fileName;
			_excel = null;
			_workbook = null;
			try
			{
				var existodFile = new FileInfo(fileName);
				_excel = new ExcelPackage(existodFile, true);
				_workbook = _excel.Workbook;
				return true;
			}
			catch (Exception ex)
			{
				Logger.WriteException(ex);
				return false;
			}
		}

		/// <summary>
		/// The format argument is not used; the output is always the package's own byte
		/// serialization.
		/// </summary>
		public override byte[] SaveWorkbook(XlFileFormatKind xlFileFormat = XlFileFormatKind.xlOpenXMLWorkbook)
		{
			byte[] data = _excel.GetAsByteArray();
			try
			{
				// A failed write is only logged, so callers still receive the bytes even when the
				// file on disk was not updated.
				File.WriteAllBytes(_fileName, data);
			}
			catch (Exception ex)
			{
				Logger.WriteException(ex);
			}
			return data;
		}

		/// <summary>
		/// If _excel is already null, Dispose throws, and TraceError records it.
		/// </summary>
		public override void DisposeBuilder()
		{
			try
			{
				_workbook = null;
				_excel.Dispose();
				_excel = null;
			}
			catch (Exception e)
			{
				TraceError(e);
			}
			finally
			{
				// Forces a collection after the package is released, whether or not disposal
				// succeeded.
				GC.Collect();
			}
		}

		public override object GetWorksheet(int index)
		{
			return _workbook.Worksheets[index];
		}

		/// <summary>
		/// Joins the parts with "-", strips invalid characters, and shortens an overlong name to
		/// MaxSheetNameLen with a unique suffix.
		/// </summary>
		public override void SetExcelSheetName(dynamic worksheet, params string[] names)
		{
			ExcelWorksheet excelWorksheet = worksheet;
			var oshp = excelWorksheet.Drawings.ToList();

			var name = string.Join("-", names);
			name = RemoveInvalidChars(name);
			if (name.Length > MaxSheetNameLen)
				if (name.Length > MaxSheetNameLen)
					name = GetUniqueName(name.Substring(0, MaxSheetNameLen));
			// If the name is rejected, it retries with "_1" and then "_2". A name of 29 characters
			// or more is cut to 28 first, so "Report" becomes "Report_1". If both retries fail,
			// the sheet keeps its old name.
			try
			{
				excelWorksheet.Name = name;
			}
			catch
			{
				// set default name in exception
				var newName = name;
				try
				{
					if (newName.Length < 29)
						newName = newName + "_1";
					else
						newName = newName.Substring(0, 28) + "_1";
					excelWorksheet.Name = newName;
				}
				catch (Exception ex)
				{
					Logger.WriteException(ex);
					newName = name;
					try
					{
						if (newName.Length < 29)
							newName = newName + "_2";
						else
							newName = newName.Substring(0, 28) + "_2";
						excelWorksheet.Name = newName;
					}
					catch (Exception ex1)
					{
						Logger.WriteException(ex1);
					}
				}
			}
		}

		/// <summary>
		/// Any failure is traced and reported as an empty string rather than thrown.
		/// </summary>
		public override string GetExcelFormula(dynamic worksheet, string range)
		{
			try
			{
				ExcelWorksheet excelWorksheet = worksheet;
				var formula = excelWorksheet.Cells[range].Formula;
				return formula;
			}
			catch (Exception ex)
			{
				TraceError(ex);
			}
			return "";
		}

		/// <summary>
		/// Errors while setting the formula are traced as warnings and swallowed; the overload with
		/// col and row does the same.
		/// </summary>
		public override void SetExcelFormula(dynamic worksheet, string range, string formula)
		{
			ExcelWorksheet excelWorksheet = worksheet;
			try
			{
				excelWorksheet.Cells[range].Formula = formula;
			}
			catch (Exception ex)
			{
				Trace.TraceWarning(ex.Message);
			}
		}

		public override void SetExcelFormula(dynamic worksheet, int col, int row, string formula)
		{
			ExcelWorksheet excelWorksheet = worksheet;
			try
			{
				excelWorksheet.Cells[row, col].Formula = formula;
			}
			catch (Exception ex)
			{
				Trace.TraceWarning(ex.Message);
			}
		}

		/// <summary>
		/// Values are written through the EPPlus Cells indexer, whose arguments are row first and
		/// then column.
		/// </summary>
		protected override void SetExcelValue(dynamic worksheet, string range, object value)
		{
			ExcelWorksheet excelWorksheet = worksheet;
			try
			{
				excelWorksheet.Cells[range].Value = value;
			}
			catch (Exception ex)
			{
				Trace.TraceWarning(ex.Message);
			}
		}

		protected override void SetExcelValue(dynamic worksheet, int col, int row, object value)
		{
			ExcelWorksheet excelWorksheet = worksheet;
			try
			{
				excelWorksheet.Cells[row, col].Value = value;
			}
			catch (Exception ex)
			{
				Trace.TraceWarning(ex.Message);
			}
		}

		/// <summary>
		/// Has no try block, so a bad address or a failed conversion reaches the caller.
		/// </summary>
		public override double? GetExcelValueAsDouble(dynamic worksheet, string range)
		{
			ExcelWorksheet excelWorksheet = worksheet;
			return BLToolkit.Common.Convert.ToNullableDouble(((ExcelRange)excelWorksheet.Cells[range]).Value);
		}

		/// <summary>
		/// EPPlus removes count rows starting at firstRow and moves the rows below them up.
		/// </summary>
		public override void DeleteExcelRows(dynamic worksheet, int firstRow, int count)
		{
			ExcelWorksheet excelWorksheet = worksheet;
			excelWorksheet.DeleteRow(firstRow, count);
		}

		public override void DeleteExcelRange(dynamic worksheet, string range, int shift)
		{
		}

		public override void DeleteExcelColumns(dynamic worksheet, string firstCol, string lastCol)
		{
		}

		public override void DeleteExcelRows(dynamic worksheet, int[] delRows)
		{
		}

		public override void CopyExcelRange(dynamic worksheet, string firstCol, int firstRow, string secondCol, int secondRow, string distCol, int distRow)
		{
			ExcelWorksheet excelWorksheet = worksheet;
			if (firstRow > secondRow)
				throw new ArgumentException();
			// Builds an address such as "A3:C5" from column letters and row numbers; the
			// destination is only its top-left cell.
			var rangeFrom = string.Format("{0}{1}:{2}{3}", firstCol, firstRow, secondCol, secondRow);
			var rangeTo = $"{distCol}{distRow}";
			var sourceRange = excelWorksheet.Cells[rangeFrom];
			var destinationRange = excelWorksheet.Cells[rangeTo];
			sourceRange.Copy(destinationRange);
		}

		/// <summary>
		/// Inserts count copies of rows firstRow..secondRow directly below the block. The copies
		/// span the sheet's used columns, and any error is traced and swallowed.
		/// </summary>
		public override void CopyExcelRows(dynamic worksheet, int firstRow, int secondRow, int count, bool withData = true)
		{
			try
			{
				ExcelWorksheet excelWorksheet = worksheet;
				ExcelRange range = excelWorksheet.Cells[firstRow, excelWorksheet.Dimension.Start.Column, secondRow, excelWorksheet.Dimension.End.Column];
				// For firstRow 5, secondRow 6 and count 2, difference is 2: the first pass inserts
				// rows 7 and 8 and copies into them, and the second pass inserts rows 9 and 10.
				var difference = secondRow - firstRow + 1;
				for (int i = 1; i <= count; i++)
				{
					for (int x = firstRow; x <= secondRow; x++)
					{
						excelWorksheet.InsertRow(secondRow + difference * (i - 1) + (x - firstRow) + 1, 1);
					}
					ExcelRange destinationRange = excelWorksheet.Cells[secondRow + 1 + difference * (i - 1), excelWorksheet.Dimension.Start.Column, secondRow + difference * i, excelWorksheet.Dimension.End.Column];
					range.Copy(destinationRange);
					foreach (var cell in destinationRange)
					{
						// The offset difference*i always points back to the original rows, so for
						// pass 2, row 9 takes its style from row 5.
						cell.StyleID = excelWorksheet.Cells[cell.Start.Row - difference * i, cell.Start.Column].StyleID;
						cell.Style.Border = range.Style.Border;
					}
				}
			}
			catch (Exception ex)
			{
				Trace.TraceWarning(ex.Message);
			}
		}

		/// <summary>
		/// Like CopyExcelRows, but InsertRow copies the style of firstRow into the new rows, and
		/// CopyPaste moves values, translated formulas, sizes and merges.
		/// </summary>
		public override void CopyExcelRows2(dynamic worksheet, int firstRow, int secondRow, int count)
		{
			ExcelWorksheet excelWorksheet = worksheet;
			if (firstRow > secondRow)
			{
				throw new ArgumentException();
			}
			ExcelRange tempSource = excelWorksheet.Cells[firstRow, excelWorksheet.Dimension.Start.Column, secondRow, excelWorksheet.Dimension.End.Column];
			int shift = 0;
			for (int i = 0; i < count; i++)
			{
				excelWorksheet.InsertRow(secondRow + 1 + shift, Math.Max(1, secondRow - firstRow + 1), firstRow);
				// With firstRow 5 and secondRow 6, pass 0 targets rows 7..8; shift then grows by
				// 2, so pass 1 targets rows 9..10.
				var tempDestination = excelWorksheet.Cells[secondRow + 1 + shift, excelWorksheet.Dimension.Start.Column, secondRow + 1 + secondRow - firstRow + shift, excelWorksheet.Dimension.End.Column];
				CopyPaste(tempSource, tempDestination, false, false, true, true, true, true, true);

				shift += secondRow - firstRow + 1;
			}
		}

		public override void InsertExcelRows(dynamic worksheet, int firstRow, int secondRow, int count = 1)
		{
		}

		/// <summary>
		/// Copies cell by cell. Each cell gets the source StyleID, and either its formula
		/// re-expressed relative to the source cell or, failing that, its value. On any error it
		/// returns the destination unchanged.
		/// </summary>
		private ExcelRange CopyPaste(ExcelRange tempSource, ExcelRange tempDestination, bool copyComments, bool copyFormatting, bool copyFormulas, bool copyValues, bool copyColumnWith, bool copyRowHeight, bool copyMergedCells)
		{
			try
			{
				var columnIncrement = tempSource.End.Column - tempSource.Start.Column + 1;
				var rowIncrement = tempSource.End.Row - tempSource.Start.Row + 1;
				// The copied size is capped at the worksheet's last used column and row.
				var Cols = columnIncrement > tempSource.Worksheet.Dimension.End.Column ? tempSource.Worksheet.Dimension.End.Column : columnIncrement;
				var Rows = rowIncrement > tempSource.Worksheet.Dimension.End.Row ? tempSource.Worksheet.Dimension.End.Row : rowIncrement;
				for (var row = 0; row < Rows; row++)
				{
					for (var col = 0; col < Cols; col++)
					{
						var source = tempSource.Worksheet.Cells[row + tempSource.Start.Row, col + tempSource.Start.Column];
						var destination = tempDestination.Worksheet.Cells[row + tempDestination.Start.Row, col + tempDestination.Start.Column];
						destination.StyleID = source.StyleID;
						// A relative reference in R1C1 form moves with the destination cell, so a
						// formula copied three rows down refers three rows further down.
						if (copyFormulas && source.Formula != "")
							destination.FormulaR1C1 = ExcelCellBase.TranslateToR1C1(source.Formula, source.Start.Row, source.Start.Column);
						else if (copyValues)
							destination.Value = source.Value;
						if (copyComments && source.Comment != null)
							destination.AddComment(source.Comment.Text, source.Comment.Author);
						if (copyFormatting) destination.Style.Numberformat.Format = source.Style.Numberformat.Format;
					}
				}

				if (copyColumnWith)
					for (var col = 0; col < Cols; col++)
						tempDestination.Worksheet.Column(col + tempDestination.Start.Column).Width = tempSource.Worksheet.Column(col + tempSource.Start.Column).Width;

				if (copyRowHeight)
					for (var row = 0; row < Rows; row++)
						tempDestination.Worksheet.Row(row + tempDestination.Start.Row).Height = tempSource.Worksheet.Row(row + tempSource.Start.Row).Height;

				// A merged region is copied only if it lies entirely within the source range.
				// Failures on single regions are ignored.
				if (copyMergedCells)
					foreach (var t in tempSource.Worksheet.MergedCells.ToArray())
						try
						{
							var tempAddress = new ExcelAddress(t);
							if (tempAddress.Start.Row >= tempSource.Start.Row && tempAddress.End.Row <= tempSource.End.Row &&
								tempAddress.Start.Column >= tempSource.Start.Column &&
								tempAddress.End.Column <= tempSource.End.Column)
							{
								var myRow = tempDestination.Start.Row + tempAddress.Start.Row - tempSource.Start.Row;
								var myCol = tempDestination.Start.Column + tempAddress.Start.Column - tempSource.Start.Column;
								var range =
									tempDestination.Worksheet.Cells[myRow, myCol, myRow + tempAddress.Rows - 1,
										myCol + tempAddress.Columns - 1];

								// Merges already lying inside the target are removed first, so the
								// new merge does not overlap them.
								ClearMergeCellsInRange(range);

								range.Merge = true;
							}
						}
						catch
						{
						}

				// Returns the range actually written, sized Rows by Cols from the destination's
				// top-left cell.
				return
					tempDestination.Worksheet.Cells[tempDestination.Start.Row, tempDestination.Start.Column,
						tempDestination.Start.Row + Rows - 1, tempDestination.Start.Column + Cols - 1];
			}
			catch
			{
				return tempDestination;
			}
		}

		/// <summary>
		/// Unmerges only regions lying wholly inside mergedRange; regions that only partly overlap
		/// it stay merged.
		/// </summary>
		private void ClearMergeCellsInRange(ExcelRange mergedRange)
		{
			foreach (var t in mergedRange.Worksheet.MergedCells.ToArray())
			{
				if (t != null)
				{
					var tempAddress = mergedRange.Worksheet.Cells[t];
					if (tempAddress.Start.Row >= mergedRange.Start.Row && tempAddress.End.Row <= mergedRange.End.Row &&
						tempAddress.Start.Column >= mergedRange.Start.Column &&
						tempAddress.End.Column <= mergedRange.End.Column)
						mergedRange.Worksheet.Cells[t].Merge = false;
				}
			}
		}

		/// <summary>
		/// The two column letters are compared with a natural string comparer, and the method
		/// throws if the first letter sorts after the second.
		/// </summary>
		public override void CopyExcelColumns(dynamic worksheet, string firsRow, string secondCol, int count)
		{
			ExcelWorksheet excelWorksheet = worksheet;
			if (NaturalStringComparer.Default.Compare(firsRow, secondCol) > 0)
			{
				throw new ArgumentException();
			}
			// Converts column letters to numbers by resolving row-1 addresses, so "B" gives 2.
			int numFirstCol = excelWorksheet.Cells[$"{firsRow}{1}"].End.Column;
			int numSecondCol = excelWorksheet.Cells[$"{secondCol}{1}"].End.Column;
			ExcelRange sourceRange = excelWorksheet.Cells[1, numFirstCol, excelWorksheet.Dimension.End.Row, numSecondCol];
			for (int i = 0; i < count; i++)
			{
				// For columns B..C, numbers 2..3, each pass targets columns 4..5, inserts two
				// columns there and copies into them. Later copies push earlier ones right.
				ExcelRange destinationRange = excelWorksheet.Cells[1, numSecondCol + 1, excelWorksheet.Dimension.End.Row, numSecondCol + numSecondCol - numFirstCol + 1];
				excelWorksheet.InsertColumn(numSecondCol + 1, numSecondCol - numFirstCol + 1);
				sourceRange.Copy(destinationRange);
				foreach (var cell in destinationRange)
				{
					// Shifts each destination column back to its source column, so D takes its
					// style from B.
					cell.StyleID = excelWorksheet.Cells[cell.Start.Row, cell.Start.Column - (numSecondCol + 1) + numFirstCol].StyleID;
				}
			}
		}

		public override void CopyExcelColumnsToAnotherSheet(dynamic fromWorksheet, dynamic toWorksheet, string firstCol, string secondCol, string pasteCol)
		{
		}

		/// <summary>
		/// Copies the sheet at index numCopySheet count times with unique names; any failure
		/// surfaces as NotImplementedException.
		/// </summary>
		public override void CopyExcelSheet(int numCopySheet, int count)
		{
			if (count < 1)
				throw new NotImplementedException();
			try
			{
				for (int i = 0; i < count; i++)
					_workbook.Worksheets.Copy(_workbook.Worksheets[numCopySheet].Name, GetUniqueName(_workbook.Worksheets[numCopySheet].Name));
			}
			catch
			{
				throw new NotImplementedException();
			}
		}

		/// <summary>
		/// Appends an increasing number until the name is free, so "Data" becomes "Data0", then
		/// "Data1". When the result would exceed MaxSheetNameLen, the base is shortened so the
		/// digits fit.
		/// </summary>
		private string GetUniqueName(string oldName)
		{
			int i = 0;
			if (oldName.Length > MaxSheetNameLen)
				oldName = oldName.Substring(0, MaxSheetNameLen);
			var newName = oldName;
			var newN = oldName;
			while (_workbook.Worksheets.Any(f => f.Name == newName))
			{
				newName = newN + i;
				if (newName.Length > MaxSheetNameLen)
				{
					if (i > Math.Pow(10, 32) - 1)
						throw new NotImplementedException();
					newName = newName.Substring(0, MaxSheetNameLen - i.ToString().Length) + i;
					newN = newName.Substring(0, MaxSheetNameLen - i.ToString().Length);
				}

				i++;
			}
			return newName;
		}

		/// <summary>
		/// Index 0 is rejected, consistent with sheet indices starting at 1 elsewhere in this code.
		/// </summary>
		public override void CopyExcelSheetBefore(int numCopySheet, int numBeforeSheet, int count)
		{
			if (numCopySheet == 0 || numBeforeSheet < 0 || count <= 0)
				throw new NotImplementedException();
			for (var i = 0; i < count; i++)
				if (_workbook.Worksheets[numCopySheet] != null)
				{
					// This computes the same name that the Copy call computes just after it, since
					// nothing is added in between. That lets the new sheet be found and moved
					// before sheet numBeforeSheet.
					var newName = GetUniqueName(_workbook.Worksheets[numCopySheet].Name);
					var ts = _workbook.Worksheets[numCopySheet];
					_workbook.Worksheets.Copy(_workbook.Worksheets[numCopySheet].Name, GetUniqueName(_workbook.Worksheets[numCopySheet].Name));
					if (_workbook.Worksheets[newName] != null)
						_workbook.Worksheets.MoveBefore(newName, _workbook.Worksheets[numBeforeSheet].Name);
				}
		}

		/// <summary>
		/// Sheets are read as Worksheets[i + 1], so indices start at 1.
		/// </summary>
		public override void CopyExcelSheets(int count)
		{
			try
			{
				// The count is taken before copying so sheets added in a pass are not copied
				// again: two sheets with count 2 gives four new sheets.
				var beforCount = _workbook.Worksheets.Count;
				for (int s = 0; s < count; s++)
					for (int i = 0; i < beforCount; i++)
						_workbook.Worksheets.Add(GetUniqueName(_workbook.Worksheets[i + 1].Name), _workbook.Worksheets[i + 1]);
			}
			catch
			{
				throw new NotImplementedException();
			}
		}
	}
}
