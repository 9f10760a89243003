/*
 * Overall health level from 0 (Normal) to 3, with -1 when not known.
 */
namespace NationalInstruments.Internal.SystemApi
{
    public enum HealthSummary : int
    {
        Unknown = -1,
        Normal = 0,
        NearOutOfSpec = 1,
        OutOfSpec = 2,
        RiskOfDamage = 3
    }
}
