using System;
using System.Text;
using BLToolkit.Data.Sql.SqlProvider;

namespace Daltarix.Db.Helpers
{
    /// <summary>
    /// Oracle SQL provider that writes Guid values as 32-character upper-case strings.
    /// </summary>
    class GuidAsString32OracleSqlProvider : OracleSqlProvider
    {
        /// <summary>
        /// Keeps SQL literals in the upper-case "N" form that OracleDataProvider uses for Guid
        /// parameters.
        /// </summary>
        public override void BuildValue(StringBuilder sb, object value)
        {
            if (value is Guid) value = ((Guid) value).ToString("N").ToUpper();

            base.BuildValue(sb, value);
        }
    }
}
