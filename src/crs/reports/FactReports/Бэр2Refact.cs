/*
 * Builds a two-sheet Excel report of wells whose drilling ended within the requested period,
 * grouped by a license name. Each well's license name comes from a built-in table keyed by
 * locality id, falling back to the well's own short name. Sheet 1 gets one 12-row block per
 * license, with one column per drilling company and a totals column of SUM formulas. Sheet 2 gets
 * one summary column per license with the same measures. Both sheets read the same `licenses`
 * grouping, so sheet 2 columns follow the sheet 1 block order.
 */
using System;
using System.Linq;
using Microsoft.Win32;
using System.IO;
using crs.Helpers;
using NLog;
using crs.model.Reports;
using System.Runtime.InteropServices;
using Crs.Db;
using System.Net.Http.Headers;
using static crs.reports.CrsExcelHelperBase;

namespace crs.reports.FactReports
{
	/// <summary>
	/// Report builder tied to the `БЭР-2.xlsx` template; `DoBuildReport` fills the template's first
	/// two worksheets.
	/// </summary>
	[ReportGuid("{AE97BF42-31F6-4B18-8A61-18F70ECE4066}")]
	internal sealed class Бэр2Refact : CrsExcelReportBuilderBase
	{
		/// <summary>
		/// Names the workbook template that the base builder opens before `DoBuildReport` writes
		/// into it.
		/// </summary>
		public override string GetReportTemplate()
		{
			return "БЭР-2.xlsx";
		}



		/// <summary>
		/// Pairs a well with its resolved license name; `LicenseName` stays null until the mapping
		/// step in `DoBuildReport` sets it.
		/// </summary>
		internal class SMBLicenses
		{
			/// <summary>
			/// Grouping key for the per-license blocks and the sheet 2 columns.
			/// </summary>
			public String LicenseName;
			public crs.Api.WellInfo well;

			public SMBLicenses(crs.Api.WellInfo wl)
			{
				well = wl;
			}
		}

		protected override void DoBuildReport(Crs.Db.CrsContext ctx, dynamic workbook, DateTime startDateInclusive, DateTime finalDateExclusive, IQueryable<Guid> objects, Guid objectsType, crs.model.Reports.ReportBuilderArg stages)
		{
			TraceInformation("DoBuildReport БЭР-2");
			try
			{
				// The title is written before any data check, so an empty result still leaves a
				// titled sheet.
				dynamic wsh = GetWorksheet(1);
				SetExcelValue(wsh, "B1", String.Format("БЭР - 2  Оперативная информация о скважинах, законченных строительством в бурении за  {0} {1} года", Help.monthnames[startDateInclusive.Month], startDateInclusive.Year));

				// Materialized once into an array of work ids, so the well filter below tests
				// against a fixed set.
				var allGtms = CRS_ReportHelper.GetWellWorkQuery(ctx, Identity, objects, objectsType)
					.Select(f => f.dbid)
					.ToArray();

				// Keeps only wells whose `SmbGtmId` is one of the selected works, each wrapped for
				// license assignment.
				var wells = crs.Helpers.CrsDataHelper.GetWellInfos(ctx, Identity)
					.Where(f => allGtms.Contains(f.SmbGtmId))
					.Select(f => new SMBLicenses(f))
					.ToArray();

				// Lookup table: `Item3` is matched against a well's locality id and `Item5`
				// becomes the license name; the other items are not read here.
				var license_area = new[] {
					Tuple.Create(
						new Guid("65BA3794-6B62-4ABC-9393-FBEC2687FEDD"),
						"ЗАО \"\"PELDEREN-Оренбург\"\"",
						new Guid( "D88FDF4F-5960-4D8C-A80E-836D9EA594FD"),
						"Балейкинское",
						"ООО «Живой исток»"),
						Tuple.Create(
						new Guid("65BA3794-6B62-4ABC-9393-FBEC2687FEDD"),
						"ЗАО \"\"PELDEREN-Оренбург\"\"",
						Guid.Empty,
						"Уранское",
						"ООО «Живой исток»"), 


						Tuple.Create(
						new Guid("65BA3794-6B62-4ABC-9393-FBEC2687FEDD"),
						"ЗАО \"\"PELDEREN-Оренбург\"\"",
						new Guid("D7846037-F71D-42EA-8966-53206875428C"),
						"Царичанское",
						"ЗАО «Центр наукоемких технологий»"),
						 Tuple.Create(
						new Guid("65BA3794-6B62-4ABC-9393-FBEC2687FEDD"),
						"ЗАО \"\"PELDEREN-Оренбург\"\"",
						new Guid( "0A3621C8-BAFE-4F6E-BD62-6F0208F4BEEA"),
						"Филатовское",
						"ЗАО «Центр наукоемких технологий»"),
						 Tuple.Create(
						new Guid("65BA3794-6B62-4ABC-9393-FBEC2687FEDD"),
						"ЗАО \"\"PELDEREN-Оренбург\"\"",
						new Guid( "D936B32D-287B-48D3-847E-22F1F4D95D3A"),
						"Капитоновское",
						"ОАО «Южуралнефтегаз»"),


						Tuple.Create(
						new Guid("65BA3794-6B62-4ABC-9393-FBEC2687FEDD"),
						"ЗАО \"\"PELDEREN-Оренбург\"\"",
						new Guid("B52A8270-A1B7-4793-8837-CCB8F8A230FB"),
						"ВУ ОНГКМ",
						"ЗАО «Solronia нефть Оренбург»"),
						   Tuple.Create(
						new Guid("65BA3794-6B62-4ABC-9393-FBEC2687FEDD"),
						"ЗАО \"\"PELDEREN-Оренбург\"\"",
						Guid.Empty,
						"Ягодное",
						"ЗАО «Solronia нефть Оренбург»"),
						   Tuple.Create(
						new Guid("65BA3794-6B62-4ABC-9393-FBEC2687FEDD"),
						"ЗАО \"\"PELDEREN-Оренбург\"\"",
						new Guid( "60852701-D50F-48B7-8E53-2BE653DC89DA"),
						"Кувайское",
						"ООО «Югра-Интэк»"),


 

						Tuple.Create(
						new Guid("994CFE78-6DA9-4C8C-B64D-E5BD615C1F30"),
						"ООО \"\"PELDEREN-Хантос\"\"",
						new Guid("D4C2C211-6E02-46F8-A732-A5A324CD6C0F"),
						"Орехово-Ермаковское",
						"ОАО «НК Магма»"),

						Tuple.Create(
						new Guid("466D752E-577E-4CAA-BBA6-F5B5DCB60661"),
						"ОАО \"\"PELDEREN-Ноябрьскнефтегаз\"\"",
						new Guid("0B6369C8-480D-45A8-8E21-E7D207B6C4DC"),
						"Вынгапуровское",
						"ООО «Заполярнефть»"),

						Tuple.Create(
						new Guid("466D752E-577E-4CAA-BBA6-F5B5DCB60661"),
						"ОАО \"\"PELDEREN-Ноябрьскнефтегаз\"\"",
						new Guid("4082BCB2-787D-4185-8C0A-86C731DF60F9"),
						"Ярайнерское",
						"ООО «Заполярнефть»"),

						Tuple.Create(
						new Guid("466D752E-577E-4CAA-BBA6-F5B5DCB60661"),
						"ОАО \"\"PELDEREN-Ноябрьскнефтегаз\"\"",
						new Guid("3EFF1CC9-0450-4D57-BC3F-ED7104E63941"),
						"Новогоднее",
						"ООО «Заполярнефть»"),

						
						Tuple.Create(
						new Guid("C595159E-E644-4EA9-85A4-B6B461DDC3A3"),
						"Филиал \"\"PELDEREN-Муравленко\"\"",
						new Guid("4BE81602-9A6A-4FC8-92F2-F85FBADF554A"),
						"Пякутинское",
						"ОАО «Solronia нефть»")
				};

				// `FirstOrDefault` means the first table row with a matching locality wins; a well
				// with no matching row uses its `DzoShortName` as its license name instead.
				wells.ForEach(f => {
						var license = license_area.FirstOrDefault(i => i.Item3 == f.well.SmbLocalityId);
						f.LicenseName = license == null ? f.well.DzoShortName : license.Item5;

				});

				// 1
				wells = wells
					.Where(f => f.well.DrillEnd < finalDateExclusive && f.well.DrillEnd >= startDateInclusive)
					.OrderBy(f=>f.well.DzoShortName)
					.ToArray();

				// Groups follow the order in which each license name first appears in the sorted
				// wells, and that order fixes both the block order on sheet 1 and the column order
				// on sheet 2.
				var licenses = wells
					.GroupBy(f => f.LicenseName)
					.ToArray();

				int license_count = licenses.Length;

				// With no wells in the period, both sheets are left without data rows and the
				// method returns normally.
				if (license_count < 1)
				{
					    TraceWarning("license_count = 0");
					    return;
				}

				// Rows 4 to 17 span 14 rows, the same step as `row += 14` below, so each extra
				// license gets its own copy of the block.
				if (license_count > 1)
					CopyExcelRows2(wsh, 4, 17, license_count - 1);

				int col = 0;
				int row = 4;
				object[,] obj;
				foreach (var i in licenses)
				{
					//1
					var license_groups = i.GroupBy(f => new { DrillCompanyId = f.well.DrillCompanyId, DrillCompanyName = f.well.DrillCompanyName })
						.ToArray();

					// Twelve rows match the `row` to `row + 11` write range, with one column per
					// drilling company plus a totals column. Indices 1 to 4 and 9 are never
					// assigned and stay null.
					obj = new object[12, license_groups.Length + 1];
					col = 0;
					foreach (var j in license_groups)
					{
						obj[0, col] = j.Key.DrillCompanyName; //БУРЯТ

						// Counts distinct `SmbGtmId`, so entries sharing a work id count once,
						// while the penetration sums below add every entry. Empty filters give 0
						// for counts and sums.
						obj[5, col] = j.Where(f => f.well.DrillType != DrillTypeEnum.WaterSupply)//8  Кол-во скв
							.Select(f => f.well.SmbGtmId).Distinct().Count();

						obj[6, col] = j.Where(f => f.well.DrillType != DrillTypeEnum.WaterSupply && f.well.Dn7WellType == Dn7WellTypeEnum.Exploratory)//IЗб  Кол-во скв  и 
							.Select(f => f.well.SmbGtmId).Distinct().Count();

						obj[7, col] = j.Where(f => f.well.DrillType != DrillTypeEnum.WaterSupply)//9 Лимит об скв
							.Sum(f => f.well.Penetration);

						obj[8, col] = j.Where(f => f.well.DrillType != DrillTypeEnum.WaterSupply && f.well.Dn7WellType == Dn7WellTypeEnum.Exploratory)//Лим Изб
							.Sum(f => f.well.Penetration);

						obj[10, col] = j.Where(f => f.well.DrillType == DrillTypeEnum.WaterSupply)//11  Водозаборные скважины кол-во
							.Select(f => f.well.SmbGtmId).Distinct().Count();

						obj[11, col] = j.Where(f => f.well.DrillType == DrillTypeEnum.WaterSupply)//13 Водозаборные скважины объем  
							.Sum(f => f.well.Penetration);

						++col;

						// `col` is already incremented, so `col + 2` is this company's own column.
						// This is consistent with C being column 3, as the C-based ranges imply.
						// Rows `row` to `row + 3` are merged so the company name fills a four-row
						// header.
						var col_Excel = GetColumnByNumber(col + 2);
						var range = String.Format("{0}{1}:{2}{3}", col_Excel, row, col_Excel, row + 3);
						ExcelMerge(wsh, range);
					}

					// After the loop, `col` equals the company count, so this is the totals
					// column. `col2` (`col + 3`) is its sheet column, and `col2_Excel` is the last
					// company column.
					obj[0, col] = i.Key; //Скважины, законченные строительством
					var col2 = GetColumnByNumber(col + 3);
					SetWrapText(wsh, String.Format("C{0}:{1}{2}", row, col2, row + 3), true);
					TextAligmentY(wsh, String.Format("C{0}:{1}{2}", row, col2, row + 3), AligmentY.Center);//условия выравнивания текста - Выравнивание по вертикали - по центру
					TextAligmentX(wsh, String.Format("C{0}:{1}{2}", row, col2, row + 3), AligmentX.Center);//условия выравнивания текста -  Выравнивание по горизонтали - по центру

					ExcelMerge(wsh, String.Format("{0}{1}:{2}{3}", col2, row, col2, row + 3));
					SetBackgroundColor(wsh, String.Format("C{0}:{1}{2}", row, col2, row + 3), 16764057);

					SetBordersInner(wsh, String.Format("C{0}:{1}{2}", row, col2, row + 3), BorderPosition.Around, LineType.Medium);//сделать границы ячеек

						var col2_Excel = GetColumnByNumber(col + 2);
						// Offsets 4 and 9 are separator rows with their own fill and medium
						// border. Offsets 5 to 8 and 10 to 11 hold the data.
						SetBackgroundColor(wsh, String.Format("C{0}:{1}{2}", row + 4, col2, row + 4), 13434828);

						SetBordersInner(wsh, String.Format("C{0}:{1}{2}", row + 5, col2, row + 11), BorderPosition.Around, LineType.Thin);//сделать границы ячеек
						SetBordersInner(wsh, String.Format("C{0}:{1}{2}", row + 4, col2, row + 4), BorderPosition.Around, LineType.Medium);//сделать границы ячеек

						// Each total sums its row from C to the last company column. For example,
						// with two companies and `row` = 4, `col2_Excel` is D and the total in E
						// at offset 5 is `=SUM(C9:D9)`.
						obj[5, col] = String.Format("=SUM(C{0}:{1}{2})", row + 5, col2_Excel, row + 5);//=СУММ(C2:C2)
						obj[6, col] = String.Format("=SUM(C{0}:{1}{2})", row + 6, col2_Excel, row + 6);//=СУММ(C3:C3)
						obj[7, col] = String.Format("=SUM(C{0}:{1}{2})", row + 7, col2_Excel, row + 7);
						obj[8, col] = String.Format("=SUM(C{0}:{1}{2})", row + 8, col2_Excel, row + 8);

						SetBackgroundColor(wsh, String.Format("C{0}:{1}{2}", row + 9, col2, row + 9), 13434828);
						SetBordersInner(wsh, String.Format("C{0}:{1}{2}", row + 9, col2, row + 9), BorderPosition.Around, LineType.Medium);
				
				obj[10, col] = String.Format("=SUM(C{0}:{1}{2})", row + 10, col2_Excel, row + 10);//=СУММ(C3:C3)
						obj[11, col] = String.Format("=SUM(C{0}:{1}{2})", row + 11, col2_Excel, row + 11);//=СУММ(C4:C4)

						SetBackgroundColor(wsh, String.Format("C{0}:{1}{2}", row + 5, col2, row + 8), 10092543); // цвет ячеек
						SetBackgroundColor(wsh, String.Format("C{0}:{1}{2}", row + 10, col2, row + 11), 10092543); // цвет ячеек

    // создание итоговой таблицы					
							SetExcelFormulaValues(wsh, String.Format("C{0}:{1}{2}", row, col2, row + 11), obj);
							// Borders are drawn after the values are written, on the totals
							// column's right edge and the block's bottom row.
							SetBordersOuter(wsh, String.Format("{0}{1}:{2}{3}", col2, row, col2, row + 11), BorderPosition.Right, LineType.Medium);
							SetBordersOuter(wsh, String.Format("C{0}:{1}{2}", row + 11, col2, row + 11), BorderPosition.Bottom, LineType.Medium);

					// Twelve data rows plus two spacer rows, matching the 14-row template block
					// that was copied.
					row += 14;
				}

 //===========================================================================================================================================================
				wsh = GetWorksheet(2);

				// Seven measure rows by one column per license, written to rows 4 to 10 starting
				// at column D.
				obj = new object[7, license_count];

				col = 0;
				foreach (var i in licenses)
				{
					obj[0, col] = i.Key;
					// Same measures as sheet 1 per license, but in a different row order: count,
					// penetration, water-supply count and penetration, then exploratory count and
					// penetration.
					obj[1, col] = i.Where(f => f.well.DrillType != DrillTypeEnum.WaterSupply)//8 Кол-во скв 
						.Select(f => f.well.SmbGtmId).Distinct().Count();
					obj[2, col] = i.Where(f => f.well.DrillType != DrillTypeEnum.WaterSupply)//9 Лимит об скв 
						.Sum(f => f.well.Penetration);

					obj[3, col] = i.Where(f => f.well.DrillType == DrillTypeEnum.WaterSupply)//11 ВС Кол-во
						.Select(f => f.well.SmbGtmId).Distinct().Count();
					obj[4, col] = i.Where(f => f.well.DrillType == DrillTypeEnum.WaterSupply)//13 ВС Лимит, м.
						.Sum(f => f.well.Penetration);

					obj[5, col] = i.Where(f => f.well.DrillType != DrillTypeEnum.WaterSupply && f.well.Dn7WellType == Dn7WellTypeEnum.Exploratory)//11 Кол-во
						.Select(f => f.well.SmbGtmId).Distinct().Count();
					obj[6, col] = i.Where(f => f.well.DrillType != DrillTypeEnum.WaterSupply && f.well.Dn7WellType == Dn7WellTypeEnum.Exploratory)//13 Лимит, м.
						.Sum(f => f.well.Penetration);

					++col;
				}

				// `col` equals `license_count`, so `col + 3` is the last license column. For one
				// license this gives D, so the range is `D4:D10`.
				var col3 = GetColumnByNumber(col + 3);
				SetExcelValues(wsh, "D4:" + col3 + "10", obj);
				SetBackgroundColor(wsh, "D4:" + col3 + "10", 10092543); // цвет ячеек
				SetBordersInner(wsh, "D4:" + col3 + "10", BorderPosition.Around, LineType.Thin);
				//===========================================================================================================================================================

				SetActiveSheet(1);
				// The log is flushed right after the entry so the message is written even if the
				// run stops later.
				crs.Helpers.CrsHelper.WriteEntry(Log, "БЭР-2 построен");
				crs.Helpers.CrsHelper.FlushLog();
			}
			catch (Exception ex)
			{
				// The exception is logged and traced but not rethrown. The caller returns normally
				// with whatever the workbook holds at the point of failure.
				crs.Helpers.CrsHelper.WriteEntry(Log, "БЭР-2 ОШИБКА:" + ex.Message);
				crs.Helpers.CrsHelper.FlushLog();
				TraceError(ex);
			}
		}
	}

}
