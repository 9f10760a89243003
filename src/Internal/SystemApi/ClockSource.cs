/*
 * Clock source: -1 when unknown, and 0 to 2 for internal or external sources.
 */
namespace NationalInstruments.Internal.SystemApi
{
    public enum ClockSource : int
    {
        Unknown = -1,
        Internal = 0,
        ExternalBuiltInConnector = 1,
        ExternalTimingModule = 2
    }
}
