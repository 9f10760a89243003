/*
 * Numeric int tags that identify each attribute a System API item can report or accept. Every
 * nonzero tag has 0x01 as its top byte and zero in its low twelve bits. Tags are not declared in
 * numeric order. Several obsolete names share a value with their replacement. Many tags ending in
 * 0 sit beside a count tag such as NumberOfDrivers or SensorFanCount.
 */
using System;


namespace NationalInstruments.SystemApi
{
    public enum AttributeTagID : int
    {
        /// <summary>
        /// None is the default value and the only member outside the 0x01 top-byte range.
        /// </summary>
        None = 0,

        ItemURI = 0x01000000,
        LastConflict = 0x0100D000,

        ItemIsDevice = 0x01001000,
        ItemIsChassis = 0x01028000,
        ConnectsToBusType = 0x01002000,
        ProvidesBusType = 0x01026000,
        VendorNumber = 0x01003000,
        VendorName = 0x01004000,
        ModelNumber = 0x01005000,
        HardwareCodeNIDNA = 0x0103E000,
        ModelName = 0x01006000,
        SerialNumber = 0x01007000,
        IsProductNI = 0x01008000,
        SimulatedVirtual = 0x01009000,
        ConnectsToLinkName = 0x0100A000,
        ProvidesLinkName = 0x01027000,
        SlotNumber = 0x0100B000,
        /// <summary>
        /// NumberOfSlots and ProvidesNumSlots are both 0x0100C000, so they compare equal and a
        /// switch cannot list both as case labels. ConnectsToNumSlots below has a separate value.
        /// </summary>
        [Obsolete("NumberOfSlots has been renamed to ProvidesNumSlots")]
        NumberOfSlots = 0x0100C000,
        ProvidesNumSlots = 0x0100C000,
        ConnectsToNumSlots = 0x01048000,
        FirstSlotNumber = 0x0103B000,
        FirmwareRevision = 0x0102F000,

        SupportCalAny = 0x01020000,

        // Internal:
        CalIntSupport = 0x01010000,
        CalIntLastTime = 0x01011000,
        CalIntLastTempC = 0x01012000,
        [Obsolete("CalIntExpire is ignored by the framework.")]
        CalIntExpire = 0x01013000,
        // External (User):
        CalExtSupport = 0x01014000,
        CalExtLastTime = 0x01015000,
        /// <summary>
        /// This tag uses the higher 0x0110xxxx range rather than its neighbours' 0x0101xxxx values,
        /// as do CalExtRecommendedInterval, CalExtSupportsWrite and both password tags.
        /// </summary>
        [Obsolete("CalExtLastVerifyOrAdjustTime is deprecated as of schema 14.0")]
        CalExtLastVerifyOrAdjustTime = 0x01104000,
        CalExtLastTempC = 0x01016000,
        /// <summary>
        /// CalExtExpire and CalExtNextTime share 0x01017000, so converting that value back to a
        /// name cannot tell which one was meant.
        /// </summary>
        [Obsolete("CalExtExpire has been renamed to CalExtNextTime")]
        CalExtExpire = 0x01017000,
        CalExtNextTime = 0x01017000,
        CalExtRecommendedInterval = 0x01105000,
        CalMiscComments = 0x0102D000,  // internal + external.
        CalExtSupportsWrite = 0x01107000,
        CalExtPassword = 0x01109000,
        /// <summary>
        /// No member uses 0x0110A000 through 0x0110F000. Numbering jumps from 0x01109000 to
        /// 0x01110000 here, and CalExtUserInterval later continues at 0x01111000.
        /// </summary>
        CalExtNewPassword = 0x01110000,

        // For mapping 'legacy' thermocouple thermometers
        // to the CalInt attributes:
        [Obsolete("CurrentTempC has been renamed to SensorTempReading0")]
        CurrentTempC = 0x0102E000,


        PciPxiBus = 0x01018000,
        PciPxiDevice = 0x01019000,
        PciPxiFunction = 0x0101A000,
        /// <summary>
        /// Actual, maximum and slot link widths are three separate tags. The per-slot width a
        /// chassis provides is ProvidesPciPxiLWidthSlot0 near the end.
        /// </summary>
        PciPxiLWidthActual = 0x01030000,
        PciPxiLWidthMax = 0x01031000,
        PciPxiLWidthSlot = 0x01032000,
        // external functions for syncing devices.
        PciPxiTrigBusNumber = 0x0103F000,

        UsbInterface = 0x0101B000,

        TcpPrimaryHostname = 0x01025000,
        TcpNumberOfAddr = 0x0102B000,
        TcpAddrIP0 = 0x0102C000,
        /// <summary>
        /// TcpPrimaryMAC is an obsolete alias of TcpDefaultPrimaryMAC; both are 0x01033000.
        /// </summary>
        [Obsolete("TcpPrimaryMAC has been renamed to TcpDefaultPrimaryMAC")]
        TcpPrimaryMAC = 0x01033000,
        TcpDefaultPrimaryMAC = 0x01033000,
        TcpCanMergeUsingMAC = 0x01034000,

        GpibPrimary = 0x01035000,
        GpibSecondary = 0x01036000,
        SerialPortBinding = 0x01049000,

        /// <summary>
        /// NumberOfDrivers comes first among the Driver tags ending in 0. HasDriver and
        /// IsPresentStatus share their names with enums in NationalInstruments.Internal.SystemApi.
        /// </summary>
        NumberOfDrivers = 0x0101C000,
        DriverItemName0 = 0x0101D000,
        DriverWeight0 = 0x0102A000,
        DriverProgName0 = 0x0101E000,
        DriverUserAlias0 = 0x0101F000,
        DriverUniqueID0 = 0x01022000,
        DriverSysapiSchema0 = 0x01037000,
        HasDriver = 0x01023000,
        IsPresentStatus = 0x01024000,

        ItemHasService = 0x01038000,
        NumberOfServices = 0x01039000,
        ServiceType0 = 0x0103A000,

        SystemDeviceClass = 0x0103C000,
        SystemUserComment = 0x0103D000,

        LastSystemShutdown = 0x01040000,

        // Global sync stuff:
        NumSyncConnections = 0x01041000,
        ConnectsToSyncTypes = 0x01042000,
        ConnectsToSyncNames = 0x01043000,
        ProvidesSyncType = 0x01044000,
        ProvidesSyncName = 0x01045000,
        NumSyncLines = 0x01046000,
        // Secret attributes used for coordinating resource reservations:
        StaticSyncReservations = 0x01047000,

        // Firmware Update stuff:
        FirmwareSupportUpdate = 0x0104A000,
        FirmwareFilePattern = 0x0104B000,
        FirmwareAvailVerCount = 0x0104C000,
        FirmwareAvailVer0 = 0x0104D000,

        // OS stuff:
        OperatingSystemArch = 0x0104E000,
        OperatingSystemVersion = 0x0104F000,
        OperatingSystemDesc = 0x01050000,
        SystemBootTime = 0x01051000,
        SystemBootSafeMode = 0x01052000,
        SystemBootDetails = 0x01053000,

        // Device interface functions
        SupportRenameAlias = 0x01054000,
        /// <summary>
        /// The obsolete SupportDeviceReset and SupportSelfTest keep their own values (0x01055000
        /// and 0x01056000). These differ from the Modes tags that replace them, so they are not
        /// aliases.
        /// </summary>
        [Obsolete("Use SupportDeviceResetModes rather than SupportDeviceReset")]
        SupportDeviceReset = 0x01055000,
        SupportDeviceResetModes = 0x01085000,
        [Obsolete("Use SupportSelfTestModes rather than SupportSelfTest")]
        SupportSelfTest = 0x01056000, 
        SupportSelfTestModes = 0x01086000,

        // Testing functions
        SystemCpuMaxSpeed = 0x01057000,
        SystemCpuCount = 0x01058000,
        SystemCpuLoadTotal0 = 0x01059000,
        SystemCpuLoadIntr0 = 0x0105A000,

        /// <summary>
        /// Each sensor kind has a count tag followed by name and reading tags ending in 0. Voltage
        /// adds nominal and critical limits, and temperature adds critical limits.
        /// </summary>
        SensorVoltCount = 0x0105B000,
        SensorVoltName0 = 0x0105C000,
        SensorVoltReading0 = 0x0105D000,
        SensorVoltNominal0 = 0x0105E000,
        SensorVoltLowerCritical0 = 0x0105F000,
        SensorVoltUpperCritical0 = 0x01060000,

        SensorFanCount = 0x01061000,
        SensorFanName0 = 0x01062000,
        SensorFanReading0 = 0x01063000,

        SensorTempCount = 0x01064000,
        SensorTempName0 = 0x01065000,
        /// <summary>
        /// SensorTempReading0 reuses 0x0102E000 from the obsolete CurrentTempC declared earlier, so
        /// both names are the same value.
        /// </summary>
        SensorTempReading0 = 0x0102E000,
        SensorTempLowerCritical0 = 0x01066000,
        SensorTempUpperCritical0 = 0x01067000,

        /// <summary>
        /// No member uses 0x01068000 through 0x01071000, the range between SensorTempUpperCritical0
        /// and this tag.
        /// </summary>
        SupportItemDelete = 0x01072000,

        // Operation state:
        OperationalState = 0x01073000,
        OrderablePartNumber = 0x01074000,
        HardwareRevision = 0x01075000,
        LifetimePowerOnHours = 0x01076000,
        PciPxiClock10 = 0x01077000,

        // PXI Express
        PciPxiLSpeedMax = 0x01078000,
        PciPxiLSpeedActual = 0x01079000,
        SlotOffsetLeft = 0x0107A000,

        CalExtUserInterval = 0x01111000,
        CalExtSupportsPassword = 0x01112000,
        UniqueAliasRequired = 0x01113000,
        RegiInterfacePath = 0x01114000,
        TcpSupportUpdateSystemSettings = 0x01115000,
        PhysElementLedCount = 0x01116000,
        PhysElementLedName0 = 0x01117000,
        PhysElementLedState0 = 0x01118000,
        PhysElementSwitchCount = 0x01119000,
        PhysElementSwitchName0 = 0x0111A000,
        PhysElementSwitchState0 = 0x0111B000,
        IconIdentifier = 0x0111C000,
        SystemCpuSpeed0 = 0x0111D000,
        SystemCpuModelName = 0x0111E000,
        SystemCpuSteppingRevision = 0x0111F000,
        /// <summary>
        /// These health-state tags mirror the names of the SensorHealthState and HealthSummary
        /// enums in NationalInstruments.Internal.SystemApi.
        /// </summary>
        SensorVoltHealthState0 = 0x01120000,
        SensorFanHealthState0 = 0x01121000,
        SensorTempHealthState0 = 0x01122000,
        CoolingHealthSummary = 0x01123000,
        ProvidesPciPxiLWidthSlot0 = 0x01124000,
        ProvidesPciPxiLSpeedSlot0 = 0x01125000,
    }
}
