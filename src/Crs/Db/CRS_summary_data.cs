/*
 * Maps monthly values per company and parameter; the four-column key (uidCompany, uidParam, year,
 * month) allows one row per combination, and value may be null.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Сводные показатели организаций по месяцам (рейтинг ДО).</summary>
	[Table("CRS_summary_data")]
	public class CRS_summary_data
	{
		[PrimaryKey(0), Column] public Guid uidCompany { get; set; }
		[PrimaryKey(1), Column] public Guid uidParam { get; set; }
		[PrimaryKey(2), Column] public int year { get; set; }
		[PrimaryKey(3), Column] public int month { get; set; }
		[Column] public double? value { get; set; }
	}
}
