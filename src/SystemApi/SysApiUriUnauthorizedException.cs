namespace NationalInstruments.SystemApi
{
    /// <summary>
    /// Specifies the URI is unauthorized.
    /// </summary>
    public class SysApiUriUnauthorizedException : SysApiException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SysApiUriUnauthorizedException"/> class.
        /// </summary>
        public SysApiUriUnauthorizedException() :
            base(mxSysErrorCode.E_SYSAPI_URI_UNAUTHORIZED)
        {
        }
    }
}
