/*
 * Tests the authenticator's static encryption, password-hash and MD5 helpers and the SRP steps
 * directly, with no server. The SRP test plays both sides and checks that the secret, key and
 * proof computed by each side match. Only the right password gives that match.
 */
using System;
using System.Linq;
using System.Text;
using Mono.Math;
using NationalInstruments.Security.Authentication.Client;
using NationalInstruments.Security.Cryptography;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Encryption, password hashes, MD5 digests and the SRP exchange, without a server.
    /// </summary>
    public class CryptographyTests
    {
        [Fact]
        public void EncryptThenDecryptGivesTheData()
        {
            // An 11-byte key is accepted, so Encrypt takes a key of this length.
            byte[] key = Encoding.UTF8.GetBytes("session key");
            byte[] data = Encoding.UTF8.GetBytes("Tag_0_0=1010000&Value_0_0=1&");
            byte[] first, second, plain;

            NIAuthenticator.Encrypt(key, data, out first);
            NIAuthenticator.Encrypt(key, data, out second);
            NIAuthenticator.Decrypt(key, first, out plain);

            Assert.Equal(data, plain);
            // Ciphertext differs between calls on the same key and data, so no test can compare it
            // with a fixed value.
            Assert.NotEqual(first, second);
            Assert.Throws<ArgumentNullException>(() => NIAuthenticator.Encrypt(null, data, out first));
        }

        [Fact]
        public void PasswordHashParsesBackToItsSaltAndPrime()
        {
            byte[] salt = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
            // Prime index 2 is stored in the hash and read back by ParsePasswordHash.
            string hash = NIAuthenticator.GetPasswordHash("Admin", "secret", salt, 2);
            byte[] parsedSalt, v;
            int primeIdx;

            NIAuthenticator.ParsePasswordHash(hash, out parsedSalt, out primeIdx, out v);

            Assert.StartsWith("$1$", hash);
            Assert.Equal(salt, parsedSalt);
            Assert.Equal(2, primeIdx);
            // The user name is case-insensitive in the hash, but the password is case-sensitive.
            Assert.Equal(hash, NIAuthenticator.GetPasswordHash("admin", "secret", salt, 2));
            Assert.NotEqual(hash, NIAuthenticator.GetPasswordHash("admin", "Secret", salt, 2));
            // GetMd5Hash returns the 16-byte digest as 32 lowercase hex characters.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", NIAuthenticator.GetMd5Hash("abc"));
        }

        [Fact]
        public void ClientAndServerAgreeOnTheSessionKey()
        {
            // A fresh probable prime works here because both sides use the same N and g.
            BigInteger N = BigInteger.GeneratePseudoPrime(512);
            BigInteger g = new BigInteger(5);
            byte[] salt = Encoding.UTF8.GetBytes("0123456789abcdef");
            // x comes from salt, user and password. v is the verifier derived from it. a and b are
            // random secrets, A and B are the public values, and u mixes A and B.
            BigInteger x = SRP.x(salt, "admin", "secret");
            BigInteger v = SRP.v(N, g, x);
            BigInteger a = SRP.a(), b = SRP.b();
            BigInteger A = SRP.A(N, g, a), B = SRP.B(N, g, v, b);
            BigInteger u = SRP.u(A, B);

            BigInteger Sc = SRP.Sc(N, g, B, SRP.k(N, g), x, a, u);
            BigInteger Ss = SRP.Ss(N, A, v, u, b);
            // A wrong password changes x and therefore the client secret, so it no longer matches
            // the server's.
            BigInteger wrong = SRP.Sc(N, g, B, SRP.k(N, g), SRP.x(salt, "admin", "guess"), a, u);

            Assert.True(Sc == Ss);
            Assert.False(wrong == Ss);
            // K is derived from the shared secret, so equal secrets give equal keys. The client
            // proof Mc then agrees too.
            byte[] K = SRP.K(Sc);
            Assert.True(K.Length >= 24);
            Assert.Equal(K, SRP.K(Ss));
            Assert.Equal(SRP.Mc(N, g, "admin", salt, A, B, K), SRP.Mc(N, g, "admin", salt, A, B, SRP.K(Ss)));
        }

        [Fact]
        public void SimultaneousExchangesHashAlike()
        {
            byte[] salt = Encoding.UTF8.GetBytes("0123456789abcdef");
            BigInteger x = SRP.x(salt, "admin", "secret");

            var results = new System.Collections.Concurrent.ConcurrentBag<BigInteger>();
            // 4000 concurrent calls must all equal the single result computed above, so SRP.x
            // keeps no state that concurrent use could disturb.
            System.Threading.Tasks.Parallel.For(0, 4000, i => results.Add(SRP.x(salt, "admin", "secret")));

            Assert.All(results, r => Assert.True(r == x));
        }
    }
}
