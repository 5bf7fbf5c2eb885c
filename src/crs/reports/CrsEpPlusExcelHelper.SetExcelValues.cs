/*
 * Overrides the base helper's SetExcelValues, which takes a worksheet, two column-row corners and
 * a two-dimensional value array.
 */
namespace crs.reports
{
	partial class CrsEpPlusExcelHelper : CrsExcelHelperBase
	{
		public override void SetExcelValues(object worksheet,
			int col1, int row1,
			int col2, int row2,
			object[,] values)
		{

		}
	}
}
