namespace NationalInstruments.SystemApi {
    using System;
    using System.Collections.Generic;

    #region Enums
    /// <summary>
    /// Defines the behavior of rename operations.
    /// </summary>
    [Flags]
    public enum RenameValidationMode {
        /// <summary>
        /// None is zero, so HasFlag(None) is true for every value. Test for "no flags" with == None
        /// instead.
        /// </summary>
        None = 0,
        ForceIfNameExists = 0x1,
        RenameIfDependenciesExist = 0x2,
        /// <summary>
        /// UpdateDependencies ORs in the RenameIfDependenciesExist bit, so its value is 6 (0x4 |
        /// 0x2). HasFlag(RenameIfDependenciesExist) is therefore true for it. Dropping the OR would
        /// change the value to 4 and stop callers that test bit 0x2 from seeing it.
        /// </summary>
        UpdateDependencies = 0x4 | RenameIfDependenciesExist, // 6
    }

    /// <summary>
    /// Defines the types of services that are accessible via the System API.
    /// </summary>
    public enum ServiceType {
        mDnsNiTcp = 0,
        /// <summary>
        /// These members and the ones after take implicit values counting up from mDnsNiTcp = 0,
        /// ending at LocalFpga = 9. Inserting a member shifts every later number, so add new
        /// members only at the end.
        /// </summary>
        mDnsNiRealtime,
        mDnsNiSysapi,
        mDnsNiHttp,
        LocalSystem,
        LocalNetInterface,
        LocalTimeKeeper,
        LocalTimeSource,
        mDnsLxi,
        LocalFpga,
    }

    /// <summary>
    /// Specifies the type of chassis shutdown.
    /// </summary>
    public enum ShutdownType : uint {
        /// <summary>
        /// The underlying type is uint, so a negative value cannot be stored. Zero, Normal, is what
        /// default(ShutdownType) yields.
        /// </summary>
        Normal = 0,
        Abnormal = 1,
        AbnormalTemp = 2,
    }

    /// <summary>
    /// The types of possible synchronization links.
    /// </summary>
    public enum SyncLinkType : uint {
        /// <summary>
        /// None is zero and so is the default for an unset field of this type.
        /// </summary>
        None = 0,
        Rtsi = 1,
        PxiTrig = 2,
    }

    /// <summary>
    /// The types of possible synchronization reservations.
    /// </summary>
    public enum SyncReservationType : uint {
        /// <summary>
        /// None is zero, the default for an unset field of this type.
        /// </summary>
        None = 0,
        Explicit = 1,
        Implicit = 2,
    }

    /// <summary>
    /// Defines the error conditions in the C and .NET interfaces and exceptions.
    /// </summary>
    public enum mxSysErrorCode {
        // Success codes
        S_OK = 0,
        /// <summary>
        /// S_FALSE is a success code but not zero. A check of "== S_OK" treats it as a failure,
        /// while a sign check (&gt;= 0) accepts it.
        /// </summary>
        S_FALSE = 1,

        // General Error Codes
        E_SYSAPI_NOTIMPL = unchecked((int)0x80004001),
        /// <summary>
        /// The unchecked cast is needed because these hex literals are above int.MaxValue. Their
        /// high bit lands in the sign, so every error code is negative, while the success codes 0
        /// and 1 are not.
        /// </summary>
        E_SYSAPI_POINTER = unchecked((int)0x80004003),
        E_SYSAPI_FAIL = unchecked((int)0x80004005),
        E_SYSAPI_UNEXPECTED = unchecked((int)0x8000ffff),
        E_SYSAPI_OUTOFMEMORY = unchecked((int)0x8007000e),
        E_SYSAPI_INVALIDARG = unchecked((int)0x80070057),
        E_SYSAPI_TIMEOUT = unchecked((int)0x80040420),        // Operation returned because the timeout period expired.

        E_SYSAPI_PROP_MISMATCH = unchecked((int)0x80040370),        // Property not supported or invalid type
        E_SYSAPI_PROP_NOT_EXIST = unchecked((int)0x80040371),        // Property does not exist.
        E_SYSAPI_URI_ILLEGAL_SYNTAX = unchecked((int)0x80040372),        // Invalid Svc Uri. System device node name must be specified.
        E_SYSAPI_URI_TARGET_NOT_EXIST = unchecked((int)0x80040373),        // Invalid node name specified in Uri. 
        E_SYSAPI_URI_EXPERT_NOT_EXIST = unchecked((int)0x80040374),        // No more intermediate (expert) nodes in the URI path.
        E_SYSAPI_ITEM_NOT_EXIST = unchecked((int)0x80040375),        // Item does not exist at the specified Uri. (generally used for extended nodes).
        E_SYSAPI_INV_MODE = unchecked((int)0x80040376),        // Function does not allow specified mode
        E_SYSAPI_REFRESH_PENDING = unchecked((int)0x80040377),        // A Non-blocking Scan for child items is currently under process.
        E_SYSAPI_NOT_INSTALLED = unchecked((int)0x80040378),      // NISysCfg feature not installed
        E_SYSAPI_CALLBACK_INSTALLED=unchecked((int)0x80040379),        // A callback for this function has already been installed.

        E_SYSAPI_NAME_SYNTAX = unchecked((int)0x8004037a),        // The name has invalid syntax for this tag.
        E_SYSAPI_NAME_COLLISION = unchecked((int)0x8004037b),        // Item cannot be renamed, another item with the same name exists.
        E_SYSAPI_NO_TAG_VALIDATED = unchecked((int)0x8004037c),        // tag is not validated yet
        E_SYSAPI_URI_UNAUTHORIZED = unchecked((int)0x8004037d),        // user does not have privileges to connect
        E_SYSAPI_NAME_HAS_DEPENDENCIES = unchecked((int)0x8004037e),        // The name has dependencies that cannot be modified or renamed.
        E_SYSAPI_VALIDATION_VALUE = unchecked((int)0x8004037f),        // The value of the specified tag failed validation.
        E_SYSAPI_VALIDATION_INCONSISTENT = unchecked((int)0x80040380),        // System configuration is internally inconsistent.
        E_SYSAPI_CANCELLED = unchecked((int)0x80040381),        // The process was cancelled.
        E_SYSAPI_RESPONSE_SYNTAX = unchecked((int)0x80040382),
        E_SYSAPI_ITEM_NOT_PRESENT = unchecked((int)0x80040383),        // Item is in the configuration but not currently connected.
        E_SYSAPI_ITEM_SIMULATED = unchecked((int)0x80040384),        // Item can not be used in an operation because it is simulated.
        E_SYSAPI_FIRMWARE_WRONG_STATE = unchecked((int)0x80040385),
        E_SYSAPI_FIRMWARE_WRONG_ITEM = unchecked((int)0x80040386),        // Cannot perform firmware update on this item.
        E_SYSAPI_FIRMWARE_BAD_IMAGE = unchecked((int)0x80040387),        // Firmware image is corrupt or invalid.
        E_SYSAPI_FIRMWARE_BAD_VERSION = unchecked((int)0x80040388),        // Firmware version is invalid.
        E_SYSAPI_FIRMWARE_OLDER_VERSION = unchecked((int)0x80040389),        // Cannot reflash to an older firmware version.
        E_SYSAPI_INV_LOGIN_CREDENTIALS = unchecked((int)0x8004038a),        // Invalid login credentials.
        E_SYSAPI_ENCRYPTION_FAILED = unchecked((int)0x8004038c),        // The encryption of the data configuration failed.
        E_SYSAPI_SOME_TAGS_NOT_VALIDATED = unchecked((int)0x8004038d),        // some tag is not validated yet, and autovalidation is not enabled
        E_SYSAPI_INV_CAL_CREDENTIALS = unchecked((int)0x8004038e),
        E_SYSAPI_ITEM_PRESENT_NO_DELETE = unchecked((int)0x8004038f),        // a present item type cannot be deleted through NISysCfgDeleteItemByURI()
        E_SYSAPI_URI_TRANSMIT_ERROR = unchecked((int)0x80040390),        // An error occurs during file transmitting through URI.
        E_SYSAPI_DECRYPTION_FAILED = unchecked((int)0x80040391),        // The decryption of the data configuration failed.
        E_SYSAPI_FIRMWARE_EXPERT_VERSION = unchecked((int)0x80040392),

        // NISysCfg Configuration Error Codes
        E_NISYSCFG_ENCRYPT_PHRASE_MISMATCH = unchecked((int)0x8004046f),
        /// <summary>
        /// The values in this block are not contiguous; 0x8004047f and 0x80040481, for example, are
        /// unused. A range test or a cast from an arbitrary int can yield a number with no named
        /// member.
        /// </summary>
        E_NISYSCFG_INVALID_IP = unchecked((int)0x80040470),
        E_NISYSCFG_INVALID_GATEWAY = unchecked((int)0x80040471),
        E_NISYSCFG_INVALID_DNS = unchecked((int)0x80040472),
        E_NISYSCFG_INVALID_SUBNET = unchecked((int)0x80040473),
        E_NISYSCFG_CMD_NOT_SUPPORTED = unchecked((int)0x80040474),
        E_NISYSCFG_CONFIG_FAILED = unchecked((int)0x80040475),
        E_NISYSCFG_LOCKED = unchecked((int)0x80040476),
        E_NISYSCFG_BAD_PASSWORD = unchecked((int)0x80040477),
        E_NISYSCFG_NOT_CONFIGURABLE = unchecked((int)0x80040478),
        E_NISYSCFG_UNLOCK_FAILED = unchecked((int)0x80040479),
        E_NISYSCFG_LOCK_FAILED = unchecked((int)0x8004047a),
        E_NISYSCFG_INSTALL = unchecked((int)0x8004047b),
        E_NISYSCFG_INSTALL_CORRUPT = unchecked((int)0x8004047c),
        E_NISYSCFG_EMPTY_FILE = unchecked((int)0x8004047d),
        E_NISYSCFG_UNCONFIGURED_IP = unchecked((int)0x8004047e),
        E_NISYSCFG_INSTALL_GENERIC = unchecked((int)0x80040480),
        E_NISYSCFG_DOWNLOAD_STARTED = unchecked((int)0x80040482),
        E_NISYSCFG_ABORT = unchecked((int)0x80040483),
        E_NISYSCFG_DISK_FULL = unchecked((int)0x8004048e),
        E_NISYSCFG_HDFORMAT_FAILED = unchecked((int)0x8004048f),
        E_NISYSCFG_HDFORMAT_SAFE_MODE = unchecked((int)0x80040490),
        E_NISYSCFG_HDFORMAT_NO_REBOOT = unchecked((int)0x80040491),
        E_NISYSCFG_GET_REMOTE_FILES = unchecked((int)0x80040495),
        E_NISYSCFG_PUT_REMOTE_FILES = unchecked((int)0x80040496),
        E_NISYSCFG_INVALID_IMAGE = unchecked((int)0x80040497),
        E_NISYSCFG_IMAGE_DEVICE_CODE = unchecked((int)0x80040498),
        E_NISYSCFG_SYSTEM_MISMATCH = unchecked((int)0x80040499),
        E_NISYSCFG_HDFORMAT_WRONG_FS = unchecked((int)0x8004049a),
        E_NISYSCFG_NO_CUSTOM_INSTALL = unchecked((int)0x8004049b),
        E_NISYSCFG_FTP_FAILED = unchecked((int)0x8004049c),

        /// <summary>
        /// This value differs from E_SYSAPI_TIMEOUT (0x80040420 versus 0x8004049d). Code that
        /// handles a timeout has to compare against both.
        /// </summary>
        E_NISYSCFG_TIMEOUT = unchecked((int)0x8004049d),
        E_NISYSCFG_FILENOTFOUND = unchecked((int)0x8004049e),
        E_NISYSCFG_DIRNOTFOUND = unchecked((int)0x8004049f),
        E_NISYSCFG_PATHNOTFOUND = unchecked((int)0x800404a0),

        E_NISYSCFG_NO_SOFTWARE_AVAILABLE = unchecked((int)0x800404a1),
        E_NISYSCFG_OVERWRITE_ERROR = unchecked((int)0x800404a2),
        E_NISYSCFG_HDFORMAT_KEEP_CONFIG = unchecked((int)0x800404a3),
        E_NISYSCFG_FILE_OR_PATH_TOO_LONG = unchecked((int)0x800404a4),
        E_NISYSCFG_IOPERMISSIONDENIED = unchecked((int)0x800404a6),
        E_NISYSCFG_PATHALREADYEXISTS = unchecked((int)0x800404a7),
        E_NISYSCFG_EXECUTIONFAILURE = unchecked((int)0x800404a8),

        E_NISYSCFG_DOWNLOADERROR = unchecked((int)0x800404a9),

        E_NISYSCFG_NETSEND = unchecked((int)0x800404ab),
        E_NISYSCFG_CONTACTHOST = unchecked((int)0x800404ac),
        E_NISYSCFG_NETSVC_DOWN = unchecked((int)0x800404ad),
        E_NISYSCFG_NO_CONFIRM = unchecked((int)0x800404ae),
        E_NISYSCFG_HOST_RESOLVE = unchecked((int)0x800404af),
        E_NISYSCFG_REBOOT_TIMEOUT = unchecked((int)0x800404b0),
        E_NISYSCFG_NO_CONFIRM_FP1600 = unchecked((int)0x800404b1),

        // AddRemoveComponentHelper Error Codes
        E_NISYSCFG_DUPLICATESTARTUP = unchecked((int)0x800404b4),
        E_NISYSCFG_REMOTEINVALIDARGUMENT = unchecked((int)0x800404b5),
        E_NISYSCFG_NOTUNINSTALLABLE = unchecked((int)0x800404b6),
        E_NISYSCFG_DUPLICATESNOTALLOWED = unchecked((int)0x800404b7),
        E_NISYSCFG_NOTINSTALLABLE = unchecked((int)0x800404b8),
        E_NISYSCFG_WRONGDEVICE = unchecked((int)0x800404b9),
        E_NISYSCFG_WRONGOS = unchecked((int)0x800404ba),
        E_NISYSCFG_OSVERSIONTOOOLD = unchecked((int)0x800404bb),
        E_NISYSCFG_IOERROR = unchecked((int)0x800404bc),
        E_NISYSCFG_CORRUPTCONFIG = unchecked((int)0x800404bd),
        E_NISYSCFG_BUFFEROVERFLOW = unchecked((int)0x800404be),
        E_NISYSCFG_UNSUPPORTEDCDFVERSION = unchecked((int)0x800404bf),
        E_NISYSCFG_INVALIDSTACK = unchecked((int)0x800404c0),
        E_NISYSCFG_INCOMPLETESTACK = unchecked((int)0x800404c1),
        E_NISYSCFG_STACKITEMMISSING = unchecked((int)0x800404c2),
        E_NISYSCFG_TOPLEVELHIDDENCOMPONENTERROR = unchecked((int)0x800404c3),
        E_NISYSCFG_INVALIDADDON = unchecked((int)0x800404c4),
        E_NISYSCFG_NORTIMAGESFOLDER = unchecked((int)0x800404c5),
        E_NISYSCFG_NORTIMAGESREGISTRY = unchecked((int)0x800404c6),
        E_NISYSCFG_UNSUPPORTEDOS = unchecked((int)0x800404c8),
        E_NISYSCFG_EXACTVERSIONREQUIRED = unchecked((int)0x800404c9),
        E_NISYSCFG_INVALIDSTARTUP = unchecked((int)0x800404cb),
    }
    #endregion

    #region delegates
    /// <summary>
    /// Handlers receive the affected items as a List&lt;string&gt; of URIs. Declaring the parameter
    /// as a concrete List type ties every handler signature to System.Collections.Generic.
    /// </summary>
    public delegate void mxSysNotificationHandler(object userContext, NotifyEventType reason, List<string> itemURIs);
    #endregion
}
