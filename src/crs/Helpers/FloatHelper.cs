using System;

namespace crs.Helpers
{
	public static class FloatHelper
	{
		/// <summary>Погрешность сравнения чисел с плавающей точкой.</summary>
		public const double Epsilon = 1e-9;

		public static bool IsZero(this double value)
		{
			return Math.Abs(value) < Epsilon;
		}

		/// <summary>Округление до digits знаков, половина - от нуля.</summary>
		public static double Round(double value, int digits)
		{
			return Math.Round(value, digits, MidpointRounding.AwayFromZero);
		}
	}
}
