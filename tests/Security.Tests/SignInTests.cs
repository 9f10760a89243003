/*
 * Tests sign-in, sign-out, permissions, the encryption key and authenticated requests against the
 * device server and against a host that returns a fixed response. Events are raised away from the
 * test thread, so they are collected through Await or a BlockingCollection. Idle is called before
 * the next step whenever the authenticator must have finished its current operation.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Serialization;
using NationalInstruments.Security.Authentication.Client;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// NIAuthenticator against the stand-in device server.
    /// </summary>
    public class SignInTests : ServerTest
    {
        [Fact]
        public void LoginWithTheRightPasswordOpensASession()
        {
            var auth = LoggedIn();

            Assert.True(auth.LoggedIn);
            // Names are sorted before comparing, so the order the server returns permissions in
            // does not matter.
            Assert.Equal(new[] { "GetSystemConfiguration", "ManageCertificates", "ManageUsers", "SetSystemConfiguration" }, auth.Permissions.Select(p => p.Name).OrderBy(n => n));
            Assert.Equal("_appwebSessionId_", auth.SessionCookie.Name);
            Assert.True(auth.Key.Length >= 24);
            // A successful login leaves a session key of at least 24 bytes and a 16-byte salt.
            Assert.Equal(16, auth.Salt.Length);
        }

        [Fact]
        public void LoginWithAWrongPasswordIsForbidden()
        {
            var auth = new NIAuthenticator(Server.BaseUri) { Username = "Admin", Password = "wrong" };
            var result = Await<LoginCompletedEventArgs>(done =>
            {
                auth.LoginCompleted += (s, e) => done(e);
                // The user state passed to LoginAsync comes back in the completion arguments even
                // when the login fails.
                auth.LoginAsync("token");
            });

            Assert.Equal(HttpStatusCode.Forbidden, result.Code);
            Assert.Equal("token", result.UserState);
            Assert.False(auth.LoggedIn);
            Assert.Null(auth.Key);
        }

        /// <summary>
        /// An SRP challenge for the user or the encryption key, answered once by a host that then
        /// refuses the connection of the answering POST.
        /// </summary>
        private const string Challenge = "HTTP/1.1 403 Forbidden\r\nX-NI-AUTH-PARAMS: N=0,s=AAAAAAAAAAAAAAAAAAAAAA==,B=Ag==,ss=t\r\n" +
            "Content-Length: 0\r\nConnection: close\r\n\r\n";

        [Fact]
        public void SignInEndsWhenItsAnswerCannotBeSent()
        {
            LoginCompletedEventArgs login;
            Exception openKey;
            NIAuthenticator auth;
            // The host answers the challenge and stops listening. The POST that answers the
            // challenge is refused, and the login completes with NotFound instead of hanging.
            using (var host = new CannedHost(Challenge, 1))
            {
                auth = new NIAuthenticator(host.Uri) { Username = "admin", Password = "secret" };
                login = Await<LoginCompletedEventArgs>(done =>
                {
                    auth.LoginCompleted += (s, e) => done(e);
                    auth.LoginAsync();
                });
                // Waits for the authenticator to finish before the host is disposed.
                Idle(auth);
            }
            using (var host = new CannedHost(Challenge, 1))
            {
                var keyAuth = new NIAuthenticator(host.Uri);
                // In the Begin/End pattern the failure surfaces from EndOpenEncryptKey. It is
                // caught and handed to done so the test can inspect it.
                openKey = Await<Exception>(done => keyAuth.BeginOpenEncryptKey(ar =>
                {
                    try { keyAuth.EndOpenEncryptKey(ar); done(null); }
                    catch (Exception e) { done(e); }
                }, null));
            }

            Assert.Equal(HttpStatusCode.NotFound, login.Code);
            Assert.False(auth.LoggedIn);
            // Opening the key fails in the same way, reported as an operation-failed exception
            // carrying NotFound.
            Assert.Equal(HttpStatusCode.NotFound, Assert.IsType<NIAuthenticator.NIAuthOperationFailedException>(openKey).Code);
        }

        [Fact]
        public void LogoutEndsTheSession()
        {
            var auth = LoggedIn();
            var result = Await<LogoutCompletedEventArgs>(done =>
            {
                auth.LogoutCompleted += (s, e) => done(e);
                auth.LogoutAsync();
            });

            Assert.Equal(HttpStatusCode.OK, result.Code);
            Assert.False(auth.LoggedIn);
            // Logout clears the permissions and the session cookie as well as the logged-in flag.
            Assert.Empty(auth.Permissions);
            Assert.Null(auth.SessionCookie);
        }

        [Fact]
        public void PermissionsFollowTheServer()
        {
            // The operator starts with GetSystemConfiguration only. The service call below grants
            // SetSystemConfiguration, and UpdatePermissions reports the old and new sets.
            var auth = LoggedIn("operator", "operator");
            var changes = new BlockingCollection<PermissionsChangedEventArgs>();
            // The handler stays subscribed, so the later clearing of permissions also arrives in
            // changes.
            auth.PermissionsChanged += (s, e) => changes.Add(e);
            var client = new NIAuthSvcClient(auth);
            var user = Await<GetUser3CompletedEventArgs>(done => { client.GetUser3Completed += (s, e) => done(e); client.GetUser3Async("operator"); }).User;
            user.Permissions.Permission.Add("SetSystemConfiguration");
            Await<SetUser3CompletedEventArgs>(done => { client.SetUser3Completed += (s, e) => done(e); client.SetUser3Async(user); });

            auth.UpdatePermissions();
            PermissionsChangedEventArgs update;
            Assert.True(changes.TryTake(out update, Timeout));
            Assert.Equal(new[] { "GetSystemConfiguration" }, update.OldPermissions.Select(p => p.Name));
            Assert.Contains("SetSystemConfiguration", update.NewPermissions.Select(p => p.Name));

            // Waits for the update to finish before sessions are dropped on the server.
            // RefreshState then finds the session gone, raises a logout, and clears the
            // permissions.
            Idle(auth);
            Server.DropSessions();
            var logout = new BlockingCollection<LogoutCompletedEventArgs>();
            auth.LogoutCompleted += (s, e) => logout.Add(e);
            auth.RefreshState();
            LogoutCompletedEventArgs forgotten;
            PermissionsChangedEventArgs cleared;
            Assert.True(logout.TryTake(out forgotten, Timeout));
            Assert.True(changes.TryTake(out cleared, Timeout));
            Assert.False(auth.LoggedIn);
            Assert.Empty(cleared.NewPermissions);

            // Content-Length 8 matches the eight characters of "not xml!". A body that cannot be
            // parsed as XML leaves SecurityStatus at NotInstalled.
            using (var host = new CannedHost("HTTP/1.1 200 OK\r\nContent-Type: text/xml\r\nContent-Length: 8\r\nConnection: close\r\n\r\nnot xml!"))
            {
                var unreadable = new NIAuthenticator(host.Uri);
                unreadable.UpdatePermissions();
                Idle(unreadable);
                Assert.Equal(NIAuthenticator.BackendSecurityStatus.NotInstalled, unreadable.SecurityStatus);
            }
        }

        [Fact]
        public void RevokeSessionDropsTheKeys()
        {
            var auth = LoggedIn();
            var result = Await<LogoutCompletedEventArgs>(done =>
            {
                auth.LogoutCompleted += (s, e) => done(e);
                // RevokeSession reports through LogoutCompleted and also drops the key and the
                // cookie.
                auth.RevokeSession();
            });

            Assert.Equal(HttpStatusCode.OK, result.Code);
            Assert.False(auth.LoggedIn);
            Assert.Null(auth.Key);
            Assert.Null(auth.SessionCookie);
        }

        [Fact]
        public void EncryptionKeyOpensAndCloses()
        {
            var auth = new NIAuthenticator(Server.BaseUri);
            // The key opens without a login, and it brings a session cookie with it.
            byte[] key = Await<byte[]>(done => auth.BeginOpenEncryptKey(ar => done(auth.EndOpenEncryptKey(ar)), null));

            Assert.True(key.Length >= 24);
            // EncryptKey returns the same array instance that EndOpenEncryptKey returned.
            Assert.Same(key, auth.EncryptKey);
            Assert.NotNull(auth.SessionCookie);

            // Closing the key clears both the key and the cookie.
            Await<bool>(done => auth.BeginCloseEncryptKey(ar => { auth.EndCloseEncryptKey(ar); done(true); }, null));
            Assert.Null(auth.EncryptKey);
            Assert.Null(auth.SessionCookie);
        }

        [Fact]
        public void AuthenticatedRequestsCarryTheSessionCookie()
        {
            var auth = LoggedIn("operator", "operator");
            // The request is created against the server's base URI, so it carries the operator's
            // session cookie. The reply lists only the Everyone group.
            WebRequest request = auth.CreateWebRequest(new Uri(Server.BaseUri, "LVWSAuthSvc/GetUserGroups"));
            var groups = Await<GroupCollection>(done => auth.BeginGetResponse(request, ar =>
            {
                using (var stream = request.EndGetResponse(ar).GetResponseStream())
                    done((GroupCollection)new XmlSerializer(typeof(GroupCollection)).Deserialize(stream));
            }, null));

            Assert.Equal(new[] { "Everyone" }, groups.Group.Select(g => g.Name));
            // A URI that names the same port under the host name localhost is treated as another
            // domain, so no cookie-bearing request is built for it.
            Assert.Throws<NIAuthenticator.MismatchedDomainsException>(() => auth.CreateWebRequest(new Uri("http://localhost:" + Server.Port + "/Login")));
        }
    }
}
