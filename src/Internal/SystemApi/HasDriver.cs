/*
 * Driver installation state, with -1 when the state is not known.
 */
namespace NationalInstruments.Internal.SystemApi
{
    public enum HasDriver : int
    {
        Unknown = -1,
        NotInstalled = 0,
        Installed = 1
    }
}
