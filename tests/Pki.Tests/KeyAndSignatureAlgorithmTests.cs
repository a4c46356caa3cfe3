/*
 * Exercises the key and signature algorithm types with keys made by .NET. RSA and EC keys sign
 * data, and the algorithms verify it, or refuse it when the data, the digest or the key differ.
 * Keys are also round-tripped through their encodings, PEM included. EC points are built from raw
 * coordinates with and without the curve check, and algorithms are looked up by OID and by XML
 * signature URI.
 */
using System.Security.Cryptography;
using System.Text;
using Melsano.Pki;

namespace Pki.Tests;

/// <summary>
/// 039's keys and signature algorithms (no licence is needed for them).
/// </summary>
public class KeyAndSignatureAlgorithmTests
{
    /// <summary>
    /// The data every signature in these tests covers.
    /// </summary>
    private static readonly byte[] data = Encoding.UTF8.GetBytes("to be signed");

    [Fact]
    public void RsaKeySignsAndSignatureAlgorithmVerifies()
    {
        using var rsa = RSA.Create(2048);
        var privateKey = PrivateKey.GetInstance(rsa);
        // SignData hashes the data with SHA-256 and signs that hash with the RSA key.
        var signature = privateKey.GetSignatureCsp(DigestAlgorithm.SHA256).SignData(data);

        var publicKey = PublicKey.GetInstance(rsa);
        Assert.Equal(2048, publicKey.KeySize);
        Assert.True(SignatureAlgorithm.SHA256WithRSA.VerifyData(publicKey, data, signature));
        // Changed data fails against the same signature.
        Assert.False(SignatureAlgorithm.SHA256WithRSA.VerifyData(publicKey, Encoding.UTF8.GetBytes("tampered"), signature));
        // The digest is part of the algorithm: the same signature does not verify as SHA-512.
        Assert.False(SignatureAlgorithm.SHA512WithRSA.VerifyData(publicKey, data, signature));
    }

    [Fact]
    public void ExportedKeysDecodeToTheSameKeyPair()
    {
        // 044's database key store keeps the private key as PKCS#8 and the public key as its
        // SubjectPublicKeyInfo, and signs with the decoded key.
        using var rsa = RSA.Create(2048);
        // Export gives the PKCS#8 bytes, and Decode turns them back into a key that can sign.
        var privateKey = PrivateKey.Decode(PrivateKey.GetInstance(rsa).Export());
        var publicKey = PublicKey.Decode(PublicKey.GetInstance(rsa).GetEncodedValue());

        var signature = privateKey.GetSignatureCsp(DigestAlgorithm.SHA256).SignData(data);
        Assert.True(SignatureAlgorithm.SHA256WithRSA.VerifyData(publicKey, data, signature));
    }

    [Fact]
    public void EcPointIsCheckedOnItsCurveWhenStrict()
    {
        using var ec = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var q = ec.ExportParameters(false).Q;
        // Uncompressed point: the 0x04 prefix followed by X and Y, 65 bytes for a P-256 key.
        var point = new byte[] { 0x04 }.Concat(q.X!).Concat(q.Y!).ToArray();
        // The OID is the named-curve identifier of P-256, the curve the key was made on.
        Assert.True(PublicKey.GetInstance(ec).IsEquivalent(ECPublicKey.CreateFromQ(point, "1.2.840.10045.3.1.7")));

        // Flipping the lowest bit of Y moves the point off the curve.
        point[^1] ^= 1;
        Assert.ThrowsAny<CryptographicException>(() => ECPublicKey.CreateFromQ(point, "1.2.840.10045.3.1.7"));
        // With strict false the point is accepted without the on-curve check.
        Assert.NotNull(ECPublicKey.CreateFromQ(point, "1.2.840.10045.3.1.7", strict: false));
    }

    [Fact]
    public void EcKeySignsAndVerifiesThroughItsAlgorithm()
    {
        using var ec = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        var signature = new ECPrivateKey(ec).GetSignatureCsp(DigestAlgorithm.SHA256).SignData(data);
        var publicKey = new ECPublicKey(ec.ExportParameters(false));
        // For EC with SHA-256 the algorithm is ECDSA with SHA-256, identified by the OID asserted
        // below.
        var algorithm = PKAlgorithm.EC.GetSignatureAlgorithm(DigestAlgorithm.SHA256);
        Assert.Equal("1.2.840.10045.4.3.2", algorithm.Oid);
        Assert.True(algorithm.VerifyData(publicKey, data, signature));
    }

    [Fact]
    public void PublicKeyDecodedFromPemIsTheSameKey()
    {
        using var rsa = RSA.Create(2048);
        using var other = RSA.Create(2048);
        // Decode also takes the PEM text of a SubjectPublicKeyInfo, not only DER.
        var decoded = PublicKey.Decode(rsa.ExportSubjectPublicKeyInfoPem());
        Assert.True(decoded.IsEquivalent(PublicKey.GetInstance(rsa)));
        // IsEquivalent compares key values, so a different key of the same size is not equivalent.
        Assert.False(decoded.IsEquivalent(PublicKey.GetInstance(other)));
        var signature = rsa.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // The decoded key verifies a signature made directly by .NET, given only the digest
        // algorithm.
        Assert.True(decoded.VerifyData(DigestAlgorithm.SHA256, data, signature));
    }

    [Fact]
    public void AlgorithmsAreFoundByOidAndXmlUri()
    {
        Assert.Equal(SignatureAlgorithm.SHA256WithRSA, SignatureAlgorithm.GetInstanceByOid("1.2.840.113549.1.1.11"));
        // The OIW alias of SHA-1 with RSA.
        Assert.Equal(SignatureAlgorithm.SHA1WithRSA, SignatureAlgorithm.GetInstanceByOid("1.3.14.3.2.29"));
        Assert.Equal(SignatureAlgorithm.SHA512WithRSA, SignatureAlgorithm.GetInstanceByXmlUri("http://www.w3.org/2001/04/xmldsig-more#rsa-sha512"));
        // An OID with no known algorithm throws NotSupportedException rather than returning null.
        Assert.Throws<NotSupportedException>(() => SignatureAlgorithm.GetInstanceByOid("1.2.3.4"));
        // Only SHA-256 and up are "safe".
        Assert.DoesNotContain(SignatureAlgorithm.SHA1WithRSA, SignatureAlgorithm.GetSafeAlgorithms());
        Assert.Contains(SignatureAlgorithm.SHA384WithRSA, SignatureAlgorithm.GetSafeAlgorithms());
    }
}
