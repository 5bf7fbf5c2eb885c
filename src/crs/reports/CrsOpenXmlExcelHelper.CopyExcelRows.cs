/*
 * Inserts count copies of the row block firstRow..secondRow directly below it in the current
 * sheet, and moves the merges, single-cell names, notes, drawings and conditional formats beneath
 * it down to make room. Rows below the block are renumbered first, and shared-formula ranges are
 * adjusted so each group still covers its cells. The block rows are then cloned. A running counter
 * j, which ends at block height times count, serves as the downward shift for the later steps.
 * SheetData is rebuilt in row order at the end because the clones are collected outside it, and
 * WidenSharedRange stretches a shared-formula master's range over each cloned dependent row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Drawing.Spreadsheet;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using LinqToDB.Tools;

namespace crs.reports
{
    partial class CrsOpenXmlExcelHelper : CrsExcelHelperBase, IDisposable
    {
        /// <summary>
        /// Block bounds are 1-based and inclusive, and copies go right below secondRow. Example:
        /// block 5..6 with count 2 inserts rows 7..10, so an old row 9 becomes row 13.
        /// </summary>
        public override void CopyExcelRows(object worksheet, int firstRow, int secondRow, int count, bool withData = true)
        {
            // Invalid bounds or a non-positive count leave the sheet untouched.
            if (firstRow <= 0 || secondRow < firstRow || count <= 0)
                return;

            var copyheight = secondRow - firstRow + 1;
            // Snapshot of every row. The clones are later added to this same list, which becomes
            // the new SheetData content.
            var existrows = _sheet.Worksheet.Descendants<Row>().ToList();
            var sourceRows = existrows.Where(r => r.RowIndex >= firstRow && r.RowIndex <= secondRow).ToArray();
            var sourceRows2 = existrows.Where(r => r.RowIndex > secondRow).ToArray();
            // Master cells of shared formulas are the ones carrying the Reference range.
            // Dependents hold only a SharedIndex.
            var sharedCells = existrows.SelectMany(f => f.Descendants<Cell>())
                    .Where(f => f.CellFormula != null && f.CellFormula.FormulaType != null &&
                                f.CellFormula.FormulaType.Value == CellFormulaValues.Shared &&
                                f.CellFormula.Reference != null).ToList();

            // Maps each shared index to its master cell. Each master needs a distinct, non-null
            // SharedIndex, otherwise ToDictionary throws.
            var shCellDict = sharedCells.ToDictionary(x => x.CellFormula.SharedIndex);

            foreach (var newRow in sourceRows2)
            {
                // Example: block 5..6 with count 2 gives a shift of 2 * 2 = 4, so row 9 is
                // renumbered 13.
                var newindex = newRow.RowIndex.Value + (uint)((secondRow - firstRow + 1) * count);
                newRow.RowIndex = new UInt32Value(newindex);

                foreach (var c in newRow.Elements<Cell>())
                {
                    var oldColumn = "";
                    var oldRow = 0;
                    ParseCell(c.CellReference, out oldColumn, out oldRow);
                    // If the reference parses without a column part, the old reference is kept.
                    if (!string.IsNullOrEmpty(oldColumn))
                    {
                        c.CellReference = new StringValue(oldColumn + newindex);
                    }

                    // A master lying below the block has each range endpoint that is below
                    // secondRow shifted by the same amount as the rows.
                    if (c.CellFormula != null && c.CellFormula.FormulaType != null &&
                        c.CellFormula.FormulaType.Value == CellFormulaValues.Shared &&
                        c.CellFormula.Reference != null && c.CellFormula.SharedIndex != null)
                    {
                        var column1 = "";
                        var column2 = "";
                        var endrow = 0;
                        var startrow = 0;
                        if (ParseRange(c.CellFormula.Reference, out column1, out startrow, out column2, out endrow))
                        {
                            var startrow1 = column1 + startrow;
                            var endrow2 = column2 + endrow;
                            // Example: block 5..6, count 2, master range D9:D11 becomes D13:D15.
                            // An endpoint at or above secondRow stays put.
                            if (startrow > secondRow)
                            {
                                startrow1 = column1 + ((secondRow - firstRow + 1) * count + startrow);
                            }
                            else
                            {
                                startrow1 = column1 + startrow;
                            }
                            if (endrow > secondRow)
                            {
                                endrow2 = column2 + ((secondRow - firstRow + 1) * count + endrow);
                            }
                            else
                            {
                                endrow2 = column2 + endrow;
                            }
                            c.CellFormula.Reference = startrow1 + ":" + endrow2;
                        }
                    }
                    // A dependent cell has only a SharedIndex. Its master is looked up so the
                    // master's range keeps covering this cell at its new row.
                    if (c.CellFormula != null && c.CellFormula.FormulaType != null &&
                        c.CellFormula.FormulaType.Value == CellFormulaValues.Shared &&
                        c.CellFormula.Reference == null && c.CellFormula.SharedIndex != null)
                    {
                        var index = c.CellFormula.SharedIndex;
                        Cell formulaCell;
                        if (shCellDict.TryGetValue(index, out formulaCell) && formulaCell != null)
                        {
                            var colRef1 = "";
                            var colRef2 = "";
                            var rowRef1 = 0;
                            var rowRef2 = 0;
                            if (ParseRange(formulaCell.CellFormula.Reference, out colRef1, out rowRef1, out colRef2, out rowRef2))
                            {
                                var col = "";
                                var row = 0;
                                if (ParseCell(c.CellReference, out col, out row))
                                {
                                    // The cell now lies above the start of the master's range. It
                                    // takes over as master, with a copy of the master's formula
                                    // and a range running from itself to the old end. The old
                                    // master is reduced to a dependent with the same index.
                                    if (row < rowRef1)
                                    {
                                        c.CellFormula = (CellFormula) formulaCell.CellFormula.CloneNode(true);
                                        c.CellFormula.Reference = string.Format("{0}{1}:{2}{3}", col, row, colRef2,
                                            rowRef2);
                                        formulaCell.CellFormula = new CellFormula
                                        {
                                            FormulaType = CellFormulaValues.Shared,
                                            SharedIndex = new UInt32Value(c.CellFormula.SharedIndex.Value)
                                        };
                                        // Keeps sharedCells pointing at the current master, so
                                        // WidenSharedRange finds it later.
                                        sharedCells.Remove(formulaCell);
                                        sharedCells.Add(c);
                                    }
                                    else if (row > rowRef2)
                                    {
                                        formulaCell.CellFormula.Reference = string.Format("{0}{1}:{2}{3}", colRef1,
                                            rowRef1, colRef2, row);
                                    }
                                }
                                else
                                {
                                    // A bad reference is logged and the cell is skipped. The loop
                                    // continues.
                                    Logger.Error($"CrsOpenXmlHelper->CopyExcelRows:В строке {newRow.RowIndex.Value} некорректная ссылка на ячейку {c.CellReference.Value} !");
                                }
                            }
                            else
                            {
                                Logger.Error($"CrsOpenXmlHelper->CopyExcelRows:В ячейке {formulaCell.CellReference.Value} некорректная ссылка на диапазон {formulaCell.CellFormula.Reference}!");
                            }
                        }
                        else
                        {
                            Logger.Error("CrsOpenXmlHelper->CopyExcelRows:В ячейке " + c.CellReference.Value + " ссылка на несуществующую формулу!");
                        }
                    }
                }
            }

            // j counts every inserted row position, including positions whose source row is
            // absent. That way, gaps in the block repeat in each copy, and j ends at copyheight *
            // count. The later steps use j as the shift.
            var j = 0;
            var newrows = new List<Row>();

            for (var i = 0; i < count; i++)
            {
                var i1 = firstRow;
                while (i1 <= secondRow)
                {
                    j++;
                    // Example: block 5..6, count 2 gives new indexes 7, 8 for the first copy and
                    // 9, 10 for the second.
                    var newstartindex = (uint)(secondRow + j);
                    var row = sourceRows.FirstOrDefault(r => r.RowIndex ==  i1);
                    // A missing source row produces no clone, but j has still advanced past its
                    // position.
                    if (row != null)
                    {
                        var newRow = (Row)row.CloneNode(true);
                        newRow.RowIndex = new UInt32Value(newstartindex);

                        foreach (var newCell in newRow.Elements<Cell>())
                        {
                            string column;
                            int rowIndex;
                            if (ParseCell(newCell.CellReference, out column, out rowIndex))
                            {
                                newCell.CellReference = new StringValue(column + newstartindex);
                                if (newCell.CellFormula != null && newCell.CellFormula.FormulaType != null &&
                                    newCell.CellFormula.FormulaType.Value == CellFormulaValues.Shared &&
                                    newCell.CellFormula.Reference != null)
                                {
                                    // A cloned master would form a second master for the same
                                    // index. Dropping Reference and Text turns the clone into a
                                    // dependent, and the original master's range is widened
                                    // instead.
                                    newCell.CellFormula.Reference = null;
                                    newCell.CellFormula.Text = null;
                                }
                                if (newCell.CellFormula != null && newCell.CellFormula.FormulaType != null &&
                                    newCell.CellFormula.FormulaType.Value == CellFormulaValues.Shared &&
                                    newCell.CellFormula.SharedIndex != null)
                                {
                                    WidenSharedRange(sharedCells, newCell.CellFormula.SharedIndex.Value, newstartindex);
                                }
                            }
                        }
                        newrows.Add(newRow);
                    }
                    i1++;
                }
            }

            // The clones are only in the list at this point. They enter the sheet when SheetData
            // is rebuilt at the end.
            existrows.AddRange(newrows);

            // Merged ranges are classified by where they sit relative to the block. New merges are
            // collected first and appended after the loop, so the enumeration is not modified.
            var mergecells = _sheet.Worksheet.Descendants<MergeCells>().FirstOrDefault();
            if (mergecells != null)
            {
                var newmergecells = new List<MergeCell>();
                foreach (var merge in mergecells.Descendants<MergeCell>())
                {
                    var column1 = "";
                    var column2 = "";
                    var startrow = 0;
                    var endrow = 0;
                    if (ParseRange(merge.Reference.Value, out column1, out startrow, out column2, out endrow))
                    {
                        // A merge entirely inside the block is repeated once per copy. Example:
                        // block 5..6, count 2, A5:B6 adds A7:B8 and A9:B10.
                        if (startrow >= firstRow && endrow <= secondRow)
                        {
                            //copy block
                            for (var i = 1; i <= count; i++)
                            {
                                newmergecells.Add(new MergeCell
                                {
                                    Reference =
                                        column1 + (startrow + copyheight * i) +
                                        ":" + column2 + (endrow + copyheight * i)
                                });
                            }
                        }
                        // A merge starting at or above the block and ending below it is stretched
                        // by all inserted rows.
                        if (startrow <= firstRow && endrow > secondRow)
                        {
                            //copy row - it works
                            merge.Reference = column1 + startrow + ":" + column2 + (endrow + j);
                        }
                        // A merge starting above the block and ending inside it has only its part
                        // from firstRow down repeated. Example: block 5..6, count 2, A4:A5 adds
                        // A7:A7 and A9:A9.
                        if (startrow < firstRow && endrow <= secondRow && endrow >= firstRow)
                        {
                            //copy start of merge
                            for (var i = 1; i <= count; i++)
                            {
                                newmergecells.Add(new MergeCell
                                {
                                    Reference =
                                        column1 + (firstRow + (secondRow - firstRow + 1) * i) + ":" + column2 +
                                        (endrow + (secondRow - firstRow + 1) * i)
                                });
                            }
                        }
                        // A merge starting inside the block, after firstRow, and ending below it
                        // is moved down by j. Then, for i = 0..count-1, a merge from startrow +
                        // copyheight * i to secondRow + copyheight * i is added.
                        if (startrow > firstRow && startrow <= secondRow && endrow > secondRow)
                        {
                            //copy end of merge
                            merge.Reference = column1 + (startrow + j) + ":" + column2 + (endrow + j);
                            for (var i = 0; i < count; i++)
                            {
                                newmergecells.Add(new MergeCell
                                {
                                    Reference =
                                        column1 + (startrow + (secondRow - firstRow + 1) * i) + ":" + column2 +
                                        (secondRow + (secondRow - firstRow + 1) * i)
                                });
                            }
                        }
                        // Merges wholly below the block move down with their rows.
                        if (startrow > secondRow)
                        {
                            merge.Reference = column1 + (startrow + j) + ":" + column2 + (endrow + j);
                        }
                    }
                }
                if (newmergecells.Any())
                {
                    foreach (var mergeCell in newmergecells)
                    {
                        mergecells.AppendChild(mergeCell);
                    }
                    // The count attribute is recomputed from the children, so it matches after the
                    // appends.
                    mergecells.Count = new UInt32Value((uint)mergecells.Descendants<MergeCell>().Count());
                }
            }

            // Only names whose text contains this sheet's name followed by "!" are considered. The
            // text after that prefix is parsed.
            if (_excel.WorkbookPart.Workbook.DefinedNames != null)
            {
                var names = _excel.WorkbookPart.Workbook.DefinedNames.Descendants<DefinedName>();
                var namereplace = _sheetPart.Name + "!";
                foreach (var name in names)
                {
                    if (name.Text.Contains(namereplace))
                    {
                        var oldname = name.Text.Substring(name.Text.IndexOf(namereplace, StringComparison.Ordinal) + namereplace.Length);
                        var column = "";
                        var column2 = "";
                        var rownum1 = 0;
                        var rownum2 = 0;
                        // Ranges are left unchanged. A single cell below the block is moved and
                        // rewritten as prefix plus $col$row, which replaces the whole name text.
                        if (!ParseNamedRange(oldname, out column, out rownum1, out column2, out rownum2))
                        {
                            if (ParseNamedCell(oldname, out column, out rownum1))
                            {
                                if (rownum1 > secondRow)
                                {
                                    name.Text = namereplace + "$" + column + "$" + (rownum1 + j);
                                }
                            }
                        }
                    }
                }
            }

            var comments = _sheet.WorksheetCommentsPart;
            // Notes below the block move down together with their VML shapes.
            if (comments != null && comments.Comments.CommentList != null)
            {
                // Only the first VML drawing part is edited.
                var vmlDrawingPart = _sheet.VmlDrawingParts.FirstOrDefault();
                var commlist = comments.Comments.CommentList;
                // Notes are taken bottom-up, so a shape already moved down is not matched again.
                foreach (var comment in commlist.Descendants<Comment>().OrderByDescending(c => ParseCell(c.Reference, out var cc, out var cr) ? cr : 0))
                {
                    var colc = "";
                    var rowc = 0;
                    // Only notes below the block are moved. Each one reopens and rewrites the
                    // whole VML part.
                    if (ParseCell(comment.Reference, out colc, out rowc) && rowc > secondRow)
                    {
                        if (vmlDrawingPart != null)
                        {
                            using (var vStream = vmlDrawingPart.GetStream(FileMode.Open))
                            {
                                // No external resources are resolved while loading the VML.
                                var doc = new XmlDocument { XmlResolver = null };
                                doc.Load(vStream);
                                // Looks for x:Row elements by qualified name and falls back to an
                                // unprefixed Row.
                                var nodeList = doc.GetElementsByTagName("x:Row");
                                if (nodeList.Count == 0)
                                {
                                    nodeList = doc.GetElementsByTagName("Row");
                                }
                                foreach (XmlNode node in nodeList)
                                {
                                    if (node.HasChildNodes)
                                    {
                                        var nom = 0;
                                        if (int.TryParse(node.FirstChild.Value, out nom))
                                        {
                                            // VML rows are zero-based, so a note in sheet row rowc
                                            // matches rowc - 1. Every shape in that row is moved,
                                            // not only the one in this note's column, so later
                                            // notes in the same row find nothing left to move.
                                            if (nom == rowc - 1)
                                            {
                                                var newnode = node.FirstChild.Clone();
                                                newnode.Value = (nom + j).ToString();
                                                node.ReplaceChild(newnode, node.FirstChild);
                                            }
                                        }
                                    }
                                }
                                // The edited XmlDocument is written back over the stream.
                                vStream.Position = 0;
                                // Truncating before saving leaves no trailing bytes if the new XML
                                // is shorter.
                                vStream.SetLength(0);
                                doc.Save(vStream);
                            }
                        }
                        // The note's cell reference gets the same shift as its shape.
                        comment.Reference.Value = colc + (rowc + j);
                    }
                }
            }
            // Two-cell drawing anchors whose top row lies below the block are moved down by j.
            var drawingp = _sheet.DrawingsPart;
            if (drawingp != null && drawingp.WorksheetDrawing != null)
            {
                var anchors = drawingp.WorksheetDrawing.Descendants<TwoCellAnchor>();
                if (anchors.Any())
                {
                    foreach (var an in anchors)
                    {
                        var rowfrom = -1;
                        var rowto = -1;
                        var fromp = an.FromMarker;
                        var rowf = fromp.RowId.Text;
                        var top = an.ToMarker;
                        var rowt = top.RowId.Text;
                        if (int.TryParse(rowf, out rowfrom) && int.TryParse(rowt, out rowto))
                        {
                            if (rowfrom >= 0 && rowto >= 0)
                            {
                                // Marker rows are zero-based. Incrementing them makes the
                                // comparison with the 1-based secondRow work, and the -1 converts
                                // back. Example: from row "9" becomes 10, which is greater than 6,
                                // so with j = 4 it is written as "13".
                                rowfrom++;
                                rowto++;
                                // Both markers shift together, so the drawing keeps its height. An
                                // anchor starting inside or above the block is not changed.
                                if (rowfrom > secondRow)
                                {
                                    fromp.RowId.Text = (rowfrom + j - 1).ToString();
                                    top.RowId.Text = (rowto + j - 1).ToString();
                                }
                            }
                        }
                    }
                }
            }
            // The formats and their reference lists are enumerated from snapshots, so references
            // added here are not visited again.
            foreach (var cf in _sheet.Worksheet.Descendants<ConditionalFormatting>().ToList())
            {
                foreach (var refer in cf.SequenceOfReferences.Items.ToArray())
                {
                    string cols, cole;
                    int rown, rowk;
                    if ( ! ParseRange(refer.Value, out cols, out rown, out cole, out rowk))
                    {
                        // A single-cell reference inside the block gets one copy per inserted
                        // block. One below the block is shifted.
                        if (ParseCell(refer.Value, out cols, out rown))
                        {
                            if (rown <= secondRow && rown >= firstRow)
                            {
                                for (var row = 1; row <= count; row++)
                                {
                                    cf.SequenceOfReferences.Items.Add(new StringValue { Value = cols + (rown + copyheight * row) });
                                }
                            }
                            if (rown > secondRow)
                            {
                                refer.Value = cols + (rown + copyheight * count);
                            }
                        }
                        continue;
                    }
                    // A range overlapping the block gets a copy clipped to the block, one per
                    // inserted copy; the original range is left as is unless it ends below the block.
                    if (rown <= secondRow && rowk >= firstRow)
                    {
                        // Example: block 5..6, count 2, range C4:C8 adds C7:C8 and C9:C10, clipped
                        // to the block, and is itself extended to C4:C12 below.
                        for (var row = 1; row <= count; row++)
                        {
                            cf.SequenceOfReferences.Items.Add(new StringValue {
                                Value = cols + (rown < firstRow ? firstRow + copyheight * row : rown + copyheight * row) + ":" + cole + (rowk < secondRow ? rowk + copyheight * row : secondRow + copyheight * row) });
                        }
                    }
                    if (rown <= secondRow && rowk > secondRow)
                    {
                        refer.Value = cols + rown + ":" + cole + (rowk + copyheight * count);
                    }
                    // Ranges wholly below the block move down by the full inserted height.
                    if (rown > secondRow)
                    {
                        refer.Value = cols + (rown + copyheight * count) + ":" + cole + (rowk + copyheight * count);
                    }
                }
            }
            // SheetData needs rows in ascending order. Renumbered rows and appended clones are out
            // of order in the list, so all rows are detached and re-added sorted by index.
            var sheetdata = _sheet.Worksheet.Descendants<SheetData>().FirstOrDefault();
            if (sheetdata != null)
            {
                sheetdata.RemoveAllChildren();
                sheetdata.Append(existrows.OrderBy(f => f.RowIndex));
            }
        }

        /// <summary>
        /// Finds the master in sharedCells that has the given shared index and a Reference. If row
        /// lies past the range end, the end is moved to row and the start is kept. Example: D5:D6
        /// with row 7 becomes D5:D7, while a row inside the range changes nothing.
        /// </summary>
        private void WidenSharedRange(List<Cell> sharedCells, uint index, uint row)
        {
            var master = sharedCells.FirstOrDefault(x => x.CellFormula != null && x.CellFormula.Reference != null &&
                x.CellFormula.SharedIndex != null && x.CellFormula.SharedIndex.Value == index);
            string col1, col2;
            int row1, row2;
            if (master != null && ParseRange(master.CellFormula.Reference.Value, out col1, out row1, out col2, out row2) && row > row2)
            {
                master.CellFormula.Reference = col1 + row1 + ":" + col2 + row;
            }
        }
    }
}
