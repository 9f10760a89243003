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
        /// The value is stored as given; no range or base-tag check is made, so any int including
        /// negatives is accepted.
        /// </summary>
        public AttributeTag(int tag)
        {
            _tag = tag;
        }

        public AttributeTag BaseTag
        {
            // Masking clears the low 12 bits, so any tag from 0x1000 to 0x1FFF yields the base tag
            // 0x1000. The mask is applied to the signed int and then routed through uint, so a
            // negative tag keeps its sign bit in the result.
            get { return (AttributeTag)(uint)(_tag & ~0xFFF); }
        }

        public static implicit operator int(AttributeTag value)
        {
            return value._tag;
        }

        public static implicit operator AttributeTag(int value)
        {
            return new AttributeTag(value);
        }

        public static explicit operator uint(AttributeTag value)
        {
            return (uint)value._tag;
        }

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
            // Only offsets 0 to 4095 fit inside the 12 bits that BaseTag clears. The addition
            // itself is not checked, so a tag whose low bits are already set can carry into the
            // base bits; 0x1FFF + 1 gives 0x2000, which has a different base tag.
            if (val2 < 4096 && val2 >= 0)
                return new AttributeTag(val1._tag + val2);
            else
                throw new ArgumentOutOfRangeException();
        }

        public static implicit operator AttributeTagID(AttributeTag value)
        {
            return (AttributeTagID)value._tag;
        }

        public static implicit operator AttributeTag(AttributeTagID value)
        {
            return new AttributeTag((int)value);
        }

        public override bool Equals(object obj)
        {
            // Boxed values of any other type, and null, compare unequal rather than throwing.
            return (obj is AttributeTag) && _tag == ((AttributeTag)obj)._tag;
        }

        public static bool operator ==(AttributeTag a, AttributeTag b)
        {
            // Casting a struct to object boxes it, so these null checks are always false and the
            // result always comes from Equals. Two tags are equal only when their raw ints match.
            if ((object)a != null && (object)b != null)
                return a.Equals(b);
            return ((object)a == null && (object)b == null);
        }

        public static bool operator !=(AttributeTag a, AttributeTag b)
        {
            return !(a == b);
        }

        #region IComparable Members

        public int CompareTo(object obj)
        {
            // Anything that is not an AttributeTag, including null, sorts after every tag.
            if (obj is AttributeTag)
                return CompareTo((AttributeTag)obj);
            return 1;
        }
        #endregion
        #region IComparable<AttributeTag> Members

        /// <summary>
        /// Ordering uses the signed int, so a tag with the high bit set sorts below every
        /// non-negative tag, even though its uint value is larger.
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
        /// This must stay consistent with Equals: equal raw ints give equal hash codes, so tags can
        /// serve as dictionary keys.
        /// </summary>
        public override int GetHashCode()
        {
            return _tag.GetHashCode();
        }

        private int _tag;

        /// <summary>
        /// Each named tag is a fixed AttributeTagID value converted once at type initialization.
        /// Several obsolete names below alias the same ID as their replacements, so the old and new
        /// names compare equal.
        /// </summary>
        public static readonly AttributeTag ItemURI = (AttributeTag)AttributeTagID.Base1ItemURI;
        public static readonly AttributeTag LastConflict = (AttributeTag)AttributeTagID.Base1LastConflict;
        public static readonly AttributeTag ItemIsDevice = (AttributeTag)AttributeTagID.Base1ItemIsDevice;
        public static readonly AttributeTag ItemIsChassis = (AttributeTag)AttributeTagID.Base2ItemIsChassis;
        public static readonly AttributeTag ConnectsToBusType = (AttributeTag)AttributeTagID.Base1ItemConnectsToBusType;
        public static readonly AttributeTag ProvidesBusType = (AttributeTag)AttributeTagID.Base2ItemProvidesBusType;
        public static readonly AttributeTag VendorNumber = (AttributeTag)AttributeTagID.Base1ItemVendorNum;
        public static readonly AttributeTag VendorName = (AttributeTag)AttributeTagID.Base1ItemVendorName;
        public static readonly AttributeTag ModelNumber = (AttributeTag)AttributeTagID.Base1ItemModelNum;
        public static readonly AttributeTag HardwareCodeNIDNA = (AttributeTag)AttributeTagID.Base2ItemHardwareCodeNIDNA;
        public static readonly AttributeTag ModelName = (AttributeTag)AttributeTagID.Base1ItemModelName;
        public static readonly AttributeTag SerialNumber = (AttributeTag)AttributeTagID.Base1ItemSerialNum;
        public static readonly AttributeTag IsProductNI = (AttributeTag)AttributeTagID.Base1ItemIsProductNI;
        public static readonly AttributeTag SimulatedVirtual = (AttributeTag)AttributeTagID.Base1ItemIsVirtual;
        public static readonly AttributeTag ConnectsToLinkName = (AttributeTag)AttributeTagID.Base1ItemConnectsToLinkName;

        /// <summary>
        /// This alias shares its value with ConnectsToLinkName; code built against the old name
        /// keeps working and only gets a compiler warning.
        /// </summary>
        [Obsolete("ConnectsToChassisName has been renamed to ConnectsToLinkName")]
        public static readonly AttributeTag ConnectsToChassisName = (AttributeTag)AttributeTagID.Base1ItemConnectsToLinkName;

        public static readonly AttributeTag ProvidesLinkName = (AttributeTag)AttributeTagID.Base2ItemProvidesLinkName;
        
        [Obsolete("ProvidesChassisName has been renamed to ProvidesLinkName")]
        public static readonly AttributeTag ProvidesChassisName = (AttributeTag)AttributeTagID.Base2ItemProvidesLinkName;

        public static readonly AttributeTag SlotNumber = (AttributeTag)AttributeTagID.Base1ItemSlotNum;

        public static readonly AttributeTag ProvidesNumSlots = (AttributeTag)AttributeTagID.Base1ItemProvidesNumSlots;
        
        [Obsolete("NumberOfSlots has been renamed to ProvidesNumSlots")]
        public static readonly AttributeTag NumberOfSlots = (AttributeTag)AttributeTagID.Base1ItemProvidesNumSlots;
        
        public static readonly AttributeTag ConnectsToNumSlots = (AttributeTag)AttributeTagID.Base2ItemConnectsToNumSlots;
        
        public static readonly AttributeTag ProvidesFirstSlotNumber = (AttributeTag)AttributeTagID.Base2ItemProvidesFirstSlotNum;
        [Obsolete("FirstSlotNumber has been renamed to ProvidesFirstSlotNumber")]
        public static readonly AttributeTag FirstSlotNumber = (AttributeTag)AttributeTagID.Base2ItemProvidesFirstSlotNum;

        public static readonly AttributeTag FirmwareRevision = (AttributeTag)AttributeTagID.Base2ItemFirmwareRev;
        public static readonly AttributeTag SupportCalAny = (AttributeTag)AttributeTagID.Base2ItemSupportCalAny;
        public static readonly AttributeTag CalIntSupport = (AttributeTag)AttributeTagID.Base1ItemCalIntSupport;
        public static readonly AttributeTag CalIntLastTime = (AttributeTag)AttributeTagID.Base1ItemCalIntLast;
        public static readonly AttributeTag CalIntLastTempC = (AttributeTag)AttributeTagID.Base1ItemCalIntLastTempC;
        /// <summary>
        /// This name maps to Base1ItemCalIntNext, which has no non-obsolete name in this list.
        /// </summary>
        [Obsolete("CalIntExpire is no longer supported")]
        public static readonly AttributeTag CalIntExpire = (AttributeTag)AttributeTagID.Base1ItemCalIntNext;
        public static readonly AttributeTag CalExtSupport = (AttributeTag)AttributeTagID.Base1ItemCalExtSupport;
        public static readonly AttributeTag CalExtLastTime = (AttributeTag)AttributeTagID.Base1ItemCalExtLast;
        [Obsolete("CalExtLastAdjustTime has been renamed to CalExtLastTime")]
        public static readonly AttributeTag CalExtLastAdjustTime = (AttributeTag)AttributeTagID.Base1ItemCalExtLast;
        [Obsolete("CalExtLastVerifyOrAdjustTime is no longer supported")]
        public static readonly AttributeTag CalExtLastVerifyOrAdjustTime = (AttributeTag)AttributeTagID.Base2ItemCalExtLastVerAdj;
        public static readonly AttributeTag CalExtLastTempC = (AttributeTag)AttributeTagID.Base1ItemCalExtLastTempC;
        [Obsolete("CalExtLastAdjustTempC has been renamed to CalExtLastTempC")]
        public static readonly AttributeTag CalExtLastAdjustTempC = (AttributeTag)AttributeTagID.Base1ItemCalExtLastTempC;
        public static readonly AttributeTag CalExtNextTime = (AttributeTag)AttributeTagID.Base1ItemCalExtNext;
        [Obsolete("CalExtExpire has been renamed to CalExtNextTime")]
        public static readonly AttributeTag CalExtExpire = (AttributeTag)AttributeTagID.Base1ItemCalExtNext;
        public static readonly AttributeTag CalExtRecommendedInterval = (AttributeTag)AttributeTagID.Base2ItemCalExtRecInterval;
        [Obsolete("CalExtUserInterval is no longer supported")]
        public static readonly AttributeTag CalExtUserInterval = (AttributeTag)AttributeTagID.Base2ItemCalExtUserInterval;
        public static readonly AttributeTag CalMiscComments = (AttributeTag)AttributeTagID.Base2ItemCalMiscComments;
        public static readonly AttributeTag CalExtSupportsWrite = (AttributeTag)AttributeTagID.Base2ItemCalExtSupportsWrite;
        [Obsolete("CalExtSupportsPassword is no longer supported")]
        public static readonly AttributeTag CalExtSupportsPassword = (AttributeTag)AttributeTagID.Base2ItemCalExtSupportsPassword;
        public static readonly AttributeTag CalExtPassword = (AttributeTag)AttributeTagID.Base2ItemCalExtPassword;
        public static readonly AttributeTag CalExtNewPassword = (AttributeTag)AttributeTagID.Base2ItemCalExtNewPassword;

        public static readonly AttributeTag PciPxiBus = (AttributeTag)AttributeTagID.Base1ItemPciBus;
        public static readonly AttributeTag PciPxiDevice = (AttributeTag)AttributeTagID.Base1ItemPciDevice;
        public static readonly AttributeTag PciPxiFunction = (AttributeTag)AttributeTagID.Base1ItemPciFunction;
        public static readonly AttributeTag PciPxiLWidthActual = (AttributeTag)AttributeTagID.Base2ItemPciPxiLWidthActual;
        public static readonly AttributeTag PciPxiLWidthMax = (AttributeTag)AttributeTagID.Base2ItemPciPxiLWidthMax;
        public static readonly AttributeTag PciPxiLWidthSlot = (AttributeTag)AttributeTagID.Base2ItemPciPxiLWidthSlot;
        public static readonly AttributeTag PciPxiTrigBusNumber = (AttributeTag)AttributeTagID.Base2ItemPciPxiTrigBusNumber;
        public static readonly AttributeTag UsbInterface = (AttributeTag)AttributeTagID.Base1ItemUsbInterface;
        public static readonly AttributeTag TcpPrimaryHostname = (AttributeTag)AttributeTagID.Base2ItemTcpPriHostname;
        public static readonly AttributeTag TcpNumberOfAddr = (AttributeTag)AttributeTagID.Base2ItemTcpNumAddr;
        /// <summary>
        /// Names ending in 0 refer to the first entry of an indexed group. Later entries can be
        /// reached by adding an offset with the + operator, and that offset must stay below 4096.
        /// </summary>
        public static readonly AttributeTag TcpAddrIP0 = (AttributeTag)AttributeTagID.Base2ItemTcpAddrIP0;
        public static readonly AttributeTag TcpDefaultPrimaryMAC = (AttributeTag)AttributeTagID.Base2ItemTcpDefaultPriMac;

        [Obsolete("TcpPrimaryMAC has been renamed to TcpDefaultPrimaryMAC")]
        public static readonly AttributeTag TcpPrimaryMAC = (AttributeTag)AttributeTagID.Base2ItemTcpDefaultPriMac;

        public static readonly AttributeTag TcpCanMergeUsingMAC = (AttributeTag)AttributeTagID.Base2ItemTcpCanMergeUsingMac;
        public static readonly AttributeTag GpibPrimary = (AttributeTag)AttributeTagID.Base2ItemGpibPrimary;
        public static readonly AttributeTag GpibSecondary = (AttributeTag)AttributeTagID.Base2ItemGpibSecondary;
        public static readonly AttributeTag SerialPortBinding = (AttributeTag)AttributeTagID.Base1ItemSerialPortBinding;

        public static readonly AttributeTag NumberOfDrivers = (AttributeTag)AttributeTagID.Base1ItemNumDrivers;
        public static readonly AttributeTag DriverItemName0 = (AttributeTag)AttributeTagID.Base1Item0DriverItemName;
        public static readonly AttributeTag DriverWeight0 = (AttributeTag)AttributeTagID.Base2Item0DriverWeight;
        public static readonly AttributeTag DriverProgName0 = (AttributeTag)AttributeTagID.Base1Item0DriverProgName;
        public static readonly AttributeTag DriverUserAlias0 = (AttributeTag)AttributeTagID.Base1Item0DriverUserAlias;
        public static readonly AttributeTag DriverUniqueID0 = (AttributeTag)AttributeTagID.Base1Item0DriverUniqueID;
        public static readonly AttributeTag DriverSysapiSchema0 = (AttributeTag)AttributeTagID.Base2Item0DriverSysApiSchema;

        public static readonly AttributeTag HasDriver = (AttributeTag)AttributeTagID.Base1ItemHasDriver;
        public static readonly AttributeTag IsPresentStatus = (AttributeTag)AttributeTagID.Base1ItemIsPresentStatus;

        public static readonly AttributeTag ItemHasService = (AttributeTag)AttributeTagID.Base2ItemHasService;
        public static readonly AttributeTag NumberOfServices = (AttributeTag)AttributeTagID.Base2ItemNumServices;
        public static readonly AttributeTag ServiceType0 = (AttributeTag)AttributeTagID.Base2Item0ServiceType;

        public static readonly AttributeTag SystemDeviceClass = (AttributeTag)AttributeTagID.Base2ItemDeviceClass;
        public static readonly AttributeTag SystemUserComment = (AttributeTag)AttributeTagID.Base2ItemUserComment;

        public static readonly AttributeTag LastSystemShutdown = (AttributeTag)AttributeTagID.Base2ItemLastSystemShutdown;

        public static readonly AttributeTag NumSyncConnections = (AttributeTag)AttributeTagID.Base2ItemNumSyncConnections;
        public static readonly AttributeTag ConnectsToSyncTypes = (AttributeTag)AttributeTagID.Base2ItemConnectsToSyncTypes;
        public static readonly AttributeTag ConnectsToSyncNames = (AttributeTag)AttributeTagID.Base2ItemConnectsToSyncNames;
        public static readonly AttributeTag ProvidesSyncType = (AttributeTag)AttributeTagID.Base2ItemProvidesSyncType;
        public static readonly AttributeTag ProvidesSyncName = (AttributeTag)AttributeTagID.Base2ItemProvidesSyncName;
        public static readonly AttributeTag NumSyncLines = (AttributeTag)AttributeTagID.Base2ItemNumSyncLines;
        public static readonly AttributeTag StaticSyncReservations = (AttributeTag)AttributeTagID.Base2ItemStaticSyncReservations;

        public static readonly AttributeTag FirmwareSupportUpdate = (AttributeTag)AttributeTagID.Base2ItemFirmwareSupportUpdate;
        public static readonly AttributeTag FirmwareFilePattern = (AttributeTag)AttributeTagID.Base2ItemFirmwareFilePattern;
        public static readonly AttributeTag FirmwareAvailVerCount = (AttributeTag)AttributeTagID.Base2ItemFirmwareAvailCount;
        public static readonly AttributeTag FirmwareAvailVer0 = (AttributeTag)AttributeTagID.Base2ItemFirmwareAvailVers0;

        public static readonly AttributeTag OperatingSystemArch = (AttributeTag)AttributeTagID.Base2ItemOperatingSystemArch;
        public static readonly AttributeTag OperatingSystemVersion = (AttributeTag)AttributeTagID.Base2ItemOperatingSystemVersion;
        public static readonly AttributeTag OperatingSystemDesc = (AttributeTag)AttributeTagID.Base2ItemOperatingSystemDesc;
        public static readonly AttributeTag SystemBootTime = (AttributeTag)AttributeTagID.Base2ItemSystemBootTime;
        public static readonly AttributeTag SystemBootSafeMode = (AttributeTag)AttributeTagID.Base2ItemSystemBootSafemode;
        public static readonly AttributeTag SystemBootDetails = (AttributeTag)AttributeTagID.Base2ItemSystemBootDetails;

        public static readonly AttributeTag DriverSupportRenameAlias0 = (AttributeTag)AttributeTagID.Base2Item0DriverSupportRenameAlias;
        [Obsolete("SupportRenameAlias has been renamed to DriverSupportRenameAlias0")]
        public static readonly AttributeTag SupportRenameAlias = (AttributeTag)AttributeTagID.Base2Item0DriverSupportRenameAlias;

        public static readonly AttributeTag SupportDeviceReset = (AttributeTag)AttributeTagID.Base2ItemSupportDeviceReset;
        public static readonly AttributeTag SupportSelfTest = (AttributeTag)AttributeTagID.Base2ItemSupportSelfTest;

        public static readonly AttributeTag SystemCpuMaxSpeed = (AttributeTag)AttributeTagID.Base2ItemSysCpuMaxSpeed;
        public static readonly AttributeTag SystemCpuCount = (AttributeTag)AttributeTagID.Base2ItemSysCpuCount;
        public static readonly AttributeTag SystemCpuLoadTotal0 = (AttributeTag)AttributeTagID.Base2ItemSysCpu0LoadTotal;
        public static readonly AttributeTag SystemCpuLoadIntr0 = (AttributeTag)AttributeTagID.Base2ItemSysCpu0LoadInterrupt;

        public static readonly AttributeTag SensorVoltCount = (AttributeTag)AttributeTagID.Base2ItemSensorVoltCount;
        public static readonly AttributeTag SensorVoltName0 = (AttributeTag)AttributeTagID.Base2ItemSensorVolt0Name;
        public static readonly AttributeTag SensorVoltReading0 = (AttributeTag)AttributeTagID.Base2ItemSensorVolt0Reading;
        public static readonly AttributeTag SensorVoltNominal0 = (AttributeTag)AttributeTagID.Base2ItemSensorVolt0Nominal;
        public static readonly AttributeTag SensorVoltLowerCritical0 = (AttributeTag)AttributeTagID.Base2ItemSensorVolt0LowerCritical;
        public static readonly AttributeTag SensorVoltUpperCritical0 = (AttributeTag)AttributeTagID.Base2ItemSensorVolt0UpperCritical;

        public static readonly AttributeTag SensorFanCount = (AttributeTag)AttributeTagID.Base2ItemSensorFanCount;
        public static readonly AttributeTag SensorFanName0 = (AttributeTag)AttributeTagID.Base2ItemSensorFan0Name;
        public static readonly AttributeTag SensorFanReading0 = (AttributeTag)AttributeTagID.Base2ItemSensorFan0Reading;

        public static readonly AttributeTag SensorTempCount = (AttributeTag)AttributeTagID.Base2ItemSensorTempCount;
        public static readonly AttributeTag SensorTempName0 = (AttributeTag)AttributeTagID.Base2ItemSensorTemp0Name;
        public static readonly AttributeTag SensorTempReading0 = (AttributeTag)AttributeTagID.Base1ItemSensorTemp0Reading;
        [Obsolete("CurrentTempC has been renamed to SensorTempReading0")]
        public static readonly AttributeTag CurrentTempC = (AttributeTag)AttributeTagID.Base1ItemSensorTemp0Reading;
        public static readonly AttributeTag SensorTempLowerCritical0 = (AttributeTag)AttributeTagID.Base2ItemSensorTemp0LowerCritical;
        public static readonly AttributeTag SensorTempUpperCritical0 = (AttributeTag)AttributeTagID.Base2ItemSensorTemp0UpperCritical;

        public static readonly AttributeTag UniqueAliasRequired = (AttributeTag)AttributeTagID.Base2ItemUniqueAliasRequired;
        public static readonly AttributeTag RegiInterfacePath = (AttributeTag)AttributeTagID.Base2ItemRegiInterfacePath;
        public static readonly AttributeTag TcpSupportUpdateSystemSettings = (AttributeTag)AttributeTagID.Base2ItemTcpSupportUpdateSystemSettings;
        public static readonly AttributeTag SupportItemDelete = (AttributeTag)AttributeTagID.Base2ItemSupportItemDelete;
        public static readonly AttributeTag OperationalState = (AttributeTag)AttributeTagID.Base2ItemOperationalState;
        public static readonly AttributeTag OrderablePartNumber = (AttributeTag)AttributeTagID.Base2ItemOrderablePartNumber;
        public static readonly AttributeTag HardwareRevision = (AttributeTag)AttributeTagID.Base2ItemHardwareRevision;
        public static readonly AttributeTag LifetimePowerOnHours = (AttributeTag)AttributeTagID.Base2ItemLifetimePowerOnHours;
        public static readonly AttributeTag PciPxiClock10 = (AttributeTag)AttributeTagID.Base2ItemPciPxiClock10;
        public static readonly AttributeTag PciPxiLSpeedMax = (AttributeTag)AttributeTagID.Base2ItemPciPxiLSpeedMax;
        public static readonly AttributeTag PciPxiLSpeedActual = (AttributeTag)AttributeTagID.Base2ItemPciPxiLSpeedActual;
        public static readonly AttributeTag SlotOffsetLeft = (AttributeTag)AttributeTagID.Base2ItemSlotOffsetLeft;
        public static readonly AttributeTag PhysElementLedCount = (AttributeTag)AttributeTagID.Base2ItemPhysElementLedCount;
        public static readonly AttributeTag PhysElementLedName0 = (AttributeTag)AttributeTagID.Base2ItemPhysElementLed0Name;
        public static readonly AttributeTag PhysElementLedState0 = (AttributeTag)AttributeTagID.Base2ItemPhysElementLed0State;
        public static readonly AttributeTag PhysElementSwitchCount = (AttributeTag)AttributeTagID.Base2ItemPhysElementSwitchCount;
        public static readonly AttributeTag PhysElementSwitchName0 = (AttributeTag)AttributeTagID.Base2ItemPhysElementSwitch0Name;
        public static readonly AttributeTag PhysElementSwitchState0 = (AttributeTag)AttributeTagID.Base2ItemPhysElementSwitch0State;
        public static readonly AttributeTag IconIdentifier = (AttributeTag)AttributeTagID.Base2ItemIconIdentifier;
        public static readonly AttributeTag SystemCpuSpeed0 = (AttributeTag)AttributeTagID.Base2ItemSysCpu0Speed;
        public static readonly AttributeTag SystemCpuModelName = (AttributeTag)AttributeTagID.Base2ItemSysCpuModelName;
        public static readonly AttributeTag SystemCpuSteppingRevision = (AttributeTag)AttributeTagID.Base2ItemSysCpuSteppingRev;
        public static readonly AttributeTag SupportDeviceResetModes = (AttributeTag)AttributeTagID.Base2ItemSupportDeviceResetModes;
        public static readonly AttributeTag SupportSelfTestModes = (AttributeTag)AttributeTagID.Base2ItemSupportSelfTestModes;
        public static readonly AttributeTag SensorVoltHealthState0 = (AttributeTag)AttributeTagID.Base2ItemSensorVolt0HealthState;
        public static readonly AttributeTag SensorFanHealthState0 = (AttributeTag)AttributeTagID.Base2ItemSensorFan0HealthState;
        public static readonly AttributeTag SensorTempHealthState0 = (AttributeTag)AttributeTagID.Base2ItemSensorTemp0HealthState;
        public static readonly AttributeTag CoolingHealthSummary = (AttributeTag)AttributeTagID.Base2ItemCoolingHealthSummary;
        public static readonly AttributeTag ProvidesPciPxiLWidthSlot0 = (AttributeTag)AttributeTagID.Base2ItemProvidesPciPxiLWidthSlot0;
        public static readonly AttributeTag ProvidesPciPxiLSpeedSlot0 = (AttributeTag)AttributeTagID.Base2ItemProvidesPciPxiLSpeedSlot0;

        /// <summary>
        /// Zero is reserved as the empty tag; a default-constructed AttributeTag equals None.
        /// </summary>
        public static readonly AttributeTag None = (AttributeTag)0;
    }
}
