using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Crs.Db;
using crs.Api;
using crs.reports;
using LinqToDB.Data;

namespace crs.Helpers
{
	public static partial class CrsDataHelper
	{
		/// <summary>Документ объекта: объект (работа), вид документа (RefDocObject), дата.</summary>
		public class RdDocItem
		{
			public Guid ObjectId { get; set; }
			public Guid DocTypeId { get; set; }
			public DateTime? DocDate { get; set; }
		}

		/// <summary>Каждая организация - ее корневая организация (идентификатор и краткое название); читается CRS_ReportHelper.CreateCompany2RootMap.</summary>
		public static IDictionary<Guid, Tuple<Guid, string>> CreateCompany2RootMap(DataConnection ctx)
		{
			return CRS_ReportHelper.CreateCompany2RootMap();
		}

		/// <summary>Документы объектов (CRS_rd_doc), по дате.</summary>
		public static IQueryable<RdDocItem> GetRdDocsQuery(CrsContext ctx)
		{
			return ctx.CRS_rd_doc
				.OrderBy(f => f.docDate)
				.Select(f => new RdDocItem { ObjectId = f.uidObject, DocTypeId = f.uidDocType, DocDate = f.docDate });
		}

		/// <summary>Элементы СПП каждой скважины (ГТМ), доступной пользователю.</summary>
		public static ILookup<Guid, string> GetSmbWell2SppLookup(DataConnection ctx, IIdentity identity)
		{
			return GetSppWithSmbWellsQuery((CrsContext) ctx, identity)
				.Select(f => new { gtm = f.uidSmbGtm.Value, f.uidSpp })
				.ToArray()
				.OrderBy(f => f.uidSpp)
				.ToLookup(f => f.gtm, f => f.uidSpp);
		}

		/// <summary>Суммы проводок скважин gtms (как GetIvSapAmmountBySet с массивом скважин).</summary>
		public static IvSapAmmountBySet[] GetIvSapAmmountBySet(CrsContext ctx, IIdentity identity, IEnumerable<Guid> gtms,
			DateTime? dateFrom = null, DateTime? dateTo = null)
		{
			return GetIvSapAmmountBySet(ctx, identity, gtms.ToArray(), dateFrom, dateTo);
		}

		/// <summary>
		/// Проводки САП, доступные пользователю (GetTableSapTransaction); withExcludedSpp - и по элементам СПП,
		/// исключенным из обработки, withCreditPc - и кредитовые проводки ПЦ.
		/// </summary>
		public static IQueryable<TblSapTransaction> GetTableSapTransaction(CrsContext ctx, IIdentity identity, bool withExcludedSpp, bool withCreditPc)
		{
			var query = GetTableSapTransaction(ctx, identity);
			if (!withExcludedSpp)
				query = query.Where(f => !f.IsExcludedSpp);
			if (!withCreditPc)
				query = query.Where(f => !f.IsCreditPc);
			return query;
		}

		/// <summary>Проводки, входящие в ДН-7: элемент СПП не исключен, затраты комплекса ДН-7, не кредит ПЦ, бурение не ПРБ.</summary>
		public static IQueryable<TblSapTransaction> Dn7TransationOnly(IQueryable<TblSapTransaction> query)
		{
			return query.Where(f => !f.IsExcludedSpp && TblSapCalculationSet.Dn7Categories.Contains(f.calculatedCategory)
				&& !f.IsCreditPc && f.DrillType != (int) DrillTypeEnum.Prb);
		}
	}
}
