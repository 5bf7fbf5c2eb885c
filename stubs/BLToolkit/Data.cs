// Stand-in for BLToolkit.Data (BLToolkit is not served here): DbManager, DataProviderBase and the SQL
// provider base classes as Smb2CrsHelper (OIS queries) and Daltarix's OracleDataProvider use them.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using BLToolkit.Data.DataProvider;
using BLToolkit.Data.Sql.SqlProvider;

namespace BLToolkit.Data
{
	/// <summary>A connection through a data provider: raw SQL commands, their parameters and results.</summary>
	public class DbManager : IDisposable
	{
		private readonly DataProviderBase _dataProvider;
		private readonly IDbConnection _connection;
		private IDbCommand _command;

		public DbManager(DataProviderBase dataProvider, string connectionString)
		{
			_dataProvider = dataProvider;
			_connection = dataProvider.CreateConnectionObject();
			_connection.ConnectionString = connectionString;
		}

		private IDbConnection Connection
		{
			get
			{
				if (_connection.State == ConnectionState.Closed)
					_connection.Open();
				return _connection;
			}
		}

		/// <summary>An input parameter with the name as given and the value set by the data provider.</summary>
		public IDbDataParameter Parameter(string parameterName, object value)
		{
			using (var command = Connection.CreateCommand())
			{
				var parameter = command.CreateParameter();
				parameter.ParameterName = parameterName;
				_dataProvider.SetParameterValue(parameter, value);
				return parameter;
			}
		}

		public DbManager SetCommand(string commandText, params IDbDataParameter[] commandParameters)
		{
			_command?.Dispose();
			_command = Connection.CreateCommand();
			_command.CommandText = commandText;
			foreach (var parameter in commandParameters)
				_command.Parameters.Add(parameter);
			return this;
		}

		public DataTable ExecuteDataTable()
		{
			var table = new DataTable();
			var adapter = _dataProvider.CreateDataAdapterObject();
			adapter.SelectCommand = (DbCommand)_command;
			adapter.Fill(table);
			return table;
		}

		/// <summary>
		/// One T per row: each column goes to the public writable property or field of the same name,
		/// case ignored, converted to its type; columns without a member and NULLs are left out.
		/// </summary>
		public List<T> ExecuteList<T>() where T : new()
		{
			var members = typeof(T).GetMembers(BindingFlags.Public | BindingFlags.Instance)
				.Where(m => m is FieldInfo || m is PropertyInfo p && p.CanWrite)
				.GroupBy(m => m.Name, StringComparer.OrdinalIgnoreCase)
				.ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);
			var list = new List<T>();
			using (var reader = _command.ExecuteReader())
			{
				var columns = Enumerable.Range(0, reader.FieldCount)
					.Select(i => members.TryGetValue(reader.GetName(i), out var m) ? m : null).ToArray();
				while (reader.Read())
				{
					var item = new T();
					for (var i = 0; i < columns.Length; i++)
					{
						if (columns[i] == null || reader.IsDBNull(i))
							continue;
						if (columns[i] is PropertyInfo property)
							property.SetValue(item, ConvertTo(reader.GetValue(i), property.PropertyType));
						else
							((FieldInfo)columns[i]).SetValue(item, ConvertTo(reader.GetValue(i), ((FieldInfo)columns[i]).FieldType));
					}
					list.Add(item);
				}
			}
			return list;
		}

		private static object ConvertTo(object value, Type type)
		{
			type = Nullable.GetUnderlyingType(type) ?? type;
			if (type.IsInstanceOfType(value))
				return value;
			return type == typeof(string)
				? System.Convert.ToString(value, CultureInfo.InvariantCulture)
				: System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		}

		public void Dispose()
		{
			_command?.Dispose();
			_connection.Dispose();
		}
	}
}

namespace BLToolkit.Data.DataProvider
{
	public enum ConvertType
	{
		NameToCommandParameter,
		NameToSprocParameter,
		SprocParameterToName,
		ExceptionToErrorNumber,
	}

	/// <summary>What a database client gives DbManager: its connection, adapter and parameter rules.</summary>
	public abstract class DataProviderBase
	{
		private ISqlProvider _sqlProvider;

		public abstract Type ConnectionType { get; }
		public abstract string Name { get; }
		public abstract IDbConnection CreateConnectionObject();
		public abstract DbDataAdapter CreateDataAdapterObject();
		public abstract bool DeriveParameters(IDbCommand command);
		public abstract ISqlProvider CreateSqlProvider();

		protected ISqlProvider SqlProvider => _sqlProvider ?? (_sqlProvider = CreateSqlProvider());

		public virtual object Convert(object value, ConvertType convertType)
		{
			return SqlProvider.Convert(value, convertType);
		}

		/// <summary>null goes to the database as NULL.</summary>
		public virtual void SetParameterValue(IDbDataParameter parameter, object value)
		{
			parameter.Value = value ?? DBNull.Value;
		}
	}
}

namespace BLToolkit.Data.Sql.SqlProvider
{
	public interface ISqlProvider
	{
		object Convert(object value, ConvertType convertType);
	}

	/// <summary>Oracle's SQL rules: parameters are written :name, literals in Oracle's form.</summary>
	public class OracleSqlProvider : ISqlProvider
	{
		public virtual object Convert(object value, ConvertType convertType)
		{
			switch (convertType)
			{
				case ConvertType.NameToCommandParameter:
				case ConvertType.NameToSprocParameter:
					return ":" + value;
				case ConvertType.SprocParameterToName:
					var name = value as string;
					return name != null && name.StartsWith(":") ? name.Substring(1) : value;
			}
			return value;
		}

		/// <summary>A value as an SQL literal: NULL, a quoted string, a number or a date.</summary>
		public virtual void BuildValue(StringBuilder sb, object value)
		{
			if (value == null || value is DBNull)
				sb.Append("NULL");
			else if (value is string s)
				sb.Append('\'').Append(s.Replace("'", "''")).Append('\'');
			else if (value is bool b)
				sb.Append(b ? "1" : "0");
			else if (value is DateTime dt)
				sb.Append("TO_DATE('").Append(dt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)).Append("', 'YYYY-MM-DD HH24:MI:SS')");
			else if (value is decimal || value.GetType().IsPrimitive)
				sb.Append(((IFormattable)value).ToString(null, CultureInfo.InvariantCulture));
			else
				BuildValue(sb, value.ToString());
		}
	}
}
