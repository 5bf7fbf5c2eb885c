/*
 * Fills one row of the obj array with cost amounts and Excel formulas for a single report line,
 * splitting the cost records in saps into fixed column blocks. The records are narrowed step by
 * step. A working pool for each cost set is filtered by subset, each matched slice is written to
 * its column and then removed with Except, so later steps and the remainder cells see only what
 * earlier steps left. Contractor-based subsets are grouped by contractor name and written at the
 * matched contractor's Number plus a block base. Each block then gets a SumRangeFormula total, and
 * INDIRECT formulas add the block totals into direction totals and one overall total. Every column
 * index is shifted by delta, and iterator fixes the row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crs.Db;
using crs.Api;
using crs.Helpers;
using FtnDb = Crs.Db.CrsContext;

namespace crs.reports.FactReports
{
	internal partial class ReportФактЭбЗбсBuilder
	{

		#region Functions
		

		#region Extended Bench

		internal partial class BenchData
		{
			#region Функции заполнения

			
			/// <summary>
			/// Fills row iterator of obj from the records in saps, shifting every column index by
			/// delta. ctx is passed only to CrsDataHelper.GetMtoTzr. costContractors supplies the
			/// per-block contractor lists that map contractor names to column slots.
			/// isCurrenYearPage decides whether indices 15 and 17 receive link formulas. The method
			/// itself never modifies saps: all narrowing works on new lists and arrays built by
			/// Where and Except.
			/// </summary>
			private void SetCosts(FtnDb ctx, object[,] obj, IvSapAmmountBySet[] saps, GroupContractors costContractors,
				int iterator, int delta, bool isCurrenYearPage)
			{
				// tempSaps starts as a copy of every record and loses each set or subset that gets
				// its own columns below; whatever survives is written as one amount at index 523
				// at the very end.
				var tempSaps = new List<IvSapAmmountBySet>();
				tempSaps.AddRange(saps);

				//все
				obj[iterator, 14 + delta] = "=INDIRECT(\"" + Help.GetColumnByNumber(17 + delta) + "\"&ROW())" +
				                            "+INDIRECT(\"" + Help.GetColumnByNumber(19 + delta) + "\"&ROW())" +
				                            "+INDIRECT(\"" + Help.GetColumnByNumber(26 + delta) + "\"&ROW())" +
				                            "+INDIRECT(\"" + Help.GetColumnByNumber(373 + delta) + "\"&ROW())" +
				                            "+INDIRECT(\"" + Help.GetColumnByNumber(548 + delta) + "\"&ROW())" +
				                            "+INDIRECT(\"" + Help.GetColumnByNumber(LastYearCellsInRow + delta) + "\"&ROW())";

				// The formula written at index 14 adds six cells of the same row through
				// INDIRECT("<column>"&ROW()). Throughout this method a referenced column number is
				// one above the obj index of the cell it picks up. For example, column 19 reads
				// the Вмр total at index 18, column 26 the Бурение total at 25, column 373 the
				// Освоение total at 372 and column 548 the Оборудование total at 547.
				if (!isCurrenYearPage)
				{
					// Only off the current-year page does index 15 receive a formula built from
					// LinkFormulaForCurYClmn with a fixed column reference; on the current-year
					// page this method leaves the cell as it was.
					obj[iterator, 15 + delta] =
						string.Format(LinkFormulaForCurYClmn, "EZ");
				}

				//ВМР
				var sapEx = saps.Where(f => f.UidSet == TblSapCalculationSet.Вмр).ToArray();
				// sapEx takes every Вмр record straight from saps, before the МТО ТЗР filter
				// below, so Вмр subsets are split only in the block at indices 18 to 24.
				tempSaps = tempSaps.Except(sapEx).ToList();
				// mtoTzr is used only for the proportional distribution further down. Its Item2
				// values feed the Бурение MTO share cells 306 to 314, and its Item3 values feed
				// the Освоение MTO share cells 500 to 510.
				var mtoTzr = CrsDataHelper.GetMtoTzr(ctx, saps).ToArray();
				// Records of subsets БурениеМТО_ТЗР and ОсвоениеМтоТзр are dropped before the
				// Бурение and Освоение sets are taken, so their amounts never reach those blocks
				// or the residual at 523; ТЗР figures enter the row only through mtoTzr.
				tempSaps = tempSaps.Where(f => (f.UidSubSet != TblSapCalculationSet.БурениеМТО_ТЗР) &&
				                               (f.UidSubSet != TblSapCalculationSet.ОсвоениеМтоТзр)).ToList();
				
				
				// Each set below is taken from the already narrowed pool and then removed from it,
				// so a record lands in at most one of sapDriling, sapOsv, sapPrep and sapPrepAlt.
				var sapDriling = tempSaps.Where(f => f.UidSet == TblSapCalculationSet.Бурение).ToArray();
				// LINQ Except also yields distinct elements, so records that are equal under the
				// element type's equality appear only once in the narrowed pool.
				tempSaps = tempSaps.Except(sapDriling).ToList();
				// Освоение and Грп records share one pool, so Грп subsets are handled by the
				// Освоение blocks from index 373 onwards.
				var sapOsv = tempSaps.Where(f => f.UidSet == TblSapCalculationSet.Освоение ||  f.UidSet == TblSapCalculationSet.Грп).ToArray();
				tempSaps = tempSaps.Except(sapOsv).ToList();
				

				// Оборудование records are not split further; their whole sum goes to index 542.
				var sapPrep = tempSaps.Where(f => f.UidSet == TblSapCalculationSet.Оборудование).ToArray();
				tempSaps = tempSaps.Except(sapPrep).ToList();
				// ПодготовкаПлощадки records are placed per contractor in the block that starts at
				// index 548.
				var sapPrepAlt = tempSaps.Where(f => f.UidSet == TblSapCalculationSet.ПодготовкаПлощадки)
					.ToArray();
				tempSaps = tempSaps.Except(sapPrepAlt).ToList();
				
				
				// Like index 15, index 17 gets a LinkFormulaForCurYClmn formula only off the
				// current-year page, here with another fixed column reference.
				if (!isCurrenYearPage)
				{
					obj[iterator, 17 + delta] =
						string.Format(LinkFormulaForCurYClmn, "FB");
				}

				//Итого по направлению МОБИЛИЗАЦИЯ
				obj[iterator, 18 + delta] = string.Format(SumRangeFormula,
					Help.GetColumnByNumber(20 + delta),
					Help.GetColumnByNumber(25 + delta));

				// The Вмр block writes five named subsets to indices 19 to 23 and the remaining
				// Вмр records to 24. The SumRangeFormula at 18 spans columns 20 to 25, which are
				// exactly these six cells under the one-column offset. Each subset is removed from
				// sapEx right after its selection, so the order of the steps decides what reaches
				// the remainder.
				var sapSe = sapEx.Where(f => f.UidSubSet == TblSapCalculationSet.ВмрМобилизация).ToArray();
				sapEx = sapEx.Except(sapSe).ToArray();

				// Sum over an empty selection is 0, so each of these cells receives a number even
				// when no record has the subset.
				obj[iterator, 19 + delta] = sapSe.Sum(f => f.Ammount);

				var sapEx11 = sapEx.Where(f => f.UidSubSet == TblSapCalculationSet.ВмрПереезд).ToArray();
				sapEx = sapEx.Except(sapEx11).ToArray();
				obj[iterator, 20+ delta] = sapEx11.Sum(f => f.Ammount);
				
				var sapEx1 = sapEx.Where(f => f.UidSubSet == TblSapCalculationSet.ВмрПередвижки).ToArray();
				sapEx = sapEx.Except(sapEx1).ToArray();
				obj[iterator, 21 + delta] = sapEx1.Sum(f => f.Ammount);

				var sapEx2 = sapEx.Where(f => f.UidSubSet == TblSapCalculationSet.ВмрМонтаж).ToArray();
				sapEx = sapEx.Except(sapEx2).ToArray();
				obj[iterator, 22 + delta] = sapEx2.Sum(f => f.Ammount);

				var sapEx8 = sapEx.Where(f => f.UidSubSet == TblSapCalculationSet.ВмрДемонтаж).ToArray();
				sapEx = sapEx.Except(sapEx8).ToArray();
				obj[iterator, 23 + delta] = sapEx8.Sum(f => f.Ammount);

				// Index 24 takes all Вмр amounts not claimed by the five subsets above. For
				// example, with 10 in ВмрМонтаж and 4 in an unlisted Вмр subset, index 22 gets 10
				// and index 24 gets 4.
				obj[iterator, 24 + delta] = sapEx.Sum(f => f.Ammount);

				// The Бурение direction total at index 25 adds twenty cells of the row. Sixteen
				// are the block totals at 51, 73, 94 and so on up to 370, read through columns one
				// higher. The other four are the single-amount cells 326, 327 and 349 and the
				// remainder at 371, read through columns 327, 328, 350 and 372.
				obj[iterator, 25 + delta] = "=INDIRECT(\"" + Help.GetColumnByNumber(52 + delta) + "\"&ROW())" +
				                            "+INDIRECT(\"" + Help.GetColumnByNumber(74 + delta) + "\"&ROW())" +
				                            "+INDIRECT(\"" + Help.GetColumnByNumber(95 + delta) + "\"&ROW())" +
				                            "+INDIRECT(\"" + Help.GetColumnByNumber(116 + delta) + "\"&ROW())" +
				                            "+INDIRECT(\"" + Help.GetColumnByNumber(137 + delta) + "\"&ROW())" +
				                            "+INDIRECT(\"" + Help.GetColumnByNumber(158 + delta) + "\"&ROW())" +
				                            "+INDIRECT(\"" + Help.GetColumnByNumber(179 + delta) + "\"&ROW())" +
				                            "+INDIRECT(\"" + Help.GetColumnByNumber(200 + delta) + "\"&ROW())" +
				                            "+INDIRECT(\"" + Help.GetColumnByNumber(221 + delta) + "\"&ROW())" +
				                            "+INDIRECT(\"" + Help.GetColumnByNumber(242 + delta) + "\"&ROW())" +
				                            "+INDIRECT(\"" + Help.GetColumnByNumber(263 + delta) + "\"&ROW())" +
				                            "+INDIRECT(\"" + Help.GetColumnByNumber(284 + delta) + "\"&ROW())" +
				                            "+INDIRECT(\"" + Help.GetColumnByNumber(305 + delta) + "\"&ROW())" +
				                            "+INDIRECT(\"" + Help.GetColumnByNumber(326 + delta) + "\"&ROW())" +
				                            "+INDIRECT(\"" + Help.GetColumnByNumber(327 + delta) + "\"&ROW())" +
				                            "+INDIRECT(\"" + Help.GetColumnByNumber(328 + delta) + "\"&ROW())" +
				                            "+INDIRECT(\"" + Help.GetColumnByNumber(349 + delta) + "\"&ROW())" +
				                            "+INDIRECT(\"" + Help.GetColumnByNumber(350 + delta) + "\"&ROW())" +
				                            "+INDIRECT(\"" + Help.GetColumnByNumber(371 + delta) + "\"&ROW())" +
				                            "+INDIRECT(\"" + Help.GetColumnByNumber(372 + delta) + "\"&ROW())";
				

				//Бурение
				var sapDrilX = sapDriling.Where(f => f.UidSubSet == TblSapCalculationSet.БурениеПодрядчикПоБурению ||
				                                     f.UidSubSet == TblSapCalculationSet.БурениеПодрядчик_ЗБС || 
				                                     f.UidSubSet == TblSapCalculationSet.БурениеПодрядчик_по_бурению_под_ключ || 
				                                     f.UidSubSet == TblSapCalculationSet.БурениеПодрядчик_ЗБС_под_ключ).ToArray();

				
				// sapDrilX holds the four main drilling-contractor subsets. sapDril1 holds the
				// БурениеАвиэс records, which are first attached to those contractors; only the
				// leftovers get their own block at Number + 53.
				var sapDril1 = sapDriling.Where(f => f.UidSubSet == TblSapCalculationSet.БурениеАвиэс).ToList();

                if (sapDrilX.Any())
			    {
                    // Each contractor name among the main subsets is looked up by exact match in
                    // ContrDrillAllEx, falling back to the entry named "(нет информации)". If
                    // neither exists, the group is skipped and its amounts stay in sapDriling,
                    // reaching the remainder at 371 unless a later subset filter claims them.
                    foreach (var valueTuple in sapDrilX.GroupBy(f => f.SapContractorName))
                    {
                        var cmpNameWorkDast = costContractors.ContrDrillAllEx
                            .FirstOrDefault(f => f.NameContractor == valueTuple.Key) 
                                              ?? costContractors.ContrDrillAllEx
                                                  .FirstOrDefault(f => f.NameContractor == "(нет информации)");
                        
                        // contractNum collects the WorkBreakdownStructure values of every record
                        // in sapDrilX, not only the current group's, so it holds the same values
                        // on every pass of the loop.
                        var contractNum = sapDrilX.GroupBy(f => f.WorkBreakdownStructure).Select(f => f.Key).ToArray();

                        if (cmpNameWorkDast != null)
                        {

                            // extra picks the БурениеАвиэс records that share one of those WBS
                            // values or carry the matched contractor's name. Records taken by an
                            // earlier pass were already removed from sapDril1, so they cannot be
                            // picked twice.
                            var extra = sapDril1.Where(f => 
	                            contractNum.Contains(f.WorkBreakdownStructure)
	                            || cmpNameWorkDast.NameContractor == f.SapContractorName).ToArray();
                            // Index 52 is assigned on every matched pass, so after the loop it
                            // holds the extra sum of the last matched contractor group.
                            obj[iterator, 52 + delta] = extra.Sum(f => f.Ammount);

                            // The contractor cell is Number + 26 + delta and receives the group
                            // amount plus the attached БурениеАвиэс amount. For example, Number 2,
                            // group 100, extra 15 and delta 0 put 115 at index 28. Assignment
                            // replaces any earlier value, so two names that both fall back to
                            // "(нет информации)" leave only the later sum in that cell.
                            obj[iterator, cmpNameWorkDast.Number + 26 + delta] = valueTuple.Sum(f => f.Ammount) + extra.Sum(f => f.Ammount);

                            // The group and its attached records both leave sapDriling, so no
                            // later block and not the remainder at 371 count them again.
                            sapDriling = sapDriling.Except(valueTuple).Except(extra).ToArray();
                            sapDril1 = sapDril1.Except(extra).ToList();
                        }
                    }

			    }
				
                // БурениеАвиэс records not attached to a main contractor are placed per contractor
                // from ContrDrillAviesNameContractor at Number + 53. Records with a null
                // contractor name are excluded here and so remain in sapDriling.
                if (sapDril1.Any())
                {
	                var sapDril1Ex = sapDril1.Where(f => f.SapContractorName != null);
	                foreach (var valueTuple in
		                sapDril1Ex.GroupBy(
			                f => f.SapContractorName))
	                {
		                var cmpNameWorkDast = costContractors.ContrDrillAviesNameContractor
			                                      .FirstOrDefault(f => f.NameContractor == valueTuple.Key)
		                                      ?? costContractors.ContrDrillAviesNameContractor
			                                      .FirstOrDefault(f => f.NameContractor == "(нет информации)");
		                
		                if (cmpNameWorkDast != null)
		                {
			                obj[iterator, cmpNameWorkDast.Number + 53 + delta] = valueTuple.Sum(f => f.Ammount);
			                // Only sapDriling is narrowed here, because sapDril1 is not read again
			                // after this loop.
			                sapDriling = sapDriling.Except(valueTuple).ToArray();
		                }
	                }
                }

                // Total for the main drilling contractors: columns 27 to 51 cover indices 26 to
                // 50, where Number + 26 lands for Number values 0 to 24.
                obj[iterator, 51 + delta] = string.Format(SumRangeFormula, Help.GetColumnByNumber(27 + delta),
					Help.GetColumnByNumber(51 + delta));

				// Total for the БурениеАвиэс block: columns 54 to 73 cover indices 53 to 72, used
				// by Number + 53.
				obj[iterator, 73 + delta] = string.Format(SumRangeFormula, Help.GetColumnByNumber(54 + delta),
					Help.GetColumnByNumber(73 + delta));

				// Each later contractor block repeats one pattern on the narrowed sapDriling. It
				// selects one or two subsets, groups them by SapContractorName, looks the name up
				// in its own costContractors list with the "(нет информации)" fallback, writes the
				// group sum at Number + base and removes the placed group. A SumRangeFormula total
				// follows the slots; here the list is ContrDrillWindow, the base is 74 and the
				// total sits at 94.
				var sapDrilX410 = sapDriling.Where(f => f.UidSubSet == TblSapCalculationSet.БурениеУслугиПоВырезкеокна)
					.ToArray();
				if (sapDrilX410 != null)
				{
					foreach (var valueTuple in
						sapDrilX410.GroupBy(f =>
							f.SapContractorName))
					{
						var cmpNameWorkDast = costContractors.ContrDrillWindow
							                      .FirstOrDefault(f => f.NameContractor == valueTuple.Key)
						                      ?? costContractors.ContrDrillWindow
							                      .FirstOrDefault(f => f.NameContractor == "(нет информации)");
						
						// A group with no match and no fallback entry is neither written nor
						// removed, so it flows on to later filters and finally to the remainder at
						// 371.
						if (cmpNameWorkDast != null)
						{
							obj[iterator, cmpNameWorkDast.Number + 74 + delta] =
								valueTuple.Sum(f => f.Ammount);
							sapDriling = sapDriling.Except(valueTuple).ToArray();
						}
					}
				}

				// The total spans columns 75 to 94, the indices 74 to 93 that Number + 74 fills.
				obj[iterator, 94 + delta] = string.Format(SumRangeFormula, Help.GetColumnByNumber(75 + delta),
					Help.GetColumnByNumber(94 + delta));


				// БурениеНнбТелеметрия records go to ContrDrillGzd slots at Number + 95, totalled
				// at 115.
				var sapDrilX350 = sapDriling.Where(f => f.UidSubSet == TblSapCalculationSet.БурениеНнбТелеметрия)
					.ToArray();

				if (sapDrilX350 != null)
				{
					foreach (var valueTuple in
						sapDrilX350.GroupBy(f =>
							f.SapContractorName))
					{
						var cmpNameWorkDast = costContractors.ContrDrillGzd
							                      .FirstOrDefault(f => f.NameContractor == valueTuple.Key)
						                      ?? costContractors.ContrDrillGzd
							                      .FirstOrDefault(f => f.NameContractor == "(нет информации)");
						
						if (cmpNameWorkDast != null)
						{
							obj[iterator, cmpNameWorkDast.Number + 95 + delta] =
								valueTuple.Sum(f => f.Ammount);
							sapDriling = sapDriling.Except(valueTuple).ToArray();
						}
					}
				}

				obj[iterator, 115 + delta] = string.Format(SumRangeFormula, Help.GetColumnByNumber(96 + delta),
					Help.GetColumnByNumber(115 + delta));

				// БурениеГис records go to ContrDrillGis slots at Number + 116, totalled at 136.
				var sapDrilX1 = sapDriling.Where(f => f.UidSubSet == TblSapCalculationSet.БурениеГис).ToArray();
				
				if (sapDrilX1 != null)
				{
					foreach (var valueTuple in
						sapDrilX1.GroupBy(f => f.SapContractorName))
					{
						var cmpNameWorkDast = costContractors.ContrDrillGis
							                      .FirstOrDefault(f => f.NameContractor == valueTuple.Key)
						                      ?? costContractors.ContrDrillGis
							                      .FirstOrDefault(f => f.NameContractor == "(нет информации)");
						if (cmpNameWorkDast != null)
						{
							obj[iterator, cmpNameWorkDast.Number + 116 + delta] =
								valueTuple.Sum(f => f.Ammount);
							sapDriling = sapDriling.Except(valueTuple).ToArray();
						}
					}
				}

				obj[iterator, 136 + delta] = string.Format(SumRangeFormula, Help.GetColumnByNumber(117 + delta),
					Help.GetColumnByNumber(136 + delta));
				// БурениеГти records go to ContrDrillGti slots at Number + 137, totalled at 157.
				var sapDrilX2 = sapDriling.Where(f => f.UidSubSet == TblSapCalculationSet.БурениеГти).ToArray();

				if (sapDrilX2 != null)
				{
					foreach (var valueTuple in
						sapDrilX2.GroupBy(f => f.SapContractorName))
					{
						var cmpNameWorkDast = costContractors.ContrDrillGti
							                      .FirstOrDefault(f => f.NameContractor == valueTuple.Key)
						                      ?? costContractors.ContrDrillGti
							                      .FirstOrDefault(f => f.NameContractor == "(нет информации)");

						if (cmpNameWorkDast != null)
						{
							obj[iterator, cmpNameWorkDast.Number + 137 + delta] =
								valueTuple.Sum(f => f.Ammount);
							sapDriling = sapDriling.Except(valueTuple).ToArray();
						}
					}
				}

				obj[iterator, 157 + delta] = string.Format(SumRangeFormula, Help.GetColumnByNumber(138 + delta),
					Help.GetColumnByNumber(157 + delta));

				// БурениеЦементирование records go to ContrDrillCement slots at Number + 158,
				// totalled at 178.
				var sapDrilX3 = sapDriling.Where(f =>
					f.UidSubSet == TblSapCalculationSet.БурениеЦементирование).ToArray();

				if (sapDrilX3 != null)
					foreach (var valueTuple in
						sapDrilX3.GroupBy(f => f.SapContractorName))
					{
						var cmpNameWorkDast = costContractors.ContrDrillCement
							                      .FirstOrDefault(f => f.NameContractor == valueTuple.Key)
						                      ?? costContractors.ContrDrillCement
							                      .FirstOrDefault(f => f.NameContractor == "(нет информации)");

						if (cmpNameWorkDast != null)
						{
							obj[iterator, cmpNameWorkDast.Number + 158 + delta] =
								valueTuple.Sum(f => f.Ammount);
							sapDriling = sapDriling.Except(valueTuple).ToArray();
						}
					}

				obj[iterator, 178 + delta] = string.Format(SumRangeFormula, Help.GetColumnByNumber(159 + delta),
					Help.GetColumnByNumber(178 + delta));

				// БурениеРастворноеСопровождение records go to ContrDrillFluidTransport slots at
				// Number + 179, totalled at 199.
				var sapDrilX4 = sapDriling.Where(f =>
					f.UidSubSet == TblSapCalculationSet.БурениеРастворноеСопровождение).ToArray();
				if (sapDrilX4 != null)
					foreach (var valueTuple in
						sapDrilX4.GroupBy(f => f.SapContractorName))
					{
						var cmpNameWorkDast = costContractors.ContrDrillFluidTransport
							                      .FirstOrDefault(f => f.NameContractor == valueTuple.Key)
						                      ?? costContractors.ContrDrillFluidTransport
							                      .FirstOrDefault(f => f.NameContractor == "(нет информации)");

						if (cmpNameWorkDast != null)
						{
							obj[iterator, cmpNameWorkDast.Number + 179 + delta] =
								valueTuple.Sum(f => f.Ammount);
							sapDriling = sapDriling.Except(valueTuple).ToArray();
						}
					}

				obj[iterator, 199 + delta] = string.Format(SumRangeFormula, Help.GetColumnByNumber(180 + delta),
					Help.GetColumnByNumber(199 + delta));

				// БурениеДолотноеСопровождение records go to ContrDrillBit slots at Number + 200,
				// totalled at 220.
				var sapDrilX5 = sapDriling.Where(f =>
					f.UidSubSet == TblSapCalculationSet.БурениеДолотноеСопровождение).ToArray();
				if (sapDrilX5 != null)
					foreach (var valueTuple in
						sapDrilX5.GroupBy(f => f.SapContractorName))
					{
						var cmpNameWorkDast = costContractors.ContrDrillBit
							                      .FirstOrDefault(f => f.NameContractor == valueTuple.Key)
						                      ?? costContractors.ContrDrillBit
							                      .FirstOrDefault(f => f.NameContractor == "(нет информации)");

						if (cmpNameWorkDast != null)
						{
							obj[iterator, cmpNameWorkDast.Number + 200 + delta] =
								valueTuple.Sum(f => f.Ammount);
							sapDriling = sapDriling.Except(valueTuple).ToArray();
						}
					}

				obj[iterator, 220 + delta] = string.Format(SumRangeFormula, Help.GetColumnByNumber(201 + delta),
					Help.GetColumnByNumber(220 + delta));

				// БурениеКерноотбор records go to ContrDrillKern slots at Number + 221, totalled
				// at 241.
				var sapDrilX6 = sapDriling.Where(f => f.UidSubSet == TblSapCalculationSet.БурениеКерноотбор).ToArray();
				if (sapDrilX6 != null)
					foreach (var valueTuple in
						sapDrilX6.GroupBy(f => f.SapContractorName))
					{
						var cmpNameWorkDast = costContractors.ContrDrillKern
							                      .FirstOrDefault(f => f.NameContractor == valueTuple.Key)
						                      ?? costContractors.ContrDrillKern
							                      .FirstOrDefault(f => f.NameContractor == "(нет информации)");

						if (cmpNameWorkDast != null)
						{
							obj[iterator, cmpNameWorkDast.Number + 221 + delta] =
								valueTuple.Sum(f => f.Ammount);
							sapDriling = sapDriling.Except(valueTuple).ToArray();
						}
					}

				obj[iterator, 241 + delta] = string.Format(SumRangeFormula, Help.GetColumnByNumber(222 + delta),
					Help.GetColumnByNumber(241 + delta));

				// Two subsets, БурениеОборудованиеМгрп and БурениеПодвескаХвостовика, share the
				// ContrDrillMgrp slots at Number + 242. Groups from both subsets with the same
				// contractor name form one group and one sum.
				var sapDrilX7 = sapDriling.Where(f =>
					f.UidSubSet == TblSapCalculationSet.БурениеОборудованиеМгрп
					|| f.UidSubSet == TblSapCalculationSet.БурениеПодвескаХвостовика).ToArray();
				if (sapDrilX7 != null)
					foreach (var valueTuple in
						sapDrilX7.GroupBy(f => f.SapContractorName))
					{
						var cmpNameWorkDast = costContractors.ContrDrillMgrp
							                      .FirstOrDefault(f => f.NameContractor == valueTuple.Key)
						                      ?? costContractors.ContrDrillMgrp
							                      .FirstOrDefault(f => f.NameContractor == "(нет информации)");

						if (cmpNameWorkDast != null)
						{
							obj[iterator, cmpNameWorkDast.Number + 242 + delta] =
								valueTuple.Sum(f => f.Ammount);
							sapDriling = sapDriling.Except(valueTuple).ToArray();
						}
					}

				obj[iterator, 262 + delta] = string.Format(SumRangeFormula, Help.GetColumnByNumber(243 + delta),
					Help.GetColumnByNumber(262 + delta));

				// БурениеПеревозкаХранениеУтилизация records go to ContrDrillShlam slots at Number
				// + 263, totalled at 283.
				var sapDrilX8 = sapDriling.Where(f =>
					f.UidSubSet == TblSapCalculationSet.БурениеПеревозкаХранениеУтилизация).ToArray();
				if (sapDrilX8 != null)
					foreach (var valueTuple in
						sapDrilX8.GroupBy(f => f.SapContractorName))
					{
						var cmpNameWorkDast = costContractors.ContrDrillShlam
							                      .FirstOrDefault(f => f.NameContractor == valueTuple.Key)
						                      ?? costContractors.ContrDrillShlam
							                      .FirstOrDefault(f => f.NameContractor == "(нет информации)");

						if (cmpNameWorkDast != null)
						{
							obj[iterator, cmpNameWorkDast.Number + 263 + delta] =
								valueTuple.Sum(f => f.Ammount);
							sapDriling = sapDriling.Except(valueTuple).ToArray();
						}
					}

				obj[iterator, 283 + delta] = string.Format(SumRangeFormula, Help.GetColumnByNumber(264 + delta),
					Help.GetColumnByNumber(283 + delta));

				// БурениеПодрядчикПоСупервайзингу records go to ContrDrillSupervise slots at
				// Number + 284, totalled at 304.
				var sapDrilX9 = sapDriling.Where(f =>
					f.UidSubSet == TblSapCalculationSet.БурениеПодрядчикПоСупервайзингу).ToArray();
				if (sapDrilX9 != null)
					foreach (var valueTuple in
						sapDrilX9.GroupBy(f => f.SapContractorName))
					{
						var cmpNameWorkDast = costContractors.ContrDrillSupervise
							                      .FirstOrDefault(f => f.NameContractor == valueTuple.Key)
						                      ?? costContractors.ContrDrillSupervise
							                      .FirstOrDefault(f => f.NameContractor == "(нет информации)");

						if (cmpNameWorkDast != null)
						{
							obj[iterator, cmpNameWorkDast.Number + 284 + delta] =
								valueTuple.Sum(f => f.Ammount);
							sapDriling = sapDriling.Except(valueTuple).ToArray();
						}
					}

				obj[iterator, 304 + delta] = string.Format(SumRangeFormula, Help.GetColumnByNumber(285 + delta),
					Help.GetColumnByNumber(304 + delta));

				#region Мто

				// The MTO step selects by the IsSubsetMto flag instead of by subset. It takes
				// every still unplaced drilling record with that flag out of sapDriling, whatever
				// its subset. Named subsets go to every second index from 305 to 315, and the
				// indices between them receive ТЗР shares further down.
				var sapWorks = sapDriling.Where(f => f.IsSubsetMto).ToArray();
				sapDriling = sapDriling.Except(sapWorks).ToArray();

				var sapWorksMil = sapWorks.Where(f =>
					f.UidSubSet == TblSapCalculationSet.БурениеМтоОбсТрубаИОснастка).ToArray();
				sapWorks = sapWorks.Except(sapWorksMil).ToArray();
				// Each named MTO subset is removed from sapWorks after its selection, and its
				// array is kept for the ТЗР weighting below.
				obj[iterator, 305 + delta] = sapWorksMil.Sum(f => f.Ammount);

				var sapWork1 = sapWorks.Where(f => f.UidSubSet == TblSapCalculationSet.БурениеМТО_ДизТопливо)
					.ToArray();
				sapWorks = sapWorks.Except(sapWork1).ToArray();
				obj[iterator, 307 + delta] = sapWork1.Sum(f => f.Ammount);

				var sapWork2 = sapWorks.Where(f => f.UidSubSet == TblSapCalculationSet.БурениеМТО_Цемент)
					.ToArray();
				sapWorks = sapWorks.Except(sapWork2).ToArray();
				obj[iterator, 309 + delta] = sapWork2.Sum(f => f.Ammount);

				var sapWork3 = sapWorks.Where(f => f.UidSubSet == TblSapCalculationSet.БурениеМТО_Протектор)
					.ToArray();
				sapWorks = sapWorks.Except(sapWork3).ToArray();
				obj[iterator, 311 + delta] = sapWork3.Sum(f => f.Ammount);

				var sapWork4 = sapWorks.Where(f => f.UidSubSet == TblSapCalculationSet.БурениеМТО_Галит)
					.ToArray();
				sapWorks = sapWorks.Except(sapWork4).ToArray();
				obj[iterator, 313 + delta] = sapWork4.Sum(f => f.Ammount);

				var sapWork5 = sapWorks.Where(f =>
					f.UidSubSet == TblSapCalculationSet.БурениеМТО_НефтьНаТехничекиеНужды).ToArray();
				sapWorks = sapWorks.Except(sapWork5).ToArray();
				obj[iterator, 315 + delta] = sapWork5.Sum(f => f.Ammount);

				// Index 316 takes the drilling MTO records left after the six named subsets.
				obj[iterator, 316 + delta] = sapWorks.Sum(f => f.Ammount);
				#endregion

				// The drilling MTO total spans columns 306 to 325, indices 305 to 324, so it
				// includes both the amounts and the ТЗР shares at 306 to 314.
				obj[iterator, 325 + delta] =
					string.Format(SumRangeFormula, Help.GetColumnByNumber(306 + delta),
						Help.GetColumnByNumber(325 + delta));

				// The two transport subsets are not split by contractor: each is removed whole
				// from sapDriling and summed into 326 and 327.
				var sapDs = sapDriling.Where(f => f.UidSubSet == TblSapCalculationSet.БурениеАвиаПеревозкиЗаСчетЗаказчика)
					.ToArray();
				sapDriling = sapDriling.Except(sapDs).ToArray();
				obj[iterator, 326 + delta] = sapDs.Sum(f => f.Ammount);

				sapDs = sapDriling.Where(f => f.UidSubSet == TblSapCalculationSet.БурениеВодныеПеревозкиЗаСчетЗаказчика)
					.ToArray();
				sapDriling = sapDriling.Except(sapDs).ToArray();
				obj[iterator, 327 + delta] = sapDs.Sum(f => f.Ammount);
				
				// БурениеКонсультационные_услуги_НТЦ records are placed per contractor from
				// ContrDrillNtz at Number + 328, totalled at 348. Only matched groups leave
				// sapDriling.
				sapDs= sapDriling.Where(f => f.UidSubSet == TblSapCalculationSet.БурениеКонсультационные_услуги_НТЦ)
					.ToArray();
				
				if (sapDs != null)
					foreach (var valueTuple in
						sapDs.GroupBy(f => f.SapContractorName))
					{
						var cmpNameWorkDast = costContractors.ContrDrillNtz
							                      .FirstOrDefault(
								                      f => f.NameContractor == valueTuple.Key)
						                      ?? costContractors.ContrDrillNtz
							                      .FirstOrDefault(f => f.NameContractor == "(нет информации)");

						if (cmpNameWorkDast != null)
						{
							obj[iterator, cmpNameWorkDast.Number + delta + 328] = valueTuple.Sum(f => f.Ammount);
							sapDriling = sapDriling.Except(valueTuple).ToArray();
						}
					}

				obj[iterator, 348 + delta] = string.Format(SumRangeFormula, Help.GetColumnByNumber(329 + delta),
					Help.GetColumnByNumber(348 + delta));

				// БурениеЭкологическиеПлатежиВБюджет is summed whole into index 349 with no
				// contractor split.
				sapDs = sapDriling.Where(f => f.UidSubSet == TblSapCalculationSet.БурениеЭкологическиеПлатежиВБюджет).ToArray();
				sapDriling = sapDriling.Except(sapDs).ToArray();
				obj[iterator, 349 + delta] = sapDs.Sum(f => f.Ammount);

				// БурениеПроектная_документация records are placed per contractor from
				// ContrDrillDoc at Number + 350, totalled at 370.
				sapDs= sapDriling.Where(f => f.UidSubSet == TblSapCalculationSet.БурениеПроектная_документация)
					.ToArray();

				if (sapDs != null)
					foreach (var valueTuple in
						sapDs.GroupBy(f => f.SapContractorName))
					{
						var cmpNameWorkDast = costContractors.ContrDrillDoc
							                      .FirstOrDefault(
								                      f => f.NameContractor == valueTuple.Key)
						                      ?? costContractors.ContrDrillDoc
							                      .FirstOrDefault(f => f.NameContractor == "(нет информации)");

						if (cmpNameWorkDast != null)
						{
							obj[iterator, cmpNameWorkDast.Number + delta + 350] = valueTuple.Sum(f => f.Ammount);
							sapDriling = sapDriling.Except(valueTuple).ToArray();
						}
					}

				obj[iterator, 370 + delta] = string.Format(SumRangeFormula, Help.GetColumnByNumber(351 + delta),
					Help.GetColumnByNumber(370 + delta));
				
				// Index 371 collects every drilling record that no step above removed, including
				// groups whose contractor name had neither a slot nor a fallback entry.
				obj[iterator, 371 + delta] = sapDriling.Sum(f => f.Ammount);

				// The Освоение direction total at 372 adds nine cells. They are the six
				// contractor-block totals (393, 414, 435, 456, 477, 498), the MTO total at 519,
				// the supervision total at 540 and the remainder at 541. The Оборудование cell at
				// 542 is not among them; the overall formula at 14 reaches it through its own
				// total at 547.
				obj[iterator, 372 + delta] = "=INDIRECT(\"" + Help.GetColumnByNumber(394 + delta) + "\"&ROW())" +
				                             "+INDIRECT(\"" + Help.GetColumnByNumber(415 + delta) + "\"&ROW())" +
				                             "+INDIRECT(\"" + Help.GetColumnByNumber(436 + delta) + "\"&ROW())" +
				                             "+INDIRECT(\"" + Help.GetColumnByNumber(457 + delta) + "\"&ROW())" +
				                             "+INDIRECT(\"" + Help.GetColumnByNumber(478 + delta) + "\"&ROW())" +
				                             "+INDIRECT(\"" + Help.GetColumnByNumber(499 + delta) + "\"&ROW())" +
				                             "+INDIRECT(\"" + Help.GetColumnByNumber(520 + delta) + "\"&ROW())" +
				                             "+INDIRECT(\"" + Help.GetColumnByNumber(541 + delta) + "\"&ROW())" +
				                             "+INDIRECT(\"" + Help.GetColumnByNumber(542 + delta) + "\"&ROW())";

				
				#region Освоение

				// The Освоение blocks use the same lookup pattern on sapOsv. Two subsets share the
				// ContrOsvTkrs slots at Number + 373, totalled at 393.
				var sapOsvEx = sapOsv.Where(f =>
					f.UidSubSet == TblSapCalculationSet.ОсвоениеСтоимостьУслугБригадОсвоенияТкрс
					|| f.UidSubSet == TblSapCalculationSet.ОсвоениеКРС_ГТМ).ToArray();

				if (sapOsvEx != null)
					foreach (var valueTuple in
						sapOsvEx.GroupBy(f => f.SapContractorName))
					{
						var cmpNameWorkDast = costContractors.ContrOsvTkrs
							                      .FirstOrDefault(f => f.NameContractor == valueTuple.Key)
						                      ?? costContractors.ContrOsvTkrs
							                      .FirstOrDefault(f => f.NameContractor == "(нет информации)");

						if (cmpNameWorkDast != null)
						{
							obj[iterator, cmpNameWorkDast.Number + 373 + delta] =
								valueTuple.Sum(f => f.Ammount);
							sapOsv = sapOsv.Except(valueTuple).ToArray();
						}
					}

				obj[iterator, 393 + delta] = string.Format(SumRangeFormula, Help.GetColumnByNumber(374 + delta),
					Help.GetColumnByNumber(393 + delta));

				// Jet-pump subset records go to ContrOsvJetPumps slots at Number + 394, totalled
				// at 414.
				var sapOsvEx1 = sapOsv.Where(f =>
					f.UidSubSet == TblSapCalculationSet.ОсвоениеОсвоениеСкважинСтруйнымиНасосами).ToArray();
				if (sapOsvEx1 != null)
					foreach (var valueTuple in
						sapOsvEx1.GroupBy(f => f.SapContractorName))
					{
						var cmpNameWorkDast = costContractors.ContrOsvJetPumps
							                      .FirstOrDefault(f => f.NameContractor == valueTuple.Key)
						                      ?? costContractors.ContrOsvJetPumps
							                      .FirstOrDefault(f => f.NameContractor == "(нет информации)");

						if (cmpNameWorkDast != null)
						{
							obj[iterator, cmpNameWorkDast.Number + 394 + delta] =
								valueTuple.Sum(f => f.Ammount);
							sapOsv = sapOsv.Except(valueTuple).ToArray();
						}
					}

				obj[iterator, 414 + delta] = string.Format(SumRangeFormula, Help.GetColumnByNumber(395 + delta),
					Help.GetColumnByNumber(414 + delta));

				// Records of this single subset go to ContrOsvOpz slots at Number + 415, totalled
				// at 435.
				var sapOsvEx2 = sapOsv.Where(f =>
					f.UidSubSet ==
					TblSapCalculationSet.ОсвоениеУслугиПоГлушениюПриготовлениюРаствораГлушенияТчРастворПромывкеОпз)
					.ToArray();
				if (sapOsvEx2 != null)
					foreach (var valueTuple in
						sapOsvEx2.GroupBy(f => f.SapContractorName))
					{
						var cmpNameWorkDast = costContractors.ContrOsvOpz
							                      .FirstOrDefault(f => f.NameContractor == valueTuple.Key)
						                      ?? costContractors.ContrOsvOpz
							                      .FirstOrDefault(f => f.NameContractor == "(нет информации)");

						if (cmpNameWorkDast != null)
						{
							obj[iterator, cmpNameWorkDast.Number + 415 + delta] =
								valueTuple.Sum(f => f.Ammount);
							sapOsv = sapOsv.Except(valueTuple).ToArray();
						}
					}

				obj[iterator, 435 + delta] = string.Format(SumRangeFormula, Help.GetColumnByNumber(416 + delta),
					Help.GetColumnByNumber(435 + delta));

				// Records of this subset go to ContrOsvGis slots at Number + 436, totalled at 456.
				var sapOsvEx3 = sapOsv.Where(f =>
					f.UidSubSet == TblSapCalculationSet.ОсвоениеСтоимостьГисПриОсвоенииВключаяПерфорацию)
					.ToArray();
				if (sapOsvEx3 != null)
					foreach (var valueTuple in
						sapOsvEx3.GroupBy(f => f.SapContractorName))
					{
						var cmpNameWorkDast = costContractors.ContrOsvGis
							                      .FirstOrDefault(f => f.NameContractor == valueTuple.Key)
						                      ?? costContractors.ContrOsvGis
							                      .FirstOrDefault(f => f.NameContractor == "(нет информации)");

						if (cmpNameWorkDast != null)
						{
							obj[iterator, cmpNameWorkDast.Number + 436 + delta] =
								valueTuple.Sum(f => f.Ammount);
							sapOsv = sapOsv.Except(valueTuple).ToArray();
						}
					}

				obj[iterator, 456 + delta] = string.Format(SumRangeFormula, Help.GetColumnByNumber(437 + delta),
					Help.GetColumnByNumber(456 + delta));

				// ГрпГрп records from the shared pool go to ContrOsvGrp slots at Number + 457,
				// totalled at 477.
				var sapOsvEx4 = sapOsv.Where(f =>
					f.UidSubSet == TblSapCalculationSet.ГрпГрп
					).ToArray();
				if (sapOsvEx4 != null)
					foreach (var valueTuple in
						sapOsvEx4.GroupBy(f => f.SapContractorName))
					{
						var cmpNameWorkDast = costContractors.ContrOsvGrp
							                      .FirstOrDefault(f => f.NameContractor == valueTuple.Key)
						                      ?? costContractors.ContrOsvGrp
							                      .FirstOrDefault(f => f.NameContractor == "(нет информации)");

						if (cmpNameWorkDast != null)
						{
							obj[iterator, cmpNameWorkDast.Number + 457 + delta] =
								valueTuple.Sum(f => f.Ammount);
							sapOsv = sapOsv.Except(valueTuple).ToArray();
						}
					}

				obj[iterator, 477 + delta] = string.Format(SumRangeFormula, Help.GetColumnByNumber(458 + delta),
					Help.GetColumnByNumber(477 + delta));

				// ОсвоениеЗатратыНаГнкт records go to ContrOsvGnkt slots at Number + 478, totalled
				// at 498.
				var sapOsvEx5 = sapOsv.Where(f =>
					f.UidSubSet == TblSapCalculationSet.ОсвоениеЗатратыНаГнкт
					).ToArray();
				if (sapOsvEx5 != null)
					foreach (var valueTuple in
						sapOsvEx5.GroupBy(f => f.SapContractorName))
					{
						var cmpNameWorkDast = costContractors.ContrOsvGnkt
							                      .FirstOrDefault(f => f.NameContractor == valueTuple.Key)
						                      ?? costContractors.ContrOsvGnkt
							                      .FirstOrDefault(f => f.NameContractor == "(нет информации)");

						if (cmpNameWorkDast != null)
						{
							obj[iterator, cmpNameWorkDast.Number + 478 + delta] =
								valueTuple.Sum(f => f.Ammount);
							sapOsv = sapOsv.Except(valueTuple).ToArray();
						}
					}

				obj[iterator, 498 + delta] = string.Format(SumRangeFormula, Help.GetColumnByNumber(479 + delta),
					Help.GetColumnByNumber(498 + delta));

				#region OsvMto

				// Освоение MTO works like the drilling MTO step. IsSubsetMto records leave sapOsv,
				// named subsets go to every second index from 499 to 509, and their ТЗР shares go
				// to the cells between them.
				sapWorks = sapOsv.Where(f => f.IsSubsetMto).ToArray();
				sapOsv = sapOsv.Except(sapWorks).ToArray();

				var sapOsv1 = sapWorks.Where(f =>
					f.UidSubSet == TblSapCalculationSet.ОсвоениеМтоЖидкостьДляГлушения).ToArray();
				sapWorks = sapWorks.Except(sapOsv1).ToArray();
				obj[iterator, 499 + delta] = sapOsv1.Sum(f => f.Ammount);

				var sapOsv2 = sapWorks.Where(f =>
					f.UidSubSet == TblSapCalculationSet.ОсвоениеМтоЖидкостьДляГлушения).ToArray();
				sapWorks = sapWorks.Except(sapOsv2).ToArray();
				obj[iterator, 501 + delta] = sapOsv2.Sum(f => f.Ammount);

				var sapOsv3 = sapWorks.Where(f =>
					f.UidSubSet == TblSapCalculationSet.ГрпМтоКварцевыйПесок).ToArray();
				sapWorks = sapWorks.Except(sapOsv3).ToArray();
				obj[iterator, 503 + delta] = sapOsv3.Sum(f => f.Ammount);

				var sapOsv4 = sapWorks.Where(f =>
					f.UidSubSet == TblSapCalculationSet.ГрпСтоимостьПроппанта).ToArray();
				sapWorks = sapWorks.Except(sapOsv4).ToArray();
				obj[iterator, 505 + delta] = sapOsv4.Sum(f => f.Ammount);

				var sapOsv5 = sapWorks.Where(f =>
					f.UidSubSet == TblSapCalculationSet.ОсвоениеМтоКислотаСоляная).ToArray();
				sapWorks = sapWorks.Except(sapOsv5).ToArray();
				obj[iterator, 507 + delta] = sapOsv5.Sum(f => f.Ammount);

				var sapOsv6 = sapWorks.Where(f =>
					f.UidSubSet == TblSapCalculationSet.ОсвоениеМтоПакер).ToArray();
				sapWorks = sapWorks.Except(sapOsv6).ToArray();
				obj[iterator, 509 + delta] = sapOsv6.Sum(f => f.Ammount);

				// tempValue is the sum of every Item2 in mtoTzr and feeds the drilling share
				// cells. tempValue1 is the sum of every Item3 and feeds the Освоение share cells.
				var tempValue = mtoTzr.Sum(f => f.Item2);
				var tempValue1 = mtoTzr.Sum(f => f.Item3);

				//Распределение по ТМЗ остальных
				var sumMto = sapWorksMil.Sum(f => f.Ammount) +
				                sapWork1.Sum(f => f.Ammount) +
				                sapWork2.Sum(f => f.Ammount) +
				                sapWork3.Sum(f => f.Ammount) +
				                sapWork4.Sum(f => f.Ammount);
				
				// The drilling ТЗР total is split in proportion to five named MTO subsets. For
				// example, tempValue 100 with sapWorksMil 300 and sapWork1 100 gives sumMto 400,
				// so 306 gets 100 / 400 × 300 = 75, 308 gets 25 and 310 to 314 get 0.
				// БурениеМТО_НефтьНаТехничекиеНужды and the remainder at 316 take no share.
				if (sumMto > 0)
				{
					obj[iterator, 306 + delta] = tempValue / sumMto * sapWorksMil.Sum(f => f.Ammount);
					obj[iterator, 308 + delta] = tempValue / sumMto * sapWork1.Sum(f => f.Ammount);
					obj[iterator, 310 + delta] = tempValue / sumMto * sapWork2.Sum(f => f.Ammount);
					obj[iterator, 312 + delta] = tempValue / sumMto * sapWork3.Sum(f => f.Ammount);
					obj[iterator, 314 + delta] = tempValue / sumMto * sapWork4.Sum(f => f.Ammount);
				}
				else
				{
					// When sumMto is zero or negative there is nothing to weight by. The whole ТЗР
					// total goes to 306, cells 308 to 314 are left as they were, and no division
					// by zero occurs.
					obj[iterator, 306 + delta] = tempValue;
				}

				var sumMtoOsv = sapOsv1.Sum(f => f.Ammount) + 
				                sapOsv2.Sum(f => f.Ammount) + 
				                sapOsv3.Sum(f => f.Ammount) + 
				                sapOsv4.Sum(f => f.Ammount) + 
				                sapOsv5.Sum(f => f.Ammount) +
				                sapOsv6.Sum(f => f.Ammount);
				
				// The Освоение ТЗР total is split the same way over the six named Освоение MTO
				// subsets into every second index from 500 to 510.
				if (sumMtoOsv > 0)
				{
					obj[iterator, 500 + delta] = tempValue1 / sumMtoOsv * sapOsv1.Sum(f => f.Ammount);
					obj[iterator, 502 + delta] = tempValue1 / sumMtoOsv * sapOsv2.Sum(f => f.Ammount);
					obj[iterator, 504 + delta] = tempValue1 / sumMtoOsv * sapOsv3.Sum(f => f.Ammount);
					obj[iterator, 506 + delta] = tempValue1 / sumMtoOsv * sapOsv4.Sum(f => f.Ammount);
					obj[iterator, 508 + delta] = tempValue1 / sumMtoOsv * sapOsv5.Sum(f => f.Ammount);
					obj[iterator, 510 + delta] = tempValue1 / sumMtoOsv * sapOsv6.Sum(f => f.Ammount);
				}
				else
				{
					// Without a positive base, the whole Освоение ТЗР total lands at index 500.
					obj[iterator, 500 + delta] = tempValue1;
				}

				// Index 511 takes the Освоение MTO records left after the six named subsets.
				obj[iterator, 511 + delta] = sapWorks.Sum(f => f.Ammount);

				// The Освоение MTO total spans columns 500 to 519, indices 499 to 518, covering
				// the amounts, the shares and the remainder at 511.
				obj[iterator, 519 + delta] =
					string.Format(SumRangeFormula, Help.GetColumnByNumber(500 + delta),
						Help.GetColumnByNumber(519 + delta));

				#endregion

				// The Освоение and Грп supervision subsets share the ContrOsvSupervise slots at
				// Number + 520, totalled at 540.
				var sapNadzor = sapOsv.Where(f =>
					f.UidSubSet == TblSapCalculationSet.ОсвоениеПодрядчикПоСупервайзингу
					|| f.UidSubSet == TblSapCalculationSet.ГрпСупервайзинг
				).ToArray();
				if (sapNadzor != null)
					foreach (var valueTuple in
						sapNadzor.GroupBy(f =>
							f.SapContractorName))
					{
						var cmpNameWorkDast = costContractors.ContrOsvSupervise
							                      .FirstOrDefault(f => f.NameContractor == valueTuple.Key)
						                      ?? costContractors.ContrOsvSupervise
							                      .FirstOrDefault(f => f.NameContractor == "(нет информации)");

						if (cmpNameWorkDast != null)
						{
							obj[iterator, cmpNameWorkDast.Number + 520 + delta] =
								valueTuple.Sum(f => f.Ammount);
							sapOsv = sapOsv.Except(valueTuple).ToArray();
						}
					}

				obj[iterator, 540 + delta] = string.Format(SumRangeFormula, Help.GetColumnByNumber(521 + delta),
					Help.GetColumnByNumber(540 + delta));

				// Index 541 takes every Освоение or Грп record that no block removed, including
				// unmatched contractor groups.
				obj[iterator, 541 + delta] = sapOsv.Sum(f => f.Ammount);

				// All Оборудование amounts go to this single cell.
				obj[iterator, 542 + delta] = sapPrep.Sum(f => f.Ammount);

				// The Оборудование total spans columns 543 to 547, indices 542 to 546; this method
				// fills only 542.
				obj[iterator, 547 + delta] = string.Format(SumRangeFormula, Help.GetColumnByNumber(543 + delta),
					Help.GetColumnByNumber(547 + delta));

				#endregion
					
				// Подготовка площадки
				var sapPrepEx = sapPrepAlt.ToList();
				// Site preparation contractors, base index 548, total at 562. The amounts are not
				// removed from sapPrepAlt, which is no longer used afterwards.
				if (sapPrepEx.Any())
				{
					// Groups are looked up in ContrPreprSite with the same fallback. Since this
					// block has no remainder cell, an unmatched group is simply not written.
					foreach (var valueTuple in
						sapPrepEx.GroupBy(f => f.SapContractorName))
					{
						var cmpNameWorkDast = costContractors.ContrPreprSite
							                      .FirstOrDefault(f => f.NameContractor == valueTuple.Key)
						                      ?? costContractors.ContrPreprSite
							                      .FirstOrDefault(f => f.NameContractor == "(нет информации)");

						if (cmpNameWorkDast != null)
						{
							// For example, Number 4 with delta 0 puts that contractor's sum at
							// index 552.
							obj[iterator, cmpNameWorkDast.Number + 548 + delta] =
								valueTuple.Sum(f => f.Ammount);
						}
					}
				}
				
				// The ПодготовкаПлощадки total spans columns 549 to 562, indices 548 to 561, where
				// Number + 548 lands.
				obj[iterator, 562 + delta] =
					string.Format(SumRangeFormula, Help.GetColumnByNumber(549 + delta),
						Help.GetColumnByNumber(562 + delta));
				
				// Written last, index 523 holds every record that belonged to none of the sets
				// split out above, with the МТО ТЗР subsets already excluded.
				obj[iterator, 523 + delta] = tempSaps.Sum(f => f.Ammount);
			}

			#endregion			

		}

		#endregion

		#endregion
	}
}
