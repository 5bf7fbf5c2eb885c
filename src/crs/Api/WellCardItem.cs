/*
 * Well card data: location names, nullable stage dates, rig and types as text, contractors grouped
 * by service line, operating and financial parameters, agreements, costs, three document lists and
 * NPV incidents.
 */
using System;

namespace crs.Api
{
	/// <summary>Карточка скважины (ГТМ).</summary>
	public class WellCardItem
	{
		/// <summary>Подрядчики одного комплекса услуг.</summary>
		public class ContractorLine
		{
			public string LineName { get; set; }
			public ContractorInfo[] Contractors { get; set; }
		}

		/// <summary>
		/// A contractor's short name and full name.
		/// </summary>
		public class ContractorInfo
		{
			public string ShortName { get; set; }
			public string Name { get; set; }
		}

		public string LocalityName { get; set; }
		public string ClusterName { get; set; }
		public string WellName { get; set; }
		/// <summary>
		/// Every stage date is nullable, so a card may have only some of them filled.
		/// </summary>
		public DateTime? DrillBegin { get; set; }
		public DateTime? DrillEnd { get; set; }
		public DateTime? ExplorationEnd { get; set; }
		public DateTime? VnrBegin { get; set; }
		public DateTime? VnrEnd { get; set; }
		public DateTime? ExploitationBegin { get; set; }
		public string DrillRig { get; set; }
		/// <summary>
		/// Drill type, DN-7 type and category are plain strings here, unlike the enum fields on
		/// WellInfo.
		/// </summary>
		public string DrillType { get; set; }
		public string Dn7Type { get; set; }
		public string CategoryType { get; set; }
		public ContractorLine[] Contractors { get; set; }
		public CardParameter[] Parameters { get; set; }
		/// <summary>
		/// Financial parameters use the same CardParameter shape as Parameters.
		/// </summary>
		public CardParameter[] FinParameters { get; set; }
		public CardAgreementItem[] WellAgreements { get; set; }
		public BenchItem[] BenchItems { get; set; }
		/// <summary>
		/// The three document lists share one DocumentItem shape and differ only by property.
		/// </summary>
		public DocumentItem[] PsdDocs { get; set; }
		public DocumentItem[] RdDocs { get; set; }
		public DocumentItem[] EdsDocs { get; set; }
		public NpvItem[] Npv { get; set; }
	}
}
