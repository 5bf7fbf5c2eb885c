/*
 * Fills an Excel workbook with an operative report, putting the total on sheet 1 and each DZO item
 * on the sheets after it. WriteData prepares the sheets and calls WriteDataByDzo for each one.
 * WriteDataByDzo widens the sheet and gives every data column a block of four worksheet columns.
 * SetColumn sends each mark group to its fixed starting row, and SetMarkGroup writes plan/fact
 * pairs for four row groups, leaving null where a row group is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace crs.reports.FactReports.OperativeReportPrimitives
{
	class ReportWriter
	{
		public void WriteData(CrsExcelHelperBase builder, OperativeReportFullData data)
		{
			// Sheets are set up before any writing because item sheets are later addressed by
			// index 2, 3 and so on.
			builder.CopyExcelSheet(1, data.DzoItems.Count());
			WriteDataByDzo(builder, data.Total.Columns, data.Total.DzoName, 1);
			// The total uses index 1, so the pre-increment puts the first item on sheet 2.
			var index = 1;

			foreach (var item in data.DzoItems)
			{
				index++;
				WriteDataByDzo(builder, item.Columns, item.DzoName, index);
			}
		}

		private void WriteDataByDzo(CrsExcelHelperBase builder, IEnumerable<OperativeReportDataColumn> columns, string dzoNames, int sheetIndex)
		{
			dynamic worksheet = builder.GetWorksheet(sheetIndex);

			// The template holds one B–E block, so count minus one more blocks are copied, one for
			// each remaining data column.
			builder.CopyExcelColumns(worksheet, "B", "E", columns.Count() - 1);
			builder.SetExcelSheetName(worksheet, dzoNames);

			// Blocks start at column 2 and step by 4, so the third data column starts at column
			// 10.
			var columnNumber = 2;
			var quarterStartingColumNumber = 2;

			foreach (var column in columns)
			{
				SetColumn(builder, worksheet, column, columnNumber);

				// For months at 2, 6 and 10 and a quarter at 14, columns 2–13 are grouped and the
				// quarter block stays outside the group. The next group then starts at 18.
				if (column.ColumnType == OperativeReportColumnType.Quarter)
				{
					builder.GroupColumns(worksheet, quarterStartingColumNumber, columnNumber - 1);
					quarterStartingColumNumber = columnNumber + 4;
				}

				columnNumber += 4;
			}

			builder.SetColumnAutoFit(worksheet, 2, columnNumber);
			builder.SetExcelValue(worksheet, 1, 1, dzoNames);
		}

		private void SetColumn(CrsExcelHelperBase builder, dynamic worksheet, OperativeReportDataColumn column, int columnNumber)
		{
			builder.SetExcelValue(worksheet, columnNumber, 2, column.Name);

			foreach (var markGroup in column.MarkGroups)
			{
				// Npv moves BNNS and BGS one row lower, so with start row 6 the rows are 6, 7, 9
				// and 10. DrillingTime fills 12–15 with no gap.
				var offset = markGroup.Type == OperativeReportMarkGroupType.Npv ? 1 : 0;
				switch (markGroup.Type)
				{
					case OperativeReportMarkGroupType.Npv:
						SetMarkGroup(builder, worksheet, columnNumber, 6, offset, markGroup);
						break;

					case OperativeReportMarkGroupType.DrillingTime:
						SetMarkGroup(builder, worksheet, columnNumber, 12, offset, markGroup);
						break;

					case OperativeReportMarkGroupType.FinishedWells:
						SetMarkGroup(builder, worksheet, columnNumber, 17, offset, markGroup);
						break;

					case OperativeReportMarkGroupType.DrillingCount:
						SetMarkGroup(builder, worksheet, columnNumber, 22, offset, markGroup);
						break;

					// A mark group type outside the four handled ones stops the whole write.
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
		}

		private static void SetMarkGroup(CrsExcelHelperBase builder, dynamic worksheet, int columnNumber, int rowNumber, int offset, OperativeReportMarkGroup column)
		{
			// Plan goes in the block's first column and fact in the column next to it.
			builder.SetExcelValue(worksheet, columnNumber, rowNumber, GetPlanValueSafe(column, OperativeReportDataRowGroups.NNS));
			builder.SetExcelValue(worksheet, columnNumber + 1, rowNumber, GetFactValueSafe(column, OperativeReportDataRowGroups.NNS));

			builder.SetExcelValue(worksheet, columnNumber, rowNumber + 1, GetPlanValueSafe(column, OperativeReportDataRowGroups.GS));
			builder.SetExcelValue(worksheet, columnNumber + 1, rowNumber + 1, GetFactValueSafe(column, OperativeReportDataRowGroups.GS));

			builder.SetExcelValue(worksheet, columnNumber, rowNumber + 2 + offset, GetPlanValueSafe(column, OperativeReportDataRowGroups.BNNS));
			builder.SetExcelValue(worksheet, columnNumber + 1, rowNumber + 2 + offset, GetFactValueSafe(column, OperativeReportDataRowGroups.BNNS));
			builder.SetExcelValue(worksheet, columnNumber, rowNumber + 3 + offset, GetPlanValueSafe(column, OperativeReportDataRowGroups.BGS));
			builder.SetExcelValue(worksheet, columnNumber + 1, rowNumber + 3 + offset, GetFactValueSafe(column, OperativeReportDataRowGroups.BGS));
		}

		private static float? GetPlanValueSafe(OperativeReportMarkGroup column, OperativeReportDataRowGroups key)
		{
			// An absent row group gives null instead of a failed dictionary lookup.
			if (!column.Rows.ContainsKey(key))
				return null;

			return column.Rows[key].Plan;
		}

		private static float? GetFactValueSafe(OperativeReportMarkGroup column, OperativeReportDataRowGroups key)
		{
			if (!column.Rows.ContainsKey(key))
				return null;

			return column.Rows[key].Fact;
		}
	}
}
