/*
 * Sync link kinds RTSI (1) and PXI_TRIG (2). Zero, the default, has no name.
 */
namespace NationalInstruments.Internal.SystemApi
{
  public enum SyncLinkType : uint
  {
    RTSI = 1,
    PXI_TRIG = 2
  }
}
