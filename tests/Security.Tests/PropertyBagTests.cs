/*
 * Tests the public property bag, the internal property bag and its values, and the mapping of
 * error codes to exceptions, with no server. The public bag raises an added event on a tag's first
 * set and a changed event only when a value differs. It also records which tags were set with
 * change tracking on. The XML test writes each wire type code once and reads it back, and the
 * internal bag test covers indexed tags, numeric conversion and removal events.
 */
using System;
using System.Collections.Generic;
using NationalInstruments.Internal.SystemApi;
using NationalInstruments.SystemApi;
using Xunit;
using InternalSysProperty = NationalInstruments.Internal.SystemApi.SysProperty;
using SysApiException = NationalInstruments.SystemApi.SysApiException;

namespace Security.Tests
{
    /// <summary>
    /// The property bags and the error-code mapping.
    /// </summary>
    public class PropertyBagTests
    {
        [Fact]
        public void TypedPropertiesTrackChangesAndCopy()
        {
            var bag = new SysPropertyBag();
            var added = new List<AttributeTagID>();
            var changed = new List<AttributeTagID>();
            bag.PropertyAdded += (s, e) => added.Add(e.Tag);
            bag.PropertyChanged += (s, e) => changed.Add(e.Tag);

            // The two-argument set tracks the change. Passing false keeps SlotNumber out of
            // ChangedTags while still raising events.
            bag.SetProperty(AttributeTagID.ModelName, "Controller 9030");
            bag.SetProperty(AttributeTagID.SlotNumber, 3, false);
            // Setting 3 again raises no changed event. Going from 3 to 4 raises exactly one, as
            // the assertions show.
            bag.SetProperty(AttributeTagID.SlotNumber, 3, false);
            bag.SetProperty(AttributeTagID.SlotNumber, 4, false);

            Assert.Equal("Controller 9030", bag.GetProperty<string>(AttributeTagID.ModelName));
            Assert.Equal(4, bag.GetProperty<int>(AttributeTagID.SlotNumber));
            // The stored type is inferred from the int value passed in.
            Assert.Equal(AttributeType.Int, bag.GetPropertyType(AttributeTagID.SlotNumber));
            Assert.Equal(new List<AttributeTagID> { AttributeTagID.ModelName }, bag.ChangedTags);
            // The first set of each tag raises PropertyAdded, not PropertyChanged.
            Assert.Equal(new List<AttributeTagID> { AttributeTagID.ModelName, AttributeTagID.SlotNumber }, added);
            Assert.Equal(new List<AttributeTagID> { AttributeTagID.SlotNumber }, changed);

            var copy = new SysPropertyBag();
            // CopyTo carries the change flags over along with the values.
            bag.CopyTo(copy);
            Assert.True(copy.IsPropertyChanged(AttributeTagID.ModelName));
            Assert.False(copy.IsPropertyChanged(AttributeTagID.SlotNumber));

            // Clone starts with no changed tags and holds values apart from the source, so setting
            // 5 on the clone leaves 4 in bag.
            var clone = bag.Clone();
            Assert.Empty(clone.ChangedTags);
            Assert.Equal(4, clone[AttributeTagID.SlotNumber]);
            clone.SetProperty(AttributeTagID.SlotNumber, 5);
            Assert.Equal(4, bag.GetProperty<int>(AttributeTagID.SlotNumber));

            // The string cast picks the string overload. Null can be set twice and then replaced
            // by a string without a type mismatch.
            bag.SetProperty(AttributeTagID.ModelName, (string)null);
            bag.SetProperty(AttributeTagID.ModelName, (string)null);
            bag.SetProperty(AttributeTagID.ModelName, "Controller 9031");
            Assert.Equal("Controller 9031", bag.GetProperty<string>(AttributeTagID.ModelName));
        }

        [Fact]
        public void MismatchedAndMissingPropertiesThrow()
        {
            var bag = new SysPropertyBag();
            bag.SetProperty(AttributeTagID.SlotNumber, 3);

            // Once a tag holds an int, setting or getting it as a string throws a mismatch.
            Assert.Throws<SysApiPropertyMismatchException>(() => bag.SetProperty(AttributeTagID.SlotNumber, "three"));
            Assert.Throws<SysApiPropertyMismatchException>(() => bag.GetProperty<string>(AttributeTagID.SlotNumber));
            Assert.Throws<SysApiPropertyDoesNotExistException>(() => bag.GetProperty<int>(AttributeTagID.SerialNumber));
            // GetPropertyOrDefault returns the given fallback for a missing tag instead of
            // throwing.
            Assert.Equal("none", bag.GetPropertyOrDefault(AttributeTagID.SerialNumber, "none"));
        }

        [Fact]
        public void FromXmlStringReadsEveryWireType()
        {
            var when = new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc);
            // The timestamp goes on the wire as whole seconds counted from the epoch subtracted
            // here.
            long seconds = (long)(when - new DateTime(1904, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            var id = Guid.NewGuid();
            // Type codes 1 to 7 carry bool, int, uint, double, Guid, string and timestamp. The
            // timestamp is four hex words with the seconds in the third. For example, "4294967295"
            // with code 3 reads back as uint.MaxValue.
            string xml = "<PropertyBag>" +
                Prop(AttributeTagID.ItemIsDevice, 1, "1") +
                Prop(AttributeTagID.SlotNumber, 2, "-7") +
                Prop(AttributeTagID.VendorNumber, 3, "4294967295") +
                Prop(AttributeTagID.SystemCpuMaxSpeed, 4, "1.5") +
                Prop(AttributeTagID.DriverUniqueID0, 5, id.ToString()) +
                Prop(AttributeTagID.ModelName, 6, "Controller 9030") +
                Prop(AttributeTagID.SystemBootTime, 7, string.Format("0 0 {0:X} 0", seconds)) +
                "</PropertyBag>";

            var bag = SysPropertyBag.FromXmlString(xml);

            Assert.True(bag.GetProperty<bool>(AttributeTagID.ItemIsDevice));
            Assert.Equal(-7, bag.GetProperty<int>(AttributeTagID.SlotNumber));
            Assert.Equal(uint.MaxValue, bag.GetProperty<uint>(AttributeTagID.VendorNumber));
            Assert.Equal(1.5, bag.GetProperty<double>(AttributeTagID.SystemCpuMaxSpeed));
            Assert.Equal(id, bag.GetProperty<Guid>(AttributeTagID.DriverUniqueID0));
            Assert.Equal("Controller 9030", bag.GetProperty<string>(AttributeTagID.ModelName));
            Assert.Equal(when, bag.GetProperty<DateTime>(AttributeTagID.SystemBootTime));
            // A bag parsed from XML starts with no changed tags.
            Assert.Empty(bag.ChangedTags);
        }

        private static string Prop(AttributeTagID tag, int type, string value)
        {
            // Tag and type code are written in hex, matching what FromXmlString parses.
            return string.Format("<Property tag=\"{0:X}\" type=\"{1:X}\">{2}</Property>", (int)tag, type, value);
        }

        [Fact]
        public void InternalBagAddsOffsetsDefaultsAndConverts()
        {
            var bag = new PropertyBag();
            // Adding an int to a tag gives the next indexed tag. BaseTag maps it back to the first
            // one, and the result still works as a public tag ID.
            AttributeTag secondVersion = AttributeTag.FirmwareAvailVer0 + 1;
            bag[secondVersion] = "2.0";
            bag[AttributeTag.SlotNumber] = 3;
            PropertyEventArgs removed = null;
            bag.PropertyRemoved += (s, e) => removed = e;

            Assert.Equal(0x0104D001, (int)secondVersion);
            Assert.Equal(AttributeTag.FirmwareAvailVer0, secondVersion.BaseTag);
            Assert.Equal("2.0", (string)bag.ToSysPropertyBag().GetProperty<string>((AttributeTagID)secondVersion));
            // An int stored as 3 reads back as a double 3.0, so the internal bag converts between
            // numeric types.
            Assert.Equal(3.0, (double)bag[AttributeTag.SlotNumber]);
            Assert.Equal(9, (int)bag.GetPropertyOrDefault(AttributeTag.SerialNumber, 9));
            // An offset that takes the tag out of its range throws ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => AttributeTag.ItemURI + 4096);
            Assert.Throws<PropertyNotExistException>(() => bag.GetProperty(AttributeTag.SerialNumber));
            Assert.Throws<PropertyMismatchException>(() => (string)bag[AttributeTag.SlotNumber]);

            // Deleting raises PropertyRemoved with the tag and its old value, which compares equal
            // to a new value of 3.
            bag.DeleteProperty(AttributeTag.SlotNumber);
            Assert.Equal(AttributeTag.SlotNumber, removed.TagID);
            Assert.Equal(new InternalSysProperty(3), removed.OldValue);
        }

        [Fact]
        public void InternalNumbersCompareByValue()
        {
            var five = new InternalSysProperty(5);

            // Numbers compare by value across int and double in both directions. 5 matches 5.0 but
            // not 5.4.
            Assert.True(five == new InternalSysProperty(5.0));
            Assert.True(five.Equals(5.0));
            Assert.False(five == new InternalSysProperty(5.4));
            Assert.False(new InternalSysProperty(5.4) == five);
            Assert.False(five.Equals(5.4));
            Assert.False(new InternalSysProperty(1) == new InternalSysProperty(uint.MaxValue));
            Assert.False(five.Equals("five"));
            // A string, a distinct integer value, and a long too large for an int do not equal the
            // int 5.
            Assert.False(five.Equals(5000000000L));
        }

        [Fact]
        public void ThrowSysExceptionMapsCodes()
        {
            // S_FALSE maps to no exception. The cases below map to specific subclasses, to
            // ArgumentException, or to the base type keeping the code.
            SysApiException.throwSysException(mxSysErrorCode.S_FALSE);
            Assert.Throws<SysApiUriUnauthorizedException>(() => SysApiException.throwSysException(mxSysErrorCode.E_SYSAPI_URI_UNAUTHORIZED));
            Assert.Throws<SysApiItemDoesNotExistException>(() => SysApiException.throwSysException(mxSysErrorCode.E_SYSAPI_ITEM_NOT_EXIST));
            Assert.Throws<ArgumentException>(() => SysApiException.throwSysException(mxSysErrorCode.E_SYSAPI_INVALIDARG));
            var other = Assert.Throws<SysApiException>(() => SysApiException.throwSysException(mxSysErrorCode.E_SYSAPI_FIRMWARE_BAD_IMAGE));
            Assert.Equal(mxSysErrorCode.E_SYSAPI_FIRMWARE_BAD_IMAGE, other.ErrorCode);
            var missing = Assert.Throws<SysApiPropertyDoesNotExistException>(() => SysApiException.throwSysException(mxSysErrorCode.E_SYSAPI_PROP_NOT_EXIST));
            Assert.Equal(mxSysErrorCode.E_SYSAPI_PROP_NOT_EXIST, missing.ErrorCode);
        }
    }
}
