
namespace crs.reports
{
    /// <summary>
    /// The numeric values are explicit; keep them fixed when adding members.
    /// </summary>
    enum TypeOfWellInfo
    {
        FACT = 0,
        BP = 1,
        PLAN = 2,
        ACTUAL = 3,
        DrillPlan = 4,
        FORECAST = 5
    }

}
