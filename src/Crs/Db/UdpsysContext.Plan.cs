/*
 * Adds the udp_Users table to the user-database connection, mapping each account name to its
 * person field.
 */
using LinqToDB;
using LinqToDB.Mapping;

namespace Crs.Db
{
	public partial class UdpsysContext
	{
		public ITable<udp_Users> udp_Users => this.GetTable<udp_Users>();
	}

	/// <summary>Пользователь: учетная запись и ФИО.</summary>
	[Table("udp_Users")]
	public class udp_Users
	{
		[PrimaryKey, Column] public string name { get; set; }
		[Column] public string person { get; set; }
	}
}
