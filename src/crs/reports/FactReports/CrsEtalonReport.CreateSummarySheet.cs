/*
 * Builds the per-well summary worksheet of an EPPlus workbook for the half-open period
 * [tMinInclusive, tMaxExclusive). It selects the wells in the drilling state, loads their related
 * data up front into lookups and dictionaries keyed by uidSmbGtm, and then writes one row per well
 * with no further queries in the loop. Row 1 holds merged group headers, row 2 holds captions
 * taken from SummaryWellReportColumn, and data starts at row 3. Most figures appear twice, once
 * for the period and once as a running total up to tMaxExclusive. Named styles are then applied
 * per column, the columns are auto-fitted, and the block is wrapped in an Excel table with a
 * totals row.
 */
namespace crs.reports.FactReports
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel.DataAnnotations;
	using System.Globalization;
	using System.Linq;
	using System.Linq.Expressions;
	using Api;
	using static crs.Api.ParameterOut;
	using Crs.Db;
	using Crs.Db.Integration.Smb;
	using crs.Helpers;
	using DrillProject.Common;
	using LinqToDB;
	using LinqToDB.Data;
	using model.Reports;
	using NPOI.SS.Converter;
	using NPOI.SS.Util;
	using NPOI.SS.UserModel;
	using OfficeOpenXml;
	using OfficeOpenXml.Style;
	using System.Data;
	using System.Data.SqlClient;
	using DataType = System.ComponentModel.DataAnnotations.DataType;

	partial class CrsEtalonReport : CrsReportBase
	{
		private void CreateSummarySheet(DateTime tMinInclusive, DateTime tMaxExclusive, Guid[] objects, Guid objectType, Crs.Db.CrsContext ctx, ExcelWorkbook workbook, CultureInfo cultureInfo)
		{
			Func<int, int> FactTimeGroupSelector;
			Func<int, int> CostTimeGroupSelector;
			Func<DateTime, DateTime> PeriodGroupSelector;

			CrsAnaliticHelperEx.GetPeriodFunctions(PeriodGroupModeEnum.Month, out FactTimeGroupSelector, out CostTimeGroupSelector, out PeriodGroupSelector);

			// Maps each lost-time reason to its root reason. The NPV columns below compare against
			// root ids, so time logged under a child reason counts toward its root's column.
			var rltr2Root = CrsDataHelper.CreateLostTimeReason2RootReasonMap(ctx);
			// Keeps Item2 of each company's root entry. That value is later shown in place of the
			// contractor's own name whenever it is present.
			var company2Root = CrsDataHelper.CreateCompany2RootMap(ctx).ToDictionary(f => f.Key, f => f.Value.Item2);

			// Indexing this lookup with a well that has no documents yields an empty sequence
			// rather than throwing, so FirstOrDefault below then writes the default of DocDate.
			var rdDocs =
				CrsDataHelper.GetRdDocsQuery(ctx)
					.ToLookup(f => f.ObjectId);

			// EPPlus rejects a second worksheet with the same name, so this method can add its
			// sheet only once per workbook.
			var sheet = workbook.Worksheets.Add("Свод по скважинам");

			// Enum.GetValues returns the values sorted by value. Captions are written by position
			// from column 1, while data cells and styles use (int)value, so the two line up only
			// while the enum values run 1, 2, 3… with no gaps.
			var columns =
				Enum.GetValues(typeof(SummaryWellReportColumn))
					.Cast<SummaryWellReportColumn>()
					.ToArray();

			{
				int col = 1;
				foreach (var column in columns)
				{
					string text = CrsHelper.GetEnumDisplayName(column);
					sheet.Cells[2, col++].Value = text;
				}
			}

			{
				// The header style is created once per workbook and shared by every merged group
				// header. The lookup stops a second call from creating the name again.
				var foundStyle = sheet.Workbook.Styles.NamedStyles.FirstOrDefault(f => f.Name == "crsHeaderStyle");

				if (foundStyle == null)
				{
					const string styleName = "crsHeaderStyle";

					var style = sheet.Workbook.Styles.CreateNamedStyle(styleName);

					style.Style.HorizontalAlignment = ExcelHorizontalAlignment.Center;
					style.Style.VerticalAlignment = ExcelVerticalAlignment.Center;
				}

				sheet.Cells[1, 1].Value = "Справочная информация";

				// Row 1 groups columns 1–20, 37–47, 48–54, 55–61 and 62–66. Merging touches only
				// row 1, and the row 2 captions stay one per column.
				var mergedCell = sheet.Cells[1, 1, 1, 20];
				mergedCell.Merge = true;
				mergedCell.StyleName = "crsHeaderStyle";
			}

			{
				sheet.Cells[1, 37].Value = "Подрядчики";

				var mergedCell = sheet.Cells[1, 37, 1, 47];
				mergedCell.Merge = true;
				mergedCell.StyleName = "crsHeaderStyle";
			}

			{
				sheet.Cells[1, 48].Value = "НПВ общее, ч";

				var mergedCell = sheet.Cells[1, 48, 1, 54];
				mergedCell.Merge = true;
				mergedCell.StyleName = "crsHeaderStyle";

				sheet.Cells[1, 55].Value = "НПВ, ч";

				var mergedCell2 = sheet.Cells[1, 55, 1, 61];
				mergedCell2.Merge = true;
				mergedCell2.StyleName = "crsHeaderStyle";
			}
			{
				sheet.Cells[1, 62].Value = "Затраты";

				var mergedCell = sheet.Cells[1, 62, 1, 66];
				mergedCell.Merge = true;
				mergedCell.StyleName = "crsHeaderStyle";
			}

			// Row 2 is the caption row. The counter is incremented before each well is written, so
			// the first well lands on row 3, and after the loop rowIndex is the last data row.
			int rowIndex = 2;

			// Ids of the wells in the drilling state for the period and the chosen objects. Every
			// later query is filtered by these ids, and every lookup is keyed by them.
			var uidGtms =
				GetGtmIds(
						ctx
					, Identity
					, tMinInclusive
					, tMaxExclusive
					, WellStateEnum.Drilling
					, objects
					, objectType
					, null
					, true);

			// This ordering becomes the row order of the sheet.
			var wells =
				CrsDataHelper.GetWellInfos(ctx, Identity, false, true, new Expression<Func<CRS_smb_well, bool>>[] { f => uidGtms.Contains(f.uidSmbGtm) }, null, true)
					.OrderBy(f => f.DzoShortName)
					.ThenBy(f => f.LocalityName)
					.ThenBy(f => f.ClusterName)
					.ThenBy(f => f.WellName)
					.ToArray();

			// Raw well rows keyed by uidSmbGtm. ToDictionary throws if two rows share an id.
			var wellsGtm = Crs.Db.DomainQueryHelper.GetTableSmbWell(ctx, Identity).Where(f => uidGtms.Contains(f.uidSmbGtm)).ToDictionary(f => f.uidSmbGtm);

			// The short contractor name is preferred and the full name is used only when the short
			// one is null.
			var contractors = 
				ctx.CRS_smb_well_contractor
					.Where(f => uidGtms.Contains(f.uidSmbGtm))
					.Select(f =>  new 
					{
						f.uidSmbGtm
						, f.uidContractor
						, f.uidContractorLine
						, contractorName = f.contractorShortName ?? f.contractorName
					})
					.ToLookup(f => f.uidSmbGtm);

			var stages =
				ctx.CRS_smb_well_stage
					.Where(f => uidGtms.Contains(f.uidSmbGtm))
					.Select(f => new
							{
								f.uidSmbGtm
								, f.uidStageKind
								, f.uidCementContractor
								, contractorName = f.cementContractorName
								, f.casingDiameterActual
								, f.casingShoeDepthActual
							})
					.ToLookup(f => f.uidSmbGtm);

			var spp = CrsDataHelper.GetSmbWell2SppLookup((DataConnection)ctx, this.Identity);

			var incidents =
				CrsDataHelper.GetIncidentsFromCache(ctx)
					.ToLookup(
							  f => f.UidGtm
							, f => f.TimeBegin
							);

			var drillRigs =
				ctx.REF_v_drill_rig
					.Select(f => new
								{
									f.dbid
									, f.name
									, f.maxHeave
									, ratingDrillDepth = f.drillDepth
								})
					.ToDictionary(f => f.dbid);

			// Equipment tied to a selected well through uidWellPhase. Cleaning components feed
			// column 87 and drill pumps feed column 86.
			var drillCleaningComponents =
				ctx
					.wsr_cleaning_component
					.Where(cc => cc.rig_component.equipment_work.equipment.name != null)
					.Where(cc => uidGtms.Contains(cc.rig_component.equipment_work.uidWellPhase))
					.Select(cc => new
					{
						cc.rig_component.equipment_work.uidWellPhase,
						cc.rig_component.equipment_work.equipment.name
					})
					.ToLookup(f => f.uidWellPhase, f => f.name);

			var drillingUnits =
				ctx
					.wsr_drill_pump
					.Where(dp => dp.rig_component.equipment_work.equipment.name != null)
					.Where(dp => uidGtms.Contains(dp.rig_component.equipment_work.uidWellPhase))
					.Select(dp => new
					{
						dp.rig_component.equipment_work.uidWellPhase,
						dp.rig_component.equipment_work.equipment.name
					})
					.ToLookup(f => f.uidWellPhase, f => f.name);

			// These number formats are applied in the per-column styling loop at the end. Each one
			// is created only if the workbook lacks it.
			if (workbook.Styles.NamedStyles.FirstOrDefault(f => f.Name == "crsNumericStyle") == null)
			{
				const string styleName = "crsNumericStyle";

				var style = workbook.Styles.CreateNamedStyle(styleName);
				style.Style.Numberformat.Format = "0.00";
			}

			if (workbook.Styles.NamedStyles.FirstOrDefault(f => f.Name == "crsDateStyle") == null)
			{
				const string styleName = "crsDateStyle";

				var style = workbook.Styles.CreateNamedStyle(styleName);
				style.Style.Numberformat.Format = "dd.MM.yyyy";
			}

			if (workbook.Styles.NamedStyles.FirstOrDefault(f => f.Name == "crsCurrencyStyle") == null)
			{
				const string styleName = "crsCurrencyStyle";

				var style = workbook.Styles.CreateNamedStyle(styleName);
				style.Style.Numberformat.Format = "### ### ### ##0.00 ₽";
			}

			// Cost data is loaded only when IsFinReader holds. Otherwise ivSapAmmounts stays null
			// and is read only inside the matching isFinReader branch of the loop.
			ILookup<Guid, IvSapAmmountBySet> ivSapAmmounts = null;

			bool isFinReader = CrsDataHelper.IsFinReader(Identity);

			if (isFinReader)
			{
				// Limits the cost query to the wells that actually get a row.
				HashSet<Guid> uidGtms2 = wells.Select(f => f.SmbGtmId).CrsToHashSet();

				ivSapAmmounts =
					CrsDataHelper.GetIvSapAmmountBySet(ctx, Identity, uidGtms2)
						.ToLookup(f => f.SmbGtmId);
			}

			foreach (WellInfo well in wells)
			{
				++rowIndex;

				// The unsuffixed arrays cover items inside the period. The Total variants take
				// every item dated before tMaxExclusive, which is cumulative up to the end of the
				// period.
				var wellInfos = well.MonthData(tMinInclusive, tMaxExclusive).ToArray();
				var npv = well.GetNpvItems(tMinInclusive, tMaxExclusive).ToArray();

				var wellInfosTotalTime = well.MonthData().Where(f => f.Date < tMaxExclusive).ToArray();
				var npvTotal = well.GetNpvItems().Where(f => f.Date < tMaxExclusive).ToArray();

				var wellInfos2 = well.MonthData(tMinInclusive, tMaxExclusive).ToArray();

				var wellInfosTotalTime2 = well.MonthData().Where(f => f.Date < tMaxExclusive).ToArray();

				sheet.Cells[rowIndex, 91].Value = well.SmbGtmId; // !!! Service information: save object uid

				sheet.Cells[rowIndex, 1].Value = well.DzoShortName;
				sheet.Cells[rowIndex, 2].Value = well.LocalityName;
				sheet.Cells[rowIndex, 3].Value = well.ClusterName;
				sheet.Cells[rowIndex, 4].Value = well.WellName;

				sheet.Cells[rowIndex, 5].Value = CrsHelper.GetEnumDisplayName(well.DrillType);
				sheet.Cells[rowIndex, 6].Value = CrsHelper.GetEnumDisplayName(well.Dn7WellType);
				sheet.Cells[rowIndex, 7].Value = GetDn7DisplayName(well.Dn7WellType, well.Dn7Code);
				sheet.Cells[rowIndex, 8].Value = CrsHelper.GetEnumDisplayName(well.WellCategory);

				// The drilling contractor is written here from DrillCompanyId rather than in the
				// contractor loop below. A root company name, when found, replaces the well's own
				// company name.
				if (well.DrillCompanyId.HasValue)
					sheet.Cells[rowIndex, 37].Value = company2Root.CrsGetValueOrDefault(well.DrillCompanyId.Value) ?? well.DrillCompanyName;

				sheet.Cells[rowIndex, 9].Value = well.DrillBegin;
				sheet.Cells[rowIndex, 10].Value = well.DrillEnd;
				
				sheet.Cells[rowIndex, 11].Value = well.ExplorationBegin;
				sheet.Cells[rowIndex, 12].Value = well.ExplorationEnd;

				sheet.Cells[rowIndex, 13].Value = well.VnrBegin;
				sheet.Cells[rowIndex, 14].Value = well.VnrEnd;

				sheet.Cells[rowIndex, 15].Value = well.ExploitationBegin;
				sheet.Cells[rowIndex, 16].Value = well.DataVvodaVOsnovnyeFondy;

				// Columns 17–19 each take the date of the first document of one type, in the order
				// the lookup holds them.
				sheet.Cells[rowIndex, 17].Value = 
					rdDocs[well.SmbGtmId]
						.Where(f => f.DocTypeId == RefDocObject.Кс11)
						.Select(f => f.DocDate)
						.FirstOrDefault();

				sheet.Cells[rowIndex, 18].Value = 
					rdDocs[well.SmbGtmId]
						.Where(f => f.DocTypeId == RefDocObject.Кс14)
						.Select(f => f.DocDate)
						.FirstOrDefault();

				sheet.Cells[rowIndex, 19].Value = 
					rdDocs[well.SmbGtmId]
						.Where(f => f.DocTypeId == RefDocObject.Кс23)
						.Select(f => f.DocDate)
						.FirstOrDefault();

				sheet.Cells[rowIndex, 20].Value = well.MeasuredDepth;

				{
					var lineMap = new Dictionary<SummaryWellReportColumn, Guid[]>();

					lineMap.Add(SummaryWellReportColumn.ПодрядчикПоБурению, new []{ ref_company_line.бурение_скважин });
					lineMap.Add(SummaryWellReportColumn.ПодрядчикПоСупервайзингу, new[] { ref_company_line.супервайзинг });
					lineMap.Add(SummaryWellReportColumn.ПодрядчикПоРастворномуСервису, new[] { ref_company_line.работа_с_буровым_раствором });
					lineMap.Add(SummaryWellReportColumn.ПодрядчикПоНнб, new[] { ref_company_line.ННБ });
					lineMap.Add(SummaryWellReportColumn.ПодрядчикПоДолотам, new[] { ref_company_line.поставщик_долот });
					lineMap.Add(SummaryWellReportColumn.ПодрядчикПоГти, new[] { ref_company_line.ГТИ, ref_company_line.ГТИ_на_скважине });
					lineMap.Add(SummaryWellReportColumn.ПодрядчикПоЦементированию, new[] { ref_company_line.цементирование_колонн });

					// Walks every enum value between the two endpoints, and each one needs an
					// entry in lineMap or the indexer throws KeyNotFoundException. The drilling
					// column is skipped because it was filled above.
					for (var col = SummaryWellReportColumn.ПодрядчикПоБурению; col <= SummaryWellReportColumn.ПодрядчикПоЦементированию; col++)
					{
						if (col == SummaryWellReportColumn.ПодрядчикПоБурению)
							continue;

						// Names pass through company2Root first, so two contractors under one root
						// collapse into one entry. For example, names B, A and B give "A, B", and
						// an empty result leaves the cell blank.
						var val =
							contractors[well.SmbGtmId]
								.Where(f => lineMap[col].Contains(f.uidContractorLine))
								.Select(f => company2Root.CrsGetValueOrDefault(f.uidContractor) ?? f.contractorName)
								.Where(f => !string.IsNullOrWhiteSpace(f))
								.Distinct()
								.OrderBy(f => f)
								.ToArray();

						var str = string.Join(", ", val);
						if (!string.IsNullOrWhiteSpace(str))
							sheet.Cells[rowIndex, (int)col].Value = str;
					}

					lineMap = new Dictionary<SummaryWellReportColumn, Guid[]>();

					lineMap.Add(SummaryWellReportColumn.ПодрядчикПоКреплениюНаправления, new []{ ref_stage_kind.StageNapravlenie });
					lineMap.Add(SummaryWellReportColumn.ПодрядчикПоКреплениюКондуктора, new[] { ref_stage_kind.StageConductor });
					lineMap.Add(SummaryWellReportColumn.ПодрядчикПоКреплениюЭк, new []{ ref_stage_kind.StageExploatation });
					lineMap.Add(SummaryWellReportColumn.ПодрядчикПоКреплениюХвостовика, new[] { ref_stage_kind.StageHvostovik });

					for (var col = SummaryWellReportColumn.ПодрядчикПоКреплениюНаправления; col <= SummaryWellReportColumn.ПодрядчикПоКреплениюХвостовика; col++)
					{
						// A null cement contractor id becomes Guid.Empty so the dictionary call
						// gets a key. When that yields null, the stage's own cementContractorName
						// is shown instead.
						var val =
							stages[well.SmbGtmId]
								.Where(f => lineMap[col].Contains(f.uidStageKind))
								.Select(f => company2Root.CrsGetValueOrDefault(f.uidCementContractor ?? Guid.Empty) ?? f.contractorName)
								.Where(f => !string.IsNullOrWhiteSpace(f))
								.Distinct()
								.OrderBy(f => f)
								.ToArray();

						var str = string.Join(", ", val);
						if (!string.IsNullOrWhiteSpace(str))
							sheet.Cells[rowIndex, (int)col].Value = str;
					}

					// Only the first stage of each kind supplies shoe depth and diameter. A well
					// without that stage leaves both cells empty.
					var stage = stages[well.SmbGtmId].FirstOrDefault(f => f.uidStageKind == ref_stage_kind.StageNapravlenie);
					if (stage != null)
					{
						sheet.Cells[rowIndex, 74].Value = stage.casingShoeDepthActual;
						sheet.Cells[rowIndex, 75].Value = stage.casingDiameterActual;
					}

					stage = stages[well.SmbGtmId].FirstOrDefault(f => f.uidStageKind == ref_stage_kind.StageConductor);
					if (stage != null)
					{
						sheet.Cells[rowIndex, 76].Value = stage.casingShoeDepthActual;
						sheet.Cells[rowIndex, 77].Value = stage.casingDiameterActual;
					}

					stage = stages[well.SmbGtmId].FirstOrDefault(f => f.uidStageKind == ref_stage_kind.StageHvostovik);
					if (stage != null)
					{
						sheet.Cells[rowIndex, 78].Value = stage.casingShoeDepthActual;
						sheet.Cells[rowIndex, 79].Value = stage.casingDiameterActual;
					}
				}

				{
					// Root reason for each cumulative NPV column. For the weather downtime set,
					// only its first id is matched.
					var npvMap =
						new Dictionary<SummaryWellReportColumn, Guid>
						{
							{ SummaryWellReportColumn.АварииПоЗакБур, ref_losttime_reason.Аварии }
							, { SummaryWellReportColumn.ОсложненияПоЗакБур, ref_losttime_reason.Осложнения }
							, { SummaryWellReportColumn.ОсложненияГеологичПоЗакБур, ref_losttime_reason.ГеологическиеОсложнения }
							, { SummaryWellReportColumn.ЛиквБракаПоЗакБур, ref_losttime_reason.ЛиквидацияБрака }
							, { SummaryWellReportColumn.ПростоиПоЗакБур, ref_losttime_reason.Простои }
							, { SummaryWellReportColumn.ПростоиМетеоПоЗакБур, ref_losttime_reason.ПростоиМетео.FirstOrDefault() }
							, { SummaryWellReportColumn.РемонтПоЗакБур, ref_losttime_reason.Ремонты }
						};

					for (var col = SummaryWellReportColumn.АварииПоЗакБур; col <= SummaryWellReportColumn.РемонтПоЗакБур; col++)
					{
						// Sums the durations in seconds per root reason and converts them to
						// hours, for example 3600 s plus 1800 s gives 1.5. A zero sum leaves the
						// cell blank instead of writing 0.
						var time =
							npvTotal
								.Where(f => rltr2Root.CrsGetValueOrDefault(f.LostTimeReasonId) == npvMap[col])
								.Sum(f => f.Duration) / 3600.0;

						if (!FloatHelper.IsZero(time))
							sheet.Cells[rowIndex, (int)col].Value = time;
					}
				}

				{
					var npvMap =
						new Dictionary<SummaryWellReportColumn, Guid>
						{
							{ SummaryWellReportColumn.АварииЗаКалПериод, ref_losttime_reason.Аварии }
							, { SummaryWellReportColumn.ОсложненияЗаКалПериод, ref_losttime_reason.Осложнения }
							, { SummaryWellReportColumn.ОсложненияГеологичЗаКалПериод, ref_losttime_reason.ГеологическиеОсложнения }
							, { SummaryWellReportColumn.ЛиквБракаЗаКалПериод, ref_losttime_reason.ЛиквидацияБрака }
							, { SummaryWellReportColumn.ПростоиЗаКалПериод, ref_losttime_reason.Простои }
							, { SummaryWellReportColumn.ПростоиМетеоЗаКалПериод, ref_losttime_reason.ПростоиМетео.FirstOrDefault() }
							, { SummaryWellReportColumn.РемонтЗаКалПериод, ref_losttime_reason.Ремонты }
						};

					for (var col = SummaryWellReportColumn.АварииЗаКалПериод; col <= SummaryWellReportColumn.РемонтЗаКалПериод; col++)
					{
						// The same split by root reason, limited to lost time inside the period.
						var time =
							npv
								.Where(f => rltr2Root.CrsGetValueOrDefault(f.LostTimeReasonId) == npvMap[col])
								.Sum(f => f.Duration) / 3600.0;

						if (!FloatHelper.IsZero(time))
							sheet.Cells[rowIndex, (int)col].Value = time;
					}
				}

				// Effective penetration counts only the items that WellInfoCalculator accepts,
				// while total penetration counts them all. Durations are seconds converted to
				// days, for example 172800 s gives 2.
				sheet.Cells[rowIndex, 23].Value = wellInfos.Where(f => WellInfoCalculator.IsEffectivePenetration(f)).Sum(f => f.Penetration);
				sheet.Cells[rowIndex, 25].Value = wellInfos.Sum(f => f.TotalPenetration);

				sheet.Cells[rowIndex, 27].Value = TimeSpan.FromSeconds(wellInfos.Sum(f => f.Duration)).TotalDays;

				sheet.Cells[rowIndex, 24].Value = wellInfosTotalTime.Where(f => WellInfoCalculator.IsEffectivePenetration(f)).Sum(f => f.Penetration);
				sheet.Cells[rowIndex, 26].Value = wellInfosTotalTime.Sum(f => f.TotalPenetration);

				sheet.Cells[rowIndex, 30].Value = TimeSpan.FromSeconds(wellInfosTotalTime.Sum(f => f.Duration)).TotalDays;

				sheet.Cells[rowIndex, 28].Value = TimeSpan.FromSeconds(npv.Sum(f => f.Duration)).TotalDays;
				sheet.Cells[rowIndex, 31].Value = TimeSpan.FromSeconds(npvTotal.Sum(f => f.Duration)).TotalDays;

				// ConvertNumToColString takes a zero-based index, while EPPlus Cells are
				// one-based. So 26, 27 and 22 name sheet columns 27 (period duration), 28 (period
				// NPV) and 23 (period effective penetration); in row 5 they become AA5, AB5 and
				// W5.
				var krbCellRef = CellReference.ConvertNumToColString(26) + rowIndex;
				var krnpvCellRef = CellReference.ConvertNumToColString(27) + rowIndex;
				var balanceCellRef = CellReference.ConvertNumToColString(22) + rowIndex;

				// With 10 days, 1.5 NPV days and 500 m, these formulas give 15 (percent NPV), 20
				// (days per 1000 m) and 1500 (metres per 30 days). IFERROR turns a division by an
				// empty or zero cell into #N/A.
				sheet.Cells[rowIndex, 29].Formula = string.Format("IFERROR(({0}*100)/{1}, NA())", krnpvCellRef, krbCellRef);
				sheet.Cells[rowIndex, 33].Formula = string.Format("IFERROR({0}/{1}*1000, NA())", krbCellRef, balanceCellRef);
				sheet.Cells[rowIndex, 35].Formula = string.Format("IFERROR({0}/({1}/30), NA())", balanceCellRef, krbCellRef);

				// The same formulas are applied to the cumulative figures. Zero-based 29, 30 and
				// 23 are sheet columns 30, 31 and 24.
				krbCellRef = CellReference.ConvertNumToColString(29) + rowIndex;
				krnpvCellRef = CellReference.ConvertNumToColString(30) + rowIndex;
				balanceCellRef = CellReference.ConvertNumToColString(23) + rowIndex;

				sheet.Cells[rowIndex, 32].Formula = string.Format("IFERROR(({0}*100)/{1}, NA())", krnpvCellRef, krbCellRef);
				sheet.Cells[rowIndex, 34].Formula = string.Format("IFERROR({0}/{1}*1000, NA())", krbCellRef, balanceCellRef);
				sheet.Cells[rowIndex, 36].Formula = string.Format("IFERROR({0}/({1}/30), NA())", balanceCellRef, krbCellRef);

				if (isFinReader)
				{
					// The cumulative cost goes to columns 64–65 and the period cost to 62–63. Each
					// breakdown groups by SetName with the largest sum first, so sums of 1.5 for A
					// and 2.25 for B give "B: 2.250 т.р., A: 1.500 т.р.".
					var val1 = ivSapAmmounts[well.SmbGtmId].Where(f => f.Date < tMaxExclusive).ToArray();
					double val1Sum = val1.Sum(f => f.Ammount);

					if (!FloatHelper.IsZero(val1Sum))
					{
						sheet.Cells[rowIndex, 64].Value = val1Sum;
						var val1Str =
							val1
								.GroupBy(f => f.SetName)
								.Select(g => new { Key = g.Key, sum = g.Sum(f => f.Ammount) })
								.OrderByDescending(f => f.sum)
								.Select(f => string.Format("{0}: {1:F3} т.р.", f.Key, f.sum))
								.ToArray();

						sheet.Cells[rowIndex, 65].Value = string.Join(", ", val1Str);
					}

					var val = ivSapAmmounts[well.SmbGtmId].Where(f => f.Date >= tMinInclusive && f.Date < tMaxExclusive).ToArray();
					double valSum = val.Sum(f => f.Ammount);

					if (!FloatHelper.IsZero(valSum))
					{
						sheet.Cells[rowIndex, 62].Value = valSum;

						var valStr =
							val
								.GroupBy(f => f.SetName)
								.Select(g => new { Key = g.Key, sum = g.Sum(f => f.Ammount) })
								.OrderByDescending(f => f.sum)
								.Select(f => string.Format("{0}: {1:F3} т.р.", f.Key, f.sum))
								.ToArray();

						sheet.Cells[rowIndex, 63].Value = string.Join(", ", valStr);
					}

					sheet.Cells[rowIndex, 66].Value = string.Join(", ", spp[well.SmbGtmId]);
					// True when the well has any cost record inside the period, even if those
					// records sum to zero.
					sheet.Cells[rowIndex, 90].Value = val.Any();
				}

				// Incidents are counted by start time: column 67 counts those inside the period
				// and column 68 counts all of the well's incidents, whatever their date.
				sheet.Cells[rowIndex, 67].Value = incidents[well.SmbGtmId].Count(f => f >= tMinInclusive && f < tMaxExclusive);
				sheet.Cells[rowIndex, 68].Value = incidents[well.SmbGtmId].Count();
				
				// Column 88 is true when the well has any month data in the period. Column 89 is
				// true only when some of that data carries exploration time.
				sheet.Cells[rowIndex, 88].Value = wellInfos2.Any();
				sheet.Cells[rowIndex, 89].Value = wellInfos2.Any(f => f.Date >= tMinInclusive && f.Date < tMaxExclusive && f.ExplorationDuration > 0);

				// Exploration time in days, cumulative in column 70 and for the period in column
				// 69.
				sheet.Cells[rowIndex, 70].Value = TimeSpan.FromSeconds(wellInfosTotalTime2.Sum(f => f.ExplorationDuration)).TotalDays;
				sheet.Cells[rowIndex, 69].Value = TimeSpan.FromSeconds(wellInfos2.Sum(f => f.ExplorationDuration)).TotalDays;

				CRS_smb_well well2;

				// A well without a raw row keeps columns 21–22, 71–73, 80–85 and 92–93 blank.
				if (wellsGtm.TryGetValue(well.SmbGtmId, out well2))
				{
					sheet.Cells[rowIndex, 21].Value = well2.verticalDepthActual;
					sheet.Cells[rowIndex, 22].Value = well2.offsetActual;
					sheet.Cells[rowIndex, 71].Value = well2.hLen1;
					sheet.Cells[rowIndex, 72].Value = well2.hLen2;
					sheet.Cells[rowIndex, 73].Value = well2.hLen3;

					sheet.Cells[rowIndex, 83].Value = well2.useSVP;

					// A missing rig id becomes Guid.Empty so the dictionary call gets a key. If no
					// rig is found, columns 82, 84 and 85 stay blank.
					var drillRig = drillRigs.CrsGetValueOrDefault(well2.uidDrillRig ?? Guid.Empty);

					if (drillRig != null)
					{
						sheet.Cells[rowIndex, 82].Value = drillRig.name;
						sheet.Cells[rowIndex, 84].Value = drillRig.maxHeave;
						sheet.Cells[rowIndex, 85].Value = drillRig.ratingDrillDepth;
					}

					// Only directional wells get the kickoff depth and the length below it. For
					// example, a measured depth of 3000 with a KOP of 800 gives 2200.
					if (well.DrillType == DrillTypeEnum.Directional)
					{
						var kop = well2.stadyKickoffDepth; // KOP
						sheet.Cells[rowIndex, 81].Value = kop;

						sheet.Cells[rowIndex, 80].Value = well.MeasuredDepth - kop;
					}

					sheet.Cells[rowIndex, 92].Value = well2.debitMassPlanned;
					sheet.Cells[rowIndex, 93].Value = well2.debitMassActual;
				}

				// Names are joined in the order they were loaded; blank names are dropped but
				// duplicates are kept.
				sheet.Cells[rowIndex, 86].Value = string.Join(", ", drillingUnits[well.SmbGtmId].Where(f => !string.IsNullOrWhiteSpace(f)));
				sheet.Cells[rowIndex, 87].Value = string.Join(", ", drillCleaningComponents[well.SmbGtmId].Where(f => !string.IsNullOrWhiteSpace(f)));

				// Columns with no data type get the numeric format. Date, date-time and time types
				// get the date format, and currency gets the currency format; any other type keeps
				// the default style.
				foreach (var summaryWellReportColumn in columns)
				{
					if (!summaryWellReportColumn.GetEnumDataType(null).HasValue)
					{
						sheet.Cells[rowIndex, (int)summaryWellReportColumn].StyleName = "crsNumericStyle";
					}
					else if (
						summaryWellReportColumn.GetEnumDataType(null) == DataType.Date
						|| summaryWellReportColumn.GetEnumDataType(null) == DataType.DateTime
						|| summaryWellReportColumn.GetEnumDataType(null) == DataType.Time
					)
					{
						sheet.Cells[rowIndex, (int)summaryWellReportColumn].StyleName = "crsDateStyle";
					}
					else if (summaryWellReportColumn.GetEnumDataType(null) == DataType.Currency)
					{
						sheet.Cells[rowIndex, (int)summaryWellReportColumn].StyleName = "crsCurrencyStyle";
					}
				}

			}

			// Auto-fits every used column, including the merged row 1 and the service columns.
			sheet.Cells[sheet.Dimension.Address].AutoFitColumns();
			try
			{
				// rowIndex - 2 is the number of wells, so the table spans the caption row plus one
				// row per well; for example, three wells end at row 5 and give rows 2 to 5. The
				// table's width runs to the largest enum value.
				var lastRowIndex = rowIndex - 2;
				var lastColumn = columns.Max();
				var table_cells = sheet.Cells[2, 1, 2 + lastRowIndex, (int)lastColumn];
				var table = sheet.Tables.Add(table_cells, "table_summary");
				table.ShowTotal = true;
			}
			catch (Exception ex)
			{
				// A failure while adding the table is logged and not rethrown, so the sheet is
				// kept without the table.
				CrsHelper.WriteException(Log, ex);
			}
		}
	}
}
