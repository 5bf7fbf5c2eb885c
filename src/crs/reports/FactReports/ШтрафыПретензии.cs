/*
 * Fills the first worksheet of the Excel template with the selected wells' incidents for the month
 * of the period's last day. Well works are grouped by locality, then cluster, then well. Each
 * well's incidents get one row each, ordered by start time, and each locality block ends with a
 * subtotal row. A grand-total row then sums every subtotal row. Blocks are written top-down from
 * row 8, and a single running row counter sets the cell addresses of every formula and merge, so
 * the order of the steps matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Crs.Db;
using crs.Helpers;
using crs.model.Reports;

namespace crs.reports.FactReports
{
	/// <summary>
	/// Штрафы, претензии
	/// </summary>
	[ReportGuid("{212B954D-E427-4672-919A-657CDF486DDC}")]
	sealed class ШтрафыПретензии : CrsExcelReportBuilderBase
	{
		/// <summary>
		/// Template file that the base class opens; the cell addresses written below assume its
		/// layout.
		/// </summary>
		public override string GetReportTemplate() => "Штрафы, претензии.xlsx";

		protected override void DoBuildReport(CrsContext ctx, dynamic workbook, DateTime startDateInclusive,
			DateTime finalDateExclusive, IQueryable<Guid> objects, Guid objectsType, ReportBuilderArg stages)
		{
			TraceInformation($@"DoBuildReport Штрафы, претензии");
			try
			{
				// The exclusive end becomes the period's last day, and the start becomes the first
				// day of that day's month. For an end of 1 March, the range is 1–28/29 February.
				finalDateExclusive = finalDateExclusive.AddDays(-1);
				startDateInclusive = CrsWellsiteReportHelper.StartOfMonth(finalDateExclusive);

				// Only the ids, names and locality needed for grouping and labels are projected,
				// then loaded into memory in one query.
				var wells = CRS_ReportHelper.GetWellWorkQuery(ctx, this.Identity, objects, objectsType).Select(f => new Crs.Db.wsr_well_work()
				{
					dbid = f.dbid,
					well = new Crs.Db.REF_well()
					{
						dbid = f.well.dbid,
						name = f.well.name,
						uidCluster = f.well.uidCluster,
						well_cluster = new Crs.Db.REF_well_cluster()
						{
							name = f.well.well_cluster.name,
							locality = f.well.well_cluster.locality
						}
					}
				}).ToArray();
				var wellIds = wells.Select(f => f.dbid).ToArray();
				var incidents = CRS_ReportHelper.GetSMBWellIncidentByWells(ctx, wellIds, startDateInclusive, finalDateExclusive).ToArray();
				var localities = wells.GroupBy(f => f.well.well_cluster.locality?.dbid).ToArray();

				// A lookup rather than a dictionary, so an unknown reason id yields an empty
				// sequence and a blank cell instead of an exception.
				var refReasons = ctx.REF_losttime_reason.Select(f => new { dbid = f.dbid, value = f.value }).ToLookup(f => f.dbid);

				CRS_ReportHelper.GetContractorCosts(ctx, this.Identity, wellIds, startDateInclusive, finalDateExclusive);

				List<int> wls = new List<int>();

				// Sheet name and header cells use the month and year of the adjusted last day.
				SetExcelSheetName(GetWorksheet(1), "Претензии ", Help.monthnames[finalDateExclusive.Month], " ", finalDateExclusive.Year.ToString());
				SetExcelValue(GetWorksheet(1), "K1", Help.MonthNames[finalDateExclusive.Month]);
				SetExcelValue(GetWorksheet(1), "N1", $@"{finalDateExclusive.Year} г.");
				SetExcelValue(GetWorksheet(1), "S3", $@"Статус рассмотрение претензии по состоянию на _{Help.MonthNames[finalDateExclusive.Month]}_{finalDateExclusive.Year}г.");

				if (incidents.Any())
				{
					int row = 8;
					int fnum = 1;

					// Counts the localities that have at least one incident, because only those
					// produce a block.
					int countLocalities = 0;
					foreach (var l in localities)
					{
						var gs = l.Select(f => f.dbid);
						if (incidents.Count(f => gs.Contains(f.GtmId)) > 0)
							countLocalities++;
					}

					if (countLocalities > 1)
					{
						// The template already holds one locality block, so extra copies are
						// requested for the remaining localities only.
						CopyExcelRows(GetWorksheet(1), 8, 9, countLocalities - 1);
					}


					foreach (var l in localities)
					{
						// Keeps only well-work ids of this locality that have incidents.
						var gs = l.Select(f => f.dbid).Where(g => incidents.Select(f => f.GtmId).Contains(g)).ToArray();
						if (incidents.Count(f => gs.Contains(f.GtmId)) > 0)
						{
							int cf = row;

							// Despite its name, this counts the incidents of the locality, which
							// is the number of detail rows in the block.
							int countClusters = incidents.Count(f => gs.Contains(f.GtmId));
							if (countClusters > 0)
							{
								if (countClusters > 1)
								{
									CopyExcelRows(GetWorksheet(1), row, row, countClusters - 1);
								}

								// One array row per incident plus a final subtotal row. The 19
								// columns span A to S.
								object[,] values = new object[countClusters + 1, 19];
								var i = 0;

								values[i, 0] = fnum;

								if (!string.IsNullOrEmpty(l.First().well.well_cluster.locality?.name))
								{
									values[i, 1] = l.First().well.well_cluster.locality.name;
								}
								else
								{
									values[i, 1] = "нет данных";
								}

								List<int[]> merges = new List<int[]>();
								foreach (var c in l.Where(f1 => gs.Contains(f1.dbid)).GroupBy(f => f.well.uidCluster).ToArray())
								{
									if (!string.IsNullOrEmpty(c.First().well.well_cluster.name))
									{
										values[i, 2] = c.First().well.well_cluster.name;
									}
									else
									{
										values[i, 2] = "нет данных";
									}
									foreach (var well in c)
									{
										if (!string.IsNullOrEmpty(well?.well?.name))
										{
											values[i, 3] = well.well.name;
										}
										else
										{
											values[i, 3] = "нет данных";
										}

										var icf = row;
										// Each incident takes one sheet row. The counters row and
										// i advance together, so i is the offset inside the block.
										foreach (var li in incidents.Where(f => f.GtmId == well.dbid).OrderBy(f => f.TimeBegin).ToArray())
										{
											values[i, 4] = refReasons[li.RefReasonId]?.FirstOrDefault()?.value;
											values[i, 5] = li.TimeBegin;
											values[i, 7] = null;
											values[i, 8] = null;
											values[i, 9] = null;
											values[i, 10] = null;
											values[i, 11] = null;
											values[i, 12] = null;
											values[i, 13] = null;
											values[i, 14] = null;
											values[i, 15] = null;
											values[i, 16] = null;
											// Column R of each detail row adds columns N and P of
											// the same row.
											values[i, 17] = $@"=N{row}+P{row}";
											values[i, 18] = null;
											row++;
											i++;
										}

										// Records the row span of this well so its cluster and
										// well cells can be merged later.
										merges.Add(new int[] { icf, row - 1 });
									}
								}
								// The subtotal sits at row, and the detail rows run from row-i to
								// row-1. With cf=8 and 3 incidents, the subtotal is at row 11 and
								// sums J8:J10.
								values[i, 9] = $@"=SUM(J{row - i}:J{row - 1})";
								values[i, 12] = $@"=SUM(M{row - i}:M{row - 1})";
								values[i, 13] = $@"=SUM(N{row - i}:N{row - 1})";
								values[i, 15] = $@"=SUM(P{row - i}:P{row - 1})";
								values[i, 17] = $@"=SUM(R{row - i}:R{row - 1})";
								
								SetExcelFormulaValues(GetWorksheet(1), $"A{cf}:S{row}", values);

								wls.Add(row);
								this.ExcelMerge(GetWorksheet(1), $"A{cf}:A{row - 1}", true);
								this.ExcelMerge(GetWorksheet(1), $"B{cf}:B{row - 1}", true);
								// Column S also spans the subtotal row, unlike columns A and B.
								this.ExcelMerge(GetWorksheet(1), $"S{cf}:S{row}", true);

								foreach (var ms in merges)
								{
									this.ExcelMerge(GetWorksheet(1), $"C{ms[0]}:C{ms[1]}", true);
									this.ExcelMerge(GetWorksheet(1), $"D{ms[0]}:D{ms[1]}", true);
								}

								// Moves past the subtotal row so the next locality block starts
								// right after it.
								row++;

								fnum++;
							}
						}
					}

					if (wls.Any())
					{
						object[,] values = new object[1, 9];
						bool firstFromAddr = true;

						foreach (var wl in wls)
						{
							// Concatenation starts from a null cell, giving "=J11", then "+J15",
							// and so on for each subtotal row. Array columns 0, 3, 4, 6 and 8 map
							// to J, M, N, P and R.
							values[0, 0] += (firstFromAddr ? "=" : "+") + $@"J{wl}";
							values[0, 3] += (firstFromAddr ? "=" : "+") + $@"M{wl}";
							values[0, 4] += (firstFromAddr ? "=" : "+") + $@"N{wl}";
							values[0, 6] += (firstFromAddr ? "=" : "+") + $@"P{wl}";
							values[0, 8] += (firstFromAddr ? "=" : "+") + $@"R{wl}";
							firstFromAddr = false;
						}
						
						// Grand totals go two rows below the last block.
						SetExcelFormulaValues(GetWorksheet(1), $@"J{row+2}:R{row+2}", values);
					}
					
					SetPrintArea(GetWorksheet(1), $@"A1:S{row + 2}");
				}
				Log.WriteEntry($@"Штрафы, претензии построен");
				CrsHelper.FlushLog();
			}
			catch (Exception ex)
			{
				// Errors are logged and traced but not rethrown, so the caller still receives the
				// partly filled workbook.
				Log.WriteEntry($@"Штрафы, претензии ОШИБКА:" + ex.Message);
				CrsHelper.FlushLog();
				TraceError(ex);
			}
		}
	}
}
