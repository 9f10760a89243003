/*
 * Begins a WebRequest's asynchronous request-stream and response calls through one interface. Each
 * call takes the request, an AsyncCallback and caller state, and returns the IAsyncResult.
 */
using System;
using System.Net;

namespace NationalInstruments.Security.Authentication.Client
{
    internal interface INIAuthenticatorRequestCallback
    {
        IAsyncResult BeginGetRequestStream(WebRequest request, AsyncCallback callback, object state);
        IAsyncResult BeginGetResponse(WebRequest request, AsyncCallback callback, object state);
    }
}
