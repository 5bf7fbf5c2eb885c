/*
 * Two fixed wsr_well_phase.uidType ids; no other drill type has a named constant here.
 */
using System;

namespace Crs.Db
{
	/// <summary>Виды бурения (wsr_well_phase.uidType).</summary>
	public static class REF_drill_type
	{
		public static readonly Guid ЭБ = new Guid("6F0C3A5E-1D2B-4C7A-9E01-000000000001");
		public static readonly Guid ПРБ = new Guid("6F0C3A5E-1D2B-4C7A-9E01-000000000002");
	}
}
