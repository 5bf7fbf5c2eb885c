using System.Linq;
using System.Security.Principal;
using Crs.Db;

namespace crs.Helpers
{
	public static partial class DomainQueryHelper
	{
		/// <summary>
		/// Скважины СМБ, доступные пользователю: при ограничении по организации - только те, чья работа
		/// (wsr_well_work с тем же идентификатором ГТМ) доступна ему.
		/// </summary>
		public static IQueryable<CRS_smb_well> GetTableSmbWell(CrsContext ctx, IIdentity identity)
		{
			var acl = GetUserAcl(ctx, identity, true);
			if (acl != null && acl.CompanyId == null)
				return ctx.CRS_smb_well;
			var works = ctx.wsr_well_work.FilterByAcl(acl);
			return ctx.CRS_smb_well.Where(f => works.Any(w => w.dbid == f.uidSmbGtm));
		}
	}
}
