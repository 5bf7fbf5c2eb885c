using System;

namespace crs.Api
{
	/// <summary>Проводка САП, начисленная по справке и не подтвержденная актом на дату.</summary>
	public class UnconfirmedDocument
	{
		public string DzoName { get; set; }
		public string SetName { get; set; }
		public string SubSetName { get; set; }
		public string ContractorName { get; set; }
		public string ContractId { get; set; }
		public string LocalityName { get; set; }
		public string ClusterName { get; set; }
		public string WellName { get; set; }
		public double Ammount { get; set; }
		/// <summary>Дата справки (ChargeDate).</summary>
		public DateTime SapravkaDateTime { get; set; }
	}
}
