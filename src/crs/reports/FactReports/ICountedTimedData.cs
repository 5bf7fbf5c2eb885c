/*
 * Two read-only contracts: a timed value with optional bounds and a profile type, and its
 * extension adding integer plan and fact counts.
 */
using System;


namespace crs.reports.FactReports
{
    public interface ITimedData
    {
        DateTime? Begin { get; }
        DateTime? End { get; }
        string ProfileType { get; }
        float Value { get; }
    }

    public interface ICountedTimedData : ITimedData
    {
        int Plan { get; }
        int Fact { get; }
    }
}
