/*
 * Immutable ITimedData record that keeps a profile type string, optional begin and end times and a
 * float value exactly as given to its constructor.
 */
using System;

namespace crs.reports.FactReports
{
    public sealed class DbTimeUnit : ITimedData
    {
        public string ProfileType { get; }
        public DateTime? Begin { get; }
        public DateTime? End { get; }
        public float Value { get; }

        public DbTimeUnit(string ref_profile_type, DateTime? begin, DateTime? end, float value)
        {
            ProfileType = ref_profile_type;
            Begin = begin;
            End = end;
            Value = value;
        }
    }
}
