using System;
using System.Linq;
using System.Security.Principal;
using Crs.Db;
using LinqToDB;
using LinqToDB.Data;

namespace crs.Helpers
{
	public static partial class CrsIntegrationHelper
	{
		/// <summary>Классификация проводок САП (TblSapCalculationSetItems).</summary>
		public class SapCalculationSetInfo
		{
			public TblSapCalculationSetItems[] Transactions { get; set; }
		}

		/// <summary>Классификация проводок САП, видимая пользователю: пользователю ДО - только проводки его организации.</summary>
		public static SapCalculationSetInfo GetSapCalculationSetInfo(CrsContext ctx, IIdentity identity)
		{
			var acl = DomainQueryHelper.GetUserAcl(ctx, identity, true);
			var items = ctx.TblSapCalculationSetItems.AsQueryable();
			if (acl == null)
				items = items.Where(f => false);
			else if (acl.CompanyId != null)
			{
				var companyId = acl.CompanyId.Value;
				items = items.Where(f => ctx.REF_company.Any(c => c.dbid == companyId && c.name == f.DzoName));
			}
			return new SapCalculationSetInfo
			{
				Transactions = items.OrderBy(f => f.TransactionDate).ThenBy(f => f.CostItem).ToArray(),
			};
		}

		/// <summary>
		/// Статья калькуляции, к которой отнесено сочетание категории затрат, статьи затрат и услуги ЕКУ БРД:
		/// комплекс услуг (идентификатор, название) и услуга (идентификатор, название); не отнесено - null.
		/// </summary>
		public static Tuple<Guid, string, Guid, string> GetCostCategory(DataConnection ctx, string costCategoryItem, string costItem, string ekubrdService)
		{
			var setId = ctx.GetTable<TblSapCalculationSetItems>()
				.Where(f => f.CostCategoryItem == costCategoryItem && f.CostItem == costItem && f.EkubrdService == ekubrdService)
				.Select(f => f.uidSet)
				.FirstOrDefault(f => f != null);
			if (setId == null)
				return null;
			var sets = ctx.CrsGetTableFromCache((Func<TblSapCalculationSet, Guid>) (f => f.dbid));
			TblSapCalculationSet service;
			if (!sets.TryGetValue(setId.Value, out service))
				return null;
			TblSapCalculationSet complex = null;
			if (service.uidParent != null)
				sets.TryGetValue(service.uidParent.Value, out complex);
			complex = complex ?? service;
			return Tuple.Create(complex.dbid, complex.name, service.dbid, service.name);
		}
	}
}
