/*
 * Opens the CRS database on PostgreSQL through LinqToDB and exposes its tables as query roots; the
 * other CrsContext partial files add more roots, and DrillingDataContext inherits them all. Each
 * new context reads its connection string by name from the application configuration.
 */
using System.Configuration;
using LinqToDB;
using LinqToDB.Data;

namespace Crs.Db
{
	/// <summary>База данных CRS (строка подключения "Crs" в настройках программы).</summary>
	public partial class CrsContext : DataConnection
	{
		/// <summary>
		/// Chains to the named constructor; ConnectionStrings returns null for an unknown name, so
		/// a missing "Crs" entry ends in a NullReferenceException.
		/// </summary>
		public CrsContext()
			: this("Crs")
		{
		}

		/// <summary>База по строке подключения с именем connectionStringName.</summary>
		public CrsContext(string connectionStringName)
			: base(new DataOptions().UsePostgreSQL(ConfigurationManager.ConnectionStrings[connectionStringName].ConnectionString))
		{
		}

		public ITable<CRS_report> CRS_report => this.GetTable<CRS_report>();
		public ITable<CRS_usoi_abonent> CRS_usoi_abonent => this.GetTable<CRS_usoi_abonent>();
		public ITable<REF_company> REF_company => this.GetTable<REF_company>();
		public ITable<REF_v_company> REF_v_company => this.GetTable<REF_v_company>();
		public ITable<REF_locality> REF_locality => this.GetTable<REF_locality>();
		public ITable<REF_operator> REF_operator => this.GetTable<REF_operator>();
		public ITable<REF_operator2locality> REF_operator2locality => this.GetTable<REF_operator2locality>();
		public ITable<CRS_ref_field> CRS_ref_field => this.GetTable<CRS_ref_field>();
		/// <summary>
		/// DomainQueryHelper.FilterByAcl narrows this table by the operator's uidCompany, and
		/// GetTableSmbWell matches its dbid against CRS_smb_well.uidSmbGtm.
		/// </summary>
		public ITable<wsr_well_work> wsr_well_work => this.GetTable<wsr_well_work>();
		public ITable<wsr_losttime_incident> wsr_losttime_incident => this.GetTable<wsr_losttime_incident>();
		public ITable<CRS_smb_well> CRS_smb_well => this.GetTable<CRS_smb_well>();
		public ITable<CRS_smb_well_stage> CRS_smb_well_stage => this.GetTable<CRS_smb_well_stage>();
	}
}
