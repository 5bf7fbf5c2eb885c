/*
 * Fills worksheet 4 with month-by-month comparisons for one year, business-plan wells against plan
 * wells. Each of the four blocks builds a 2x12 array: row 0 comes from dataBp, row 1 from
 * dataPlan, and column i holds month i+1. Each array is written into a fixed two-row range
 * spanning columns B to M. The first three blocks count wells by drilling end, exploration end and
 * exploitation begin date. The last block turns drilling time into an average per calendar day.
 */
using System;
using System.Linq;
using crs.model.Reports;
using crs.Api;

namespace crs.reports.PlanReports
{
    internal sealed partial class ОперативныйГрафикБуренияСкважин : CrsExcelReportBuilderBase
    {
        private void SetDataBp(PlanWellInfo[] dataPlan, PlanWellInfo[] dataBp, int planYear)
        {
            var data = new object[2, 12];
            var s = GetWorksheet(4);

            for (var i = 0; i < 12; i++)
            {
                // The strict comparison with midnight on 1 January leaves out a well that ends
                // exactly at that instant. Other January dates are still counted in column 0.
                data[0, i] = dataBp.Count(_ => _.DrillEnd.HasValue
                    && _.DrillEnd.Value.Year == planYear
                    && _.DrillEnd.Value.Month == i + 1
                    && _.DrillEnd.Value > new DateTime(planYear,1,1,0,0,0));
                data[1, i] = dataPlan.Count(_ => _.DrillEnd.HasValue
                    && _.DrillEnd.Value.Year == planYear
                    && _.DrillEnd.Value.Month == i + 1
                    && _.DrillEnd.Value > new DateTime(planYear, 1, 1, 0, 0, 0));
            }
            SetExcelValues(GetWorksheet(4), "B7:M8", data);

            data = new object[2, 12];
            for (var i = 0; i < 12; i++)
            {
                data[0, i] = dataBp.Count(_ => _.ExplorationEnd.HasValue
                    && _.ExplorationEnd.Value.Year == planYear
                    && _.ExplorationEnd.Value.Month == i + 1
                    && _.ExplorationEnd.Value > new DateTime(planYear, 1, 1, 0, 0, 0));
                data[1, i] = dataPlan.Count(_ => _.ExplorationEnd.HasValue
                    && _.ExplorationEnd.Value.Year == planYear
                    && _.ExplorationEnd.Value.Month == i + 1
                    && _.ExplorationEnd.Value > new DateTime(planYear, 1, 1, 0, 0, 0));
            }
            SetExcelValues(s, "B32:M33", data);

            data = new object[2, 12];
            for (var i = 0; i < 12; i++)
            {
                // Unlike the two blocks above, this block has no 1 January check, so a well that
                // begins at midnight on that day is counted.
                data[0, i] = dataBp.Count(_ => _.ExploitationBegin.HasValue
                    && _.ExploitationBegin.Value.Year == planYear
                    && _.ExploitationBegin.Value.Month == i + 1);
                data[1, i] = dataPlan.Count(_ => _.ExploitationBegin.HasValue
                    && _.ExploitationBegin.Value.Year == planYear
                    && _.ExploitationBegin.Value.Month == i + 1);
            }
            SetExcelValues(s, "B57:M58", data);

            data = new object[2, 12];
            for (var i = 0; i < 12; i++)
            {
                // Dividing by 86400 turns seconds into days. Each month's sum over all wells is
                // then divided by that month's length. For example, 62 drilling days in January
                // gives 62 / 31 = 2. DaysInMonth gives 29 for February in a leap year.
                data[0, i] = dataBp.Sum(f => f.MonthData().Where(g => g.Year == planYear && g.Month == i+1).Sum(g => g.DrillingDuration / 86400)) / DateTime.DaysInMonth(planYear, i + 1);
                data[1, i] = dataPlan.Sum(f => f.MonthData().Where(g => g.Year == planYear && g.Month == i + 1).Sum(g => g.DrillingDuration / 86400)) / DateTime.DaysInMonth(planYear, i+1);
            }
            SetExcelValues(s, "B83:M84", data);
            SetChartYSeries(s, 0,"","");
        }
    }
}
