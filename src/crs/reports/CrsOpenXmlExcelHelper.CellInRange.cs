/*
 * Declares a private three-member enum nested in the partial helper class, with explicit values 0,
 * 1 and 2.
 */
using System;

using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace crs.reports
{
    using A = DocumentFormat.OpenXml.Drawing;

    partial class CrsOpenXmlExcelHelper : CrsExcelHelperBase, IDisposable
    {
        private enum CellInRange
        {
            /// <summary>
            /// Explicit values keep each member's integer fixed even if the members are reordered.
            /// </summary>
            First = 0,
            Inrange = 1,
            Outofrange = 2,
        }
    }
}
