/*
 * Bus kinds a device connects through, stored as uint. The obsolete FlexAdapter shares value 13
 * with Accessory, so the two compare equal.
 */
using System;


namespace NationalInstruments.Internal.SystemApi
{
  public enum AttrBusType : uint
  {
    BuiltInSystem = 0,
    PciPxi = 1,
    Usb = 2,
    Gpib = 3,
    Vxi = 4,
    Serial = 5,
    TcpIp = 6,
    cRio = 7,
    Scxi = 8,
    cDaq = 9,
    SwitchBlock = 10,
    Scc = 11,
    FireWire = 12,
    Accessory = 13,
    [Obsolete("FlexAdapter has been renamed to Accessory", false)]
    FlexAdapter = 13,
    Can = 14,
  }
}
