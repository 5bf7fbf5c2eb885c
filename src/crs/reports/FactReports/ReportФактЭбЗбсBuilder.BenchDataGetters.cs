/*
 * Gives read access to the bench data's stored pages for the last year, the current year and the
 * full period, as well as its month units, locality names and CheckDo string, plus two date
 * bounds.
 */
using System;
using System.Collections.Generic;
using Crs.Db;
using crs.Api;
using static crs.Api.WellInfo;
using crs.Helpers;
using Microsoft.VisualBasic;
using Oracle.ManagedDataAccess.Client;

namespace crs.reports.FactReports
{
    internal partial class ReportФактЭбЗбсBuilder
    {
        internal partial class BenchData
        {
            /// <summary>
            /// Returns the stored array reference itself, so any edits the caller makes show up in
            /// later calls.
            /// </summary>
            public object[,] GetDataNzsLastYear()
            {
                return PageLastYear;
            }

            public object[,] GetDataCurrentYear()
            {
                return PageCurrentYear;
            }

            public object[,] GetDataFullNzs()
            {
                return PageFullNzs;
            }

            public string GetDzoString()
            {
                return CheckDo;
            }


            /// <summary>
            /// Returns the stored list itself, not a copy, so callers share and can modify it.
            /// </summary>
            public List<DataUnit> GetDataMonthes()
            {
                return _monthesCurYear;
            }

            public string[] GetLocalitiesCurY()
            {
                return _localitiesCurY;
            }

            public DateTime StartDateInclusive { get; }
            public DateTime FinalDateExclusive { get; }
        }
    }
}
