using System;

namespace crs.Api
{
	/// <summary>Плановая скважина и ее работы.</summary>
	public class PlanWellInfo
	{
		public class PlanWork
		{
			public DateTime BeginDate { get; set; }
			public DateTime EndDate { get; set; }
		}

		public Guid DrillWellId { get; set; }
		public Guid SmbClusterId { get; set; }
		public Guid SmbDzoId { get; set; }
		public Guid? ActualSmbLocalityId { get; set; }
	}
}
