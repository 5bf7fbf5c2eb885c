/*
 * Well purpose codes with their display names. Two members share the value 1.
 */
using System.ComponentModel.DataAnnotations;

namespace crs
{
	/// <summary>Назначение скважины (CRS_smb_well.categoryType); 2 - газовая.</summary>
	public enum WellCategoryEnum
	{
		[Display(Name = "Добывающая")]
		Production = 0,
		[Display(Name = "Нагнетательная")]
		Injection = 1,
		/// <summary>
		/// Alias of Injection, so Enum.GetValues lists 1 twice.
		/// </summary>
		Nagnetatelnaya = Injection,
		[Display(Name = "Газовая")]
		GasApprCond = 2,
		[Display(Name = "Водозаборная")]
		WaterSupply = 3,
		[Display(Name = "Поглощающая")]
		Disposal = 4,
		[Display(Name = "Наблюдательная")]
		Observation = 5,
	}
}
