/*
 * Numbers technology groups from 1 to 21 with an int backing. No member has value 0, so
 * default(GroupType) has no name.
 */
namespace NationalInstruments.Internal
{
  public enum GroupType : int
  {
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
    XNET = 15,
    ModularInstruments = 16,
    OSI = 17,
    RF = 18,
    LabVIEWCore = 19,
    LabVIEWRealTime = 20,
    WebTech = 21,
  }
}
