namespace NationalInstruments.Security.Authentication.Client
{
    /// <summary>
    /// Helpers whose implementation differs between the platforms the client runs on.
    /// </summary>
    internal static class CrossPlatformHelper
    {
        public static string UrlEncode(string value)
        {
            return System.Web.HttpUtility.UrlEncode(value);
        }
    }
}
