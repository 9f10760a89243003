/*
 * Wraps the framework's MD5 in a HashAlgorithm. HashCore streams each block into the inner object,
 * and HashFinal closes it, takes the digest and resets it, so that one instance can hash again.
 */
using System.Security.Cryptography;

namespace NationalInstruments.Security.Authentication.Client
{
    /// <summary>
    /// Computes MD5 digests; the work is handed on to the framework's MD5.
    /// </summary>
    internal class MD5Managed : HashAlgorithm
    {
        private readonly MD5 _md5 = MD5.Create();

        public MD5Managed()
        {
            // 128 bits, a 16-byte digest.
            HashSizeValue = 128;
        }

        public override void Initialize()
        {
            _md5.Initialize();
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            _md5.TransformBlock(array, ibStart, cbSize, null, 0);
        }

        protected override byte[] HashFinal()
        {
            // All input has already passed through HashCore, so the final block is empty.
            _md5.TransformFinalBlock(new byte[0], 0, 0);
            byte[] hash = _md5.Hash;
            _md5.Initialize();
            return hash;
        }
    }
}
