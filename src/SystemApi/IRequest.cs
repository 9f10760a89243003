using System;
using System.IO;

namespace NationalInstruments.SystemApi
{
    /// <summary>
    /// Simple interface for a request that can be modified (for authenticaton headers), and made asynchronously.
    /// </summary>
    public interface IRequest
    {
        // Same as WebRequest.BeginGetRequestStream.
        IAsyncResult BeginGetRequestStream(AsyncCallback callback, object state);
        // Same as WebRequest.EndGetRequestStream.
        Stream EndGetRequestStream(IAsyncResult asyncResult);

        // Transforms the post data to be sent if the request is encrypted.
        string TransformPostData(string postData);

        // Same as WebRequest.BeginGetResponse.
        IAsyncResult BeginGetResponse(AsyncCallback callback, object state);
        // Same as WebRequest.EndGetResponse, but expects a string response rather than a stream.
        string EndGetResponse(IAsyncResult asyncResult);

        // Same as WebRequest.Abort.
        void Abort();
    }
}
