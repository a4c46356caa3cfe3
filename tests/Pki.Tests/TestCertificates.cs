/*
 * Creates a new 2048-bit RSA key and a self-signed SHA-256 certificate for it, returning the key
 * and the certificate's DER bytes.
 */
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Pki.Tests;

/// <summary>
/// Certificates made on the fly for the tests.
/// </summary>
internal static class TestCertificates
{
    public static (RSA key, byte[] der) SelfSigned(string subject = "CN=Pki Tests")
    {
        var key = RSA.Create(2048);
        var request = new CertificateRequest(subject, key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        // Validity starts a day back; the certificate object is disposed once its raw bytes are
        // returned.
        using var cert = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1));
        return (key, cert.RawData);
    }
}
