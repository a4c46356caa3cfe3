/*
 * Represents a certificate's private key held remotely by Cloudhub, addressed by a session and a
 * certificate alias. Signing goes through a signature CSP created for each digest algorithm and
 * given this key. Its internal SignHashAsync sends the hash to Cloudhub and checks the returned
 * signature locally against the certificate's public key before handing it back. Encryption is not
 * offered.
 */
using System.Threading.Tasks;
using Melsano.Cloudhub.ClientCore;
using Melsano.Cloudhub.Client;
using Melsano.Pki;
using Melsano.RestClient;
using Melsano.Signer.Api;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Business.CloudCertificates;

public class CloudhubPrivateKey : IPrivateKey {
    private readonly ICloudhubService cloudhubService;
    private readonly ExceptionBuilder exception;
    private readonly ILogger<CloudhubPrivateKey> logger;
    private readonly string session;
    private readonly string certificateAlias;
    private readonly PublicKey publicKey;

    public CloudhubPrivateKey(ICloudhubService cloudhubService, ExceptionBuilder exception, ILogger<CloudhubPrivateKey> logger, string session, string certificateAlias, PublicKey publicKey) {
        this.cloudhubService = cloudhubService;
        this.exception = exception;
        this.logger = logger;
        this.session = session;
        this.certificateAlias = certificateAlias;
        this.publicKey = publicKey;
    }

    public IEncryptionCsp GetEncryptionCsp() {
        // Only signing is supported, so any request for an encryption CSP throws.
        throw new NotSupportedException();
    }

    public ISignatureCsp GetSignatureCsp(DigestAlgorithm digestAlgorithm) {
        return new CloudhubSignatureCsp(this, digestAlgorithm);
    }

    internal async Task<byte[]> SignHashAsync(byte[] hash, DigestAlgorithm digestAlgorithm) {
        byte[] signature;
        try {
            signature = await cloudhubService.SignHashAsync(new Melsano.Cloudhub.Api.SignHashRequest {
                Session = session,
                CertificateAlias = certificateAlias,
                Hash = hash,
                DigestAlgorithm = digestAlgorithm.Name
            });
        } catch (RestException ex) when (ex is not RestUnreachableException) {
            // Only REST errors other than an unreachable Cloudhub are logged and mapped to
            // CertificateForbidden. Unreachable errors and any non-REST exception propagate
            // unchanged.
            logger.LogWarning(ex, "Cloudhub rejected a hash signing request for session {Session}, certificate {CertificateAlias}, digest {DigestAlgorithm}", session, certificateAlias, digestAlgorithm.Name);
            throw exception.Api(ex, ErrorCodes.CertificateForbidden, new { ex.Message });
        }

        // The signature is self-checked against the certificate's public key
        if (!VerifyHash(hash, signature, digestAlgorithm)) {
            // A signature that fails verification is never returned; the caller gets
            // InvalidTrustServiceSignature instead.
            logger.LogError("Cloudhub returned a signature that does not verify against the certificate's public key for session {Session}, certificate {CertificateAlias}, digest {DigestAlgorithm}", session, certificateAlias, digestAlgorithm.Name);
            throw exception.Api(ErrorCodes.InvalidTrustServiceSignature);
        }

        return signature;
    }

    /// <summary>
    /// Verifies with the public key given at construction, using the signature algorithm that the
    /// key's own algorithm derives for the digest. The session and alias must therefore refer to
    /// the certificate this key belongs to, or every signature will be rejected.
    /// </summary>
    internal bool VerifyHash(byte[] hashSigned, byte[] signature, DigestAlgorithm digestAlgorithm) {
        return publicKey.Algorithm
            .GetSignatureAlgorithm(digestAlgorithm)
            .GetCsp(publicKey)
            .VerifyHash(hashSigned, signature);
    }
}
