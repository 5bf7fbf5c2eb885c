/*
 * Collects equipment class ids for reports. Two of them reuse values from REF_equipment_class, and
 * the other four are fixed literal Guids.
 */
using System;

namespace Crs.Db
{
	/// <summary>Классы оборудования, по которым отчет Факт ЭБ и ЗБС описывает компоновки и очистку раствора.</summary>
	public static class ref_equipment_class
	{
		/// <summary>
		/// These aliases hold the same id as their REF_equipment_class member, so comparing against
		/// either name matches the same class.
		/// </summary>
		public static readonly Guid equipment_RS_system = REF_equipment_class.РОТОРНАЯ_УПРАВЛЯЕМАЯ_СИСТЕМА;
		public static readonly Guid equipment_bottomhole_motor = REF_equipment_class.ЗАБОЙНЫЙ_ДВИГАТЕЛЬ;
		public static readonly Guid equipment_telemetricsystem = new Guid("6C1D2E30-7A4B-4C5D-9E0F-000000000005");
		public static readonly Guid equipment_shaker = new Guid("6C1D2E30-7A4B-4C5D-9E0F-000000000006");
		public static readonly Guid equipment_claycentrifugeseparator = new Guid("6C1D2E30-7A4B-4C5D-9E0F-000000000007");
		public static readonly Guid equipment_claycycloneseparator = new Guid("6C1D2E30-7A4B-4C5D-9E0F-000000000008");
	}
}
