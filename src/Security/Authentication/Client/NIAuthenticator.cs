/*
 * Authenticates a client against one host through a challenge-response exchange. A first request
 * to Login or openkey is expected to fail with 403 and an X-NI-AUTH-PARAMS header. Its prime
 * index, salt, server value and strength are passed through the SRP helpers to get a key and a
 * proof, which are POSTed back, and the same callback runs again for the reply. Every request
 * passes through DoRequest, RequestCallback and OnReadCompleted, carrying a RequestState with the
 * user token, the handler and, for key operations, the caller's AsyncCallback. One int flag, set
 * by compare-exchange, lets only one operation run at a time, and the session cookie, keys,
 * permissions and login state live on a process-wide singleton. Static helpers also build stored
 * password hashes and do AES encryption under a SHA-256 digest of a key.
 */
using System;
using System.Net;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Globalization;
using System.IO;
using System.Threading;

using NationalInstruments.Security.Cryptography;
using System.Text;

using Mono.Math;

namespace NationalInstruments.Security.Authentication.Client
{
  /// <summary>
  /// Provides a way for .NET applications to automatically authenticate when accessing a LabVIEW webservice protected
  /// by NILLAuth.
  /// </summary>
  public class NIAuthenticator : INIAuthenticatorRequestCallback
  {
    /// <summary>
    /// Constructs a new NIAuthenticator.
    /// </summary>
    /// <param name="hostUri">URI of system which NIAuth will protect.</param>
    public NIAuthenticator(Uri hostUri)
    {
      // Username and Password start empty rather than null; set real values before LoginAsync,
      // whose SRP step calls ToLower on Username.
      this.Host = hostUri;
      this.Username = "";
      this.Password = "";
    }

    /// <summary>
    /// Constructs a new NIAuthenticator.
    /// </summary>
    /// <param name="hostUri">URI of system which NIAuth will protect.</param>
    /// <param name="username">Username to authenticate with host.</param>
    /// <param name="password">Password to authenticate with host.</param>
    /// <param name="cookieString">Cookie received from setting up NIAuthentiactor authentication.</param>
    public NIAuthenticator(Uri hostUri, string cookieString, bool isNetscapeSpecFormat, string username, string password, string salt, string key)
    {
      Host = hostUri;
      Username = username;
      Password = password;
      // Restores an earlier session without any request to the host: the cookie text must parse or
      // InvalidCookieException is thrown, salt and key are base64 text (bad text throws
      // FormatException), and LoggedIn is set true directly.
      if((this.SessionCookie = ParseCookie(cookieString, isNetscapeSpecFormat)) == null)
        throw new InvalidCookieException();
      this.Salt = Convert.FromBase64String(salt);
      this.Key = Convert.FromBase64String(key);
      LoggedIn = true;
    }

    /// <summary>
    /// Returns null on any unusable input. That covers both formats: a Set-Cookie-style attribute
    /// string when isNetscapeSpecFormat is false, or one tab-separated cookie-file line when it is
    /// true.
    /// </summary>
    private Cookie ParseCookie(string cookieString, bool isNetscapeSpecFormat)
    {
      string path = "";
      string domain = "";
      string name = "";
      string value = "";
      string comment = "";
      string version = "";
      string maxage = "";
      DateTime expires = DateTime.MinValue;
      bool secure = false;
      bool httponly = false;
      if(!isNetscapeSpecFormat)
      {
        try
        {
          // Splitting on both spaces and semicolons makes every token its own entry. For example
          // "_appwebSessionId_=abc; path=/; HttpOnly" gives "_appwebSessionId_=abc", "path=/" and
          // "HttpOnly". An entry with two or more '=' characters hits the default case and rejects
          // the whole cookie.
          string[] entries = cookieString.Split(new String[] { " ", ";" }, StringSplitOptions.RemoveEmptyEntries);
          foreach(string entry in entries)
          {
            string[] kvp = entry.Split('=');
            switch(kvp.Length)
            {
              case 2:
                if(kvp[0].Equals("path", StringComparison.OrdinalIgnoreCase))
                  path = kvp[1];
                else if(kvp[0].Equals("domain", StringComparison.OrdinalIgnoreCase))
                  domain = kvp[1];
                else if(kvp[0].Equals("version", StringComparison.OrdinalIgnoreCase))
                  version = kvp[1];
                else if(kvp[0].Equals("expires", StringComparison.OrdinalIgnoreCase))
                  DateTime.TryParseExact(kvp[1], DateTimeFormatInfo.InvariantInfo.RFC1123Pattern, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.AssumeUniversal, out expires);
                else if(kvp[0].Equals("comment", StringComparison.OrdinalIgnoreCase))
                  comment = kvp[1];
                else if(kvp[0].Equals("max-age", StringComparison.OrdinalIgnoreCase))
                  maxage = kvp[1];
                else if(String.IsNullOrEmpty(name) && String.IsNullOrEmpty(value))
                {
                  name = kvp[0];
                  value = kvp[1];
                }
                break;
              case 1:
                // Single-token entries other than secure and httponly are ignored.
                if(kvp[0].Equals("secure", StringComparison.OrdinalIgnoreCase))
                  secure = true;
                else if(kvp[0].Equals("httponly", StringComparison.OrdinalIgnoreCase))
                  httponly = true;
                break;
              default:
                return null;
            }
          }
          // A cookie needs both a non-empty name and value; attributes alone, such as "path=/;
          // secure", give null.
          if(String.IsNullOrEmpty(name) || String.IsNullOrEmpty(value))
            return null;
          Cookie cookie = new Cookie(name, value, path) { Secure = secure, HttpOnly = httponly, Expires = expires, Comment = comment };
          if(!String.IsNullOrEmpty(domain))
            cookie.Domain = domain;
          if(!String.IsNullOrEmpty(version))
            cookie.Version = Int32.Parse(version);
          if(!String.IsNullOrEmpty(maxage))
          {
            uint maxage_int = UInt32.Parse(maxage);
            // A max-age of 0 marks the cookie Discard; any other value changes nothing on the
            // cookie.
            if(maxage_int == 0)
              cookie.Discard = true;
          }
          return cookie;
        }
        catch(Exception)
        {
          // Every exception in this branch, including one from the Cookie constructor on illegal
          // characters, becomes null, which the constructor reports as InvalidCookieException.
          return null;
        }
      }
      else
      {
        // The "#HttpOnly_" prefix is stripped before the comment check, so such a line is read as
        // data; any other line starting with '#' is a comment and gives null.
        if(cookieString.StartsWith("#HttpOnly_"))
        {
          httponly = true;
          cookieString = cookieString.Substring("#HttpOnly_".Length);
        }
        if(cookieString[0] == '#')
          return null;
        // The 7-field layout is domain, flag, path, secure, expiry, name, value, so Name=cent[5],
        // Value=cent[6], Path=cent[2]. The 6-field form shifts name and value down to cent[4] and
        // cent[5] and uses path "/". Domain, secure and expiry are not copied.
        string[] cent = cookieString.Split('\t');
        if(cent.Length < 6 || cent.Length > 7)
          return null;

        bool is5entry = (cent.Length == 6);
        int extra_entry = is5entry ? 0 : 1;
        Cookie cookie = new Cookie
        {
          Path = is5entry ? "/" : cent[2],
          Name = cent[4 + extra_entry],
          Value = cent[5 + extra_entry],
        };
        return cookie;
      }
    }

    /// <summary>
    /// Get the MD5 hash of a string
    /// </summary>
    /// <param name="input">The string to hash</param>
    /// <returns>The hash of the string</returns>
    public static string GetMd5Hash(string input)
    {
      // Hashes the UTF-8 bytes of input and writes each digest byte as two lowercase hex digits.
      MD5Managed md5Hash = new MD5Managed();
      md5Hash.Initialize();

      // Convert the input string to a byte array and compute the hash.
      byte[] data = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(input));

      // Create a new Stringbuilder to collect the bytes
      // and create a string.
      StringBuilder sBuilder = new StringBuilder();

      // Loop through each byte of the hashed data 
      // and format each one as a hexadecimal string.
      for (int i = 0; i < data.Length; i++)
      {
        sBuilder.Append(data[i].ToString("x2"));
      }

      return sBuilder.ToString();
    }

    /// <summary>
    /// Gets the current authenticated user.
    /// </summary>
    public string Username { get; set; }

    /// <summary>
    /// Gets the password of the current authenticated user.
    /// </summary>
    public string Password { get; set; }

    /// <summary>
    /// Set by the restoring constructor or from the "s" login parameter, and cleared on a failed
    /// login, a revoked session or a lost session.
    /// </summary>
    public byte[] Salt { get; private set; }

    /// <summary>
    /// Makes a fresh 16-byte salt from the cryptographic random number generator for each new
    /// password hash.
    /// </summary>
    private static byte[] GeneratePasswordSalt()
    {
      byte[] salt = new byte[16];

      RNGCryptoServiceProvider rngcsp = new RNGCryptoServiceProvider();
      rngcsp.GetBytes(salt);

      return salt;
    }

    /// <summary>
    /// Reads the "$1$salt$v$index" text built by GetPasswordHash. Splitting on '$' with empty
    /// entries removed gives ["1", salt, v, index]. Base64 has no '$', so the fields cannot run
    /// together. Too few fields throw IndexOutOfRangeException.
    /// </summary>
    public static void ParsePasswordHash(string hash, out byte[] salt, out int primeIdx, out byte[] v)
    {
      string[] xs = hash.Split(new[] { '$' }, StringSplitOptions.RemoveEmptyEntries);
      salt = Convert.FromBase64String(xs[1]);
      primeIdx = Int32.Parse(xs[3]);
      v = Convert.FromBase64String(xs[2]);
    }

    /// <summary>
    /// Get password hash in crypt-sha format required by password file
    /// </summary>
    /// <param name="username"></param>
    /// <param name="password"></param>
    /// <returns></returns>
    public static string GetPasswordHash(string username, string password)
    {
      // Random.Next() is never negative, so the remainder always falls in 0..PRIMES.Length-1,
      // which is 0..4 with the current table.
      int primeIdx = new Random().Next() % PRIMES.Length;
      byte[] salt = GeneratePasswordSalt();
      return GetPasswordHash(username, password, salt, primeIdx);
    }

    /// <summary>
    /// Gets password hash for password with a given salt.
    /// </summary>
    /// <param name="username"></param>
    /// <param name="password"></param>
    /// <param name="salt"></param>
    /// <returns></returns>
    public static string GetPasswordHash(string username, string password, byte[] salt)
    {
      return GetPasswordHash(username, password, salt, new Random().Next() % PRIMES.Length);
    }

    /// <summary>
    /// The username is lowercased here and in the login handshake, so its case has no effect while
    /// the password's case does. With index 3 the result reads "$1$" + base64 salt + "$" + base64 v
    /// + "$3".
    /// </summary>
    public static string GetPasswordHash(string username, string password, byte[] salt, int primeIdx)
    {
      BigInteger v = SRP.v(GetN(primeIdx), GetG(primeIdx), SRP.x(salt, username.ToLower(), password));
      return String.Format("$1${0}${1}${2}", Convert.ToBase64String(salt), Convert.ToBase64String(v.GetBytes()), primeIdx);
    }

    public delegate void LoginCompletedEventHandler(object sender, LoginCompletedEventArgs e);
    public delegate void LogoutCompletedEventHandler(object sender, LogoutCompletedEventArgs e);
    public delegate void PermissionsChangedEventHandler(object sender, PermissionsChangedEventArgs args);

    /// <summary>
    /// Raised from LoginCompletedCallback on the thread that completes the web request, not on the
    /// caller's thread.
    /// </summary>
    public event LoginCompletedEventHandler LoginCompleted;
    /// <summary>
    /// Raised by InternalRevokeSession after a logout or revoke, and by RefreshState when the
    /// server no longer accepts the session.
    /// </summary>
    public event LogoutCompletedEventHandler LogoutCompleted;
    /// <summary>
    /// Raised from the Permissions setter only when the sorted ID lists differ, and never on the
    /// first assignment.
    /// </summary>
    public event PermissionsChangedEventHandler PermissionsChanged;

    /// <summary>
    /// Gets the current authentication key.
    /// </summary>
    public byte[] Key { get; private set; }
    /// <summary>
    /// Gets the currently owned encryption key.
    /// </summary>
    public byte[] EncryptKey { get; private set; }

    #region Helpers
    /// <summary>
    /// Reads two characters per byte with the high nibble first, so "1f" gives 0x1F. An odd length
    /// drops the last character, and Uri.FromHex throws on a non-hex character.
    /// </summary>
    private static byte[] FromHex(string hexStr)
    {
      byte[] result = new byte[hexStr.Length / 2];
      for (int i = 0; i < result.Length; i++)
      {
        result[i] = (byte) Uri.FromHex(hexStr[2 * i + 1]);
        result[i] |= (byte) (Uri.FromHex(hexStr[2 * i]) << 4);
      }
      return result;
    }

    /// <summary>
    /// Writes two lowercase hex digits per byte, the inverse of FromHex.
    /// </summary>
    private static string ToHex(byte[] bytes)
    {
      StringBuilder sb = new StringBuilder();
      foreach (byte b in bytes)
        sb.Append(b.ToString("x2"));

      return sb.ToString();
    }

    /// <summary>
    /// Swaps '+' and '/' for '-' and '_' but keeps the '=' padding. This is the form in which A and
    /// M are sent in the POST body.
    /// </summary>
    public static string ToBase64URLString(byte[] bytes)
    {
      return Convert.ToBase64String(bytes).Replace('+', '-').Replace('/', '_');
    }

    /// <summary>
    /// Returns a new array holding a1 followed by a2; neither input is changed.
    /// </summary>
    public static byte[] JoinArrays(byte[] a1, byte[] a2)
    {
      byte[] retval = new byte[a1.Length + a2.Length];
      Array.Copy(a1, retval, a1.Length);
      Array.Copy(a2, 0, retval, a1.Length, a2.Length);
      return retval;
    }

    #endregion

    #region Encryption Key Management

    /// <summary>
    /// Thrown by EndOpenEncryptKey and EndCloseEncryptKey with the HTTP status the operation ended
    /// with.
    /// </summary>
    public class NIAuthOperationFailedException : Exception
    {
      public HttpStatusCode Code { get; private set; }
      public NIAuthOperationFailedException(HttpStatusCode code)
      {
        Code = code;
      }
    }

    /// <summary>
    /// Runs the same two-round handshake as LoginCompletedCallback, but with an empty username and
    /// password, and keeps the derived key in EncryptKey instead of Key. The first call handles the
    /// reply to GET openkey. After a challenge it POSTs to OpenKey and runs again for that reply.
    /// The caller's AsyncCallback is invoked only once the handshake ends.
    /// </summary>
    private void OpenEncryptKeyCompletedCallback(object sender, ReadCompletedEventArgs e)
    {
      HttpStatusCode code = HttpStatusCode.OK;
      if (e.Error != null)
      {
        if (e.Error is WebException)
        {
          // Only a 403 goes on to read the challenge header; every other HTTP failure drops
          // EncryptKey and is passed to the caller with its status.
          code = WebRequestReflectionUtils.GetStatusCode(e.Response);
          switch (code)
          {
            case HttpStatusCode.Forbidden:
              {
                string hdr = e.Response.Headers["X-NI-AUTH-PARAMS"];
                if (!String.IsNullOrEmpty(hdr))
                {
                  string N = "";
                  string s = "";
                  string B = "";
                  string ss = "";
                  // The header is a comma-separated list such as "N=2,s=QUJD==,B=...,ss=...".
                  // Base64 padding adds extra '=' splits: "s=QUJD==" gives ["s","QUJD","",""], and
                  // the loop below rebuilds "QUJD==". A part with no '=' stops reading the rest of
                  // the header, and unknown keys are ignored.
                  string[] parameters = hdr.Split(',');
                  foreach (string param in parameters)
                  {
                    //// re-split to handle strings with commas in them
                    string[] parts = param.Split(new char[] { '=' });
                    if (parts.Length < 2)
                      break;
                    if (parts.Length > 2)
                    {      // note that we guarantee parts.Length is only a minimum in previous if statement
                      for (int j = 2; j < parts.Length; ++j)
                        parts[1] += "=" + parts[j];
                      Array.Resize(ref parts, 2);
                    }
                    switch (parts[0])
                    {
                      //  Prime prime number index
                      case "N":
                        N = parts[1];
                        break;

                      //  Salt
                      case "s":
                        s = parts[1];
                        break;

                      //  Public key from server
                      case "B":
                        B = parts[1];
                        break;

                      //  Security strength
                      case "ss":
                        ss = parts[1];
                        break;
                    }
                  }
                  // All four parameters are required; if any is missing the code falls through to
                  // dropping EncryptKey and reporting the 403.
                  if (!String.IsNullOrEmpty(N) && !String.IsNullOrEmpty(s) && !String.IsNullOrEmpty(B) && !String.IsNullOrEmpty(ss))
                  {
                    int primeIdx = -1;
                    try
                    {
                      // A parse error here or an exception from any later step is swallowed by the
                      // empty catch, which leads to the same failure path as a rejected value.
                      primeIdx = Int32.Parse(N);
                      if (primeIdx < PRIMES.Length)
                      {
                        BigInteger m_N = GetN(primeIdx);

                        BigInteger BI = new BigInteger(Convert.FromBase64String(B));
                        // The handshake goes on only when the server value is not a multiple of
                        // the prime and both SRP.u and SRP.k are non-zero; a zero in any of these
                        // checks ends in the 403 failure path.
                        if (BI % m_N != 0)
                        {
                          BigInteger m_g = GetG(primeIdx);

                          BigInteger a = SRP.a();
                          BigInteger A = SRP.A(m_N, m_g, a);
                          BigInteger u = SRP.u(A, BI);
                          if (u != 0)
                          {
                            BigInteger k = SRP.k(m_N, m_g);
                            if (k != 0)
                            {
                              byte[] salt = Convert.FromBase64String(s);
                              // The key handshake feeds empty strings in place of the username and
                              // password that the login handshake uses.
                              BigInteger X = SRP.x(salt, "", "");
                              BigInteger Sc = SRP.Sc(m_N, m_g, BI, k, X, a, u);
                              byte[] K = SRP.K(Sc);

                              byte[] M = SRP.Mc(m_N, m_g, "", salt, A, BI, K);
                              // EncryptKey is set before the POST is sent. When the POST's reply
                              // comes back as a failure, this callback runs again and its failure
                              // branches clear the key.
                              EncryptKey = K;

                              UriBuilder ub = new UriBuilder(Host);
                              ub.Path = "OpenKey";
                              WebRequest req = CreateWebRequest(ub.Uri);
                              req.Method = "POST";
                              req.ContentType = "application/x-www-form-urlencoded";
                              // The body must be fully written and its stream closed, which
                              // disposing the writer does, before BeginGetResponse is called. If
                              // the stream cannot be opened, the error goes through
                              // OnReadCompleted with the first request's state, so the caller
                              // still gets its callback.
                              req.BeginGetRequestStream((IAsyncResult ar) =>
                              {
                                Stream rs;
                                try
                                {
                                  rs = req.EndGetRequestStream(ar);
                                }
                                catch (Exception ex)
                                {
                                  // The POST never reached the server: complete as a failed request.
                                  OnReadCompleted(new ReadCompletedEventArgs(ex, null, e.UserState));
                                  return;
                                }
                                using (StreamWriter sw = new StreamWriter(rs))
                                {
                                  sw.Write("A=" + ToBase64URLString(A.GetBytes()));
                                  sw.Write("&M=" + ToBase64URLString(M));
                                  sw.Write("&ss=" + ss);
                                }

                                // The new RequestState keeps the caller's state and AsyncCallback
                                // and points its handler back at this method, so the POST's reply
                                // re-enters here and reaches the caller.
                                req.BeginGetResponse(new AsyncCallback(RequestCallback), new RequestState { request = req, userState = (e.UserState as RequestState).userState, readCompletedCallback = new SendOrPostCallback(this.OnReadCompleted), callback = new ReadCompletedEventHandler(this.OpenEncryptKeyCompletedCallback), userCallback = (e.UserState as RequestState).userCallback });
                              }, null);

                              // Returning here skips the caller notification below, so the caller
                              // hears only once, after the POST's reply.
                              return; // saving the request to callback later
                            }
                          }
                        }
                      }
                    }
                    catch (Exception)
                    {
                    }
                  }
                }
                EncryptKey = null;
              }
              break;

            default:
              EncryptKey = null;
              break;
          }
        }
        else
        {
          EncryptKey = null;
        }
      }
      else
      {
        // A cookie already held, for example one restored through the constructor, is kept.
        // Otherwise the _appwebSessionId_ cookie is taken from the reply, and it stays null if the
        // reply has none.
        if (SessionCookie == null)
          SessionCookie = WebRequestReflectionUtils.GetCookies(e.Response)[_SESSION_COOKIE_NAME];
      }

      ((e.UserState as RequestState).userCallback as AsyncCallback).Invoke(new AsyncResult(AsyncOp.OpenEncryptKey, (e.UserState as RequestState).userState, code));
    }

    /// <summary>
    /// handleError returns OK for no error and for any error that is not a WebException. On OK the
    /// key is dropped, and the session cookie too when no login session remains.
    /// </summary>
    private void CloseEncryptKeyCompletedCallback(object sender, ReadCompletedEventArgs e)
    {
      HttpStatusCode code = handleError(e.Error);
      if (code == HttpStatusCode.OK)
      {
        EncryptKey = null;

        if (!LoggedIn)
          SessionCookie = null;
      }

      ((e.UserState as RequestState).userCallback as AsyncCallback).Invoke(new AsyncResult(AsyncOp.CloseEncryptKey, (e.UserState as RequestState).userState, code));
    }

    /// <summary>
    /// Sets the busy flag and leaves it set. Only EndOpenEncryptKey clears it, so the caller must
    /// call End, from the callback or later, before starting any other operation.
    /// </summary>
    public void BeginOpenEncryptKey(AsyncCallback callback, object state)
    {
      if (callback == null)
        throw new ArgumentNullException();

      if (1 == Interlocked.CompareExchange(ref _operationInProgress, 1, 0))
        throw new OperationInProgressException();

      // With a key already held, no request is made: the callback runs with OK on a new thread, so
      // it never runs inside this call.
      if (EncryptKey != null)
      {
        new Thread(new ThreadStart(() =>
        {
          callback.Invoke(new AsyncResult(AsyncOp.OpenEncryptKey, state, HttpStatusCode.OK));
        })).Start();
        return;
      }

      UriBuilder ub = new UriBuilder(Host);
      // The first request goes to "openkey", while the challenge POST in the callback goes to
      // "OpenKey".
      ub.Path = "openkey";
      
      DoRequest(ub.Uri, state, new ReadCompletedEventHandler(this.OpenEncryptKeyCompletedCallback), callback);
    }

    /// <summary>
    /// Checks that the result came from BeginOpenEncryptKey, clears the busy flag on both outcomes,
    /// and then either throws with the status or returns the current EncryptKey.
    /// </summary>
    public byte[] EndOpenEncryptKey(IAsyncResult result)
    {
      if (result == null)
        throw new ArgumentNullException();
      if (!(result is AsyncResult))
        throw new ArgumentException();
      AsyncResult r = result as AsyncResult;
      if (r.Operation != AsyncOp.OpenEncryptKey)
        throw new ArgumentException();

      // Only sets IsCompleted; there is no wait handle to signal.
      r.setComplete();

      if (r.Code != HttpStatusCode.OK)
      {
        _operationInProgress = 0;

        throw new NIAuthOperationFailedException(r.Code);
      }

      _operationInProgress = 0;

      return EncryptKey;
    }

    /// <summary>
    /// Mirrors BeginOpenEncryptKey: with no key held it reports OK on a new thread without a
    /// request, and the busy flag stays set until EndCloseEncryptKey.
    /// </summary>
    public void BeginCloseEncryptKey(AsyncCallback callback, object state)
    {
      if (callback == null)
        throw new ArgumentNullException();

      if (1 == Interlocked.CompareExchange(ref _operationInProgress, 1, 0))
        throw new OperationInProgressException();

      if (EncryptKey == null)
      {
        new Thread(new ThreadStart(() =>
          {
            callback.Invoke(new AsyncResult(AsyncOp.CloseEncryptKey, state, HttpStatusCode.OK));
          })).Start();

        return;
      }

      UriBuilder ub = new UriBuilder(Host);
      ub.Path = "closekey";
      DoRequest(ub.Uri, state, new ReadCompletedEventHandler(this.CloseEncryptKeyCompletedCallback), callback);
    }

    /// <summary>
    /// Clears the busy flag whether or not the close succeeded, and throws
    /// NIAuthOperationFailedException on any status other than OK.
    /// </summary>
    public void EndCloseEncryptKey(IAsyncResult result)
    {
      if (result == null)
        throw new ArgumentNullException();
      if (!(result is AsyncResult))
        throw new ArgumentException();
      AsyncResult r = result as AsyncResult;
      if (r.Operation != AsyncOp.CloseEncryptKey)
        throw new ArgumentException();

      r.setComplete();

      if (r.Code != HttpStatusCode.OK)
      {
        _operationInProgress = 0;
        throw new NIAuthOperationFailedException(r.Code);
      }
      _operationInProgress = 0;
    }

    /// <summary>
    /// The SHA-256 digest of key gives a 32-byte, 256-bit AES key with the default CBC mode and
    /// PKCS7 padding. The output is the 16-byte random IV followed by the ciphertext, so 20 data
    /// bytes pad to 32 and cipherText is 48 bytes long.
    /// </summary>
    public static void Encrypt(byte[] key, byte[] data, out byte[] cipherText)
    {
      cipherText = null;

      if(key == null || data == null)
        throw new ArgumentNullException();

      SHA256Managed sha256M = new SHA256Managed();
      byte[] encKey = sha256M.ComputeHash(key);

      using(AesManaged aes = new AesManaged())
      {
        aes.KeySize = encKey.Length * 8;
        aes.Key = encKey;
        aes.GenerateIV();

        using(MemoryStream ms = new MemoryStream())
        {
          using(CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
          {
            cs.Write(data, 0, data.Length);
            cs.FlushFinalBlock();
          }

          byte[] encData = ms.ToArray();
          // The IV is stored in clear at the front of cipherText because Decrypt reads it back
          // from there.
          cipherText = new byte[(aes.BlockSize / 8) + encData.Length];
          Array.Copy(aes.IV, cipherText, aes.BlockSize / 8);
          Array.Copy(encData, 0, cipherText, aes.BlockSize / 8, encData.Length);
        }
      }
    }

    /// <summary>
    /// Reverses Encrypt: it hashes key the same way, takes the first 16 bytes as the IV and
    /// decrypts the rest. A wrong key usually shows up as a padding error thrown from
    /// FlushFinalBlock.
    /// </summary>
    public static void Decrypt(byte[] key, byte[] cipherText, out byte[] data)
    {
      data = null;

      if (key == null || cipherText == null)
        throw new ArgumentNullException();

      SHA256Managed sha256M = new SHA256Managed();
      byte[] encKey = sha256M.ComputeHash(key);

      using (AesManaged aes = new AesManaged())
      {
        aes.KeySize = encKey.Length * 8;
        aes.Key = encKey;
        byte[] IV = new byte[aes.BlockSize / 8];
        Array.Copy(cipherText, IV, aes.BlockSize / 8);
        aes.IV = IV;

        using (MemoryStream ms = new MemoryStream())
        {
          using (CryptoStream cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Write))
          {
            cs.Write(cipherText, aes.BlockSize / 8, cipherText.Length - aes.BlockSize / 8);
            cs.FlushFinalBlock();
          }

          data = ms.ToArray();
        }
      }
    }
    #endregion

    #region Login/Logout
    /// <summary>
    /// Login to the server asynchronously.
    /// </summary>
    public void LoginAsync(object userToken)
    {
      // When already logged in, this releases the flag and returns without raising LoginCompleted.
      // Otherwise it sends GET Login?username=..., which is expected to come back as a 403
      // challenge handled by LoginCompletedCallback.
      if (1 == Interlocked.CompareExchange(ref _operationInProgress, 1, 0))
        throw new OperationInProgressException();

      if (LoggedIn)
      {
        _operationInProgress = 0;
        return;
      }

      string user = CrossPlatformHelper.UrlEncode(Username);
      UriBuilder ub = new UriBuilder(Host);
      ub.Path = "Login";
      ub.Query = "username=" + user;
      DoRequest(ub.Uri, userToken, new ReadCompletedEventHandler(this.LoginCompletedCallback));
    }

    /// <summary>
    /// Login to the server asynchronously.
    /// </summary>
    public void LoginAsync()
    {
      LoginAsync(null);
    }

    /// <summary>
    /// The setter of Permissions sorts the list and may raise PermissionsChanged. A body that is
    /// not a PermissionCollection throws from Deserialize or leaves p null.
    /// </summary>
    private void ReadPermissions(Stream stream)
    {
      var serializer = new XmlSerializer(typeof(PermissionCollection));
      var p = serializer.Deserialize(stream) as PermissionCollection;
      Permissions = p.Permission;
    }

    /// <summary>
    /// Gets the current session cookie.
    /// </summary>
    public Cookie SessionCookie { get; private set; }

    /// <summary>
    /// Handles both rounds of the login handshake: the challenge reply to the first GET and the
    /// reply to the POST it sends. Any failure clears LoggedIn, Key and Salt. Success reads the
    /// permissions, keeps the session cookie and sets LoggedIn. LoginCompleted is raised once,
    /// after the final round.
    /// </summary>
    private void LoginCompletedCallback(object sender, ReadCompletedEventArgs e)
    {
      HttpStatusCode code = HttpStatusCode.OK;
      if (e.Error != null)
      {
        if (e.Error is WebException)
        {
          code = WebRequestReflectionUtils.GetStatusCode(e.Response);
          switch (code)
          {
            case System.Net.HttpStatusCode.Forbidden:
              {
                string hdr = e.Response.Headers["X-NI-AUTH-PARAMS"];
                if (!String.IsNullOrEmpty(hdr))
                {
                  string N = "";
                  string s = "";
                  string B = "";
                  string ss = "";
                  string[] parameters = hdr.Split(',');
                  foreach (string param in parameters)
                  {
                    //// re-split to handle strings with commas in them
                    string[] parts = param.Split(new char[] { '=' });
                    if (parts.Length < 2)
                      break;
                    if (parts.Length > 2)
                    {      // note that we guarantee parts.Length is only a minimum in previous if statement
                      for (int j = 2; j < parts.Length; ++j)
                        parts[1] += "=" + parts[j];
                      Array.Resize(ref parts, 2);
                    }
                    switch (parts[0])
                    {
                      //  Prime prime number index
                      case "N":
                        N = parts[1];
                        break;

                      //  Salt
                      case "s":
                        s = parts[1];
                        break;

                      //  Public key from server
                      case "B":
                        B = parts[1];
                        break;

                      //  Security strength
                      case "ss":
                        ss = parts[1];
                        break;
                    }
                  }
                  if (!String.IsNullOrEmpty(N) && !String.IsNullOrEmpty(s) && !String.IsNullOrEmpty(B) && !String.IsNullOrEmpty(ss))
                  {
                    // Salt is stored before the numeric checks, and the failure path below clears
                    // it again if any check fails.
                    Salt = Convert.FromBase64String(s);

                    int primeIdx = -1;
                    try
                    {
                      primeIdx = Int32.Parse(N);
                      if (primeIdx < PRIMES.Length)
                      {
                        BigInteger m_N = GetN(primeIdx);

                        BigInteger BI = new BigInteger(Convert.FromBase64String(B));
                        if (BI % m_N != 0)
                        {
                          BigInteger m_g = GetG(primeIdx);

                          BigInteger a = SRP.a();
                          BigInteger A = SRP.A(m_N, m_g, a);
                          BigInteger u = SRP.u(A, BI);
                          if (u != 0)
                          {
                            BigInteger k = SRP.k(m_N, m_g);
                            if (k != 0)
                            {
                              byte[] salt = Convert.FromBase64String(s);
                              // Username is lowercased to match GetPasswordHash, which also
                              // lowercases it before building the stored verifier.
                              BigInteger X = SRP.x(salt, Username.ToLower(), Password);
                              BigInteger Sc = SRP.Sc(m_N, m_g, BI, k, X, a, u);
                              byte[] K = SRP.K(Sc);

                              byte[] M = SRP.Mc(m_N, m_g, Username.ToLower(), salt, A, BI, K);
                              // Key is set before the POST is sent; a failed reply clears it when
                              // this callback runs again.
                              Key = K;

                              UriBuilder ub = new UriBuilder(Host);
                              ub.Path = "Login";
                              WebRequest req = CreateWebRequest(ub.Uri);
                              req.Method = "POST";
                              req.ContentType = "application/x-www-form-urlencoded";
                              req.BeginGetRequestStream((IAsyncResult ar) =>
                              {
                                Stream rs;
                                try
                                {
                                  rs = req.EndGetRequestStream(ar);
                                }
                                catch (Exception ex)
                                {
                                  // The POST never reached the server: complete as a failed request.
                                  OnReadCompleted(new ReadCompletedEventArgs(ex, null, e.UserState));
                                  return;
                                }
                                using (StreamWriter sw = new StreamWriter(rs))
                                {
                                  sw.Write("A=" + ToBase64URLString(A.GetBytes()));
                                  sw.Write("&M=" + ToBase64URLString(M));
                                  sw.Write("&ss=" + ss);
                                }
                          
                                // This RequestState has no userCallback, because the login result
                                // is reported through the LoginCompleted event.
                                req.BeginGetResponse(new AsyncCallback(RequestCallback), new RequestState { request = req, userState = (e.UserState as RequestState).userState, readCompletedCallback = new SendOrPostCallback(this.OnReadCompleted), callback = new ReadCompletedEventHandler(this.LoginCompletedCallback) });
                              }, null);

                              return; // saving the request to callback later
                            }
                          }
                        }
                      }
                    }
                    catch (Exception)
                    {
                    }
                  }
                }
                LoggedIn = false;
                Key = null;
                Salt = null;
              }
              break;

            default:
              LoggedIn = false;
              Key = null;
              Salt = null;
              break;
          }
        }
        else // cant connect to remote host
        {
          // An error with no HTTP reply, such as a refused connection, is reported as NotFound.
          code = HttpStatusCode.NotFound;
          LoggedIn = false;
          Key = null;
          Salt = null;
        }
      }
      else
      {
        //  Parse Permission set
        Stream s = e.Response.GetResponseStream();
        // Permissions are set before LoggedIn becomes true, so PermissionsChanged handlers raised
        // here still see LoggedIn as false.
        ReadPermissions(s);
        s.Close();

        // Extract cookies
        if (SessionCookie == null)
          SessionCookie = WebRequestReflectionUtils.GetCookies(e.Response)[_SESSION_COOKIE_NAME];

        LoggedIn = true;
      }

      // The event is raised while the busy flag is still set, so a handler that starts another
      // operation gets OperationInProgressException.
      if (LoginCompleted != null)
        LoginCompleted(this, new LoginCompletedEventArgs(code, (e.UserState as RequestState).userState));

      _operationInProgress = 0;
    }

    /// <summary>
    /// Logout of the server asynchronously.
    /// </summary>
    public void LogoutAsync(object userToken)
    {
      // When not logged in, this releases the flag and returns without raising LogoutCompleted.
      // Otherwise the Logout reply, whether success or failure, goes to LogoutCompletedCallback.
      if (Interlocked.CompareExchange(ref _operationInProgress, 1, 0) == 1)
        throw new OperationInProgressException();

      if (!LoggedIn)
      {
        _operationInProgress = 0;
        return;
      }

      UriBuilder ub = new UriBuilder(Host);
      ub.Path = "Logout";

      DoRequest(ub.Uri, userToken, new ReadCompletedEventHandler(this.LogoutCompletedCallback));
    }

    /// <summary>
    /// Logout of the server asynchronously.
    /// </summary>
    public void LogoutAsync()
    {
      LogoutAsync(null);
    }

    /// <summary>
    /// Runs the handler stored in the RequestState and closes the response afterwards, so a handler
    /// must finish reading the response before it returns.
    /// </summary>
    private void OnReadCompleted(object state)
    {
      ReadCompletedEventArgs e = (state as ReadCompletedEventArgs);
      (e.UserState as RequestState).callback.Invoke(this, e);
      if (e.Response != null)
        e.Response.Close();
    }

    /// <summary>
    /// Keeps both the error and the response of a WebException. That way a handler can read the
    /// status and the X-NI-AUTH-PARAMS header of a 403 while it still checks Error first.
    /// </summary>
    private static void RequestCallback(IAsyncResult ar)
    {
      RequestState state = ar.AsyncState as RequestState;
      WebResponse resp = null;
      Exception error = null;
      try
      {
        resp = state.request.EndGetResponse(ar);
      }
      catch (Exception e)
      {
        error = e;
        if (e is WebException)
          resp = (e as WebException).Response;
      }
      state.readCompletedCallback.Invoke(new ReadCompletedEventArgs(error, resp, state));
    }

    /// <summary>
    /// userCallback is set only for the key operations; login, logout and permission requests leave
    /// it null.
    /// </summary>
    private class RequestState
    {
      public object userState;
      public WebRequest request;
      public ReadCompletedEventHandler callback;
      public SendOrPostCallback readCompletedCallback;
      public AsyncCallback userCallback;
    }

    /// <summary>
    /// Both overloads build the request through CreateWebRequest, so the host check applies, and
    /// they turn off chunked transfer through the X-Appweb-Chunk-Transfer header. They differ only
    /// in whether a userCallback is stored.
    /// </summary>
    private void DoRequest(Uri uri, object userToken, ReadCompletedEventHandler callback)
    {
      WebRequest request = CreateWebRequest(uri);
      request.Headers["X-Appweb-Chunk-Transfer"] = "off";

      request.BeginGetResponse(new AsyncCallback(RequestCallback), new RequestState { userState = userToken, callback = callback, request = request, readCompletedCallback = new SendOrPostCallback(this.OnReadCompleted) });
    }

    private void DoRequest(Uri uri, object userToken, ReadCompletedEventHandler callback, AsyncCallback userCallback)
    {
      WebRequest request = CreateWebRequest(uri);
      request.Headers["X-Appweb-Chunk-Transfer"] = "off";

      request.BeginGetResponse(new AsyncCallback(RequestCallback), new RequestState { userState = userToken, callback = callback, request = request, userCallback = userCallback, readCompletedCallback = new SendOrPostCallback(this.OnReadCompleted) });
    }

    public class MismatchedDomainsException : Exception
    {
      public MismatchedDomainsException() { }
    }
    public WebRequest CreateWebRequest(Uri uri)
    {
      if (uri.Port != Host.Port || uri.Scheme != Host.Scheme || uri.Host != Host.Host)
        throw new MismatchedDomainsException();
      return new NIAuthHttpWebRequest(uri, this);
    }

    #endregion

    #region Primes & G's

    /// <summary>
    /// Each entry holds base64 N and g. The array index is the prime index written into stored
    /// password hashes and received in the "N" parameter, so the order of entries must stay fixed.
    /// </summary>
    private static readonly PrimeEntry[] PRIMES = new PrimeEntry[] {
      new PrimeEntry { NEnc = "ieJUvpnjDnS8CjQLseVMV6+bLPH2bNQLFVj1nVgSrCdErkLGUGhosubcgk6I7XoqM417RFquVMZvqgXMwggvoJyvy003qXK1bukOLlW1cRW6KLCzRBljPsMG6WeNbKqAatVX1MDHtc/d35B4q2ZJ/UXDzFCE2H/MbbJH7yylr2c=",
                gEnc = "Cw==", },
      new PrimeEntry { NEnc = "1XFmKuymyyba31KcEoWXHJco2eqggRxU9/ojMPPAkMaMRGw9WxIgEpfZGsxBOlY/ZciBaFWhbZd6gYK3AEYYEiW1N+noFDjBQyonPk3ZguElv9DgB8bv/bw9+U9o8DK1ScjJkrejEvoP2r9Bn6nANPd52l05digkV68v26fzb0c=",
                gEnc = "EQ==", },
      new PrimeEntry { NEnc = "iJWQ/xNLgaQM8A3XgQ4jmr4yOw4EQ8pcjQ2pJENouY9KfM5kjOGJdiOLnVYZqzDM6bk7wIVCBoO883dnWo4iXVvjsP1EPZ8fs9D2/u1bXtfcq7+ZWgvWGAmaiv9k2SAU8tq4W4ftseMg+CD1qtpGXylIxjWiR4GteZdgbFAS8Mc=",
                gEnc = "BQ==", },
      new PrimeEntry { NEnc = "5axg064+LI3qRPuYNbgpjlEqoFLpA6VMdJfHs4kJGo74Cl2o4E5JXwkceD26WxT6PzwhHZeqpDbJOgFHZ32OqLibrkDrLnL2pw3GDmoQ6lIPOLgUJjCmkrN35S+dXsFxMzXOLsZwz8JwojmjF+DwnRKCv+Uf49V378xvX7pg4hc=",
                gEnc = "BQ==", },
      new PrimeEntry { NEnc = "oOFpUEn0CdvWkCF3heD/etjalOiuis53GgbgIaNbh6JTKiFgs5qN1PuKXBIGhtQ9tmxj+JiZAUMzV5AylidbB1YN/l1DMq/7YZoD1nySkDwF0YS3aJMt+Q4S5PzHuoDazCI//ZzCL8nDG565Aunbgx+kQgr37dsYSdDY8rdOOVc=",
                gEnc = "BQ==", },
    };

    /// <summary>
    /// Decodes g on first use and caches it in the entry; a negative index gives null.
    /// </summary>
    private static BigInteger GetG(int i)
    {
      if (i < 0 || i > PRIMES.Length)
        return null;
      if (PRIMES[i].g == null)
        PRIMES[i].g = new BigInteger(Convert.FromBase64String(PRIMES[i].gEnc));
      return PRIMES[i].g;
    }

    /// <summary>
    /// Decodes N on first use and caches it in the entry, like GetG does for g.
    /// </summary>
    private static BigInteger GetN(int i)
    {
      if (i < 0 || i > PRIMES.Length)
        return null;
      if (PRIMES[i].N == null)
        PRIMES[i].N = new BigInteger(Convert.FromBase64String(PRIMES[i].NEnc));
      return PRIMES[i].N;
    }
    #endregion
    #region Revokation

    /// <summary>
    /// Gets the host desktop is logged into currently.
    /// </summary>
    public Uri Host { get; private set; }
    /// <summary>
    /// Gets whether we are logged in or not.
    /// </summary>
    public bool LoggedIn { get; private set; }
    /// <summary>
    /// Enumeration of possible states of the authentication host's expected security level.
    /// </summary>
    public enum BackendSecurityStatus
    {
      Undetermined,
      Installed,
      NotInstalled,
    }
    /// <summary>
    /// Gets the security status of the host we are authenticating with.
    /// </summary>
    public BackendSecurityStatus SecurityStatus { get; private set; }

    /// <summary>
    /// While true, the next Permissions assignment replaces the list without raising
    /// PermissionsChanged.
    /// </summary>
    private bool _initialPermissionUpdate = true;
    private Permission[] _Permissions = new Permission[0];
    /// <summary>
    /// Gets and sets the permissions the authenticated user has against the protected frontend.
    /// </summary>
    public Permission[] Permissions
    {
      get
      {
        return _Permissions;
      }
      private set
      {
        // Changes are judged by comparing IDs after sorting. For example, old [1,3] and new [3,1]
        // sort to the same list and raise nothing, while new [1,2] raises the event. With no old
        // permissions, any non-null new array, even an empty one, counts as a change.
        bool rev = _initialPermissionUpdate;    // _Permissions arbitrarily starts off as empty
        
        if(_initialPermissionUpdate)
          _initialPermissionUpdate = false;
        
        if(!rev) // no point in comparing first time through
        {
          if(value != null)
            Array.Sort(value, (x,y) => x.ID.CompareTo(y.ID));

          if(_Permissions.Length != 0 && value != null)
          {
            if(_Permissions.Length != value.Length)
              rev = true;
            else
              for(int i = 0; i < _Permissions.Length && !rev; ++i)
                if(_Permissions[i].ID != value[i].ID)
                  rev = true;
          }
          else if(value != null || _Permissions.Length != 0) // one is null or has data while the other doesn't
          {
            rev = true;
          }
        }
        // Null is stored as an empty array. The event arguments are built from the old list before
        // it is replaced, and the handler runs after the new list is in place.
        Permission[] newval = value == null ? new Permission[0] : value;
        var args = rev ? new PermissionsChangedEventArgs(_Permissions, newval) : null;
        _Permissions = newval;
        if(args != null && PermissionsChanged != null)
          PermissionsChanged(this, args); // Not reentrant!
      }
    }

    /// <summary>
    /// The name of the session cookie taken from login and open-key replies.
    /// </summary>
    private static readonly string _SESSION_COOKIE_NAME = "_appwebSessionId_";
    /// <summary>
    /// Marked volatile for the double-checked locking in CreateInstance.
    /// </summary>
    private static volatile NIAuthenticator _Instance;
    private static object _syncRoot = new object();
    /// <summary>
    /// Gets the singleton instance of NIAuthenticator.
    /// </summary>
    public static NIAuthenticator Instance
    {
      get
      {
        return _Instance;
      }
    }
    /// <summary>
    /// Exception thrown if a singleton instance has already been created and another one is attempted to be created.
    /// </summary>
    public class NIAuthSingletonException : Exception
    {
      public NIAuthSingletonException() { }
    }
    /// <summary>
    /// Creates the singleton instance of NIAuthenticator.
    /// </summary>
    /// <param name="hostUri">The Uri that the NIAuthenticator will monitor for authentication.</param>
    /// <returns>The new instance.</returns>
    public static NIAuthenticator CreateInstance(Uri hostUri)
    {
      // The second check inside the lock makes only one caller create the instance. Any later
      // call, including one that lost the race, throws NIAuthSingletonException instead of
      // returning the existing object.
      if (_Instance == null)
      {
        lock (_syncRoot)
        {
          if (_Instance == null)
          {
            _Instance = new NIAuthenticator(hostUri);
            return _Instance;
          }
        }
      }
      throw new NIAuthSingletonException();
    }

    public class InvalidCookieException : Exception
    {
      public InvalidCookieException() { }
    }

    /// <summary>
    /// Creates the singleton instance of NIAuthenticator.
    /// </summary>
    /// <param name="hostUri">The Uri that the NIAuthenticator will monitor for authentication.</param>
    /// <param name="username">Username to authenticate.</param>
    /// <param name="password">Password to authenticate.</param>
    /// <param name="cookieString">Cookie received from serviced being authenticated.</param>
    /// <returns></returns>
    public static NIAuthenticator CreateInstance(Uri hostUri, string cookieString, bool isNetscapeSpecFormat, string username, string password, string salt, string key)
    {
      if (_Instance == null)
      {
        lock (_syncRoot)
        {
          if (_Instance == null)
          {
            _Instance = new NIAuthenticator(hostUri, cookieString, isNetscapeSpecFormat, username, password, salt, key);
            return _Instance;
          }
        }
      }

      throw new NIAuthSingletonException();
    }

    /// <summary>
    /// Destroys the singleton NIAuthenticator instance.
    /// </summary>
    public static void Destroy()
    {
      // Only drops the static reference; the old object is not logged out or otherwise changed,
      // and CreateInstance can then run again.
      _Instance = null;
    }

    /// <summary>
    /// Holds 0 when free and 1 while an operation runs; every entry point claims it with
    /// Interlocked.CompareExchange.
    /// </summary>
    private int _operationInProgress;
    public class OperationInProgressException : Exception
    {
      public OperationInProgressException() { }
    }

    /// <summary>
    /// Gets the full permissions the user has on the machine.
    /// </summary>
    public void UpdatePermissions()
    {
      // The flag is released in GetAggregateUserPermissionsCallback once the request ends.
      if (Interlocked.CompareExchange(ref _operationInProgress, 1, 0) == 1)
        throw new OperationInProgressException();

      UpdatePermissionsHelper();
    }

    /// <summary>
    /// A parsable reply sets the permissions and marks the security backend Installed. An XML reply
    /// that does not deserialize (InvalidOperationException) or a failed request marks it
    /// NotInstalled. Either way the flag goes from 1 back to 0.
    /// </summary>
    private void GetAggregateUserPermissionsCallback(object sender, ReadCompletedEventArgs args)
    {
      if (args.Error == null)
      {
        var deserializer = new XmlSerializer(typeof(PermissionCollection));

        try
        {
          using (Stream stream = args.Response.GetResponseStream())
            Permissions = (deserializer.Deserialize(stream) as PermissionCollection).Permission;
          SecurityStatus = BackendSecurityStatus.Installed;
        }
        catch (InvalidOperationException)
        {
          SecurityStatus = BackendSecurityStatus.NotInstalled;
        }
      }
      else
      {
        SecurityStatus = BackendSecurityStatus.NotInstalled;
      }

      Interlocked.CompareExchange(ref _operationInProgress, 0, 1);
    }

    private void UpdatePermissionsHelper()
    {
      string user = CrossPlatformHelper.UrlEncode(Username);
      UriBuilder ub = new UriBuilder(Host);
      ub.Path = "LVWSAuthSvc/GetAggregateUserPermissions";
      // When not logged in, the username is left empty. String.Format has no placeholders here, so
      // it just returns the built string.
      ub.Query = String.Format("username=" + (LoggedIn ? user : ""));
      DoRequest(ub.Uri, null, new ReadCompletedEventHandler(this.GetAggregateUserPermissionsCallback));
    }

    /// <summary>
    /// Checks the current session with the server and refreshes the permissions.
    /// </summary>
    public void RefreshState()
    {
      // Does nothing when not logged in and then claims no flag. Otherwise any failure of GET
      // Login, including a 403 challenge, counts as a lost session: the state is cleared and
      // LogoutCompleted reports OK.
      if (LoggedIn)
      {
        if (Interlocked.CompareExchange(ref _operationInProgress, 1, 0) == 1)
          throw new OperationInProgressException();
        
        WebRequest req = CreateWebRequest((new UriBuilder(Host) { Path = "Login" }).Uri);
        req.BeginGetResponse((IAsyncResult ar) =>
        {
          try
          {
            req.EndGetResponse(ar).Close();
          }
          catch (Exception ex)
          {
            if (ex is WebException && ((WebException)ex).Response != null)
              ((WebException)ex).Response.Close();
            // Server is not aware of our session id.
            LoggedIn = false;
            Key = null;
            Salt = null;
            SessionCookie = null;

            if (LogoutCompleted != null)
              LogoutCompleted(this, new LogoutCompletedEventArgs(HttpStatusCode.OK, null));
          }
          // Runs after both outcomes, refreshing permissions and releasing the busy flag in its
          // callback.
          UpdatePermissionsHelper();
        }, null);
      }
    }

    private void InternalRevokeSession()
    {
      // This request comes from WebRequest.Create directly, not CreateWebRequest, so it skips the
      // host check and the authenticator's request type. It asks for the permissions of an empty
      // username.
      WebRequest req = WebRequest.Create((new UriBuilder(Host) { Path = "LVWSAuthSvc/GetAggregateUserPermissions", Query = "username=" }).Uri);
      req.BeginGetResponse((IAsyncResult ar) =>
      {
        HttpStatusCode code = HttpStatusCode.OK;
        try
        {
          WebResponse resp = req.EndGetResponse(ar);
          using (Stream stream = resp.GetResponseStream())
          {
            var deserializer = new XmlSerializer(typeof(PermissionCollection));
            // Permissions are replaced before the keys and LoggedIn are cleared, so
            // PermissionsChanged handlers still see the old login state.
            Permissions = (deserializer.Deserialize(stream) as PermissionCollection).Permission;

            EncryptKey = null;

            SessionCookie = null;
            Key = null;
            Salt = null;
            LoggedIn = false;
          }
        }
        catch (WebException we)
        {
          // On a failed request the session state is left as it was and only the status is
          // reported; an exception that is not a WebException is not caught here.
          code = WebRequestReflectionUtils.GetStatusCode(we.Response);
        }
        // want to wait to set _operationInProgress back to 0 until after the logoutcompleted finishes its callback
        if (LogoutCompleted != null)
          LogoutCompleted(this, new LogoutCompletedEventArgs(code, null));

        _operationInProgress = 0;
      }, null);
    }

    /// <summary>
    /// Revokes the current session and drops the keys held for it.
    /// </summary>
    public void RevokeSession()
    {
      // Does nothing when not logged in; otherwise it claims the flag, which InternalRevokeSession
      // releases.
      if (LoggedIn)
      {
        if (Interlocked.CompareExchange(ref _operationInProgress, 1, 0) == 1)
          throw new OperationInProgressException();

        InternalRevokeSession();
      }
    }

    /// <summary>
    /// Ignores the Logout reply, success or not, and clears local state through
    /// InternalRevokeSession; OnReadCompleted then closes the response.
    /// </summary>
    private void LogoutCompletedCallback(object sender, ReadCompletedEventArgs e)
    {
      InternalRevokeSession();
    }

    /// <summary>
    /// Maps a WebException to its response's status; no error, or any other kind of error, gives
    /// OK.
    /// </summary>
    private HttpStatusCode handleError(Exception e)
    {
      if (e != null)
        if (e is WebException)
          return WebRequestReflectionUtils.GetStatusCode((e as WebException).Response);

      return HttpStatusCode.OK;
    }

    #endregion
    ///<summary>
    /// Service begin calls to make authenticated web service calls using various protocols.
    ///</summary>
    public IAsyncResult BeginGetRequestStream(WebRequest request, AsyncCallback callback, object state)
    {
      // Adds the session cookie, when one is held, to the request's cookie container for its URI
      // before starting the call, so requests outside this class carry the session.
      if (SessionCookie != null)
        WebRequestReflectionUtils.GetCookieContainer(request).Add(request.RequestUri, SessionCookie);
      return request.BeginGetRequestStream(callback, state);
    }
    ///<summary>
    /// Service begin calls to make authenticated web service calls using various protocols.
    ///</summary>
    public IAsyncResult BeginGetRequestStream(HttpWebRequest request, AsyncCallback callback, object state)
    {
      // Forwards to the WebRequest overload.
      return BeginGetRequestStream((WebRequest) request, callback, state);
    }

    ///<summary>
    /// Service begin calls to make authenticated web service calls using various protocols.
    ///</summary>
    public IAsyncResult BeginGetResponse(WebRequest req, AsyncCallback callback, object state)
    {
      // Same cookie attachment as BeginGetRequestStream, before the response is requested.
      if (SessionCookie != null)
        WebRequestReflectionUtils.GetCookieContainer(req).Add(req.RequestUri, SessionCookie);
      return req.BeginGetResponse(callback, state);
    }
    ///<summary>
    /// Service begin calls to make authenticated web service calls using various protocols.
    ///</summary>
    public IAsyncResult BeginGetResponse(HttpWebRequest req, AsyncCallback callback, object state)
    {
      // Forwards to the WebRequest overload.
      return BeginGetResponse((WebRequest) req, callback, state);
    }

    /// <summary>
    /// A minimal IAsyncResult for the key operations. AsyncWaitHandle throws, so callers must use
    /// the callback rather than wait. CompletedSynchronously stays false even when Begin answers
    /// from a new thread without a request.
    /// </summary>
    private class AsyncResult : IAsyncResult
    {
      public AsyncResult(NIAuthenticator.AsyncOp op, object userState, HttpStatusCode code)
      {
        AsyncState = userState;
        CompletedSynchronously = false;
        IsCompleted = false;
        Code = code;
        Operation = op;
      }
      public object AsyncState { get; private set; }
      public System.Threading.WaitHandle AsyncWaitHandle { get { throw new NotSupportedException(); } }
      public bool CompletedSynchronously { get; private set; }
      public bool IsCompleted { get; private set; }
      public void setComplete() { IsCompleted = true; }
      public HttpStatusCode Code { get; private set; }
      public NIAuthenticator.AsyncOp Operation { get; private set; }
    }
    /// <summary>
    /// Tags each result so an End method rejects a result from the other key operation with
    /// ArgumentException.
    /// </summary>
    private enum AsyncOp
    {
      OpenEncryptKey, CloseEncryptKey
    }
  }
}
