/*
 * Sets the height of a single worksheet row, with the worksheet passed as an untyped object and
 * handled through dynamic binding; the row-and-column overload builds an address string and hands
 * it to the range overload, which does the work.
 */
using NLog;
using OfficeOpenXml;
using OfficeOpenXml.Drawing;
using OfficeOpenXml.Drawing.Chart;
using OfficeOpenXml.Style;
using System;

namespace crs.reports
{
  internal partial class CrsEpPlusExcelHelper : CrsExcelHelperBase
  {
    private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// Only the start row of the range gets the height, so "A3:C5" changes row 3 alone. Any
    /// exception, such as a bad address or an object without Row and Cells members, is caught and
    /// ignored, leaving the height unchanged.
    /// </summary>
    public override void SetRowHeight(object worksheet, string range, double height)
    {
      try
      {
        ((dynamic)worksheet).Row(((dynamic)worksheet).Cells[range].Start.Row).Height = height;
      }
      catch (Exception)
      { }
    }

    /// <summary>
    /// The column only helps form the address, so the result depends on the row alone.
    /// </summary>
    public override void SetRowHeight(object worksheet, int row, int col, double height)
    {
      SetRowHeight(worksheet, GetRangeAddress((dynamic)worksheet, row, col), height);
    }

    public override void RemoveExcelSheets(int[] sheetsForDelete)
    {
      throw new NotImplementedException();
    }


    public override void RemoveDrawObjectsFromSheet(object worksheet, int[] objectNums)
    {
      throw new NotImplementedException();
    }

    public override void ChangeChartName(string chartName, string titleNewText, int? textSize = null, bool? bold = null, bool? italic = null, XMLUnderlines underline = XMLUnderlines.None)
    {
      throw new NotImplementedException();
    }

    public override void AddPie3DChartData(string chartName, string dataRange, string namesRange, int dataOnSheetNum = 0)
    {
      throw new NotImplementedException();
    }

    public override void DeleteChart(string chartName)
    {
      throw new NotImplementedException();
    }

    public override void SetChartFromTo(string chartName, CrsOpenXmlExcelHelper.FromToElement from, CrsOpenXmlExcelHelper.FromToElement to)
    {
      throw new NotImplementedException();
    }

    public override void ChangeChartName(int chartNum, string titleNewText, int? textSize = null, bool? bold = null, bool? italic = null, XMLUnderlines underline = XMLUnderlines.None)
    {
      throw new NotImplementedException();
    }
  }

}
