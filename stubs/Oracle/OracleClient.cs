// Stand-in for Oracle.ManagedDataAccess.Client (Oracle's managed ADO.NET driver, not served here):
// the types Daltarix's OracleDataProvider uses. They hand on to Npgsql: the OIS connection goes to
// the PostgreSQL stand-in of the OIS database (stubs/ois).
using System.Data;
using System.Data.Common;
using Npgsql;
using NpgsqlTypes;

namespace Oracle.ManagedDataAccess.Client
{
	/// <summary>A connection to the OIS stand-in; the connection string is Npgsql's.</summary>
	public sealed class OracleConnection : DbConnection
	{
		private readonly NpgsqlConnection _connection = new NpgsqlConnection();

		public override string ConnectionString { get => _connection.ConnectionString; set => _connection.ConnectionString = value; }
		public override string Database => _connection.Database;
		public override string DataSource => _connection.DataSource;
		public override string ServerVersion => _connection.ServerVersion;
		public override ConnectionState State => _connection.State;
		public override void ChangeDatabase(string databaseName) => _connection.ChangeDatabase(databaseName);
		public override void Open() => _connection.Open();
		public override void Close() => _connection.Close();
		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => _connection.BeginTransaction(isolationLevel);
		protected override DbCommand CreateDbCommand() => new OracleCommand { Connection = _connection };

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				_connection.Dispose();
			base.Dispose(disposing);
		}
	}

	public sealed class OracleCommand : NpgsqlCommand
	{
		protected override DbParameter CreateDbParameter() => new OracleParameter();
	}

	/// <summary>
	/// Oracle converts a string parameter to the type of the column it is compared with
	/// (sk_1 = :wellId with a number column); a string value is therefore sent untyped, so that
	/// PostgreSQL takes the type from the column too.
	/// </summary>
	public sealed class OracleParameter : NpgsqlParameter
	{
		public override object Value
		{
			get => base.Value;
			set
			{
				base.Value = value;
				if (value is string)
					NpgsqlDbType = NpgsqlDbType.Unknown;
			}
		}
	}

	public sealed class OracleDataAdapter : DbDataAdapter
	{
	}

	public static class OracleCommandBuilder
	{
		public static void DeriveParameters(OracleCommand command) => NpgsqlCommandBuilder.DeriveParameters(command);
	}

	public sealed class OracleException : DbException
	{
		public OracleException(string message, int errorCode) : base(message, errorCode)
		{
		}
	}
}
