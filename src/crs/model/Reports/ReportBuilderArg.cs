/*
 * Request for building a report: the chosen objects and their type, locale id, stages, the
 * half-open period [DtMinInclusive, DtMaxExclusive) and extra JSON arguments.
 */
using System;

namespace crs.model.Reports
{
	/// <summary>Аргументы построения отчета.</summary>
	public class ReportBuilderArg
	{
		public Guid[] Objects { get; set; }
		public Guid ObjectType { get; set; }
		public int Lcid { get; set; }
		public Guid[] Stages { get; set; }
		public DateTime DtMinInclusive { get; set; }
		public DateTime DtMaxExclusive { get; set; }
		/// <summary>Дополнительные параметры отчета (JSON).</summary>
		public string Args { get; set; }
		/// <summary>
		/// Defaults to xlOpenXMLWorkbook, the only member of XlFileFormatKind.
		/// </summary>
		public XlFileFormatKind XlFileFormat { get; set; } = XlFileFormatKind.xlOpenXMLWorkbook;
	}
}
