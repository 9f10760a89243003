namespace NationalInstruments.SystemApi
{
    /// <summary>
    /// Adds firmware upload requests.
    /// </summary>
    public interface IRequestFactory2 : IRequestFactory
    {
        // Creates an authenticated request for sending a firmware file.
        IRequest CreateFirmwareRequest(string host);
    }
}
