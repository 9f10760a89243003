/*
 * Signature for handlers told when a get-certificates call completes, with its result arguments.
 */
namespace NationalInstruments.Config.Certificates
{
  public delegate void GetCertificatesCompletedEventHandler(object sender, GetCertificatesCompletedEventArgs args);
}
