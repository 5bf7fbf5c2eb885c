using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>
	/// Проходка работы бурения скважины СМБ: вся и эффективная (без ликвидированных по иным причинам
	/// стволов), и за какие сутки (окончание работы); drillReason - причина перебуривания (пусто -
	/// основное бурение).
	/// </summary>
	[Table("CRS_smb_well_penetration")]
	public class CRS_smb_well_penetration : IRecVersion
	{
		[PrimaryKey, Column] public Guid uidBaseWork { get; set; }
		[Column] public Guid uidSmbGtm { get; set; }
		[Column] public float? total { get; set; }
		[Column] public float? effective { get; set; }
		[Column] public Guid recVersion { get; set; }
		[Column] public int year { get; set; }
		[Column] public int month { get; set; }
		[Column] public int day { get; set; }
		[Column] public double penetration { get; set; }
		[Column] public Guid drillReason { get; set; }
	}

	/// <summary>Дочерний ствол скважины СМБ, исследуемый при бурении.</summary>
	[Table("CRS_smb_well_stady_wellbore")]
	public class CRS_smb_well_stady_wellbore : TblBase, IRecVersion
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid uidSmbWell { get; set; }
		[Column] public Guid uidSmbWellbore { get; set; }
		[Column] public Guid uidSmbGtm { get; set; }
		[Column] public Guid recVersion { get; set; }
	}

	/// <summary>Объект (куст) нормативного наряд-заказа.</summary>
	[Table("TblNarZakaz2Object")]
	public class TblNarZakaz2Object
	{
		[Column] public Guid uidObject { get; set; }
	}

	/// <summary>Запуск интеграции с внешней системой: начало, окончание и итог (число изменений или сообщения об ошибках).</summary>
	[Table("CRS_integration_log")]
	public class CRS_integration_log
	{
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public Guid uidApp { get; set; }
		[Column] public string systemName { get; set; }
		[Column] public DateTime timeBegin { get; set; }
		[Column] public DateTime? timeEnd { get; set; }
		[Column] public bool? isSuccess { get; set; }
		[Column] public int? changesCount { get; set; }
		[Column] public string messages { get; set; }
	}
}
