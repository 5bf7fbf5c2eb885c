/*
 * Part of an Excel report builder, tagged with a fixed report GUID. It sets up the starting state
 * the class's other parts share: sheet names, a flag, a map from integer keys to fill patterns,
 * and empty well, colour-setting and pump collections. It also makes the builder create an OpenXML
 * Excel helper and names the workbook template.
 */
using System;
using System.Collections.Generic;
using DrillProject.Chart;
using crs.model.Reports;
using Crs.Db;
using DrillProject.Data.Setting;
using NLog;
using NPOI.SS.UserModel;

namespace crs.reports.PlanReports
{
  [ReportGuid("62FC84E2-DAF2-4DD5-A57B-0529F909DE6C")]
  internal sealed partial class ОперативныйГрафикБуренияСкважин : CrsExcelReportBuilderBase
  {
    #region Поля

    private string _defSheetName = "Образец год";

    private readonly List<string> _sheetsNewNames = new List<string> {
      "Проходка",
      "Дни бурения",
      "Пробурено",
      "Сдано",
      "Введено"
    };

    private bool _withFact = true;

    /// <summary>
    /// Unlike the other fields this one is public and can be changed. Each key maps to one pattern,
    /// so a key with no entry has no pattern here.
    /// </summary>
    public IDictionary<int, CrsExcelHelperBase.PatternTypes> _patternsCell = new Dictionary<int, CrsExcelHelperBase.PatternTypes>
      {
        {0, CrsExcelHelperBase.PatternTypes.Solid},
        {15, CrsExcelHelperBase.PatternTypes.DarkGray},
        {13, CrsExcelHelperBase.PatternTypes.MediumGray},
        {10, CrsExcelHelperBase.PatternTypes.LightGray},
        {9, CrsExcelHelperBase.PatternTypes.Gray125},
        {8, CrsExcelHelperBase.PatternTypes.Gray0625},
        {29, CrsExcelHelperBase.PatternTypes.DarkVertical},
        {30, CrsExcelHelperBase.PatternTypes.DarkHorizontal},
        {21, CrsExcelHelperBase.PatternTypes.DarkDown},
        {22, CrsExcelHelperBase.PatternTypes.DarkUp},
        {50, CrsExcelHelperBase.PatternTypes.DarkGrid},
        {47, CrsExcelHelperBase.PatternTypes.DarkTrellis},
        {25, CrsExcelHelperBase.PatternTypes.LightVertical},
        {26, CrsExcelHelperBase.PatternTypes.LightHorizontal},
        {19, CrsExcelHelperBase.PatternTypes.LightDown},
        {20, CrsExcelHelperBase.PatternTypes.LightUp},
        {49, CrsExcelHelperBase.PatternTypes.LightGrid},
        {11, CrsExcelHelperBase.PatternTypes.LightTrellis},
      };

    private Dictionary<Guid, CRS_smb_well> _actualWellsInfo = new Dictionary<Guid, CRS_smb_well>();


    private List<SettingWorkColor> _settingsWorkColors = new List<SettingWorkColor>();

    /// <summary>
    /// These start as empty arrays, not null, so they can be enumerated before anything assigns
    /// them.
    /// </summary>
    private Tuple<Guid, string>[] _pumps = new Tuple<Guid, string>[0];

    private CRS_smb_well[] _smbWellData = new CRS_smb_well[0];
    #endregion

    public ОперативныйГрафикБуренияСкважин()
    {
      // This stores a factory lambda, not an instance, so each call makes a new helper.
      BuilderCtor = () => new CrsOpenXmlExcelHelper();
    }

    #region IReportBuilder Members

    public override string GetReportTemplate()
    {
      // This is only a file name, with no directory part.
      return "Оперативный график бурения скважин.xlsx";
    }
    #endregion
  }
}
