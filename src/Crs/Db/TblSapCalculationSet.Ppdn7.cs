using System;

namespace Crs.Db
{
	public partial class TblSapCalculationSet
	{
		/// <summary>Комплексы услуг и услуги ВМР, по которым ППДН-7 разносит фактические затраты.</summary>
		public static readonly Guid ПодКлюч = new Guid("7C1E2D30-4A5B-4C6D-8E9F-000000000905");
		public static readonly Guid ВмрПрочие = new Guid("7D2E3F40-8B5C-4D6E-AF10-000000000906");
	}
}
