/*
 * Builds a URL-encoded form body for a System API web service call, sends it through an IRequest,
 * and turns the XML reply into an error code plus an ordered array of expected result elements. A
 * factory method picks the request kind (open, authenticated or encrypted, firmware) and the
 * timeout. The constructor seeds the body with the function, schema version, plugins and items,
 * and callers append more fields with the AddPostInput overloads before calling SendRequest.
 * Sending runs as a chain of asynchronous callbacks: the request stream is written, the response
 * is awaited under an optional watchdog thread that can abort it, and ResponseCallback validates
 * the reply and hands the outcome to the caller's ParseResponseCallback with its opaque state.
 */
namespace NationalInstruments.SystemApi {
    using System.Collections.Generic;
    using System.Xml.Linq;
    using System.Security.Cryptography.X509Certificates;

    using NationalInstruments.Security.Authentication.Client;

    internal class HttpPost
    {
        /// <summary>
        /// Receives either null elements with a failure code, or the result elements placed to
        /// match the expected names with the code read from the reply's hr attribute; state is the
        /// object the caller passed to SendRequest.
        /// </summary>
        public delegate void ParseResponseCallback(XElement[] resultElements, mxSysErrorCode result, object state);

        /// <summary>
        /// Carries the caller's callback, state and request across the asynchronous hops; it is
        /// passed as AsyncState to each Begin call and cast back in the callbacks.
        /// </summary>
        protected class State
        {
            public ParseResponseCallback ParseResponse { get; set; }
            public object SysState { get; set; }
            public IRequest Request { get; set; }
            /// <summary>
            /// Created only when the timeout is not -1; ResponseCallback sets it so the watchdog
            /// thread knows the reply arrived and skips the abort.
            /// </summary>
            public System.Threading.ManualResetEvent CompleteEvent { get; set; }
        }

        /// <summary>
        /// Accumulated form body of name=value pairs, each followed by '&amp;'; it starts null, and
        /// C# concatenation treats null as empty, so the first append needs no special case.
        /// </summary>
        private string _postData;
        /// <summary>
        /// Names of the child elements the reply must contain, in order; the constructor appends
        /// DebugInformation as the final slot.
        /// </summary>
        private string[] _expectedResultElements;
        /// <summary>
        /// A value of -1 disables the watchdog thread in RequestStreamCallback.
        /// </summary>
        private int _millisecondTimeout;
        private IRequest _request;

        private HttpPost(
            IRequest request,
            string function,
            SysUri uri,
            int millisecondTimeout,
            params string[] expectedResultElements)
        {
            this._request = request;
            this._millisecondTimeout = millisecondTimeout;

            // One extra slot is reserved so DebugInformation can follow the caller's names; for
            // example ("Status","Data") becomes ("Status","Data","DebugInformation").
            this._expectedResultElements = new string[expectedResultElements.Length + 1];

            expectedResultElements.CopyTo(this._expectedResultElements, 0);

            // Always request debug information if we can find it
            this._expectedResultElements[expectedResultElements.Length] = "DebugInformation";

            AddPostInput("Function", function);
            AddPostInput("Version", mxSysFramework.SchemaVersion);
            AddPostInput("Plugins", uri.Plugins);

            // Items is optional and left out of the body when null; the other seeded fields are
            // always sent.
            if (uri.Items != null)
            {
                AddPostInput("Items", uri.Items);
            }

            AddPostInput("response_encoding", "UTF-8");
        }

        /// <summary>
        /// Builds a post over an unauthenticated request using the framework's default timeout.
        /// </summary>
        public static HttpPost CreateOpenPost(
            mxSysFramework framework,
            SysUri uri,
            string function,
            params string[] expectedResultElements)
        {
            return new HttpPost(
                framework.RequestFactory.CreateOpenRequest(uri.Host),
                function,
                uri,
                framework.DefaultTimeout,
                expectedResultElements);
        }

        public static HttpPost CreateAuthenticatedPost(
            mxSysFramework framework,
            SysUri uri,
            string function,
            bool shouldEncrypt,
            int millisecondTimeout,
            params string[] expectedResultElements)
        {
            // shouldEncrypt selects between the factory's encrypted and plain authenticated
            // request; both then go through the same constructor.
            var request = shouldEncrypt ?
                framework.RequestFactory.CreateEncryptedRequest(uri.Host) :
                framework.RequestFactory.CreateAuthenticatedRequest(uri.Host);

            return new HttpPost(
                request,
                function,
                uri,
                millisecondTimeout,
                expectedResultElements);
        }

        public static HttpPost CreateAuthenticatedPost(
            mxSysFramework framework,
            SysUri uri,
            string function,
            bool shouldEncrypt,
            params string[] expectedResultElements)
        {
            return CreateAuthenticatedPost(
                framework,
                uri,
                function,
                shouldEncrypt,
                framework.DefaultTimeout,
                expectedResultElements);
        }

        public static HttpPost CreateFirmwarePost(
            mxSysFramework framework,
            SysUri uri,
            string function,
            params string[] expectedResultElements)
        {
            return CreateFirmwarePost(framework, uri, function, framework.DefaultTimeout, expectedResultElements);
        }

        public static HttpPost CreateFirmwarePost(
            mxSysFramework framework,
            SysUri uri,
            string function,
            int millisecondTimeout,
            params string[] expectedResultElements)
        {
            // Only factories implementing IRequestFactory2 can create firmware requests, so any
            // other factory causes NotSupportedException before a request is built.
            var factory = framework.RequestFactory as IRequestFactory2;

            if (factory == null)
            {
                throw new System.NotSupportedException("The target System API web service does not support firmware upgrades.");
            }

            return new HttpPost(factory.CreateFirmwareRequest(uri.Host), function, uri, millisecondTimeout, expectedResultElements);
        }

        public void AddPostInput(string name, string value)
        {
            // Values are URL-encoded so characters such as '&' and '=' inside them cannot split
            // the body into extra fields.
            string encodedValue = System.Web.HttpUtility.UrlEncode(value);
            this._postData += name + "=" + encodedValue + "&";
        }

        public void AddPostInput(string name, int value)
        {
            // Integers go out as uppercase hexadecimal without a prefix: 255 becomes "FF", and -1
            // becomes "FFFFFFFF" because negative values are formatted in two's complement.
            this._postData += name + "=" + value.ToString("X") + "&";
        }

        public void AddPostInput(string name, bool value)
        {
            this._postData += name + "=" + (value ? "1" : "0") + "&";
        }

        public void AddPostInput(IEnumerable<AttributeTagID> tags)
        {
            // Tags are numbered from zero in decimal field names while the count goes through the
            // int overload, so twelve tags produce Tag_0 through Tag_11 and NbrTags=C.
            int index = 0;
            foreach (var tag in tags)
            {
                AddPostInput("Tag_" + index, (int)tag);
                index++;
            }

            AddPostInput("NbrTags", index);
        }

        public void AddPostInput(string name, string[] array)
        {
            // A null or empty array adds nothing, not even the name; each element is encoded
            // before joining, so a comma inside an element cannot be confused with the separator.
            if (array != null && array.Length > 0)
            {
                this._postData += name + "=";
                foreach (string element in array)
                {
                    string encodedValue = System.Web.HttpUtility.UrlEncode(element);
                    this._postData += encodedValue + ",";
                }
                // Removes the separator after the last element; for example ["a","b"] under name
                // yields "name=a,b&".
                this._postData = this._postData.TrimEnd(',');
                this._postData += "&";
            }
        }

        public void AddPostInput(SysPropertyBag filter)
        {
            if (filter != null)
            {
                // Filter fields carry a "0_" group prefix, so the first property becomes Tag_0_0,
                // Type_0_0 and Value_0_0, and the count is sent as NbrTags_0 in hexadecimal. A
                // null filter adds nothing.
                string postIndex = "0_";
                int idx = 0;
                foreach (AttributeTagID tag in filter.PropertyTags)
                {
                    AddPostInput("Tag_" + postIndex + idx, (int)tag);
                    AddPostInput("Type_" + postIndex + idx, (int)filter.GetPropertyType(tag));
                    AddPostInput("Value_" + postIndex + idx, filter.InternalGetSysProperty(tag).ToString());
                    idx++;
                }

                AddPostInput("NbrTags_0", idx);
            }
        }

        public void SetUploadConents(string name, System.IO.Stream contents)
        {
            // Only requests that implement IUploadRequest accept file contents; any other request
            // causes NotSupportedException.
            var request = _request as IUploadRequest;

            if (request == null)
            {
                throw new System.NotSupportedException("The target System API web service does not support uploads.");
            }

            request.SetUploadContents(name, contents);
        }

        public void SendRequest(ParseResponseCallback parseResponse, object sysState)
        {
            // Nothing goes over the network yet; the body is written later in
            // RequestStreamCallback.
            State state = new State { Request = this._request, ParseResponse = parseResponse, SysState = sysState };

            // This doesn't actually do any web requests, it just configures the request according to the headers/credentials that have been applied earlier,
            // so it should be a quick operation.
            System.IAsyncResult result = state.Request.BeginGetRequestStream(RequestStreamCallback, state);

            // Since .Net websockets use HTML PUT instead of HTML POST this will return null.
            if (result == null)
            {
                // In this case the callback runs synchronously on the caller's thread, before
                // SendRequest returns.
                state.ParseResponse(null, mxSysErrorCode.E_SYSAPI_URI_ILLEGAL_SYNTAX, sysState);
            }
        }

        private void RequestStreamCallback(System.IAsyncResult asyncResult)
        {
            State state = asyncResult.AsyncState as State;

            try
            {
                // The using block closes the stream, completing the body, before the response is
                // requested below.
                using (System.IO.Stream stream = state.Request.EndGetRequestStream(asyncResult))
                {
                    // The request gets a chance to rewrite the form body before it is sent as
                    // UTF-8 bytes.
                    string transformedPostData = state.Request.TransformPostData(this._postData);
                    byte[] data = System.Text.Encoding.UTF8.GetBytes(transformedPostData);
                    stream.Write(data, 0, data.Length);
                }
            }
            catch (System.Net.WebException)
            {
                // Shouldn't ever happen, stream is only at issue for POST data, and we always POST.
                state.ParseResponse(null, mxSysErrorCode.E_SYSAPI_TIMEOUT, state.SysState);
                // Each failure here reports through the callback and returns, so no response is
                // requested for a body that was not written.
                return;
            }
            catch (SysApiException e)
            {
                // A SysApiException keeps its own error code rather than a generic one.
                state.ParseResponse(null, e.ErrorCode, state.SysState);
                return;
            }
            catch (System.Exception)
            {
                // The body could not be made or written, so no request is sent.
                state.ParseResponse(null, mxSysErrorCode.E_SYSAPI_UNEXPECTED, state.SysState);
                return;
            }

            // ResponseCallback receives the same State and makes the final callback to the caller.
            state.Request.BeginGetResponse(ResponseCallback, state);

            // With a timeout in force, a dedicated thread waits on CompleteEvent and aborts the
            // request if the wait elapses first.
            if (this._millisecondTimeout != -1)
            {
                state.CompleteEvent = new System.Threading.ManualResetEvent(false);
                System.Threading.Thread timeoutThread = new System.Threading.Thread(
                    () =>
                    {
                        // Abort the request once the timeout elapses so the caller
                        // gets a result as soon as possible
                        // otherwise UI blocks
                        if (!state.CompleteEvent.WaitOne(this._millisecondTimeout, false))
                        {
                            // An abort that surfaces as a WebException with status RequestCanceled
                            // is mapped to E_SYSAPI_TIMEOUT by GetMxErrorCodeForWebException.
                            state.Request.Abort();
                        }
                    });
                timeoutThread.Start();
            }
        }

        private void ResponseCallback(System.IAsyncResult asyncResult)
        {
            mxSysErrorCode sysApiRetVal = mxSysErrorCode.S_OK;
            State state = (State)asyncResult.AsyncState;
            // Signalled first so a watchdog thread still waiting sees the reply and does not abort
            // a request that has already completed.
            if (state.CompleteEvent != null)
            {
                state.CompleteEvent.Set();
            }

            XElement[] resultElements = null;
            string results = null;

            try
            {
                // An incomplete result is turned into E_SYSAPI_UNEXPECTED through the
                // SysApiException catch below.
                if (asyncResult.IsCompleted == false)
                {
                SysApiException.throwSysException(mxSysErrorCode.E_SYSAPI_UNEXPECTED);
                }

                results = state.Request.EndGetResponse(asyncResult);

                XDocument document = XDocument.Parse(results);
                // If the document's first node is not an element, this cast throws and the general
                // catch reports E_SYSAPI_UNEXPECTED.
                XElement sysApiResults = (XElement)document.FirstNode;

                if (sysApiResults.Name != "NISysAPI_Results")
                {
                    sysApiRetVal = mxSysErrorCode.E_SYSAPI_UNEXPECTED;
                }
                else if (!ValidateResultElements(sysApiResults.Elements(), out resultElements))
                {
                    sysApiRetVal = mxSysErrorCode.E_SYSAPI_UNEXPECTED;
                }
                else
                {
                    // The hr attribute is hexadecimal; Convert.ToInt32 with base 16 reads values
                    // with the top bit set as negative, so "80004005" becomes -2147467259 before
                    // the cast. A missing hr attribute throws and is reported as
                    // E_SYSAPI_UNEXPECTED.
                    sysApiRetVal = (mxSysErrorCode)System.Convert.ToInt32(sysApiResults.Attribute("hr").Value, 16);
                }
            }
            catch (System.Xml.XmlException)
            {
                // Malformed XML is reported as a response syntax error rather than a generic
                // failure.
                sysApiRetVal = mxSysErrorCode.E_SYSAPI_RESPONSE_SYNTAX;
            }
            catch (SysApiException e)
            {
                sysApiRetVal = e.ErrorCode;
            }
            catch (System.Net.WebException we)
            {
                sysApiRetVal = GetMxErrorCodeForWebException(we);
            }
            catch (System.Exception)
            {
                sysApiRetVal = mxSysErrorCode.E_SYSAPI_UNEXPECTED;
            }

            // resultElements is non-null only when validation succeeded, even though the code
            // passed with it may still be a failure taken from hr.
            state.ParseResponse(resultElements, sysApiRetVal, state.SysState);
        }

        /// <summary>
        /// Matches reply children to expected names by position. A reply may stop early, leaving
        /// later slots null, but any extra, renamed or reordered child fails the check; with
        /// expected ("Data","DebugInformation"), a reply of just Data passes as [Data, null], while
        /// a reply of just DebugInformation fails at index 0.
        /// </summary>
        private bool ValidateResultElements(IEnumerable<XElement> elements, out XElement[] results)
        {
            int idx = 0;
            XElement[] resultsLocal = new XElement[this._expectedResultElements.Length];

            foreach (var element in elements)
            {
                if (idx < this._expectedResultElements.Length && element.Name == this._expectedResultElements[idx])
                {
                    resultsLocal[idx] = element;
                }
                else
                {
                    results = null;
                    return false;
                }

                idx++;
            }

            results = resultsLocal;
            return true;
        }

        private static System.Net.HttpStatusCode GetHttpStatusCodeFromWebResponse(System.Net.WebResponse response)
        {
            if (response is System.Net.HttpWebResponse)
            {
                return ((System.Net.HttpWebResponse)response).StatusCode;
            }

            // Types other than HttpWebResponse are accepted when they expose a public StatusCode
            // property of type HttpStatusCode, read through reflection.
            System.Reflection.PropertyInfo getStatus =
                response.GetType().GetProperty("StatusCode", typeof(System.Net.HttpStatusCode));

            if (getStatus != null)
            {
                return (System.Net.HttpStatusCode)getStatus.GetGetMethod().Invoke(response, null);
            }

            throw new System.InvalidCastException("WebResponse class is not HttpWebResponse and does not expose StatusCode property");
        }

        private static mxSysErrorCode GetMxErrorCodeForWebException(System.Net.WebException we)
        {
            mxSysErrorCode result;

            // A cancelled request is reported as a timeout without looking at any response.
            if (we.Status == System.Net.WebExceptionStatus.RequestCanceled)
            {
                result = mxSysErrorCode.E_SYSAPI_TIMEOUT;
            }
            else
            // At this point (assuming the we're talking to a RESTful web service),
            // there should be a web response entity that provides an http response code.
            if (we.Response == null)
            {
                result = mxSysErrorCode.E_SYSAPI_FAIL;
            }
            else
            {
                System.Net.HttpStatusCode statusCode;

                try
                {
                    statusCode = GetHttpStatusCodeFromWebResponse(we.Response);
                }
                catch (System.InvalidCastException)
                {
                    // An unreadable status is replaced by 417, which falls into the 400-and-above
                    // branch and becomes E_SYSAPI_FAIL.
                    statusCode = System.Net.HttpStatusCode.ExpectationFailed;
                }

                // 401 and 403 both mean unauthorized, 404 means the target does not exist, any
                // other code of 400 or above is a general failure, and lower codes such as 304 are
                // unexpected.
                if (statusCode == System.Net.HttpStatusCode.Forbidden ||
                    statusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                        result = mxSysErrorCode.E_SYSAPI_URI_UNAUTHORIZED;
                }
                else
                    if (statusCode == System.Net.HttpStatusCode.NotFound)
                    {
                        result = mxSysErrorCode.E_SYSAPI_URI_TARGET_NOT_EXIST;
                    }
                    else
                        if (statusCode >= System.Net.HttpStatusCode.BadRequest)
                        {
                            result = mxSysErrorCode.E_SYSAPI_FAIL;
                        }
                        else
                        {
                            result = mxSysErrorCode.E_SYSAPI_UNEXPECTED;
                        }
            }

            return result;
        }
    }
}
