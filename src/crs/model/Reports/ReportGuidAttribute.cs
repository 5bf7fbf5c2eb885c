/*
 * Marks a report builder class with the id of the report it builds.
 */
using System;

namespace crs.model.Reports
{
	/// <summary>Идентификатор отчета, который строит класс.</summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = false)]
	public sealed class ReportGuidAttribute : Attribute
	{
		public ReportGuidAttribute(string reportId)
		{
			// Guid.Parse throws FormatException for a malformed id string.
			ReportId = Guid.Parse(reportId);
		}

		public Guid ReportId { get; }
	}
}
