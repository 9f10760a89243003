namespace NationalInstruments.SystemApi
{
    /// <summary>
    /// Specifies the tag is not validated.
    /// </summary>
    public class SysApiNoTagValidatedException : SysApiException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SysApiNoTagValidatedException"/> class.
        /// </summary>
        public SysApiNoTagValidatedException() :
            base(mxSysErrorCode.E_SYSAPI_NO_TAG_VALIDATED)
        {
        }
    }
}
