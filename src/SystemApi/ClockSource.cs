/*
 * Clock source in the public namespace: -1 when unknown, 0 to 2 otherwise.
 */
namespace NationalInstruments.SystemApi
{
  public enum ClockSource : int
  {
    Unknown = -1,
    Internal = 0,
    ExternalBuiltInConnector = 1,
    ExternalTimingModule = 2
  }

}
