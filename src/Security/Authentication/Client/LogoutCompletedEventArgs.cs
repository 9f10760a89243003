using System.ComponentModel;
using System.Net;

namespace NationalInstruments.Security.Authentication.Client
{
    /// <summary>
    /// Result of a logout: the status that the server answered.
    /// </summary>
    public class LogoutCompletedEventArgs : AsyncCompletedEventArgs
    {
        public LogoutCompletedEventArgs(HttpStatusCode code, object userState) :
            base(null, false, userState)
        {
            Code = code;
        }

        public HttpStatusCode Code { get; private set; }
    }
}
