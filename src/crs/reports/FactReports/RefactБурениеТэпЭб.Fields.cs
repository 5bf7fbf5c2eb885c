/*
 * Holds the date range and day-count state for a partial Excel report builder, and supplies the
 * fixed workbook template name this report uses.
 */
using System;
using System.Collections.Generic;
using BLToolkit.Data;
using crs.model.Reports;
using NPOI.SS.UserModel;

namespace crs.reports.FactReports
{
    internal sealed partial class RefactБурениеТэпЭб : CrsExcelReportBuilderBase
    {
        private DateTime _endDate;
        private DateTime _startDate;
        private int      _daysCurM, _daysPrevM, _daysCurY, _daysPrevY;

        /// <summary>
        /// A Guid-to-Guid lookup that starts as null, so any code reading it must handle the
        /// unassigned case.
        /// </summary>
        private IDictionary<Guid, Guid> rltr2Root = null;


        public override string GetReportTemplate()
        {
            return "Бурение ТЭП ЭБ.xlsx";
        }
    }
}
