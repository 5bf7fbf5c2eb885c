/*
 * Declares private integer index constants, 1 to 3 and 9, for this partial report builder class.
 */
using NLog;

using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using NPOI.HPSF;

using BLToolkit.Data;
using crs.model;

namespace crs.reports.FactReports {
    partial class ReportФактЭбЗбсBuilder {

        /// <summary>
        /// Being const, each value is fixed at compile time, so editing one changes every use
        /// within this class.
        /// </summary>
        private const int ALLOTMENTS_9_TYPES_ZBS_INDEX = 1;
        private const int ALLOTMENTS_9_TYPES_EB_INDEX = 2;
        private const int ALLOTMENTS_25_TYPES_ZBS_INDEX = 3;
        private const int PROTOTYPE_MONTH_SHEET_INDEX = 9;
    }
}
