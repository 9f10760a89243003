/*
 * Signature for handlers told when a certificate upload completes, receiving
 * UploadCertificateCompletedEventArgs.
 */
namespace NationalInstruments.Config.Certificates
{
  public delegate void UploadCertificateCompletedEventHandler(object sender, UploadCertificateCompletedEventArgs args);
}
