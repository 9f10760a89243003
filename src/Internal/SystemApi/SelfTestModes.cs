/*
 * Self-test depth as flags 1, 2 and 4, which can be combined; None is 0.
 */
using System;


namespace NationalInstruments.Internal.SystemApi
{
    [Flags]
    public enum SelfTestModes : uint
    {
        None = 0x00,
        Basic = 0x01,
        Intermediate = 0x02,
        Full = 0x04
    }
}
