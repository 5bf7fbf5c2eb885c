using System;
using System.Linq;
using LinqToDB.Mapping;

namespace Crs.Db
{
	/// <summary>
	/// Замер инклинометрии скважины, загруженный в ROW_TIME: ГТМ (PAD_ID), ДО, подрядчик (ТБУ),
	/// глубина по стволу и по вертикали (TZAB), окончание бурения.
	/// </summary>
	[Table("AzimuthSurveyInfo")]
	public class AzimuthSurveyInfo
	{
		[PrimaryKey, Column] public Guid AZIMUTH_SURVEY_ID { get; set; }
		[Column] public Guid WellID { get; set; }
		[Column] public Guid? PAD_ID { get; set; }
		[Column] public Guid? DZO_ID { get; set; }
		[Column] public Guid? TBU_ID { get; set; }
		[Column] public decimal? WELL_DEPTH { get; set; }
		[Column] public decimal? TZAB { get; set; }
		[Column] public DateTime? DRILL_END { get; set; }
		[Column] public DateTime ROW_TIME { get; set; }
	}

	/// <summary>Модель азимутальной станции: запросы к замерам инклинометрии.</summary>
	public static class МодельАзСтанции
	{
		/// <summary>Время загрузки последнего замера (без замеров - DateTime.MinValue).</summary>
		public static DateTime GetMaxRowTime(IQueryable<AzimuthSurveyInfo> rows)
		{
			return rows.Max(f => (DateTime?) f.ROW_TIME) ?? DateTime.MinValue;
		}

		/// <summary>Актуальные замеры: последний загруженный замер каждой скважины.</summary>
		public static IQueryable<AzimuthSurveyInfo> GetActualAzimuthSurveyList(this IQueryable<AzimuthSurveyInfo> rows)
		{
			return rows.Where(f => !rows.Any(g => g.WellID == f.WellID && g.ROW_TIME > f.ROW_TIME));
		}
	}
}
