/*
 * Builds a multi-sheet Excel report from a template: one summary sheet for the whole selection,
 * then one sheet per field. DoBuildReport turns the selection into object groups and, for each
 * group, calls TryPrepareData, GetWorksheetTitle and FillWorksheet, which share their data through
 * the instance fields below. A group gets a sheet only when preparation succeeds and a title is
 * produced. Failures are logged rather than rethrown.
 */
using Crs.Db;
using Crs.Db.Integration.Smb;
using crs.Api;
using crs.Helpers;
using crs.model.Reports;
using System;
using System.Collections.Generic;
using System.Linq;

namespace crs.reports.FactReports
{
  [ReportGuid("{234E7F1A-DFF2-4D6A-9EB4-2BF9D610CCFA}")]
  internal sealed partial class RefactПпдн7Бур : CrsExcelReportBuilderBase
  {
    /// <summary>
    /// Read after FillWorksheet to decide whether the sheet's tab turns red, then reset to false
    /// after every written sheet so each sheet starts with a clean flag.
    /// </summary>
    private bool _hasValues = false;
    private IEnumerable<IvSapAmmountBySet> _costsFact;
    private IEnumerable<IvSapAmmountBySet> _costsFactTotal;
    private CRS_smb_well[] _vmrInfos = new CRS_smb_well[] { };

    private IEnumerable<crs.Api.WellInfo> _headers;
    private IEnumerable<crs.Api.PlanWellInfo> _headersBench;
    private IEnumerable<crs.Api.PlanWellInfo> _headersPlan;

    /// <summary>
    /// These well groupings start as empty arrays rather than null.
    /// </summary>
    Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] _wellsInfos = new Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] { };
    Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] _hdNn = new Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] { };
    Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] _hdNnYura = new Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] { };
    Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] _hdNnPaleoz = new Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] { };
    Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] _hdNnBazen = new Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] { };
    Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] _hdNnGrp = new Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] { };
    Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] _hdNnGrpYura = new Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] { };
    Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] _hdNnGrpPaleoz = new Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] { };
    Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] _hdNnGrpBazen = new Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] { };
    Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] _hdNnWater = new Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] { };
    Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] _hdHorPilot = new Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] { };
    Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] _hdHorNoPilot = new Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] { };
    Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] _hdHorYuraPilot = new Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] { };
    Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] _hdHorPaleozPilot = new Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] { };
    Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] _hdHorBazenPilot = new Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] { };
    Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] _hdHorYuraNoPilot = new Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] { };
    Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] _hdHorPaleozNoPilot = new Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] { };
    Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] _hdHorBazenNoPilot = new Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] { };
    Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] _hdHorZabPilot = new Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] { };
    Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] _hdHorZabNoPilot = new Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] { };
    Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] _hdHorMgrpPilot = new Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] { };
    Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] _hdHorMgrpNoPilot = new Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] { };
    Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] _hdHorMgrpYuraPilot = new Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] { };
    Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] _hdHorMgrpPaleozPilot = new Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] { };
    Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] _hdHorMgrpBazenPilot = new Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] { };
    Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] _hdHorMgrpYuraNoPilot = new Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] { };
    Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] _hdHorMgrpPaleozNoPilot = new Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] { };
    Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] _hdHorMgrpBazenNoPilot = new Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] { };
    Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] _hdHorGas = new Tuple<TypeOfWellInfo, crs.Api.WellInfo>[] { };

    public RefactПпдн7Бур()
    {
      // Every instance uses CrsOpenXmlExcelHelper as its builder factory.
      BuilderCtor = () => new CrsOpenXmlExcelHelper();
    }

    public override string GetReportTemplate()
    {
      return "ППДН-7_БУР.xlsx";
    }

    protected override void DoBuildReport(
      CrsContext ctx,
      dynamic workbook,
      DateTime startDateInclusive,
      DateTime finalDateExclusive,
      IQueryable<Guid> objects,
      Guid objectsType,
      ReportBuilderArg stages
      )
    {
      TraceInformation("DoBuildReport ППДН-7_БУР", new object[] { });
      try
      {
        // The first group always covers the whole selection; the groups added after it cover one
        // field each.
        var records = new List<Models.PpdnObjectGroup>();
        // Сделал костыль, чтобы ппдн можно было бы сделать по компании,
        // но при этом иметь возможность добавить шапку под каждым месторождением
        if (objectsType == v_company_structure.company)
        {
          // The summary group keeps the original company ids, while objects is replaced by the
          // fields those companies own. For example, two companies owning three fields give four
          // groups: one company group and three field groups.
          records.Add(new Models.PpdnObjectGroup(v_company_structure.company, objects));
          // The company ids are copied into a list before objects is reassigned. The new query
          // then captures oldObjects instead of the variable it is being assigned to.
          var oldObjects = objects.ToList();
          objects = ctx.CRS_ref_field
            .Where(f => oldObjects.Contains(f.uidOwner.Value))
            .Select(t => t.dbid)
            .Distinct();
        }
        else
        {
          // For a field selection, the summary group holds every selected id. Selecting one field
          // therefore yields two groups: a summary and that field alone.
          records.Add(new Models.PpdnObjectGroup(v_company_structure.Field, objects));
        }
        records.AddRange(objects.Select(guid => new Models.PpdnObjectGroup(v_company_structure.Field, new[] { guid }.AsQueryable())));


        var startOfYear = CrsWellsiteReportHelper.StartOfYear(startDateInclusive);
        // Only the year of the period start is written into the sheet.
        var reportDate = startOfYear.Year;
        // Counts written sheets, not groups, so a skipped group does not leave a gap in the sheet
        // numbers.
        var sheetNumber = 1;
        foreach (var objectGroup in records)
        {
          // Loads the data for this group into the shared fields before the title and fill steps
          // read them.
          var preparedSuccessfull = this.TryPrepareData(ctx, startDateInclusive, objectGroup.Objects, objectGroup.ObjectType, startOfYear);
          // заполнение страницы
          string worksheetTitle = GetWorksheetTitle(ctx);
          // если есть данные
          if (preparedSuccessfull && !String.IsNullOrEmpty(worksheetTitle))
          {
            //Добавляем копию листа в заготовленный файл 
            if (sheetNumber > 1) this.CopyExcelSheets(1);
            // The first written sheet uses the template's sheet 1 as is; each later sheet is first
            // copied from sheet 1 and then fetched by its new number.
            var workSheet = this.GetWorksheet(sheetNumber);

            // The year goes in F5 and the title in B3.
            this.SetExcelValue(workSheet, "F5", reportDate);
            this.SetExcelValue(workSheet, "B3", worksheetTitle);
            if (sheetNumber > 1)
            {
              // Only later sheets are renamed, after the field of the group's first id. If the
              // summary group is skipped, the first field sheet lands on sheet 1 and keeps the
              // template's name.
              var fieldName = CRS_ReportHelper.GetFieldName(ctx, objectGroup.Objects.First());
              this.SetExcelSheetName(workSheet, fieldName);
            }

            this.FillWorksheet(startDateInclusive, workSheet, startOfYear);

            if (!_hasValues)
            {
              // A red tab marks a sheet that FillWorksheet left without values.
              this.SetLastSheetTabColor(workSheet, "ff0000");
            }
            _hasValues = false;
            sheetNumber++;
          }
        }

        TraceInformation("Отчет ППДН-7_БУР построен", new object[] { });

        CrsHelper.WriteEntry(Log, "ППДН-7_БУР построен");
        CrsHelper.FlushLog();
      }
      catch (Exception e)
      {
        // Any exception ends the whole loop; sheets already written stay in the workbook, and the
        // message is logged instead of propagating.
        CrsHelper.WriteEntry(Log, "ППДН-7_БУР ошибка:" + e.Message);
        CrsHelper.FlushLog();
        this.TraceError(e);
      }
      finally
      {
        // Sheet 1 is made active whether the build finished or failed.
        this.SetActiveSheet(1);
      }
    }
  }
}
