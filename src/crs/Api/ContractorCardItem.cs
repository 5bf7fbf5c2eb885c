namespace crs.Api
{
	/// <summary>Карточка подрядчика: блоки по комплексу услуг и виду бурения, затраты.</summary>
	public class ContractorCardItem
	{
		public class LineInfo
		{
			public string LineName { get; set; }
			/// <summary>Вид бурения, краткое название.</summary>
			public string DrillType { get; set; }
			public CardParameter[] Parameters { get; set; }
			public NpvItem[] Npv { get; set; }
			/// <summary>Затраты на МТО; null - нет.</summary>
			public BenchItem[] Equipment { get; set; }
			public CardAgreementItem[] Agreements { get; set; }
			/// <summary>Договоры в разрезе скважин.</summary>
			public CardAgreementItem[] CardAgreements { get; set; }
		}

		public LineInfo[] LineInfos { get; set; }
		public BenchItem[] BenchSummary { get; set; }
		public BenchWellItem[] BenchWells { get; set; }
	}
}
