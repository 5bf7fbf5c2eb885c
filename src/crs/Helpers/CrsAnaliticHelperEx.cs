/*
 * Builds the well card and the contractor card from SAP transactions, well records and lost-time
 * incidents. GetWellTransactions joins a transaction query to its wells through WBS (SPP) links
 * and reads the result into WellTransaction rows. The card methods then group those rows in
 * memory: GetBench groups costs by service set, GetAgreements groups them by contract, and GetNpv
 * reads the incidents. GetBench and GetAgreements may split their results per well only if the
 * card methods pass them a dictionary that holds every well in the rows. AssignLotusLink fills
 * contract links lazily, using a URL template from the application settings.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Security.Principal;
using System.Threading.Tasks;
using Crs.Db;
using crs.Api;
using LinqToDB;

namespace crs.Helpers
{
	/// <summary>Карточки скважины и подрядчика по данным СМБ, САП и НПВ.</summary>
	public static partial class CrsAnaliticHelperEx
	{
		/// <summary>Ключ настроек: шаблон адреса договора в Lotus, {0} - номер договора.</summary>
		public const string LotusAgreementUrlSetting = "LotusAgreementUrl";

		/// <summary>Проводка, связанная со скважиной через элемент СПП.</summary>
		private class WellTransaction
		{
			/// <summary>
			/// The well comes from the WBS link and not from the transaction, so one transaction
			/// linked to two wells gives two rows that carry the same amount.
			/// </summary>
			public Guid Gtm;
			public string Contractor;
			public string ContractorName;
			public string InternalContract;
			public Guid? Category;
			public Guid? SubCategory;
			public DateTime TransactionDate;
			public double Ammount;
		}

		/// <summary>Карточка скважины (ГТМ). Скважина должна быть доступна пользователю.</summary>
		public static Task<WellCardItem> GetWellCardAsync(CrsContext ctx, IIdentity identity, Guid gtmId)
		{
			// Any exception from the synchronous build becomes a faulted task. A caller that
			// awaits the result sees the exception there, and not at the moment of the call.
			try
			{
				return Task.FromResult(GetWellCard(ctx, identity, gtmId));
			}
			catch (Exception ex)
			{
				return Task.FromException<WellCardItem>(ex);
			}
		}

		private static WellCardItem GetWellCard(CrsContext ctx, IIdentity identity, Guid gtmId)
		{
			// The well query is already filtered by the user's access. An existing well that the
			// user may not see gives the same KeyNotFoundException as an unknown id.
			var well = DomainQueryHelper.GetTableSmbWell(ctx, identity).FirstOrDefault(f => f.uidSmbGtm == gtmId);
			if (well == null)
				throw new KeyNotFoundException("Скважина " + gtmId + " не найдена или недоступна пользователю.");

			var trans = GetWellTransactions(ctx, identity, CrsDataHelper.GetTableSapTransaction(ctx, identity), new[] { gtmId });
			var sets = ctx.CrsGetTableFromCache((Func<TblSapCalculationSet, Guid>) (f => f.dbid));
			var vendors = ctx.CrsGetTableFromCache((Func<CRS_SapVendor, string>) (f => f.code));
			// Distinct company ids let REF_company be read in one query for every vendor that is
			// mapped to a company.
			var vendorCompanyIds = vendors.Values.Where(f => f.uidSmbCompany != null).Select(f => f.uidSmbCompany.Value).Distinct().ToArray();
			var companies = ctx.REF_company.Where(f => vendorCompanyIds.Contains(f.dbid)).ToDictionary(f => f.dbid);
			// Null bounds take every incident of the well, whatever its dates.
			var npv = GetNpv(ctx, new[] { well }, null, null).Select(f => f.Item2).ToArray();

			// Transactions without a cost-set name or a contractor code are dropped. The rest are
			// grouped by set name and then by contractor code. The display name prefers the first
			// non-blank name on the transactions, then the vendor name, then the company name.
			var contractors = trans
				.Select(f => new { f, names = CrsDataHelper.GetCostCategoryName(sets, f.Category, f.SubCategory) })
				.Where(f => f.names.Item1 != null && f.f.Contractor != null)
				.GroupBy(f => f.names.Item1)
				.OrderBy(f => f.Key)
				.Select(g => new WellCardItem.ContractorLine
				{
					LineName = g.Key,
					Contractors = g.GroupBy(f => f.f.Contractor)
						.Select(c =>
						{
							CRS_SapVendor vendor;
							// An unknown code leaves vendor null, so the name falls through to
							// later fallbacks or stays null.
							vendors.TryGetValue(c.Key, out vendor);
							REF_company company = null;
							if (vendor?.uidSmbCompany != null)
								companies.TryGetValue(vendor.uidSmbCompany.Value, out company);
							return new WellCardItem.ContractorInfo
							{
								ShortName = company?.abbrName,
								Name = c.Select(f => f.f.ContractorName).FirstOrDefault(f => !string.IsNullOrWhiteSpace(f)) ?? vendor?.VendorName ?? company?.name,
							};
						})
						.ToArray(),
				})
				.ToArray();

			var total = trans.Sum(f => f.Ammount);
			var parameters = new List<CardParameter>();
			if (well.measuredDepthActual != null)
				parameters.Add(new CardParameter { DisplayName = "Глубина по стволу", Uom = "м", TrendValue = well.measuredDepthActual.Value });
			// Duration is in days and needs both actual dates. It may include a fraction, for
			// example 36 hours gives 1.5.
			if (well.drillBeginActual != null && well.drillEndActual != null)
				parameters.Add(new CardParameter { DisplayName = "Длительность бурения", Uom = "сут", TrendValue = (well.drillEndActual.Value - well.drillBeginActual.Value).TotalDays });
			// Incidents that lack a begin or an end add 0 hours.
			parameters.Add(new CardParameter { DisplayName = "НПВ", Uom = "ч", TrendValue = npv.Sum(f => f.DurationHours ?? 0) });
			var finParameters = new List<CardParameter>
			{
				new CardParameter { DisplayName = "Затраты", Uom = "тыс. руб.", TrendValue = total / 1000 },
			};
			// A null depth compares as false here, so depth that is null or zero adds no per-metre
			// cost. For example, a total of 1,500,000 over 3000 m gives 500 rub/m.
			if (well.measuredDepthActual > 0)
				finParameters.Add(new CardParameter { DisplayName = "Стоимость метра проходки", Uom = "руб./м", TrendValue = total / well.measuredDepthActual.Value });

			return new WellCardItem
			{
				LocalityName = well.localityName,
				ClusterName = well.clusterName,
				WellName = well.wellName,
				DrillBegin = well.drillBeginActual,
				DrillEnd = well.drillEndActual,
				ExplorationEnd = well.explorationEndActual,
				VnrBegin = well.vnrBeginActual,
				VnrEnd = well.vnrEndActual,
				ExploitationBegin = well.exploitationBeginActual,
				DrillRig = well.drillRig,
				DrillType = ((DrillTypeEnum) well.drillType).GetEnumDisplayName(),
				Dn7Type = ((Dn7WellTypeEnum) well.profileType).GetEnumDisplayName(true),
				CategoryType = ((WellCategoryEnum) well.categoryType).GetEnumDisplayName(),
				Contractors = contractors,
				Parameters = parameters.ToArray(),
				FinParameters = finParameters.ToArray(),
				WellAgreements = GetAgreements(trans, vendors, null),
				BenchItems = GetBench(trans, sets, null),
				PsdDocs = new DocumentItem[0],
				RdDocs = new DocumentItem[0],
				EdsDocs = new DocumentItem[0],
				Npv = npv,
			};
		}

		/// <summary>
		/// Ссылки на договоры в Lotus по шаблону адреса из настройки LotusAgreementUrl; без настройки
		/// или без номера договора ссылки нет.
		/// </summary>
		public static IEnumerable<TransactionInfo> AssignLotusLink(IEnumerable<TransactionInfo> transactions)
		{
			// The setting is read when enumeration starts. Nothing is assigned until the caller
			// enumerates, and each item is changed in place.
			var format = ConfigurationManager.AppSettings[LotusAgreementUrlSetting];
			foreach (var item in transactions)
			{
				// The contract number is trimmed and URI-escaped before it fills {0}. For example,
				// "A 1" becomes "A%201".
				item.LotusLink = string.IsNullOrWhiteSpace(format) || string.IsNullOrWhiteSpace(item.ContractId)
					? null
					: string.Format(format, Uri.EscapeDataString(item.ContractId.Trim()));
				yield return item;
			}
		}

		/// <summary>
		/// Карточка подрядчика за период [start, end] (даты проводок, end включительно) по проводкам САП
		/// на его коды поставщика, связанным со скважинами. Пустые или null фильтры не ограничивают:
		/// contracts - номера договоров, drillTypes - виды бурения, lines - комплексы услуг,
		/// branches - ДО (организации операторов), localities, clusters, gtms - месторождения, кусты, скважины.
		/// </summary>
		public static ContractorCardItem GetContractorCard2(CrsContext ctx, IIdentity identity, Guid contractorId,
			DateTime start, DateTime end, string[] contracts, DrillTypeEnum[] drillTypes, Guid[] lines,
			Guid[] branches, Guid[] localities, Guid[] clusters, Guid[] gtms)
		{
			// Any time on the end day becomes the next midnight, so the comparison below covers
			// the whole end day.
			var endExclusive = end.Date.AddDays(1);
			// A company with no vendor codes gives an empty list, so the card has no rows.
			var codes = ctx.CRS_SapVendor.Where(f => f.uidSmbCompany == contractorId).Select(f => f.code).ToArray();
			var trans = CrsDataHelper.GetTableSapTransaction(ctx, identity)
				.Where(f => codes.Contains(f.Contractor))
				.Where(f => f.TransactionDate >= start && f.TransactionDate < endExclusive);
			if (IsSet(contracts))
				trans = trans.Where(f => contracts.Contains(f.InternalContract));
			// Transactions whose calculated category is null never match a line filter.
			if (IsSet(lines))
				trans = trans.Where(f => f.calculatedCategory != null && lines.Contains(f.calculatedCategory.Value));

			var works = ctx.wsr_well_work.AsQueryable();
			// byWorks turns true only when a location filter is given. While it stays false, a
			// null well list lets GetWellTransactions accept transactions of any well.
			var byWorks = false;
			if (IsSet(branches))
			{
				works = works.Where(f => branches.Contains(f.@operator.uidCompany));
				byWorks = true;
			}
			if (IsSet(localities))
			{
				works = works.Where(f => localities.Contains(f.well.well_cluster.uidLocality));
				byWorks = true;
			}
			if (IsSet(clusters))
			{
				works = works.Where(f => clusters.Contains(f.well.uidCluster));
				byWorks = true;
			}
			if (IsSet(gtms))
			{
				works = works.Where(f => gtms.Contains(f.dbid));
				byWorks = true;
			}
			// The well-work ids are read into an array here, and this array becomes the well
			// filter of the link query.
			var rows = GetWellTransactions(ctx, identity, trans, byWorks ? works.Select(f => f.dbid).ToArray() : null);

			var wellIds = rows.Select(f => f.Gtm).Distinct().ToArray();
			// Wells are read through the user's access filter. Rows of wells that are not returned
			// are removed, and this removal is also what keeps the later wells[f.Gtm] lookups from
			// throwing.
			var wells = DomainQueryHelper.GetTableSmbWell(ctx, identity).Where(f => wellIds.Contains(f.uidSmbGtm)).ToDictionary(f => f.uidSmbGtm);
			rows = rows.Where(f => wells.ContainsKey(f.Gtm)).ToList();
			if (IsSet(drillTypes))
				rows = rows.Where(f => drillTypes.Contains((DrillTypeEnum) wells[f.Gtm].drillType)).ToList();

			var sets = ctx.CrsGetTableFromCache((Func<TblSapCalculationSet, Guid>) (f => f.dbid));
			var vendors = ctx.CrsGetTableFromCache((Func<CRS_SapVendor, string>) (f => f.code));
			// Incidents are kept if they overlap the period of the card, not only if they start
			// inside it.
			var npv = GetNpv(ctx, wells.Values.ToArray(), start, endExclusive);

			// One line per pair of cost-set name and drill type. A null set name forms its own
			// group.
			var lineInfos = rows
				.GroupBy(f => new
				{
					LineName = CrsDataHelper.GetCostCategoryName(sets, f.Category, f.SubCategory).Item1,
					DrillType = (DrillTypeEnum) wells[f.Gtm].drillType,
				})
				.OrderBy(f => f.Key.LineName)
				.ThenBy(f => f.Key.DrillType)
				.Select(g =>
				{
					var lineRows = g.ToList();
					var lineWells = lineRows.Select(f => f.Gtm).Distinct().Select(f => wells[f]).ToArray();
					// The incident tuples and lineWells hold the same well objects from wells, so
					// Contains matches by reference.
					var lineNpv = npv.Where(f => lineWells.Contains(wells[f.Item1])).Select(f => f.Item2).ToArray();
					var ammount = lineRows.Sum(f => f.Ammount);
					// Equipment covers only subsets whose set record is flagged isMto. An empty
					// result is sent as null.
					var equipment = GetBench(lineRows.Where(f => f.SubCategory != null && sets.ContainsKey(f.SubCategory.Value) && sets[f.SubCategory.Value].isMto), sets, null);
					// Every group has at least one row, so lineWells.Length is never zero. For
					// example, 900,000 over 3 wells gives 900 and 300 thousand per well.
					return new ContractorCardItem.LineInfo
					{
						LineName = g.Key.LineName,
						DrillType = g.Key.DrillType.GetEnumDisplayName(true),
						Parameters = new[]
						{
							new CardParameter { DisplayName = "Затраты", Uom = "тыс. руб.", TrendValue = ammount / 1000 },
							new CardParameter { DisplayName = "Количество скважин", Uom = "шт", TrendValue = lineWells.Length },
							new CardParameter { DisplayName = "Затраты на скважину", Uom = "тыс. руб.", TrendValue = ammount / 1000 / lineWells.Length },
							new CardParameter { DisplayName = "НПВ", Uom = "ч", TrendValue = lineNpv.Sum(f => f.DurationHours ?? 0) },
						},
						Npv = lineNpv,
						Equipment = equipment.Length == 0 ? null : equipment,
						Agreements = GetAgreements(lineRows, vendors, null),
						CardAgreements = GetAgreements(lineRows, vendors, wells),
					};
				})
				.ToArray();

			// BenchWells passes wells, so GetBench builds BenchWellItem objects and the Cast
			// succeeds.
			return new ContractorCardItem
			{
				LineInfos = lineInfos,
				BenchSummary = GetBench(rows, sets, null),
				BenchWells = GetBench(rows, sets, wells).Cast<BenchWellItem>().ToArray(),
			};
		}

		/// <summary>
		/// A null or empty array means that no filter is applied.
		/// </summary>
		private static bool IsSet<T>(T[] filter)
		{
			return filter != null && filter.Length > 0;
		}

		/// <summary>Проводки запроса trans, связанные через СПП со скважинами gtms (null - любыми).</summary>
		private static List<WellTransaction> GetWellTransactions(CrsContext ctx, IIdentity identity, IQueryable<TblSapTransaction> trans, Guid[] gtms)
		{
			var links = CrsDataHelper.GetSppWithSmbWellsQuery(ctx, identity);
			// With a null array, links of every accessible well are kept.
			if (gtms != null)
				links = links.Where(f => gtms.Contains(f.uidSmbGtm.Value));
			// An inner join on the WBS element: transactions with no linked well are dropped, and
			// the query runs once, at ToList.
			return (from t in trans
					from l in links.Where(l => l.uidSpp == t.WorkBreakdownStructure)
					select new WellTransaction
					{
						Gtm = l.uidSmbGtm.Value,
						Contractor = t.Contractor,
						ContractorName = t.ContractorName,
						InternalContract = t.InternalContract,
						Category = t.calculatedCategory,
						SubCategory = t.calculatedSubCategory,
						TransactionDate = t.TransactionDate,
						Ammount = (double) t.Ammount,
					})
				.ToList();
		}

		/// <summary>Затраты по комплексам услуг и услугам; с wells - еще и по скважинам (BenchWellItem).</summary>
		private static BenchItem[] GetBench(IEnumerable<WellTransaction> rows, IDictionary<Guid, TblSapCalculationSet> sets, IDictionary<Guid, CRS_smb_well> wells)
		{
			// Without wells the key uses Guid.Empty, so costs of all wells merge per set and
			// subset.
			return rows
				.Select(f => new { f, names = CrsDataHelper.GetCostCategoryName(sets, f.Category, f.SubCategory) })
				.GroupBy(f => new { Gtm = wells == null ? Guid.Empty : f.f.Gtm, f.names.Item1, f.names.Item2 })
				.Select(g =>
				{
					BenchItem item;
					if (wells == null)
						item = new BenchItem();
					else
					{
						// This throws for a well that is missing from wells, so rows must be
						// limited to its keys first.
						var well = wells[g.Key.Gtm];
						item = new BenchWellItem { LocalityName = well.localityName, ClusterName = well.clusterName, WellName = well.wellName };
					}
					item.SetName = g.Key.Item1;
					item.SubSetName = g.Key.Item2;
					item.Ammount = g.Sum(f => f.f.Ammount);
					return item;
				})
				.OrderBy(f => (f as BenchWellItem)?.WellName)
				.ThenBy(f => f.SetName)
				.ThenBy(f => f.SubSetName)
				.ToArray();
		}

		/// <summary>Договоры по проводкам с номером договора; с wells - в разрезе скважин.</summary>
		private static CardAgreementItem[] GetAgreements(IEnumerable<WellTransaction> rows, IDictionary<string, CRS_SapVendor> vendors, IDictionary<Guid, CRS_smb_well> wells)
		{
			// Rows without a contract number are left out. Each contract, or each pair of contract
			// and well, gives one item that covers its date range and total amount.
			return rows
				.Where(f => !string.IsNullOrWhiteSpace(f.InternalContract))
				.GroupBy(f => new { f.InternalContract, Gtm = wells == null ? Guid.Empty : f.Gtm })
				.Select(g =>
				{
					// The first non-null code decides the vendor whose name is the fallback for
					// the contractor name.
					var contractor = g.Select(f => f.Contractor).FirstOrDefault(f => f != null);
					CRS_SapVendor vendor = null;
					if (contractor != null)
						vendors.TryGetValue(contractor, out vendor);
					return new CardAgreementItem
					{
						Number = g.Key.InternalContract,
						ContractorName = g.Select(f => f.ContractorName).FirstOrDefault(f => !string.IsNullOrWhiteSpace(f)) ?? vendor?.VendorName,
						WellName = wells == null ? null : wells[g.Key.Gtm].wellName,
						FirstDate = g.Min(f => f.TransactionDate),
						LastDate = g.Max(f => f.TransactionDate),
						Ammount = g.Sum(f => f.Ammount),
					};
				})
				.OrderBy(f => f.Number)
				.ThenBy(f => f.WellName)
				.ToArray();
		}

		/// <summary>Инциденты НПВ скважин (ГТМ, инцидент), пересекающие период [start, endExclusive) (null - без ограничения).</summary>
		private static Tuple<Guid, NpvItem>[] GetNpv(CrsContext ctx, CRS_smb_well[] wells, DateTime? start, DateTime? endExclusive)
		{
			// The ToDictionary call below throws if two wells share a GTM id.
			var ids = wells.Select(f => f.uidSmbGtm).ToArray();
			var names = wells.ToDictionary(f => f.uidSmbGtm, f => f.wellName);
			var query = ctx.wsr_losttime_incident.Where(f => ids.Contains(f.stage.complex.uidWellPhase));
			// An incident that has no end is treated as still open, so it overlaps any start.
			if (start != null)
				query = query.Where(f => f.timeEnd == null || f.timeEnd >= start.Value);
			if (endExclusive != null)
				query = query.Where(f => f.timeBegin < endExclusive.Value);
			// Rows are read first, and durations and well names are then added in memory.
			return query
				.Select(f => new { gtm = f.stage.complex.uidWellPhase, f.timeBegin, f.timeEnd })
				.ToList()
				.Select(f => Tuple.Create(f.gtm, new NpvItem
				{
					WellName = names[f.gtm],
					TimeBegin = f.timeBegin,
					TimeEnd = f.timeEnd,
					DurationHours = f.timeBegin != null && f.timeEnd != null ? (f.timeEnd.Value - f.timeBegin.Value).TotalHours : (double?) null,
				}))
				.OrderBy(f => f.Item2.WellName)
				.ThenBy(f => f.Item2.TimeBegin)
				.ToArray();
		}
	}
}
