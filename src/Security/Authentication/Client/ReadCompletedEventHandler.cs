/*
 * Internal handler signature for read-completed events, carrying ReadCompletedEventArgs with the
 * result.
 */
namespace NationalInstruments.Security.Authentication.Client
{
    internal delegate void ReadCompletedEventHandler(object sender, ReadCompletedEventArgs args);
}
