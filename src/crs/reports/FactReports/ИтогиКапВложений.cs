/*
 * Builds a monthly Excel report of contractor capital-investment costs from the rows returned by
 * CRS_ReportHelper.GetContractorCostsByObjects. Sheet 2 gets three tables, for the НК, ЗБС and
 * КНСТ drill types of the drilling-contractor subset, and sheets 3 to 7 each get one table for
 * another service subset. DoCostsServices writes each table and fills one pie per company, then
 * returns ranges that feed a summary pie on sheet 1. Contractor rows are grouped and named by
 * GroupCosts. When fewer than the six listed companies have data, the charts of the missing ones
 * are deleted and the rest are moved up into a compact layout.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using crs.Helpers;
using crs.model.Reports;
using Crs.Db;
using Smb = Crs.Db.Integration.Smb;
using crs.Api;
using LinqToDB.Common;
using NLog;

namespace crs.reports.FactReports
{
	/// <summary>
	/// Excel report whose template is chosen by GetReportTemplate and whose workbook is filled by
	/// DoBuildReport.
	/// </summary>
	[ReportGuid("{FC46BE61-61CD-4CB4-A8BC-205AB05BD4AB}")]
	sealed class ИтогиКапВложений : CrsExcelReportBuilderBase
	{
		public override string GetReportTemplate() { return "Итоги кап вложений.xlsx"; }

		/// <summary>
		/// Company map whose Item2 is used in GroupCosts as the display name for a mapped
		/// SmbContractorId.
		/// </summary>
		private readonly System.Collections.Generic.IDictionary<Guid, Tuple<Guid, string>> _companiesNames 
			= CRS_ReportHelper.CreateCompany2RootMap();

		/// <summary>
		/// Fixed company order: it sets the row order of every per-company table and the chart
		/// offsets in DoCostsServices, and its indexes match _namesDzos.
		/// </summary>
		private readonly Guid[] _dzOs =
		{
			Smb.company.PeldaniaХантос,
			Smb.company.PeldaniaRenvanex,
			Smb.company.PeldaniaМуравленко,
			Smb.company.PeldaniaВосток,
			Smb.company.PeldaniaОренбург,
			Smb.company.PeldaniaНовыйПорт,
		};
		/// <summary>
		/// Chart name per company, equal to the company's 1-based position in _dzOs, which is the
		/// offset DoCostsServices adds to its starting chartNum.
		/// </summary>
		private readonly System.Collections.Generic.Dictionary<Guid, string> _chartNames = new	System.Collections.Generic.Dictionary<Guid, string>
		{
			{Smb.company.PeldaniaХантос, "1"},
			{Smb.company.PeldaniaRenvanex, "2"},
			{Smb.company.PeldaniaМуравленко, "3"},
			{Smb.company.PeldaniaВосток, "4"},
			{Smb.company.PeldaniaОренбург, "5"},
			{Smb.company.PeldaniaНовыйПорт, "6"},
		};
		/// <summary>
		/// Short company names, parallel by index to _dzOs.
		/// </summary>
		private readonly string[] _namesDzos = { "Valdefen", "ННГ", "МН", "Восток", "Оренбург", "Ямал" };

		protected override void DoBuildReport(CrsContext ctx, Object workbook, DateTime startDateInclusive, DateTime finalDateExclusive,
			System.Linq.IQueryable<Guid> objects, Guid objectsType, ReportBuilderArg stages)
		{
			TraceInformation($"DoBuildReport Итоги кап вложений");

			try
			{
				// One fetch supplies every table; each section below only filters this array.
				var dt = CRS_ReportHelper.GetContractorCostsByObjects(ctx, objects, objectsType, Identity, startDateInclusive,
					finalDateExclusive
				);

				// Distinct companies that have any row; the chart titles and the pruning step
				// below both use this count.
				var committedDzOs //Коды ДО, по которым есть данные
					= dt.GroupBy(f => f.SapDzoCode).Select(f => new Guid(f.Key)).ToArray();

				// The three drill-type subsets are only used for the sheet 2 tables; sheets 3 to 7
				// filter dt directly by subset.
				var kst = dt.Where(f => SppHelper.GetDrillTypeFromSpp(f.WorkBreakdownStructure) == DrillTypeEnum.КНСТ).ToArray();
				var nk = dt.Where(f => SppHelper.GetDrillTypeFromSpp(f.WorkBreakdownStructure) == DrillTypeEnum.НК).ToArray();
				var zbs = dt.Where(f => SppHelper.GetDrillTypeFromSpp(f.WorkBreakdownStructure) == DrillTypeEnum.ЗБС).ToArray();

				var year = startDateInclusive.Year;
				var month = startDateInclusive.Month;

				// The month and year of the start date go into fixed cells of the template, which
				// the header formulas on sheet 2 read from AE1 and AF1.
				var ws = GetWorksheet(1);

				SetExcelValue(ws, "O1", month); 
				SetExcelValue(ws, "P1", year);
				SetPrintArea(ws, "A1:N77");
				var writed = GetWorksheet(2);
				SeriesInf vals;
				var wrk1Sets = nk.Where(f => f.UidSubSet == TblSapCalculationSet.БурениеПодрядчикПоБурению).ToArray();
				// The chart base 1 gives per-company charts "1" to "6" for this table; 11 and 21
				// below give "11" to "16" and "21" to "26", the names the pruning step deletes on
				// sheet 2.
				vals = DoCostsServices(workbook, writed, wrk1Sets, new[] { "N", "O", "P", "Q", "R" }, 1);
				
				SetExcelValue(writed, "AE1", month); 
				SetExcelValue(writed, "AF1", year);

				// Called before the chart calls, which take no sheet argument.
				GetWorksheet(1);
				ChangeChartName("Drill", string.Format("Факт выполнения объемов работ по буровым подрядчикам за {0}-й мес. {1}г., тыс.руб.\nбез НДС  ({2} ДО)", 
					month, year, committedDzOs.Length));
				// Values and XValues stay null when the subset has no rows; the last argument
				// equals the sheet the table was written to, here 2.
				AddPie3DChartData("Drill", vals.Values, vals.XValues, 2);
				
				writed = GetWorksheet(2);
				var wrk2Sets = zbs
					.Where(f => f.UidSubSet == TblSapCalculationSet.БурениеПодрядчикПоБурению)
					.ToArray();
				// Second table on sheet 2, in columns T to X, beside the first so the three tables
				// do not overlap.
				vals = DoCostsServices(workbook, writed, wrk2Sets, new[] {"T", "U", "V", "W", "X"}, 11);
				GetWorksheet(1);
				ChangeChartName("ZBS", string.Format("Факт выполнения объемов работ подрядчиков по ЗБС за {0}-й мес.\n{1}г., тыс.руб. без НДС ({2} ДО)", 
					month, year, committedDzOs.Length));
				AddPie3DChartData("ZBS", vals.Values, vals.XValues, 2);

				writed = GetWorksheet(2);
				var wrk3Sets = kst.Where(f => f.UidSubSet == TblSapCalculationSet.БурениеПодрядчикПоБурению).ToArray();
				vals = DoCostsServices(workbook, writed, wrk3Sets, new[] { "Z", "AA", "AB", "AC", "AD" }, 21);
				GetWorksheet(1);
				ChangeChartName("GRR", string.Format("Факт выполнения объемов работ подрядчиков по ГРР за {0}-й мес.\n {1}г., тыс.руб.без НДС ({2} ДО)",
					month, year, committedDzOs.Length));
				AddPie3DChartData("GRR", vals.Values, vals.XValues, 2);

				writed = GetWorksheet(2);
				SetPrintArea(writed, "A1:M102");

#region Цементирование

				// Sheets 3 to 7 each repeat one pattern: filter by subset, write the table to G..K
				// starting at chart 1, stamp month and year, title and fill the summary pie on
				// sheet 1, then set the print area.
				writed = GetWorksheet(3);
				var wrk4Sets = dt.Where(f => f.UidSubSet == TblSapCalculationSet.БурениеЦементирование).ToArray();
				vals = DoCostsServices(workbook, writed, wrk4Sets, new[] {"G", "H", "I", "J", "K"}, 1);

				SetExcelValue(writed, "N1", month);
				SetExcelValue(writed, "O1", year);

				GetWorksheet(1);
				ChangeChartName("Cement", string.Format("Факт выполнения объемов работ подрядчиков по цементированию за {0}-й мес.\n" +
					" {1}., тыс.руб. без НДС ({2} ДО)",
					month, year, committedDzOs.Length));
				AddPie3DChartData("Cement", vals.Values, vals.XValues, 3);
				writed = GetWorksheet(3);
				SetPrintArea(writed, "A1:F36");
#endregion

#region Буровые долота

				writed = GetWorksheet(4);
				var wrk5Sets = dt.Where(f => f.UidSubSet == TblSapCalculationSet.БурениеДолотноеСопровождение).ToArray();
				vals = DoCostsServices(workbook, writed, wrk5Sets, new[] {"G", "H", "I", "J", "K"}, 1);

				SetExcelValue(writed, "N1", month);
				SetExcelValue(writed, "O1", year);

				GetWorksheet(1);
				ChangeChartName("Bits", string.Format("Факт выполнения объемов работ подрядчиков по долотам за {0}-й мес.\n" +
					"{1}г., тыс.руб.без НДС ({2} ДО)",
					month, year, committedDzOs.Length));
				AddPie3DChartData("Bits", vals.Values, vals.XValues, 4);
				writed = GetWorksheet(4);
				SetPrintArea(writed, "A1:F35");
#endregion

#region Буровые растворы

				writed = GetWorksheet(5);
				var wrk6Sets = dt.Where(f => f.UidSubSet == TblSapCalculationSet.БурениеРастворноеСопровождение).ToArray();
				vals = DoCostsServices(workbook, writed, wrk6Sets, new[] {"G", "H", "I", "J", "K"}, 1);

				SetExcelValue(writed, "N1", month);
				SetExcelValue(writed, "O1", year);

				GetWorksheet(1);
				ChangeChartName("Muds", string.Format("Факт выполнения объемов работ подрядчиков по растворам за {0}-й мес.\n" +
					"{1}г., тыс.руб. без НДС ({2} ДО)",
					month, year, committedDzOs.Length));
				AddPie3DChartData("Muds", vals.Values, vals.XValues, 5);
				writed = GetWorksheet(5);
				SetPrintArea(writed, "A1:F35");
#endregion

#region ННБ телеметрия

				writed = GetWorksheet(6);
				var wrk7Sets = dt.Where(f => f.UidSubSet == TblSapCalculationSet.БурениеНнбТелеметрия).ToArray();
				vals = DoCostsServices(workbook, writed, wrk7Sets, new[] {"G", "H", "I", "J", "K"}, 1);

				SetExcelValue(writed, "N1", month);
				SetExcelValue(writed, "O1", year);

				GetWorksheet(1);
				ChangeChartName("NNB", string.Format("Факт выполнения объемов работ подрядчиков по ННБ за {0}-й мес.\n" +
					"{1}г., тыс.руб. без НДС ({2} ДО)",
					month, year, committedDzOs.Length));
				AddPie3DChartData("NNB", vals.Values, vals.XValues, 6);
				writed = GetWorksheet(6);
				SetPrintArea(writed, "A1:F36");
#endregion

#region Супервайзинг

				writed = GetWorksheet(7);
				var wrk8Sets = dt.Where(f => f.UidSubSet == TblSapCalculationSet.БурениеПодрядчикПоСупервайзингу).ToArray();
				vals = DoCostsServices(workbook, writed, wrk8Sets, new[] { "G", "H", "I", "J", "K" }, 1);

				SetExcelValue(writed, "N1", month);
				SetExcelValue(writed, "O1", year);

				GetWorksheet(1);
				ChangeChartName("Sv", string.Format("Факт выполнения объемов работ подрядчиков по супервайзингу " +
					"за {0}-й мес. {1}г., тыс.руб. без НДС ({2} ДО)",
					month, year, committedDzOs.Length));
				AddPie3DChartData("Sv", vals.Values, vals.XValues, 7);

				writed = GetWorksheet(7);
				SetPrintArea(writed, "A1:F38");
#endregion
				// Pruning runs only when some company has no row anywhere in dt, and presence is
				// judged over dt as a whole, so a company with rows in another subset keeps its
				// chart on every sheet.
				if (committedDzOs.Length < _dzOs.Length)
				{
					for (var kwork = 2; kwork <= 7; kwork++)
					{
						var wr = GetWorksheet(kwork);
						// Chart numbers still to be placed; a missing company's number is removed
						// so the remaining charts keep their order.
						var lnum = new List<int> { 1, 2, 3, 4, 5, 6 };

						foreach (var dzo in _dzOs)
						{
							if (!committedDzOs.Where(f => f == dzo).Any())
							{
								var sh = "";
								// The lookup turns the company into its chart name, for example
								// the third company into "3".
								_chartNames.TryGetValue(dzo, out sh);
								int nm = 0;
								if (int.TryParse(sh, out nm))
								{
									lnum.Remove(nm);
								}
								DeleteChart(sh);

								// Only sheet 2 holds the ZBS and GRR chart copies with the
								// prefixes "1" and "2".
								if (kwork == 2)
								{
									DeleteChart("1" + sh);
									DeleteChart("2" + sh);
								}

							}

						}


						if (kwork == 2)
						{
							// Six slots in three columns and two rows: Item1 is the start (column,
							// row), Item2 the end (column, row), and Item3 goes as the third
							// argument of the end element.
							var arr = new[]
							{
								new Tuple<Tuple<int, int>, Tuple<int, int>, int>(new Tuple<int, int>(0, 1), new Tuple<int, int>(4, 14), 0),
								new Tuple<Tuple<int, int>, Tuple<int, int>, int>(new Tuple<int, int>(4, 1), new Tuple<int, int>(8, 14), 0),
								new Tuple<Tuple<int, int>, Tuple<int, int>, int>(new Tuple<int, int>(8, 1), new Tuple<int, int>(11, 14), 1466850),
								new Tuple<Tuple<int, int>, Tuple<int, int>, int>(new Tuple<int, int>(0, 14), new Tuple<int, int>(4, 29), 0),
								new Tuple<Tuple<int, int>, Tuple<int, int>, int>(new Tuple<int, int>(4, 14), new Tuple<int, int>(8, 29), 0),
								new Tuple<Tuple<int, int>, Tuple<int, int>, int>(new Tuple<int, int>(8, 14), new Tuple<int, int>(11, 29), 1466850)
							};

							int ik = 0;

							// More than three charts need the second row of slots, which pushes
							// every lower block down 15 rows.
							bool mbt = (lnum.Count() > 3);
							// The ZBS header row: 16 with one row of charts, 31 with two.
							var orDy = 16 + (mbt ? 15 : 0);

							SetExcelValue(wr, $"A{orDy}", @"=""Выполнение кап.вложений за ""&AE1&"" - й месяц ""&AF1&"" года подрядчиков по ЗБС, тыс.руб.без НДС""");
							SetCellStyle(wr, $"A{orDy}", fontStyle: new[] { FontStyle.Underline, FontStyle.Bold },
								newFontSize: 16, nNewFontType: "Calibri");

							TextAligmentX(wr, $"A{orDy}:L{orDy}", CrsExcelHelperBase.AligmentX.Center);

							ExcelMerge(wr, $"A{orDy}:L{orDy}");


							// The GRR header sits two rows below the ZBS block: with two chart
							// rows it is 31+15+15+2 = 63, with one it is 16+15+0+2 = 33.
							SetExcelValue(wr, $"A{orDy+15 + (mbt ? 15 : 0) + 2}", @"=""Выполнение кап.вложений за ""&AE1&"" - й месяц ""&AF1&"" года подрядчиков по ГРР, тыс.руб.без НДС""");
							SetCellStyle(wr, $"A{orDy+15 + (mbt ? 15 : 0) + 2}", fontStyle: new[] { FontStyle.Underline, FontStyle.Bold },
								newFontSize: 16, nNewFontType: "Calibri");

							TextAligmentX(wr, $"A{orDy+15 + (mbt ? 15 : 0) + 2}:L{orDy+15 + (mbt ? 15 : 0) + 2}", CrsExcelHelperBase.AligmentX.Center);

							ExcelMerge(wr, $"A{orDy+15 + (mbt ? 15 : 0) + 2}:L{orDy+15 + (mbt ? 15 : 0) + 2}");


							// Charts fill the slots in lnum order, so with company 2 missing,
							// chart 3 moves into slot 1.
							foreach (int l in lnum)
							{
								var chrds = arr[ik];

								// Slots 3 to 5 are the second row, 15 rows lower.
								var orI = (ik > 2) ? 15 : 0;

								SetChartFromTo(l.ToString(),
									new CrsOpenXmlExcelHelper.FromToElement(chrds.Item1.Item1, chrds.Item1.Item2, 0, 0),
									new CrsOpenXmlExcelHelper.FromToElement(chrds.Item2.Item1, chrds.Item2.Item2, chrds.Item3, 0));

								// The ZBS copy keeps the slot's columns but takes its rows from
								// the ZBS header, 15 rows tall.
								SetChartFromTo("1" + l.ToString(),
									new CrsOpenXmlExcelHelper.FromToElement(chrds.Item1.Item1, orDy + orI, 0, 0),
									new CrsOpenXmlExcelHelper.FromToElement(chrds.Item2.Item1, orDy +15 +  orI, chrds.Item3, 0));

								// The GRR copy starts at the GRR header row, with the same column
								// and row offsets.
								SetChartFromTo("2" + l.ToString(),
									new CrsOpenXmlExcelHelper.FromToElement(chrds.Item1.Item1, orDy +15 + (mbt ? 15 : 0) + 2 + orI, 0, 0),
									new CrsOpenXmlExcelHelper.FromToElement(chrds.Item2.Item1, orDy +15 + (mbt ? 15 : 0) + 2 + 15 + orI, chrds.Item3, 0));

								ik++;
							}
							// Last printed row: with two chart rows 63+15+15+1 = 94, with one
							// 33+15+0+1 = 49.
							SetPrintArea(wr, $"A1:L{orDy+15 + (mbt ? 15 : 0) + 2 + 15 + (mbt ? 15 : 0) + 1}");
						}
						else
						{
							// Other sheets use two columns and three rows of slots, rows 1–11,
							// 11–24 and 24–37.
							var arr = new[]
							{
								new Tuple<Tuple<int, int>, Tuple<int, int>, int>(new Tuple<int, int>(0, 1), new Tuple<int, int>(3, 11), 0),
								new Tuple<Tuple<int, int>, Tuple<int, int>, int>(new Tuple<int, int>(3, 1), new Tuple<int, int>(5, 11), 1466850),
								new Tuple<Tuple<int, int>, Tuple<int, int>, int>(new Tuple<int, int>(0, 11), new Tuple<int, int>(3, 24), 0),
								new Tuple<Tuple<int, int>, Tuple<int, int>, int>(new Tuple<int, int>(3, 11), new Tuple<int, int>(5, 24), 1466850),
								new Tuple<Tuple<int, int>, Tuple<int, int>, int>(new Tuple<int, int>(0, 24), new Tuple<int, int>(3, 37), 0),
								new Tuple<Tuple<int, int>, Tuple<int, int>, int>(new Tuple<int, int>(3, 24), new Tuple<int, int>(5, 37), 1466850)
							};

							int ik = 0;

							foreach (var l in lnum)
							{
								var chrds = arr[ik];

								SetChartFromTo(l.ToString(),
									new CrsOpenXmlExcelHelper.FromToElement(chrds.Item1.Item1, chrds.Item1.Item2, 0, 0),
									new CrsOpenXmlExcelHelper.FromToElement(chrds.Item2.Item1, chrds.Item2.Item2, chrds.Item3, 0));

								ik++;
							}

							// ik becomes the index of the last slot filled, -1 if none: 0–1 print
							// to row 12, 2–3 to row 25 and 4–5 to row 38.
							ik--;
							//Coubt <3 - 12, <5 - 25, остальные - 38


							SetPrintArea(wr, $"A1:F{(ik < 2 ? 12 : ik < 4 ? 25 : 38)}");
						}
					}
				}

				CrsHelper.WriteEntry(Log, "Итоги кап вложений построен");
				CrsHelper.FlushLog();
			}
			catch (Exception x)
			{
				// Errors are logged and traced but not rethrown, so the workbook is kept as built
				// so far.
				CrsHelper.WriteEntry(Log, "Итоги кап вложений ОШИБКА:" + x.Message);
				CrsHelper.FlushLog();
				TraceError(x);
			}
			finally
			{
				// Runs on success and on error so the workbook opens on the summary sheet.
				SetActiveSheet(1);
			}
		}

		/// <summary>
		/// Cell ranges of one table's contractor summary, returned so the caller can feed a sheet 1
		/// pie.
		/// </summary>
		private class SeriesInf
		{
			public string Values;
			public string XValues;
		}
		/// <summary>
		/// Writes a per-company table from row 3 in the five columns of colls, then a total row,
		/// then a contractor summary below it. chartNum is the first per-company chart name, and
		/// each company in _dzOs adds one to it.
		/// </summary>
		private SeriesInf DoCostsServices(Object workbook, object worksheet, IvSapAmmountBySet[] sets, string[] colls, int chartNum)
		{
			// b is the next free row.
			var b = 3;
			// num tracks the position in _dzOs and runs for every company; ordernum counts only
			// companies that have rows, so the numbers in the table have no gaps.
			var num = 1;
			var ordernum = 1;
			var result = new SeriesInf();
#region Общий таб

			foreach (var dzo in _dzOs)
			{
				var costsByDzo = sets
					.Where(f => new Guid(f.SapDzoCode) == dzo)
					.ToArray();

				if (costsByDzo.Any())
				{
					var values = FormInfo(costsByDzo, num, ordernum);

					if (values != null)
					{
						// The order number and company name cells are merged down the block. For
						// example, two contractors at row 3 in N..R merge N3:N4 and O3:O4 and set
						// b to 5.
						if (values.GetLength(0)>0) ExcelMerge(worksheet, $"{colls[0]}{b}:{colls[0]}{(b + values.GetLength(0) - 1)}");
						if (values.GetLength(0) > 0) ExcelMerge(worksheet, $"{colls[1]}{b}:{colls[1]}{(b + values.GetLength(0) - 1)}");

						SetExcelValues(worksheet, $"{colls[0]}{b}:{colls[4]}{b + values.GetLength(0) - 1}", values);
						// The company's own pie takes amounts from the fifth column and contractor
						// names from the third.
						AddPie3DChartData(chartNum.ToString(), $"{colls[4]}{b}:{colls[4]}{b + values.GetLength(0) - 1}",
							$"{colls[2]}{b}:{colls[2]}{b + values.GetLength(0) - 1}");

						b += values.GetLength(0);
						ordernum++;
					}
				}
				// This advances even for a company with no rows, so chart names stay tied to
				// company position.
				chartNum++;
				num++;
			}

			// Leaves one blank row before the total.
			b++;

			// Amounts are divided by 1000 and rounded to five decimals, so 1234567.891 becomes
			// 1234.56789.
			var total = new object[,]
			{
				{
					"ИТОГО",
					"",
					"тыс.руб.",
					Math.Round(sets.Sum(f => f.Ammount) / 1000, 5)
				}
			};

			SetExcelValues(worksheet, $"{colls[1]}{b}:{colls[4]}{b}", total);
			var xcell = $"{colls[0]}3:{colls[4]}{b}";
			// Borders cover the table from row 3 through the total row.
			SetBordersInner(worksheet, xcell, CrsExcelHelperBase.BorderPosition.Around, CrsExcelHelperBase.LineType.Thin);
			SetBordersOuter(worksheet, xcell, CrsExcelHelperBase.BorderPosition.Around, CrsExcelHelperBase.LineType.Thin);
#endregion

#region Таб под графиками

			b += 2;
			num = 0;
			// Groups span all companies, so one contractor working for several companies becomes
			// one row.
			var costs = GroupCosts(sets);

			if (costs.Any())
			{
				var values = new object[costs.Length, 4];

				foreach (var info in costs)
				{
					values[num, 0] = num + 1;
					values[num, 1] = info.Name;
					// The company column shows the company of the group's first row only.
					values[num, 2] = _namesDzos[_dzOs.ToList().LastIndexOf(Guid.Parse(info.Sets.FirstOrDefault().SapDzoCode))];
					values[num, 3] = Math.Round(info.Sets.Sum(f => f.Ammount) / 1000, 5);

					num++;
				}

				SetExcelFormulaValues(worksheet, $"{colls[1]}{b}:{colls[4]}{b + costs.Length - 1}", values);

				// The returned ranges cover this summary: amounts in the fifth column and
				// contractor names in the third.
				result.Values = colls[4] + b + ":" + colls[4] + (b + costs.Length - 1);
				result.XValues = colls[2] + b + ":" + colls[2] + (b + costs.Length - 1);
			}
#endregion

			return result;
		}

		/// <summary>
		/// Builds a block of rows for one company: only row 0 holds the order number and company
		/// name, the cells that get merged; every row holds contractor, unit and amount.
		/// </summary>
		private object[,] FormInfo(IvSapAmmountBySet[] csts, int num, int ordernum)
		{
			var costs = GroupCosts(csts);

			// With no groups, null is returned and the caller writes nothing for this company.
			if (costs.Length == 0) return null;

			var values = new object[costs.Length, 5];
			values[0, 0] = ordernum;
			values[0, 1] = _namesDzos[num - 1];
			var k = 0;

			foreach (var info in costs)
			{
				values[k, 2] = info.Name;
				values[k, 3] = @"тыс.руб.";
				values[k, 4] = Math.Round(info.Sets.Sum(f => f.Ammount) / 1000, 5);

				k++;
			}

			return values;
		}

		/// <summary>
		/// Groups by contractor id and SAP name. The name comes from the company map when the id is
		/// mapped, otherwise from the SAP name, otherwise it is the placeholder text.
		/// </summary>
		private GroupingCosts[] GroupCosts(IvSapAmmountBySet[] costs)
		{
			return costs
				.GroupBy(f => new { f.SmbContractorId, f.SapContractorName })
				.Select(f => new GroupingCosts
				{
					Name = f.Key.SmbContractorId.HasValue && _companiesNames.ContainsKey(f.Key.SmbContractorId.Value)
						? _companiesNames[f.Key.SmbContractorId.Value].Item2 :
							(string.IsNullOrEmpty(f.Key.SapContractorName) ? "(нет информации)" : f.Key.SapContractorName),
					Sets = f.ToArray()
				})
				.ToArray();
		}
		
		/// <summary>
		/// One contractor's display name and all its cost rows.
		/// </summary>
		class GroupingCosts
		{
			public string Name;
			public IvSapAmmountBySet[] Sets;
		}
	}
}
