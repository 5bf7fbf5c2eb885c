/*
 * Writes approval signature blocks onto one worksheet of the drilling schedule report.
 * AddSignatures splits the signatures by vertical alignment, groups each part by horizontal
 * alignment, copies template rows so the largest column group fits, and then calls
 * WriteSignaturesBlock for every signature. Each column stacks its blocks downward from a fixed
 * start row. The returned value depends only on the size of the largest Нижний group.
 */
using System;
using System.Linq;
using crs.model;
using DrillProject.Data.Reference;
using DrillProject.Data.Setting;
using crs.model.Reports;

namespace crs.reports.PlanReports
{
    sealed partial class ОперативныйГрафикБуренияСкважин : CrsExcelReportBuilderBase
    {
        /// <summary>
        /// Writes one block and returns rowFrom + 8, so a block starting at row 30 returns 38. The
        /// position row is still skipped when PositionId is null or not found in
        /// _refPositionDictionary, which keeps every block the same height.
        /// </summary>
        private int WriteSignaturesBlock(int sheetNum, int rowFrom, int colFrom, SettingReportSignature sign, string dzoShortName)
        {
            this.SetExcelValue(GetWorksheet(sheetNum), colFrom, rowFrom, "УТВЕРЖДАЮ");
            rowFrom++;
            if (sign.PositionId.HasValue)
            {
                if (_refPositionDictionary.ContainsKey(sign.PositionId.Value))
                {
                    this.SetExcelValue(GetWorksheet(sheetNum), colFrom, rowFrom,
                        _refPositionDictionary[sign.PositionId.Value].Name);
                }
            }
            rowFrom++;
            this.SetExcelValue(GetWorksheet(sheetNum), colFrom, rowFrom, "Филиала " + dzoShortName);
            rowFrom++;
            this.SetExcelValue(GetWorksheet(sheetNum), colFrom, rowFrom, "");
            rowFrom++;
            this.SetExcelValue(GetWorksheet(sheetNum), colFrom, rowFrom, "_________________" + sign.Name);
            rowFrom++;
            this.SetExcelValue(GetWorksheet(sheetNum), colFrom, rowFrom, "[____]_________________20___ г.");
            // Advancing by 3 leaves two empty rows, making each block eight rows tall, the same
            // span as the template rows 30–37 and 2–9.
            rowFrom += 3;
            return rowFrom;
        }

        private int AddSignatures(int numSheet, SettingReportSignature[] signatures, string dzoShortName)
        {
            // Keeps the value 1 when there are no Нижний signatures, so the method then returns
            // 13.
            var topSignatureCount = 1;
            if (signatures.Any())
            {
                // Sorting groups by descending size makes First() the tallest column, which
                // decides how many template copies are needed.
                var topSignatures = signatures
                    .Where(f => f.VerticalAlignment == SettingReportSignatureVerticalAlignment.Верхний)
                    .GroupBy(f => f.HorizontalAlignment).OrderByDescending(f => f.Count()).ToArray();

                if (topSignatures.Any())
                {
                    if (topSignatures.First().Count() > 1)
                    {
                        // Inserts count − 1 extra copies of the eight-row template, so three
                        // signatures in one column get two copies and 24 rows.
                        this.CopyExcelRows(GetWorksheet(numSheet), 30, 37, topSignatures.First().Count() - 1);
                    }

                    foreach (var signature in topSignatures)
                    {
                        // Левый maps to column 6, Центральный to column 51, and any other
                        // alignment to column 177.
                        var colFrom = signature.Key == SettingReportSignatureHorizontalAlignment.Левый
                            ? 6
                            : signature.Key == SettingReportSignatureHorizontalAlignment.Центральный ? 51 : 177;
                        var rowFrom = 30;
                        foreach (var signatureValue in signature)
                        {
                            rowFrom = WriteSignaturesBlock(numSheet, rowFrom, colFrom, signatureValue, dzoShortName);
                        }
                    }
                }
                else
                {
                    // With no Верхний signatures, the unused template rows are removed.
                    this.DeleteExcelRows(GetWorksheet(numSheet), 30, 36);
                }

                var bottomSignatures = signatures
                    .Where(f => f.VerticalAlignment == SettingReportSignatureVerticalAlignment.Нижний)
                    .GroupBy(f => f.HorizontalAlignment).OrderByDescending(f => f.Count()).ToArray();

                if (bottomSignatures.Any())
                {
                    // Holds the size of the largest Нижний column group, which later sets the
                    // return value.
                    topSignatureCount = bottomSignatures.First().Count();

                    if (topSignatureCount > 1)
                    {
                        this.CopyExcelRows(GetWorksheet(numSheet), 2, 9, topSignatureCount - 1);
                    }

                    foreach (var signature in bottomSignatures)
                    {
                        var colFrom = signature.Key == SettingReportSignatureHorizontalAlignment.Левый
                            ? 6
                            : signature.Key == SettingReportSignatureHorizontalAlignment.Центральный ? 51 : 177;
                        var rowFrom = 2;
                        foreach (var signatureValue in signature)
                        {
                            rowFrom = WriteSignaturesBlock(numSheet, rowFrom, colFrom, signatureValue, dzoShortName);
                        }
                    }
                }
            }
            // Two stacked Нижний signatures give 8 × 2 + 5 = 21.
            return 8 * topSignatureCount + 5;
        }
    }
}
