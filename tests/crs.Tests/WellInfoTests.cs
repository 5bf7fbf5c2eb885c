/*
 * Tests how wells are read from the database into WellInfo objects. It covers the actual dates,
 * depth, type and SAP cost of a well, and the monthly split of drilling, exploration, footage and
 * lost time. It also checks that a user tied to a company sees only that company's wells and
 * plans, and that plan wells come from the approved plan with their works, footage and costs. Each
 * database test inserts linked rows keyed by fresh Guids and deletes them in a finally block. The
 * last test checks the effective-footage rule on items built in memory.
 */
using System;
using System.Linq;
using System.Security.Principal;
using crs.Api;
using crs.DrillPlan;
using crs.Helpers;
using Crs.Db;
using Crs.Db.Integration.Smb;
using LinqToDB;
using Xunit;

namespace crs.Tests
{
	[Collection("db")]
	public class WellInfoTests
	{
		/// <summary>
		/// Has no udp profile, so it stands for a user with no company.
		/// </summary>
		static readonly IIdentity Tester = new GenericIdentity("tester");

		[Fact]
		public void WellInfoOfAWellWorkHasItsDatesMonthsNpvAndCosts()
		{
			// gtm ties the well, its penetrations and its SAP SPP together. complex and stage form
			// the chain that links the lost-time incident back to the same gtm.
			Guid gtm = Guid.NewGuid(), complex = Guid.NewGuid(), stage = Guid.NewGuid(), reason = Guid.NewGuid(), line = Guid.NewGuid();
			using (var ctx = CrsDataHelper.CreateWellsiteContext())
			{
				// Stored as DrillTypeEnum.Zbs and expected to read back equal to
				// DrillTypeEnum.ЗБС.
				ctx.Insert(new CRS_smb_well
				{
					uidSmbGtm = gtm, wellName = "101", drillType = (int) DrillTypeEnum.Zbs, measuredDepthActual = 2850,
					drillBeginActual = new DateTime(2024, 1, 20), drillEndActual = new DateTime(2024, 2, 10),
					explorationBeginActual = new DateTime(2024, 2, 10), explorationEndActual = new DateTime(2024, 2, 20),
				});
				ctx.Insert(new CRS_smb_well_penetration { uidBaseWork = Guid.NewGuid(), uidSmbGtm = gtm, year = 2024, month = 1, day = 25, penetration = 500 });
				ctx.Insert(new CRS_smb_well_penetration { uidBaseWork = Guid.NewGuid(), uidSmbGtm = gtm, year = 2024, month = 2, day = 5, penetration = 300 });
				// Re-drilling after the accident: footage, but not effective.
				ctx.Insert(new CRS_smb_well_penetration { uidBaseWork = Guid.NewGuid(), uidSmbGtm = gtm, year = 2024, month = 2, day = 6, penetration = 50, drillReason = reason });
				// The root reason row; reason is its child, so the root map built later resolves
				// reason to Аварии.
				ctx.Insert(new REF_losttime_reason { dbid = ref_losttime_reason.Аварии, value = "Аварии" });
				ctx.Insert(new REF_losttime_reason { dbid = reason, value = "Прихват", uidParent = ref_losttime_reason.Аварии });
				ctx.GetTable<wsr_complex>().Insert(() => new wsr_complex { dbid = complex, uidWellPhase = gtm });
				ctx.GetTable<wsr_stage>().Insert(() => new wsr_stage { dbid = stage, uidComplex = complex });
				// 24 h of lost time across the month boundary: 12 h in January, 12 h in February.
				ctx.Insert(new wsr_losttime_incident
				{
					dbid = Guid.NewGuid(), uidStage = stage, uidReason = reason, uidCauserCompanyLine = line,
					timeBegin = new DateTime(2024, 1, 31, 12, 0, 0), timeEnd = new DateTime(2024, 2, 1, 12, 0, 0),
				});
				// The SPP code links gtm to SAP transactions through WorkBreakdownStructure; one
				// Бурение transaction of 1500 is expected as DrillingCost.
				ctx.Insert(new CRS_sap_spp { dbid = Guid.NewGuid(), uidSmbGtm = gtm, uidSpp = "SPP-WI-1" });
				ctx.Insert(new TblSapTransaction
				{
					dbid = Guid.NewGuid(), WorkBreakdownStructure = "SPP-WI-1", calculatedCategory = TblSapCalculationSet.Бурение,
					Ammount = 1500, TransactionDate = new DateTime(2024, 2, 15),
				});
			}
			try
			{
				WellInfo well;
				// The predicate restricts the query to this test's well, so Single holds even when
				// the database holds other wells.
				using (var ctx = CrsDataHelper.CreateWellsiteContext())
					well = CrsDataHelper.GetWellInfos(ctx, Tester, false, true, new System.Linq.Expressions.Expression<Func<CRS_smb_well, bool>>[] { f => f.uidSmbGtm == gtm }, null, true).Single();

				Assert.Equal(new DateTime(2024, 2, 10), well.DrillEnd);
				Assert.Equal(2850, well.MeasuredDepth);
				Assert.Equal(DrillTypeEnum.ЗБС, well.DrillType);
				Assert.Equal(1500, well.DrillingCost);

				var jan = well.MonthData(new DateTime(2024, 1, 1), new DateTime(2024, 2, 1));
				Assert.All(jan, f => Assert.Equal(1, f.Month));
				// 20 Jan - 1 Feb is 12 days of drilling, 12 h of them lost.
				Assert.Equal(11.5 * 86400, jan.Where(f => f.WellOperationCategoryId == (int) WellOperationCategoryEnum.ПР).Sum(f => f.DrillingDuration));
				// Only the January half of the 24 h incident, 31 Jan 12:00 to midnight, counts in
				// January.
				Assert.Equal(12 * 3600, jan.Where(f => f.WellOperationCategoryId == (int) WellOperationCategoryEnum.НПВ).Sum(f => f.Duration));
				// Only the 25 Jan penetration of 500 falls in January.
				Assert.Equal(500, jan.Sum(f => f.GetEffectivePenetration()));

				var feb = well.MonthData(new DateTime(2024, 2, 1), new DateTime(2024, 3, 1));
				// February holds 300 m plus the 50 m re-drilled with a reason: 350 in total, of
				// which 300 is effective.
				Assert.Equal(300, feb.Sum(f => f.GetEffectivePenetration()));
				Assert.Equal(350, feb.Sum(f => f.TotalPenetration));
				// Drilling from 1 Feb to 10 Feb is 9 days. This sum covers all categories, so the
				// 12 h lost in February stays inside it, unlike the January figure filtered to ПР.
				// Exploration from 10 Feb to 20 Feb is 10 days.
				Assert.Equal(9 * 86400, feb.Sum(f => f.DrillingDuration));
				Assert.Equal(10 * 86400, feb.Sum(f => f.ExplorationDuration));

				// The single incident comes back as two items, one per month, each 12 h and each
				// carrying the causer line.
				var npv = well.GetNpvItems();
				Assert.Equal(new[] { 1, 2 }, npv.Select(f => f.Month));
				Assert.All(npv, f => Assert.Equal(12 * 3600, f.Duration));
				Assert.All(npv, f => Assert.Equal(line, f.CauserCompanyLineId));
				using (var ctx = CrsDataHelper.CreateWellsiteContext())
				{
					// Maps each reason id to its top ancestor, here reason to Аварии.
					var rltr2Root = CrsDataHelper.CreateLostTimeReason2RootReasonMap(ctx.REF_losttime_reason.ToArray());
					Assert.Equal(ref_losttime_reason.Аварии, rltr2Root[npv[0].LostTimeReasonId]);
				}
				// A period boundary cuts an item: 1 Feb 06:00 leaves 6 h of the February part.
				Assert.Equal(6 * 3600, well.GetNpvItems(new DateTime(2024, 2, 1, 6, 0, 0), new DateTime(2024, 3, 1)).Single().Duration);
			}
			finally
			{
				using (var ctx = CrsDataHelper.CreateWellsiteContext())
				{
					ctx.CRS_smb_well.Where(f => f.uidSmbGtm == gtm).Delete();
					ctx.CRS_smb_well_penetration.Where(f => f.uidSmbGtm == gtm).Delete();
					// The Аварии row was inserted by this test too, so it is removed along with
					// its child.
					ctx.REF_losttime_reason.Where(f => f.dbid == reason || f.dbid == ref_losttime_reason.Аварии).Delete();
					ctx.wsr_losttime_incident.Where(f => f.uidStage == stage).Delete();
					ctx.GetTable<wsr_stage>().Where(f => f.dbid == stage).Delete();
					ctx.GetTable<wsr_complex>().Where(f => f.dbid == complex).Delete();
					ctx.CRS_sap_spp.Where(f => f.uidSmbGtm == gtm).Delete();
					ctx.CRS_SapTransaction.Where(f => f.WorkBreakdownStructure == "SPP-WI-1").Delete();
				}
			}
		}

		[Fact]
		public void UserOfACompanySeesOnlyWellsAndPlansOfItsCompany()
		{
			// Two companies, each with its own operator, well work, smb well, plan and plan well,
			// so visibility can be checked both ways.
			Guid own = Guid.NewGuid(), other = Guid.NewGuid(), ownOp = Guid.NewGuid(), otherOp = Guid.NewGuid();
			Guid ownGtm = Guid.NewGuid(), otherGtm = Guid.NewGuid(), ownPlan = Guid.NewGuid(), otherPlan = Guid.NewGuid();
			var user = new GenericIdentity("wellinfo-do-user");
			using (var ctx = CrsDataHelper.CreateWellsiteContext())
			{
				ctx.Insert(new REF_operator { dbid = ownOp, uidCompany = own });
				ctx.Insert(new REF_operator { dbid = otherOp, uidCompany = other });
				foreach (var w in new[] { Tuple.Create(ownGtm, ownOp, ownPlan, own), Tuple.Create(otherGtm, otherOp, otherPlan, other) })
				{
					ctx.Insert(new wsr_well_work { dbid = w.Item1, uidWell = Guid.NewGuid(), uidOperator = w.Item2 });
					ctx.Insert(new CRS_smb_well { uidSmbGtm = w.Item1, uidSmbCompany = w.Item4 });
					ctx.Insert(new CRS_drill_plan { dbid = w.Item3, planYear = 2024, uidDzo = w.Item4 });
					ctx.Insert(new CRS_drill_plan_well { dbid = Guid.NewGuid(), uidPlan = w.Item3, uidSmbGtm = w.Item1 });
				}
			}
			// The profile is stored in the udpsys database and ties this user name to the company
			// own.
			using (var udp = CrsDataHelper.CreateUdpsysContext())
				udp.Insert(new udp_Profiles { userName = user.Name, uidCompany = own });
			try
			{
				using (var ctx = CrsDataHelper.CreateWellsiteContext())
				{
					var ids = new[] { ownGtm, otherGtm };
					// Filtering to this test's two ids keeps rows already in the database from
					// affecting the result.
					Assert.Equal(new[] { ownGtm }, CrsDataHelper.GetWellInfos(ctx, user).Select(f => f.SmbGtmId).Where(ids.Contains));
					Assert.Equal(new[] { ownGtm }, CrsDataHelper.GetPlannedWellInfos(ctx, user).Select(f => f.SmbGtmId).Where(ids.Contains));
					// A user without a company sees both.
					Assert.Equal(2, CrsDataHelper.GetWellInfos(ctx, Tester).Count(f => ids.Contains(f.SmbGtmId)));
				}
			}
			finally
			{
				using (var udp = CrsDataHelper.CreateUdpsysContext())
					udp.udp_Profiles.Where(f => f.userName == user.Name).Delete();
				using (var ctx = CrsDataHelper.CreateWellsiteContext())
				{
					ctx.CRS_drill_plan_well.Where(f => f.uidPlan == ownPlan || f.uidPlan == otherPlan).Delete();
					ctx.CRS_drill_plan.Where(f => f.dbid == ownPlan || f.dbid == otherPlan).Delete();
					ctx.CRS_smb_well.Where(f => f.uidSmbGtm == ownGtm || f.uidSmbGtm == otherGtm).Delete();
					ctx.wsr_well_work.Where(f => f.dbid == ownGtm || f.dbid == otherGtm).Delete();
					ctx.REF_operator.Where(f => f.dbid == ownOp || f.dbid == otherOp).Delete();
				}
			}
		}

		[Fact]
		public void PlanWellInfoOfAnApprovedPlanHasItsWorksAndMonthlyFootage()
		{
			// draft is a plan of the same year and company in status Sok; its plan well must not
			// be returned.
			Guid dzo = Guid.NewGuid(), plan = Guid.NewGuid(), draft = Guid.NewGuid(), well = Guid.NewGuid(), gtm = Guid.NewGuid();
			var drilling = Guid.NewGuid();
			using (var ctx = CrsDataHelper.CreateWellsiteContext())
			{
				// The query below asks for DrillPlanType.Основной and DrillPlanStatus.Утвержден
				// and must find this plan.
				ctx.Insert(new CRS_drill_plan { dbid = plan, planYear = 2024, uidDzo = dzo, planType = (int) DrillPlanType.BusinessPlan, planStatus = (int) DrillPlanStatus.Approved });
				ctx.Insert(new CRS_drill_plan { dbid = draft, planYear = 2024, uidDzo = dzo, planType = (int) DrillPlanType.BusinessPlan, planStatus = (int) DrillPlanStatus.Sok });
				// 30 days of drilling, 10 in March and 20 in April: 3000 m split 1000 / 2000.
				ctx.Insert(new CRS_drill_plan_well
				{
					dbid = well, uidPlan = plan, uidSmbGtm = gtm, wellName = "P-1", depth = 3000,
					drillBegin = new DateTime(2024, 3, 22), drillEnd = new DateTime(2024, 4, 21),
				});
				ctx.Insert(new CRS_drill_plan_well { dbid = Guid.NewGuid(), uidPlan = draft, uidSmbGtm = Guid.NewGuid() });
				ctx.Insert(new CRS_drill_plan_work { dbid = Guid.NewGuid(), uidPlanWell = well, uidWork = drilling, workName = "Бурение", beginDate = new DateTime(2024, 3, 22), endDate = new DateTime(2024, 4, 21) });
				// Starts on 20 Mar, before drilling, and is expected first in Works with its
				// movement of 40.
				ctx.Insert(new CRS_drill_plan_work { dbid = Guid.NewGuid(), uidPlanWell = well, workName = "Передвижка", beginDate = new DateTime(2024, 3, 20), endDate = new DateTime(2024, 3, 22), movement = 40 });
				// A cost in the Вмр set, expected as VmrCost once AssignPlanCosts has run.
				ctx.Insert(new CRS_drill_plan_well_cost { dbid = Guid.NewGuid(), uidPlanWell = well, uidSet = TblSapCalculationSet.Вмр, cost = 700 });
			}
			try
			{
				using (var ctx = CrsDataHelper.CreateWellsiteContext())
				{
					var wells = CrsDataHelper.GetPlannedWellInfos(ctx, Tester, 2024, 2024, dzo, DrillPlanType.Основной, DrillPlanStatus.Утвержден)
						.AssignPlanCosts(ctx).ToArray();
					var w = Assert.Single(wells);
					Assert.Equal(gtm, w.SmbGtmId);
					Assert.Equal(dzo, w.SmbDzoId);
					Assert.Equal(new[] { "Передвижка", "Бурение" }, w.Works.Select(f => f.WorkName));
					Assert.Equal(40, w.Works[0].Movement);
					Assert.Equal(drilling, w.Works[1].RefWorkId);
					// The footage is split between months in proportion to the drilling days, so
					// it is compared to 6 decimal places: 3000 × 10 / 30 = 1000 for March.
					Assert.Equal(1000, w.MonthData(new DateTime(2024, 3, 1), new DateTime(2024, 4, 1)).Sum(f => f.GetEffectivePenetration()), 6);
					Assert.Equal(2000, w.MonthData(new DateTime(2024, 4, 1), new DateTime(2024, 5, 1)).Sum(f => f.GetEffectivePenetration()), 6);
					Assert.Equal(700, w.VmrCost);
				}
			}
			finally
			{
				using (var ctx = CrsDataHelper.CreateWellsiteContext())
				{
					ctx.CRS_drill_plan_well_cost.Where(f => f.uidPlanWell == well).Delete();
					ctx.CRS_drill_plan_work.Where(f => f.uidPlanWell == well).Delete();
					ctx.CRS_drill_plan_well.Where(f => f.uidPlan == plan || f.uidPlan == draft).Delete();
					ctx.CRS_drill_plan.Where(f => f.dbid == plan || f.dbid == draft).Delete();
				}
			}
		}

		[Fact]
		public void FootageDrilledInLostTimeIsNotEffective()
		{
			// The same item shape is given two categories: footage under ПР counts in full, while
			// footage under НПВ counts as zero.
			var productive = new WellInfo.MonthStatItem { WellOperationCategoryId = (int) WellOperationCategoryEnum.ПР, Penetration = 120 };
			var lost = new WellInfo.MonthStatItem { WellOperationCategoryId = (int) WellOperationCategoryEnum.НПВ, Penetration = 30 };
			Assert.Equal(120, WellInfoCalculator.GetEffectivePenetration(productive));
			Assert.Equal(0, WellInfoCalculator.GetEffectivePenetration(lost));
			Assert.False(WellInfoCalculator.IsEffectivePenetration(lost));
		}
	}
}
