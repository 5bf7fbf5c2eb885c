/*
 * One SAP posting total for a cost set, with contract, contractor, DN-7 well type and subtype, DZO
 * code, locality and set identifiers.
 */
using System;

namespace crs.Api
{
	/// <summary>Сумма проводок САП по статье (набору) затрат.</summary>
	public class IvSapAmmountBySet
	{
		public Guid SmbGtmId { get; set; }
		public double Ammount { get; set; }
		public string ContractId { get; set; }
		/// <summary>
		/// Day, Month and Year are their own properties; nothing here derives them from Date, so
		/// setting one does not change the others.
		/// </summary>
		public DateTime Date { get; set; }
		public int Day { get; set; }
		public int Month { get; set; }
		public int Year { get; set; }
		public string SapContractorId { get; set; }
		public string SapContractorName { get; set; }
		/// <summary>Тип скважины по ДН-7 и код подтипа (0 - не задан) - скважины проводки.</summary>
		public int SapDn7WellSubType { get; set; }
		/// <summary>
		/// Null when the posting's well has no DN-7 type.
		/// </summary>
		public Dn7WellTypeEnum? SapDn7WellType { get; set; }
		public string SapDzoCode { get; set; }
		public string SetName { get; set; }
		public string SubSetName { get; set; }
		public Guid? SmbContractorId { get; set; }
		public string WorkBreakdownStructure { get; set; }
		public Guid UidSet { get; set; }
		/// <summary>
		/// A set id is always present, while the subset id may be null.
		/// </summary>
		public Guid? UidSubSet { get; set; }
		public Guid SmbLocalityId { get; set; }
		public bool IsSubsetMto { get; set; }
	}
}
