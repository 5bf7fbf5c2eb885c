/*
 * Fills one worksheet: it names the sheet after doName and writes a period heading into A5. It
 * then splits the well rows by drill type and writes three tables in turn. Each builder starts at
 * the row returned by the one before it.
 */
using crs.Api;
using Crs.Db;
using crs.model.Reports;
using OfficeOpenXml;
using OfficeOpenXml.Style;
using System;
using System.Linq;

namespace crs.reports.FactReports
{
    #region Отчет по строительству скважин ЗБС и ЗУ с углублением
    sealed partial class RefactОтчетПоСтроительствуСкважинЗбсУглубл : CrsExcelReportBuilderBase
    {
        void SetData(int sheetNum, string doName, DateTime startDateInclusive, DateTime finalDateExclusive, Tuple<TypeOfWellInfo, WellInfo>[] hd)
        {
            var sheet = GetWorksheet(sheetNum);
            SetExcelSheetName(sheet, doName);
            // The month and year come only from the start date, so a range that spans months is
            // still labelled with its first month.
            SetExcelValue(sheet, "A5", string.Format("По {0} за {1} месяц и с начала {2} года ", doName, Help.MonthNames[startDateInclusive.Month], startDateInclusive.Year));
            // The first table begins at row 16; the builders pass back the row where the next
            // table starts, so their call order fixes the vertical layout.
            int row = 16;
            var Obj = hd.Where(f => f.Item2.DrillType == DrillTypeEnum.ЗабойнаяБоковая).ToArray();
            row = DoBuildEb(sheet, Obj, row, startDateInclusive, finalDateExclusive);

            Obj = hd.Where(f => f.Item2.DrillType == DrillTypeEnum.ЗаОбсаживающимХвостовиком).ToArray();
            row = DoBuildRb(sheet, Obj, row, startDateInclusive, finalDateExclusive);

            // The third table, after the liner table, holds the lateral wells again by ГС/ННС.
            Obj = hd.Where(f => f.Item2.DrillType == DrillTypeEnum.ЗабойнаяБоковая).ToArray();
            DoBuildZbs(sheet, Obj, row, startDateInclusive, finalDateExclusive);
        }
    }
    #endregion
}
