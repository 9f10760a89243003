/*
 * Adapts an NIAuthenticator to IAuthenticator2 by forwarding credentials, the host, web requests,
 * the encryption key and the Begin/End open and close calls to the instance held in _niauth.
 * IsReadyForUse and PermissionsAreKnown always return true. Encrypt and Decrypt call the static
 * NIAuthenticator methods and do not use the wrapped instance.
 */
using System;
using System.Net;
using NationalInstruments.Security.Authentication.Client;

namespace NationalInstruments.SystemApi
{
	/// <summary>
	/// Utility class that wraps an NIAuthenticator as an IAuthenticator2 instance.
	/// </summary>
	public class NIAuthAuthenticator : IAuthenticator2
	{
		private NIAuthenticator _niauth;

		public NIAuthAuthenticator(NIAuthenticator niauth)
		{
			if (niauth == null)
				throw new ArgumentNullException("niauth");

			_niauth = niauth;
		}

		public bool IsReadyForUse
		{
			get { return true; }
		}

		public string Username
		{
			get { return _niauth.Username; }
		}

		public string Password
		{
			get { return _niauth.Password; }
		}

		public bool HasPermission(string permissionString)
		{
			// Names are matched with an invariant-culture, case-insensitive comparison, so "Admin"
			// matches "admin". permissionString must be non-null, because Equals is called on it.
			foreach (Permission perm in _niauth.Permissions)
			{
				if (permissionString.Equals(perm.Name, StringComparison.InvariantCultureIgnoreCase))
					return true;
			}

			return false;
		}

		public bool PermissionsAreKnown
		{
			get { return true; }
		}

		public Uri RequiredBaseUri
		{
			get { return _niauth.Host; }
		}

		public WebRequest CreateWebRequest(Uri uri)
		{
			return _niauth.CreateWebRequest(uri);
		}

		public byte[] EncryptKey
		{
			get { return _niauth.EncryptKey; }
		}

		/// <summary>
		/// The static call returns its result through an out parameter, and that value is handed
		/// back as the return value.
		/// </summary>
		public byte[] Decrypt(byte[] key, byte[] cipherText)
		{
			byte[] plainText;
			NIAuthenticator.Decrypt(key, cipherText, out plainText);
			return plainText;
		}

		public byte[] Encrypt(byte[] key, byte[] data)
		{
			byte[] encrypted_data;
			NIAuthenticator.Encrypt(key, data, out encrypted_data);
			return encrypted_data;
		}

		public void BeginOpenEncryptKey(AsyncCallback callback, object state)
		{
			_niauth.BeginOpenEncryptKey(callback, state);
		}

		public byte[] EndOpenEncryptKey(IAsyncResult result)
		{
			return _niauth.EndOpenEncryptKey(result);
		}

		public void BeginCloseEncryptKey(AsyncCallback callback, object state)
		{
			_niauth.BeginCloseEncryptKey(callback, state);
		}

		public void EndCloseEncryptKey(IAsyncResult result)
		{
			_niauth.EndCloseEncryptKey(result);
		}
	}
}
