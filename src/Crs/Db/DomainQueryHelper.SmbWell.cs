using System;
using System.Linq;
using System.Security.Principal;

namespace Crs.Db
{
	public static partial class DomainQueryHelper
	{
		/// <summary>
		/// Скважины СМБ, доступные пользователю: при ограничении по организации - только те, чья работа
		/// (wsr_well_work с тем же идентификатором ГТМ) доступна ему. dzoId - только скважины этого ДО.
		/// </summary>
		public static IQueryable<CRS_smb_well> GetTableSmbWell(this CrsContext ctx, IIdentity identity, Guid? dzoId = null)
		{
			var acl = GetUserAcl(ctx, identity, true);
			var wells = ctx.CRS_smb_well.AsQueryable();
			if (dzoId != null)
				wells = wells.Where(f => f.uidSmbCompany == dzoId.Value);
			if (acl != null && acl.CompanyId == null)
				return wells;
			var works = ctx.wsr_well_work.FilterByAcl(acl);
			return wells.Where(f => works.Any(w => w.dbid == f.uidSmbGtm));
		}
	}
}
