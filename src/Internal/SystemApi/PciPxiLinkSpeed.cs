/*
 * PCI/PXI link speed codes 0 to 2, with -1 when the speed is not known.
 */
namespace NationalInstruments.Internal.SystemApi
{
  public enum PciPxiLinkSpeed : int
  {
    Unknown = -1,
    GT2_5 = 0,
    GT5_0 = 1,
    GT8_0 = 2
  }
}
