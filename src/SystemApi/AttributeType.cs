using System;

namespace NationalInstruments.SystemApi
{
    /// <summary>
    /// Wire type codes; must stay the same as PropertyType.
    /// </summary>
    public enum AttributeType : int
    {
        //These basic data types match up to the SysAPI native parameter types
        //Do not change these
        None = 0x00,
        Bool = 0x01,
        Int = 0x02,
        UnsignedInt = 0x03,
        Double = 0x04,
        Guid = 0x05,
        UnicodeString = 0x06,
        Timestamp = 0x07,
    }
}
