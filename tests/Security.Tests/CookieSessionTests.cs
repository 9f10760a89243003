/*
 * Tests how an authenticator resumes a saved session cookie and how the process-wide instance is
 * created and destroyed. The boolean constructor argument picks the cookie format. false takes a
 * Set-Cookie style string and true takes a cookie-file line. The salt and key travel as Base64
 * strings.
 */
using System;
using System.Net;
using NationalInstruments.Security.Authentication.Client;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Resuming a session from a saved cookie, and the singleton.
    /// </summary>
    public class CookieSessionTests : ServerTest
    {
        /// <summary>
        /// A fixed address used by tests that only check parsing and the singleton and never await
        /// a reply.
        /// </summary>
        private static readonly Uri Host = new Uri("http://127.0.0.1:3580/");
        /// <summary>
        /// Passed as the saved salt and key in the Base64 form the constructor takes.
        /// </summary>
        private static readonly string Salt = Convert.ToBase64String(new byte[] { 1, 2, 3 });
        private static readonly string Key = Convert.ToBase64String(new byte[24]);

        [Fact]
        public void SetCookieStringResumesTheSession()
        {
            var login = LoggedIn();
            // Rebuilds a Set-Cookie style string from a live login's cookie, salt and key. This
            // lets a new authenticator skip the login exchange.
            var auth = new NIAuthenticator(Server.BaseUri, "_appwebSessionId_=" + login.SessionCookie.Value + "; path=/; HttpOnly", false, "admin", "secret", Convert.ToBase64String(login.Salt), Convert.ToBase64String(login.Key));
            var client = new NIAuthSvcClient(auth);

            var user = Await<GetUserCompletedEventArgs>(done =>
            {
                client.GetUserCompleted += (s, e) => done(e);
                client.GetUserAsync("admin");
            });

            // The GetUser call succeeding proves the server accepted the resumed session. The path
            // and HttpOnly attributes come from the cookie string.
            Assert.True(auth.LoggedIn);
            Assert.Equal("/", auth.SessionCookie.Path);
            Assert.True(auth.SessionCookie.HttpOnly);
            Assert.Equal(HttpStatusCode.OK, user.Code);
            Assert.Equal("admin", user.User.Name);
        }

        [Fact]
        public void NetscapeCookieLineResumesTheSession()
        {
            // Tab-separated cookie-file fields: domain with the HttpOnly prefix, subdomain flag,
            // path, secure flag, expiry, name and value.
            var auth = new NIAuthenticator(Host, "#HttpOnly_127.0.0.1\tFALSE\t/cfg\tFALSE\t0\t_appwebSessionId_\txyz", true, "admin", "secret", Salt, Key);

            Assert.Equal("_appwebSessionId_", auth.SessionCookie.Name);
            Assert.Equal("xyz", auth.SessionCookie.Value);
            Assert.Equal("/cfg", auth.SessionCookie.Path);
        }

        [Fact]
        public void UnparseableCookieThrows()
        {
            // Each of these strings yields no usable cookie, so construction throws rather than
            // leaving the session empty.
            Assert.Throws<NIAuthenticator.InvalidCookieException>(() => new NIAuthenticator(Host, "path=/; secure", false, "admin", "secret", Salt, Key));
            Assert.Throws<NIAuthenticator.InvalidCookieException>(() => new NIAuthenticator(Host, "a=b=c", false, "admin", "secret", Salt, Key));
            Assert.Throws<NIAuthenticator.InvalidCookieException>(() => new NIAuthenticator(Host, "# comment line", true, "admin", "secret", Salt, Key));
        }

        [Fact]
        public void SingletonIsCreatedOnceUntilDestroyed()
        {
            // Clears any instance left by an earlier test; without this, CreateInstance would
            // throw the singleton exception.
            NIAuthenticator.Destroy();
            var first = NIAuthenticator.CreateInstance(Host);

            Assert.Same(first, NIAuthenticator.Instance);
            Assert.Throws<NIAuthenticator.NIAuthSingletonException>(() => NIAuthenticator.CreateInstance(Host));
            NIAuthenticator.Destroy();
            Assert.Null(NIAuthenticator.Instance);
            // The overload that resumes from a cookie registers itself as the instance in the same
            // way.
            var resumed = NIAuthenticator.CreateInstance(Host, "_appwebSessionId_=abc", false, "admin", "secret", Salt, Key);
            Assert.Same(resumed, NIAuthenticator.Instance);
            NIAuthenticator.Destroy();
        }
    }
}
