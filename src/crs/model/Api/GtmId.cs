using System;
using System.Collections.Generic;

namespace crs.model.Api
{
	/// <summary>
	/// Работа на скважине (ГТМ) в интеграции СМБ: WellId - скважина CRS_smb_well (uidSmbGtm), PhaseId -
	/// фаза работы в данных бурения (wsr_complex.uidWellPhase).
	/// </summary>
	public struct GtmId : IEquatable<GtmId>
	{
		public GtmId(Guid wellId, Guid phaseId)
		{
			WellId = wellId;
			PhaseId = phaseId;
		}

		public Guid WellId { get; }
		public Guid PhaseId { get; }

		public bool Equals(GtmId other) => WellId == other.WellId && PhaseId == other.PhaseId;
		public override bool Equals(object obj) => obj is GtmId other && Equals(other);
		public override int GetHashCode() => WellId.GetHashCode() * 397 ^ PhaseId.GetHashCode();
	}

	public static class DictionaryExtensions
	{
		/// <summary>Значение по ключу, default - если ключа нет.</summary>
		public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
		{
			TValue value;
			return dictionary.TryGetValue(key, out value) ? value : default(TValue);
		}
	}
}
