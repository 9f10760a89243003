/*
 * Health of a single sensor from 0 to 3, with -1 when the health is not known.
 */
namespace NationalInstruments.Internal.SystemApi
{
    public enum SensorHealthState : int
    {
        Unknown = -1,
        Normal = 0,
        ExceedsUserDefinedThreshold = 1,
        OutOfSpec = 2,
        RiskOfDamage = 3
    }
}
