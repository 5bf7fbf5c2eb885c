/*
 * Applies one set of formatting changes to a list of spreadsheet cells by swapping their style
 * indexes. Unstyled cells share one index built with no base style. Cells sharing an existing
 * index are grouped, so GetNewCellStyleIndex runs once per distinct index and every cell in the
 * group takes that result.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Excel= DocumentFormat.OpenXml.Spreadsheet;
using XDR= DocumentFormat.OpenXml.Drawing.Spreadsheet;
using A= DocumentFormat.OpenXml.Drawing;
using Font = DocumentFormat.OpenXml.Spreadsheet.Font;

namespace crs.reports
{
  internal partial class CrsOpenXmlExcelHelper : CrsExcelHelperBase, IDisposable
  {
    private void SetCellStyles(List<Cell> cells,
      int? backGroundColor = null,
      bool? wrapText = null,
      int? newFontColor = null,
      string nNewFontType = null,
      double? newFontSize = null,
      FontStyle[] fontStyle = null,
      PatternTypes patternType = PatternTypes.DntRead,
      int? patternColor = null,
      BorderPosition[] borderPositions = null,
      LineType borderLineType = LineType.None,
	  int? borderColor = null
      )
    {
      // An empty list returns before any style index is requested.
      if (cells.Count == 0)
      {
        return;
      }

      // Unstyled cells are handled first, so in the later grouping they fall under this index.
      UInt32Value nullCellsStyleIndex = GetNewCellStyleIndex(null, backGroundColor, wrapText,
            newFontColor, nNewFontType, newFontSize, fontStyle, patternType, patternColor, borderPositions, borderLineType, borderColor);
      cells.Where(c => c.StyleIndex == null)
        .ForEach(c => c.StyleIndex = nullCellsStyleIndex);

      // Groups keyed by that index are skipped so the cells just assigned are not restyled again.
      // ToList fixes the groups before any index changes.
      foreach (
  IGrouping<UInt32Value, Cell> cellsGroup in
        cells.GroupBy(c => c.StyleIndex).Where(g => g.Key != nullCellsStyleIndex).ToList())
      {
        UInt32Value newCellStyleIndex = GetNewCellStyleIndex(cellsGroup.Key, backGroundColor, wrapText,
            newFontColor, nNewFontType, newFontSize, fontStyle, patternType, patternColor, borderPositions, borderLineType, borderColor);


        foreach (Cell cell in cellsGroup.ToList())
        {
          cell.StyleIndex= newCellStyleIndex;
        }
      }

    }
  }
}
