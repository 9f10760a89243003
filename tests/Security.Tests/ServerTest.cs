using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using NationalInstruments.Security.Authentication.Client;
using Stubs.DeviceServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Security.Tests
{
    /// <summary>
    /// Starts a fresh stand-in device server, with its shipped data, for each test.
    /// </summary>
    public abstract class ServerTest : IDisposable
    {
        protected static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);
        protected readonly DeviceServer Server;

        protected ServerTest()
        {
            Server = new DeviceServer(DeviceServer.FreePort(), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data"));
            Server.Start();
        }

        public void Dispose()
        {
            Server.Dispose();
        }

        protected static string TestData(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TestData", name);
        }

        /// <summary>
        /// Starts an asynchronous call on a thread-pool thread (no SynchronizationContext) and
        /// waits for the value that its completion hands to done.
        /// </summary>
        protected static T Await<T>(Action<Action<T>> start)
        {
            var done = new TaskCompletionSource<T>();
            Task.Run(() =>
            {
                try
                {
                    start(value => done.TrySetResult(value));
                }
                catch (Exception e)
                {
                    done.TrySetException(e);
                }
            });
            Assert.True(done.Task.Wait(Timeout), "no completion within the timeout");
            return done.Task.Result;
        }

        protected NIAuthenticator LoggedIn(string user = "admin", string password = "secret")
        {
            var auth = new NIAuthenticator(Server.BaseUri) { Username = user, Password = password };
            var result = Await<LoginCompletedEventArgs>(done =>
            {
                auth.LoginCompleted += (s, e) => done(e);
                auth.LoginAsync();
            });
            Assert.Equal(System.Net.HttpStatusCode.OK, result.Code);
            Idle(auth);
            return auth;
        }

        /// <summary>
        /// Waits until the authenticator has marked its operation done, which it does only after
        /// the completion event has run.
        /// </summary>
        protected static void Idle(NIAuthenticator auth)
        {
            var busy = typeof(NIAuthenticator).GetField("_operationInProgress", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.True(SpinWait.SpinUntil(() => (int)busy.GetValue(auth) == 0, Timeout));
        }
    }
}
