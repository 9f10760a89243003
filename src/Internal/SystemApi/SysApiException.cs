/*
 * Defines the exception type for System API errors, which carries a numeric code in HResult, and
 * two subclasses for a property type mismatch and a missing property. FromHResult turns a raw code
 * into an exception: two codes map to the subclasses and every other code becomes a plain
 * SysApiException, so callers can catch by type and still read the number through ErrorCode.
 * Constructors without a code or details fall back to a fixed code and leave the detail fields at
 * their defaults.
 */
using System;

namespace NationalInstruments.Internal.SystemApi
{
    /// <summary>
    /// Represents a System API error.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1032:ImplementStandardExceptionConstructors")]
    public class SysApiException : Exception
    {
        public const int S_OK = 0;
        public const int S_FALSE = 1;

        /// <summary>
        /// These hex literals exceed int.MaxValue, so they are typed uint; unchecked lets the cast
        /// to int compile, and the bit pattern is kept, which makes each of these constants a
        /// negative int.
        /// </summary>
        public const int E_SYSAPI_NOTIMPL = unchecked((int)0x80004001);
        public const int E_SYSAPI_POINTER = unchecked((int)0x80004003);
        public const int E_SYSAPI_FAIL = unchecked((int)0x80004005);
        public const int E_SYSAPI_TIMEOUT = unchecked((int)0x80040420);
        public const int E_SYSAPI_PROP_MISMATCH = unchecked((int)0x80040370);
        public const int E_SYSAPI_PROP_NOT_EXIST = unchecked((int)0x80040371);
        public const int E_SYSAPI_URI_ILLEGAL_SYNTAX = unchecked((int)0x80040372);
        public const int E_SYSAPI_URI_TARGET_NOT_EXIST = unchecked((int)0x80040373);
        public const int E_SYSAPI_URI_EXPERT_NOT_EXIST = unchecked((int)0x80040374);
        public const int E_SYSAPI_ITEM_NOT_EXIST = unchecked((int)0x80040375);
        public const int E_SYSAPI_INV_MODE = unchecked((int)0x80040376);
        public const int E_SYSAPI_REFRESH_PENDING = unchecked((int)0x80040377);
        public const int E_SYSAPI_NOT_INSTALLED = unchecked((int)0x80040378);
        public const int E_SYSAPI_CALLBACK_INSTALLED = unchecked((int)0x80040379);
        public const int E_SYSAPI_NAME_SYNTAX = unchecked((int)0x8004037A);
        public const int E_SYSAPI_NAME_COLLISION = unchecked((int)0x8004037B);
        public const int E_SYSAPI_NO_TAG_VALIDATED = unchecked((int)0x8004037C);
        public const int E_SYSAPI_URI_UNAUTHORIZED = unchecked((int)0x8004037D);
        public const int E_SYSAPI_NAME_HAS_DEPENDENCIES = unchecked((int)0x8004037E);
        public const int E_SYSAPI_VALIDATION_VALUE = unchecked((int)0x8004037F);
        public const int E_SYSAPI_VALIDATION_INCONSISTENT = unchecked((int)0x80040380);
        public const int E_SYSAPI_CANCELLED = unchecked((int)0x80040381);
        public const int E_SYSAPI_RESPONSE_SYNTAX = unchecked((int)0x80040382);
        public const int E_SYSAPI_ITEM_NOT_PRESENT = unchecked((int)0x80040383);
        public const int E_SYSAPI_ITEM_SIMULATED = unchecked((int)0x80040384);
        public const int E_SYSAPI_FIRMWARE_WRONG_STATE = unchecked((int)0x80040385);
        public const int E_SYSAPI_FIRMWARE_WRONG_ITEM = unchecked((int)0x80040386);
        public const int E_SYSAPI_FIRMWARE_BAD_IMAGE = unchecked((int)0x80040387);
        public const int E_SYSAPI_FIRMWARE_BAD_VERSION = unchecked((int)0x80040388);
        public const int E_SYSAPI_FIRMWARE_OLDER_VERSION = unchecked((int)0x80040389);
        public const int E_SYSAPI_INV_LOGIN_CREDENTIALS = unchecked((int)0x8004038A);
        public const int E_SYSAPI_ENCRYPTION_FAILED = unchecked((int)0x8004038C);
        public const int E_SYSAPI_SOME_TAGS_NOT_VALIDATED = unchecked((int)0x8004038D);
        public const int E_SYSAPI_INV_CAL_CREDENTIALS = unchecked((int)0x8004038E);
        public const int E_SYSAPI_ITEM_PRESENT_NO_DELETE = unchecked((int)0x8004038F);
        public const int E_SYSAPI_URI_TRANSMIT_ERROR = unchecked((int)0x80040390);
        public const int E_SYSAPI_DECRYPTION_FAILED = unchecked((int)0x80040391);
        public const int E_SYSAPI_FIRMWARE_EXPERT_VERSION = unchecked((int)0x80040392);

        #region Factory

        /// <summary>
        /// Chaining to E_SYSAPI_FAIL means an exception created without a code still carries a
        /// non-zero HResult.
        /// </summary>
        internal SysApiException()
            : this(E_SYSAPI_FAIL)
        {
        }

        /// <summary>
        /// HResult has a protected setter on Exception, so setting it here is what ErrorCode later
        /// returns; no message is passed, so the base Exception message applies.
        /// </summary>
        internal SysApiException(int hResult)
        {
            HResult = hResult;
        }

        /// <summary>
        /// Only the two property codes get a subclass. For example, E_SYSAPI_PROP_NOT_EXIST yields
        /// a PropertyNotExistException whose TagID is left at its default, while S_OK or
        /// E_SYSAPI_TIMEOUT yields a plain SysApiException holding that code.
        /// </summary>
        internal static SysApiException FromHResult(int hResult)
        {
            if (hResult == E_SYSAPI_PROP_MISMATCH)
            {
                // The code alone says nothing about the types involved, so both ExistingType and
                // RequestedType come out as Unknown.
                return new PropertyMismatchException();
            }
            else if (hResult == E_SYSAPI_PROP_NOT_EXIST)
            {
                return new PropertyNotExistException();
            }
            else
            {
                return new SysApiException(hResult);
            }
        }
        #endregion

        /// <summary>
        /// Gets the error code associated with this exception.  Same value as HResult.
        /// </summary>
        public int ErrorCode
        {
            // Reading HResult instead of keeping a separate field keeps ErrorCode and HResult
            // equal for every instance.
            get { return HResult; }
        }
    }

    /// <summary>
    /// Represents an error that occurs as a result attempting to retrieve or modify a 
    /// property with a mismatching type.
    /// </summary>
    public class PropertyMismatchException : SysApiException
    {
        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="PropertyMismatchException"/> class.
        /// </summary>
        internal PropertyMismatchException() : this(PropertyType.Unknown, PropertyType.Unknown)
        {
        }

        /// <summary>
        /// The code is fixed to E_SYSAPI_PROP_MISMATCH whatever the types are. SysProperty's
        /// conversion operators pass the stored type first and the requested type second, for
        /// example (Bool, Int) when a bool property is read as an int.
        /// </summary>
        internal PropertyMismatchException(PropertyType existingType, PropertyType requestedType)
            : base(E_SYSAPI_PROP_MISMATCH)
        {
            _existingType = existingType;
            _requestedType = requestedType;
        }

        #endregion

        /// <summary>
        /// Gets the type of the property that this operation attempted to access.
        /// </summary>
        public PropertyType ExistingType
        {
            get { return _existingType; }
        }

        /// <summary>
        /// Gets the type that was attempted as an access.
        /// </summary>
        public PropertyType RequestedType
        {
            get { return _requestedType; }
        }

        PropertyType _existingType;
        PropertyType _requestedType;
    }


    /// <summary>
    /// Represents an error that occurs when requesting the value of a property that 
    /// does not exist in the property bag.
    /// </summary>
    public class PropertyNotExistException : SysApiException
    {
        #region Construction

        /// <summary>
        /// Used by FromHResult, where no tag is known, so TagID keeps its default value.
        /// </summary>
        internal PropertyNotExistException()
            : base(E_SYSAPI_PROP_NOT_EXIST)
        {
        }

        /// <summary>
        /// PropertyBag.GetProperty throws through this constructor when the wrapped bag reports a
        /// missing property, so the tag that was asked for is kept on the exception.
        /// </summary>
        internal PropertyNotExistException(AttributeTag tagID)
            : base(E_SYSAPI_PROP_NOT_EXIST)
        {
            _tagID = tagID;
        }
        #endregion

        /// <summary>
        /// Gets the tag ID of the property that this operation attempted to access.
        /// </summary>
        public AttributeTag TagID
        {
            get { return _tagID; }
        }

        /// <summary>
        /// Stays at the default AttributeTag value unless the tag constructor set it.
        /// </summary>
        AttributeTag _tagID;
    }
}
