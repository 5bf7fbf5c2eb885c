/*
 * Compares and hashes a pair by its two values, using the default comparers, so nulls are handled.
 */
using System.Collections.Generic;

namespace crs.reports.FactReports
{
	/// <summary>Пара значений с равенством по значениям: ключ группировки отчетов.</summary>
	internal sealed class ct<T0, T1>
	{
		public ct(T0 field0, T1 field1)
		{
			Field0 = field0;
			Field1 = field1;
		}

		public T0 Field0 { get; }
		public T1 Field1 { get; }

		public override bool Equals(object obj) =>
			obj is ct<T0, T1> other && EqualityComparer<T0>.Default.Equals(Field0, other.Field0) && EqualityComparer<T1>.Default.Equals(Field1, other.Field1);

		/// <summary>
		/// Multiplication binds before XOR, so the first hash is scaled by 397 and then XORed with
		/// the second.
		/// </summary>
		public override int GetHashCode() =>
			EqualityComparer<T0>.Default.GetHashCode(Field0) * 397 ^ EqualityComparer<T1>.Default.GetHashCode(Field1);
	}
}
