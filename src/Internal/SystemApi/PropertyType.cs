using System;


namespace NationalInstruments.Internal.SystemApi
{
    /// <summary>
    /// Values are part of the native protocol, so adding is fine but renumbering breaks interop.
    /// </summary>
    public enum PropertyType : int
    {
        //These basic data types match up to the SysAPI native parameter types
        //Do not change these
        Unknown = 0x00,
        Bool = 0x01,
        Int = 0x02,
        UnsignedInt = 0x03,
        Double = 0x04,
        Guid = 0x05,
        UnicodeString = 0x06,
        Timestamp = 0x07,
    }
}
