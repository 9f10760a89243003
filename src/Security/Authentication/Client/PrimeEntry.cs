using Mono.Math;

namespace NationalInstruments.Security.Authentication.Client // Ignore Spelling: Authenticator
{
    /// <summary>
    /// Used to cache known prime numbers.
    /// </summary>
    internal struct PrimeEntry
    {
        /// <summary>
        /// Encoded text forms kept alongside the parsed N and g values.
        /// </summary>
        public string NEnc;
        public string gEnc;
        public BigInteger N;
        public BigInteger g;
    }
}
