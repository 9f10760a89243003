using System;
namespace NationalInstruments.SystemApi
{
	/// <summary>
	/// Raised when an error occurs in the System API.
	/// 
	/// Each SysApiException variant has an ErrorCode field which can be used
	/// to distinguish the reason for the exception when needed.
	/// </summary>
	public class SysApiException : Exception
	{
		private mxSysErrorCode _errorCode;

		public SysApiException()
		{
		}

		public SysApiException(string message)
			: base(message)
		{
		}

		public SysApiException(string message, Exception inner)
			: base(message, inner)
		{
		}

        /// <summary>
        /// The message comes from GetMessage, which returns an empty string for codes it does not
        /// list.
        /// </summary>
        public SysApiException(mxSysErrorCode errorCode)
			: this(GetMessage(errorCode))
		{
			_errorCode = errorCode;
		}

		/// <summary>
		/// The error code specifying the error.
		/// </summary>
		public mxSysErrorCode ErrorCode
		{
			get { return _errorCode; }
			// This setter is protected so that subclasses built with a custom message can still
			// record their code.
			protected set { _errorCode = value; }
		}

		/// <summary>
		/// Converts an error code to the appropriate exception and throws it.
		/// Success codes return without throwing.
		/// </summary>
		public static void throwSysException(mxSysErrorCode errorCode)
		{
			// Some codes map to framework exceptions rather than to SysApiException, so callers
			// catching only SysApiException will miss NOTIMPL, INVALIDARG and URI_ILLEGAL_SYNTAX.
			switch (errorCode)
			{
				case mxSysErrorCode.E_SYSAPI_NOTIMPL:
					throw new NotImplementedException();
				case mxSysErrorCode.E_SYSAPI_POINTER:
					throw new SysApiPointerException();
				case mxSysErrorCode.E_SYSAPI_FAIL:
					throw new SysApiException(mxSysErrorCode.E_SYSAPI_FAIL);
				case mxSysErrorCode.E_SYSAPI_OUTOFMEMORY:
					throw new SysApiOutOfMemoryException();
				case mxSysErrorCode.E_SYSAPI_INVALIDARG:
					throw new ArgumentException();
				case mxSysErrorCode.E_SYSAPI_UNEXPECTED:
					throw new SysApiUnexpectedException();
				case mxSysErrorCode.E_SYSAPI_PROP_MISMATCH:
					throw new SysApiPropertyMismatchException();
				case mxSysErrorCode.E_SYSAPI_PROP_NOT_EXIST:
					throw new SysApiPropertyDoesNotExistException();
				case mxSysErrorCode.E_SYSAPI_URI_ILLEGAL_SYNTAX:
					throw new UriFormatException();
				case mxSysErrorCode.E_SYSAPI_URI_TARGET_NOT_EXIST:
					throw new SysApiConnectionException();
				case mxSysErrorCode.E_SYSAPI_URI_EXPERT_NOT_EXIST:
					throw new SysApiExpertDoesNotExistException();
				case mxSysErrorCode.E_SYSAPI_ITEM_NOT_EXIST:
					throw new SysApiItemDoesNotExistException();
				case mxSysErrorCode.E_SYSAPI_INV_MODE:
					throw new SysApiInvalidModeException();
				case mxSysErrorCode.E_SYSAPI_REFRESH_PENDING:
					throw new SysApiRefreshPendingException();
				case mxSysErrorCode.E_SYSAPI_NOT_INSTALLED:
					throw new SysApiNotInstalledException();
				case mxSysErrorCode.E_SYSAPI_CALLBACK_INSTALLED:
					throw new SysApiCallbackAlreadyInstalledException();
				case mxSysErrorCode.E_SYSAPI_NAME_SYNTAX:
					throw new SysApiInvalidNameSyntaxException();
				case mxSysErrorCode.E_SYSAPI_NAME_COLLISION:
					throw new SysApiNameCollisionException();
				case mxSysErrorCode.E_SYSAPI_NO_TAG_VALIDATED:
					throw new SysApiNoTagValidatedException();
                case mxSysErrorCode.E_SYSAPI_URI_UNAUTHORIZED:
                    throw new SysApiUriUnauthorizedException();
                // S_OK and S_FALSE both mean success here. Any code not listed falls through to a
                // generic SysApiException that carries that code.
                case mxSysErrorCode.S_OK:
				case mxSysErrorCode.S_FALSE:
					return;
			}

			throw new SysApiException(errorCode);
		}

		public static string GetMessage(mxSysErrorCode errorCode)
		{
			// Codes without a case return this empty string, not null.
			string message = "";
			switch (errorCode)
			{
				case mxSysErrorCode.E_SYSAPI_NOTIMPL:
					message = "Method has not been implemented yet";
					break;
				case mxSysErrorCode.E_SYSAPI_POINTER:
					message = "Null object refernce passed as argument";
					break;
				case mxSysErrorCode.E_SYSAPI_FAIL:
					message = "Generic failure";
					break;
				case mxSysErrorCode.E_SYSAPI_OUTOFMEMORY:
					message = "System run out of memory";
					break;
				case mxSysErrorCode.E_SYSAPI_UNEXPECTED:
					message = "Unexpected error";
					break;
				case mxSysErrorCode.E_SYSAPI_URI_UNAUTHORIZED:
					message = "Unauthorized URI";
					break;
				case mxSysErrorCode.E_SYSAPI_PROP_MISMATCH:
					message = "The property exists with a different type";
					break;
				case mxSysErrorCode.E_SYSAPI_PROP_NOT_EXIST:
					message = "The property does not exist in the bag";
					break;
				case mxSysErrorCode.E_SYSAPI_URI_ILLEGAL_SYNTAX:
					message = "The URI syntax contains illegal characters or sections";
					break;
				case mxSysErrorCode.E_SYSAPI_URI_TARGET_NOT_EXIST:
					message = "Could not contact the System API at the specified target";
					break;
				case mxSysErrorCode.E_SYSAPI_URI_EXPERT_NOT_EXIST:
					message = "One or more of the specified experts is not installed";
					break;
				case mxSysErrorCode.E_SYSAPI_ITEM_NOT_EXIST:
					message = "The specified item name does not exist";
					break;
				case mxSysErrorCode.E_SYSAPI_INV_MODE:
					message = "The specified mode is invalid";
					break;
				case mxSysErrorCode.E_SYSAPI_REFRESH_PENDING:
					message = "The value 'allowAsyncNotification' was TRUE and the attribute is not ready.";
					break;
				case mxSysErrorCode.E_SYSAPI_CALLBACK_INSTALLED:
					message = "You cannot install more than one callback handler per framework instance.";
					break;
				case mxSysErrorCode.E_SYSAPI_NAME_COLLISION:
					message = "The suggested name contains illegal characters.";
					break;
			}
			return message;
		}
	}

	/// <summary>
	/// Raised when a method is passed a null object.
	/// </summary>
	public class SysApiPointerException : SysApiException
	{
		public SysApiPointerException()
			: base(mxSysErrorCode.E_SYSAPI_POINTER)
		{
		}
	}

	/// <summary>
	/// Raised when the system runs out of memory.
	/// </summary>
	public class SysApiOutOfMemoryException : SysApiException
	{
		public SysApiOutOfMemoryException()
			: base(mxSysErrorCode.E_SYSAPI_OUTOFMEMORY)
		{
		}
	}

	/// <summary>
	/// Raised when an unknown error occurs.
	/// </summary>
	public class SysApiUnexpectedException : SysApiException
	{
		public SysApiUnexpectedException()
			: base(mxSysErrorCode.E_SYSAPI_UNEXPECTED)
		{
		}
	}

    public class SysApiPropertyMismatchException : SysApiException
    {
        /// <summary>
        /// The tag and both types default to None when the details are not known.
        /// </summary>
        public SysApiPropertyMismatchException()
            : this(SysApiException.GetMessage(mxSysErrorCode.E_SYSAPI_PROP_MISMATCH), AttributeTagID.None, AttributeType.None, AttributeType.None)
        {
        }

        public SysApiPropertyMismatchException(AttributeTagID propertyTag, AttributeType expectedType)
            : this(FormatMessage(propertyTag, expectedType), propertyTag, expectedType, AttributeType.None)
        {
        }

        public SysApiPropertyMismatchException(AttributeTagID propertyTag, AttributeType expectedType, AttributeType givenType)
            : this(FormatMessage(propertyTag, expectedType, givenType), propertyTag, expectedType, givenType)
        {
        }

        /// <summary>
        /// All public constructors go through this one, which sets ErrorCode through the protected
        /// setter because the base call passes only a message.
        /// </summary>
        private SysApiPropertyMismatchException(string message, AttributeTagID propertyTag, AttributeType expectedType, AttributeType givenType)
            : base(message)
        {
            ErrorCode = mxSysErrorCode.E_SYSAPI_PROP_MISMATCH;
            PropertyTag = propertyTag;
            ExpectedType = expectedType;
            GivenType = givenType;
        }

        /// <summary>
        /// Identifies the property which caused the mismatch.
        /// </summary>
        public AttributeTagID PropertyTag { get; private set; }

        /// <summary>
        /// Identifies the type of data which was expected for the property.
        /// </summary>
        public AttributeType ExpectedType { get; private set; }

        /// <summary>
        /// Identifies the type of data which was given for the property.
        /// </summary>
        public AttributeType GivenType { get; private set; }

        private static string FormatMessage(AttributeTagID propertyTag, AttributeType expectedType)
        {
            return string.Format(
                "{0}. Property: {1}, Expected: {2}",
                SysApiException.GetMessage(mxSysErrorCode.E_SYSAPI_PROP_MISMATCH),
                propertyTag,
                expectedType);
        }

        private static string FormatMessage(AttributeTagID propertyTag, AttributeType expectedType, AttributeType givenType)
        {
            return string.Format(
                "{0}. Property: {1}, Expected: {2}, Received: {3}",
                SysApiException.GetMessage(mxSysErrorCode.E_SYSAPI_PROP_MISMATCH),
                propertyTag,
                expectedType,
                givenType);
        }
    }

    /// <summary>
	/// Raised when the specified property does not exist.
	/// </summary>
	public class SysApiPropertyDoesNotExistException : SysApiException
	{
		/// <summary>
		/// This constructor leaves PropertyTag at its default value, and throwSysException uses it.
		/// </summary>
		public SysApiPropertyDoesNotExistException()
			: base(mxSysErrorCode.E_SYSAPI_PROP_NOT_EXIST)
		{
		}

		public SysApiPropertyDoesNotExistException(AttributeTagID propertyTag)
			: base(mxSysErrorCode.E_SYSAPI_PROP_NOT_EXIST)
		{
			PropertyTag = propertyTag;
		}

		/// <summary>
		/// Identifies the property which caused the error.
		/// </summary>
		public AttributeTagID PropertyTag { get; private set; }
	}

    /// <summary>
	/// Raised when the URI syntax contains illegal characters or sections.
	/// </summary>
    public class SysApiIllegalUriSyntaxException : SysApiException
    {
        public SysApiIllegalUriSyntaxException() : base(mxSysErrorCode.E_SYSAPI_URI_ILLEGAL_SYNTAX)
        {
        }
    }

	/// <summary>
	/// Raised when the target is not reachable via a connection in the system API.
	/// </summary>
	public class SysApiConnectionException : SysApiException
	{
		public SysApiConnectionException()
			: base(mxSysErrorCode.E_SYSAPI_URI_TARGET_NOT_EXIST)
		{
		}
	}

	/// <summary>
	/// Raised when the specified expert is not installed.
	/// </summary>
	public class SysApiExpertDoesNotExistException : SysApiException
	{
		public SysApiExpertDoesNotExistException()
			: base(mxSysErrorCode.E_SYSAPI_URI_EXPERT_NOT_EXIST)
		{
		}
	}

	/// <summary>
	/// Raised when the specified item name does not exist.
	/// </summary>
	public class SysApiItemDoesNotExistException : SysApiException
	{
		public SysApiItemDoesNotExistException()
			: base(mxSysErrorCode.E_SYSAPI_ITEM_NOT_EXIST)
		{
		}
	}

    /// <summary>
    /// Raised when the specified mode is invalid.
    /// </summary>
    public class SysApiInvalidModeException : SysApiException
    {
        public SysApiInvalidModeException()
            : base(mxSysErrorCode.E_SYSAPI_INV_MODE)
        {
        }
    }

    public class SysApiRefreshPendingException : SysApiException
    {
        public SysApiRefreshPendingException()
            : base(mxSysErrorCode.E_SYSAPI_REFRESH_PENDING)
        {
        }
    }

	/// <summary>
	/// Raised for the E_SYSAPI_NOT_INSTALLED error code.
	/// </summary>
	public class SysApiNotInstalledException : SysApiException
	{
		public SysApiNotInstalledException()
			: base(mxSysErrorCode.E_SYSAPI_NOT_INSTALLED)
		{
		}
	}

	/// <summary>
	/// Raised when attemping to set a callback after one is already set.
	/// </summary>
	public class SysApiCallbackAlreadyInstalledException : SysApiException
	{
		public SysApiCallbackAlreadyInstalledException()
			: base(mxSysErrorCode.E_SYSAPI_CALLBACK_INSTALLED)
		{
		}
	}

	/// <summary>
	/// Raised when the specified item name contains illegal characters.
	/// </summary>
	public class SysApiInvalidNameSyntaxException : SysApiException
	{
		public SysApiInvalidNameSyntaxException()
			: base(mxSysErrorCode.E_SYSAPI_NAME_SYNTAX)
		{
		}
	}

	/// <summary>
	/// Raised when system could not select a unique name for the item, but is able to suggest an alternate item name.
	/// </summary>
	public class SysApiNameCollisionException : SysApiException
	{
		public SysApiNameCollisionException()
			: base(mxSysErrorCode.E_SYSAPI_NAME_COLLISION)
		{
		}
	}
}
