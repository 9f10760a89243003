/*
 * Runs each asynchronous client call to completion before starting the next: every completion
 * handler sets the one shared AutoResetEvent and Main blocks on it right after the call. Sign-in
 * must finish first, because the item search and the certificate manager both use the signed-in
 * authenticator; sign-out comes last.
 */
using System;
using System.Linq;
using System.Threading;
using NationalInstruments.Config.Certificates;
using NationalInstruments.Security.Authentication.Client;
using NationalInstruments.SystemApi;

namespace Example
{
    /// <summary>
    /// Signs in to a device, prints the user's permissions, its item URIs and its certificates,
    /// then signs out. Usage: Example.exe HOST USER PASSWORD, e.g. http://127.0.0.1:3580/ admin secret.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: Example.exe HOST USER PASSWORD");
                // Exit codes: 2 for bad arguments, 1 for a failed sign-in, 0 when every step
                // finished.
                return 2;
            }

            var host = new Uri(args[0]);
            var auth = new NIAuthenticator(host) { Username = args[1], Password = args[2] };
            // An AutoResetEvent resets itself as each WaitOne returns, so the same event can gate
            // each of the four steps.
            var done = new AutoResetEvent(false);

            LoginCompletedEventArgs login = null;
            // The handler stores e before calling Set, so login is assigned by the time WaitOne
            // returns.
            auth.LoginCompleted += (s, e) => { login = e; done.Set(); };
            auth.LoginAsync();
            done.WaitOne();
            // Success is judged by LoggedIn; the status code is only printed on failure.
            if (!auth.LoggedIn)
            {
                Console.Error.WriteLine("Login failed: {0}", login.Code);
                return 1;
            }
            Console.WriteLine("Logged in as {0}; permissions: {1}", auth.Username, string.Join(", ", auth.Permissions.Select(p => p.Name)));

            var framework = new mxSysFramework(new NIAuthAuthenticator(auth));
            framework.SearchForItemNames(host.GetLeftPart(UriPartial.Authority), (uris, result, state) =>
            {
                Console.WriteLine("Items ({0}):", result);
                foreach (string uri in uris)
                    Console.WriteLine("  {0}", uri);
                done.Set();
            }, null);
            done.WaitOne();

            var certificates = new CertificateManager(auth);
            certificates.GetCertificatesCompleted += (s, e) =>
            {
                if (e.Error != null)
                    Console.WriteLine("Certificates: {0}", e.Error.Message);
                else
                {
                    Console.WriteLine("Certificates ({0}):", e.Certificates.Count());
                    foreach (var certificate in e.Certificates)
                        Console.WriteLine("  {0} {1} ({2})", certificate.ID, certificate.Subject, certificate.Type);
                }
                done.Set();
            };
            certificates.GetCertificatesAsync(null);
            done.WaitOne();

            // The handler is attached before LogoutAsync, so it is in place whenever the event
            // fires.
            auth.LogoutCompleted += (s, e) => done.Set();
            auth.LogoutAsync();
            done.WaitOne();
            Console.WriteLine("Logged out");
            return 0;
        }
    }
}
