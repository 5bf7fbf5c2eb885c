/*
 * Lists SAP transactions that were charged by a certificate but had no act by the end of the
 * report day. They carry the names of their company, cost set, contractor and well. Every filter
 * is applied in the database, and the vendor and set lookups from the cache run after the rows are
 * read.
 */
using System;
using System.Linq;
using System.Security.Principal;
using Crs.Db;
using crs.Api;
using LinqToDB;

namespace crs.Helpers
{
	public static partial class CrsDataHelper
	{
		/// <summary>
		/// Проводки САП, доступные пользователю, начисленные по справке (ChargeDate) с dateFrom (null - с начала
		/// года даты onDate) по onDate включительно и не подтвержденные актом (ActDate) к концу дня onDate.
		/// companies - только проводки балансовых единиц этих организаций; divisions, clusters, wells - только
		/// проводки по скважинам этих месторождений, кустов, скважин (null - без отбора).
		/// </summary>
		public static UnconfirmedDocument[] GetUnconfirmedDocuments(IIdentity identity, Guid[] companies, Guid[] divisions,
			Guid[] clusters, Guid[] wells, DateTime? dateFrom, DateTime onDate)
		{
			using (var ctx = CreateWellsiteContext())
			{
				// The year default uses the year of onDate. For example, any onDate in a year
				// gives 1 January of that year.
				var from = dateFrom ?? new DateTime(onDate.Year, 1, 1);
				var to = onDate.Date.AddDays(1);
				// A transaction counts as unconfirmed when it has no act date or its act is dated
				// after the end of onDate.
				var trans = GetTableSapTransaction(ctx, identity)
					.Where(f => f.ChargeDate != null && f.ChargeDate >= from && f.ChargeDate < to && (f.ActDate == null || f.ActDate >= to));
				if (companies != null)
				{
					// Companies map to SAP balance-unit codes. An empty array, or companies
					// without codes, gives no rows.
					var codes = companies.SelectMany(CrsIntegrationHelper.GetSapBeFromSmbCompany).ToArray();
					trans = trans.Where(f => codes.Contains(f.DzoCode));
				}

				// Left joins keep transactions that have no well link or no balance unit. Well
				// fields and the company name are then null.
				var rows = from t in trans
					from l in ctx.CRS_sap_spp.Where(l => l.uidSmbGtm != null && l.uidSpp == t.WorkBreakdownStructure).DefaultIfEmpty()
					from w in ctx.CRS_smb_well.Where(w => w.uidSmbGtm == l.uidSmbGtm).DefaultIfEmpty()
					from be in ctx.CRS_SapBe.Where(b => b.code == t.DzoCode).DefaultIfEmpty()
					from c in ctx.REF_company.Where(c => c.dbid == be.uidSmbCompany).DefaultIfEmpty()
					select new { t, w, dzoName = c.name };
				// Once a location filter is set, transactions without a linked well drop out.
				if (divisions != null)
					rows = rows.Where(f => f.w.uidSmbLocality != null && divisions.Contains(f.w.uidSmbLocality.Value));
				if (clusters != null)
					rows = rows.Where(f => clusters.Contains(f.w.uidSmbCluster));
				if (wells != null)
					rows = rows.Where(f => wells.Contains(f.w.uidSmbWell));

				var vendors = ctx.CrsGetTableFromCache((Func<CRS_SapVendor, string>) (f => f.code));
				var calcSets = ctx.CrsGetTableFromCache((Func<TblSapCalculationSet, Guid>) (f => f.dbid));
				// Only the needed columns are selected before ToList, and the cache lookups then
				// run in memory.
				return rows
					.Select(f => new
					{
						f.t.DzoCode, f.dzoName, f.t.calculatedCategory, f.t.calculatedSubCategory, f.t.Contractor, f.t.ContractorName,
						f.t.InternalContract, f.w.localityName, f.w.clusterName, f.w.wellName, f.t.Ammount, f.t.ChargeDate,
					})
					.ToList()
					.Select(f =>
					{
						CRS_SapVendor vendor = null;
						if (f.Contractor != null)
							vendors.TryGetValue(f.Contractor, out vendor);
						var names = GetCostCategoryName(calcSets, f.calculatedCategory, f.calculatedSubCategory);
						return new UnconfirmedDocument
						{
							DzoName = f.dzoName ?? f.DzoCode,
							SetName = names.Item1,
							SubSetName = names.Item2,
							ContractorName = string.IsNullOrWhiteSpace(f.ContractorName) ? vendor?.VendorName : f.ContractorName,
							ContractId = f.InternalContract,
							LocalityName = f.localityName,
							ClusterName = f.clusterName,
							WellName = f.wellName,
							Ammount = (double) f.Ammount,
							SapravkaDateTime = f.ChargeDate.Value,
						};
					})
					.ToArray();
			}
		}
	}
}
