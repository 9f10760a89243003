/*
 * Presence state; the two negative values mean initializing (-2) or unknown (-1).
 */
namespace NationalInstruments.Internal.SystemApi
{
    public enum IsPresentStatus : int
    {
        Initializing = -2,
        Unknown = -1,
        NotPresent = 0,
        Present = 1
    }
}
