using System;
using System.Collections.Generic;

namespace crs.Common
{
	/// <summary>
	/// Естественный порядок строк: числа сравниваются по значению, буквенные части - сначала по
	/// длине, затем по алфавиту (как имена столбцов Excel: "B" раньше "AA", "A2" раньше "A10").
	/// </summary>
	public sealed class NaturalStringComparer : IComparer<string>
	{
		public static readonly NaturalStringComparer Default = new NaturalStringComparer();

		public int Compare(string x, string y)
		{
			if (x == null || y == null) return x == null ? (y == null ? 0 : -1) : 1;
			int i = 0, j = 0;
			while (i < x.Length && j < y.Length)
			{
				var digits = char.IsDigit(x[i]);
				if (digits != char.IsDigit(y[j])) return digits ? -1 : 1;
				int ei = i, ej = j;
				while (ei < x.Length && char.IsDigit(x[ei]) == digits) ei++;
				while (ej < y.Length && char.IsDigit(y[ej]) == digits) ej++;
				string a = x.Substring(i, ei - i), b = y.Substring(j, ej - j);
				if (digits) { a = a.TrimStart('0'); b = b.TrimStart('0'); }
				var c = a.Length != b.Length ? a.Length.CompareTo(b.Length) : string.CompareOrdinal(a, b);
				if (c != 0) return c;
				i = ei; j = ej;
			}
			return (x.Length - i).CompareTo(y.Length - j);
		}
	}
}
