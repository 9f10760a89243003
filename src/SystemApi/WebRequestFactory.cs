using System;
using System.IO;
using System.Net;
using System.Threading;

namespace NationalInstruments.SystemApi
{
    /// <summary>Concrete implementation of IRequestFactory.</summary>
    public class WebRequestFactory : IRequestFactory2
    {
        mxSysFramework _framework;

        /// <summary>Initializes a new instance of the <see cref="WebRequestFactory" /> class with the specified framework.</summary>
        /// <param name="framework">The <see cref="mxSysFramework" /> instance created by the client.</param>
        public WebRequestFactory(mxSysFramework framework)
        {
            _framework = framework;
        }

        /// <summary>Gets a reference to the framework created by the client.</summary>
        /// <value>A framework reference.</value>
        mxSysFramework Framework
        {
            get { return _framework; }
        }

        /// <summary>Creates a new unauthenticated SOAP request.</summary>
        /// <param name="host">Name of the server to connect to.</param>
        /// <returns>A request.</returns>
        public IRequest CreateOpenRequest(string host)
        {
            System.Uri uri = BuildUri(host, "server");
            // Every request kind is created through the authenticator rather than
            // WebRequest.Create, so any credentials or settings it applies are kept on all of
            // them.
            WebRequest webRequest = Framework.Authenticator.CreateWebRequest(uri);
            return new SysWebRequest(webRequest);
        }

        /// <summary>Creates a new authenticated SOAP request.</summary>
        /// <param name="host">Name of the server to connect to.</param>
        /// <returns>A request.</returns>
        public IRequest CreateAuthenticatedRequest(string host)
        {
            System.Uri uri = BuildUri(host, "server_authenticated");
            WebRequest webRequest = Framework.Authenticator.CreateWebRequest(uri);
            return new SysWebRequest(webRequest);
        }

        /// <summary>Creates a new firmware SOAP request.</summary>
        /// <param name="host">Name of the server to connect to.</param>
        /// <returns>A request.</returns>
        public IRequest CreateFirmwareRequest(string host)
        {
            System.Uri uri = BuildUri(host, "server_firmware");
            WebRequest webRequest = Framework.Authenticator.CreateWebRequest(uri);
            return new SysWebRequest(webRequest);
        }

        /// <summary>Creates a new encrypted SOAP request.</summary>
        /// <param name="host">Name of the server to connect to.</param>
        /// <returns>A request.</returns>
        public IRequest CreateEncryptedRequest(string host)
        {
            // Encrypted requests go to the same "server_authenticated" method as signed-in
            // requests; only the request wrapper differs, which encrypts the post data.
            System.Uri uri = BuildUri(host, "server_authenticated");
            WebRequest webRequest = Framework.Authenticator.CreateWebRequest(uri);
            // The authenticator is passed on because it holds the encryption key and is asked to
            // open one when none is set yet.
            return new EncryptedWebRequest(webRequest, Framework.Authenticator);
        }

        /// <summary>Builds a URI to the specified web method on the specified host.</summary>
        /// <param name="host">Name of the server to connect to.</param>
        /// <param name="webMethod">Name of the web method to connect with.</param>
        /// <returns>A URI that can be used to reach the specified web method on the specified host.</returns>
        Uri BuildUri(string host, string webMethod)
        {
            string uriString;

            IAuthenticator2 authenticator2 = Framework.Authenticator as IAuthenticator2;
            if ((authenticator2 != null) && (authenticator2.RequiredBaseUri != null))
            {
                uriString = string.Format("{0}nisysapi/{1}", authenticator2.RequiredBaseUri, webMethod);
            }
            else
            {
                // Without a required base URI the scheme is always plain HTTP, whichever request
                // kind is being built; only the port comes from the framework.
                string scheme = Uri.UriSchemeHttp;
                int port = Framework.ServerPort;
                uriString = string.Format("{0}://{1}:{2}/nisysapi/{3}", scheme, host, port, webMethod);
            }

            return new Uri(uriString);
        }

        /// <summary>Represents a request using a system network request.</summary>
        class SysWebRequest : IUploadRequest
        {
            /// <summary>The underlying web request.</summary>
            WebRequest _webRequest;
            string _uploadFilename;
            Stream _uploadContents;
            MemoryStream _formDataStream;
            Stream _originalRequestStream;
            string _boundary;

            /// <summary>Initializes a new instance of the <see cref="SysWebRequest" />
            /// class with the specified web request.</summary>
            /// <param name="webRequest">The web request with which to initialize this instance.</param>
            public SysWebRequest(WebRequest webRequest)
            {
                _webRequest = webRequest;

                // The service is always called with POST; form-urlencoded stays the content type
                // unless SetUploadContents replaces it with multipart.
                _webRequest.Method = "POST";
                _webRequest.ContentType = "application/x-www-form-urlencoded; charset=UTF-8";

                // The header is added only when the runtime reports macOS; on every other platform
                // the request is left unchanged.
                if (Environment.OSVersion.Platform == PlatformID.MacOSX)
                {
                    _webRequest.Headers["X-Appweb-Chunk-Transfer"] = "off";
                }
            }

            /// <summary>Sets the parameters for uploading a file as part of this request.</summary>
            /// <param name="filename">The name to use for the file on the server.</param>
            /// <param name="contents">The contents of the file to upload.</param>
            public void SetUploadContents(string filename, Stream contents)
            {
                _uploadFilename = filename;
                _uploadContents = contents;

                // A fresh GUID per upload serves as the multipart boundary, which makes it
                // unlikely to appear inside the form data or the file bytes.
                _boundary = Guid.NewGuid().ToString();
                // ContentType has to be set here, before the request stream is requested, because
                // a WebRequest cannot change its headers once the request has started.
                _webRequest.ContentType = string.Format("multipart/form-data; boundary={0}", _boundary);
            }

            /// <summary>Begins an asynchronous request to the server to get the stream to which to 
            /// upload the post data.</summary>
            /// <param name="callback">The delegate that is called when an outbound connection is
            /// made.</param>
            /// <param name="state">A user-defined object that contains information about the 
            /// connection.</param>
            /// <returns>A task that represents the asynchronous request.  It also gives access to the 
            /// stream to which to upload the post data.</returns>
            public virtual IAsyncResult BeginGetRequestStream(
                AsyncCallback callback,
                object state)
            {
                return _webRequest.BeginGetRequestStream(callback, state);
            }

            /// <summary>Transforms post data as necessary before sending.</summary>
            /// <param name="postData">The post data to transform.</param>
            /// <returns>The transformed post data.</returns>
            public virtual string TransformPostData(string postData)
            {
                return postData;
            }

            /// <summary>Ends an asynchronous request to the server to get the stream to which to 
            /// upload the post data.</summary>
            /// <param name="asyncResult">A task that represents the asynchronous request.</param>
            /// <returns>The stream to which to upload the post data.</returns>
            public virtual Stream EndGetRequestStream(IAsyncResult asyncResult)
            {
                Stream requestStream = _webRequest.EndGetRequestStream(asyncResult);

                // With an upload pending, callers write the form data into a memory buffer rather
                // than onto the wire, because the multipart headers must be written before that
                // data and the file after it.
                if (_uploadContents != null)
                {
                    _formDataStream = new MemoryStream();
                    // The real request stream is kept so WriteMultiPartPostData can write the
                    // framed body to it later.
                    _originalRequestStream = requestStream;
                    // The wrapper makes a caller's Close or Dispose only detach it, so the buffer
                    // survives until BeginGetResponse copies it out.
                    return new RequestStreamWrapper(_formDataStream);
                }
                else
                {
                    return requestStream;
                }
            }

            /// <summary>Begins an asynchronous request to the server to get a response to the 
            /// request.</summary>
            /// <param name="callback">The delegate that is called when a response is received.</param>
            /// <param name="state">A user-defined object that contains information about the 
            /// response.</param>
            /// <returns>A task that represents the asynchronous request.</returns>
            public virtual IAsyncResult BeginGetResponse(
                AsyncCallback callback,
                object state)
            {
                // The multipart body is written only now, because the caller has finished writing
                // form data once it asks for the response; the stream must be complete before
                // BeginGetResponse.
                if (_formDataStream != null)
                {
                    WriteMultiPartPostData();
                }

                return _webRequest.BeginGetResponse(callback, state);
            }

            void WriteMultiPartPostData()
            {
                string separator = string.Format("--{0}", _boundary);
                string terminator = string.Format("--{0}--", _boundary);

                // Disposing the original request stream here closes the request body before the
                // response is requested.
                using (_originalRequestStream)
                {
                    WriteUtf8Line(separator);
                    WriteUtf8Line("Content-Disposition: form-data; name=\"form_data\"");
                    WriteUtf8Line("Content-Type: application/x-www-form-urlencoded; charset=UTF-8");
                    WriteUtf8Line("");
                    // MemoryStream.WriteTo copies the whole buffer whatever its current position,
                    // so the position left by the caller's writes does not matter.
                    _formDataStream.WriteTo(_originalRequestStream);
                    WriteUtf8Line("");

                    WriteUtf8Line(separator);
                    // The file name goes into the header unescaped, so a name holding a double
                    // quote would end the quoted value early.
                    WriteUtf8Line("Content-Disposition: form-data; name=\"attached_contents\"; filename=\"{0}\"", _uploadFilename);
                    WriteUtf8Line("Content-Type: application/octet-stream");
                    WriteUtf8Line("Content-Transfer-Encoding: binary");
                    WriteUtf8Line("");
                    // CopyTo reads from the upload stream's current position, so the caller must
                    // leave it at the start of the data to send.
                    _uploadContents.CopyTo(_originalRequestStream);
                    WriteUtf8Line("");

                    // The closing "--boundary--" line ends the multipart body; with no terminator
                    // the server cannot tell where the last part stops.
                    WriteUtf8Line(terminator);
                }
            }

            /// <summary>
            /// The format string and its arguments go through string.Format, so literal braces in
            /// the text have to be doubled.
            /// </summary>
            void WriteUtf8Line(string format = "", params object[] args)
            {
                // Every line ends in CRLF as multipart framing requires; an empty format writes
                // only the blank line that separates headers from content.
                string data = string.Format(format + "\r\n", args);

                byte[] payload = System.Text.Encoding.UTF8.GetBytes(data);
                _originalRequestStream.Write(payload, 0, payload.Length);
            }

            /// <summary>Ends an asynchronous request to the server to get a response to the 
            /// request.</summary>
            /// <param name="asyncResult">A task that represents the asynchronous request.</param>
            /// <returns>A string containing the response.</returns>
            public virtual string EndGetResponse(IAsyncResult asyncResult)
            {
                WebResponse webResponse = _webRequest.EndGetResponse(asyncResult);

                string responseText = null;
                using (Stream responseStream = webResponse.GetResponseStream())
                {
                    // Only a content type naming utf-8, in any case, is read as UTF-8; every other
                    // response, or one with no charset, is decoded as UTF-16 little-endian.
                    bool isUtf8 = webResponse.ContentType.IndexOf("utf-8", StringComparison.InvariantCultureIgnoreCase) != -1;
                    using (var reader = new StreamReader(responseStream, isUtf8 ? System.Text.Encoding.UTF8 : System.Text.Encoding.Unicode))
                    {
                        responseText = reader.ReadToEnd();
                    }
                }

                return responseText;
            }

            /// <summary>Aborts an asynchronous request.</summary>
            public virtual void Abort()
            {
                _webRequest.Abort();
            }
        }

        /// <summary>Represents an encrypted web request.</summary>
        class EncryptedWebRequest : SysWebRequest
        {
            /// <summary>
            /// Represents the current state of the request stream.
            /// </summary>
            class RequestStreamState
            {
                public AsyncCallback Callback
                {
                    get;
                    set;
                }

                public object State
                {
                    get;
                    set;
                }
            }

            /// <summary>Represents the result of beginning a request for the request stream.</summary>
            class RequestStreamAsyncResult : IAsyncResult
            {
                /// <summary>
                /// Represents the state passed to BeginGetRequestStream.
                /// </summary>
                RequestStreamState _state;

                /// <summary>
                /// Represents the exception, if any, that occurred while getting the request stream.
                /// </summary>
                Exception _exception;

                /// <summary>
                /// Represents the request stream if one has been returned.
                /// </summary>
                Stream _requestStream;

                /// <summary>
                /// Initializes a new instance of the <see cref="RequestStreamAsyncResult"/> class.
                /// </summary>
                public RequestStreamAsyncResult(RequestStreamState state)
                {
                    _state = state;
                }

                /// <summary>
                /// Gets the object passed as the state when the request for the request stream
                /// was started.
                /// </summary>
                public object AsyncState
                {
                    get
                    {
                        return _state.State;
                    }
                }

                /// <summary>
                /// Gets the state passed as the state when the request for the request stream
                /// was started.
                /// </summary>
                public RequestStreamState State
                {
                    get
                    {
                        return _state;
                    }
                }

                /// <summary>
                /// Gets a null object because this type does not support callers waiting for
                /// the request to complete using the wait handle.
                /// </summary>
                public WaitHandle AsyncWaitHandle
                {
                    get
                    {
                        return null;
                    }
                }

                /// <summary>
                /// Gets a bool indicating whether this result was completed synchronously.
                /// </summary>
                public bool CompletedSynchronously
                {
                    get
                    {
                        return false;
                    }
                }

                /// <summary>
                /// Gets a bool indicating whether the request for the request stream is done.
                /// </summary>
                public bool IsCompleted
                {
                    get
                    {
                        // The result counts as complete once it holds either a stream or an error,
                        // so a failure also ends the wait.
                        return _exception != null || _requestStream != null;
                    }
                }

                /// <summary>
                /// Gets the request stream if one has been returned, or throws an exception
                /// otherwise.
                /// </summary>
                public Stream RequestStream
                {
                    get
                    {
                        // The stored error is rethrown on read, so the caller sees the failure
                        // from EndGetRequestStream and not inside the callback thread.
                        if (_exception != null)
                        {
                            throw _exception;
                        }

                        if (_requestStream == null)
                        {
                            throw new InvalidOperationException("Request stream not yet available");
                        }

                        return _requestStream;
                    }

                    set
                    {
                        _requestStream = value;
                    }
                }

                /// <summary>
                /// Gets the exception, if any, that occurred while getting the request stream.
                /// </summary>
                public Exception Exception
                {
                    get { return _exception; }
                    set { _exception = value; }
                }
            }

            IAuthenticator _authenticator;

            /// <summary>Initializes a new instance of the 
            /// <see cref="EncryptedWebRequest" /> class with the specified web request.</summary>
            /// <param name="webRequest">The web request with which to initialize this instance.</param>
            public EncryptedWebRequest(WebRequest webRequest, IAuthenticator authenticator)
                : base(webRequest)
            {
                _authenticator = authenticator;
            }

            /// <summary>Gets a bool that indicates whether the encryption key is requested and 
            /// initialized.</summary>
            /// <value><see langword="true" /> if the encryption key is initialized; otherwise, 
            /// <see langword="false" />.</value>
            public bool IsEncryptKeyInitialized
            {
                // A key that is null or has length zero both count as unset, and either one starts
                // a key exchange before the stream is requested.
                get { return _authenticator.EncryptKey != null && _authenticator.EncryptKey.Length > 0; }
            }

            /// <summary>Begins an asynchronous request to the server to get the stream to which to 
            /// upload the post data.</summary>
            /// <param name="callback">The delegate that is called when an outbound connection is
            /// made.</param>
            /// <param name="state">A user-defined object that contains information about the 
            /// connection.</param>
            /// <returns>A task that represents the asynchronous request.  It also gives access to the 
            /// stream to which to upload the post data.</returns>
            public override IAsyncResult BeginGetRequestStream(
                AsyncCallback callback,
                object state)
            {
                // Without a key the request stream is not asked for yet; the key is opened first,
                // and the stream request follows from its callback.
                if (!IsEncryptKeyInitialized)
                {
                    RequestStreamState requestStreamState = new RequestStreamState
                    {
                        Callback = callback,
                        State = state,
                    };

                    RequestStreamAsyncResult requestStreamResult = new RequestStreamAsyncResult(requestStreamState);

                    _authenticator.BeginOpenEncryptKey(OpenEncryptKeyCallback, requestStreamResult);

                    // The caller gets this custom result, and EndGetRequestStream below recognises
                    // it by its type.
                    return requestStreamResult;
                }
                else
                {
                    return base.BeginGetRequestStream(callback, state);
                }
            }

            /// <summary>
            /// Called as a result of the OpenEncryptKey request completing.
            /// </summary>
            /// <remarks>
            /// It's on this thread that we finish setting up our request because the
            /// request can't be modified after the GRS request is initiated.
            /// </remarks>
            /// <param name="result">The result of the OpenEncryptKey request.</param>
            void OpenEncryptKeyCallback(IAsyncResult result)
            {
                RequestStreamAsyncResult requestStreamResult = result.AsyncState as RequestStreamAsyncResult;
                try
                {
                    _authenticator.EndOpenEncryptKey(result);
                }
                catch (System.Net.WebException exception)
                {
                    // A connect failure maps to "target does not exist"; every other web status
                    // becomes the generic unexpected error.
                    mxSysErrorCode errorCode = (exception.Status == WebExceptionStatus.ConnectFailure) ? mxSysErrorCode.E_SYSAPI_URI_TARGET_NOT_EXIST : mxSysErrorCode.E_SYSAPI_UNEXPECTED;
                    requestStreamResult.Exception = new SysApiException(errorCode);
                }
                catch (Exception)
                {
                    // The key request got an answer that opened no key, such as a refusal.
                    requestStreamResult.Exception = new SysApiException(mxSysErrorCode.E_SYSAPI_UNEXPECTED);
                }

                // The stream is requested even when the key exchange failed, so the caller's
                // callback still fires; the error set above stays in place unless the stream
                // request fails as well.
                base.BeginGetRequestStream(RequestStreamCallback, requestStreamResult);
            }

            void RequestStreamCallback(IAsyncResult result)
            {
                RequestStreamAsyncResult requestStreamResult = result.AsyncState as RequestStreamAsyncResult;

                try
                {
                    // Goes through the base class, which still sets up the multipart buffer when
                    // an upload is pending.
                    requestStreamResult.RequestStream = base.EndGetRequestStream(result);
                }
                catch (Exception exception)
                {
                    requestStreamResult.Exception = exception;
                }

                // Runs the caller's callback with the custom result, not the inner one, so its
                // AsyncState is the state the caller passed in.
                requestStreamResult.State.Callback(requestStreamResult);
            }

            /// <summary>Ends an asynchronous request to the server to get the stream to which to 
            /// upload the post data.</summary>
            /// <param name="asyncResult">A task that represents the asynchronous request.</param>
            /// <returns>The stream to which to upload the post data.</returns>
            public override Stream EndGetRequestStream(IAsyncResult asyncResult)
            {
                RequestStreamAsyncResult requestStreamResult = asyncResult as RequestStreamAsyncResult;
                // Results from the direct path, where a key already existed, are passed to the
                // base class.
                if (requestStreamResult != null)
                {
                    return requestStreamResult.RequestStream;
                }
                else
                {
                    return base.EndGetRequestStream(asyncResult);
                }
            }

            public override string TransformPostData(string postData)
            {
                // The post data is encrypted as UTF-8 bytes with the current key; the key must
                // already be open, which BeginGetRequestStream makes sure of.
                byte[] encryptedData = _authenticator.Encrypt(_authenticator.EncryptKey, System.Text.Encoding.UTF8.GetBytes(postData));
                string encryptedDataString = System.Convert.ToBase64String(encryptedData);

                // Replace '+' with '-' and '/' with '_' so that ASP.NET receives intact the
                // XML message.
                encryptedDataString = encryptedDataString.Replace("+", "-").Replace("/", "_");
                // The encrypted payload is sent as a single form field, Base64 with the URL-safe
                // alphabet.
                return "encrypted_data=" + encryptedDataString;
            }
        }

        /// <summary>
        /// Provides a basic stream that wraps another stream such that the other stream cannot be
        /// closed by callers.
        /// </summary>
        private class RequestStreamWrapper : Stream
        {
            /// <summary>
            /// Set to null by Close; from then on every member other than the Can* properties
            /// throws ObjectDisposedException.
            /// </summary>
            private Stream _stream;

            /// <summary>
            /// Initializes a new RequestStreamWrapper instance that wraps stream.
            /// </summary>
            public RequestStreamWrapper(Stream stream)
            {
                _stream = stream;
            }

            /// <summary>
            /// Dereferences the wrapped stream such that callers can't close it.
            /// </summary>
            public override void Close()
            {
                // Close never closes or disposes the wrapped stream; it only drops the reference,
                // so the owner keeps control of its lifetime.
                _stream = null;
            }

            /// <summary>
            /// Returns whether or not the stream supports reading.
            /// </summary>
            public override bool CanRead
            {
                // After Close the Can* properties return false rather than throwing, as closed
                // streams usually do.
                get { return (_stream != null) ? _stream.CanRead : false; }
            }

            /// <summary>
            /// Returns whether or not the stream supports seeking.
            /// </summary>
            public override bool CanSeek
            {
                get { return (_stream != null) ? _stream.CanSeek : false; }
            }

            /// <summary>
            /// Returns whether or not the stream supports writing.
            /// </summary>
            public override bool CanWrite
            {
                get { return (_stream != null) ? _stream.CanWrite : false; }
            }

            /// <summary>
            /// Flushes the stream to the backing store.
            /// </summary>
            public override void Flush()
            {
                ConfirmNotDisposed();
                _stream.Flush();
            }

            /// <summary>
            /// Returns the length of the stream.
            /// </summary>
            public override long Length
            {
                get { ConfirmNotDisposed(); return _stream.Length; }
            }

            /// <summary>
            /// Gets or sets the position within the stream.
            /// </summary>
            public override long Position
            {
                get { ConfirmNotDisposed(); return _stream.Position; }
                set { ConfirmNotDisposed(); _stream.Position = value; }
            }

            /// <summary>
            /// Reads data from the stream into the provided buffer.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count)
            {
                ConfirmNotDisposed();
                return _stream.Read(buffer, offset, count);
            }

            /// <summary>
            /// Seeks to a given position in the stream.
            /// </summary>
            public override long Seek(long offset, SeekOrigin origin)
            {
                ConfirmNotDisposed();
                return _stream.Seek(offset, origin);
            }

            /// <summary>
            /// Sets the length of the stream.
            /// </summary>
            public override void SetLength(long value)
            {
                ConfirmNotDisposed();
                _stream.SetLength(value);
            }

            /// <summary>
            /// Writes the data in the buffer to the stream.
            /// </summary>
            public override void Write(byte[] buffer, int offset, int count)
            {
                ConfirmNotDisposed();
                _stream.Write(buffer, offset, count);
            }

            /// <summary>
            /// Confirms that the stream has not been disposed (i.e. closed).
            /// </summary>
            private void ConfirmNotDisposed()
            {
                if (_stream == null)
                {
                    throw new ObjectDisposedException("Stream");
                }
            }
        }
    }
}
