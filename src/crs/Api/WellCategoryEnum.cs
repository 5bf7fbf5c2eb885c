using System.ComponentModel.DataAnnotations;

namespace crs.Api
{
	/// <summary>Назначение скважины (CRS_smb_well.categoryType).</summary>
	public enum WellCategoryEnum
	{
		[Display(Name = "Добывающая")]
		Production,
		[Display(Name = "Нагнетательная")]
		Injection,
		[Display(Name = "Водозаборная")]
		WaterSupply,
		[Display(Name = "Поглощающая")]
		Disposal,
		[Display(Name = "Наблюдательная")]
		Observation,
	}
}
