using System;
using System.IO;
using System.Security.Cryptography;

namespace NationalInstruments.Security.Cryptography
{
/// <summary>
/// The MGF1 mask generation function (PKCS #1 v2.2, appendix B.2.1) as a hash algorithm: the hash
/// of a seed is the mask built from it with the given hash, as long as the seed.
/// </summary>
public class MGF1CryptoServiceProvider : HashAlgorithm
{
    /// <summary>
    /// The hash that the mask is built with.
    /// </summary>
    private readonly HashAlgorithm _hash;

    /// <summary>
    /// The seed gathered so far.
    /// </summary>
    private MemoryStream _seed = new MemoryStream();

    public MGF1CryptoServiceProvider(HashAlgorithm hash)
    {
        if (hash == null)
            throw new ArgumentNullException();

        _hash = hash;
    }

    public override void Initialize()
    {
        _seed = new MemoryStream();
    }

    protected override void HashCore(byte[] array, int ibStart, int cbSize)
    {
        _seed.Write(array, ibStart, cbSize);
    }

    protected override byte[] HashFinal()
    {
        byte[] seed = _seed.ToArray();
        byte[] mask = new byte[seed.Length];
        byte[] block = new byte[seed.Length + 4];
        Array.Copy(seed, block, seed.Length);

        // T = Hash(seed || C(0)) || Hash(seed || C(1)) || ..., cut to the seed's length
        for (uint counter = 0, done = 0; done < mask.Length; ++counter)
        {
            block[seed.Length] = (byte) (counter >> 24);
            block[seed.Length + 1] = (byte) (counter >> 16);
            block[seed.Length + 2] = (byte) (counter >> 8);
            block[seed.Length + 3] = (byte) counter;
            byte[] h = _hash.ComputeHash(block);
            int n = Math.Min(h.Length, mask.Length - (int) done);
            Array.Copy(h, 0, mask, done, n);
            done += (uint) n;
        }

        Initialize();
        return mask;
    }
}
}
