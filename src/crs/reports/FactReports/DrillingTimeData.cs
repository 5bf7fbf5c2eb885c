/*
 * Holds a profile type object with actual and planned begin and end times, and exposes it through
 * ITimedData using the profile type's value text and the actual times only. Equality and hashing
 * cover the profile type object and all four times, so instances can act as set or dictionary
 * keys.
 */
using System;
using System.Collections.Generic;
using Crs.Db;

namespace crs.reports.FactReports
{
    internal class DrillingTimeData : ITimedData
    {
        public DateTime? FactTimeBegin { get; }
        public DateTime? FactTimeEnd { get; }
        public DateTime? PlanTimeBegin { get; }
        public DateTime? PlanTimeEnd { get; }
        public CRS_ref_profile_type ProfileTypeObject { get; }
        /// <summary>
        /// Null-conditional access yields null when no profile type object was given, instead of
        /// throwing.
        /// </summary>
        public string ProfileType => ProfileTypeObject?.value;
        public DateTime? Begin => FactTimeBegin;
        public DateTime? End => FactTimeEnd;
        public float Value { get; }

        public DrillingTimeData(CRS_ref_profile_type type, DateTime? beginActual, DateTime? beginPlanned,
            DateTime? endActual, DateTime? endPlanned)
        {
            ProfileTypeObject = type;
            FactTimeBegin = beginActual;
            PlanTimeBegin = beginPlanned;
            FactTimeEnd = endActual;
            PlanTimeEnd = endPlanned;
        }

        /// <summary>
        /// The profile type goes through the default comparer, so two null types count as equal;
        /// Value is not part of the comparison.
        /// </summary>
        public override bool Equals(object obj)
        {
            DrillingTimeData data = obj as DrillingTimeData;
            return data != null &&
                   EqualityComparer<CRS_ref_profile_type>.Default.Equals(ProfileTypeObject, data.ProfileTypeObject) &&
                   FactTimeBegin == data.FactTimeBegin &&
                   PlanTimeBegin == data.PlanTimeBegin &&
                   FactTimeEnd == data.FactTimeEnd &&
                   PlanTimeEnd == data.PlanTimeEnd;
        }

        /// <summary>
        /// Folds the same five fields that Equals compares, multiplying the running hash by
        /// -1521134295 before adding each field's hash, so objects that are equal always hash
        /// alike.
        /// </summary>
        public override int GetHashCode() => 
            ((((unchecked(561838925 * -1521134295) + EqualityComparer<CRS_ref_profile_type>.Default.GetHashCode(ProfileTypeObject)) * -1521134295 + FactTimeBegin.GetHashCode()) * -1521134295 + PlanTimeBegin.GetHashCode()) * -1521134295 + FactTimeEnd.GetHashCode()) * -1521134295 + PlanTimeEnd.GetHashCode();
    }
}
