// Stand-in for the device's web server: sign-in (SRP), the encryption key and user administration.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using Mono.Math;
using NationalInstruments.Security.Authentication.Client;
using NationalInstruments.Security.Cryptography;

namespace Stubs.DeviceServer
{
    /// <summary>
    /// The paths /Login, /Logout, /openkey, /OpenKey, /closekey and /LVWSAuthSvc/*, answered from an
    /// auth database (AuthDB2) loaded from a file.
    /// </summary>
    public class AuthService
    {
        /// <summary>
        /// An SRP exchange that the server has opened with a 403 and waits to see answered.
        /// </summary>
        private class Challenge
        {
            public string User;
            public int PrimeIndex;
            public byte[] Salt;
            public BigInteger v, b, B;
        }

        private const string AuthParamsHeader = "X-NI-AUTH-PARAMS";
        private readonly DeviceServer _server;
        private readonly Dictionary<string, Challenge> _challenges = new Dictionary<string, Challenge>();
        private AuthDB2 _db;

        public AuthService(DeviceServer server, string dataFile)
        {
            _server = server;
            using (var stream = File.OpenRead(dataFile))
                _db = (AuthDB2)new XmlSerializer(typeof(AuthDB2)).Deserialize(stream);
        }

        public bool Handle(Request request)
        {
            var response = request.Context.Response;
            bool post = request.Context.Request.HttpMethod == "POST";
            switch (request.Path)
            {
                case "/login":
                    if (post)
                        Verify(request, false);
                    else if (request.LoggedIn)
                        DeviceServer.Reply(response, 200, "text/xml; charset=utf-8", Serialize(Permissions(request.Session.User)));
                    else
                        OpenChallenge(request, request.Query["username"] ?? "");
                    return true;
                case "/logout":
                    if (request.Session != null)
                        _server.EndSession(request.Session);
                    DeviceServer.Reply(response, 200, null, null);
                    return true;
                case "/openkey":
                    if (post)
                        Verify(request, true);
                    else
                        OpenChallenge(request, null);
                    return true;
                case "/closekey":
                    if (request.Session != null)
                        request.Session.EncryptKey = null;
                    DeviceServer.Reply(response, 200, null, null);
                    return true;
                case "/lvwsauthsvc/getaggregateuserpermissions":
                    string name = request.Query["username"];
                    DeviceServer.Reply(response, 200, "text/xml; charset=utf-8", Serialize(string.IsNullOrEmpty(name) ? new PermissionCollection() : Permissions(name)));
                    return true;
                case "/lvwsauthsvc/getusergroups":
                    string member = string.IsNullOrEmpty(request.Query["username"]) && request.LoggedIn ? request.Session.User : request.Query["username"];
                    var groups = (_db.Groups3.Group3 ?? new Group3[0]).Where(g => Members(g).Contains(member, StringComparer.OrdinalIgnoreCase));
                    DeviceServer.Reply(response, 200, "text/xml; charset=utf-8", Serialize(new GroupCollection { Group = groups.Select(ToGroup).ToArray() }));
                    return true;
            }
            if (request.Path.StartsWith("/lvwsauthsvc/get"))
                return Read(request);
            if (request.Path.StartsWith("/lvwsauthsvc/set") && post)
                return Write(request);
            return false;
        }

        #region Sign-in

        /// <summary>
        /// Answers 403 with the SRP parameters of the user, or of the user "" with the password ""
        /// and a fresh salt when user is null (the encryption key).
        /// </summary>
        private void OpenChallenge(Request request, string user)
        {
            var challenge = new Challenge { User = user ?? "" };
            if (user == null)
            {
                challenge.Salt = DeviceServer.RandomBytes(16);
                challenge.PrimeIndex = 0;
                challenge.v = SRP.v(N(0), G(0), SRP.x(challenge.Salt, "", ""));
            }
            else
            {
                User3 found = FindUser(user);
                if (found == null)
                {
                    DeviceServer.Reply(request.Context.Response, 403, null, null);
                    return;
                }
                byte[] v;
                NIAuthenticator.ParsePasswordHash(found.PasswordHash, out challenge.Salt, out challenge.PrimeIndex, out v);
                challenge.v = new BigInteger(v);
            }
            challenge.b = SRP.b();
            challenge.B = SRP.B(N(challenge.PrimeIndex), G(challenge.PrimeIndex), challenge.v, challenge.b);
            string token = BitConverter.ToString(DeviceServer.RandomBytes(12)).Replace("-", "");
            _challenges[token] = challenge;

            var response = request.Context.Response;
            response.AppendHeader(AuthParamsHeader, string.Format("N={0},s={1},B={2},ss={3}",
                challenge.PrimeIndex, Convert.ToBase64String(challenge.Salt), Convert.ToBase64String(challenge.B.GetBytes()), token));
            DeviceServer.Reply(response, 403, null, null);
        }

        /// <summary>
        /// Checks the client's M against the challenge it answers; a match makes K the session's
        /// key (sign-in) or its encryption key.
        /// </summary>
        private void Verify(Request request, bool encryptKey)
        {
            var response = request.Context.Response;
            var form = request.Form;
            Challenge challenge;
            if (form["ss"] == null || !_challenges.TryGetValue(form["ss"], out challenge) || (challenge.User == "") != encryptKey)
            {
                DeviceServer.Reply(response, 403, null, null);
                return;
            }
            _challenges.Remove(form["ss"]);

            BigInteger n = N(challenge.PrimeIndex), g = G(challenge.PrimeIndex);
            var A = new BigInteger(FromBase64Url(form["A"]));
            byte[] K = SRP.K(SRP.Ss(n, A, challenge.v, SRP.u(A, challenge.B), challenge.b));
            byte[] M = SRP.Mc(n, g, challenge.User.ToLower(), challenge.Salt, A, challenge.B, K);
            if (A % n == 0 || !M.SequenceEqual(FromBase64Url(form["M"])))
            {
                DeviceServer.Reply(response, 403, null, null);
                return;
            }

            Session session = request.Session ?? _server.NewSession(response);
            if (encryptKey)
            {
                session.EncryptKey = K;
                DeviceServer.Reply(response, 200, null, null);
                return;
            }
            session.User = FindUser(challenge.User).Name;
            session.Key = K;
            session.Salt = challenge.Salt;
            DeviceServer.Reply(response, 200, "text/xml; charset=utf-8", Serialize(Permissions(session.User)));
        }

        /// <summary>
        /// The SRP groups are the client's own protocol constants, read from NIAuthenticator's
        /// private table so that the two sides cannot drift apart.
        /// </summary>
        private static BigInteger N(int index)
        {
            return (BigInteger)typeof(NIAuthenticator).GetMethod("GetN", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { index });
        }

        private static BigInteger G(int index)
        {
            return (BigInteger)typeof(NIAuthenticator).GetMethod("GetG", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { index });
        }

        #endregion

        #region User administration

        private User3 FindUser(string name)
        {
            return (_db.Users3.User3 ?? new User3[0]).FirstOrDefault(u => string.Equals(u.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        private static List<string> Members(Group group)
        {
            return group.Users != null ? group.Users.User : new List<string>();
        }

        /// <summary>
        /// The user's permissions: its own and those of the groups that hold it.
        /// </summary>
        private PermissionCollection Permissions(string user)
        {
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            User3 found = FindUser(user);
            if (found != null && found.Permissions != null)
                names.UnionWith(found.Permissions.Permission);
            foreach (var group in (_db.Groups3.Group3 ?? new Group3[0]).Where(g => Members(g).Contains(user, StringComparer.OrdinalIgnoreCase)))
                if (group.Permissions != null)
                    names.UnionWith(group.Permissions.Permission);
            return new PermissionCollection { Permission = AllPermissions().Where(p => names.Contains(p.Name)).ToArray() };
        }

        private Permission[] AllPermissions()
        {
            return (_db.Permissions2.Permission2 ?? new Permission2[0]).Select(p => new Permission { Name = p.Name, ID = p.ID }).ToArray();
        }

        private static User ToUser(User3 u)
        {
            return new User { Name = u.Name, ID = u.ID, PasswordHash = u.PasswordHash, Permissions = u.Permissions, Comments = u.Comments, LastChanged = u.LastChanged };
        }

        private static Group ToGroup(Group3 g)
        {
            return new Group { Name = g.Name, ID = g.ID, Users = g.Users, Permissions = g.Permissions };
        }

        private bool Read(Request request)
        {
            object data;
            string user = request.Query["username"];
            switch (request.Path)
            {
                case "/lvwsauthsvc/getuser": data = FindUser(user) == null ? null : ToUser(FindUser(user)); break;
                case "/lvwsauthsvc/getuser3": data = FindUser(user); break;
                case "/lvwsauthsvc/getusers": data = new UserCollection { User = _db.Users3.User3.Select(ToUser).ToArray() }; break;
                case "/lvwsauthsvc/getgroups": data = new GroupCollection { Group = _db.Groups3.Group3.Select(ToGroup).ToArray() }; break;
                case "/lvwsauthsvc/getpermissions": data = new PermissionCollection { Permission = AllPermissions() }; break;
                case "/lvwsauthsvc/getauthdb":
                    data = new AuthDB
                    {
                        Permissions = new PermissionCollection { Permission = AllPermissions() },
                        Users = new UserCollection { User = _db.Users3.User3.Select(ToUser).ToArray() },
                        Groups = new GroupCollection { Group = _db.Groups3.Group3.Select(ToGroup).ToArray() },
                    };
                    break;
                case "/lvwsauthsvc/getauthdb2": data = _db; break;
                default: return false;
            }
            var response = request.Context.Response;
            if (data == null)
            {
                DeviceServer.Reply(response, 404, null, null);
                return true;
            }
            byte[] body = Serialize(data);
            if (request.LoggedIn)
            {
                byte[] x = DeviceServer.RandomBytes(16);
                using (var aes = Aes(request.Session, x))
                    body = aes.CreateEncryptor().TransformFinalBlock(body, 0, body.Length);
                response.AppendHeader(AuthParamsHeader, "x=" + Convert.ToBase64String(x));
            }
            DeviceServer.Reply(response, 200, "text/xml; charset=utf-8", body);
            return true;
        }

        private bool Write(Request request)
        {
            var response = request.Context.Response;
            if (!request.LoggedIn)
            {
                DeviceServer.Reply(response, 403, null, null);
                return true;
            }
            var form = request.Form;
            switch (request.Path)
            {
                case "/lvwsauthsvc/setuser":
                    Store(Field<User>(request, form, "user"));
                    break;
                case "/lvwsauthsvc/setuser3":
                    Store(Field<User3>(request, form, "user"));
                    break;
                case "/lvwsauthsvc/setauthdb":
                    _db = new AuthDB2
                    {
                        Permissions2 = new PermissionCollection2 { Permission2 = (Field<PermissionCollection>(request, form, "permissions").Permission ?? new Permission[0]).Select(p => new Permission2 { Name = p.Name, ID = p.ID }).ToArray() },
                        Users3 = new UserCollection3 { User3 = (Field<UserCollection>(request, form, "users").User ?? new User[0]).Select(ToUser3).ToArray() },
                        Groups3 = new GroupCollection3 { Group3 = (Field<GroupCollection>(request, form, "groups").Group ?? new Group[0]).Select(g => new Group3 { Name = g.Name, ID = g.ID, Users = g.Users, Permissions = g.Permissions }).ToArray() },
                    };
                    break;
                case "/lvwsauthsvc/setauthdb2":
                    _db = new AuthDB2
                    {
                        Permissions2 = Field<PermissionCollection2>(request, form, "permissions"),
                        Users3 = Field<UserCollection3>(request, form, "users"),
                        Groups3 = Field<GroupCollection3>(request, form, "groups"),
                    };
                    break;
                default:
                    return false;
            }
            DeviceServer.Reply(response, 200, null, null);
            return true;
        }

        private static User3 ToUser3(User u)
        {
            return u as User3 ?? new User3 { Name = u.Name, ID = u.ID, PasswordHash = u.PasswordHash, Permissions = u.Permissions, Comments = u.Comments, LastChanged = u.LastChanged };
        }

        /// <summary>
        /// Adds the user, or replaces the one of the same name; a plain User keeps the Unix fields
        /// of the user it replaces.
        /// </summary>
        private void Store(User user)
        {
            User3 old = FindUser(user.Name);
            User3 stored = ToUser3(user);
            if (old != null && !(user is User3))
            {
                stored.UnixUid = old.UnixUid;
                stored.UnixHomeDir = old.UnixHomeDir;
                stored.UnixShell = old.UnixShell;
                stored.DigestAuthHash = old.DigestAuthHash;
            }
            _db.Users3.User3 = (_db.Users3.User3 ?? new User3[0]).Where(u => u != old).Concat(new[] { stored }).ToArray();
        }

        /// <summary>
        /// A form field: base64url of the AES encryption of the XML when the form carries x, else
        /// the XML itself.
        /// </summary>
        private static T Field<T>(Request request, System.Collections.Specialized.NameValueCollection form, string name)
        {
            string xml = form[name];
            if (form["x"] != null)
            {
                byte[] cipher = FromBase64Url(xml);
                using (var aes = Aes(request.Session, FromBase64Url(form["x"])))
                    xml = Encoding.UTF8.GetString(aes.CreateDecryptor().TransformFinalBlock(cipher, 0, cipher.Length));
            }
            return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(xml));
        }

        /// <summary>
        /// AES with the first 24 bytes of the session key and the IV derived from the session key,
        /// the session salt and x.
        /// </summary>
        private static Aes Aes(Session session, byte[] x)
        {
            var aes = new AesManaged { Key = session.Key.Take(24).ToArray() };
            byte[] salt = NIAuthenticator.JoinArrays(NIAuthenticator.JoinArrays(session.Salt, Encoding.UTF8.GetBytes("$")), x);
            aes.IV = new Rfc2898DeriveBytes(Convert.ToBase64String(session.Key), salt).GetBytes(16);
            return aes;
        }

        #endregion

        private static byte[] Serialize(object data)
        {
            using (var stream = new MemoryStream())
            {
                new XmlSerializer(data.GetType()).Serialize(stream, data);
                return stream.ToArray();
            }
        }

        public static byte[] FromBase64Url(string value)
        {
            return Convert.FromBase64String(value.Replace('-', '+').Replace('_', '/'));
        }
    }
}
