using System.ComponentModel.DataAnnotations;

namespace crs.Api
{
	/// <summary>Вид бурения.</summary>
	public enum DrillTypeEnum
	{
		[Display(Name = "Эксплуатационное бурение", ShortName = "ЭБ")]
		Eb,
		[Display(Name = "Зарезка боковых стволов", ShortName = "ЗБС")]
		Zbs,
		[Display(Name = "Поисково-разведочное бурение", ShortName = "ПРБ")]
		Prb,
	}

	/// <summary>Состояние скважины для аналитики.</summary>
	public enum WellStateEnum
	{
		P_Drill,
		P_Drill_V,
		P_Drill_N,
		P_Gst,
	}

	/// <summary>Тип скважины по форме ДН-7.</summary>
	public enum Dn7WellTypeEnum
	{
		[Display(Name = "ГС")]
		Ground,
		[Display(Name = "ННС")]
		Sea,
	}
}
