// Stand-in for the device's web server: the listener, the sessions and the routing.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;

namespace Stubs.DeviceServer
{
    /// <summary>
    /// A session of the stand-in, kept under the cookie _appwebSessionId_. An anonymous session
    /// (User null) only holds an encryption key.
    /// </summary>
    public class Session
    {
        public string Id;
        public string User;
        public byte[] Key;
        public byte[] Salt;
        public byte[] EncryptKey;
    }

    /// <summary>
    /// One request as the services see it: path, query, body, form and session.
    /// </summary>
    public class Request
    {
        public HttpListenerContext Context;
        public string Path;
        public NameValueCollection Query;
        public byte[] Body;
        public Session Session;

        public string ContentType { get { return Context.Request.ContentType ?? ""; } }

        public bool LoggedIn { get { return Session != null && Session.User != null; } }

        public NameValueCollection Form
        {
            get { return HttpUtility.ParseQueryString(Encoding.UTF8.GetString(Body)); }
        }
    }

    /// <summary>
    /// Stand-in for the device's web server, on System.Net.HttpListener at http://127.0.0.1:PORT/.
    /// It holds an auth database, system-configuration items and certificates loaded from its data
    /// directory, and changes them in memory.
    /// </summary>
    public class DeviceServer : IDisposable
    {
        public const string SessionCookieName = "_appwebSessionId_";

        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, Session> _sessions = new Dictionary<string, Session>();
        private readonly object _lock = new object();
        private readonly AuthService _auth;
        private readonly SystemConfigService _config;
        private readonly CertificateService _certificates;
        private Thread _thread;

        public DeviceServer(int port, string dataDirectory)
        {
            Port = port;
            _auth = new AuthService(this, Path.Combine(dataDirectory, "authdb.xml"));
            _config = new SystemConfigService(Path.Combine(dataDirectory, "sysconfig.xml"));
            _certificates = new CertificateService(Path.Combine(dataDirectory, "builtin.pem"));
            _listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
        }

        public int Port { get; private set; }

        public Uri BaseUri { get { return new Uri(string.Format("http://127.0.0.1:{0}/", Port)); } }

        /// <summary>
        /// A loopback port that was free a moment ago.
        /// </summary>
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Start()
        {
            _listener.Start();
            _thread = new Thread(Serve) { IsBackground = true };
            _thread.Start();
        }

        public void Dispose()
        {
            if (_listener.IsListening)
                _listener.Stop();
            _listener.Close();
        }

        /// <summary>
        /// Forgets every session, as a restarted device does.
        /// </summary>
        public void DropSessions()
        {
            lock (_lock)
                _sessions.Clear();
        }

        public Session NewSession(HttpListenerResponse response)
        {
            var session = new Session { Id = Convert.ToBase64String(RandomBytes(18)).Replace('+', '-').Replace('/', '_') };
            _sessions[session.Id] = session;
            response.AppendHeader("Set-Cookie", SessionCookieName + "=" + session.Id + "; path=/");
            return session;
        }

        public void EndSession(Session session)
        {
            _sessions.Remove(session.Id);
        }

        public static byte[] RandomBytes(int length)
        {
            var bytes = new byte[length];
            using (var rng = new RNGCryptoServiceProvider())
                rng.GetBytes(bytes);
            return bytes;
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            try
            {
                var request = new Request
                {
                    Context = context,
                    Path = context.Request.Url.AbsolutePath.TrimEnd('/').ToLowerInvariant(),
                    Query = context.Request.QueryString,
                };
                using (var body = new MemoryStream())
                {
                    context.Request.InputStream.CopyTo(body);
                    request.Body = body.ToArray();
                }
                lock (_lock)
                {
                    var cookie = context.Request.Cookies[SessionCookieName];
                    Session session;
                    if (cookie != null && _sessions.TryGetValue(cookie.Value, out session))
                        request.Session = session;
                    Route(request);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                Reply(context.Response, 500, null, null);
            }
        }

        private void Route(Request request)
        {
            var response = request.Context.Response;
            if (request.Path.StartsWith("/nisysapi/"))
                _config.Handle(request);
            else if (request.Path.StartsWith("/certmgt/"))
            {
                if (!request.LoggedIn)
                    Reply(response, 403, null, null);
                else
                    _certificates.Handle(request);
            }
            else if (!_auth.Handle(request))
                Reply(response, 404, null, null);
        }

        public static void Reply(HttpListenerResponse response, int status, string contentType, byte[] body)
        {
            response.StatusCode = status;
            if (contentType != null)
                response.ContentType = contentType;
            body = body ?? new byte[0];
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.OutputStream.Close();
        }

        public static void ReplyXml(HttpListenerResponse response, string xml)
        {
            Reply(response, 200, "text/xml; charset=utf-8", Encoding.UTF8.GetBytes(xml));
        }

        /// <summary>
        /// The parts of a multipart/form-data body by their names. A boundary line counts only at
        /// the start of the body or after a line break (RFC 2046), and a part's content ends before
        /// that line break.
        /// </summary>
        public static Dictionary<string, byte[]> ReadMultipart(Request request, Dictionary<string, string> fileNames = null)
        {
            var parts = new Dictionary<string, byte[]>();
            string boundary = request.ContentType.Substring(request.ContentType.IndexOf("boundary=") + "boundary=".Length).Trim('"');
            byte[] body = request.Body;
            byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            var starts = new List<int>();
            for (int i = IndexOf(body, delimiter, 0); i >= 0; i = IndexOf(body, delimiter, i + delimiter.Length))
                if (i == 0 || (i >= 2 && body[i - 2] == '\r' && body[i - 1] == '\n'))
                    starts.Add(i);
            for (int p = 0; p + 1 < starts.Count; ++p)
            {
                int headerStart = starts[p] + delimiter.Length + 2;
                int contentStart = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), headerStart) + 4;
                int contentEnd = starts[p + 1] - 2;
                string headers = Encoding.UTF8.GetString(body, headerStart, contentStart - headerStart);
                string name = HeaderValue(headers, "name");
                parts[name] = body.Skip(contentStart).Take(Math.Max(0, contentEnd - contentStart)).ToArray();
                if (fileNames != null)
                    fileNames[name] = HeaderValue(headers, "filename");
            }
            return parts;
        }

        private static string HeaderValue(string headers, string key)
        {
            int at = headers.IndexOf(" " + key + "=\"");
            if (at < 0)
                return null;
            at += key.Length + 3;
            return headers.Substring(at, headers.IndexOf('"', at) - at);
        }

        private static int IndexOf(byte[] data, byte[] pattern, int start)
        {
            for (int i = start; i <= data.Length - pattern.Length; ++i)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                    ++j;
                if (j == pattern.Length)
                    return i;
            }
            return -1;
        }
    }
}
