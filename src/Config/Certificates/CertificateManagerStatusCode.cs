/*
 * Status codes for certificate operations. Zero means success and -1 is an unspecified failure.
 * The other negative codes fall in two ranges, one starting at -225785 and an LVRT-prefixed one
 * starting at -375100, and these mostly name the same failures. Only the LVRT range has a code for
 * a missing certificate folder.
 */
namespace NationalInstruments.Config.Certificates
{
  public enum CertificateManagerStatusCode
  {
    Success = 0,
    InvalidCertificateFile = -225785,
    WrongCertificateType = -225786,
    InvalidPrivateKeyFile = -225787,
    PrivateKeyMismatch = -225788,
    IncorrectPassword = -225789,
    InvalidFilesPosted = -225790,
    CertificateStorageOutOfSpace = -225791,
    InvalidCertificateID = -225792,
    UnknownFailure = -1,
    LVRT_UnexpectedError = -375100,
    LVRT_InvalidCertificateFile = -375101,
    LVRT_WrongCertificateFile = -375102,
    LVRT_InvalidPrivateKeyFile = -375103,
    LVRT_PrivateKeyMismatch = -375104,
    LVRT_IncorrectPassword = -375105,
    LVRT_InvalidFilesPosted = -375106,
    LVRT_CertificateStorageOutOfSpace = -375107,
    LVRT_InvalidCertificateID = -375108,
    LVRT_CertificateFolderNotPresent = -375109,
  }
}
