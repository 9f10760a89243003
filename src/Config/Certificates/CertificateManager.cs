using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using NationalInstruments.Security.Authentication.Client;

namespace NationalInstruments.Config.Certificates
{
	/// <summary>
	/// Provides client access to the Certificate Management engine.
	/// The CertificateManager provides remote management of certs AND the remote administrator password.
	/// </summary>
	public class CertificateManager
	{
		/// <summary>
		/// Element and attribute names the device uses in the certificate-list XML; the parsers
		/// below match them exactly, so renaming one stops that field from being read.
		/// </summary>
		private const string _CertificateStr = "certificate";
		private const string _BuiltInStr = "builtIn";
		private const string _CommonNameStr = "cn";
		private const string _CountryCodeStr = "c";
		private const string _StateOrProvinceNameStr = "st";
		private const string _CityOrLocalityNameStr = "l";
		private const string _OrganizationNameStr = "o";
		private const string _OrganizationalUnitStr = "ou";
		private const string _SubjectStr = "subject";
		private const string _IssuerStr = "issuer";

		/// <summary>
		/// Creates a new CertificateManager.
		/// </summary>
		/// <param name="uri">The Uri of the resource the Authenticator will be authenticated against.</param>
		public CertificateManager(Uri uri)
		{
			// The authenticator is created here with no credentials; it must authenticate before
			// the requests below can succeed.
			Authenticator = new NIAuthenticator(uri);
		}

		/// <summary>
		/// Creates a new CertificateManager.
		/// </summary>
		/// <param name="authenticator">The NIAuthenticator going back to the remote device.  It must already have valid credentials.</param>
		public CertificateManager(NIAuthenticator authenticator)
		{
			Authenticator = authenticator;
		}

		/// <summary>
		/// The NIAuthenticator object used to contact the remote device.
		/// </summary>
		public NIAuthenticator Authenticator { get; set; }

		/// <summary>
		/// Gets the list of certificates from the certmgr on the remote device.
		/// </summary>
		/// <param name="userdata">this data is returned as part of the CompletedEventArg</param>
		public void GetCertificatesAsync(object userdata)
		{
			// Only the path is replaced, so the scheme, host and port always come from
			// Authenticator.Host.
			UriBuilder getCertsUrl = new UriBuilder(Authenticator.Host);
			getCertsUrl.Path = "/certmgt/info";
			WebRequest getCertsReq = Authenticator.CreateWebRequest(getCertsUrl.Uri);
			getCertsReq.Method = "GET";
			// The request travels inside the async state so the callback can call EndGetResponse
			// on the same object and return the caller's userdata.
			getCertsReq.BeginGetResponse(GetCertificatesResponseCallback, new RequestAndUserState(getCertsReq, userdata));
		}

		public event GetCertificatesCompletedEventHandler GetCertificatesCompleted;

		/// <summary>
		/// Called by Begin/End-GetResponse async architecture.
		/// </summary>
		/// <param name="result">the async state object</param>
		private void GetCertificatesResponseCallback(IAsyncResult result)
		{
			// Every path through this callback raises GetCertificatesCompleted exactly once:
			// either certs is filled and ex is null, or ex is set and certs may be null or partly
			// filled.
			RequestAndUserState state = (RequestAndUserState) result.AsyncState;
			List<Certificate> certs = null;
			Exception ex = null;
			try
			{
				WebResponse webResponse = state.Request.EndGetResponse(result);
				HttpStatusCode status = GetStatusCodeFromWebResponse(webResponse);
				if (status != HttpStatusCode.OK)
				{
					// An HTTP status other than OK is turned into an exception here so it reaches
					// the caller through the event's error, not as an unparsed body.
					throw new WebException("Got non-OK status", null, WebExceptionStatus.ProtocolError, webResponse);
				}
				Stream respStream = webResponse.GetResponseStream();
				XDocument respXml = XDocument.Load(respStream);
				webResponse.Close();
                // The body must carry status="Success" on its root even when HTTP succeeded; any other
                // value or a missing attribute throws.
                CheckForFatalStatus(respXml.Root);
				certs = new List<Certificate>();
                // Descendants finds certificate elements at any depth, not only direct children of
                // the root.
                foreach (XElement el in respXml.Descendants(_CertificateStr))
                {
                    // Only the exact value "yes" hides a certificate; a missing attribute or any
                    // other value keeps it.
                    var builtinAttr = el.Attribute(_BuiltInStr);
                    if ((builtinAttr != null) && builtinAttr.Value.Equals("yes"))
                    {
                        // don't show built-in certificates, there's little that the user can do with them.
                        continue;
                    }
                    certs.Add(GetCertificateFromXmlElement(el));
                }
			}
			catch (Exception e)
			{
				ex = e;
				if (e is WebException && ((WebException) e).Response != null)
					((WebException) e).Response.Close();
			}
			if (GetCertificatesCompleted != null)
				GetCertificatesCompleted(this, new GetCertificatesCompletedEventArgs(certs, ex, state.UserData));
		}

		/// <summary>
		/// Uploads a certificate to the device.
		/// A certificate without a private key is considered a Cert Auth Cert (Root, client chain, etc.),
		/// A certificate with a private key is considered a client cert.
		/// A certificate without a private key and a password for the private key are considered a client cert.
		/// </summary>
		/// <param name="certificateFileName">the filename for the cert</param>
		/// <param name="certificateFileData">the cert, as a byte[].  This parameter MUST NOT BE null</param>
		/// <param name="privateKeyFileName">the filename for the private key</param>
		/// <param name="privateKeyFileData">the key, as a byte[].  This parameter MAY BE null</param>
		/// <param name="privateKeyPassword">the password for the private key, or null if the cert is not client certificate</param>
		/// <param name="userdata">this data is returned as part of the CompletedEventArg</param>
		public void UploadCertificateAsync(
			string certificateFileName, byte[] certificateFileData,
			string privateKeyFileName, byte[] privateKeyFileData,
			string privateKeyPassword, object userdata)
		{
			// Only the final file name is sent, never a client path: "C:\certs\a.pem" becomes
			// "a.pem". An empty name gets a random GUID name with a .pem extension.
			if (String.IsNullOrEmpty(certificateFileName))
			{
				// we do everything server side, so we don't care what filename is given
				certificateFileName = Guid.NewGuid().ToString() + ".pem";
			}
			certificateFileName = Path.GetFileName(certificateFileName);
			// Checked after the name work but before any network call, so a null certificate fails
			// synchronously and no completed event is raised.
			if (null == certificateFileData)
			{
				throw new ArgumentNullException("certificateFileData must not be null");
			}
			// The key name is only filled in when key data exists; with no key, privateKeyFileName
			// passes through unchanged and is never written.
			if (null != privateKeyFileData)
			{
				if (String.IsNullOrEmpty(privateKeyFileName))
				{
					// we do everything server side, so we don't care what filename is given
					privateKeyFileName = Guid.NewGuid().ToString() + ".pem";
				}
				privateKeyFileName = Path.GetFileName(privateKeyFileName);
			}
			UriBuilder uploadCertUrl = new UriBuilder(Authenticator.Host);
			uploadCertUrl.Path = "/certmgt/upload";
			WebRequest uploadReq = Authenticator.CreateWebRequest(uploadCertUrl.Uri);
            // The multipart boundary is a fresh GUID so it is unlikely to appear inside the
            // certificate or key bytes.
            var boundary = Guid.NewGuid().ToString();
            // The stream callback reads the boundary back from this header by taking everything
            // after the first '=', so the boundary must stay the only parameter here.
            uploadReq.ContentType = string.Format("multipart/form-data; boundary={0}", boundary);            
			uploadReq.Method = "POST";
			// long-winded:
			//  we need to upload certificate (xml) information AND the certificate data
			//  so we need to return a file stream from BeginGetRequestStream and copy certificateFileData to it
			uploadReq.BeginGetRequestStream(UploadCertificateRequestStreamCallback, new CertUploadState(
				certificateFileName, certificateFileData,
				privateKeyFileName, privateKeyFileData,
				privateKeyPassword, uploadReq, userdata
			));
		}

		public event UploadCertificateCompletedEventHandler UploadCertificateCompleted;
		/// <summary>
		/// Called by Begin/End-GetResponse async architecture.
		/// </summary>
		/// <param name="result">the async state object</param>
		private void UploadCertificateRequestStreamCallback(IAsyncResult result)
		{
            // Multipart framing requires CRLF line endings; a bare "\n" would not delimit the
            // parts.
            const String _LineFeed = "\r\n";
			CertUploadState state = (CertUploadState) result.AsyncState;
			try
			{
				// For "multipart/form-data; boundary=abc" this yields "abc".
				string boundary = state.Request.ContentType.Substring(state.Request.ContentType.IndexOf('=') + 1);
			    const string dataHeader = "Content-Type: application/octet-stream" + _LineFeed +
			                              "Content-Transfer-Encoding: binary" + _LineFeed +
			                              _LineFeed;
			    var boundaryLine = "--" + boundary + _LineFeed;
				// The closing delimiter adds a CRLF before "--boundary--" to end the last binary
				// part.
				var endOfAllData = _LineFeed + "--" + boundary + "--" + _LineFeed;

				using (Stream requestStream = state.Request.EndGetRequestStream(result))
				{
					// The XML part tells the device which form part holds the certificate;
					// certfile must match the part name written below.
					XElement upload = new XElement("upload", new XAttribute("certfile", state.CertificateFileName));
					if (null != state.PrivateKeyFileData)	// Client cert and key
					{
						// A key with no password is sent as an empty password attribute, never
						// left out.
						string keypassword = (null != state.PrivateKeyPassword) ? state.PrivateKeyPassword : String.Empty;
						upload.Add(
							new XElement("private", new[]
                            {
                                new XAttribute("keyfile", state.PrivateKeyFileName),
                                new XAttribute("password", keypassword)
                            })
                        );
					}
					// now copy (write to network stream) the cert file data.  The upload function
					// spec says that we should stream the cert data and 'stream' the key data last.
					var output = new StringBuilder();
                    output.Append(boundaryLine);
					output.Append("Content-Disposition: form-data; name=\"request\"" + _LineFeed);
					output.Append("Content-Type: text/xml" + _LineFeed);
                    output.Append(_LineFeed);
                    // DisableFormatting writes the XML on a single line, so no extra whitespace
                    // lands in the part body.
                    output.Append(upload.ToString(SaveOptions.DisableFormatting));
                    output.Append(_LineFeed);
                    output.Append(boundaryLine);
					output.Append("Content-Disposition: form-data; name=\"" + state.CertificateFileName + "\"; filename=\"" +
					              state.CertificateFileName + "\"" + _LineFeed);
				    output.Append(dataHeader);
					// write the cert to the wire
					byte[] headerBytes = Encoding.UTF8.GetBytes(output.ToString());
					requestStream.Write(headerBytes, 0, headerBytes.Length);
					// The raw certificate bytes follow the part header directly; the key part, if
					// any, must come after this, as the device expects the key last.
					requestStream.Write(state.CertificateFileData, 0, state.CertificateFileData.Length);

					if (null != state.PrivateKeyFileData)
					{   // write key too
						output = new StringBuilder();
						output.Append(_LineFeed);
						output.Append(boundaryLine);
						output.Append("Content-Disposition: form-data; name=\"" + state.PrivateKeyFileName + "\"; filename=\"" +
						              state.PrivateKeyFileName + "\"" + _LineFeed);
					    output.Append(dataHeader);

						headerBytes = Encoding.UTF8.GetBytes(output.ToString());
						requestStream.Write(headerBytes, 0, headerBytes.Length);
						requestStream.Write(state.PrivateKeyFileData, 0, state.PrivateKeyFileData.Length);
					}
					// end of all data
					requestStream.Write(Encoding.UTF8.GetBytes(endOfAllData), 0, endOfAllData.Length);
				}

				// The response is requested only after the using block has closed the request
				// stream; the body is not complete until then.
				state.Request.BeginGetResponse(UploadCertificateResponseCallback, state);
			}
			catch (Exception e)
			{
				// Errors building or writing the body report through the same event as response
				// errors, with a null certificate ID.
				if (UploadCertificateCompleted != null)
					UploadCertificateCompleted(this, new UploadCertificateCompletedEventArgs(null, e, state.UserData));
			}
		}

		/// <summary>
		/// Called by Begin/End-GetResponse async architecture.
		/// </summary>
		/// <param name="result">the async state object</param>
		private void UploadCertificateResponseCallback(IAsyncResult result)
		{
			CertUploadState state = (CertUploadState) result.AsyncState;
			Exception ex = null;
			string certID = null;
			try
			{
				WebResponse webResponse = state.Request.EndGetResponse(result); 
				HttpStatusCode status = GetStatusCodeFromWebResponse(webResponse);
				if (status != HttpStatusCode.OK)
				{
					throw new WebException(String.Format("Got non-OK status {0} ({1})", status, (int) status), null, WebExceptionStatus.ProtocolError, webResponse);
				}
				Stream respStream = webResponse.GetResponseStream();
				XDocument respXml = XDocument.Load(respStream);
				webResponse.Close();
                CheckForFatalStatus(respXml.Root);
				// A successful upload must return the new certificate's ID as a certID attribute
				// on the root; without it the upload counts as failed.
				XAttribute certIDAttr = respXml.Root.Attribute("certID");
				if (null == certIDAttr)
				{
					throw new CertificateManagerException("Certificate ID not present in response", CertificateManagerStatusCode.UnknownFailure);
				}
				certID = certIDAttr.Value;
			}
			catch (Exception e)
			{
				ex = e;
				if (e is WebException && ((WebException) e).Response != null)
					((WebException) e).Response.Close();
			}
			if (UploadCertificateCompleted != null)
				UploadCertificateCompleted(this, new UploadCertificateCompletedEventArgs(certID, ex, state.UserData));
		}

		/// <summary>
		/// Call this method to remove a certificate
		/// </summary>
		/// <param name="id">certificate ID (as returned in Certificate[].ID array from the GetCertificates call</param>
		/// <param name="userdata">this data is returned as part of the CompletedEventArg</param>
		public void RemoveCertificateAsync(string id, object userdata)
		{
			// Thrown synchronously, so no completed event is raised for an empty ID.
			if (String.IsNullOrEmpty(id))
			{
				throw new ArgumentNullException("id must not be null or empty");
			}
			UriBuilder removeCertUrl = new UriBuilder(Authenticator.Host);
			removeCertUrl.Path = "/certmgt/remove";
			WebRequest removeReq = Authenticator.CreateWebRequest(removeCertUrl.Uri);
			removeReq.Method = "POST";
			// we need to add an XML body to this request, which is then minimally parsed
			// upstream, so the xml up there is quite strict!
			removeReq.ContentType = "text/xml; charset=UTF-8";
			removeReq.BeginGetRequestStream(RemoveCertificateRequestStreamCallback, new CertRemovalState(id, removeReq, userdata));
		}

		public event RemoveCertificateCompletedEventHandler RemoveCertificateCompleted;

		/// <summary>
		/// Called by Begin/End-GetResponse async architecture.
		/// </summary>
		/// <param name="result">the async state object</param>
		private void RemoveCertificateRequestStreamCallback(IAsyncResult result)
		{
			CertRemovalState state = (CertRemovalState) result.AsyncState;
			try
			{
				Stream requestStream = state.Request.EndGetRequestStream(result);
				// The ID is put into the attribute as is, so an ID holding a quote or '<' yields
				// XML the device may reject.
				string requestXml = String.Format("<?xml version='1.0' encoding='UTF-8'?><remove certID='{0}'/>", state.CertId);
				byte[] requestBytes = Encoding.UTF8.GetBytes(requestXml);
			    requestStream.Write(requestBytes, 0, requestBytes.Length);
				// The body is complete only once the request stream is closed.
				requestStream.Close();
				state.Request.BeginGetResponse(RemoveCertificateResponse, state);
			}
			catch (Exception e)
			{
				if (RemoveCertificateCompleted != null)
					RemoveCertificateCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(e, false, state.UserData));
			}
		}

		/// <summary>
		/// Called by Begin/End-GetResponse async architecture.
		/// </summary>
		/// <param name="result">the async state object</param>
		private void RemoveCertificateResponse(IAsyncResult result)
		{
			CertRemovalState state = (CertRemovalState) result.AsyncState;
			Exception ex = null;
			try
			{
				WebResponse webResponse = state.Request.EndGetResponse(result);
				HttpStatusCode status = GetStatusCodeFromWebResponse(webResponse);
				if (status != HttpStatusCode.OK)
				{
					throw new WebException(String.Format("Got non-OK status {0} ({1})", status, (int) status), null, WebExceptionStatus.ProtocolError, webResponse);
				}
				Stream respStream = webResponse.GetResponseStream();
				XDocument respXml = XDocument.Load(respStream);
				webResponse.Close();
				CheckForFatalStatus(respXml.Root);
			}
			catch (Exception e)
			{
				ex = e;
				if (e is WebException && ((WebException) e).Response != null)
					((WebException) e).Response.Close();
			}
			if (RemoveCertificateCompleted != null)
				RemoveCertificateCompleted(this, new System.ComponentModel.AsyncCompletedEventArgs(ex, false, state.UserData));
		}


		/// <summary>
		/// Abstracts out the .StatusCode property on an HttpWebResponse.
		/// This is used to check that the server returned a good status.
		/// </summary>
		/// <param name="response">the WebResponse object returned through EndGetResponse from an InvokeMethodService call</param>
		private HttpStatusCode GetStatusCodeFromWebResponse(WebResponse response)
		{
			// Any WebResponse type whose StatusCode property returns HttpStatusCode is accepted by
			// reflection; other types throw InvalidCastException, which the callers report as the
			// event's error.
			if (response is HttpWebResponse)
			{	// on desktop, this is how we get the status
				return ((HttpWebResponse) response).StatusCode;
			}
			else {
				// on .NETMF world it isn't so clear as it is a stripped down environment
				// .StatusCode property does exist on HttpWebResponse, but we do not like to
				// sign up for strongly typed references to HttpWebResponse itself
				PropertyInfo pi = response.GetType().GetProperty("StatusCode", typeof(HttpStatusCode));
				if (null != pi)
				{
					return (HttpStatusCode) pi.GetGetMethod().Invoke(response, null);
				}
				else
				{
					throw new InvalidCastException("WebResponse class is not HttpWebResponse and does not expose StatusCode property");
				}
			}
		}

        /// <summary>
        /// Takes the first match at any depth for each field, so a nested element of the same name
        /// can be read. Fields with no element stay null.
        /// </summary>
        private static DistingishedName GetDistinguishedNameFromXmlElement(XElement element)
        {
            var dn = new DistingishedName();
            foreach (XElement cn in element.Descendants(_CommonNameStr))
            {
                dn.CommonName = cn.Value;
                break;
            }
            foreach (XElement ele in element.Descendants(_CountryCodeStr))
            {
                dn.Country = ele.Value;
                break;
            }
            foreach (XElement ele in element.Descendants(_StateOrProvinceNameStr))
            {
                dn.State = ele.Value;
                break;
            }
            foreach (XElement ele in element.Descendants(_CityOrLocalityNameStr))
            {
                dn.Locality = ele.Value;
                break;
            }
            foreach (XElement ele in element.Descendants(_OrganizationNameStr))
            {
                dn.OrganizationName = ele.Value;
                break;
            }
            foreach (XElement ele in element.Descendants(_OrganizationalUnitStr))
            {
                dn.OrganizationalUnit = ele.Value;
                break;
            }
            return dn;
        }

        /// <summary>
        /// Only the first subject and issuer are read. If neither exists, both stay null and the
        /// Equals call below throws NullReferenceException.
        /// </summary>
        private static Certificate GetCertificateFromXmlElement(XElement element)
        {
            var cert = new Certificate();
            cert.ID = GetStringAttribute(element, "certID");
            foreach (XElement subject in element.Descendants(_SubjectStr))
            {
                cert.Subject = GetDistinguishedNameFromXmlElement(subject);
                break;
            }
            foreach (XElement issuer in element.Descendants(_IssuerStr))
            {
                cert.Issuer = GetDistinguishedNameFromXmlElement(issuer);
                break;
            }
            // Missing or empty dates become default(DateTime), and a version that is missing or
            // won't parse becomes 0, so those values cannot be told apart from real ones.
            cert.NotBefore = GetDateTimeAttribute(element, "notBefore");
            cert.NotAfter = GetDateTimeAttribute(element, "notAfter");
            cert.Version = GetIntAttribute(element, "version");
            cert.SerialNumber = GetStringAttribute(element, "serialNumber");
            cert.SignatureAlgorithm = GetStringAttribute(element, "signatureType");
            var type = GetStringAttribute(element, "type");
            // Only type="client" marks a private key. Otherwise a certificate whose subject equals
            // its issuer, ignoring case, counts as a root CA and any other as an intermediate CA.
            if (type == "client")
            {
                cert.Type = CertificateType.ClientCertificate;
                cert.HasPrivateKey = true;
            }
            else if (cert.Subject.Equals(cert.Issuer))
            {   // guess what the cert is by analyzing the data we have
                cert.Type = CertificateType.RootCertificateAuthority;
            }
            else
            {
                cert.Type = CertificateType.IntermediateCertificateAuthority;
            }
            return cert;
        }

        private static string GetStringAttribute(XElement element, string attrName)
        {
            string str = null;
            var attr = element.Attribute(attrName);
            if (attr != null)
            {
                str = attr.Value;
            }
            return str;
        }

	    private static int GetIntAttribute(XElement element, string attrName)
        {
            int val = 0;
            Int32.TryParse(GetStringAttribute(element, attrName), out val);
            return val;
        }

        private static DateTime GetDateTimeAttribute(XElement element, string attrName)
        {
            var attr = element.Attribute(attrName);
            if ((attr != null) && !String.IsNullOrEmpty(attr.Value))
            {
                // Parsed times are converted to local time.
                return XmlConvert.ToDateTime(attr.Value, XmlDateTimeSerializationMode.Local);
            }
            return default(DateTime);
        }

        private void CheckForFatalStatus(XElement element)
        {
            var attr = element.Attribute("status");
            if (attr == null)
            {
                throw new CertificateManagerException("Status not present in response", CertificateManagerStatusCode.UnknownFailure);
            }
            // Enum.Parse accepts either a member name or a number; an unknown name throws
            // ArgumentException instead of CertificateManagerException.
            var status = (CertificateManagerStatusCode)Enum.Parse(typeof(CertificateManagerStatusCode), attr.Value);
            if (status != CertificateManagerStatusCode.Success) // fatal error
	        {
                throw new CertificateManagerException(String.Format("Fatal status {0} ({1}) from certificate storage", attr.Value, (int)status), status);
	        }
        }

        #region private classes
        private class RequestAndUserState
        {
            public WebRequest Request;
            public object UserData;
            public RequestAndUserState(WebRequest request, object userdata)
            {
                Request = request;
                UserData = userdata;
            }

        }

        /// <summary>
        /// Carries every upload argument from UploadCertificateAsync into both callbacks, because
        /// the body is written only after the request stream opens.
        /// </summary>
        private class CertUploadState : RequestAndUserState
        {
            public string CertificateFileName;
            public byte[] CertificateFileData;
            public string PrivateKeyFileName;
            public byte[] PrivateKeyFileData;
            public string PrivateKeyPassword;
            public CertUploadState(string certificateFileName, byte[] certificateFileData,
                string privateKeyFileName, byte[] privateKeyFileData,
                string privateKeyPassword, WebRequest request, object userdata)
                : base(request, userdata)
            {
                CertificateFileName = certificateFileName;
                CertificateFileData = certificateFileData;
                PrivateKeyFileName =  privateKeyFileName;
			    PrivateKeyFileData =  privateKeyFileData;
			    PrivateKeyPassword =  privateKeyPassword;
            }
        }

        private class CertRemovalState : RequestAndUserState
        {
            public string CertId;
            public CertRemovalState(string id, WebRequest request, object userdata)
                : base(request, userdata)
            {
                CertId = id;
            }
        }
        #endregion
    }
}
