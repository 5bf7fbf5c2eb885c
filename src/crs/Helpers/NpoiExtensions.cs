/*
 * Helpers for writing NPOI cells. One creates a cell with an optional style. The other stores a
 * value by its TypeCode, so numbers, dates and flags keep their native cell types instead of
 * becoming text.
 */
using System;
using NPOI.SS.UserModel;

namespace crs.Helpers
{
	/// <summary>Запись ячеек NPOI по коду типа значения.</summary>
	public static class NpoiExtensions
	{
		public static ICell CreateCellWithStyle(this IRow row, int column, ICellStyle style)
		{
			var cell = row.CreateCell(column);
			// A null style leaves the new cell's style untouched.
			if (style != null)
				cell.CellStyle = style;
			return cell;
		}

		/// <summary>Числа и даты пишутся значением, логические - флагом, остальное - текстом.</summary>
		public static void SetCellValue(this ICell cell, TypeCode typeCode, object value)
		{
			switch (typeCode)
			{
				case TypeCode.Int16:
				case TypeCode.Int32:
				case TypeCode.Int64:
				case TypeCode.UInt16:
				case TypeCode.UInt32:
				case TypeCode.UInt64:
				case TypeCode.Single:
				case TypeCode.Double:
				case TypeCode.Decimal:
					// Every numeric code is converted to double, the one numeric type a cell value
					// holds.
					cell.SetCellValue(Convert.ToDouble(value));
					break;
				case TypeCode.DateTime:
					cell.SetCellValue((DateTime)value);
					break;
				case TypeCode.Boolean:
					cell.SetCellValue((bool)value);
					break;
				// Everything else lands here; Convert.ToString turns null or DBNull into an empty
				// string.
				default:
					cell.SetCellValue(Convert.ToString(value));
					break;
			}
		}
	}
}
