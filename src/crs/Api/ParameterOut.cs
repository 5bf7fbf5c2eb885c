/*
 * Analytics output for one parameter: values per object or period, each with an optional previous
 * value, and values per contractor tagged with a line name.
 */
namespace crs.Api
{
	/// <summary>Значения параметра аналитики по объектам (периодам) и подрядчикам.</summary>
	public class ParameterOut
	{
		/// <summary>
		/// Modes for grouping values by period.
		/// </summary>
		public enum PeriodGroupModeEnum
		{
			None,
			Year,
			Quarter,
			Month,
			Delta1M,
		}

		/// <summary>
		/// Modes for grouping values by object, from company down to well.
		/// </summary>
		public enum ObjectGroupModeEnum
		{
			None,
			Company,
			Field,
			Cluster,
			Well,
		}

		public class ObjectValue
		{
			public string DisplayName { get; set; }
			public int Year { get; set; }
			public int Quarter { get; set; }
			public int Month { get; set; }
			public double? Value { get; set; }
			/// <summary>
			/// Value and PrevValue are both nullable, so either can be missing on its own.
			/// </summary>
			public double? PrevValue { get; set; }
		}

		public class ContractorValue
		{
			public string DisplayName { get; set; }
			public double? Value { get; set; }
			public string LineName { get; set; }
		}

		/// <summary>Код параметра (суффиксы Gs, Nns - ГС и ННС).</summary>
		public string Parameter { get; set; }
		public string DisplayName { get; set; }
		public string Uom { get; set; }
		public ObjectValue[] Objects { get; set; }
		public ContractorValue[] Contractors { get; set; }
	}
}
