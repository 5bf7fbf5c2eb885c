/*
 * Maps well data loaded from OIS Production: one row per well, its wellbores with their use
 * periods, and the formations tied to each well. The three tables share the string wellId, which
 * is the well table's key and a non-unique link column in the formation table. Some dates come as
 * int yyyyMMdd values and others as DateTime, so code combining them has to convert one form to
 * the other.
 */
using System;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>Скважина OIS Production (действующий фонд) с датами освоения, ВНР и ввода.</summary>
	[Table("CRS_ois_well")]
	public class CRS_ois_well : TblBase
	{
		/// <summary>
		/// String key, not a Guid; CRS_smb_well.uidProduction holds values of this column.
		/// </summary>
		[PrimaryKey, Column] public string wellId { get; set; }
		[Column] public string clusterId { get; set; }
		[Column] public string localityId { get; set; }
		[Column] public string localityName { get; set; }
		[Column] public string clusterName { get; set; }
		[Column] public string wellName { get; set; }
		[Column] public string dzoId { get; set; }
		[Column] public string dzoName { get; set; }
		[Column] public string Predpriyatie { get; set; }
		[Column] public string Obedinenie { get; set; }
		[Column] public string Tseh { get; set; }
		[Column] public string KustNomer { get; set; }
		[Column] public string KustLitera { get; set; }
		[Column] public string Rayon { get; set; }
		/// <summary>Даты OIS (yyyyMMdd).</summary>
		[Column] public int? NachaloBurenia { get; set; }
		[Column] public int? OkonchanieBurenia { get; set; }
		[Column] public string LizenzionnyiyUchastok { get; set; }
		/// <summary>
		/// Another int date in the yyyyMMdd form; the form is fixed width and equals
		/// year*10000+month*100+day, so comparing the ints orders them the same as the dates they
		/// encode.
		/// </summary>
		[Column] public int? DataVvodaVOsnovnyeFondy { get; set; }
		[Column] public string HarakterRaboty { get; set; }
		[Column] public int? DataNachalaRabotyPoHarakteru { get; set; }
		[Column] public DateTime? explorationTimeBegin { get; set; }
		[Column] public DateTime? explorationTimeEnd { get; set; }
		[Column] public DateTime? vnrTimeBegin { get; set; }
		[Column] public DateTime? vnrTimeEnd { get; set; }
		[Column] public DateTime? enterDate { get; set; }
		[Column] public double? oilDebitActual { get; set; }
		[Column] public double? oilDebitPlanned { get; set; }
		[Column] public double? fluidDebitActual { get; set; }
		[Column] public double? fluidDebitPlanned { get; set; }
	}

	/// <summary>Ствол скважины OIS Production: период использования, бурение, освоение, ввод в эксплуатацию.</summary>
	[Table("CRS_ois_wellbore")]
	public class CRS_ois_wellbore : TblBase
	{
		/// <summary>
		/// Three-part key: the same wellId and wellboreNum can appear in several rows that differ
		/// only by wellboreUseTimeBegin, one per use period, so a lookup by well and wellbore
		/// number may return more than one row.
		/// </summary>
		[PrimaryKey(0), Column] public string wellId { get; set; }
		[PrimaryKey(1), Column] public int wellboreNum { get; set; }
		[PrimaryKey(2), Column] public DateTime wellboreUseTimeBegin { get; set; }
		[Column] public DateTime? wellboreUseTimeEnd { get; set; }
		[Column] public DateTime? wellboreDrillTimeBegin { get; set; }
		[Column] public DateTime? wellboreDrillTimeEnd { get; set; }
		[Column] public DateTime? explorationTimeBegin { get; set; }
		[Column] public DateTime? explorationTimeEnd { get; set; }
		[Column] public DateTime? vnrTimeBegin { get; set; }
		[Column] public DateTime? vnrTimeEnd { get; set; }
		[Column] public DateTime? exploitationTimeBegin { get; set; }
		[Column] public string wellGeoNum { get; set; }
		[Column] public double? oilDebitActual { get; set; }
		[Column] public double? oilDebitPlanned { get; set; }
		[Column] public double? fluidDebitActual { get; set; }
		[Column] public double? fluidDebitPlanned { get; set; }
	}

	/// <summary>Пласт скважины OIS Production.</summary>
	[Table("CRS_ois_well_plast")]
	public class CRS_ois_well_plast : TblBase
	{
		/// <summary>
		/// Keyed by its own dbid, so a well may have several formation rows.
		/// </summary>
		[PrimaryKey, Column] public Guid dbid { get; set; }
		[Column] public string wellId { get; set; }
		[Column] public string plastId { get; set; }
		[Column] public string plastName { get; set; }
	}
}
