using System.ComponentModel.DataAnnotations;

namespace crs
{
	/// <summary>
	/// Вид бурения (CRS_smb_well.drillType). Отчеты называют один вид под разными именами
	/// (латиница и кириллица): это синонимы основного значения, отображаемое имя - у основного.
	/// </summary>
	public enum DrillTypeEnum
	{
		[Display(Name = "Эксплуатационное бурение", ShortName = "ЭБ")]
		Eb = 0,
		Нафта = Eb,
		Pb = Eb,
		Gm = Eb,
		НК = Eb,
		Exploration = Eb,
		Exploratory = Eb,
		VERTICAL = Eb,
		Горизонтальная = Eb,

		[Display(Name = "Зарезка боковых стволов", ShortName = "ЗБС")]
		Zbs = 1,
		ZBS = Zbs,
		ЗБС = Zbs,
		Zr = Zbs,
		Sidetrack = Zbs,
		WorkOver = Zbs,
		Horizontal = Zbs,
		Directional = Zbs,
		АлгоритмЗабоя = Zbs,
		ЗабойнаяБоковая = Zbs,

		[Display(Name = "Поисково-разведочное бурение", ShortName = "ПРБ")]
		Prb = 2,
		ПРБ = Prb,
		Production = Prb,
		Kapital = Prb,
		Разведочная = Prb,
		Разведка = Prb,
		КНСТ = Prb,

		[Display(Name = "Углубление", ShortName = "Угл.")]
		Ugl = 3,
		ЗаОбсаживающимХвостовиком = Ugl,

		[Display(Name = "Бурение водозаборных скважин", ShortName = "ВЗС")]
		WaterSupply = 4,
	}

	/// <summary>Состояние скважины для аналитики.</summary>
	public enum WellStateEnum
	{
		P_Drill,
		P_Drill_V,
		P_Drill_N,
		P_Gst,
		/// <summary>Бурение шло в периоде (CrsReportBase.GetGtmIds).</summary>
		Drilling,
		/// <summary>Бурение закончено до конца периода.</summary>
		Success,
		/// <summary>Бурение закончено в периоде (законченные бурением скважины).</summary>
		Production,
	}

	/// <summary>
	/// Тип скважины по форме ДН-7 (CRS_smb_well.profileType): горизонтальная (ГС) или
	/// наклонно-направленная (ННС). Прочие имена - синонимы, под которыми их сравнивают отчеты.
	/// </summary>
	public enum Dn7WellTypeEnum
	{
		[Display(Name = "Горизонтальная", ShortName = "ГС")]
		Ground = 0,
		RAZV = Ground,
		Gorizontalny = Ground,
		Horizontal = Ground,
		Dobi = Ground,
		Explosion = Ground,
		GD = Ground,
		Vertikalnaya = Ground,
		ПредварительноебурениеНаркновения = Ground,
		Exploratory = Ground,
		Добывающая = Ground,
		Well = Ground,

		[Display(Name = "Наклонно-направленная", ShortName = "ННС")]
		Sea = 1,
		WORKED = Sea,
		NaklonnayaScvazhina = Sea,
		Nagnetat = Sea,
		Vertical = Sea,
		NAG = Sea,
		MSK = Sea,
		Bocovaya = Sea,
		Наркновение = Sea,
		WellBp = Sea,
	}

	/// <summary>Категория времени операции в балансе времени скважины (MonthStatItem.WellOperationCategoryId).</summary>
	public enum WellOperationCategoryEnum
	{
		/// <summary>Производительное время.</summary>
		ПР = 1,
		/// <summary>Непроизводительное время.</summary>
		НПВ = 2,
	}
}
