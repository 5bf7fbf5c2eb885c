using System;
using System.Linq;
using System.Security.Principal;
using crs.Helpers;
using Crs.Db;

namespace crs.model.Reports
{
	/// <summary>Построитель отчета, который создает книгу в коде (без шаблона): выбор скважин периода и имена кодов ДН-7.</summary>
	public abstract class CrsReportBase : ReportBuilderBase
	{
		/// <summary>
		/// Работы (ГТМ) CRS_smb_well объектов objects вида objectType (null - все), бывшие в периоде
		/// [dtMinInclusive, dtMaxExclusive) в состоянии wellState по фактическим датам: Drilling - бурение
		/// шло в периоде, Success - бурение закончено до конца периода, Production - бурение закончено в
		/// периоде, null - работа шла в периоде (от начала бурения до ввода или последнего известного окончания этапа,
		/// незаконченная - открыта). drillType - только этого вида бурения; accessibleOnly - только доступные
		/// пользователю.
		/// </summary>
		protected Guid[] GetGtmIds(CrsContext ctx, IIdentity identity, DateTime dtMinInclusive, DateTime dtMaxExclusive,
			WellStateEnum? wellState = null, Guid[] objects = null, Guid? objectType = null, DrillTypeEnum? drillType = null,
			bool accessibleOnly = false)
		{
			var wells = accessibleOnly ? DomainQueryHelper.GetTableSmbWell(ctx, identity) : ctx.CRS_smb_well;
			if (objects != null)
			{
				if (objectType == v_company_structure.company)
					wells = wells.Where(f => objects.Contains(f.uidSmbCompany));
				else if (objectType == v_company_structure.Field || objectType == v_company_structure.OilField)
					wells = wells.Where(f => f.uidSmbLocality != null && objects.Contains(f.uidSmbLocality.Value));
				else if (objectType == v_company_structure.well_cluster)
					wells = wells.Where(f => objects.Contains(f.uidSmbCluster));
				else if (objectType == v_company_structure.well)
					wells = wells.Where(f => objects.Contains(f.uidSmbWell));
				else
					wells = wells.Where(f => objects.Contains(f.uidSmbGtm));
			}
			if (drillType != null)
				wells = wells.Where(f => f.drillType == (int) drillType.Value);

			switch (wellState)
			{
				case WellStateEnum.Drilling:
					wells = wells.Where(f => f.drillBeginActual < dtMaxExclusive && (f.drillEndActual == null || f.drillEndActual >= dtMinInclusive));
					break;
				case WellStateEnum.Success:
					wells = wells.Where(f => f.drillEndActual < dtMaxExclusive);
					break;
				case WellStateEnum.Production:
					wells = wells.Where(f => f.drillEndActual >= dtMinInclusive && f.drillEndActual < dtMaxExclusive);
					break;
				default:
					wells = wells.Where(f => f.drillBeginActual < dtMaxExclusive)
						.Where(f => (f.exploitationBeginActual ?? f.vnrEndActual ?? f.explorationEndActual ?? f.drillEndActual) == null
							|| (f.exploitationBeginActual ?? f.vnrEndActual ?? f.explorationEndActual ?? f.drillEndActual) >= dtMinInclusive);
					break;
			}
			return wells.Select(f => f.uidSmbGtm).ToArray();
		}

		/// <summary>Название подтипа скважины по коду ДН-7: для горизонтальных - Dn7GsEnum, для прочих - Dn7NnsEnum; без кода - null.</summary>
		protected static string GetDn7DisplayName(Dn7WellTypeEnum wellType, int? dn7Code)
		{
			if (dn7Code == null)
				return null;
			return wellType == Dn7WellTypeEnum.Ground
				? ((Dn7GsEnum) dn7Code.Value).GetEnumDisplayName()
				: ((Dn7NnsEnum) dn7Code.Value).GetEnumDisplayName();
		}
	}
}
