/*
 * Property accessors pass straight to the inner HttpWebRequest, while both Begin calls hand that
 * inner request to the authenticator callback. The End calls and Abort then go back to the inner
 * request.
 */
using System;
using System.IO;
using System.Net;

namespace NationalInstruments.Security.Authentication.Client
{
    /// <summary>
    /// An HTTP request whose begin calls go through the authenticator, which adds the session
    /// cookie. The inner request keeps its own cookies, so the cookies of a response can be read.
    /// </summary>
    internal class NIAuthHttpWebRequest : WebRequest
    {
        private readonly HttpWebRequest _request;
        private readonly INIAuthenticatorRequestCallback _authenticator;

        public NIAuthHttpWebRequest(Uri uri, INIAuthenticatorRequestCallback authenticator)
        {
            // WebRequest.Create returns an HttpWebRequest only for http and https URIs; any other
            // scheme makes this cast throw.
            _request = (HttpWebRequest)WebRequest.Create(uri);
            // Without a container, HttpWebRequest does not keep the cookies a response sets.
            _request.CookieContainer = new CookieContainer();
            _authenticator = authenticator;
        }

        public override string Method
        {
            get { return _request.Method; }
            set { _request.Method = value; }
        }

        public override string ContentType
        {
            get { return _request.ContentType; }
            set { _request.ContentType = value; }
        }

        public override WebHeaderCollection Headers
        {
            get { return _request.Headers; }
            set { _request.Headers = value; }
        }

        /// <summary>
        /// WebRequest has no CookieContainer, so callers reach this only through the concrete type.
        /// </summary>
        public CookieContainer CookieContainer
        {
            get { return _request.CookieContainer; }
            set { _request.CookieContainer = value; }
        }

        public override Uri RequestUri
        {
            get { return _request.RequestUri; }
        }

        public override IAsyncResult BeginGetRequestStream(AsyncCallback callback, object state)
        {
            // The authenticator gets the inner request, not this wrapper, so the IAsyncResult it
            // returns must be one that _request can end.
            return _authenticator.BeginGetRequestStream(_request, callback, state);
        }

        public override Stream EndGetRequestStream(IAsyncResult asyncResult)
        {
            // Ends on the inner request, matching the request the authenticator began.
            return _request.EndGetRequestStream(asyncResult);
        }

        public override IAsyncResult BeginGetResponse(AsyncCallback callback, object state)
        {
            return _authenticator.BeginGetResponse(_request, callback, state);
        }

        public override WebResponse EndGetResponse(IAsyncResult asyncResult)
        {
            return _request.EndGetResponse(asyncResult);
        }

        public override void Abort()
        {
            _request.Abort();
        }
    }
}
