using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Security.Tests
{
    /// <summary>
    /// A loopback host that answers each request with the same raw HTTP response. Given a number
    /// of answers, it stops listening as it takes the last one, so a later connection is refused.
    /// </summary>
    public sealed class CannedHost : IDisposable
    {
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);

        public CannedHost(string response, int answers = int.MaxValue)
        {
            _listener.Start();
            Uri = new Uri("http://127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port + "/");
            new Thread(() =>
            {
                try
                {
                    for (int i = 0; i < answers; ++i)
                    {
                        using (var client = _listener.AcceptTcpClient())
                        {
                            if (i + 1 == answers)
                                _listener.Stop();
                            var stream = client.GetStream();
                            SkipRequest(stream);
                            byte[] bytes = Encoding.ASCII.GetBytes(response);
                            stream.Write(bytes, 0, bytes.Length);
                        }
                    }
                }
                catch (Exception)
                {
                    // the listener was stopped
                }
            }) { IsBackground = true }.Start();
        }

        public Uri Uri { get; private set; }

        public void Dispose()
        {
            _listener.Stop();
        }

        /// <summary>
        /// Reads the request line, the headers and a body of Content-Length bytes.
        /// </summary>
        private static void SkipRequest(Stream stream)
        {
            var headers = new StringBuilder();
            while (!headers.ToString().EndsWith("\r\n\r\n"))
            {
                int c = stream.ReadByte();
                if (c < 0)
                    throw new EndOfStreamException();
                headers.Append((char)c);
            }
            int at = headers.ToString().IndexOf("Content-Length:", StringComparison.OrdinalIgnoreCase);
            int length = at < 0 ? 0 : int.Parse(headers.ToString().Substring(at + 15).Split('\r')[0].Trim());
            for (int i = 0; i < length; ++i)
                stream.ReadByte();
        }
    }
}
