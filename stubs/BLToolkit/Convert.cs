// Stand-in for BLToolkit (BLToolkit.Common.Convert): only the members this project calls.
using System;
using System.Globalization;

namespace BLToolkit.Common
{
	public static class Convert
	{
		/// <summary>null, DBNull and an empty or unparsable string give null; numbers and numeric strings their value.</summary>
		public static double? ToNullableDouble(object p)
		{
			if (p == null || p is DBNull) return null;
			if (p is string s)
			{
				double d;
				return double.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out d) ? d : (double?)null;
			}
			return System.Convert.ToDouble(p, CultureInfo.InvariantCulture);
		}
	}
}
