/*
 * Builds the queries and computed values that reports share. It covers well-work and lost-time
 * incident queries narrowed by a set of object ids, a map from each company to its root company,
 * pro-rata shares of plan work falling in a month or year, and contractor cost rows filtered by
 * object or date. The well-work path resolves the caller's ACL before filtering.
 * GetContractorCostsByObjects reuses that path for its default branch, so the well works a user
 * may see also limit which cost rows pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Crs.Db;
using crs.Helpers;
using LinqToDB;
using Crs.Db.Integration.Smb;
using crs.Api;
using DrillProject.Chart.Base;

namespace crs.reports {
	static class CRS_ReportHelper {
		/// <summary>
		/// Unboxes to long, so the argument must box exactly a long; a boxed int throws. For
		/// example, 129600 seconds gives 1.5 days.
		/// </summary>
		internal static double DaysFromSec(object sec) {
			return ((long)sec) / 86400d;
		}

		internal static IQueryable<wsr_well_work> GetWellWorkQuery(this CrsContext ctx, IIdentity identity, IQueryable<Guid> objects, Guid? objectsType = null) {
			// A null identity falls back to the process's Windows identity, so the ACL is resolved
			// for the running account.
			var wi = identity ?? System.Security.Principal.WindowsIdentity.GetCurrent();
			return ctx.GetWellWorkQueryWithIdentity(wi, objects, objectsType);
		}

		internal static IQueryable<wsr_well_work> GetWellWorkQueryWithIdentity(this CrsContext ctx, IIdentity identity, IQueryable<Guid> objects, Guid? objectsType = null) {
			var acl = DomainQueryHelper.GetUserAcl(ctx, identity, true);
			// The ids are read into an array once and reused by whichever Contains filter is
			// chosen below.
			var arrObjs = objects.ToArray();
			// The object type picks the column the ids are matched against: cluster, locality
			// (shared by OilField and Field), operator or well. Any other type, or none, falls
			// through to matching the well-work ids themselves.
			if (objectsType != null) {
				if (objectsType == v_company_structure.well_cluster) {
					return ctx.wsr_well_work.Where(f => arrObjs.Contains(f.well.uidCluster)).FilterByAcl(acl);
				} else if (objectsType == v_company_structure.OilField || objectsType == v_company_structure.Field) {
					return ctx.wsr_well_work.Where(f => arrObjs.Contains(f.well.well_cluster.uidLocality)).FilterByAcl(acl);
				}
				else if (objectsType == v_company_structure.company) {
					return ctx.wsr_well_work.Where(f => arrObjs.Contains(f.uidOperator.Value)).FilterByAcl(acl);
				}
				else if (objectsType == v_company_structure.well) {
					return ctx.wsr_well_work.Where(f => arrObjs.Contains(f.uidWell)).FilterByAcl(acl);
				}
			}
			return ctx.wsr_well_work.Where(f => arrObjs.Contains(f.dbid)).FilterByAcl(acl); ;
		}

		/// <summary>
		/// One lost-time incident projected for reports: the well phase it belongs to, its begin
		/// time, an end time that may be null, and the reason id.
		/// </summary>
		internal class IncidentData {
			internal Guid GtmId { get; set; }

			internal DateTime TimeBegin { get; set; }

			internal DateTime? TimeEnd { get; set; }

			internal Guid RefReasonId { get; set; }
		}

		internal class PlanWellData : DrillPlanWell {
			internal long DrillDuration;
			internal DateTime DrillingTimeBegin;
			internal DateTime DrillingTimeEnd;
			internal DateTime? ExploitationTimeBegin;
			internal long ExplorationDuration;
			internal DateTime? ExplorationTimeBegin;
			internal DateTime? ExplorationTimeEnd;
			internal string LocalityName;
			internal double Penetration;
		}

		/// <summary>
		/// With endDate, incidents that have no end also pass. startDate tests only the begin time,
		/// so an incident that began before startDate is dropped even if it runs into the range.
		/// </summary>
		internal static IQueryable<IncidentData> GetSMBWellIncidentByWells(this CrsContext ctx, Guid[] gtms, DateTime? startDate = null, DateTime? endDate = null) {
			IQueryable<wsr_losttime_incident> incidents = ctx.wsr_losttime_incident.Where(f => gtms.Contains(f.stage.complex.uidWellPhase));

			if (endDate != null) {
				incidents = incidents.Where(f => f.timeEnd == null || f.timeEnd.Value <= endDate.Value);
			}
			if (startDate != null) {
				incidents = incidents.Where(f => f.timeBegin >= startDate.Value);
			}

			return incidents.Select(f => new IncidentData {
				GtmId = f.stage.complex.uidWellPhase,
				TimeBegin = f.timeBegin.Value,
				TimeEnd = f.timeEnd,
				RefReasonId = f.uidReason
			});
		}

		/// <summary>
		/// An empty wells array yields an empty query.
		/// </summary>
		internal static IQueryable<CRS_smb_well_stage> GetSmbWellStageByWells(this CrsContext ctx, CRS_smb_well[] wells) {
			var wls = wells.Select(f => f.uidSmbGtm).ToArray();
			return ctx.CRS_smb_well_stage.Where(smb => wls.Contains(smb.uidSmbGtm));
		}

		/// <summary>
		/// Opens its own wellsite context and loads every company into memory. Roots map to
		/// themselves, and their children and grandchildren map to the root's id and its
		/// abbreviated name (or full name when there is none). Companies deeper than two levels
		/// below a root get no entry.
		/// </summary>
		internal static IDictionary<Guid, Tuple<Guid, string>> CreateCompany2RootMap() {
			using (var ctx = CrsDataHelper.CreateWellsiteContext()) {
				var comps = ctx.REF_v_company.ToArray();
				var result = new Dictionary<Guid, Tuple<Guid, string>>();
				foreach (var root in comps.Where(f => !f.uidParent.HasValue)) {
					var rootTuple = Tuple.Create(root.dbid, root.abbrName ?? root.name);
					result.Add(root.dbid, rootTuple);
					var l1 = comps.Where(f => f.uidParent == root.dbid).Select(f => f.dbid).ToArray();
					var l2 = comps.Where(f => f.uidParent.HasValue && l1.Contains(f.uidParent.Value)).Select(f => f.dbid).ToArray();
					l1.Concat(l2).ToList().ForEach(f => result.Add(f, rootTuple));
				}
				return result;
			}
		}

		/// <summary>
		/// Returns the part of grpCount falling in the given month, pro rata by days. For example,
		/// work from 25 Jan to 5 Feb with grpCount 4 gives koef 3, so January gets 7/3 and February
		/// gets 5/3, summing to 4.
		/// </summary>
		public static double CountGrpInMount(PlanWellInfo.PlanWork work, int grpCount, int curYear, int curMonth) {
			if (work.BeginDate.Year == curYear && work.BeginDate.Month == curMonth && work.EndDate.Year == curYear && work.EndDate.Month == curMonth) {
				return grpCount;
			}
			// Days per group, counting both the begin and end days: 12 days over 4 groups gives 3.
			var koef = ((work.EndDate - work.BeginDate).TotalDays + 1) / grpCount;
			if (work.BeginDate.Year == curYear && work.BeginDate.Month == curMonth) {
				// EndOfMonth is the first day of the next month, an exclusive bound, so no day is added.
				var curEOM = CrsWellsiteReportHelper.EndOfMonth(work.BeginDate);
				return (curEOM - work.BeginDate).TotalDays / koef;
			}
			if (work.EndDate.Year == curYear && work.EndDate.Month == curMonth) {
				var curSOM = CrsWellsiteReportHelper.StartOfMonth(work.EndDate);
				// StartOfMonth is inclusive, so one day is added to count the end day.
				return ((work.EndDate - curSOM).TotalDays + 1) / koef;
			}
			// A month strictly between the begin and end months gets its full day count divided by
			// koef.
			return DateTime.DaysInMonth(curYear, curMonth) / koef;
		}

		/// <summary>
		/// Yearly counterpart of CountGrpInMount. Work from 1 Dec to 31 Jan spans 62 days, so a
		/// grpCount of 2 gives koef 31.
		/// </summary>
		public static double CountGrpInYear(PlanWellInfo.PlanWork work, int grpCount, int curYear) {
			if (work.BeginDate.Year == curYear && work.EndDate.Year == curYear) {
				return grpCount;
			}
			var koef = ((work.EndDate - work.BeginDate).TotalDays + 1) / grpCount;
			if (work.BeginDate.Year == curYear) {
				var eoy = DateUtils.EndOfYear(work.BeginDate);
				return (((eoy - work.BeginDate).TotalDays + 1) / koef);
			}
			if (work.EndDate.Year == curYear) {
				var soy = CrsWellsiteReportHelper.StartOfYear(work.EndDate);
				return (((work.EndDate - soy).TotalDays + 1) / koef);
			}
			// 31 Dec minus 1 Jan gives 364 days, or 365 in a leap year, so one day is added for
			// the whole year.
			var y = new DateTime(curYear, 12, 31) - new DateTime(curYear, 1, 1);
			return ((y.TotalDays + 1) / koef);
		}

		/// <summary>
		/// In-memory test of a plan well against the object ids, keyed by object type. Here Sector
		/// and Division also match on locality, which the query switch above does not do. A well
		/// with no actual locality is tested with Guid.Empty in its place.
		/// </summary>
		internal static bool HasObjectIn(IEnumerable<Guid> objects, Guid objectsType, Api.PlanWellInfo f) {
			if (objectsType == v_company_structure.well_cluster) {
				return objects.Contains(f.SmbClusterId);
			} else if (objectsType == v_company_structure.company) {
				return objects.Contains(f.SmbDzoId);
			} else if (objectsType == v_company_structure.Field || objectsType == v_company_structure.OilField || objectsType == v_company_structure.Sector || objectsType == v_company_structure.Division) {
				return objects.Contains(f.ActualSmbLocalityId ?? Guid.Empty);
			} else {
				return objects.Contains(f.DrillWellId);
			}

		}

		/// <summary>
		/// Returns the owner's abbreviation and a field name joined by a hyphen. When the field
		/// links a locality, the name is the locality's reduced name, or the field's value when
		/// that is missing. Otherwise the name is the field's reduced value. An unknown fieldId
		/// yields just the hyphen. SingleOrDefault throws if a lookup matches more than one row.
		/// </summary>
		internal static string GetFieldName(CrsContext ctx, Guid fieldId) {
			var current = ctx.CRS_ref_field
									.SingleOrDefault(f => f.dbid == fieldId);

			var current_owner = current == null ? null : ctx.REF_company.SingleOrDefault(c => c.dbid == current.uidOwner);
			string fieldName = string.Empty;

			if (current?.uidWSLocality != null)
				fieldName = ctx.REF_locality.SingleOrDefault(t => t.dbid == current.uidWSLocality.Value)?.reducedName ?? current.value;
			else if (current != null)
				fieldName = current.reducedValue;

			return $"{current_owner?.abbrName}-{fieldName}";
		}

		/// <summary>
		/// Loads all SAP cost rows for the date range and then filters them in memory by object
		/// type. In the locality and well-work branches, rows whose matching id is Guid.Empty are
		/// dropped.
		/// </summary>
		internal static IvSapAmmountBySet[] GetContractorCostsByObjects(this CrsContext ctx, IQueryable<Guid> objects, Guid objectsType, IIdentity ident, DateTime? startDate = null, DateTime? endDate = null) {
			var sapCosts = CrsDataHelper.GetIvSapAmmountBySet(ctx, ident, null, startDate, endDate, null, true);
			//фильтруем по дзо
			if (objectsType == v_company_structure.company) {
				// One company id may yield several SAP codes; null codes are removed.
				var sapDzoCodes = objects.AsEnumerable().SelectMany(CrsIntegrationHelper.GetSapBeFromSmbCompany).Where(f => f != null).ToArray();
				sapCosts = sapCosts.Where(f => sapDzoCodes.Contains(f.SapDzoCode)).ToArray();
			}
			//фильтрация по техноблоку
			else if (objectsType == v_company_structure.Field || objectsType == v_company_structure.OilField) {
				var arr = objects.ToArray();
				sapCosts = sapCosts.Where(f => f.SmbLocalityId != Guid.Empty).Where(f => arr.Contains(f.SmbLocalityId)).ToArray();
			}
			//фильтрация по скважинам
			else {
				// The default branch goes through the ACL-filtered well-work query, so it also
				// covers cluster and well types.
				var gtmIds = CrsHelper.CrsToHashSet(ctx.GetWellWorkQuery(ident, objects, objectsType)
					.Select(f => f.dbid));
				sapCosts = sapCosts.Where(f => f.SmbGtmId != Guid.Empty).Where(f => gtmIds.Contains(f.SmbGtmId)).ToArray();
			}
			// Copies each row, putting the result of TryGetSmbCompanyFromSapBe, as a string, into
			// SapDzoCode in place of the SAP code.
			sapCosts = sapCosts.Select(f => new IvSapAmmountBySet {
				SmbGtmId = f.SmbGtmId,
				Ammount = f.Ammount,
				ContractId = f.ContractId,
				Date = f.Date,
				Day = f.Day,
				Month = f.Month,
				SapContractorId = f.SapContractorId,
				SapContractorName = f.SapContractorName,
				SapDn7WellSubType = f.SapDn7WellSubType,
				SapDn7WellType = f.SapDn7WellType,
				SapDzoCode = CrsIntegrationHelper.TryGetSmbCompanyFromSapBe(f.SapDzoCode).ToString(),
				SetName = f.SetName,
				SubSetName = f.SubSetName,
				SmbContractorId = f.SmbContractorId,
				WorkBreakdownStructure = f.WorkBreakdownStructure,
				UidSet = f.UidSet,
				UidSubSet = f.UidSubSet,
				Year = f.Year,
				SmbLocalityId = f.SmbLocalityId,
				IsSubsetMto = f.IsSubsetMto
			}).ToArray();
			return sapCosts;
		}

		/// <summary>
		/// Runs against a separately opened wellsite context. The end date is moved one day later
		/// before the call.
		/// </summary>
		internal static IvSapAmmountBySet[] GetContractorCosts(this CrsContext ctx, Guid[] wells, IIdentity ident, DateTime? startDate = null, DateTime? endDate = null) {
			using (var wellsite = CrsDataHelper.CreateWellsiteContext()) {
				if (endDate != null) {
					endDate = endDate.Value.AddDays(1);
				}
				return CrsDataHelper.GetIvSapAmmountBySet(wellsite, ident, wells, startDate, endDate);
			}
		}

		/// <summary>
		/// Loads all rows for the wells and filters in memory on Year, Month and Day, with both
		/// bounds inclusive. For example, an endDate of 15 Mar 2024 keeps 10 Mar 2024 and any 2023
		/// row, and drops 16 Mar 2024.
		/// </summary>
		internal static IvSapAmmountBySet[] GetContractorCosts(this CrsContext ctx, IIdentity ident, Guid[] wells, DateTime? startDate = null, DateTime? endDate = null) {
			var result = CrsDataHelper.GetIvSapAmmountBySet(ctx, ident, wells);
			if (endDate != null) {
				result = result.Where(f => (f.Year == endDate.Value.Year && ((f.Month == endDate.Value.Month && f.Day <= endDate.Value.Day) || f.Month < endDate.Value.Month) || f.Year < endDate.Value.Year)).ToArray();
			}
			if (startDate != null) {
				result = result.Where(f => (f.Year == startDate.Value.Year && ((f.Month == startDate.Value.Month && f.Day >= startDate.Value.Day) || f.Month > startDate.Value.Month) || f.Year > startDate.Value.Year)).ToArray();
			}
			return result;
		}
	}
}
