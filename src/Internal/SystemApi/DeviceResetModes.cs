/*
 * Reset actions that combine as flags. Both actions together give 3, and None (0) requests
 * neither.
 */
using System;


namespace NationalInstruments.Internal.SystemApi
{
  [Flags]
  public enum DeviceResetModes : uint
  {
    None = 0,
    ReinitializeHardware = 1,
    ClearSoftwareSettings = 2
  }

}
