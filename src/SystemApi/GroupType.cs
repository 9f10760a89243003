/*
 * Groups 0 to 17, where 0 is Reserved. The internal GroupType goes up to 21 and has no Reserved
 * member.
 */
namespace NationalInstruments.SystemApi
{
  public enum GroupType : int
  {
    Reserved = 0,
    SystemAPI = 1,
    DAQ = 2,
    GPIB = 3,
    VISA = 4,
    RIO = 5,
    FieldPoint = 6,
    IMAQ = 7,
    Motion = 8,
    VXI = 9,
    CAN = 10,
    PXI = 11,
    Serial = 12,
    SCS = 13,
    PTP1588 = 14,
    Xnet = 15,
    ModularInstruments = 16,
    Osi = 17
  }
}
