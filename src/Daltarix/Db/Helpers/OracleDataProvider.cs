using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text;
using BLToolkit.Data.DataProvider;
using BLToolkit.Data.Sql.SqlProvider;
using Oracle.ManagedDataAccess.Client;

namespace Daltarix.Db.Helpers
{
    /// <summary>
    /// Provides common services for data access to Oracle managed client (http://www.oracle.com/technology/software/tech/windows/odpnet/index.html)
    /// </summary>
    sealed class OracleDataProvider : DataProviderBase
    {
        public const string NameString = "DevartOracle";

        private string _parameterPrefix = "P";
        /// <summary>
        /// Gets or sets prefix for parameters in Oracle SQL code.
        /// </summary>
        public string ParameterPrefix
        {
            get { return _parameterPrefix; }
            // A null or empty value turns prefixing off. Otherwise the prefix is stored upper-case
            // so the upper-cased comparison in SprocParameterToName matches.
            set { _parameterPrefix = string.IsNullOrEmpty(value) ? null : value.ToUpper(CultureInfo.InvariantCulture); }
        }

        /// <summary>
        /// Gets a type of the database connection.
        /// </summary>
        /// <returns>Database connection type.</returns>
        public override Type ConnectionType { get { return typeof(OracleConnection); } }

        /// <summary>
        /// Gets the name of DataProviderBase.
        /// </summary>
        public override string Name { get { return NameString; } }

        /// <summary>
        /// Creates a new <see cref="OracleConnection"/> object.
        /// </summary>
        /// <returns>
        /// An <see cref="OracleConnection"/> instance.
        /// </returns>
        public override IDbConnection CreateConnectionObject()
        {
            return new OracleConnection();
        }

        /// <summary>
        /// Creates a new <see cref="OracleDataAdapter"/> object.
        /// </summary>
        /// <returns>
        /// An <see cref="OracleDataAdapter"/> instance.
        /// </returns>
        public override DbDataAdapter CreateDataAdapterObject()
        {
            return new OracleDataAdapter();
        }

        /// <summary>
        /// Derives stored procedure parameters.
        /// </summary>
        /// <param name="command">The stored procedure command.</param>
        /// <returns>
        /// `True` if parameter derived successfully.
        /// </returns>
        public override bool DeriveParameters(IDbCommand command)
        {
            // This always reports success once DeriveParameters returns.
            OracleCommandBuilder.DeriveParameters((OracleCommand)command);
            return true;
        }

        /// <summary>
        /// Converts value depending on the <paramref name="convertType"/> type.
        /// </summary>
        /// <param name="value">Value to convert.</param>
        /// <param name="convertType">Conversion type.</param>
        /// <returns>Converted value.</returns>
        public override object Convert(object value, ConvertType convertType)
        {
            switch (convertType)
            {
                case ConvertType.NameToCommandParameter   :
                case ConvertType.NameToSprocParameter     :
                    // With the default prefix "P", the name ID becomes PID.
                    return ParameterPrefix == null ? value : ParameterPrefix + value;

                case ConvertType.SprocParameterToName     :
                    {
                        var s = (string)value;

                        if (s.Length > 0)
                        {
                            // A leading ':' is stripped instead of the prefix, so ":PID" yields
                            // "PID", not "ID".
                            if (s[0] == ':')
                                return s.Substring(1);
                            // Matching ignores case, so "pid" yields "id" because both sides are
                            // compared upper-case.
                            if (ParameterPrefix != null && s.ToUpper(CultureInfo.InvariantCulture).StartsWith(ParameterPrefix))
                                return s.Substring(ParameterPrefix.Length);
                        }
                    }
                    // Empty names and names without ':' or the prefix fall through to the generic
                    // conversion.
                    break;

                case ConvertType.ExceptionToErrorNumber   :
                {
                    var exception = value as OracleException;
                    // Exceptions other than OracleException fall through to the generic
                    // conversion.
                    if (exception != null)
                        return exception.ErrorCode;
                    break;
                }
            }

            return SqlProvider.Convert(value, convertType);
        }

        /// <summary>
        /// Creates a new <see cref="ISqlProvider"/> object.
        /// </summary>
        /// <returns>A new SqlProvider instance.</returns>
        public override ISqlProvider CreateSqlProvider()
        {
            // Guid literals in generated SQL use the same 32-character form as Guid parameters, so
            // both compare alike.
            return new GuidAsString32OracleSqlProvider();
        }

        /// <summary>
        /// Must stay in step with GuidAsString32OracleSqlProvider.BuildValue, or literals and
        /// parameters stop matching.
        /// </summary>
        public override void SetParameterValue(IDbDataParameter parameter, object value)
        {
            // Pass a string instead of Guid for BIGINT_NUMBER columns for Oracle
            // to work we must supply string of form D03D0CFB7B6362D251DEE3EF40CB395D;
            // Guid.ToString("N").ToUpper() does exactly that
            if (value is Guid) value = ((Guid)value).ToString("N").ToUpper();

            base.SetParameterValue(parameter, value);
        }
    }
}
