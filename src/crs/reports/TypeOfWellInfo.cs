
namespace crs.reports
{
    /// <summary>
    /// The numeric values are explicit; keep them fixed when adding members.
    /// ACTUAL and DrillPlan are synonyms of FACT: the ДБиВР slides read the fact under these names.
    /// </summary>
    enum TypeOfWellInfo
    {
        FACT = 0,
        ACTUAL = FACT,
        DrillPlan = FACT,
        BP = 1,
        PLAN = 2
    }

}
