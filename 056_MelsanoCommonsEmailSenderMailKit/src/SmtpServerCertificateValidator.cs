/*
 * Decides whether MailKit accepts an SMTP server certificate, either by accepting any certificate
 * or by comparing a hash of its raw bytes with a configured hex thumbprint. The hash algorithm
 * follows from the thumbprint length, and each outcome is logged together with the certificate in
 * Base64.
 */
using Microsoft.Extensions.Logging;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Melsano.Commons.EmailSender.MailKit;

internal class SmtpServerCertificateValidator
{
    private readonly MailKitEmailSenderOptions options;
    private readonly ILogger logger;

    public SmtpServerCertificateValidator(MailKitEmailSenderOptions options, ILogger logger)
    {
        this.options = options;
        this.logger = logger;
    }

    /// <summary>Validate an SMTP server SSL/TLS certificate.</summary>
    /// <remarks>
    ///     <para>Validate an SMTP server SSL/TLS certificate based on the specified options.</para>
    ///     <para>One of <see cref="MailKitEmailSenderOptions.DangerousAcceptAnyServerCertificate"/> or <see cref="MailKitEmailSenderOptions.ServerCertificateThumbprint"/> must be provided.</para>
    /// </remarks>
    public bool ValidateCertificate(
        object sender,
        X509Certificate? certificate,
        X509Chain? chain,
        SslPolicyErrors sslPolicyErrors)
    {
        // The certificate's raw bytes are what gets hashed; the chain and policy errors passed in
        // are not consulted.
        var certBytes = certificate!.GetRawCertData();
        var certBase64 = Convert.ToBase64String(certBytes);

        if (options.DangerousAcceptAnyServerCertificate)
        {
            // In accept-any mode a SHA-256 thumbprint is still computed, but only for the log
            // entry.
            var actualThumbprint = InternalUtil.ConvertToHexString(SHA256.Create().ComputeHash(certBytes));
            logger.LogInformation("Bypassed SMTP server certificate validation ({Thumbprint}) -- certificate: {Certificate}", actualThumbprint, certBase64);
            return true;
        }

        // Each byte takes two hex characters, so a 64-character thumbprint gives 32 bytes and
        // selects SHA-256. A 40-character thumbprint selects SHA-1, and other lengths throw
        // NotSupportedException.
        var hashAlgorithm = InternalUtil.GetHashAlgorithmByLength(options.ServerCertificateThumbprint!.Length / 2);
        var hashBytes = hashAlgorithm.ComputeHash(certBytes);
        var hashHex = InternalUtil.ConvertToHexString(hashBytes);

        // The comparison ignores case, so an uppercase configured thumbprint matches the lowercase
        // hex output.
        if (options.ServerCertificateThumbprint.Equals(hashHex, StringComparison.OrdinalIgnoreCase))
        {
            logger.LogInformation("SMTP server certificate matched expected thumbprint ({Thumbprint}) -- certificate: {Certificate}", hashHex, certBase64);
            return true;
        }

        logger.LogWarning("SMTP server certificate did not match expected thumbprint (expected: {ExpectedThumbprint}, actual: {ActualThumbprint}) -- certificate: {Certificate}", options.ServerCertificateThumbprint, hashHex, certBase64);
        return false;
    }
}
