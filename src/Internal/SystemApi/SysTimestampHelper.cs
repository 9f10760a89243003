/*
 * Converts between DateTime and a four-word UTC timestamp. t1 and t2 form a 64-bit fraction of a
 * second, counted in units of 2^-64, and t3 and t4 form a 64-bit seconds count, with the low word
 * first in each pair. Four zero words and DateTime.MinValue map to each other.
 */
using System;

namespace NationalInstruments.Internal.SystemApi
{
    class SysTimestampHelper
    {
        const UInt64 offsetBetween0001And1904 = 18446744013656799616;
        const UInt64 ticksConversionUnit = 10000000;

        public static DateTime ConvertTimestampUTC(UInt32 t1, UInt32 t2, UInt32 t3, UInt32 t4)
        {
            if (t1 == 0 && t2 == 0 && t3 == 0 && t4 == 0)
            {
                return DateTime.MinValue;
            }

            UInt64 h = ((UInt64)t4 << 32) | t3;
            // The subtraction is unsigned and wraps modulo 2^64, and the reverse method adds the
            // same constant, so the two directions undo each other.
            UInt64 secondsSinceYear1 = h - offsetBetween0001And1904;

            UInt64 l = ((UInt64)t2 << 32) | t1;
            // For example, l = 2^63 gives 0.5 s, which adds 5,000,000 ticks.
            double fractionOfSecond = Math.Pow(2, -64) * l;

            Int64 ticks = (Int64)(secondsSinceYear1 * ticksConversionUnit + fractionOfSecond * ticksConversionUnit);
            return new DateTime(ticks, DateTimeKind.Utc);
        }

        public static UInt32[] ConvertTimestampUTC(DateTime dt)
        {
            if (dt == DateTime.MinValue)
                return new UInt32[4];

            Int64 ticks = dt.ToUniversalTime().Ticks;
            UInt64 secondsSinceYear1 = (UInt64)ticks / ticksConversionUnit;
            UInt64 secondsSince1904 = secondsSinceYear1 + offsetBetween0001And1904;
            ticks -= ((Int64)secondsSinceYear1) * 10000000L;
            double fractionOfSecond = ticks / 10000000.0;
            UInt64 fractionOfSecond64 = (UInt64)(Math.Pow(2, 64) * fractionOfSecond);
            return new UInt32[] { (UInt32)fractionOfSecond64, (UInt32)(fractionOfSecond64 >> 32), (UInt32)secondsSince1904, (UInt32)(secondsSince1904 >> 32) };
        }
    }
}
