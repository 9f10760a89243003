/*
 * Public bus kinds with an implicit int backing. The obsolete FlexAdapter and Accessory both equal
 * 13, so they compare equal.
 */
using System;


namespace NationalInstruments.SystemApi
{
  public enum AttrBusType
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
    [Obsolete("FlexAdapter has been renamed to Accessory")]
    FlexAdapter = 13,
    Accessory = 13,
    Can = 14,
  }
}
