using System;
using System.ComponentModel;
using System.Net;

namespace NationalInstruments.Security.Authentication.Client
{
    /// <summary>
    /// Carries the response, or the error, of an asynchronous read.
    /// </summary>
    internal class ReadCompletedEventArgs : AsyncCompletedEventArgs
    {
        public ReadCompletedEventArgs(Exception error, WebResponse response, object userState) :
            base(error, false, userState)
        {
            Response = response;
        }

        public WebResponse Response { get; private set; }
    }
}
