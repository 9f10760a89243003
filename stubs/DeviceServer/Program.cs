// Stand-in for the device's web server: its command line.
using System;
using System.IO;
using System.Threading;

namespace Stubs.DeviceServer
{
    /// <summary>
    /// Starts the stand-in: DeviceServer.exe [--port 3580] [--data DIRECTORY].
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 3580;
            string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port")
                    port = int.Parse(args[i + 1]);
                else if (args[i] == "--data")
                    data = args[i + 1];
                else
                {
                    Console.Error.WriteLine("usage: DeviceServer.exe [--port PORT] [--data DIRECTORY]");
                    return 2;
                }
            }

            using (var server = new DeviceServer(port, data))
            {
                server.Start();
                Console.WriteLine("Listening on http://127.0.0.1:{0}/", port);
                new ManualResetEvent(false).WaitOne();
            }
            return 0;
        }
    }
}
