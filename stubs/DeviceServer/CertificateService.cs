// Stand-in for the device's web server: the certificate store under /certmgt/.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Stubs.DeviceServer
{
    /// <summary>
    /// The paths /certmgt/info, /certmgt/upload and /certmgt/remove. Every answer is an XML
    /// document whose root carries a CertificateManagerStatusCode name in its status attribute.
    /// </summary>
    public class CertificateService
    {
        /// <summary>
        /// A stored certificate, with whether it came with a private key.
        /// </summary>
        private class Stored
        {
            public X509Certificate2 Certificate;
            public bool BuiltIn;
            public bool HasPrivateKey;
        }

        private readonly Dictionary<string, Stored> _store = new Dictionary<string, Stored>();
        private int _nextId = 1;

        public CertificateService(string builtInFile)
        {
            _store[(_nextId++).ToString()] = new Stored { Certificate = Parse(System.IO.File.ReadAllBytes(builtInFile)), BuiltIn = true };
        }

        public void Handle(Request request)
        {
            var response = request.Context.Response;
            switch (request.Path)
            {
                case "/certmgt/info":
                    DeviceServer.ReplyXml(response, new XElement("certificates", new XAttribute("status", "Success"), _store.Select(Describe)).ToString());
                    return;
                case "/certmgt/upload":
                    DeviceServer.ReplyXml(response, Upload(request).ToString());
                    return;
                case "/certmgt/remove":
                    string id = (string)XElement.Parse(Encoding.UTF8.GetString(request.Body)).Attribute("certID");
                    Stored stored;
                    bool known = id != null && _store.TryGetValue(id, out stored) && !stored.BuiltIn;
                    if (known)
                        _store.Remove(id);
                    DeviceServer.ReplyXml(response, new XElement("remove", new XAttribute("status", known ? "Success" : "InvalidCertificateID")).ToString());
                    return;
            }
            DeviceServer.Reply(response, 404, null, null);
        }

        private XElement Upload(Request request)
        {
            var parts = DeviceServer.ReadMultipart(request);
            var upload = XElement.Parse(Encoding.UTF8.GetString(parts["request"]));
            var key = upload.Element("private");
            byte[] certificateFile;
            X509Certificate2 certificate;
            if (!parts.TryGetValue((string)upload.Attribute("certfile"), out certificateFile) || (certificate = Parse(certificateFile)) == null)
                return new XElement("upload", new XAttribute("status", "InvalidCertificateFile"));
            byte[] keyFile = null;
            if (key != null && (!parts.TryGetValue((string)key.Attribute("keyfile"), out keyFile) || !Encoding.ASCII.GetString(keyFile).Contains("PRIVATE KEY-----")))
                return new XElement("upload", new XAttribute("status", "InvalidPrivateKeyFile"));

            string id = (_nextId++).ToString();
            _store[id] = new Stored { Certificate = certificate, HasPrivateKey = keyFile != null };
            return new XElement("upload", new XAttribute("status", "Success"), new XAttribute("certID", id));
        }

        /// <summary>
        /// A certificate from DER or PEM bytes, or null when they hold none.
        /// </summary>
        private static X509Certificate2 Parse(byte[] data)
        {
            try
            {
                string text = Encoding.ASCII.GetString(data);
                const string begin = "-----BEGIN CERTIFICATE-----";
                int start = text.IndexOf(begin);
                if (start >= 0)
                {
                    start += begin.Length;
                    data = Convert.FromBase64String(text.Substring(start, text.IndexOf("-----END CERTIFICATE-----") - start));
                }
                return new X509Certificate2(data);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static XElement Describe(KeyValuePair<string, Stored> entry)
        {
            var certificate = entry.Value.Certificate;
            var element = new XElement("certificate",
                new XAttribute("certID", entry.Key),
                new XAttribute("notBefore", XmlConvert.ToString(certificate.NotBefore.ToUniversalTime(), XmlDateTimeSerializationMode.Utc)),
                new XAttribute("notAfter", XmlConvert.ToString(certificate.NotAfter.ToUniversalTime(), XmlDateTimeSerializationMode.Utc)),
                new XAttribute("version", certificate.Version),
                new XAttribute("serialNumber", certificate.SerialNumber),
                new XAttribute("signatureType", certificate.SignatureAlgorithm.FriendlyName ?? certificate.SignatureAlgorithm.Value),
                Name("subject", certificate.SubjectName),
                Name("issuer", certificate.IssuerName));
            if (entry.Value.BuiltIn)
                element.Add(new XAttribute("builtIn", "yes"));
            if (entry.Value.HasPrivateKey)
                element.Add(new XAttribute("type", "client"));
            return element;
        }

        /// <summary>
        /// The cn, c, st, l, o and ou parts of a distinguished name, as child elements.
        /// </summary>
        private static XElement Name(string elementName, X500DistinguishedName name)
        {
            var element = new XElement(elementName);
            foreach (string line in name.Decode(X500DistinguishedNameFlags.UseNewLines).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int at = line.IndexOf('=');
                string key = line.Substring(0, at).Trim().ToLowerInvariant();
                if (key == "s")
                    key = "st";
                if (new[] { "cn", "c", "st", "l", "o", "ou" }.Contains(key))
                    element.Add(new XElement(key, line.Substring(at + 1).Trim()));
            }
            return element;
        }
    }
}
