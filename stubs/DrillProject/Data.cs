// Stand-in for the DrillProject data libraries (DrillProject.Data, DrillProject.Common; not served
// here): the connection to the wellsite database, which here is the CRS database (connection
// string "Crs"), a DbManager over it, and the credentials type, as Smb2CrsHelper.ProcessDataIntegration uses them.
using System.Configuration;
using System.Data.Common;
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.DataProvider.PostgreSQL;
using Npgsql;

namespace DrillProject.Common
{
	/// <summary>A user name and password for an outside service.</summary>
	public class SecurityCredentials
	{
		public string UserName { get; set; }
		public string Password { get; set; }
	}
}

namespace DrillProject.Data
{
	public static class DataHelper
	{
		/// <summary>A new open connection to the wellsite (CRS) database.</summary>
		public static DbConnection OpenNewConnection()
		{
			var connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["Crs"].ConnectionString);
			connection.Open();
			return connection;
		}
	}

	/// <summary>
	/// Tables and updates over one connection, which it closes on dispose. Updates may come from
	/// several threads at once (ProcessDataIntegration updates from a parallel loop): they take turns
	/// on the connection.
	/// </summary>
	public class DbManager : System.IDisposable
	{
		private readonly DataConnection _db;

		public DbManager(DbConnection connection)
		{
			_db = new DataConnection(new DataOptions().UseConnection(PostgreSQLTools.GetDataProvider(PostgreSQLVersion.v15), connection, true));
		}

		public ITable<T> GetTable<T>() where T : class
		{
			return _db.GetTable<T>();
		}

		public int Update<T>(T obj) where T : notnull
		{
			lock (_db)
				return _db.Update(obj);
		}

		public void Dispose()
		{
			_db.Dispose();
		}
	}
}
