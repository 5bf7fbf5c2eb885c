/*
 * Lays out signature blocks on the first worksheet of an Excel report. AddSignatures splits the
 * signatures into top and bottom groups, and GetSignsObject turns each group into a 20-column
 * value grid. The top grid is written from row 70 and the bottom grid from row 3, with template
 * rows copied when a grid needs more than four rows. Position captions come from a static
 * dictionary keyed by position id, which is shared by every instance of the report.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using crs.Api;
using crs.Helpers;
using crs.model.Reports;
using Crs.Db;
using DrillProject.Data.Reference;
using DrillProject.Data.Setting;
using LinqToDB.Common;

namespace crs.reports.PlanReports
{
	/// <summary>
	/// 2.7.8. График строительства скважин (Эб)
	/// </summary>
	internal sealed partial class ГрафСтрваСкважинЭб : CrsExcelReportBuilderBase
	{
		/// <summary>
		/// Список должностей для подписей
		/// </summary>
		private static Dictionary<Guid, RefPosition> _refPositionDictionary = new Dictionary<Guid, RefPosition>();

		/// <summary>
		/// Список работ для подписей
		/// </summary>
		private static Dictionary<Guid, CRS_ref_work> _refWorkDictionary = new Dictionary<Guid, CRS_ref_work>();

		/// <summary>
		/// Список категорий скважин для подписей
		/// </summary>
		private static Dictionary<Guid, CRS_ref_well_kind> _refWellKindDictionary = new Dictionary<Guid, CRS_ref_well_kind>();

		/// <summary>
		/// Список опорных геологических объектов для подписей
		/// </summary>
		private static Dictionary<Guid, CRS_ref_formation> _refFormationDictionary = new Dictionary<Guid, CRS_ref_formation>();

		/// <summary>
		/// Добавление подписей
		/// </summary>
		/// <param name="signatures"></param>
		/// <returns>Количество свободных строк внизу подписей, которые можно использовать в дальнейшей работе</returns>
		private int AddSignatures(SettingReportSignature[] signatures)
		{
			// Only the bottom group adds to this count, so extra rows at the top are never
			// reported to the caller.
			var excessRowsCount = 0;
			if (signatures.Any())
			{
				// Вверху страницы
				var topSigns = GetSignsObject(signatures.Where(f => f.VerticalAlignment == SettingReportSignatureVerticalAlignment.Top).ToArray());
				var counter = topSigns.GetLength(0);
				if (counter > 0)
				{
					// Four rows are written without copying; beyond that, row 70 is copied counter
					// - 4 times so that the block has room.
					if (counter > 4)
						this.CopyExcelRows(GetWorksheet(1), 70, 70, counter - 4);
					SetExcelValues(GetWorksheet(1), $"B70:U{70 + counter - 1}", topSigns);
					SetBackgroundColor(GetWorksheet(1), $"B70:U{70 + counter - 1}", System.Drawing.Color.White);
				}
				// Внизу страницы
				var bottomSigns = GetSignsObject(signatures.Where(f => f.VerticalAlignment == SettingReportSignatureVerticalAlignment.Bottom).ToArray());
				var bottomCounter = bottomSigns.GetLength(0);
				if (bottomCounter > 0)
				{
					if (bottomCounter > 4)
					{
						this.CopyExcelRows(GetWorksheet(1), 3, 3, bottomCounter - 4);
						excessRowsCount = bottomCounter - 4;
					}
					SetExcelValues(GetWorksheet(1), $"B3:U{3 + bottomCounter - 1}", bottomSigns);
					SetBackgroundColor(GetWorksheet(1), $"B3:U{3 + bottomCounter - 1}", System.Drawing.Color.White);
				}
			}
			return excessRowsCount;
		}

		/// <summary>
		/// Получение массива данных о подписях
		/// </summary>
		/// <param name="signatures"></param>
		/// <returns></returns>
		private static object[,] GetSignsObject(SettingReportSignature[] signatures)
		{
			object[,] rezult = new object[0, 0];
			if (signatures.Any())
			{
				// The grid height is set by the largest alignment group. For example, two Left
				// signatures and one Right give columnsCount 2, so the grid has 6*2-2 = 10 rows.
				var columnsCount = (from f in signatures
									group f by f.HorizontalAlignment
										into g
									select g.Count()).Select(f => f).Max();
				rezult = new object[6 * columnsCount - 2, 20];
				// These hold the next free row for each alignment. Each signature takes its
				// offset, offset+2 and offset+3, and then the offset moves by 6. Two Left
				// signatures fill rows 0, 2, 3 and 6, 8, 9.
				var left = 0;
				var right = 0;
				var center = 0;
				foreach (var f in signatures)
				{
					int column;
					int indent;
					switch (f.HorizontalAlignment)
					{
						// The indent is a column index within the 20-column grid that maps onto
						// B:U.
						case SettingReportSignatureHorizontalAlignment.Left:
							column = left;
							indent = 0;
							left = left + 6;
							break;
						case SettingReportSignatureHorizontalAlignment.Center:
							column = center;
							indent = 8;
							center = center + 6;
							break;
						case SettingReportSignatureHorizontalAlignment.Right:
							column = right;
							indent = 19; // строки налеплялись друг на друга, поэтому поставлено 19, а не 17 (R). 19 - S. crs4_008654.
							right = right + 6;
							break;
						default:
							// Any alignment other than Left, Center or Right aborts the whole
							// report.
							throw new ArgumentOutOfRangeException();
					}

					if (f.PositionId.HasValue)
					{
						// An id that is missing from the dictionary gets the same placeholder as a
						// signature that has no position.
						if (_refPositionDictionary.ContainsKey(f.PositionId.Value))
						{
							rezult[column, indent] = _refPositionDictionary[f.PositionId.Value].Name;
						}
						else
							rezult[column, indent] = "Неизвестно";
					}
					else
						rezult[column, indent] = "Неизвестно";
					// The signer's name goes two rows below the position, and the date line goes
					// on the row after the name.
					column = column + 2;
					rezult[column, indent] = f.Name;
					column = column + 1;
					rezult[column, indent] = "_____   _________________20___г.";
				}
			}
			return rezult;
		}


	}
}
