using System;
using System.Net;

namespace NationalInstruments.SystemApi
{
    /// <summary>
    /// System API Authenticator class for web services security model
    /// </summary>
    public interface IAuthenticator
    {
        /// <summary>
        /// Call this before using credentials or the encryption key.
        /// </summary>
        bool IsReadyForUse { get; }
        string Username { get; }
        string Password { get; }
        /// <summary>
        /// Check whether this prospective caller has a specific permission.
        /// Returns false if the user has not supplied credentials or has supplied incorrect credentials.
        /// </summary>
        /// <param name="permissionString">the specific permission name to check for.</param>
        /// <returns>True if the authenticated user has the specified permission, false otherwise.</returns>
        bool HasPermission(string permissionString);
        /// <summary>
        /// Builds a request carrying this authenticator's credentials.
        /// </summary>
        WebRequest CreateWebRequest(Uri uri);

        /// <summary>
        /// Call BeginOpenEncryptKey and EndOpenEncryptKey in pairs; the key is usable between open
        /// and close.
        /// </summary>
        byte[] EncryptKey { get; }
        void BeginOpenEncryptKey(AsyncCallback callback, object state);
        byte[] EndOpenEncryptKey(IAsyncResult result);
        void BeginCloseEncryptKey(AsyncCallback callback, object state);
        void EndCloseEncryptKey(IAsyncResult result);
        /// <summary>
        /// Encrypt and Decrypt take the key explicitly, so any key obtained from the open call can
        /// be used.
        /// </summary>
        byte[] Encrypt(byte[] key, byte[] data);
        byte[] Decrypt(byte[] key, byte[] cipherText);
    }

    /// <summary>
    /// System API Authenticator for web services security model, with more properties
    /// </summary>
    public interface IAuthenticator2 : IAuthenticator
    {
        /// <summary>
        /// Requests are expected to target this base address.
        /// </summary>
        Uri RequiredBaseUri { get; }
        /// <summary>
        /// When false, HasPermission answers may not reflect the server's permissions.
        /// </summary>
        bool PermissionsAreKnown { get; }
    }
}
