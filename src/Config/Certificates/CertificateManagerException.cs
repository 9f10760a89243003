using System;

namespace NationalInstruments.Config.Certificates
{
    /// <summary>
    /// Carries a CertificateManagerStatusCode with the message. The constructor without arguments
    /// sets UnknownFailure.
    /// </summary>
    public class CertificateManagerException : Exception
    {
        /// <summary>
        /// Creates a new exception with no text.
        /// </summary>
        public CertificateManagerException()
        {
            _status = CertificateManagerStatusCode.UnknownFailure;
        }

        /// <summary>
        /// Creates a new exception with the provided text and status.
        /// </summary>
        /// <param name="str">text passed to base constructor</param>
        /// <param name="status">reason this exception was thrown (sort of redundant at a glance)</param>
        public CertificateManagerException(string str, CertificateManagerStatusCode status)
            :base(str)
        {
            _status = status;
        }

        /// <summary>
        /// Creates a new exception with the provided text and status.
        /// </summary>
        /// <param name="str">text passed to base constructor</param>
        /// <param name="status">reason this exception was thrown (sort of redundant at a glance)</param>
        /// <param name="inner">inner exception, passed to base</param>
        public CertificateManagerException(string str, CertificateManagerStatusCode status, Exception inner)
            :base(str, inner)
        {
            _status = status;
        }

        /// <summary>
        /// The reason this exception was thrown.
        /// </summary>
        public CertificateManagerStatusCode StatusCode { get { return _status; }}

        private CertificateManagerStatusCode _status;
    }
}
