#if !SILVERLIGHT

using System;
using System.Security.Cryptography;
using System.Linq;



namespace NationalInstruments.Security.Cryptography
{
/// <summary>
/// Utilities related to the actual SRP computations.
/// </summary>
public class SRP
{
    /// <summary>
    /// Cached message digest engine, one for each thread, as a SHA1 instance is not thread-safe.
    /// </summary>
    [ThreadStatic] private static SHA1 _sha;

    private static SHA1 SHA
    {
        get { return _sha ?? (_sha = new SHA1Managed()); }
    }

    /// <summary>
    /// Returns a BigInteger containing <paramref name="bits" /> random bits.
    /// </summary>
    public static Mono.Math.BigInteger Random(int bits)
    {
        return Mono.Math.BigInteger.GenerateRandom(bits);
    }

    /// <summary>
    /// Normal client "a" value.
    /// </summary>
    public static Mono.Math.BigInteger a()
    {
        return Random(512);
    }

    /// <summary>
    /// Normal server "b" value.
    /// </summary>
    public static Mono.Math.BigInteger b()
    {
        return Random(512);
    }

    public static Mono.Math.BigInteger A(Mono.Math.BigInteger N, Mono.Math.BigInteger g, Mono.Math.BigInteger a)
    {
        if (N == null || g == null || a == null)
            throw new System.ArgumentNullException();

        return g.ModPow(a, N);
    }

    public static Mono.Math.BigInteger B(Mono.Math.BigInteger N, Mono.Math.BigInteger g, Mono.Math.BigInteger v, Mono.Math.BigInteger b)
    {
        if (N == null || g == null || v == null || b == null)
            throw new System.ArgumentNullException();

        return (k(N, g)*v + g.ModPow(b, N)) % N;
    }

    public static Mono.Math.BigInteger u(Mono.Math.BigInteger A, Mono.Math.BigInteger B)
    {
        if (A == null || B == null)
            throw new ArgumentNullException();

        var a = A.GetBytes();
        var b = B.GetBytes();
        var AB = a.Concat(b).ToArray();
        return new Mono.Math.BigInteger(SHA.ComputeHash(AB));
    }

    public static Mono.Math.BigInteger k(Mono.Math.BigInteger N, Mono.Math.BigInteger g)
    {
        if (N == null || g == null)
            throw new ArgumentNullException();

        var n = N.GetBytes();
        // left-pad 'g' to length of N if needed
        byte[] G = g.GetBytes();
        int l = G.Length;
        if (l < n.Length)
        {
            Array.Resize(ref G, n.Length);
            Array.Copy(G, 0, G, G.Length - l, l);
            Array.Clear(G, 0, G.Length - l);
        }
        var nG = n.Concat(G).ToArray();
        return new Mono.Math.BigInteger(SHA.ComputeHash(nG));
    }

    public static Mono.Math.BigInteger x(byte[] salt, string username, string password)
    {
        if (salt == null)
            throw new ArgumentNullException();
            
        if (username == null) username = "";
        if (password == null) password = "";

        var up = System.Text.Encoding.UTF8.GetBytes(username + ":" + password);
        var hup = SHA.ComputeHash(up);

        var shup = salt.Concat(hup).ToArray();
        return new Mono.Math.BigInteger(SHA.ComputeHash(shup));
    }

    public static Mono.Math.BigInteger Sc(
        Mono.Math.BigInteger N,
        Mono.Math.BigInteger g, 
        Mono.Math.BigInteger B,
        Mono.Math.BigInteger k,
        Mono.Math.BigInteger x,
        Mono.Math.BigInteger a,
        Mono.Math.BigInteger u)
    {
        if (N == null || g == null || B == null || k == null || x == null || a == null || u == null)
            throw new System.ArgumentNullException();

        return (B + k*(N - g.ModPow(x, N)) % N).ModPow(a + u*x, N);
    }

    [Obsolete("call Sc instead")]
    public static Mono.Math.BigInteger S(
        Mono.Math.BigInteger N,
        Mono.Math.BigInteger g,
        Mono.Math.BigInteger B,
        Mono.Math.BigInteger k,
        Mono.Math.BigInteger x,
        Mono.Math.BigInteger a,
        Mono.Math.BigInteger u)
    {
        return Sc(N, g, B, k, x, a, u);
    }

    public static Mono.Math.BigInteger Ss(
        Mono.Math.BigInteger N, 
        Mono.Math.BigInteger A, 
        Mono.Math.BigInteger v, 
        Mono.Math.BigInteger u, 
        Mono.Math.BigInteger b)
    {
        if (N == null || A == null || v == null || u == null || b == null)
            throw new System.ArgumentNullException();

        return (A * v.ModPow(u, N)).ModPow(b, N);
    }

    public static byte[] K(Mono.Math.BigInteger S)
    {
        if (S == null)
            throw new System.ArgumentNullException();

        MGF1CryptoServiceProvider csp = new MGF1CryptoServiceProvider(SHA);
        var K = csp.ComputeHash(S.GetBytes());
        return K;
    }

    public static byte[] Mc(
        Mono.Math.BigInteger N,
        Mono.Math.BigInteger g, 
        string username, 
        byte[] salt, 
        Mono.Math.BigInteger A, 
        Mono.Math.BigInteger B, 
        byte[] K)
    {
        if (N == null || g == null || salt == null || A == null || B == null || K == null)
            throw new ArgumentNullException();
        if (username == null) username = "";

        byte[] hN = SHA.ComputeHash(N.GetBytes());
        byte[] hg = SHA.ComputeHash(g.GetBytes());
        byte[] G = XorByteArras(hN, hg);

        var hu = SHA.ComputeHash(System.Text.Encoding.UTF8.GetBytes(username));

        G = G.Concat(hu).ToArray();
        G = G.Concat(salt).ToArray();
        G = G.Concat(A.GetBytes()).ToArray();
        G = G.Concat(B.GetBytes()).ToArray();
        G = G.Concat(K).ToArray();
        G = SHA.ComputeHash(G);

        return G;
    }

    [Obsolete("call Mc instead")]
    public static byte[] M(
        Mono.Math.BigInteger N,
        Mono.Math.BigInteger g,
        string username,
        byte[] salt,
        Mono.Math.BigInteger A,
        Mono.Math.BigInteger B,
        byte[] K)
    {
        return Mc(N, g, username, salt, A, B, K);
    }

    public static byte[] Ms(Mono.Math.BigInteger A, byte[] M, byte[] K)
    {
        if (A == null || M == null || K == null)
            throw new ArgumentNullException();

        var Aba = A.GetBytes();
        var G = Aba.Concat(M).ToArray();
        G = G.Concat(K).ToArray();
        G = SHA.ComputeHash(G);

        return G;
    }

    public static Mono.Math.BigInteger v(Mono.Math.BigInteger N, Mono.Math.BigInteger g, Mono.Math.BigInteger x)
    {
        if (N == null || g == null || x == null)
            throw new ArgumentNullException();

        return g.ModPow(x, N);
    }

    [Obsolete("call v instead")]
    public static Mono.Math.BigInteger V(Mono.Math.BigInteger N, Mono.Math.BigInteger g, Mono.Math.BigInteger x)
    {
        return v(N, g, x);
    }

    static byte[] XorByteArras(byte[] array1, byte[] array2)
    {
        if (array1 == null || array2 == null)
            throw new System.ArgumentNullException();
        if (array1.Length == 0 || array1.Length != array2.Length)
            throw new System.ArgumentOutOfRangeException();

        byte[] result = new byte[array1.Length];
        for (int i = 0; i < array1.Length; i++)
            result[i] = (byte) (array1[i] ^ array2[i]);
        return result;
    }
}
}

#endif
