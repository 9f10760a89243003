/*
 * Sync reservation kind as uint: none, explicit or implicit, valued 0 to 2.
 */
namespace NationalInstruments.Internal.SystemApi
{
  public enum SyncReservationType : uint
  {
    None = 0,
    Explicit = 1,
    Implicit = 2

  }

}
