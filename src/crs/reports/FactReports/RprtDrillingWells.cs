/*
 * Builds one section of an Excel report that compares plan (BP) against fact for wells, laid out
 * as locality blocks followed by an overall total and per-company totals. DoBuildRb groups the
 * tuples by drilling company and locality and copies template rows on the worksheet to fit. It
 * then fills a 2D object array with values and Excel formulas and writes the whole array in one
 * call starting at firstRow. Locality total rows and each company's rows are kept as "{0}"+row
 * templates so the later summary rows can reference them by column. It returns a row number past
 * the written block, or a fixed offset when there is no data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using CodeJam;
using crs.Api;
using crs.Helpers;
using crs.model;
using crs.model.Reports;

namespace crs.reports.FactReports
{
  internal sealed partial class RefactОтчетПоСтроительствуСкважинЗбсУглубл : CrsExcelReportBuilderBase
  {

    /// <summary>
    /// Each data row has 25 cells: the name in A, then six four-column groups (plan, fact, fact
    /// minus plan, fact as percent of plan). The groups cover period penetration, year-to-date
    /// penetration, drilling ends in the period and in the year, and exploration ends in the period
    /// and in the year. Period filters use [startDateInclusive, finalDateExclusive).
    /// </summary>
    private int DoBuildRb(dynamic worksheet, Tuple<TypeOfWellInfo, WellInfo>[] hd, int firstRow, DateTime startDateInclusive,
      DateTime finalDateExclusive)
    {
      { //ЭБ
      // rowIndex is both the array row being filled and the offset from firstRow on the sheet. It
      // stays 0 only when hd is empty, and that choice sets the return value at the end.
      int rowIndex = 0;

      if (hd.Any())
      {
        //group by buro, locality
        var hdByBuNameAndLocality = hd.GroupBy(f => new {f.Item2.DrillCompanyName, f.Item2.SmbLocalityId}).ToArray();
        // Distinct by id keeps one name per locality, so ToDictionary does not throw on the
        // repeated ids that several wells of one locality produce.
        var localitiesById = (from f in hd select new { f.Item2.SmbLocalityId, f.Item2.LocalityName }).Distinct(f => f.SmbLocalityId).ToDictionary(f => f.SmbLocalityId);
        // Each outer group is one locality, and each of its inner items is one company's wells
        // there.
        var hdByLocality = hdByBuNameAndLocality.GroupBy(f => f.Key.SmbLocalityId).ToArray();

        //наименования обуродрения
        var hdByBu = (from f in hd group f by f.Item2.DrillCompanyName into gr select new
        {
          // Null company names become this placeholder here and at both lookups below, so the same
          // text must be used in all of them or the dictionary lookup fails.
          DrillCompanyName = gr.Key ?? "(нет информации)",
          rows = new List<string>()
        }).ToDictionary(f => f.DrillCompanyName);
        //end group by buro upr drilling

        if (hdByLocality.Length > 1)
        {
          // Called with the three-row span at firstRow and a count of localities minus one. This
          // matches the header, company and total rows that each locality fills below.
          CopyExcelRows(worksheet, firstRow, firstRow + 2, hdByLocality.Length - 1);
        }
        //Заполнение
        var arrayDataCapacity = new object[hdByLocality.Length * 2+hdByBuNameAndLocality.Length + 2 + hdByBu.Count, 25];
        // The array above is sized exactly: each locality uses a header, its company rows and a
        // total (2L + G), followed by one blank row, the overall total and B company rows. For
        // example, 2 localities, 3 company-locality groups and 2 companies give 4+3+2+2 = 11 rows.
        var burouRows = new List<string>();
        
        foreach (var hdByLocalityItem in hdByLocality)
        {
          arrayDataCapacity[rowIndex, 0] = localitiesById[hdByLocalityItem.Key].LocalityName;
          rowIndex++;
          // Marks the first company row of this locality, where the SUM range in its total row
          // starts.
          var localityRowIndex = rowIndex;
          if (hdByLocalityItem.Count() > 1)
          {
            // The company row template sits right below the locality header at firstRow + rowIndex
            // and is copied once less than the number of companies here.
            CopyExcelRows(worksheet, rowIndex+ firstRow, rowIndex+ firstRow, hdByLocalityItem.Count() - 1);
            
          }
          foreach (var hdByBuNameAndLocalityItem in hdByLocalityItem)
          {
            arrayDataCapacity[rowIndex, 0] = hdByBuNameAndLocalityItem.Key.DrillCompanyName??"(нет информации)";
            var hdByBuItem = hdByBu[hdByBuNameAndLocalityItem.Key.DrillCompanyName??"(нет информации)"];
            // Stored as a template such as "{0}13" (firstRow 10, rowIndex 3); string.Format later
            // inserts a column letter.
            hdByBuItem.rows.Add("{0}" + (rowIndex + firstRow));
            // MonthData for the range is flattened across all BP wells of this group, and their
            // effective penetration is summed.
            arrayDataCapacity[rowIndex, 1] = hdByBuNameAndLocalityItem.Where(f => f.Item1 == TypeOfWellInfo.BP)
              .SelectMany(f => f.Item2.MonthData(startDateInclusive, finalDateExclusive))
              .Sum(f => f.GetEffectivePenetration());
            
            arrayDataCapacity[rowIndex, 2] = hdByBuNameAndLocalityItem.Where(f => f.Item1 == TypeOfWellInfo.FACT)
              .SelectMany(f => f.Item2.MonthData(startDateInclusive, finalDateExclusive))
              .Sum(f => f.GetEffectivePenetration());
            
            
            // Difference and percent are computed in Excel from the row's own cells through
            // INDIRECT and ROW(), so the same text works on any sheet row. Percent is 0 when plan
            // is 0.
            arrayDataCapacity[rowIndex, 3] = @"=INDIRECT(""C""&ROW())-INDIRECT(""B""&ROW())";

            arrayDataCapacity[rowIndex, 4] = @"=IF(INDIRECT(""B""&ROW()) <> 0, INDIRECT(""C""&ROW())/INDIRECT(""B""&ROW())*100, 0)";
            
            
            // Year-to-date runs from the start of the year of startDateInclusive up to
            // finalDateExclusive.
            arrayDataCapacity[rowIndex, 5] = hdByBuNameAndLocalityItem.Where(f => f.Item1 == TypeOfWellInfo.BP)
              .SelectMany(f => f.Item2.MonthData(CrsWellsiteReportHelper.StartOfYear(startDateInclusive), finalDateExclusive))
              .Sum(f => f.GetEffectivePenetration());

            arrayDataCapacity[rowIndex, 6] = hdByBuNameAndLocalityItem.Where(f => f.Item1 == TypeOfWellInfo.FACT)
              .SelectMany(f => f.Item2.MonthData(CrsWellsiteReportHelper.StartOfYear(startDateInclusive), finalDateExclusive))
              .Sum(f => f.GetEffectivePenetration());

            arrayDataCapacity[rowIndex, 7] = @"=INDIRECT(""G""&ROW())-INDIRECT(""F""&ROW())";

            arrayDataCapacity[rowIndex, 8] = @"=IF(INDIRECT(""F""&ROW()) <> 0, INDIRECT(""G""&ROW())/INDIRECT(""F""&ROW())*100, 0)";


            // Only wells whose DrillEnd falls inside the period count; a null DrillEnd is skipped.
            arrayDataCapacity[rowIndex, 9] = hdByBuNameAndLocalityItem
              .Count(f => f.Item1 == TypeOfWellInfo.BP && f.Item2.DrillEnd != null && f.Item2.DrillEnd< finalDateExclusive && f.Item2.DrillEnd >=startDateInclusive);

            
            arrayDataCapacity[rowIndex, 10] = hdByBuNameAndLocalityItem.
              Count(f => f.Item1 == TypeOfWellInfo.FACT && f.Item2.DrillEnd != null && f.Item2.DrillEnd < finalDateExclusive && f.Item2.DrillEnd >= startDateInclusive);

            arrayDataCapacity[rowIndex, 11] = @"=INDIRECT(""K""&ROW())-INDIRECT(""J""&ROW())";
            arrayDataCapacity[rowIndex, 12] = @"=IF(INDIRECT(""J""&ROW()) <> 0, INDIRECT(""K""&ROW())/INDIRECT(""J""&ROW())*100, 0)";




            // Counts DrillEnd in the calendar year of startDateInclusive before
            // finalDateExclusive, so wells finished earlier in that year than the period are
            // included.
            arrayDataCapacity[rowIndex, 13] = hdByBuNameAndLocalityItem
              .Count(f => f.Item1 == TypeOfWellInfo.BP && f.Item2.DrillEnd != null && f.Item2.DrillEnd.Value.Year == startDateInclusive.Year && f.Item2.DrillEnd.Value < finalDateExclusive);


            arrayDataCapacity[rowIndex, 14] = hdByBuNameAndLocalityItem.
              Count(f => f.Item1 == TypeOfWellInfo.FACT && f.Item2.DrillEnd != null && f.Item2.DrillEnd.Value.Year == startDateInclusive.Year && f.Item2.DrillEnd.Value < finalDateExclusive);

            arrayDataCapacity[rowIndex, 15] = @"=INDIRECT(""O""&ROW())-INDIRECT(""N""&ROW())";
            arrayDataCapacity[rowIndex, 16] = @"=IF(INDIRECT(""N""&ROW()) <> 0, INDIRECT(""O""&ROW())/INDIRECT(""N""&ROW())*100, 0)";




            // Columns R through Y repeat the period and year counts using ExplorationEnd instead
            // of DrillEnd.
            arrayDataCapacity[rowIndex, 17] = hdByBuNameAndLocalityItem
              .Count(f => f.Item1 == TypeOfWellInfo.BP && f.Item2.ExplorationEnd != null&& f.Item2.ExplorationEnd.Value < finalDateExclusive && f.Item2.ExplorationEnd.Value >=startDateInclusive);


            arrayDataCapacity[rowIndex, 18] = hdByBuNameAndLocalityItem.
              Count(f => f.Item1 == TypeOfWellInfo.FACT && f.Item2.ExplorationEnd != null&& f.Item2.ExplorationEnd.Value < finalDateExclusive && f.Item2.ExplorationEnd.Value >=startDateInclusive);

            arrayDataCapacity[rowIndex, 19] = @"=INDIRECT(""S""&ROW())-INDIRECT(""R""&ROW())";
            arrayDataCapacity[rowIndex, 20] = @"=IF(INDIRECT(""R""&ROW()) <> 0, INDIRECT(""S""&ROW())/INDIRECT(""R""&ROW())*100, 0)";




            arrayDataCapacity[rowIndex, 21] = hdByBuNameAndLocalityItem
              .Count(f => f.Item1 == TypeOfWellInfo.BP && f.Item2.ExplorationEnd != null && f.Item2.ExplorationEnd.Value.Year == startDateInclusive.Year && f.Item2.ExplorationEnd.Value < finalDateExclusive);


            arrayDataCapacity[rowIndex, 22] = hdByBuNameAndLocalityItem.
              Count(f => f.Item1 == TypeOfWellInfo.FACT && f.Item2.ExplorationEnd != null && f.Item2.ExplorationEnd.Value.Year == startDateInclusive.Year && f.Item2.ExplorationEnd.Value < finalDateExclusive);

            arrayDataCapacity[rowIndex, 23] = @"=INDIRECT(""W""&ROW())-INDIRECT(""V""&ROW())";
            arrayDataCapacity[rowIndex, 24] = @"=IF(INDIRECT(""V""&ROW()) <> 0, INDIRECT(""W""&ROW())/INDIRECT(""V""&ROW())*100, 0)";

            rowIndex++;
          }

          arrayDataCapacity[rowIndex, 0] = @"Итого:";
          // The locality total row is remembered so the overall total can add it.
          burouRows.Add("{0}" + (rowIndex + firstRow));

          for (int i = 0; i < 6; i++)
          {
            for (int j = 0; j < 2; j++)
            {
              // The column number is the array index plus one. The range runs from the locality's
              // first company row to the row just above this total.
              arrayDataCapacity[rowIndex, 4*i + j + 1] = string.Format("=SUM({0}{1}:{0}{2})", Help.GetColumnByNumber(4 * i + j+2), firstRow + localityRowIndex, firstRow + rowIndex - 1);
            }
            // Same INDIRECT pattern as the company rows, built for each group i: fact is column
            // number 4i+3 and plan is 4i+2.
            arrayDataCapacity[rowIndex, 4*i + 3] = @"=INDIRECT(""" + Help.GetColumnByNumber(4 * i + 3) + @"""&ROW())-INDIRECT(""" +Help.GetColumnByNumber(4 * i + 2) + @"""&ROW())";
            arrayDataCapacity[rowIndex, 4*i + 4] = string.Format(@"=IF(INDIRECT(""{1}""&ROW()) <> 0, INDIRECT(""{0}""&ROW())/INDIRECT(""{1}""&ROW())*100, 0)", Help.GetColumnByNumber(4 * i + 3), Help.GetColumnByNumber(4 * i + 2));

          }
          rowIndex++;
        }
        
        


        // Leaves one empty row between the last locality and the overall total.
        rowIndex++;
        arrayDataCapacity[rowIndex, 0] = "Всего по ЭБ в т.ч. по Подрядчикам :";
        for (int i = 0; i < 6; i++)
        {
          for (int j = 0; j < 2; j++)
          {
            var colNum = 4 * i + j + 2;
            // Joins the locality total rows with "+", giving a formula like =X13+X20 where X is
            // the column letter. A range SUM would also take in the company rows between them.
            arrayDataCapacity[rowIndex, 4*i + j + 1] = "=" + string.Join("+", burouRows.Select(f =>string.Format(f, Help.GetColumnByNumber(colNum))));
          }
          arrayDataCapacity[rowIndex, 4*i + 3] = @"=INDIRECT(""" + Help.GetColumnByNumber(4 * i + 3) + @"""&ROW())-INDIRECT(""" +Help.GetColumnByNumber(4 * i + 2) + @"""&ROW())";
          arrayDataCapacity[rowIndex, 4*i + 4] = string.Format(@"=IF(INDIRECT(""{1}""&ROW()) <> 0, INDIRECT(""{0}""&ROW())/INDIRECT(""{1}""&ROW())*100, 0)", Help.GetColumnByNumber(4 * i + 3), Help.GetColumnByNumber(4 * i + 2));

        }
        rowIndex++;
        if (hdByBu.Count > 1)
        {
          // One company summary row follows the total; it is copied for the remaining companies.
          CopyExcelRows(worksheet, firstRow+rowIndex, firstRow+rowIndex, hdByBu.Count - 1);
        }
        foreach (var hd1 in hdByBu)
        {
          arrayDataCapacity[rowIndex, 0] = hd1.Key;
          for (int i = 0; i < 6; i++)
          {
            for (int j = 0; j < 2; j++)
            {
              var colNum = 4 * i + j + 2;
              // Adds up that company's rows from every locality, using the templates stored while
              // they were filled.
              arrayDataCapacity[rowIndex, 4*i + j + 1] = "=" + string.Join("+", hd1.Value.rows.Select(f => string.Format(f, Help.GetColumnByNumber(colNum))));
            }
            arrayDataCapacity[rowIndex, 4*i + 3] = @"=INDIRECT(""" + Help.GetColumnByNumber(4 * i + 3) + @"""&ROW())-INDIRECT(""" +Help.GetColumnByNumber(4 * i + 2) + @"""&ROW())";
            arrayDataCapacity[rowIndex, 4*i + 4] = string.Format(@"=IF(INDIRECT(""{1}""&ROW()) <> 0, INDIRECT(""{0}""&ROW())/INDIRECT(""{1}""&ROW())*100, 0)", Help.GetColumnByNumber(4 * i + 3), Help.GetColumnByNumber(4 * i + 2));

          }

          // After the last company row, rowIndex equals the number of filled rows, which is the
          // height of the A..Y range written next.
          rowIndex++;
        }
        //Set
        SetExcelFormulaValues(worksheet, string.Format("A{0}:Y{1}", firstRow, firstRow + rowIndex - 1), arrayDataCapacity);
      }
      // With no data, rowIndex stays 0 and the fixed offset from firstRow is returned instead.
      if(rowIndex>0)
        return firstRow +rowIndex + 8;
      return firstRow + 14;
      }
    }
  }
}
