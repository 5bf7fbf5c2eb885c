/*
 * Reads the SAP postings a user may see and turns them into daily sums for each combination of
 * well, cost set, contract, contractor, subsidiary code and SPP element. GetIvSapAmmountBySet
 * builds its query from two helpers. GetTableSapTransaction limits postings by the balance-unit
 * codes of the user's company. GetSppWithSmbWellsQuery gives SPP-to-well links, limited to visible
 * wells. The rows are loaded once, then grouped in memory, and names are filled in from
 * dictionaries. Vendor and calculation-set tables come through CrsGetTableFromCache, which keeps
 * one array per table type and extra key while the connection object lives.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using Crs.Db;
using crs.Api;
using LinqToDB;
using LinqToDB.Data;

namespace crs.Helpers
{
	public static partial class CrsDataHelper
	{
		/// <summary>Таблицы, прочитанные через соединение: живут, пока живо соединение.</summary>
		private static readonly ConditionalWeakTable<DataConnection, ConcurrentDictionary<Tuple<Type, object>, object>> TableCache =
			new ConditionalWeakTable<DataConnection, ConcurrentDictionary<Tuple<Type, object>, object>>();

		/// <summary>
		/// Строки таблицы T, прочитанные этим соединением один раз, в словаре по ключу keySelector.
		/// refresh - перечитать таблицу; cacheKey - дополнительная часть ключа кэша.
		/// </summary>
		public static IDictionary<TKey, T> CrsGetTableFromCache<TKey, T>(this DataConnection ctx, Func<T, TKey> keySelector,
			bool refresh = false, object cacheKey = null)
			where T : class
		{
			// The cache is tied to this connection object, so a new connection reads every table
			// again.
			var cache = TableCache.GetOrCreateValue(ctx);
			// Tuples compare by value, so the same type with an equal cacheKey, including null,
			// hits the same entry.
			var key = Tuple.Create(typeof(T), cacheKey);
			// With refresh the entry is overwritten by a fresh read; otherwise the table is read
			// only when no entry exists yet.
			var rows = refresh ? cache[key] = ctx.GetTable<T>().ToArray() : cache.GetOrAdd(key, _ => ctx.GetTable<T>().ToArray());
			// A new dictionary is built from the cached array on each call; a duplicate or null
			// key makes ToDictionary throw.
			return ((T[]) rows).ToDictionary(keySelector);
		}

		/// <summary>
		/// Названия комплекса услуг и услуги по рассчитанным статьям проводки. Без категории она берется
		/// из родителя услуги; неизвестные статьи дают null.
		/// </summary>
		public static Tuple<string, string> GetCostCategoryName(IDictionary<Guid, TblSapCalculationSet> sets, Guid? category, Guid? subCategory)
		{
			TblSapCalculationSet sub = null;
			if (subCategory.HasValue)
				sets.TryGetValue(subCategory.Value, out sub);
			// An explicit category wins; otherwise the parent of the found subcategory is used. If
			// both are missing or unknown, both names are null.
			var catId = category ?? sub?.uidParent;
			TblSapCalculationSet cat = null;
			if (catId.HasValue)
				sets.TryGetValue(catId.Value, out cat);
			return Tuple.Create(cat?.name, sub?.name);
		}

		/// <summary>
		/// Проводки САП, доступные пользователю: пользователь ДО видит только проводки балансовых
		/// единиц своей организации.
		/// </summary>
		public static IQueryable<TblSapTransaction> GetTableSapTransaction(CrsContext ctx, IIdentity identity)
		{
			// A null ACL gives an empty query rather than null, so callers can keep composing it.
			var acl = DomainQueryHelper.GetUserAcl(ctx, identity, true);
			if (acl == null)
				return ctx.CRS_SapTransaction.Where(f => false);
			if (acl.CompanyId == null)
				return ctx.CRS_SapTransaction;
			// The codes stay an IQueryable, so the filter goes to the database as a subquery
			// instead of a loaded list.
			var codes = ctx.CRS_SapBe.Where(f => f.uidSmbCompany == acl.CompanyId.Value).Select(f => f.code);
			return ctx.CRS_SapTransaction.Where(f => codes.Contains(f.DzoCode));
		}

		/// <summary>Связи элементов СПП со скважинами, доступными пользователю.</summary>
		public static IQueryable<CRS_sap_spp> GetSppWithSmbWellsQuery(CrsContext ctx, IIdentity identity)
		{
			var wells = DomainQueryHelper.GetTableSmbWell(ctx, identity);
			// A link is kept only when its well is among the wells visible to the user.
			return ctx.CRS_sap_spp.Where(f => f.uidSmbGtm != null && wells.Any(w => w.uidSmbGtm == f.uidSmbGtm.Value));
		}

		/// <summary>
		/// Суммы проводок САП по скважине, статьям, договору, подрядчику, ДО, элементу СПП и дню проводки.
		/// gtms - только проводки этих скважин (null - всех); dateFrom включительно, dateTo исключительно;
		/// sets - только эти комплексы услуг; withUnlinked - и проводки СПП без скважины (SmbGtmId пуст).
		/// </summary>
		public static IvSapAmmountBySet[] GetIvSapAmmountBySet(CrsContext ctx, IIdentity identity, Guid[] gtms = null,
			DateTime? dateFrom = null, DateTime? dateTo = null, Guid[] sets = null, bool withUnlinked = false)
		{
			var trans = GetTableSapTransaction(ctx, identity);
			// The date range is half-open: postings on dateTo itself are excluded.
			if (dateFrom != null)
				trans = trans.Where(f => f.TransactionDate >= dateFrom.Value);
			if (dateTo != null)
				trans = trans.Where(f => f.TransactionDate < dateTo.Value);
			// When sets is given, postings without a calculated category are dropped.
			if (sets != null)
				trans = trans.Where(f => f.calculatedCategory != null && sets.Contains(f.calculatedCategory.Value));
			var links = GetSppWithSmbWellsQuery(ctx, identity);
			// uidSmbGtm.Value cannot fail here because GetSppWithSmbWellsQuery already drops links
			// without a well.
			if (gtms != null)
				links = links.Where(f => gtms.Contains(f.uidSmbGtm.Value));

			// The left join is used only when there is no well filter and withUnlinked is set, and
			// postings without a link then get a null well. A posting whose SPP element links to
			// several wells gives one row per well, so its amount goes to each of them.
			var rows = (gtms == null && withUnlinked
					? from t in trans
					  from l in links.Where(l => l.uidSmbGtm != null && l.uidSpp == t.WorkBreakdownStructure).DefaultIfEmpty()
					  select new { t, gtm = l.uidSmbGtm }
					: from t in trans
					  from l in links.Where(l => l.uidSmbGtm != null && l.uidSpp == t.WorkBreakdownStructure)
					  select new { t, gtm = l.uidSmbGtm })
				.Select(f => new
				{
					f.gtm,
					f.t.DzoCode,
					f.t.WorkBreakdownStructure,
					f.t.Contractor,
					f.t.ContractorName,
					f.t.InternalContract,
					f.t.calculatedCategory,
					f.t.calculatedSubCategory,
					f.t.TransactionDate,
					f.t.Ammount,
				})
				.ToList();

			var gtmIds = rows.Where(f => f.gtm != null).Select(f => f.gtm.Value).Distinct().ToArray();
			// Locality is reached through the well work, its well and the cluster. It is looked up
			// only for wells found in the rows.
			var localities = ctx.wsr_well_work.Where(f => gtmIds.Contains(f.dbid))
				.Select(f => new { f.dbid, f.well.well_cluster.uidLocality })
				.ToDictionary(f => f.dbid, f => f.uidLocality);
			var dn7 = ctx.CRS_smb_well.Where(f => gtmIds.Contains(f.uidSmbGtm))
				.Select(f => new { f.uidSmbGtm, f.profileType, f.dn7CodeActual })
				.ToDictionary(f => f.uidSmbGtm);
			// The casts fix the generic type arguments, which cannot be inferred from a lambda
			// alone.
			var vendors = ctx.CrsGetTableFromCache((Func<CRS_SapVendor, string> ) (f => f.code));
			var calcSets = ctx.CrsGetTableFromCache((Func<TblSapCalculationSet, Guid>) (f => f.dbid));

			// Time of day is dropped from the key, so postings of one day merge into one sum.
			// ContractorName is not part of the key.
			return rows
				.GroupBy(f => new
				{
					f.gtm,
					f.DzoCode,
					f.WorkBreakdownStructure,
					f.Contractor,
					f.InternalContract,
					f.calculatedCategory,
					f.calculatedSubCategory,
					f.TransactionDate.Date,
				})
				.Select(g =>
				{
					var k = g.Key;
					CRS_SapVendor vendor = null;
					if (k.Contractor != null)
						vendors.TryGetValue(k.Contractor, out vendor);
					TblSapCalculationSet sub = null;
					if (k.calculatedSubCategory != null)
						calcSets.TryGetValue(k.calculatedSubCategory.Value, out sub);
					var names = GetCostCategoryName(calcSets, k.calculatedCategory, k.calculatedSubCategory);
					Guid locality;
					// Postings without a well get Guid.Empty, and so do their locality and,
					// without any category, the set. The contractor name is the first non-blank
					// name in the group, or else the vendor name.
					return new IvSapAmmountBySet
					{
						SmbGtmId = k.gtm ?? Guid.Empty,
						Ammount = (double) g.Sum(f => f.Ammount),
						ContractId = k.InternalContract,
						Date = k.Date,
						Day = k.Date.Day,
						Month = k.Date.Month,
						Year = k.Date.Year,
						SapContractorId = k.Contractor,
						SapContractorName = g.Select(f => f.ContractorName).FirstOrDefault(f => !string.IsNullOrWhiteSpace(f)) ?? vendor?.VendorName,
						SapDzoCode = k.DzoCode,
						SetName = names.Item1,
						SubSetName = names.Item2,
						SmbContractorId = vendor?.uidSmbCompany,
						WorkBreakdownStructure = k.WorkBreakdownStructure,
						UidSet = k.calculatedCategory ?? sub?.uidParent ?? Guid.Empty,
						UidSubSet = k.calculatedSubCategory,
						SmbLocalityId = k.gtm != null && localities.TryGetValue(k.gtm.Value, out locality) ? locality : Guid.Empty,
						IsSubsetMto = sub != null && sub.isMto,
						SapDn7WellType = k.gtm != null && dn7.ContainsKey(k.gtm.Value) ? (Dn7WellTypeEnum) dn7[k.gtm.Value].profileType : (Dn7WellTypeEnum?) null,
						SapDn7WellSubType = k.gtm != null && dn7.ContainsKey(k.gtm.Value) ? dn7[k.gtm.Value].dn7CodeActual ?? 0 : 0,
					};
				})
				.ToArray();
		}
	}
}
