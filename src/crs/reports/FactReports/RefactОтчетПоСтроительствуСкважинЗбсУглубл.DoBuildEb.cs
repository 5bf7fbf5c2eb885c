/*
 * Fills one block of the worksheet with drilling figures for the wells in hd. The block holds, for
 * each region, a header row, one row per drilling company working there and a region total,
 * followed by a grand total and one summary row per drilling company. DoBuildEb first groups the
 * wells and asks CopyExcelRows to replicate template rows so the sheet has room for every group.
 * It then fills an object[,] map and writes it with a single SetExcelFormulaValues call. Data
 * cells hold numbers computed in C#, while sums, differences and percentages stay as Excel
 * formulas; total rows find their source rows through row-number templates collected while the map
 * is filled.
 */
using Crs.Db;
using crs.Api;
using crs.Helpers;
using crs.model.Reports;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace crs.reports.FactReports
{
	internal sealed partial class RefactОтчетПоСтроительствуСкважинЗбсУглубл : CrsExcelReportBuilderBase
	{
		/// <summary>
		/// Each tuple pairs a TypeOfWellInfo, checked here against BP and FACT to choose the plan
		/// or fact half of a column group, with the WellInfo data. The dates form a half-open
		/// range: startDateInclusive is included and finalDateExclusive is not.
		/// </summary>
		private int DoBuildEb(dynamic worksheet, Tuple<TypeOfWellInfo, WellInfo>[] hd, int firstRow, DateTime startDateInclusive, DateTime finalDateExclusive)
		{
			// Index of the map row being filled. It stays 0 when hd is empty, and the return
			// statement relies on that to tell the two cases apart.
			int rowNumk = 0;
			// With no wells, nothing is copied or written and the method falls through to the
			// firstRow + 13 return.
			if (hd.Any())
			{
				// Groups by drilling company and SmbLocalityId together, so a company working in
				// two regions forms two groups and gets one row under each region. The anonymous
				// member named LocalityName actually holds DrillCompanyName, and that is what the
				// district rows print.
				var districts = hd.GroupBy(f => new { LocalityName = f.Item2.DrillCompanyName, RegionId = f.Item2.SmbLocalityId }).ToArray();

				// Maps each SmbLocalityId to the LocalityName of one of its wells, used only for
				// the region header text. Deduplicating by RegionId first keeps ToDictionary from
				// throwing on repeated keys.
				var regions = hd.Select(f => new { RegionId = f.Item2.SmbLocalityId, f.Item2.LocalityName }).Distinct(f => f.RegionId).ToDictionary(f => f.RegionId);

				// Nests the district groups under their region. Every region group holds at least
				// one district, since each group is built from wells in hd.
				var dictGroupByRegion =
					districts.GroupBy(f => f.Key.RegionId).ToArray();

				// One entry per drilling company, with a null name replaced by the placeholder
				// text so it can serve as a dictionary key. Each entry's rows list collects row
				// templates for that company's district rows and is filled during the region loop.
				var dincDdr = hd.GroupBy(f => f.Item2.DrillCompanyName)
					.Select(f => new { DrillCompanyName = f.Key ?? "(нет информации)", rows = new List<string>() })
					.ToDictionary(f => f.DrillCompanyName);
				var dincDdrAllRows = new List<string>();

				// The range from firstRow to firstRow + 2 matches one region's smallest layout: a
				// header, a single district row and a total row. It is copied Length - 1 more
				// times, and not at all when there is only one region.
				if (dictGroupByRegion.Length > 1)
				{
					this.CopyExcelRows(worksheet, firstRow + 0, firstRow + 2, dictGroupByRegion.Length - 1);
				}

				// Rows: two per region (header and total), one per district, two for the spacer
				// and grand total, and one per company. Example: regions with 3 and 1 districts
				// and 2 companies give 4 + 4 + 2 + 2 = 12 rows, which is exactly where rowNumk
				// ends. There are 73 columns: A plus six groups of 12.
				var map = new object[dictGroupByRegion.Length * 2 + districts.Length + 2 + dincDdr.Count, 73];
				// Collects a "{0}<row>" template for each region total row; the grand total row
				// later formats each template with a column letter.
				var GroupsAllRows = new List<string>();
				foreach (var regionGroup in dictGroupByRegion)
				{

					// The region header row carries only the name in column A. Like every map row,
					// it lands on sheet row firstRow + rowNumk.
					map[rowNumk, 0] = regions[regionGroup.Key].LocalityName;
					rowNumk++;
					// First district row of this region, kept as the upper bound of the region
					// total's SUM ranges.
					int rowRegion = rowNumk;

					// Replicates the single district row of the copied block so that the region
					// gets one row per district group.
					if (regionGroup.Count() > 1)
					{
						this.CopyExcelRows(worksheet, rowNumk + firstRow, rowNumk + firstRow, regionGroup.Count() - 1);
					}

					var districtsRegionGroup = regionGroup.ToArray();
					foreach (var districtGroup in districtsRegionGroup)
					{
						map[rowNumk, 0] = districtGroup.Key.LocalityName ?? "(нет информации)";
						// The doubled braces survive String.Format as a literal {0}, so for sheet
						// row 17 the stored template is "{0}17", later turned into "B17", "C17"
						// and so on. The lookup uses the same placeholder as dincDdr, so a null
						// company name still finds its entry.
						dincDdr[districtGroup.Key.LocalityName ?? "(нет информации)"].rows.Add(String.Format("{{0}}{0}", firstRow + rowNumk));


						// Splits the district's wells into four disjoint sets: non-gas Наркновение
						// wells without Dn7Code 8, non-gas ПредварительноебурениеНаркновения
						// wells, non-gas Наркновение wells with Dn7Code 8, and gas wells. A
						// non-gas well of any other Dn7WellType falls into none of the sets and is
						// counted in no column.
						var dbpNd = districtGroup.Where(f => !f.Item2.IsGasWell).Where(f => f.Item2.Dn7WellType == Dn7WellTypeEnum.Наркновение).Where(f => !f.Item2.Dn7Code.HasValue || f.Item2.Dn7Code.Value != 8).ToArray();
						var dbpPage = districtGroup.Where(f => !f.Item2.IsGasWell).Where(f => f.Item2.Dn7WellType == Dn7WellTypeEnum.ПредварительноебурениеНаркновения).ToArray();
						var dbpBad = districtGroup.Where(f => !f.Item2.IsGasWell && f.Item2.Dn7WellType == Dn7WellTypeEnum.Наркновение && f.Item2.Dn7Code.HasValue && f.Item2.Dn7Code.Value == 8).ToArray();
						var dbpGas = districtGroup.Where(f => f.Item2.IsGasWell).ToArray();



						#region ДБП by reg2

						// Column group 0 (map columns 1 to 12, sheet B to M) holds penetration
						// over the report period: GetEffectivePenetration summed over the
						// MonthData entries each well returns for the range. Every group of 12
						// follows the same pattern: four plan values, their sum, four fact values,
						// their sum, fact minus plan, and fact as a percentage of plan.
						map[rowNumk, 1] = dbpNd.Where(f => f.Item1 == TypeOfWellInfo.BP).SelectMany(f => f.Item2.MonthData(startDateInclusive, finalDateExclusive)).Sum(f => f.GetEffectivePenetration());
						map[rowNumk, 2] = dbpPage.Where(f => f.Item1 == TypeOfWellInfo.BP).SelectMany(f => f.Item2.MonthData(startDateInclusive, finalDateExclusive)).Sum(f => f.GetEffectivePenetration());
						map[rowNumk, 3] = dbpBad.Where(f => f.Item1 == TypeOfWellInfo.BP).SelectMany(f => f.Item2.MonthData(startDateInclusive, finalDateExclusive)).Sum(f => f.GetEffectivePenetration());
						map[rowNumk, 4] = dbpGas.Where(f => f.Item1 == TypeOfWellInfo.BP).SelectMany(f => f.Item2.MonthData(startDateInclusive, finalDateExclusive)).Sum(f => f.GetEffectivePenetration());
						// Formulas build their references from ROW() through INDIRECT, so the same
						// text stays correct on whatever sheet row the map line lands, copied rows
						// included.
						map[rowNumk, 5] = "=SUM(INDIRECT(\"B\"&ROW()):INDIRECT(\"E\"&ROW()))";
						map[rowNumk, 6] = dbpNd.Where(f => f.Item1 == TypeOfWellInfo.FACT).SelectMany(f => f.Item2.MonthData(startDateInclusive, finalDateExclusive)).Sum(f => f.GetEffectivePenetration());
						map[rowNumk, 7] = dbpPage.Where(f => f.Item1 == TypeOfWellInfo.FACT).SelectMany(f => f.Item2.MonthData(startDateInclusive, finalDateExclusive)).Sum(f => f.GetEffectivePenetration());
						map[rowNumk, 8] = dbpBad.Where(f => f.Item1 == TypeOfWellInfo.FACT).SelectMany(f => f.Item2.MonthData(startDateInclusive, finalDateExclusive)).Sum(f => f.GetEffectivePenetration());
						map[rowNumk, 9] = dbpGas.Where(f => f.Item1 == TypeOfWellInfo.FACT).SelectMany(f => f.Item2.MonthData(startDateInclusive, finalDateExclusive)).Sum(f => f.GetEffectivePenetration());
						map[rowNumk, 10] = "=SUM(INDIRECT(\"G\"&ROW()):INDIRECT(\"J\"&ROW()))";
						map[rowNumk, 11] = "=INDIRECT(\"K\"&ROW())-INDIRECT(\"F\"&ROW())";
						// Percentage of plan achieved, giving 0 instead of a division error when
						// the plan is zero. For example, a plan of 200 and a fact of 150 give 75.
						map[rowNumk, 12] = "=IF(INDIRECT(\"F\"&ROW()) <> 0, INDIRECT(\"K\"&ROW())/INDIRECT(\"F\"&ROW())*100, 0)";



						// Column group 1 (N to Y) repeats the same sums from
						// CrsWellsiteReportHelper.StartOfYear(startDateInclusive) to
						// finalDateExclusive, giving a year-to-date figure.
						map[rowNumk, 13] = dbpNd.Where(f => f.Item1 == TypeOfWellInfo.BP).SelectMany(f => f.Item2.MonthData(CrsWellsiteReportHelper.StartOfYear(startDateInclusive), finalDateExclusive)).Sum(f => f.GetEffectivePenetration());
						map[rowNumk, 14] = dbpPage.Where(f => f.Item1 == TypeOfWellInfo.BP).SelectMany(f => f.Item2.MonthData(CrsWellsiteReportHelper.StartOfYear(startDateInclusive), finalDateExclusive)).Sum(f => f.GetEffectivePenetration());
						map[rowNumk, 15] = dbpBad.Where(f => f.Item1 == TypeOfWellInfo.BP).SelectMany(f => f.Item2.MonthData(CrsWellsiteReportHelper.StartOfYear(startDateInclusive), finalDateExclusive)).Sum(f => f.GetEffectivePenetration());
						map[rowNumk, 16] = dbpGas.Where(f => f.Item1 == TypeOfWellInfo.BP).SelectMany(f => f.Item2.MonthData(CrsWellsiteReportHelper.StartOfYear(startDateInclusive), finalDateExclusive)).Sum(f => f.GetEffectivePenetration());
						map[rowNumk, 17] = "=SUM(INDIRECT(\"N\"&ROW()):INDIRECT(\"Q\"&ROW()))";
						map[rowNumk, 18] = dbpNd.Where(f => f.Item1 == TypeOfWellInfo.FACT).SelectMany(f => f.Item2.MonthData(CrsWellsiteReportHelper.StartOfYear(startDateInclusive), finalDateExclusive)).Sum(f => f.GetEffectivePenetration());
						map[rowNumk, 19] = dbpPage.Where(f => f.Item1 == TypeOfWellInfo.FACT).SelectMany(f => f.Item2.MonthData(CrsWellsiteReportHelper.StartOfYear(startDateInclusive), finalDateExclusive)).Sum(f => f.GetEffectivePenetration());
						map[rowNumk, 20] = dbpBad.Where(f => f.Item1 == TypeOfWellInfo.FACT).SelectMany(f => f.Item2.MonthData(CrsWellsiteReportHelper.StartOfYear(startDateInclusive), finalDateExclusive)).Sum(f => f.GetEffectivePenetration());
						map[rowNumk, 21] = dbpGas.Where(f => f.Item1 == TypeOfWellInfo.FACT).SelectMany(f => f.Item2.MonthData(CrsWellsiteReportHelper.StartOfYear(startDateInclusive), finalDateExclusive)).Sum(f => f.GetEffectivePenetration());
						map[rowNumk, 22] = "=SUM(INDIRECT(\"S\"&ROW()):INDIRECT(\"V\"&ROW()))";
						map[rowNumk, 23] = "=INDIRECT(\"W\"&ROW())-INDIRECT(\"R\"&ROW())";
						map[rowNumk, 24] = "=IF(INDIRECT(\"R\"&ROW()) <> 0, INDIRECT(\"W\"&ROW())/INDIRECT(\"R\"&ROW())*100, 0)";
						#endregion



						#region Бурение с учетом переходящего fact
						// Column group 2 (Z to AK) counts wells whose DrillEnd falls in the report
						// period. Wells with no DrillEnd are never counted.
						map[rowNumk, 25] = dbpNd.Count(f => f.Item1 == TypeOfWellInfo.BP && f.Item2.DrillEnd.HasValue && f.Item2.DrillEnd.Value < finalDateExclusive && f.Item2.DrillEnd.Value >= startDateInclusive);
						map[rowNumk, 26] = dbpPage.Count(f => f.Item1 == TypeOfWellInfo.BP && f.Item2.DrillEnd.HasValue && f.Item2.DrillEnd.Value < finalDateExclusive && f.Item2.DrillEnd.Value >= startDateInclusive);
						map[rowNumk, 27] = dbpBad.Count(f => f.Item1 == TypeOfWellInfo.BP && f.Item2.DrillEnd.HasValue && f.Item2.DrillEnd.Value < finalDateExclusive && f.Item2.DrillEnd.Value >= startDateInclusive);
						map[rowNumk, 28] = dbpGas.Count(f => f.Item1 == TypeOfWellInfo.BP && f.Item2.DrillEnd.HasValue && f.Item2.DrillEnd.Value < finalDateExclusive && f.Item2.DrillEnd.Value >= startDateInclusive);
						map[rowNumk, 29] = "=SUM(INDIRECT(\"Z\"&ROW()):INDIRECT(\"AC\"&ROW()))";
						map[rowNumk, 30] = dbpNd.Count(f => f.Item1 == TypeOfWellInfo.FACT && f.Item2.DrillEnd.HasValue && f.Item2.DrillEnd.Value < finalDateExclusive && f.Item2.DrillEnd.Value >= startDateInclusive);
						map[rowNumk, 31] = dbpPage.Count(f => f.Item1 == TypeOfWellInfo.FACT && f.Item2.DrillEnd.HasValue && f.Item2.DrillEnd.Value < finalDateExclusive && f.Item2.DrillEnd.Value >= startDateInclusive);
						map[rowNumk, 32] = dbpBad.Count(f => f.Item1 == TypeOfWellInfo.FACT && f.Item2.DrillEnd.HasValue && f.Item2.DrillEnd.Value < finalDateExclusive && f.Item2.DrillEnd.Value >= startDateInclusive);
						map[rowNumk, 33] = dbpGas.Count(f => f.Item1 == TypeOfWellInfo.FACT && f.Item2.DrillEnd.HasValue && f.Item2.DrillEnd.Value < finalDateExclusive && f.Item2.DrillEnd.Value >= startDateInclusive);
						map[rowNumk, 34] = "=SUM(INDIRECT(\"AE\"&ROW()):INDIRECT(\"AH\"&ROW()))";
						map[rowNumk, 35] = "=INDIRECT(\"AI\"&ROW())-INDIRECT(\"AD\"&ROW())";
						map[rowNumk, 36] = "=IF(INDIRECT(\"AD\"&ROW()) <> 0, INDIRECT(\"AI\"&ROW())/INDIRECT(\"AD\"&ROW())*100, 0)";

						// Column group 3 (AL to AW) counts a DrillEnd that lies in the calendar
						// year of startDateInclusive and before finalDateExclusive, so dates
						// earlier in the year than the period still count.
						map[rowNumk, 37] = dbpNd.Count(f => f.Item1 == TypeOfWellInfo.BP && f.Item2.DrillEnd.HasValue && f.Item2.DrillEnd.Value.Year == startDateInclusive.Year && f.Item2.DrillEnd.Value < finalDateExclusive);
						map[rowNumk, 38] = dbpPage.Count(f => f.Item1 == TypeOfWellInfo.BP && f.Item2.DrillEnd.HasValue && f.Item2.DrillEnd.Value.Year == startDateInclusive.Year && f.Item2.DrillEnd.Value < finalDateExclusive);
						map[rowNumk, 39] = dbpBad.Count(f => f.Item1 == TypeOfWellInfo.BP && f.Item2.DrillEnd.HasValue && f.Item2.DrillEnd.Value.Year == startDateInclusive.Year && f.Item2.DrillEnd.Value < finalDateExclusive);
						map[rowNumk, 40] = dbpGas.Count(f => f.Item1 == TypeOfWellInfo.BP && f.Item2.DrillEnd.HasValue && f.Item2.DrillEnd.Value.Year == startDateInclusive.Year && f.Item2.DrillEnd.Value < finalDateExclusive);
						map[rowNumk, 41] = "=SUM(INDIRECT(\"AL\"&ROW()):INDIRECT(\"AO\"&ROW()))";
						map[rowNumk, 42] = dbpNd.Count(f => f.Item1 == TypeOfWellInfo.FACT && f.Item2.DrillEnd.HasValue && f.Item2.DrillEnd.Value.Year == startDateInclusive.Year && f.Item2.DrillEnd.Value < finalDateExclusive);
						map[rowNumk, 43] = dbpPage.Count(f => f.Item1 == TypeOfWellInfo.FACT && f.Item2.DrillEnd.HasValue && f.Item2.DrillEnd.Value.Year == startDateInclusive.Year && f.Item2.DrillEnd.Value < finalDateExclusive);
						map[rowNumk, 44] = dbpBad.Count(f => f.Item1 == TypeOfWellInfo.FACT && f.Item2.DrillEnd.HasValue && f.Item2.DrillEnd.Value.Year == startDateInclusive.Year && f.Item2.DrillEnd.Value < finalDateExclusive);
						map[rowNumk, 45] = dbpGas.Count(f => f.Item1 == TypeOfWellInfo.FACT && f.Item2.DrillEnd.HasValue && f.Item2.DrillEnd.Value.Year == startDateInclusive.Year && f.Item2.DrillEnd.Value < finalDateExclusive);
						map[rowNumk, 46] = "=SUM(INDIRECT(\"AQ\"&ROW()):INDIRECT(\"AT\"&ROW()))";
						map[rowNumk, 47] = "=INDIRECT(\"AU\"&ROW())-INDIRECT(\"AP\"&ROW())";
						map[rowNumk, 48] = "=IF(INDIRECT(\"AP\"&ROW()) <> 0, INDIRECT(\"AU\"&ROW())/INDIRECT(\"AP\"&ROW())*100, 0)";
						#endregion



						#region Бурение с нг
						// Column group 4 (AX to BI) works like group 2 but is keyed on
						// ExplorationEnd.
						map[rowNumk, 49] = dbpNd.Count(f => f.Item1 == TypeOfWellInfo.BP && f.Item2.ExplorationEnd.HasValue && f.Item2.ExplorationEnd.Value < finalDateExclusive && f.Item2.ExplorationEnd.Value >= startDateInclusive);
						map[rowNumk, 50] = dbpPage.Count(f => f.Item1 == TypeOfWellInfo.BP && f.Item2.ExplorationEnd.HasValue && f.Item2.ExplorationEnd.Value < finalDateExclusive && f.Item2.ExplorationEnd.Value >= startDateInclusive);
						map[rowNumk, 51] = dbpBad.Count(f => f.Item1 == TypeOfWellInfo.BP && f.Item2.ExplorationEnd.HasValue && f.Item2.ExplorationEnd.Value < finalDateExclusive && f.Item2.ExplorationEnd.Value >= startDateInclusive);
						map[rowNumk, 52] = dbpGas.Count(f => f.Item1 == TypeOfWellInfo.BP && f.Item2.ExplorationEnd.HasValue && f.Item2.ExplorationEnd.Value < finalDateExclusive && f.Item2.ExplorationEnd.Value >= startDateInclusive);
						map[rowNumk, 53] = "=SUM(INDIRECT(\"AX\"&ROW()):INDIRECT(\"BA\"&ROW()))";
						map[rowNumk, 54] = dbpNd.Count(f => f.Item1 == TypeOfWellInfo.FACT && f.Item2.ExplorationEnd.HasValue && f.Item2.ExplorationEnd.Value < finalDateExclusive && f.Item2.ExplorationEnd.Value >= startDateInclusive);
						map[rowNumk, 55] = dbpPage.Count(f => f.Item1 == TypeOfWellInfo.FACT && f.Item2.ExplorationEnd.HasValue && f.Item2.ExplorationEnd.Value < finalDateExclusive && f.Item2.ExplorationEnd.Value >= startDateInclusive);
						map[rowNumk, 56] = dbpBad.Count(f => f.Item1 == TypeOfWellInfo.FACT && f.Item2.ExplorationEnd.HasValue && f.Item2.ExplorationEnd.Value < finalDateExclusive && f.Item2.ExplorationEnd.Value >= startDateInclusive);
						map[rowNumk, 57] = dbpGas.Count(f => f.Item1 == TypeOfWellInfo.FACT && f.Item2.ExplorationEnd.HasValue && f.Item2.ExplorationEnd.Value < finalDateExclusive && f.Item2.ExplorationEnd.Value >= startDateInclusive);
						map[rowNumk, 58] = "=SUM(INDIRECT(\"BC\"&ROW()):INDIRECT(\"BF\"&ROW()))";
						map[rowNumk, 59] = "=INDIRECT(\"BG\"&ROW())-INDIRECT(\"BB\"&ROW())";
						map[rowNumk, 60] = "=IF(INDIRECT(\"BB\"&ROW()) <> 0, INDIRECT(\"BG\"&ROW())/INDIRECT(\"BB\"&ROW())*100, 0)";

						// Column group 5 (BJ to BU) works like group 3 but is keyed on
						// ExplorationEnd.
						map[rowNumk, 61] = dbpNd.Count(f => f.Item1 == TypeOfWellInfo.BP && f.Item2.ExplorationEnd.HasValue && f.Item2.ExplorationEnd.Value.Year == startDateInclusive.Year && f.Item2.ExplorationEnd.Value < finalDateExclusive);
						map[rowNumk, 62] = dbpPage.Count(f => f.Item1 == TypeOfWellInfo.BP && f.Item2.ExplorationEnd.HasValue && f.Item2.ExplorationEnd.Value.Year == startDateInclusive.Year && f.Item2.ExplorationEnd.Value < finalDateExclusive);
						map[rowNumk, 63] = dbpBad.Count(f => f.Item1 == TypeOfWellInfo.BP && f.Item2.ExplorationEnd.HasValue && f.Item2.ExplorationEnd.Value.Year == startDateInclusive.Year && f.Item2.ExplorationEnd.Value < finalDateExclusive);
						map[rowNumk, 64] = dbpGas.Count(f => f.Item1 == TypeOfWellInfo.BP && f.Item2.ExplorationEnd.HasValue && f.Item2.ExplorationEnd.Value.Year == startDateInclusive.Year && f.Item2.ExplorationEnd.Value < finalDateExclusive);
						map[rowNumk, 65] = "=SUM(INDIRECT(\"BJ\"&ROW()):INDIRECT(\"BM\"&ROW()))";
						map[rowNumk, 66] = dbpNd.Count(f => f.Item1 == TypeOfWellInfo.FACT && f.Item2.ExplorationEnd.HasValue && f.Item2.ExplorationEnd.Value.Year == startDateInclusive.Year && f.Item2.ExplorationEnd.Value < finalDateExclusive);
						map[rowNumk, 67] = dbpPage.Count(f => f.Item1 == TypeOfWellInfo.FACT && f.Item2.ExplorationEnd.HasValue && f.Item2.ExplorationEnd.Value.Year == startDateInclusive.Year && f.Item2.ExplorationEnd.Value < finalDateExclusive);
						map[rowNumk, 68] = dbpBad.Count(f => f.Item1 == TypeOfWellInfo.FACT && f.Item2.ExplorationEnd.HasValue && f.Item2.ExplorationEnd.Value.Year == startDateInclusive.Year && f.Item2.ExplorationEnd.Value < finalDateExclusive);
						map[rowNumk, 69] = dbpGas.Count(f => f.Item1 == TypeOfWellInfo.FACT && f.Item2.ExplorationEnd.HasValue && f.Item2.ExplorationEnd.Value.Year == startDateInclusive.Year && f.Item2.ExplorationEnd.Value < finalDateExclusive);
						map[rowNumk, 70] = "=SUM(INDIRECT(\"BO\"&ROW()):INDIRECT(\"BR\"&ROW()))";
						map[rowNumk, 71] = "=INDIRECT(\"BS\"&ROW())-INDIRECT(\"BN\"&ROW())";
						map[rowNumk, 72] = "=IF(INDIRECT(\"BN\"&ROW()) <> 0, INDIRECT(\"BS\"&ROW())/INDIRECT(\"BN\"&ROW())*100, 0)";
						#endregion

						rowNumk++;
					}
					// This is the region total row. Its sheet row is recorded so the grand total
					// can add it.
					map[rowNumk, 0] = "Итого:";
					GroupsAllRows.Add(String.Format("{{0}}{0}", firstRow + rowNumk));

					// For each of the six groups, the ten value and sum columns become SUMs over
					// the district rows. Map column c goes with sheet column number c + 1, so g =
					// 0 and rc = 0 give column B. Example: with firstRow 16, the header on row 16,
					// districts on rows 17 and 18 and the total on row 19, the cell gets
					// =SUM(B17:B18).
					for (int g = 0; g < 6; g++)
					{
						for (int rc = 0; rc < 10; rc++)
						{
							map[rowNumk, g * 12 + rc + 1] = String.Format("=SUM({0}{1}:{0}{2})", Help.GetColumnByNumber(g * 12 + rc + 2), firstRow + rowRegion, firstRow + rowNumk - 1);
						}
						// The difference and percentage are rebuilt with computed letters. For g =
						// 0 they point at K (fact sum) and F (plan sum), the same cells the
						// district rows use.
						map[rowNumk, g * 12 + 11] = "=INDIRECT(\"" + Help.GetColumnByNumber(g * 12 + 11) + "\"&ROW())-INDIRECT(\"" + Help.GetColumnByNumber(g * 12 + 6) + "\"&ROW())";
						map[rowNumk, g * 12 + 12] = String.Format("=IF(INDIRECT(\"{1}\"&ROW()) <> 0, INDIRECT(\"{0}\"&ROW())/INDIRECT(\"{1}\"&ROW())*100, 0)", Help.GetColumnByNumber(g * 12 + 11), Help.GetColumnByNumber(g * 12 + 6));
					}

					rowNumk++;
				}
				// Leaves one map row empty between the last region total and the grand total; the
				// + 2 in the map size covers this row and the grand total.
				rowNumk++;

				map[rowNumk, 0] = "Всего по ЭБ в т.ч. по Подрядчикам :";
				for (int f = 0; f < 6; f++)
				{
					for (int g = 0; g < 10; g++)
					{
						int colNum = f * 12 + g + 2;
						// Adds up the region total rows: with totals on rows 19 and 25, column B
						// gets =B19+B25. Using only the total rows keeps district rows from being
						// counted twice.
						map[rowNumk, f * 12 + g + 1] = "=" + String.Join("+", GroupsAllRows.Select(k => String.Format(k, Help.GetColumnByNumber(colNum))));
					}
					map[rowNumk, f * 12 + 11] = "=INDIRECT(\"" + Help.GetColumnByNumber(f * 12 + 11) + "\"&ROW())-INDIRECT(\"" + Help.GetColumnByNumber(f * 12 + 6) + "\"&ROW())";
					map[rowNumk, f * 12 + 12] = String.Format("=IF(INDIRECT(\"{1}\"&ROW()) <> 0, INDIRECT(\"{0}\"&ROW())/INDIRECT(\"{1}\"&ROW())*100, 0)", Help.GetColumnByNumber(f * 12 + 11), Help.GetColumnByNumber(f * 12 + 6));
				}
				rowNumk++;
				// Replicates the company row so that there is one per dincDdr entry.
				if (dincDdr.Count > 1)
				{
					this.CopyExcelRows(worksheet, firstRow + rowNumk, firstRow + rowNumk, dincDdr.Count - 1);
				}
				foreach (var keyValuePair in dincDdr)
				{
					map[rowNumk, 0] = keyValuePair.Key;
					for (int l = 0; l < 6; l++)
					{
						for (int o = 0; o < 10; o++)
						{
							int colNum = l * 12 + o + 2;
							// Adds the company's district rows from every region it appears in. No
							// entry's list is empty, since each company name in hd also forms a
							// district group.
							map[rowNumk, l * 12 + o + 1] = "=" + String.Join("+", keyValuePair.Value.rows.Select(f => String.Format(f, Help.GetColumnByNumber(colNum))));
						}
						map[rowNumk, l * 12 + 11] = "=INDIRECT(\"" + Help.GetColumnByNumber(l * 12 + 11) + "\"&ROW())-INDIRECT(\"" + Help.GetColumnByNumber(l * 12 + 6) + "\"&ROW())";
						map[rowNumk, l * 12 + 12] = String.Format("=IF(INDIRECT(\"{1}\"&ROW()) <> 0, INDIRECT(\"{0}\"&ROW())/INDIRECT(\"{1}\"&ROW())*100, 0)", Help.GetColumnByNumber(l * 12 + 11), Help.GetColumnByNumber(l * 12 + 6));
					}
					rowNumk++;
				}
				// Writes the whole map to the sheet in one call. The range ends at firstRow +
				// rowNumk - 1, which is the last row filled.
				this.SetExcelFormulaValues(worksheet, string.Format("A16:BU{0}", firstRow + rowNumk - 1), map);

			}

			// When wells were written, the result is the row after the block plus 7; for example,
			// firstRow 16 and rowNumk 12 give 35. With no wells, it is firstRow + 13.
			return rowNumk > 0 ? firstRow + rowNumk + 7 : firstRow + 13;
		}


		
	}
}
