/*
 * Fills derived fields on CRS_smb_well records keyed by GtmId from database data: kickoff depth
 * from drilling time-balance rows, contractor names from SAP transactions, and the useRUS and
 * useSVP flags from equipment and drilling actions. Each Init method runs its query once into an
 * in-memory dictionary, lookup or hash set, then assigns values by looping over the wells.
 * DumpEmptyParams scans the records for fields that stay null or zero across all wells.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CodeJam.Collections;
using Crs.Db;
using Crs.Db.Integration;
using Crs.Db.Integration.Smb;
using crs.model.Api;
using LinqToDB;
using LinqToDB.Reflection;

namespace smb2crs
{
	public static partial class Smb2CrsHelper
	{
		private static void InitKickoffDepth(CrsContext ctx, IDictionary<GtmId, CRS_smb_well> gtms)
		{
			var kickoffArr = new[]
			{
				new
				{
					action = ref_rational_action.Бурение_ЗБС,
					detail = Guid.Parse("19BBE453-F338-406A-9FD3-1B5E37E495D2")
				},
				new
				{
					action = Guid.Parse("E0A7AFA0-3C22-46B6-86A7-1403B99CC9D0") /*COMPL_DRILL_CASING_WOBTM_RUNN*/,
					detail = Guid.Parse("F094D924-078C-4387-A4BD-59BC3C727D0A") /*COMPL_DRILL_CASING_RUNN_LIN*/
				}
			};


			// For each well phase, takes the smallest mdStart among rows matching either
			// action/detail pair and rounds it in SQL to two decimals. For example, mdStart values
			// 1234.567 and 1500 give top = 1234.57.
			var depths = ctx.wsr_drill_time_balance
				.Where(f =>
					(kickoffArr[0].action == f.action_specific.uidAction &&
					 kickoffArr[0].detail == f.action_specific.uidDetail) ||
					(kickoffArr[1].action == f.action_specific.uidAction &&
					 kickoffArr[1].detail == f.action_specific.uidDetail))
				.GroupBy(f => f.drill_base_work.drill_activity.drill_stage_fact.drill_stage.stage.complex.uidWellPhase)
				.Select(g =>
					new
					{
						g.Key,
						top = Sql.Round((double?) g.Min(f => f.drill_base_work.mdStart), 2)
					})
				.ToDictionary(f => f.Key);

			foreach (var well in gtms.Values)
			{
				// The dictionary is keyed by uidWellPhase and looked up by uidSmbGtm. A well with
				// no matching row gets null, so stadyKickoffDepth becomes null.
				var depth = depths.GetValueOrDefault(well.uidSmbGtm);
				well.stadyKickoffDepth = depth?.top;
			}
		}

		private static void InitFromSap(CrsContext ctx, IDictionary<GtmId, CRS_smb_well> gtmList)
		{
			// Keeps only joined rows that have a GTM id, a subcategory in SapSubCategories and a
			// contractor. Distinct drops repeated (gtm, subcategory, contractor) triples, and the
			// lookup returns an empty sequence for a missing key.
			var sapData = ctx.CRS_sap_spp
				.Join(ctx.CRS_SapTransaction,
					spp => spp.uidSpp,
					st => st.WorkBreakdownStructure,
					(spp, st) => new {spp, st})
				.Where(f => f.spp.uidSmbGtm != null &&
				            SapSubCategories.Contains(f.st.calculatedSubCategory.Value) &&
				            f.st.ContractorName != null)
				.Select(f => new
				{
					gtmId = f.spp.uidSmbGtm.Value,
					subCatId = f.st.calculatedSubCategory.Value,
					f.st.ContractorName
				})
				.Distinct()
				.ToLookup(f => f.gtmId);

			foreach (var item in gtmList.AsParallel())
			{
				// No ordering is applied before FirstOrDefault, so the first matching contractor
				// is taken. If there is none, the name is null.
				item.Value.vmrCompanyName = sapData[item.Key.WellId]
					.Where(f => f.subCatId == TblSapCalculationSet.ВмрМонтаж)
					.Select(f => f.ContractorName)
					.FirstOrDefault();
				item.Value.explorationCompanyName = sapData[item.Key.WellId]
					.Where(f => f.subCatId == TblSapCalculationSet.ОсвоениеСтоимостьУслугБригадОсвоенияТкрс)
					.Select(f => f.ContractorName)
					.FirstOrDefault();
			}
		}

		private static void DumpEmptyParams(IEnumerable<CRS_smb_well> gtmList)
		{
			var fields = TypeAccessor.GetAccessor<CRS_smb_well>().Members
				// заполняется вручную
				.Where(f => !ManualInputMembers.ContainsKey(f.Name))
				.ToArray();

			// If gtmList is empty, All is true for every member, so every field counts as empty.
			var emptyCols = fields
				.Where(m => gtmList.All(f => m.GetValue(f) == null))
				.ToArray();

			var toIgnore = emptyCols
				.Select(f => f.Name)
				.ToHashSet();


			fields.Where(f => !toIgnore.Contains(f.Name))
				// строки и даты пропускаем
				.Where(f => f.Type != typeof(String))
				.Where(f => f.Type != typeof(DateTime))
				.Where(f => f.Type != typeof(DateTime?))
				.Where(f => f.Type != typeof(Guid))
				.Where(f => f.Type != typeof(Guid?))
				// не имеющие значения нули пропускаем
				.Where(m => gtmList.All(f => 0.0.Equals(Convert.ToDouble(m.GetValue(f)))))
				.ToArray();
		}

		private static void InitRusAndSvp(CrsContext ctx, IDictionary<GtmId, CRS_smb_well> gtmList)
		{
			var wellsWithRus = ctx.wsr_bha_component
				.Where(f =>
					f.equipment_work.equipment.uidClass == REF_equipment_class.РОТОРНАЯ_УПРАВЛЯЕМАЯ_СИСТЕМА)
				.Select(f => f.equipment_work.uidWellPhase)
				.ToHashSet();

			var wellWithSvp = ctx.wsr_drill_time_balance
				.Where(f => f.action_specific.dbid == REF_action_specific.МЕХ_БУРЕНИЕ_СВП)
				.Select(f => f.drill_base_work.drill_activity.drill_stage_fact.drill_stage.stage.complex
					.uidWellPhase)
				.ToHashSet();

			foreach (var well in gtmList.AsParallel())
			{
				well.Value.useRUS = wellsWithRus.Contains(well.Value.uidSmbGtm);
				well.Value.useSVP = wellWithSvp.Contains(well.Value.uidSmbGtm);
			}
		}
	}
}
