namespace NationalInstruments.SystemApi
{
    /// <summary>
    /// Chooses between authenticated, encrypted and anonymous requests for a host.
    /// </summary>
    public interface IRequestFactory
    {
        // Creates an authenticated request for use with an unencrypted connection.
        IRequest CreateAuthenticatedRequest(string host);

        // Creates an authenticated request for use in an encrypted connection.
        IRequest CreateEncryptedRequest(string host);

        // Creates an unauthenticated request.
        IRequest CreateOpenRequest(string host);
    }
}
