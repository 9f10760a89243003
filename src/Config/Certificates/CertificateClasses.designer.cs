namespace NationalInstruments.Config.Certificates
{
    using System;

    /// <summary>
    /// Represents a X509 certificate from a LabVIEW Web Server viewpoint. 
    /// This is related to the X509Certificate of .NET. It's only purpose is to simplify
    /// dealing with certificates for LabVIEW users.
    /// </summary>
    public class Certificate
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Certificate"/> class.
        /// </summary>
        public Certificate()
        {
        }

        /// <summary>
        /// Gets the id.
        /// </summary>
        /// <value>The id.</value>
        public string ID { get; internal set; }

        /// <summary>
        /// Gets the subject.
        /// </summary>
        /// <value>The subject.</value>
        public DistingishedName Subject { get; internal set; }

        /// <summary>
        /// Gets the issuer.
        /// </summary>
        /// <value>The issuer.</value>
        public DistingishedName Issuer { get; internal set; }

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>The type.</value>
        public CertificateType Type { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether this instance has private key.
        /// </summary>
        /// <value><c>true</c> if this instance has private key; otherwise, <c>false</c>.</value>
        public bool HasPrivateKey { get; internal set; }

        /// <summary>
        /// Gets the not after.
        /// </summary>
        /// <value>The not after.</value>
        public DateTime NotAfter { get; internal set; }

        /// <summary>
        /// Gets the not before.
        /// </summary>
        /// <value>The not before.</value>
        public DateTime NotBefore { get; internal set; }

        /// <summary>
        /// Gets the serial number.
        /// </summary>
        /// <value>The serial number.</value>
        public string SerialNumber { get; internal set; }

        /// <summary>
        /// Gets the version.
        /// </summary>
        /// <value>The version.</value>
        public Int32 Version { get; internal set; }

        /// <summary>
        /// Gets the signature algorithm.
        /// </summary>
        /// <value>The signature algorithm.</value>
        public string SignatureAlgorithm { get; internal set; }

        /// <summary>
        /// Determines whether the specified certificate is equal to this instance.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns>
        /// 	<c>true</c> if the specified certificate is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(Certificate other)
        {
            if (other == null)
                return false;

            if (SerialNumber.Equals(other.SerialNumber) &&
                ID.Equals(other.ID) &&
                NotAfter.Equals(other.NotAfter) &&
                NotBefore.Equals(other.NotBefore) &&
                Subject.Equals(other.Subject) &&
                Issuer.Equals(other.Issuer))
                return true;

            return false;
        }
        /// <summary>
        /// Determines whether the specified object is equal to this instance.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns>
        /// 	<c>true</c> if the specified <see cref="System.Object"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            return (obj is Certificate) && Equals((Certificate)obj);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>
        /// A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table. 
        /// </returns>
        public override int GetHashCode()
        {
            return SerialNumber.GetHashCode();
        }
    }
    /// <summary>
    /// Holds event data from the async GetCertificates operation.
    /// </summary>
    public class GetCertificatesCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Public constructor.
        /// </summary>
        /// <param name="certificates"> The Certificates returned by the async operation.</param>
        /// <param name="exception"> Raised if an error occurs during async operation.</param>
        /// <param name="userdata">The original value passed to the async method.</param>
        public GetCertificatesCompletedEventArgs(
            System.Collections.Generic.IEnumerable<Certificate> certificates,
            Exception exception, object userdata)
            : base(exception, false, userdata)
        {
            this.Certificates = certificates;
        }

        /// <summary>
        /// The certificates returned by the async operation.
        /// </summary>
        public System.Collections.Generic.IEnumerable<Certificate> Certificates { get; protected set; }
    }
    /// <summary>
    /// Holds event data from the async UploadCertificate operation.
    /// </summary>
    public class UploadCertificateCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs
    {
        /// <summary>
        /// Public constructor.
        /// </summary>
        /// <param name="certId">The new Certificate ID.</param>
        /// <param name="exception">Exception raised if an error occurs during aysnc operation.</param>
        /// <param name="userdata">The original value passed to the async method.</param>
        public UploadCertificateCompletedEventArgs(
            string certId, Exception exception, object userdata)
            : base(exception, false, userdata)
        {
            CertId = certId;
        }

        /// <summary>
        /// the new certificate ID.
        /// </summary>
        public string CertId { get; protected set; }
    }
}
