/*
 * Exercises the challenge step of RestrictedProducts. GetChallenge issues a 16-byte challenge,
 * LoadLicense refuses a licence whose challenge signature does not verify, and a challenge that
 * was already used or never issued is rejected as invalid.
 */
using System.Security.Cryptography;
using Melsano.Pki;
using Melsano.Pki.RestrictedProductsLicenser;

namespace Pki.Tests;

/// <summary>
/// 020: a restricted licence loads only with a single-use challenge signed by the vendor's key.
/// </summary>
public class RestrictedProductsTests
{
    [Fact]
    public void ChallengeSignedWithAnotherKeyIsRefusedAndSpent()
    {
        var challenge = RestrictedProducts.GetChallenge();
        Assert.Equal(16, challenge.Length);
        using var rsa = RSA.Create(2048);
        var signature = rsa.SignData(challenge, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);

        // The signature comes from a freshly generated key, so verification fails; this first
        // attempt also uses up the challenge.
        var ex = Assert.Throws<LicenseException>(() => RestrictedProducts.LoadLicense("Melsano TELRETO", new byte[] { 1 }, challenge, signature));
        Assert.Equal("Challenge signature mismatch", ex.Message);

        ex = Assert.Throws<LicenseException>(() => RestrictedProducts.LoadLicense("Melsano TELRETO", new byte[] { 1 }, challenge, signature));
        Assert.Equal("Invalid challenge", ex.Message);
    }

    [Fact]
    public void UnknownChallengeOrProductIsRefused()
    {
        // A challenge GetChallenge never issued is refused as invalid.
        var ex = Assert.Throws<LicenseException>(() => RestrictedProducts.LoadLicense("Melsano TELRETO", new byte[] { 1 }, new byte[16], new byte[256]));
        Assert.Equal("Invalid challenge", ex.Message);

        var challenge = RestrictedProducts.GetChallenge();
        // With a valid challenge, a product name without a known key is refused by its name.
        ex = Assert.Throws<LicenseException>(() => RestrictedProducts.LoadLicense("Other product", new byte[] { 1 }, challenge, new byte[256]));
        Assert.StartsWith("No known product ID key", ex.Message);
    }
}
