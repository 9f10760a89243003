/*
 * Handler signature for certificate removal completion, using only the standard
 * AsyncCompletedEventArgs.
 */
using System.ComponentModel;

namespace NationalInstruments.Config.Certificates
{
  public delegate void RemoveCertificateCompletedEventHandler(object sender, AsyncCompletedEventArgs args);
}
