using System.ComponentModel;
using System.Net;

namespace NationalInstruments.Security.Authentication.Client
{
    /// <summary>
    /// Result of a user-administration read: the status and the data read.
    /// </summary>
    public class OpCompletedEventArgs<T> : AsyncCompletedEventArgs
    {
        public OpCompletedEventArgs(HttpStatusCode code, object userState) :
            base(null, false, userState)
        {
            Code = code;
        }

        public HttpStatusCode Code { get; protected set; }

        public T Data { get; protected set; }
    }
}
