/*
 * Holds the subject or issuer fields of a certificate, filled from the response XML by
 * CertificateManager, which treats a certificate as a root authority when its subject equals its
 * issuer. Equality compares all six fields case-insensitively, hashing uses only the common name,
 * and ToString joins the non-empty fields into one comma-separated string.
 */
using System;
using System.Text;

namespace NationalInstruments.Config.Certificates
{
    public class DistingishedName
    {
        public DistingishedName()
        {
        }

        /// <summary>
        /// Setters are internal, so code outside the assembly can only read these; a field stays
        /// null when its XML element is absent.
        /// </summary>
        public string CommonName { get; internal set; }

        public string Country { get; internal set; }

        public string State { get; internal set; }

        public string Locality { get; internal set; }

        public string OrganizationName { get; internal set; }

        public string OrganizationalUnit { get; internal set; }

        /// <summary>
        /// Each field is compared case-insensitively under the invariant culture; two nulls count
        /// as equal, but null against a value does not, so "Acme" matches "ACME" while null does
        /// not match "".
        /// </summary>
        public bool Equals(DistingishedName other)
        {
            if (other == null)
            {
                return false;
            }
            return
                String.Equals(CommonName, other.CommonName, StringComparison.InvariantCultureIgnoreCase) &&
                String.Equals(Country, other.Country, StringComparison.InvariantCultureIgnoreCase) &&
                String.Equals(State, other.State, StringComparison.InvariantCultureIgnoreCase) &&
                String.Equals(Locality, other.Locality, StringComparison.InvariantCultureIgnoreCase) &&
                String.Equals(OrganizationName, other.OrganizationName, StringComparison.InvariantCultureIgnoreCase) &&
                String.Equals(OrganizationalUnit, other.OrganizationalUnit, StringComparison.InvariantCultureIgnoreCase);
        }

        public override bool Equals(Object obj)
        {
            return obj is DistingishedName && Equals((DistingishedName)obj);
        }

        /// <summary>
        /// Only CommonName is hashed, with the same comparer as Equals, so equal names always share
        /// a hash; names differing only in other fields merely collide.
        /// </summary>
        public override int GetHashCode()
        {
            return CommonName == null ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(CommonName);
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            if (!string.IsNullOrEmpty(CommonName))
            {
                sb.Append("CN=");
                sb.Append(CommonName);
            }
            if (!string.IsNullOrEmpty(OrganizationalUnit))
            {
                // A comma is written only after an earlier part, so an all-empty name gives "" and
                // a name with CN "dev" and C "US" gives "CN=dev,C=US".
                if (sb.Length != 0)
                {
                    sb.Append(",");
                }
                sb.Append("OU=");
                sb.Append(OrganizationalUnit);
            }
            if (!string.IsNullOrEmpty(OrganizationName))
            {
                if (sb.Length != 0)
                {
                    sb.Append(",");
                }
                sb.Append("O=");
                sb.Append(OrganizationName);
            }
            if (!string.IsNullOrEmpty(Locality))
            {
                if (sb.Length != 0)
                {
                    sb.Append(",");
                }
                sb.Append("L=");
                sb.Append(Locality);
            }
            if (!string.IsNullOrEmpty(State))
            {
                if (sb.Length != 0)
                {
                    sb.Append(",");
                }
                sb.Append("S=");
                sb.Append(State);
            }
            if (!string.IsNullOrEmpty(Country))
            {
                if (sb.Length != 0)
                {
                    sb.Append(",");
                }
                sb.Append("C=");
                sb.Append(Country);
            }
            return sb.ToString();
        }
    }
}
