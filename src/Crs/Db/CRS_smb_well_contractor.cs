/*
 * Maps SMB GTM contractors; dbid alone is the key, so a GTM can have several rows, each tying a
 * contractor to a service line with its names.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Подрядчик работы (ГТМ) СМБ по направлению услуг (REF_company_line).</summary>
	[Table("CRS_smb_well_contractor")]
	public class CRS_smb_well_contractor
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid uidSmbGtm { get; set; }
		[Column] public Guid uidContractor { get; set; }
		[Column] public Guid uidContractorLine { get; set; }
		[Column] public string contractorName { get; set; }
		[Column] public string contractorShortName { get; set; }
	}
}
