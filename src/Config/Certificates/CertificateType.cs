/*
 * Kinds of certificate: root authority, intermediate authority or client, valued 0 to 2.
 */
namespace NationalInstruments.Config.Certificates
{
  public enum CertificateType
  {
    RootCertificateAuthority,
    IntermediateCertificateAuthority,
    ClientCertificate,
  }
}
