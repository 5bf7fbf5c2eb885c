using System;
using System.Collections.Generic;
using System.Linq;
using crs.Api;
using crs.Helpers;
using crs.model.Reports;
using DrillProject.Data.Reference;
using DrillProject.Data.Setting;

namespace crs.reports.PlanReports
{
    /// <summary>
    ///     Отчет "Сравнение графиков строительства скважин"
    /// </summary>
    internal sealed partial class СравнениеГрафиковСтроительстваСкважин : CrsExcelReportBuilderBase
    {
        #region Cache

        /// <summary>
        /// This static cache is shared by all report instances, and here it is only read.
        /// </summary>
        private static Dictionary<Guid, RefPosition> _refPositionDictionary = new Dictionary<Guid, RefPosition>();
        private static Dictionary<Guid, Crs.Db.CRS_ref_work> _refWorkDictionary = new Dictionary<Guid, Crs.Db.CRS_ref_work>();
        private static Dictionary<Guid, Crs.Db.CRS_ref_well_kind> _refWellKindDictionary = new Dictionary<Guid, Crs.Db.CRS_ref_well_kind>();
        private static Dictionary<Guid, Crs.Db.CRS_ref_formation> _refFormationDictionary = new Dictionary<Guid, Crs.Db.CRS_ref_formation>();

        #endregion Cache

        #region CrsExcelReportBuilderBase

        private int AddSignatures(SettingReportSignature[] signatures)
        {
            var rows = 0;
            // With no signatures, the method returns 0 and the template rows are left unfilled.
            if (signatures.Any())
            {
                // верхняя часть хвоста
                var signs = GetSignsObject(signatures.Where(f => f.VerticalAlignment == SettingReportSignatureVerticalAlignment.Top).ToArray());
                var rowCount = signs.GetLength(0);
                if (rowCount > 0)
                {
                    // в шаблоне уже есть несколько строчек, так что не добавляем сразу нужное кол-во строчек, а только недостающие
                    if (rowCount > 4)
                    {
                        // The template already holds 4 signature rows, so only the missing ones
                        // are copied.
                        CopyExcelRows(GetWorksheet(1), 109, 109, rowCount - 4);
                    }

                    SetExcelValues(GetWorksheet(1), $"B109:U{109 + rowCount - 1}", signs);
                }

                // нижняя часть хвоста
                signs = GetSignsObject(signatures.Where(f => f.VerticalAlignment == SettingReportSignatureVerticalAlignment.Bottom).ToArray());
                var bottomRowCount = signs.GetLength(0);
                if (bottomRowCount > 0)
                {
                    // в шаблоне уже есть несколько строчек, так что не добавляем сразу нужное кол-во строчек, а только недостающие
                    if (bottomRowCount > 4)
                    {
                        CopyExcelRows(GetWorksheet(1), 3, 3, bottomRowCount - 4);
                        // Only rows inserted at row 3 are returned, since they move the rest of
                        // the sheet down. Rows added at 109 are not counted.
                        rows = bottomRowCount - 4;
                    }

                    SetExcelValues(GetWorksheet(1), $"B3:U{3 + bottomRowCount - 1}", signs);
                }
            }

            return rows;
        }

        /// <summary>
        /// Создает массив для вставки подписей в отчет
        /// </summary>
        /// <param name="signatures">коллекция подписей</param>
        /// <returns>массив для вставки в excel</returns>
        private static object[,] GetSignsObject(SettingReportSignature[] signatures)
        {
            // For empty input this stays 0x0, so GetLength(0) is 0 and the caller writes nothing.
            var signs = new object[0, 0];
            if (signatures.Any())
            {
                // коллекции должности и инициалов одинаковы для всех отчетов, но шаблоны разные, потому 
                // нужно расчитать позиции инициалов и их должности в зависимости от количества заполненных колонок на странице:
                // 3 левые колонки, 6 средних и 3 правые
                // так же при расчете нужно учесть ячейку для подчеркивания
                var maxCount = signatures.GroupBy(f => f.HorizontalAlignment)
                    .Select(f => f.Count())
                    .Max();
                // Each signer takes a 6-row block: position, a blank row, name, date line, then
                // two spacer rows. The last block drops its two spacers. For example, 2 signers in
                // the fullest column give 2*6-2 = 10 rows, and the second block writes rows 6, 8
                // and 9.
                signs = new object[maxCount * (5 + 1) - 2, 20];

                var resultLeftRowNumber = 0;
                var resultRightRowNumber = 0;
                var resultCenterRowNumber = 0;
                foreach (var item in signatures)
                {
                    int rowIndex;
                    int columnIndex;
                    switch (item.HorizontalAlignment)
                    {
                        case SettingReportSignatureHorizontalAlignment.Left:
                            columnIndex = 0;
                            rowIndex = resultLeftRowNumber;
                            resultLeftRowNumber += 6;
                            break;
                        case SettingReportSignatureHorizontalAlignment.Center:
                            columnIndex = 8;
                            rowIndex = resultCenterRowNumber;
                            resultCenterRowNumber += 6;
                            break;
                        case SettingReportSignatureHorizontalAlignment.Right:
                            // The array is 20 columns wide, matching B:U, so index 19 lands in
                            // column U.
                            columnIndex = 19;
                            rowIndex = resultRightRowNumber;
                            resultRightRowNumber += 6;
                            break;

                        default:
                            // Any alignment other than Left, Center or Right aborts the report.
                            throw new ArgumentOutOfRangeException();
                    }

                    // If the position is missing or not cached, a placeholder text is written
                    // instead of failing.
                    if (item.PositionId.HasValue && _refPositionDictionary.ContainsKey(item.PositionId.Value))
                        signs[rowIndex, columnIndex] = _refPositionDictionary[item.PositionId.Value].Name;
                    else
                        signs[rowIndex, columnIndex] = "Неизвестно";

                    // Skipping one row leaves a blank line between the position and the name.
                    rowIndex += 2;
                    signs[rowIndex, columnIndex] = item.Name;

                    rowIndex++;
                    signs[rowIndex, columnIndex] = "_____   _________________20___г.";
                }
            }

            return signs;
        }

        #endregion CrsExcelReportBuilderBase
    }
}
