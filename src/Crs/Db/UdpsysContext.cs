/*
 * Maps the udpsys PostgreSQL user database through linq2db. The context opens its connection from
 * application configuration and exposes typed tables for user roles, profiles and the event log.
 * Each table property calls GetTable on every access, so queries built from it run over this
 * connection.
 */
using System;
using System.Configuration;
using LinqToDB;
using LinqToDB.Data;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>База пользователей udpsys (строка подключения "Udpsys"): роли, профили, журнал.</summary>
	public partial class UdpsysContext : DataConnection
	{
		/// <summary>
		/// Reads the "Udpsys" connection string during construction; if that entry is absent, the
		/// indexer yields null and construction throws NullReferenceException.
		/// </summary>
		public UdpsysContext()
			: base(new DataOptions().UsePostgreSQL(ConfigurationManager.ConnectionStrings["Udpsys"].ConnectionString))
		{
		}

		public ITable<udp_UserRoles> udp_UserRoles => this.GetTable<udp_UserRoles>();
		public ITable<udp_Profiles> udp_Profiles => this.GetTable<udp_Profiles>();
		public ITable<udp_Log> udp_Log => this.GetTable<udp_Log>();
	}

	/// <summary>Роль пользователя.</summary>
	[Table("udp_UserRoles")]
	public class udp_UserRoles
	{
		/// <summary>
		/// The composite key is ordered userName then roleName, so a user with two roles has two
		/// rows.
		/// </summary>
		[PrimaryKey(0), Column] public string userName { get; set; }
		[PrimaryKey(1), Column] public string roleName { get; set; }
	}

	/// <summary>Профиль пользователя: организация (для пользователей ДО).</summary>
	[Table("udp_Profiles")]
	public class udp_Profiles
	{
		[PrimaryKey, Column] public string userName { get; set; }
		[Column] public Guid? uidCompany { get; set; }
		/// <summary>Балансовая единица САП организации.</summary>
		[Column] public string Be { get; set; }
	}

	/// <summary>Журнал событий.</summary>
	[Table("udp_Log")]
	public class udp_Log
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public DateTime timeEvent { get; set; }
		[Column] public string userName { get; set; }
		[Column] public Guid uidModule { get; set; }
		[Column] public string moduleName { get; set; }
		[Column] public string msgText { get; set; }
		[Column] public string msgDetails { get; set; }
	}
}
