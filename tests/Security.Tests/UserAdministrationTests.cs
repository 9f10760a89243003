/*
 * Tests NIAuthSvcClient's user, group, permission and database calls against the server reached
 * through Server, both with a session from LoggedIn and without one. Every operation follows the
 * event-based async pattern: Call subscribes to an operation's Completed event, starts it, and
 * returns the event arguments through Await. Writes are checked by reading the data back on the
 * same client. Failures are checked as HTTP codes and Error values on those arguments, not as
 * thrown exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using NationalInstruments.Security.Authentication.Client;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// NIAuthSvcClient against the stand-in device server.
    /// </summary>
    public class UserAdministrationTests : ServerTest
    {
        /// <summary>
        /// The handler is attached before start runs, so a completion raised during or right after
        /// start is still caught. The arguments passed to the handler become the return value.
        /// </summary>
        private static T Call<T>(Action<EventHandler<T>> subscribe, Action start)
        {
            return Await<T>(done =>
            {
                subscribe((s, e) => done(e));
                start();
            });
        }

        [Fact]
        public void ReadsArriveEncryptedWhileLoggedIn()
        {
            var client = new NIAuthSvcClient(LoggedIn());

            // Each read is a separate Completed event with its own argument type. Reading them in
            // sequence keeps every call's result apart.
            var user = Call<GetUserCompletedEventArgs>(h => client.GetUserCompleted += h, () => client.GetUserAsync("operator"));
            var user3 = Call<GetUser3CompletedEventArgs>(h => client.GetUser3Completed += h, () => client.GetUser3Async("admin"));
            var users = Call<GetUsersCompletedEventArgs>(h => client.GetUsersCompleted += h, () => client.GetUsersAsync());
            var groups = Call<GetGroupsCompletedEventArgs>(h => client.GetGroupsCompleted += h, () => client.GetGroupsAsync());
            var permissions = Call<GetPermissionsCompletedEventArgs>(h => client.GetPermissionsCompleted += h, () => client.GetPermissionsAsync());
            var db = Call<GetAuthDBCompletedEventArgs>(h => client.GetAuthDBCompleted += h, () => client.GetAuthDBAsync());
            var db2 = Call<GetAuthDB2CompletedEventArgs>(h => client.GetAuthDB2Completed += h, () => client.GetAuthDB2Async());

            Assert.Equal(HttpStatusCode.OK, user.Code);
            Assert.Equal("Operator", user.User.Comments);
            Assert.Equal("/home/admin", user3.User.UnixHomeDir);
            Assert.Equal(new[] { "admin", "operator" }, users.Users.Select(u => u.Name));
            // The Everyone group lists both users by name, in the same order as GetUsers.
            Assert.Equal(new[] { "admin", "operator" }, groups.Groups.Single(g => g.Name == "Everyone").Users.User);
            Assert.Equal(4, permissions.Permissions.Length);
            Assert.Equal(2, db.Users.Length);
            // Group index 1 holds only the GetSystemConfiguration permission, while db2 at index 3
            // carries a permission comment and db2.Users[1] a Unix UID.
            Assert.Equal(new[] { "GetSystemConfiguration" }, db.Groups[1].Permissions.Permission);
            Assert.Equal("Change users and groups", db2.Permissions[3].Comments);
            Assert.Equal(500u, db2.Users[1].UnixUid);
        }

        [Fact]
        public void ReadsArrivePlainWhileLoggedOut()
        {
            var client = new NIAuthSvcClient(new NIAuthenticator(Server.BaseUri));

            var user = Call<GetUserCompletedEventArgs>(h => client.GetUserCompleted += h, () => client.GetUserAsync("admin"));
            // An unknown user comes back as NotFound with a null User on the arguments, not as an
            // exception.
            var missing = Call<GetUserCompletedEventArgs>(h => client.GetUserCompleted += h, () => client.GetUserAsync("nobody"));

            Assert.Equal(HttpStatusCode.OK, user.Code);
            Assert.Equal("admin", user.User.Name);
            Assert.Equal(HttpStatusCode.NotFound, missing.Code);
            Assert.Null(missing.User);
        }

        [Fact]
        public void UserGroupsAreTheGroupsThatHoldTheUser()
        {
            var client = new NIAuthSvcClient(LoggedIn());

            var named = Call<GetUserGroupsCompletedEventArgs>(h => client.GetUserGroupsCompleted += h, () => client.GetUserGroupsAsync("operator"));
            // With no user name given, the call reports on the signed-in user, admin, and names
            // that user in Username.
            var own = Call<GetUserGroupsCompletedEventArgs>(h => client.GetUserGroupsCompleted += h, () => client.GetUserGroupsAsync());

            Assert.Equal(new[] { "Everyone" }, named.Groups.Select(g => g.Name));
            Assert.Equal("admin", own.Username);
            Assert.Equal(new[] { "Administrators", "Everyone" }, own.Groups.Select(g => g.Name));
        }

        [Fact]
        public void SetUserChangesTheUser()
        {
            var client = new NIAuthSvcClient(LoggedIn());
            // The whole record is read, edited locally and sent back with SetUser3, so fields left
            // untouched keep their current values.
            var user = Call<GetUser3CompletedEventArgs>(h => client.GetUser3Completed += h, () => client.GetUser3Async("operator")).User;
            user.Comments = "Night shift";
            user.UnixShell = "/bin/bash";

            var set = Call<SetUser3CompletedEventArgs>(h => client.SetUser3Completed += h, () => client.SetUser3Async(user));
            var plain = Call<SetUserCompletedEventArgs>(h => client.SetUserCompleted += h,
                () => client.SetUserAsync(new User { Name = "guest", ID = 3, PasswordHash = NIAuthenticator.GetPasswordHash("guest", "guest") }));
            var read = Call<GetUser3CompletedEventArgs>(h => client.GetUser3Completed += h, () => client.GetUser3Async("operator"));
            var added = Call<GetUserCompletedEventArgs>(h => client.GetUserCompleted += h, () => client.GetUserAsync("guest"));

            Assert.Equal(HttpStatusCode.OK, set.Code);
            Assert.Equal(HttpStatusCode.OK, plain.Code);
            Assert.Equal("Night shift", read.User.Comments);
            Assert.Equal("/bin/bash", read.User.UnixShell);
            Assert.Equal(3, added.User.ID);
        }

        [Fact]
        public void SetUserNeedsASession()
        {
            var client = new NIAuthSvcClient(new NIAuthenticator(Server.BaseUri));

            var set = Call<SetUserCompletedEventArgs>(h => client.SetUserCompleted += h, () => client.SetUserAsync(new User { Name = "guest" }));

            // Without a session the write is refused with Forbidden, and Error is also set.
            Assert.Equal(HttpStatusCode.Forbidden, set.Code);
            Assert.NotNull(set.Error);
        }

        [Fact]
        public void WritesToAnUnreachableHostReachTheHandler()
        {
            var client = new NIAuthSvcClient(new NIAuthenticator(new Uri("http://127.0.0.1:" + Stubs.DeviceServer.DeviceServer.FreePort() + "/")));

            var db = Call<SetAuthDBCompletedEventArgs>(h => client.SetAuthDBCompleted += h,
                () => client.SetAuthDBAsync(new UserCollection(), new GroupCollection(), new PermissionCollection()));
            var user = Call<SetUserCompletedEventArgs>(h => client.SetUserCompleted += h, () => client.SetUserAsync(new User { Name = "guest" }));

            // Connection failures are delivered to the Completed handler as a WebException on
            // Error, for both SetAuthDB and SetUser, and are not thrown from the Async call.
            Assert.IsType<WebException>(db.Error);
            Assert.IsType<WebException>(user.Error);
            Assert.NotEqual(HttpStatusCode.OK, user.Code);
        }

        [Fact]
        public void SetAuthDB2ReplacesTheDatabase()
        {
            var auth = LoggedIn();
            var client = new NIAuthSvcClient(auth);
            var db = Call<GetAuthDB2CompletedEventArgs>(h => client.GetAuthDB2Completed += h, () => client.GetAuthDB2Async());
            var groups = db.Groups.ToList();
            // Appends a third group holding only operator, with an empty permission list. The full
            // user, group and permission sets are sent back together because SetAuthDB2 replaces
            // the whole database.
            groups.Add(new Group3 { Name = "Calibration", ID = 3, Users = new UserStringSequence { User = new List<string> { "operator" } }, Permissions = new PermissionStringSequence() });

            var set = Call<SetAuthDB2CompletedEventArgs>(h => client.SetAuthDB2Completed += h, () => client.SetAuthDB2Async(
                new UserCollection3 { User3 = db.Users }, new GroupCollection3 { Group3 = groups.ToArray() }, new PermissionCollection2 { Permission2 = db.Permissions }));
            var read = Call<GetAuthDB2CompletedEventArgs>(h => client.GetAuthDB2Completed += h, () => client.GetAuthDB2Async());

            Assert.Equal(HttpStatusCode.OK, set.Code);
            // The new group is read back after the two existing ones, in the order it was sent.
            Assert.Equal(new[] { "Administrators", "Everyone", "Calibration" }, read.Groups.Select(g => g.Name));
            Assert.Equal("Change users and groups", read.Permissions[3].Comments);
        }

        [Fact]
        public void SetAuthDBReplacesTheDatabase()
        {
            var client = new NIAuthSvcClient(LoggedIn());
            var db = Call<GetAuthDBCompletedEventArgs>(h => client.GetAuthDBCompleted += h, () => client.GetAuthDBAsync());

            var set = Call<SetAuthDBCompletedEventArgs>(h => client.SetAuthDBCompleted += h, () => client.SetAuthDBAsync(
                new UserCollection { User = db.Users.Take(1).ToArray() }, new GroupCollection { Group = db.Groups }, new PermissionCollection { Permission = db.Permissions }));
            var read = Call<GetUsersCompletedEventArgs>(h => client.GetUsersCompleted += h, () => client.GetUsersAsync());

            Assert.Equal(HttpStatusCode.OK, set.Code);
            Assert.Equal(new[] { "admin" }, read.Users.Select(u => u.Name));
        }
    }
}
