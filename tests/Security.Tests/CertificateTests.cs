/*
 * Tests certificate upload, listing and removal through a manager built on an authenticator that
 * is already logged in to the device server the base class starts for each test. Each helper
 * subscribes to the manager's completion event and then starts the asynchronous call, and Await
 * blocks until that handler passes on the event arguments. Tests therefore read as straight-line
 * code. Handlers are never removed, so a later call also fires earlier handlers. Those handlers
 * call done on waits that have already finished, and TrySetResult ignores them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using NationalInstruments.Config.Certificates;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// CertificateManager against the stand-in device server.
    /// </summary>
    public class CertificateTests : ServerTest
    {
        private readonly CertificateManager _manager;

        public CertificateTests()
        {
            // LoggedIn asserts an OK login and waits until the authenticator is idle, so the
            // manager never starts while the login is still finishing.
            _manager = new CertificateManager(LoggedIn());
        }

        private UploadCertificateCompletedEventArgs Upload(string certificate, string key = null, string password = null)
        {
            byte[] keyData = key == null ? null : File.ReadAllBytes(TestData(key));
            // The certificate argument is both the name sent to the manager and, when no test data
            // file has that name, the content itself. So "not a certificate" is uploaded as its
            // own ASCII bytes.
            byte[] data = File.Exists(TestData(certificate)) ? File.ReadAllBytes(TestData(certificate)) : Encoding.ASCII.GetBytes(certificate);
            return Await<UploadCertificateCompletedEventArgs>(done =>
            {
                // The handler is subscribed before the call starts, so a completion that arrives
                // at once is not missed.
                _manager.UploadCertificateCompleted += (s, e) => done(e);
                _manager.UploadCertificateAsync(certificate, data, key, keyData, password, null);
            });
        }

        private List<Certificate> List()
        {
            var result = Await<GetCertificatesCompletedEventArgs>(done =>
            {
                _manager.GetCertificatesCompleted += (s, e) => done(e);
                _manager.GetCertificatesAsync(null);
            });
            // A listing error fails the test here, so callers only ever get a usable list.
            Assert.Null(result.Error);
            return result.Certificates.ToList();
        }

        private AsyncCompletedEventArgs Remove(string id)
        {
            return Await<AsyncCompletedEventArgs>(done =>
            {
                _manager.RemoveCertificateCompleted += (s, e) => done(e);
                _manager.RemoveCertificateAsync(id, null);
            });
        }

        [Fact]
        public void ListTellsRootsFromOthersAndLeavesOutBuiltIns()
        {
            Upload("root.pem");
            // Uploaded without its key, client.pem is listed below as an intermediate authority.
            // The upload test shows that the same file with its key becomes a client certificate.
            Upload("client.pem");

            var certificates = List();

            Assert.Equal(2, certificates.Count);
            Assert.Equal(CertificateType.RootCertificateAuthority, certificates[0].Type);
            Assert.Equal("Test Root CA", certificates[0].Subject.CommonName);
            Assert.Equal("Texas", certificates[0].Subject.State);
            Assert.Equal(CertificateType.IntermediateCertificateAuthority, certificates[1].Type);
            Assert.Equal("test-client", certificates[1].Subject.CommonName);
            // The client's issuer equals the root's subject, which ties the two entries together.
            Assert.Equal(certificates[0].Subject, certificates[1].Issuer);
            Assert.Equal(3, certificates[0].Version);
            Assert.True(certificates[1].NotAfter > DateTime.Now);
        }

        [Fact]
        public void UploadStoresACertificateWithOrWithoutItsKey()
        {
            var root = Upload("root.pem");
            var client = Upload("client.pem", "client.key", "clientpass");
            // The key file name and the password are only read when a key is given.
            var bad = Upload("not a certificate");

            Assert.Null(root.Error);
            Assert.Null(client.Error);
            Assert.NotEqual(root.CertId, client.CertId);
            var stored = List().Single(c => c.ID == client.CertId);
            Assert.Equal(CertificateType.ClientCertificate, stored.Type);
            Assert.True(stored.HasPrivateKey);
            // Bytes that are not a certificate fail with the InvalidCertificateFile status code,
            // not with a generic error.
            Assert.Equal(CertificateManagerStatusCode.InvalidCertificateFile, Assert.IsType<CertificateManagerException>(bad.Error).StatusCode);
        }

        [Fact]
        public void RemoveDropsTheCertificate()
        {
            string id = Upload("root.pem").CertId;

            var removed = Remove(id);
            // Removing the same ID a second time reports InvalidCertificateID in the exception
            // message.
            var unknown = Remove(id);

            Assert.Null(removed.Error);
            Assert.Empty(List());
            Assert.Contains("InvalidCertificateID", Assert.IsType<CertificateManagerException>(unknown.Error).Message);
        }

        [Fact]
        public void CallsCompleteWithNoOneSubscribed()
        {
            // The manager shares the logged-in authenticator but has no handlers, so its
            // completions cannot be awaited. Instead the test polls the listing made through
            // _manager.
            var silent = new CertificateManager(_manager.Authenticator);

            silent.GetCertificatesAsync(null);
            // Both calls start back to back without waiting. The upload shows up only through the
            // polling below.
            silent.UploadCertificateAsync("root.pem", File.ReadAllBytes(TestData("root.pem")), null, null, null, null);

            Assert.True(System.Threading.SpinWait.SpinUntil(() => List().Count == 1, Timeout));
            silent.RemoveCertificateAsync(List()[0].ID, null);
            Assert.True(System.Threading.SpinWait.SpinUntil(() => List().Count == 0, Timeout));
        }
    }
}
