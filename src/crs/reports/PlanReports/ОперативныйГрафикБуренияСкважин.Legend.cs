/*
 * Draws a legend block on an Excel worksheet: each distinct work/colour pair gets a row styled
 * with that colour and hatch, with a descriptive caption beside it. The caption is built from
 * reference dictionaries for work, well kind and formation. DrawLegendSquare returns the next free
 * row so that more content can follow below. GetWorkSetting resolves the colour setting for one
 * planned work from its well's attributes.
 */
using Crs.Db;
using crs.Api;
using crs.model;
using crs.model.Reports;
using DrillProject.Common.Helper;
using DrillProject.Data.Reference;
using DrillProject.Data.Setting;
using Newtonsoft.Json;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using static crs.reports.CrsExcelHelperBase;

namespace crs.reports.PlanReports
{
    internal sealed partial class ОперативныйГрафикБуренияСкважин : CrsExcelReportBuilderBase
    {
        private int DrawLegendSquare(int sheetNum,
            List<Tuple<Guid, SettingWorkColor>> legend,
            int rowFrom)
        {
            // Duplicates are removed by Tuple equality, which compares each component with its own
            // Equals.
            var distinctWorkList = legend.Distinct().ToArray();

            if (distinctWorkList.Count() > 1)
            {
                // Row copying runs only when there is more than one entry, and the copy count is
                // the number of entries minus one.
                CopyExcelRows(GetWorksheet(sheetNum), rowFrom - 1, rowFrom, distinctWorkList.Count() - 1);
            }

            // colFrom
            const int ColCategory = 12;
            // colTo
            const int ColName = 28;

            if (distinctWorkList.Any())
            {
                foreach (var work in distinctWorkList)
                {
                    // Columns 12 to 28 of the current row are styled as the colour swatch. A hatch
                    // style without a mapped pattern falls back to Solid, and a hatch style of
                    // zero or below gets no pattern colour.
                    SetCellStyle(
                        GetWorksheet(sheetNum),
                        ColCategory,
                        rowFrom,
                        ColName,
                        rowFrom,
                        backGroundColor: work.Item2.BackgroundColorArgb,
                        fontStyle: new[] { FontStyle.Bold },
                        patternType: _patternsCell.ContainsKey(work.Item2.HatchStyle)
                            ? _patternsCell[work.Item2.HatchStyle]
                            : PatternTypes.Solid,
                        patternColor: work.Item2.HatchStyle <= 0 ? (int?)null : work.Item2.ForegroundColorArgb,
                        borderPositions:
                        new[] { BorderPosition.Around },
                        borderLineType: LineType.Thin,
                        borderColor: work.Item2.BorderColorArgb);

                        // A work id missing from the dictionary starts the caption as an empty
                        // string, so later parts still begin with a space.
                        var workText = _refWorkDictionary.ContainsKey(work.Item1)
                            ? _refWorkDictionary[work.Item1].value
                            : "";

                        // For a move, a positive distance is appended. For example, a distance of
                        // 5 gives "<name> 5, м", while 0 or null adds nothing.
                        if (work.Item1 == RefWork.Передвижка)
                        {
                            if (work.Item2.Movement.HasValue)
                            {
                                if (work.Item2.Movement.Value > 0)
                                    workText = $"{workText} {work.Item2.Movement.Value}, м";
                            }
                        }

                        if (work.Item2.WellKindId.HasValue)
                        {
                            workText += _refWellKindDictionary.ContainsKey(work.Item2.WellKindId.Value)
                                ? " " + _refWellKindDictionary[work.Item2.WellKindId.Value].value
                                : "";
                        }

                        if (work.Item2.FormationId.HasValue)
                        {
                            workText += _refFormationDictionary.ContainsKey(work.Item2.FormationId.Value)
                                ? " " + _refFormationDictionary[work.Item2.FormationId.Value].value
                                : "";
                        }

                        // Skips adding "ГРП" when a dictionary value already put it in the
                        // caption, so it never appears twice.
                        if (!workText.Contains("ГРП"))
                        {
                            if (work.Item2.HasHydrofracturing.HasValue)
                            {
                                if (work.Item2.HasHydrofracturing.Value)
                                {
                                    workText += " ГРП";
                                }
                            }
                        }

                        // The offsets are appended with spaces, "from" before "to", each only when
                        // it has a value.
                        if (work.Item2.OffsetFrom.HasValue)
                        {
                            workText = $"{workText} {work.Item2.OffsetFrom.Value}";
                        }

                        if (work.Item2.OffsetTo.HasValue)
                        {
                            workText = $"{workText} {work.Item2.OffsetTo.Value}";
                        }

                        // The caption goes in the column just right of the swatch, column 29.
                        SetExcelValue(GetWorksheet(sheetNum), ColName + 1, rowFrom, workText);
                        // Each legend entry takes two rows.
                        rowFrom += 2;
                }
            }
            else
            {
                // An empty legend still advances two rows, the same as a single entry.
                rowFrom += 2;

            }
            return rowFrom;
        }

        public SettingWorkColor GetWorkSetting(PlanWellInfo.PlanWork work, PlanWellInfo well)
        {
            // A null work id gives the default setting. The move distance is passed only for
            // Передвижка works, and the pilot and GRP counts are reduced to "greater than zero"
            // flags.
            return work.RefWorkId != null
                ? WorkColorHelper.GetColor(_settingsWorkColors, work.RefWorkId.Value,
                            work.RefWorkId == RefWork.Передвижка ? work.Movement : null,
                            well.DpWellKind, well.DpWellCategory, well.OffsetActual, well.DpIsGasWell, well.PilotCount > 0, well.GrpCount > 0, well.IdGeoTarget, false)
                : SettingWorkColor.Default;
        }
    }
}
