/*
 * Talks to an authentication web service under the authenticator's host. It reads users, groups,
 * permissions and auth databases, and it writes single users or whole databases; each call reports
 * back by raising its matching event. Read operations flow through DoRequest, the static
 * RequestCallback and OnReadCompleted into a per-operation delegate, which hands off to
 * OpCompletedCallback to decrypt when needed, deserialize the XML and raise the event. Write
 * operations first fill the request stream with a form-encoded body and then wait for the response
 * themselves. On a non-https host with a logged-in authenticator, request fields are AES-encrypted
 * and responses carrying an x header are decrypted, all using a key and IV derived from the
 * authenticator's Key and Salt plus a per-message random x.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using System.Xml.Serialization;

namespace NationalInstruments.Security.Authentication.Client
{
    public class NIAuthSvcClient
    {
        /// <summary>
        /// Carries per-call data through the AsyncState of the Begin/End web calls. The static
        /// RequestCallback needs request to end the call and readCompletedCallback to get back to
        /// an instance method. The write paths fill only request and userState.
        /// </summary>
        private class RequestState
        {
            public object userState;
            public WebRequest request;
            public ReadCompletedEventHandler callback;
            public SendOrPostCallback readCompletedCallback;
        }

        /// <summary>
        /// Supplies Host, the request factory, LoggedIn, Username, Key and Salt; the public
        /// operations all read Host from it, so they need a non-null authenticator.
        /// </summary>
        private NIAuthenticator _niauth;

        /// <summary>
        /// Each event is raised from the thread that completes the web call, not the caller's
        /// thread; with no subscriber the result is dropped.
        /// </summary>
        public event EventHandler<GetUserCompletedEventArgs> GetUserCompleted;

        public event EventHandler<GetUser3CompletedEventArgs> GetUser3Completed;

        public event EventHandler<GetUsersCompletedEventArgs> GetUsersCompleted;

        public event EventHandler<GetGroupsCompletedEventArgs> GetGroupsCompleted;

        public event EventHandler<GetPermissionsCompletedEventArgs> GetPermissionsCompleted;

        public event EventHandler<GetAuthDBCompletedEventArgs> GetAuthDBCompleted;

        public event EventHandler<SetAuthDBCompletedEventArgs> SetAuthDBCompleted;

        public event EventHandler<SetUserCompletedEventArgs> SetUserCompleted;

        public event EventHandler<SetUser3CompletedEventArgs> SetUser3Completed;

        public event EventHandler<GetUserGroupsCompletedEventArgs> GetUserGroupsCompleted;

        public event EventHandler<GetAuthDB2CompletedEventArgs> GetAuthDB2Completed;

        public event EventHandler<SetAuthDB2CompletedEventArgs> SetAuthDB2Completed;

        /// <summary>
        /// Runs directly on the completing thread. The per-operation delegate runs first and must
        /// finish reading the response stream before it returns, because the response is closed
        /// right after.
        /// </summary>
        private void OnReadCompleted(object state)
        {
            // The state is the ReadCompletedEventArgs built by RequestCallback, whose UserState is
            // the RequestState that started the request.
            ReadCompletedEventArgs readCompletedEventArgs = state as ReadCompletedEventArgs;
            (readCompletedEventArgs.UserState as RequestState).callback(this, readCompletedEventArgs);
            // Response is null when the failure was not a WebException, so nothing is left to
            // close.
            if (readCompletedEventArgs.Response != null)
                readCompletedEventArgs.Response.Close();
        }

        /// <summary>
        /// Static, so everything it needs comes from AsyncState. It passes on exactly one
        /// ReadCompletedEventArgs per request, success or failure, which is how every read
        /// operation reaches its event.
        /// </summary>
        private static void RequestCallback(IAsyncResult result)
        {
            RequestState reqState = (result.AsyncState as RequestState);
            WebResponse response = null;
            Exception error = null;
            try
            {
                response = reqState.request.EndGetResponse(result);
            }
            catch (Exception e)
            {
                error = e;
                // a WebException carries the actual response for error status codes. Other exceptions
                // will have a null Response, and the status code will be considered a 0.
                if (e is WebException)
                {
                    response = (e as WebException).Response;
                }
            }
            // The RequestState itself goes in as the user state, so OnReadCompleted can find the
            // operation's callback again.
            reqState.readCompletedCallback(new ReadCompletedEventArgs(error, response, reqState));
        }

        public NIAuthSvcClient(NIAuthenticator niauth)
        {
            _niauth = niauth;
        }

        /// <summary>
        /// When an authenticator is present its factory builds the request, so requests get
        /// whatever setup it applies; otherwise a plain WebRequest is created.
        /// </summary>
        private WebRequest CreateWebRequest(Uri uri)
        {
            WebRequest req = (_niauth != null) ? _niauth.CreateWebRequest(uri) : System.Net.WebRequest.Create(uri);
            // add the chunk transfer header to try to force non-chunk transfers
            req.Headers["X-Appweb-Chunk-Transfer"] = "off";
            return req;
        }

        /// <summary>
        /// Starts a request with the default method and returns at once; the callback runs later on
        /// another thread.
        /// </summary>
        private void DoRequest(Uri uri, object userToken, ReadCompletedEventHandler callback)
        {
            WebRequest req = CreateWebRequest(uri);
            req.BeginGetResponse(RequestCallback, new RequestState()
            {
                userState = userToken,
                callback = callback,
                request = req,
                readCompletedCallback = new SendOrPostCallback(OnReadCompleted)
            });
        }

        /// <summary>
        /// Turns a completion error into a status. A WebException yields the status of the response
        /// it carries; no error, or any other exception type, yields OK.
        /// </summary>
        private HttpStatusCode handleError(Exception e)
        {
            if (e != null && e is WebException)
            {
                return WebRequestReflectionUtils.GetStatusCode((e as WebException).Response);
            }
            return HttpStatusCode.OK;
        }

        public void GetUserAsync(string username)
        {
            this.GetUserAsync(username, null);
        }

        public void GetUserAsync(string username, object userToken)
        {
            UriBuilder bldr = new UriBuilder(_niauth.Host);
            bldr.Path = "LVWSAuthSvc/GetUser";
            bldr.Query = "username=" + username;

            this.DoRequest(bldr.Uri, userToken, delegate(object sender, ReadCompletedEventArgs e)
            {
                OpCompletedCallback<User, GetUserCompletedEventArgs>(sender, e,
                    delegate(User data, HttpStatusCode code)
                    {
                        return new GetUserCompletedEventArgs(data, code, userToken);
                    }, this.GetUserCompleted);
            });
        }

        public void GetUser3Async(string username)
        {
            this.GetUser3Async(username, null);
        }

        /// <summary>
        /// Same flow as GetUserAsync, but it calls the GetUser3 path and deserializes a User3.
        /// </summary>
        public void GetUser3Async(string username, object userToken)
        {
            UriBuilder bldr = new UriBuilder(_niauth.Host);
            bldr.Path = "LVWSAuthSvc/GetUser3";
            bldr.Query = "username=" + username;

            this.DoRequest(bldr.Uri, userToken, delegate(object sender, ReadCompletedEventArgs e)
            {
                OpCompletedCallback<User3, GetUser3CompletedEventArgs>(sender, e,
                    delegate(User3 data, HttpStatusCode code)
                    {
                        return new GetUser3CompletedEventArgs(data, code, userToken);
                    }, this.GetUser3Completed);
            });
        }

        public void GetUsersAsync()
        {
            this.GetUsersAsync(null);
        }

        /// <summary>
        /// No query string; the response body is read as a UserCollection.
        /// </summary>
        public void GetUsersAsync(object userToken)
        {
            UriBuilder bldr = new UriBuilder(_niauth.Host);
            bldr.Path = "LVWSAuthSvc/GetUsers";

            this.DoRequest(bldr.Uri, userToken, delegate(object sender, ReadCompletedEventArgs e)
            {
                OpCompletedCallback<UserCollection, GetUsersCompletedEventArgs>(sender, e,
                    delegate(UserCollection data, HttpStatusCode code)
                    {
                        return new GetUsersCompletedEventArgs(data, code, userToken);
                    }, this.GetUsersCompleted);
            });
        }

        public void GetGroupsAsync()
        {
            this.GetGroupsAsync(null);
        }

        /// <summary>
        /// Same pattern as GetUsersAsync, deserializing a GroupCollection.
        /// </summary>
        public void GetGroupsAsync(object userToken)
        {
            UriBuilder bldr = new UriBuilder(_niauth.Host);
            bldr.Path = "LVWSAuthSvc/GetGroups";

            this.DoRequest(bldr.Uri, userToken, delegate(object sender, ReadCompletedEventArgs e)
            {
                OpCompletedCallback<GroupCollection, GetGroupsCompletedEventArgs>(sender, e,
                    delegate(GroupCollection data, HttpStatusCode code)
                    {
                        return new GetGroupsCompletedEventArgs(data, code, userToken);
                    }, this.GetGroupsCompleted);
            });
        }

        public void GetPermissionsAsync()
        {
            this.GetPermissionsAsync(null);
        }

        /// <summary>
        /// Same pattern, deserializing a PermissionCollection.
        /// </summary>
        public void GetPermissionsAsync(object userToken)
        {
            UriBuilder bldr = new UriBuilder(_niauth.Host);
            bldr.Path = "LVWSAuthSvc/GetPermissions";

            this.DoRequest(bldr.Uri, userToken, delegate(object sender, ReadCompletedEventArgs e)
            {
                OpCompletedCallback<PermissionCollection, GetPermissionsCompletedEventArgs>(sender, e,
                    delegate(PermissionCollection data, HttpStatusCode code)
                    {
                        return new GetPermissionsCompletedEventArgs(data, code, userToken);
                    }, this.GetPermissionsCompleted);
            });
        }

        public void GetAuthDBAsync()
        {
            this.GetAuthDBAsync(null);
        }

        /// <summary>
        /// Same pattern, deserializing an AuthDB.
        /// </summary>
        public void GetAuthDBAsync(object userToken)
        {
            UriBuilder bldr = new UriBuilder(_niauth.Host);
            bldr.Path = "LVWSAuthSvc/GetAuthDB";

            this.DoRequest(bldr.Uri, userToken, delegate(object sender, ReadCompletedEventArgs args)
            {
                OpCompletedCallback<AuthDB, GetAuthDBCompletedEventArgs>(sender, args,
                    delegate(AuthDB data, HttpStatusCode code)
                    {
                        return new GetAuthDBCompletedEventArgs(data, code, userToken);
                    }, this.GetAuthDBCompleted);
            });
        }

        public void GetAuthDB2Async()
        {
            this.GetAuthDB2Async(null);
        }

        /// <summary>
        /// Same pattern, deserializing an AuthDB2.
        /// </summary>
        public void GetAuthDB2Async(object userToken)
        {
            UriBuilder bldr = new UriBuilder(_niauth.Host);
            bldr.Path = "LVWSAuthSvc/GetAuthDB2";

            this.DoRequest(bldr.Uri, userToken, delegate(object sender, ReadCompletedEventArgs args)
            {
                OpCompletedCallback<AuthDB2, GetAuthDB2CompletedEventArgs>(sender, args,
                    delegate(AuthDB2 data, HttpStatusCode code)
                    {
                        return new GetAuthDB2CompletedEventArgs(data, code, userToken);
                    }, this.GetAuthDB2Completed);
            });
        }

        public void SetAuthDBAsync(UserCollection users, GroupCollection groups, PermissionCollection permissions)
        {
            this.SetAuthDBAsync(users, groups, permissions, null);
        }

        /// <summary>
        /// Posts the three collections to the setauthdb path; the creator delegate lets the shared
        /// SetAuthDB build this operation's event args type.
        /// </summary>
        public void SetAuthDBAsync(UserCollection users, GroupCollection groups, PermissionCollection permissions, object userToken)
        {
            this.SetAuthDB<UserCollection, GroupCollection, PermissionCollection, SetAuthDBCompletedEventArgs>("lvwsauthsvc/setauthdb", users, groups, permissions, this.SetAuthDBCompleted,
                delegate(Exception ex, HttpStatusCode code, object userState)
                {
                    return new SetAuthDBCompletedEventArgs(ex, code, userState);
                },
                userToken);
        }

        public void SetAuthDB2Async(UserCollection3 users, GroupCollection3 groups, PermissionCollection2 permissions)
        {
            this.SetAuthDB2Async(users, groups, permissions, null);
        }

        /// <summary>
        /// Same as SetAuthDBAsync but with the newer collection types, the setauthdb2 path and
        /// SetAuthDB2Completed.
        /// </summary>
        public void SetAuthDB2Async(UserCollection3 users, GroupCollection3 groups, PermissionCollection2 permissions, object userToken)
        {
            this.SetAuthDB<UserCollection3, GroupCollection3, PermissionCollection2, SetAuthDB2CompletedEventArgs>("lvwsauthsvc/setauthdb2", users, groups, permissions, this.SetAuthDB2Completed,
                delegate(Exception ex, HttpStatusCode code, object userState)
                {
                    return new SetAuthDB2CompletedEventArgs(ex, code, userState);
                },
                userToken);
        }

        /// <summary>
        /// Runs in two asynchronous steps: getting the request stream, writing the body into it,
        /// then waiting for the response. The body is permissions=…&amp;users=…&amp;groups=…, plus
        /// &amp;x=… when encrypted. The handler is raised on either step's failure or on
        /// completion.
        /// </summary>
        private void SetAuthDB<UserCollectionT, GroupCollectionT, PermissionCollectionT, EventArgsT>(string path, UserCollectionT users,
            GroupCollectionT groups, PermissionCollectionT permissions, EventHandler<EventArgsT> handler,
            Func<Exception, HttpStatusCode, object, EventArgsT> eventArgsCreator, object userToken)
            where EventArgsT : SetAuthDBCompletedEventArgs
        {
            UriBuilder bldr = new UriBuilder(_niauth.Host);
            bldr.Path = path;

            WebRequest req = this.CreateWebRequest(bldr.Uri);
            req.Method = "POST";
            req.ContentType = "application/x-www-form-urlencoded";
            req.BeginGetRequestStream(delegate(IAsyncResult ar)
            {
                // This is the RequestState built at the end of this method, holding the request
                // and the caller's token.
                RequestState reqState = ar.AsyncState as RequestState;
                Stream requestStream;
                try
                {
                    requestStream = reqState.request.EndGetRequestStream(ar);
                }
                catch (WebException e)
                {
                    // The request never reached the server; the handler hears of it as of a
                    // failed response.
                    if (handler != null)
                    {
                        handler(this, eventArgsCreator(e, WebRequestReflectionUtils.GetStatusCode(e.Response), reqState.userState));
                    }
                    return;
                }
                using (Stream s = requestStream)
                using (StreamWriter sw = new StreamWriter(s))
                {
                    // Encryption applies only when the host scheme is not https and the
                    // authenticator is logged in. An http host while logged in encrypts; an https
                    // host, or logged out, sends plain XML.
                    bool encryptRequest = !_niauth.Host.Scheme.Equals("https") && _niauth.LoggedIn;
                    byte[] key = null;
                    byte[] IV = null;
                    // x is 16 fresh random bytes per request. It is sent in the x field, and the
                    // same x on both ends yields the same IV.
                    byte[] x = encryptRequest ? GenerateSalt(16) : null;
                    if (encryptRequest)
                    {
                        // need to get the key and IV
                        GetKeyAndIV(x, out key, out IV);
                    }

                    sw.Write("permissions=");
                    if (encryptRequest)
                    {
                        // Each field is encrypted on its own with the same key and IV, then
                        // base64-URL encoded so it fits a form value.
                        sw.Write(NIAuthenticator.ToBase64URLString(this.EncryptData<PermissionCollectionT>(permissions, key, IV)));
                        sw.Write("&users=");
                        sw.Write(NIAuthenticator.ToBase64URLString(this.EncryptData<UserCollectionT>(users, key, IV)));
                        sw.Write("&groups=");
                        sw.Write(NIAuthenticator.ToBase64URLString(this.EncryptData<GroupCollectionT>(groups, key, IV)));
                    }
                    else
                    {
                        // In the plain path each collection is XML-serialized and URL-encoded, so
                        // characters such as & and = in the XML cannot split the form fields.
                        using (StringWriter writer = new StringWriter())
                        {
                            XmlSerializer serializer = new XmlSerializer(typeof(PermissionCollectionT));
                            serializer.Serialize(writer, permissions);
                            String data = CrossPlatformHelper.UrlEncode(writer.ToString());
                            sw.Write(data);
                        }
                        sw.Write("&users=");
                        using (StringWriter writer = new StringWriter())
                        {
                            XmlSerializer serializer = new XmlSerializer(typeof(UserCollectionT));
                            serializer.Serialize(writer, users);
                            String data = CrossPlatformHelper.UrlEncode(writer.ToString());
                            sw.Write(data);
                        }
                        sw.Write("&groups=");
                        using (StringWriter writer = new StringWriter())
                        {
                            XmlSerializer serializer = new XmlSerializer(typeof(GroupCollectionT));
                            serializer.Serialize(writer, groups);
                            String data = CrossPlatformHelper.UrlEncode(writer.ToString());
                            sw.Write(data);
                        }
                    }

                    if (encryptRequest)
                    {
                        // x goes last and only on the encrypted path; the plain path sends no x.
                        sw.Write("&x=" + NIAuthenticator.ToBase64URLString(x));
                    }
                }

                // The using block above has already disposed the writer and request stream, which
                // flushes the body. The request stream has to be closed before the response is
                // requested.
                req.BeginGetResponse(
                    delegate(IAsyncResult result)
                    {
                        HttpStatusCode status = HttpStatusCode.OK;
                        Exception ex = null;
                        try
                        {
                            WebResponse resp = (result.AsyncState as RequestState).request.EndGetResponse(result);
                            // A response that comes back null is reported as ServiceUnavailable
                            // rather than OK.
                            if (resp != null)
                            {
                                status = WebRequestReflectionUtils.GetStatusCode(resp);
                                resp.Close();
                            }
                            else
                            {
                                status = HttpStatusCode.ServiceUnavailable;
                            }
                        }
                        catch (WebException e)
                        {
                            ex = e;
                            // A WebException carries the server's response, so an HTTP error keeps
                            // its real status code.
                            status = WebRequestReflectionUtils.GetStatusCode(e.Response);
                        }
                        catch (Exception e)
                        {
                            ex = e;
                            // Any other failure gets ServiceUnavailable, with the exception passed
                            // to the handler.
                            status = HttpStatusCode.ServiceUnavailable;
                        }

                        if (handler != null)
                        {
                            // The caller's token comes from the RequestState made just below,
                            // which copies it from the first step.
                            handler(this, eventArgsCreator(ex, status, (result.AsyncState as RequestState).userState));
                        }

                    }, new RequestState() { request = reqState.request, userState = reqState.userState });
            }, new RequestState()
            {
                request = req,
                userState = userToken
            });
        }

        public void SetUserAsync(User user)
        {
            this.SetUserAsync(user, null);
        }

        /// <summary>
        /// Posts one user to SetUser. The username field carries the authenticator's own Username,
        /// not a name taken from the user object.
        /// </summary>
        public void SetUserAsync(User user, object userToken)
        {
            this.SetUser<User, SetUserCompletedEventArgs>("LVWSAuthSvc/SetUser", user, this.SetUserCompleted,
                delegate(WebException ex, HttpStatusCode code, string username, object userState)
                {
                    return new SetUserCompletedEventArgs(ex, code, username, userState);
                },
                userToken);
        }

        public void SetUser3Async(User3 user)
        {
            this.SetUser3Async(user, null);
        }

        /// <summary>
        /// Same as SetUserAsync but with a User3, the SetUser3 path and SetUser3Completed.
        /// </summary>
        public void SetUser3Async(User3 user, object userToken)
        {
            this.SetUser<User3, SetUser3CompletedEventArgs>("LVWSAuthSvc/SetUser3", user, this.SetUser3Completed,
                delegate(WebException ex, HttpStatusCode code, string username, object userState)
                {
                    return new SetUser3CompletedEventArgs(ex, code, username, userState);
                },
                userToken);
        }

        /// <summary>
        /// Follows the two-step pattern of SetAuthDB with a username and user body. Only a
        /// WebException is caught when ending the response, and the event args always report the
        /// authenticator's Username.
        /// </summary>
        private void SetUser<UserT, EventArgsT>(string path, UserT user, EventHandler<EventArgsT> handler,
            Func<WebException, HttpStatusCode, string, object, EventArgsT> eventArgsCreator, object userToken)
            where EventArgsT : SetUserCompletedEventArgs
        {
            UriBuilder bldr = new UriBuilder(_niauth.Host);
            bldr.Path = path;

            WebRequest req = this.CreateWebRequest(bldr.Uri);
            req.Method = "POST";
            req.ContentType = "application/x-www-form-urlencoded";
            req.BeginGetRequestStream(delegate(IAsyncResult ar)
            {
                RequestState reqState = ar.AsyncState as RequestState;
                Stream s;
                try
                {
                    s = reqState.request.EndGetRequestStream(ar);
                }
                catch (WebException ex)
                {
                    // The request never reached the server; the handler hears of it as of a
                    // failed response.
                    if (handler != null)
                    {
                        // A failed stream request still raises the event, with the status taken
                        // from the exception's response.
                        handler(this, eventArgsCreator(ex, WebRequestReflectionUtils.GetStatusCode(ex.Response), _niauth.Username, reqState.userState));
                    }
                    return;
                }
                // Disposing in finally flushes and closes the request stream even if writing
                // throws, and it must happen before BeginGetResponse.
                StreamWriter sw = new StreamWriter(s);
                try
                {
                    bool encryptRequest = !_niauth.Host.Scheme.Equals("https") && _niauth.LoggedIn;
                    byte[] key = null;
                    byte[] IV = null;
                    byte[] x = encryptRequest ? GenerateSalt(16) : null;
                    if (encryptRequest)
                    {
                        // need to get the key and IV
                        GetKeyAndIV(x, out key, out IV);
                    }
                    // The username is written as is, without URL encoding.
                    sw.Write("username=" + _niauth.Username);
                    sw.Write("&user=");
                    if (encryptRequest)
                    {
                        sw.Write(NIAuthenticator.ToBase64URLString(this.EncryptData<UserT>(user, key, IV)));
                    }
                    else
                    {
                        using (StringWriter writer = new StringWriter())
                        {
                            XmlSerializer serializer = new XmlSerializer(typeof(UserT));
                            serializer.Serialize(writer, user);
                            String data = CrossPlatformHelper.UrlEncode(writer.ToString());
                            sw.Write(data);
                        }
                    }

                    if (encryptRequest)
                    {
                        sw.Write("&x=" + NIAuthenticator.ToBase64URLString(x));
                    }
                }
                finally
                {
                    sw.Dispose();
                }
                // Null state is passed because the closure reaches the request and token through
                // the captured reqState.
                reqState.request.BeginGetResponse(
                    delegate(IAsyncResult result)
                    {
                        HttpStatusCode status = HttpStatusCode.OK;
                        WebException error = null;
                        try
                        {
                            // The response is disposed right after its status is read; the body is
                            // not used.
                            using (WebResponse response = reqState.request.EndGetResponse(result))
                                status = WebRequestReflectionUtils.GetStatusCode(response);
                        }
                        catch (WebException ex)
                        {
                            error = ex;
                            status = WebRequestReflectionUtils.GetStatusCode(error.Response);
                        }
                        if (handler != null)
                        {
                            handler(this, eventArgsCreator(error, status, _niauth.Username, reqState.userState));
                        }
                    }, null);

            }, new RequestState()
            {
                request = req,
                userState = userToken
            });
        }

        public void GetUserGroupsAsync()
        {
            this.GetUserGroupsAsync("", null);
        }

        public void GetUserGroupsAsync(object token)
        {
            this.GetUserGroupsAsync("", token);
        }

        public void GetUserGroupsAsync(string username)
        {
            this.GetUserGroupsAsync(username, null);
        }

        /// <summary>
        /// Unlike the other reads, this one parses the body here with no decryption and passes on
        /// only the Group member of the result.
        /// </summary>
        public void GetUserGroupsAsync(string username, object token)
        {
            UriBuilder bldr = new UriBuilder(_niauth.Host);
            bldr.Path = "LVWSAuthSvc/GetUserGroups";
            // A null, empty or whitespace username sends no query, so "  " gives a bare
            // GetUserGroups URL and "alice" gives username=alice.
            bldr.Query = string.IsNullOrWhiteSpace(username) ? "" : "username=" + username;

            WebRequest req = this.CreateWebRequest(bldr.Uri);
            req.BeginGetResponse((ar) =>
            {
                var reqState = ar.AsyncState as RequestState;
                var status = HttpStatusCode.OK;
                Exception error = null;
                GroupCollection result = null;
                try
                {
                    // On success status stays OK and result holds the parsed groups.
                    var response = reqState.request.EndGetResponse(ar);
                    using (Stream s = response.GetResponseStream())
                    {
                        XmlSerializer ser = new XmlSerializer(typeof(GroupCollection));
                        result = ser.Deserialize(s) as GroupCollection;
                    }
                }
                catch (WebException e)
                {
                    error = e;
                    status = WebRequestReflectionUtils.GetStatusCode(e.Response);
                }
                catch (Exception e)
                {
                    error = e;
                    // A failure that is not a WebException, such as a deserialization error, is
                    // reported as NotFound.
                    status = HttpStatusCode.NotFound;
                }
                if (this.GetUserGroupsCompleted != null)
                {
                    // When no username was given, the event reports the authenticator's Username
                    // as the one queried.
                    this.GetUserGroupsCompleted(this,
                        new GetUserGroupsCompletedEventArgs(error, status, string.IsNullOrWhiteSpace(username) ? _niauth.Username : username, result != null ? result.Group : null, reqState.userState));
                }
            }, new RequestState(){
                request = req,
                userState = token
            });
        }
        #region NON-OBFUSCATED ENCRYPTION ROUTINE
        /// <summary>
        /// Fills len bytes from the cryptographic random generator.
        /// </summary>
        private byte[] GenerateSalt(int len)
        {
            byte[] data = new byte[len];
            new RNGCryptoServiceProvider().GetBytes(data);

            return data;
        }

        /// <summary>
        /// The AES key is the first 24 bytes of the authenticator's Key, which makes it AES-192,
        /// and Array.Copy throws if Key is shorter. Only the IV varies per message: PBKDF2 over the
        /// base64 of the whole Key, salted with Salt, a "$" byte and x, takes 16 bytes. A 10-byte
        /// Salt gives a 27-byte PBKDF2 salt.
        /// </summary>
        private void GetKeyAndIV(byte[] x, out byte[] key, out byte[] IV)
        {
            key = new byte[24];
            Array.Copy(_niauth.Key, key, key.Length);

            Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes(Convert.ToBase64String(_niauth.Key),
                NIAuthenticator.JoinArrays(NIAuthenticator.JoinArrays(_niauth.Salt, Encoding.UTF8.GetBytes("$")), x));
            IV = derive.GetBytes(16);
        }

        /// <summary>
        /// AesManaged defaults to CBC mode with PKCS7 padding. The XML is written as UTF-8 text
        /// through the CryptoStream into memory.
        /// </summary>
        private byte[] EncryptData<T>(T data, byte[] key, byte[] iv)
        {
            AesManaged aesProv = new AesManaged()
            {
                Key = key,
                IV = iv
            };

            MemoryStream dataStream = new MemoryStream();
            CryptoStream encryptStream = new CryptoStream(dataStream, aesProv.CreateEncryptor(), CryptoStreamMode.Write);
            // Disposing the writer also disposes the CryptoStream, which writes the final padded
            // block; reading dataStream before that would lose it. ToArray still works on the
            // closed MemoryStream.
            using (StreamWriter sw = new StreamWriter(encryptStream))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                serializer.Serialize(sw, data);
            }
            return dataStream.ToArray();
        }
        #endregion

        /// <summary>
        /// Reads and deserializes the body only when handleError gave OK, so failed requests reach
        /// the handler with null data. The handler is raised once at the end, whatever happened.
        /// </summary>
        private void OpCompletedCallback<DataT, EventArgsT>(object sender, ReadCompletedEventArgs e, Func<DataT, HttpStatusCode, EventArgsT> eventArgsCreator,
            EventHandler<EventArgsT> handler)
            where DataT : class
            where EventArgsT : EventArgs
        {
            DataT data = null;
            HttpStatusCode status = handleError(e.Error);
            if (status == HttpStatusCode.OK)
            {
                // unpack the response
                try
                {
                    string xmlData = "";

                    using (Stream responseStream = e.Response.GetResponseStream())
                    {
                        // Encrypted responses are expected under the same condition that encrypts
                        // requests: logged in and not https.
                        if (_niauth.LoggedIn && !_niauth.Host.Scheme.Equals("https"))
                        {
                            // This header should hold a single x=<base64> entry. "x=QUJD==" splits
                            // on '=' into x, QUJD, "" and "", and the loop below joins these back
                            // to QUJD==.
                            string authParams = e.Response.Headers["X-NI-AUTH-PARAMS"];

                            if (!string.IsNullOrEmpty(authParams))
                            {
                                string x = null;
                                // parse the authentication parameters
                                string[] parameters = authParams.Split(',');
                                // A header holding several comma-separated entries leaves x null,
                                // so nothing is decrypted and xmlData stays empty.
                                if (parameters.Length == 1)
                                {
                                    // only one response - the x field. Parse it out
                                    string[] Xparams = parameters[0].Split('=');
                                    if (Xparams.Length > 2)
                                    {
                                        for (int i = 2; i < Xparams.Length; ++i)
                                        {
                                            // the base64 encoded value may have contained an '=' sign, so join the rest of the array
                                            Xparams[1] = Xparams[1] + "=" + Xparams[i];
                                        }
                                    }
                                    // The name must be exactly lowercase x, with no spaces around
                                    // it.
                                    if (Xparams[0].Equals("x"))
                                    {
                                        // found the salt
                                        x = Xparams[1];
                                    }
                                }

                                if (x != null)
                                {
                                    // have the salt, so can get out the key and IV, and decrypt the response
                                    using (AesManaged aesProv = new AesManaged())
                                    {
                                        byte[] key = null;
                                        byte[] IV = null;
                                        // x arrives as standard base64 and feeds the same
                                        // derivation used when encrypting requests, so both sides
                                        // get the same IV.
                                        this.GetKeyAndIV(Convert.FromBase64String(x), out key, out IV);
                                        aesProv.Key = key;
                                        aesProv.IV = IV;

                                        // Decrypts as it reads, straight from the response stream.
                                        CryptoStream decryptStream = new CryptoStream(responseStream, aesProv.CreateDecryptor(), CryptoStreamMode.Read);
                                        using (StreamReader sr = new StreamReader(decryptStream))
                                        {
                                            xmlData = sr.ReadToEnd();
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            // just return the response as it is
                            using (StreamReader sr = new StreamReader(responseStream))
                            {
                                xmlData = sr.ReadToEnd();
                            }
                        }

                        // An empty body, or an encrypted response with no usable x, counts as
                        // InternalServerError with null data.
                        if (string.IsNullOrEmpty(xmlData))
                        {
                            data = null;
                            status = HttpStatusCode.InternalServerError;
                        }
                        else
                        {
                            XmlSerializer objSerializer = new XmlSerializer(typeof(DataT));
                            // The "as" cast gives null when the XML root is of another type, while
                            // status stays OK.
                            data = objSerializer.Deserialize(new StringReader(xmlData)) as DataT;
                        }
                    }
                }
                catch (Exception)
                {
                    // Any failure while reading, decrypting or parsing becomes
                    // InternalServerError, and any partly set data is still passed on.
                    status = HttpStatusCode.InternalServerError;
                }
            }
            if (handler != null)
            {
                handler(this, eventArgsCreator(data, status));
            }
        }
    }
}
