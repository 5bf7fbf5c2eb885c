/*
 * Puts a row range into one outline group one level deeper than the deepest level already in it,
 * reaching the worksheet only through dynamic member calls.
 */
using System;

namespace crs.reports
{
    internal partial class CrsEpPlusExcelHelper : CrsExcelHelperBase
    {
        public override void GroupRows(object worksheet, int rowFrom, int rowTo)
        {
            try
            {
                var curLevel = 0;
                // Finds the highest outline level in the range; if rowFrom exceeds rowTo, neither
                // loop runs.
                for (var i = rowFrom; i <= rowTo; i++)
                {
                    if (((dynamic)worksheet).Row(i).OutlineLevel > curLevel)
                    {
                        curLevel = (int)((dynamic)worksheet).Row(i).OutlineLevel;
                    }
                }

                // Sets every row to that level plus one, so levels 0, 2, 1 all become 3.
                for (var i = rowFrom; i <= rowTo; i++)
                {
                    ((dynamic)worksheet).Row(i).OutlineLevel = curLevel + 1;
                }
            }
            catch (Exception)
            {
                // Any failure surfaces as a bare ArgumentException, and the original exception is
                // dropped.
                throw new ArgumentException();
            }
        }
    }
}
