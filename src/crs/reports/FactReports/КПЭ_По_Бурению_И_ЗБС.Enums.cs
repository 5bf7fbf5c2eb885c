/*
 * Declares two private enums nested in the partial report builder, each numbered explicitly from
 * zero.
 */
using Crs.Db;
using CodeJam;
using CodeJam.Strings;
using crs.Api;
using crs.model.Reports;
using DocumentFormat.OpenXml.Spreadsheet;
using NPOI.XSSF.UserModel;
using crs.Helpers;

namespace crs.reports.FactReports
{
    internal sealed partial class КПЭ_По_Бурению_И_ЗБС : CrsExcelReportBuilderBase
    {
        /// <summary>
        /// Values run from 0 to 6 without gaps. Casting an int outside that range gives an unnamed
        /// value, not an error.
        /// </summary>
        enum NpvEnum
        {
            Avar = 0,
            Brak = 1,
            Geol = 2,
            Osloz = 3,
            Meteo = 4,
            Prostoi = 5,
            Remont = 6
        }

        enum CommentsEnum
        {
            DeviationDrill = 0,
            DeviationNoMetrage = 1,
            DeviationDays = 2,
            DeviationNPV = 3
        }
    }
}
