/*
 * Wraps a 32-bit attribute number in a value type that can move freely between int, uint and
 * AttributeTagID while still being compared, hashed and ordered as a number. All state is the
 * single _tag field. Every conversion, the + operator and BaseTag read or build that int, and
 * equality, hashing and ordering all reduce to comparing it. BaseTag clears the low 12 bits and +
 * adds at most 4095, so a caller can step from a group's base tag to a nearby tag. The static
 * readonly fields are named instances built from AttributeTagID members, including Obsolete-marked
 * aliases under older names.
 */
using System;
using NationalInstruments.SystemApi; 


namespace NationalInstruments.Internal.SystemApi
{
    /// <summary>
    /// AttributeTag Class
    /// 
    /// Notes: 
    /// This struct has both implied casts and explicit casts for ease of use and conciseness.
    /// It converts implicitly to and from int and AttributeTagID, and explicitly to and from uint.
    /// 
    /// An AttributeTag has a base tag, which is the tag with its lowest 12 bits cleared.
    /// An offset from 0 to 4095 can be added to a tag with the + operator.
    /// </summary>
    public struct AttributeTag : IComparable, IComparable<AttributeTag>
    {
        /// <summary>
        /// Stores the value as given with no range check, so any int, including a negative one, is
        /// a valid tag. default(AttributeTag) holds 0 without running this constructor.
        /// </summary>
        public AttributeTag(int tag)
        {
            _tag = tag;
        }

        /// <summary>
        /// The &amp; ~0xFFF mask clears the low 12 bits: 0x00012345 gives 0x00012000, and a tag
        /// whose low bits are already zero is its own base. The sign bit survives the mask, so
        /// 0xFFFFF123 gives 0xFFFFF000. The masked int goes through uint and the explicit uint
        /// operator back to a tag, and in the default unchecked context that round trip keeps every
        /// bit.
        /// </summary>
        public AttributeTag BaseTag
        {
            get { return (AttributeTag)(uint)(_tag & ~0xFFF); }
        }

        /// <summary>
        /// Because both directions are implicit, a tag can be passed wherever an int is expected
        /// and the other way round, and the number is unchanged.
        /// </summary>
        public static implicit operator int(AttributeTag value)
        {
            return value._tag;
        }

        /// <summary>
        /// Together with the conversion above, this lets an int such as 0 be assigned directly to
        /// an AttributeTag.
        /// </summary>
        public static implicit operator AttributeTag(int value)
        {
            return new AttributeTag(value);
        }

        /// <summary>
        /// In the default unchecked context the cast reinterprets the bits, so a tag of -1 becomes
        /// 0xFFFFFFFF. Because the cast is explicit, that sign change only happens when a caller
        /// asks for it.
        /// </summary>
        public static explicit operator uint(AttributeTag value)
        {
            return (uint)value._tag;
        }

        /// <summary>
        /// Values above int.MaxValue become negative ints, for example 0x80000000 becomes
        /// int.MinValue, so converting uint to tag and back returns the same bits.
        /// </summary>
        public static explicit operator AttributeTag(uint value)
        {
            return new AttributeTag((int)value);
        }

        /// <summary>
        /// Adds an offset to the tag.
        /// 
        /// The offset must be between 0 and 4095; any other offset
        /// throws an ArgumentOutOfRangeException.
        /// </summary>
        public static AttributeTag operator +(AttributeTag val1, int val2)
        {
            // Only the offset is checked, not the sum. 0x1000 + 5 gives 0x1005, but 0x1FFF + 1
            // gives 0x2000, whose BaseTag differs from that of the starting tag. An offset of 4096
            // or any negative offset throws.
            if (val2 < 4096 && val2 >= 0)
                return new AttributeTag(val1._tag + val2);
            else
                throw new ArgumentOutOfRangeException();
        }

        /// <summary>
        /// Both conversions with AttributeTagID go through a plain int cast, so the tag and the
        /// enum member always carry the same number.
        /// </summary>
        public static implicit operator AttributeTagID(AttributeTag value)
        {
            return (AttributeTagID)value._tag;
        }

        public static implicit operator AttributeTag(AttributeTagID value)
        {
            return new AttributeTag((int)value);
        }

        /// <summary>
        /// Only a boxed AttributeTag with the same _tag is equal. A boxed int or AttributeTagID
        /// holding the same number returns false, because the is check fails for those types.
        /// </summary>
        public override bool Equals(object obj)
        {
            return (obj is AttributeTag) && _tag == ((AttributeTag)obj)._tag;
        }

        /// <summary>
        /// The result comes from Equals, so two tags are equal exactly when their stored ints
        /// match.
        /// </summary>
        public static bool operator ==(AttributeTag a, AttributeTag b)
        {
            if ((object)a != null && (object)b != null)
                return a.Equals(b);
            return ((object)a == null && (object)b == null);
        }

        public static bool operator !=(AttributeTag a, AttributeTag b)
        {
            // Defined as the negation of ==, so the two operators never disagree.
            return !(a == b);
        }

        #region IComparable Members

        /// <summary>
        /// An argument that is not an AttributeTag, null included, yields 1, so this tag sorts
        /// after it. An AttributeTag argument is unboxed and passed to the typed overload.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj is AttributeTag)
                return CompareTo((AttributeTag)obj);
            return 1;
        }
        #endregion
        #region IComparable<AttributeTag> Members

        /// <summary>
        /// Order follows signed int order, not uint order. A tag made from 0x80000000u holds
        /// int.MinValue and sorts before None, even though its uint value is larger.
        /// </summary>
        public int CompareTo(AttributeTag obj)
        {
            if (_tag == obj._tag)
                return 0;
            if (_tag < obj._tag)
                return -1;
            return 1;
        }

        #endregion

        /// <summary>
        /// Hashing the stored int matches Equals, so equal tags always hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return _tag.GetHashCode();
        }

        /// <summary>
        /// This is the only instance field. Its default of 0 makes an uninitialised tag equal to
        /// None.
        /// </summary>
        private int _tag;

        /// <summary>
        /// Each named tag holds the same number as the AttributeTagID member it is built from.
        /// These fields are set once, in declaration order, when the type is initialised, and none
        /// of them reads another.
        /// </summary>
        public static readonly AttributeTag ItemURI = (AttributeTag)AttributeTagID.ItemURI;
        public static readonly AttributeTag LastConflict = (AttributeTag)AttributeTagID.LastConflict;
        public static readonly AttributeTag ItemIsDevice = (AttributeTag)AttributeTagID.ItemIsDevice;
        public static readonly AttributeTag ItemIsChassis = (AttributeTag)AttributeTagID.ItemIsChassis;
        public static readonly AttributeTag ConnectsToBusType = (AttributeTag)AttributeTagID.ConnectsToBusType;
        public static readonly AttributeTag ProvidesBusType = (AttributeTag)AttributeTagID.ProvidesBusType;
        public static readonly AttributeTag VendorNumber = (AttributeTag)AttributeTagID.VendorNumber;
        public static readonly AttributeTag VendorName = (AttributeTag)AttributeTagID.VendorName;
        public static readonly AttributeTag ModelNumber = (AttributeTag)AttributeTagID.ModelNumber;
        public static readonly AttributeTag HardwareCodeNIDNA = (AttributeTag)AttributeTagID.HardwareCodeNIDNA;
        public static readonly AttributeTag ModelName = (AttributeTag)AttributeTagID.ModelName;
        public static readonly AttributeTag SerialNumber = (AttributeTag)AttributeTagID.SerialNumber;
        public static readonly AttributeTag IsProductNI = (AttributeTag)AttributeTagID.IsProductNI;
        public static readonly AttributeTag SimulatedVirtual = (AttributeTag)AttributeTagID.SimulatedVirtual;
        public static readonly AttributeTag ConnectsToLinkName = (AttributeTag)AttributeTagID.ConnectsToLinkName;

        /// <summary>
        /// This alias is built from the same enum member as ConnectsToLinkName, so the two are
        /// equal. The attribute only makes any use of the old name raise a compiler warning.
        /// </summary>
        [Obsolete("ConnectsToChassisName has been renamed to ConnectsToLinkName")]
        public static readonly AttributeTag ConnectsToChassisName = (AttributeTag)AttributeTagID.ConnectsToLinkName;

        public static readonly AttributeTag ProvidesLinkName = (AttributeTag)AttributeTagID.ProvidesLinkName;
        
        /// <summary>
        /// Built from the same member as ProvidesLinkName, so the two hold the same value.
        /// </summary>
        [Obsolete("ProvidesChassisName has been renamed to ProvidesLinkName")]
        public static readonly AttributeTag ProvidesChassisName = (AttributeTag)AttributeTagID.ProvidesLinkName;

        public static readonly AttributeTag SlotNumber = (AttributeTag)AttributeTagID.SlotNumber;

        public static readonly AttributeTag ProvidesNumSlots = (AttributeTag)AttributeTagID.ProvidesNumSlots;
        
        /// <summary>
        /// Unlike most renamed aliases, this one reads its own member,
        /// AttributeTagID.NumberOfSlots, not ProvidesNumSlots. Whether the two fields are equal
        /// depends on those enum values.
        /// </summary>
        [Obsolete("NumberOfSlots has been renamed to ProvidesNumSlots")]
        public static readonly AttributeTag NumberOfSlots = (AttributeTag)AttributeTagID.NumberOfSlots;
        
        public static readonly AttributeTag ConnectsToNumSlots = (AttributeTag)AttributeTagID.ConnectsToNumSlots;
        
        /// <summary>
        /// The current name is built from the older member FirstSlotNumber, so it and the Obsolete
        /// field below hold the same value.
        /// </summary>
        public static readonly AttributeTag ProvidesFirstSlotNumber = (AttributeTag)AttributeTagID.FirstSlotNumber;
        [Obsolete("FirstSlotNumber has been renamed to ProvidesFirstSlotNumber")]
        public static readonly AttributeTag FirstSlotNumber = (AttributeTag)AttributeTagID.FirstSlotNumber;

        public static readonly AttributeTag FirmwareRevision = (AttributeTag)AttributeTagID.FirmwareRevision;
        public static readonly AttributeTag SupportCalAny = (AttributeTag)AttributeTagID.SupportCalAny;
        public static readonly AttributeTag CalIntSupport = (AttributeTag)AttributeTagID.CalIntSupport;
        public static readonly AttributeTag CalIntLastTime = (AttributeTag)AttributeTagID.CalIntLastTime;
        public static readonly AttributeTag CalIntLastTempC = (AttributeTag)AttributeTagID.CalIntLastTempC;
        /// <summary>
        /// The tag it names has no non-obsolete name in this list.
        /// </summary>
        [Obsolete("CalIntExpire is no longer supported")]
        public static readonly AttributeTag CalIntExpire = (AttributeTag)AttributeTagID.CalIntExpire;
        public static readonly AttributeTag CalExtSupport = (AttributeTag)AttributeTagID.CalExtSupport;
        public static readonly AttributeTag CalExtLastTime = (AttributeTag)AttributeTagID.CalExtLastTime;
        /// <summary>
        /// Reads the same member as CalExtLastTime, so the old and new names compare equal.
        /// </summary>
        [Obsolete("CalExtLastAdjustTime has been renamed to CalExtLastTime")]
        public static readonly AttributeTag CalExtLastAdjustTime = (AttributeTag)AttributeTagID.CalExtLastTime;
        /// <summary>
        /// An unsupported alias still holds a real tag from its own enum member. Code that uses it
        /// compiles with a warning and still converts normally.
        /// </summary>
        [Obsolete("CalExtLastVerifyOrAdjustTime is no longer supported")]
        public static readonly AttributeTag CalExtLastVerifyOrAdjustTime = (AttributeTag)AttributeTagID.CalExtLastVerifyOrAdjustTime;
        public static readonly AttributeTag CalExtLastTempC = (AttributeTag)AttributeTagID.CalExtLastTempC;
        [Obsolete("CalExtLastAdjustTempC has been renamed to CalExtLastTempC")]
        public static readonly AttributeTag CalExtLastAdjustTempC = (AttributeTag)AttributeTagID.CalExtLastTempC;
        public static readonly AttributeTag CalExtNextTime = (AttributeTag)AttributeTagID.CalExtNextTime;
        /// <summary>
        /// Reads AttributeTagID.CalExtExpire rather than CalExtNextTime, so equality with
        /// CalExtNextTime depends on the enum values.
        /// </summary>
        [Obsolete("CalExtExpire has been renamed to CalExtNextTime")]
        public static readonly AttributeTag CalExtExpire = (AttributeTag)AttributeTagID.CalExtExpire;
        public static readonly AttributeTag CalExtRecommendedInterval = (AttributeTag)AttributeTagID.CalExtRecommendedInterval;
        [Obsolete("CalExtUserInterval is no longer supported")]
        public static readonly AttributeTag CalExtUserInterval = (AttributeTag)AttributeTagID.CalExtUserInterval;
        public static readonly AttributeTag CalMiscComments = (AttributeTag)AttributeTagID.CalMiscComments;
        public static readonly AttributeTag CalExtSupportsWrite = (AttributeTag)AttributeTagID.CalExtSupportsWrite;
        [Obsolete("CalExtSupportsPassword is no longer supported")]
        public static readonly AttributeTag CalExtSupportsPassword = (AttributeTag)AttributeTagID.CalExtSupportsPassword;
        public static readonly AttributeTag CalExtPassword = (AttributeTag)AttributeTagID.CalExtPassword;
        public static readonly AttributeTag CalExtNewPassword = (AttributeTag)AttributeTagID.CalExtNewPassword;

        public static readonly AttributeTag PciPxiBus = (AttributeTag)AttributeTagID.PciPxiBus;
        public static readonly AttributeTag PciPxiDevice = (AttributeTag)AttributeTagID.PciPxiDevice;
        public static readonly AttributeTag PciPxiFunction = (AttributeTag)AttributeTagID.PciPxiFunction;
        public static readonly AttributeTag PciPxiLWidthActual = (AttributeTag)AttributeTagID.PciPxiLWidthActual;
        public static readonly AttributeTag PciPxiLWidthMax = (AttributeTag)AttributeTagID.PciPxiLWidthMax;
        public static readonly AttributeTag PciPxiLWidthSlot = (AttributeTag)AttributeTagID.PciPxiLWidthSlot;
        public static readonly AttributeTag PciPxiTrigBusNumber = (AttributeTag)AttributeTagID.PciPxiTrigBusNumber;
        public static readonly AttributeTag UsbInterface = (AttributeTag)AttributeTagID.UsbInterface;
        public static readonly AttributeTag TcpPrimaryHostname = (AttributeTag)AttributeTagID.TcpPrimaryHostname;
        public static readonly AttributeTag TcpNumberOfAddr = (AttributeTag)AttributeTagID.TcpNumberOfAddr;
        public static readonly AttributeTag TcpAddrIP0 = (AttributeTag)AttributeTagID.TcpAddrIP0;
        public static readonly AttributeTag TcpDefaultPrimaryMAC = (AttributeTag)AttributeTagID.TcpDefaultPrimaryMAC;

        /// <summary>
        /// Reads its own member, TcpPrimaryMAC, not TcpDefaultPrimaryMAC, so the two fields match
        /// only if those enum values do.
        /// </summary>
        [Obsolete("TcpPrimaryMAC has been renamed to TcpDefaultPrimaryMAC")]
        public static readonly AttributeTag TcpPrimaryMAC = (AttributeTag)AttributeTagID.TcpPrimaryMAC;

        public static readonly AttributeTag TcpCanMergeUsingMAC = (AttributeTag)AttributeTagID.TcpCanMergeUsingMAC;
        public static readonly AttributeTag GpibPrimary = (AttributeTag)AttributeTagID.GpibPrimary;
        public static readonly AttributeTag GpibSecondary = (AttributeTag)AttributeTagID.GpibSecondary;
        public static readonly AttributeTag SerialPortBinding = (AttributeTag)AttributeTagID.SerialPortBinding;

        public static readonly AttributeTag NumberOfDrivers = (AttributeTag)AttributeTagID.NumberOfDrivers;
        /// <summary>
        /// Fields ending in 0 are ordinary tags. Operator + can derive nearby values from them,
        /// such as DriverItemName0 + 1, as long as the offset stays within 0 to 4095.
        /// </summary>
        public static readonly AttributeTag DriverItemName0 = (AttributeTag)AttributeTagID.DriverItemName0;
        public static readonly AttributeTag DriverWeight0 = (AttributeTag)AttributeTagID.DriverWeight0;
        public static readonly AttributeTag DriverProgName0 = (AttributeTag)AttributeTagID.DriverProgName0;
        public static readonly AttributeTag DriverUserAlias0 = (AttributeTag)AttributeTagID.DriverUserAlias0;
        public static readonly AttributeTag DriverUniqueID0 = (AttributeTag)AttributeTagID.DriverUniqueID0;
        public static readonly AttributeTag DriverSysapiSchema0 = (AttributeTag)AttributeTagID.DriverSysapiSchema0;

        public static readonly AttributeTag HasDriver = (AttributeTag)AttributeTagID.HasDriver;
        public static readonly AttributeTag IsPresentStatus = (AttributeTag)AttributeTagID.IsPresentStatus;

        public static readonly AttributeTag ItemHasService = (AttributeTag)AttributeTagID.ItemHasService;
        public static readonly AttributeTag NumberOfServices = (AttributeTag)AttributeTagID.NumberOfServices;
        public static readonly AttributeTag ServiceType0 = (AttributeTag)AttributeTagID.ServiceType0;

        public static readonly AttributeTag SystemDeviceClass = (AttributeTag)AttributeTagID.SystemDeviceClass;
        public static readonly AttributeTag SystemUserComment = (AttributeTag)AttributeTagID.SystemUserComment;

        public static readonly AttributeTag LastSystemShutdown = (AttributeTag)AttributeTagID.LastSystemShutdown;

        public static readonly AttributeTag NumSyncConnections = (AttributeTag)AttributeTagID.NumSyncConnections;
        public static readonly AttributeTag ConnectsToSyncTypes = (AttributeTag)AttributeTagID.ConnectsToSyncTypes;
        public static readonly AttributeTag ConnectsToSyncNames = (AttributeTag)AttributeTagID.ConnectsToSyncNames;
        public static readonly AttributeTag ProvidesSyncType = (AttributeTag)AttributeTagID.ProvidesSyncType;
        public static readonly AttributeTag ProvidesSyncName = (AttributeTag)AttributeTagID.ProvidesSyncName;
        public static readonly AttributeTag NumSyncLines = (AttributeTag)AttributeTagID.NumSyncLines;
        public static readonly AttributeTag StaticSyncReservations = (AttributeTag)AttributeTagID.StaticSyncReservations;

        public static readonly AttributeTag FirmwareSupportUpdate = (AttributeTag)AttributeTagID.FirmwareSupportUpdate;
        public static readonly AttributeTag FirmwareFilePattern = (AttributeTag)AttributeTagID.FirmwareFilePattern;
        public static readonly AttributeTag FirmwareAvailVerCount = (AttributeTag)AttributeTagID.FirmwareAvailVerCount;
        public static readonly AttributeTag FirmwareAvailVer0 = (AttributeTag)AttributeTagID.FirmwareAvailVer0;

        public static readonly AttributeTag OperatingSystemArch = (AttributeTag)AttributeTagID.OperatingSystemArch;
        public static readonly AttributeTag OperatingSystemVersion = (AttributeTag)AttributeTagID.OperatingSystemVersion;
        public static readonly AttributeTag OperatingSystemDesc = (AttributeTag)AttributeTagID.OperatingSystemDesc;
        public static readonly AttributeTag SystemBootTime = (AttributeTag)AttributeTagID.SystemBootTime;
        public static readonly AttributeTag SystemBootSafeMode = (AttributeTag)AttributeTagID.SystemBootSafeMode;
        public static readonly AttributeTag SystemBootDetails = (AttributeTag)AttributeTagID.SystemBootDetails;

        /// <summary>
        /// The new name is built from the old member SupportRenameAlias, so it equals the Obsolete
        /// SupportRenameAlias field.
        /// </summary>
        public static readonly AttributeTag DriverSupportRenameAlias0 = (AttributeTag)AttributeTagID.SupportRenameAlias;
        [Obsolete("SupportRenameAlias has been renamed to DriverSupportRenameAlias0")]
        public static readonly AttributeTag SupportRenameAlias = (AttributeTag)AttributeTagID.SupportRenameAlias;

        public static readonly AttributeTag SupportDeviceReset = (AttributeTag)AttributeTagID.SupportDeviceReset;
        public static readonly AttributeTag SupportSelfTest = (AttributeTag)AttributeTagID.SupportSelfTest;

        public static readonly AttributeTag SystemCpuMaxSpeed = (AttributeTag)AttributeTagID.SystemCpuMaxSpeed;
        public static readonly AttributeTag SystemCpuCount = (AttributeTag)AttributeTagID.SystemCpuCount;
        public static readonly AttributeTag SystemCpuLoadTotal0 = (AttributeTag)AttributeTagID.SystemCpuLoadTotal0;
        public static readonly AttributeTag SystemCpuLoadIntr0 = (AttributeTag)AttributeTagID.SystemCpuLoadIntr0;

        public static readonly AttributeTag SensorVoltCount = (AttributeTag)AttributeTagID.SensorVoltCount;
        public static readonly AttributeTag SensorVoltName0 = (AttributeTag)AttributeTagID.SensorVoltName0;
        public static readonly AttributeTag SensorVoltReading0 = (AttributeTag)AttributeTagID.SensorVoltReading0;
        public static readonly AttributeTag SensorVoltNominal0 = (AttributeTag)AttributeTagID.SensorVoltNominal0;
        public static readonly AttributeTag SensorVoltLowerCritical0 = (AttributeTag)AttributeTagID.SensorVoltLowerCritical0;
        public static readonly AttributeTag SensorVoltUpperCritical0 = (AttributeTag)AttributeTagID.SensorVoltUpperCritical0;

        public static readonly AttributeTag SensorFanCount = (AttributeTag)AttributeTagID.SensorFanCount;
        public static readonly AttributeTag SensorFanName0 = (AttributeTag)AttributeTagID.SensorFanName0;
        public static readonly AttributeTag SensorFanReading0 = (AttributeTag)AttributeTagID.SensorFanReading0;

        public static readonly AttributeTag SensorTempCount = (AttributeTag)AttributeTagID.SensorTempCount;
        public static readonly AttributeTag SensorTempName0 = (AttributeTag)AttributeTagID.SensorTempName0;
        public static readonly AttributeTag SensorTempReading0 = (AttributeTag)AttributeTagID.SensorTempReading0;
        /// <summary>
        /// Reads its own member, CurrentTempC, rather than SensorTempReading0, so equality between
        /// the two depends on the enum values.
        /// </summary>
        [Obsolete("CurrentTempC has been renamed to SensorTempReading0")]
        public static readonly AttributeTag CurrentTempC = (AttributeTag)AttributeTagID.CurrentTempC;
        public static readonly AttributeTag SensorTempLowerCritical0 = (AttributeTag)AttributeTagID.SensorTempLowerCritical0;
        public static readonly AttributeTag SensorTempUpperCritical0 = (AttributeTag)AttributeTagID.SensorTempUpperCritical0;

        public static readonly AttributeTag UniqueAliasRequired = (AttributeTag)AttributeTagID.UniqueAliasRequired;
        public static readonly AttributeTag RegiInterfacePath = (AttributeTag)AttributeTagID.RegiInterfacePath;
        public static readonly AttributeTag TcpSupportUpdateSystemSettings = (AttributeTag)AttributeTagID.TcpSupportUpdateSystemSettings;
        public static readonly AttributeTag SupportItemDelete = (AttributeTag)AttributeTagID.SupportItemDelete;
        public static readonly AttributeTag OperationalState = (AttributeTag)AttributeTagID.OperationalState;
        public static readonly AttributeTag OrderablePartNumber = (AttributeTag)AttributeTagID.OrderablePartNumber;
        public static readonly AttributeTag HardwareRevision = (AttributeTag)AttributeTagID.HardwareRevision;
        public static readonly AttributeTag LifetimePowerOnHours = (AttributeTag)AttributeTagID.LifetimePowerOnHours;
        public static readonly AttributeTag PciPxiClock10 = (AttributeTag)AttributeTagID.PciPxiClock10;
        public static readonly AttributeTag PciPxiLSpeedMax = (AttributeTag)AttributeTagID.PciPxiLSpeedMax;
        public static readonly AttributeTag PciPxiLSpeedActual = (AttributeTag)AttributeTagID.PciPxiLSpeedActual;
        public static readonly AttributeTag SlotOffsetLeft = (AttributeTag)AttributeTagID.SlotOffsetLeft;
        public static readonly AttributeTag PhysElementLedCount = (AttributeTag)AttributeTagID.PhysElementLedCount;
        public static readonly AttributeTag PhysElementLedName0 = (AttributeTag)AttributeTagID.PhysElementLedName0;
        public static readonly AttributeTag PhysElementLedState0 = (AttributeTag)AttributeTagID.PhysElementLedState0;
        public static readonly AttributeTag PhysElementSwitchCount = (AttributeTag)AttributeTagID.PhysElementSwitchCount;
        public static readonly AttributeTag PhysElementSwitchName0 = (AttributeTag)AttributeTagID.PhysElementSwitchName0;
        public static readonly AttributeTag PhysElementSwitchState0 = (AttributeTag)AttributeTagID.PhysElementSwitchState0;
        public static readonly AttributeTag IconIdentifier = (AttributeTag)AttributeTagID.IconIdentifier;
        public static readonly AttributeTag SystemCpuSpeed0 = (AttributeTag)AttributeTagID.SystemCpuSpeed0;
        public static readonly AttributeTag SystemCpuModelName = (AttributeTag)AttributeTagID.SystemCpuModelName;
        public static readonly AttributeTag SystemCpuSteppingRevision = (AttributeTag)AttributeTagID.SystemCpuSteppingRevision;
        public static readonly AttributeTag SupportDeviceResetModes = (AttributeTag)AttributeTagID.SupportDeviceResetModes;
        public static readonly AttributeTag SupportSelfTestModes = (AttributeTag)AttributeTagID.SupportSelfTestModes;
        public static readonly AttributeTag SensorVoltHealthState0 = (AttributeTag)AttributeTagID.SensorVoltHealthState0;
        public static readonly AttributeTag SensorFanHealthState0 = (AttributeTag)AttributeTagID.SensorFanHealthState0;
        public static readonly AttributeTag SensorTempHealthState0 = (AttributeTag)AttributeTagID.SensorTempHealthState0;
        public static readonly AttributeTag CoolingHealthSummary = (AttributeTag)AttributeTagID.CoolingHealthSummary;
        public static readonly AttributeTag ProvidesPciPxiLWidthSlot0 = (AttributeTag)AttributeTagID.ProvidesPciPxiLWidthSlot0;
        public static readonly AttributeTag ProvidesPciPxiLSpeedSlot0 = (AttributeTag)AttributeTagID.ProvidesPciPxiLSpeedSlot0;

        /// <summary>
        /// None is 0, the same as default(AttributeTag), so an unset tag field or array element
        /// compares equal to None.
        /// </summary>
        public static readonly AttributeTag None = (AttributeTag)0;
    }
}
