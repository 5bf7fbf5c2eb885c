/*
 * Agreement rows for export: the base row holds a number and nullable dates, and the derived
 * agreement nests its linked documents as base rows, so those cannot nest further.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace crs.Api
{
	/// <summary>Строка выгрузки договоров.</summary>
	public class AgreementItemBase
	{
		[Display(Name = "№", Order = 0)]
		public string ExportNum { get; set; }
		[Display(Name = "Номер договора", Order = 1)]
		public string number { get; set; }
		[Display(Name = "Дата подписания", Order = 2)]
		public DateTime? signatureDate { get; set; }
		[Display(Name = "Дата начала", Order = 3)]
		public DateTime? startDate { get; set; }
	}

	/// <summary>Договор со связанными документами.</summary>
	public class AgreementItem : AgreementItemBase
	{
		/// <summary>
		/// A new agreement enumerates zero linked documents instead of null, unless the setter
		/// later assigns null.
		/// </summary>
		public AgreementItemBase[] LinkedDocs { get; set; } = new AgreementItemBase[0];
	}
}
