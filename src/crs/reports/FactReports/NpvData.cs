/*
 * Holds a profile type object, three Guid identifiers and actual begin and end times, and exposes
 * them through ITimedData with the profile type's value text and the actual times. Equality and
 * hashing use the profile type object, the three Guids and the two actual times, which lets
 * duplicates collapse in hashed collections.
 */
using System;
using System.Collections.Generic;
using Crs.Db;

namespace crs.reports.FactReports
{
    internal class NpvData : ITimedData
    {
        public CRS_ref_profile_type ProfileTypeObject { get; }
        public Guid UidWellPhase { get; }
        public Guid Dbid { get; }
        public Guid UidReason { get; }
        public DateTime? FactTimeBegin { get; }
        public DateTime? FactTimeEnd { get; }
        public DateTime? PlanTimeBegin { get; }
        public DateTime? PlanTimeEnd { get; }
        public string ProfileType => ProfileTypeObject?.value;
        public DateTime? Begin => FactTimeBegin;
        public DateTime? End => FactTimeEnd;
        public float Value { get; }

        /// <summary>
        /// Only actual times are taken here: timeBegin and timeEnd become FactTimeBegin and
        /// FactTimeEnd, and these also back Begin and End.
        /// </summary>
        public NpvData(CRS_ref_profile_type ref_profile_type, Guid uidWellPhase, Guid dbid, Guid uidReason, DateTime? timeBegin, DateTime? timeEnd)
        {
            ProfileTypeObject = ref_profile_type;
            this.UidWellPhase = uidWellPhase;
            this.Dbid = dbid;
            this.UidReason = uidReason;
            this.FactTimeBegin = timeBegin;
            this.FactTimeEnd = timeEnd;
        }

        /// <summary>
        /// The default comparer treats two null profile types as equal; the planned times and Value
        /// are not part of the comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            NpvData data = obj as NpvData;
            return data != null &&
                   EqualityComparer<CRS_ref_profile_type>.Default.Equals(ProfileTypeObject, data.ProfileTypeObject) &&
                   UidWellPhase.Equals(data.UidWellPhase) &&
                   Dbid.Equals(data.Dbid) &&
                   UidReason.Equals(data.UidReason) &&
                   FactTimeBegin == data.FactTimeBegin &&
                   FactTimeEnd == data.FactTimeEnd;
        }

        /// <summary>
        /// Combines exactly the six fields Equals checks, multiplying by -1521134295 before adding
        /// each hash, so equal instances produce the same hash.
        /// </summary>
        public override int GetHashCode() => 
            (((((unchecked(873584258 * -1521134295) + EqualityComparer<CRS_ref_profile_type>.Default.GetHashCode(ProfileTypeObject)) * -1521134295 + UidWellPhase.GetHashCode()) * -1521134295 + Dbid.GetHashCode()) * -1521134295 + UidReason.GetHashCode()) * -1521134295 + FactTimeBegin.GetHashCode()) * -1521134295 + FactTimeEnd.GetHashCode();
    }
}
