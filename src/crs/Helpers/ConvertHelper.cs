namespace crs.Helpers
{
	public static class ConvertHelper
	{
		/// <summary>Число NUMBER базы как float; null - 0.</summary>
		public static float ToSingle(this decimal? value)
		{
			return (float) (value ?? 0m);
		}
	}
}
