using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Crs.Db;
using LinqToDB.Data;

namespace crs.Helpers
{
	public static partial class CrsDataHelper
	{
		/// <summary>Инцидент НПВ работы: ГТМ и начало.</summary>
		public class IncidentItem
		{
			public Guid UidGtm { get; set; }
			public DateTime TimeBegin { get; set; }
		}

		/// <summary>Строки таблицы T из кэша (как CrsGetTableFromCache с ключом), каждая через selector.</summary>
		public static T[] CrsGetTableFromCache<T>(this DataConnection ctx, Func<T, T> selector, bool refresh = false)
			where T : class
		{
			return ctx.CrsGetTableFromCache<T, T>(f => f, refresh).Values.Select(selector).ToArray();
		}

		/// <summary>Причины НПВ из кэша, по идентификатору.</summary>
		public static IDictionary<Guid, REF_losttime_reason> CrsGetRltrTable(DataConnection ctx)
		{
			return ctx.CrsGetTableFromCache((Func<REF_losttime_reason, Guid>) (f => f.dbid));
		}

		/// <summary>Каждая причина НПВ - ее корневая причина (для корневой - она сама).</summary>
		public static IDictionary<Guid, Guid> CreateLostTimeReason2RootReasonMap(DataConnection ctx)
		{
			return CreateLostTimeReason2RootReasonMap(CrsGetRltrTable(ctx).Values.ToArray());
		}

		public static IDictionary<Guid, Guid> CreateLostTimeReason2RootReasonMap(REF_losttime_reason[] reasons)
		{
			var byId = reasons.ToDictionary(f => f.dbid);
			return reasons.ToDictionary(f => f.dbid, f => RootOf(byId, f).dbid);
		}

		private static REF_losttime_reason RootOf(IDictionary<Guid, REF_losttime_reason> byId, REF_losttime_reason reason)
		{
			var seen = new HashSet<Guid> { reason.dbid };
			while (reason.uidParent != null && byId.ContainsKey(reason.uidParent.Value) && seen.Add(reason.uidParent.Value))
				reason = byId[reason.uidParent.Value];
			return reason;
		}

		/// <summary>Название причины НПВ и название ее корневой причины; неизвестная причина дает null.</summary>
		public static Tuple<string, string> GetNpvTuple(IDictionary<Guid, REF_losttime_reason> rltrTable, Guid reasonId)
		{
			REF_losttime_reason reason;
			if (!rltrTable.TryGetValue(reasonId, out reason))
				return Tuple.Create<string, string>(null, null);
			return Tuple.Create(reason.value, RootOf(rltrTable, reason).value);
		}

		/// <summary>Инциденты НПВ всех работ (начало известно), прочитанные этим соединением один раз.</summary>
		public static IncidentItem[] GetIncidentsFromCache(CrsContext ctx)
		{
			return (IncidentItem[]) TableCache.GetOrCreateValue(ctx).GetOrAdd(Tuple.Create(typeof(IncidentItem), (object) null),
				_ => ctx.wsr_losttime_incident
					.Where(f => f.timeBegin != null)
					.Select(f => new IncidentItem { UidGtm = f.stage.complex.uidWellPhase, TimeBegin = f.timeBegin.Value })
					.ToArray());
		}

		/// <summary>Организации из кэша.</summary>
		public static REF_company[] GetCompaniesFromCache(DataConnection ctx)
		{
			return ctx.CrsGetTableFromCache((Func<REF_company, Guid>) (f => f.dbid)).Values.ToArray();
		}

		/// <summary>Пользователь видит финансовые данные: роль финансового читателя или администратора.</summary>
		public static bool IsFinReader(IIdentity identity)
		{
			return GetRolesForUser(identity).Intersect(MidanoRoles.FinReaders.Concat(MidanoRoles.Admins)).Any();
		}
	}
}
