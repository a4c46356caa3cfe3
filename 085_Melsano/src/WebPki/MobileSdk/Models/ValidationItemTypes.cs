namespace Melsano.WebPki.MobileSdk.Models
{
    /// <summary>
    /// Each member carries an explicit number, so reordering members keeps their values.
    /// Renumbering a member changes what a stored or exchanged integer means, and so does reusing a
    /// number.
    /// </summary>
    public enum ValidationItemTypes
    {
        /// <summary>
        /// No problem was found in the validated item.
        /// </summary>
        Success = 0,

        /// <summary>
        /// The certificate is not valid yet.
        /// </summary>
        CertificateNotYetValid = 1,

        /// <summary>
        /// The certificate has expired.
        /// </summary>
        CertificateExpired = 2,

        /// <summary>
        /// The certificate is expired and/or is revoked.
        /// </summary>
        CertificateRevoked = 3,

        /// <summary>
        /// A signed entity has an issuer but no issuer could be found.
        /// </summary>
        CertificateIssuerNotFound = 4,

        /// <summary>
        /// Revocation status could not be verified because no (valid) revocation
        /// information (CRLs and Ocsp responses) was not available for a certificate.
        /// </summary>
        CertificateRevocationStatusUnknown = 5,

        /// <summary>
        /// The root certificate is not present in any of the supplied trust stores.
        /// </summary>
        CertificateChainRootNotTrusted = 6,

        /// <summary>
        /// A certificate's signature (<code>certificate.sig</code>) is invalid.
        /// </summary>
        InvalidCertificateSignature = 7,

        /// <summary>
        /// There was an error decoding a certificate or an unexpected type was found.
        /// </summary>
        DecodeError = 8,

        /// <summary>
        /// A required signed attribute is missing.
        /// </summary>   
        RequiredSignedAttributeMissing = 9,

        /// <summary>
        /// A signed attribute has forbidden.
        /// </summary>
        ForbiddenSignedAttributePresent = 10,

        /// <summary>
        /// A required unsigned attribute is missing.
        /// </summary>
        RequiredUnsignedAttributeMissing = 11,

        /// <summary>
        /// An unsigned attribute has forbidden.
        /// </summary>
        ForbiddenUnsignedAttributePresent = 12,

        /// <summary>
        /// Mismatch between the content-type attribute and the content of the encapsulated content
        /// of a messageDigest attribute or a content-hints attribute with a hash function.
        /// </summary>
        ContentTypeMismatch = 13,

        /// <summary>
        /// Mismatch between a messageDigest attribute and the hash value of the encapsulated
        /// content type.
        /// </summary>
        MessageDigestMismatch = 14,

        /// <summary>
        /// A signing-certificate(-v2) attribute is invalid. Did not contain a hash of any certificate or
        /// contains a hash of any certificate that does not identify a certificate of the
        /// certificate chain.
        /// </summary>
        SigningCertificateDigestMismatch = 15,

        /// <summary>
        /// The signature algorithm validation failed (weak algorithm).
        /// </summary>
        SignatureAlgorithmValidationFailed = 16,

        /// <summary>
        /// A revocation data item (OCSP response or CRL) was issued before the grace
        /// period of its issuer.
        /// </summary>
        RevocationDataIssuedBeforeGracePeriod = 17,

        /// <summary>
        /// An uncertified date reference.
        /// </summary>
        UncertifiedDateReference = 18,

        /// <summary>
        /// The signature does not observe the signature policy.
        /// </summary>
        SignaturePolicyMismatch = 19,

        /// <summary>
        /// The time indicated in the signing time attribute is out of validity range
        /// of the issuer that issued the certificate.
        /// </summary>
        SigningTimeOutOfCertificateValidity = 20,

        /// <summary>
        /// The signature contains an unknown signed attribute.
        /// </summary>
        UnknownSignedAttributesPresent = 21,

        /// <summary>
        /// The signature contains an unknown unsigned attribute.
        /// </summary>
        UnknownUnsignedAttributesPresent = 22,

        /// <summary>
        /// The timestamp validation fail because there are more than one signer present
        /// on a timestamp.
        /// </summary>
        TimestampWithMoreThanOneSigner = 23,

        /// <summary>
        /// The timestamp validation fail because the message imprint does not match
        /// the signature value.
        /// </summary>
        TimestampMessageImprintMismatch = 24,

        /// <summary>
        /// The timestamp validation fail because of a exception.
        /// </summary>
        TimestampValidationException = 25,

        /// <summary>
        /// The complete references timestamp validation fail because the hash of
        /// the references does not match the hash in the complete references
        /// attribute.
        /// </summary>
        CompleteReferencesMismatch = 26,

        /// <summary>
        /// The signature timestamp validation fail. The hash of the signed content
        /// is different of the signature timestamp message imprint value.
        /// </summary>
        InvalidSignatureTimestamp = 27,

        /// <summary>
        /// The complete references timestamp validation fail. The hash of the
        /// references is different of the complete references timestamp message
        /// imprint value.
        /// </summary>
        InvalidReferencesTimestamp = 28,

        /// <summary>
        /// The archive timestamp validation fail. The hash of the content is
        /// different of the archive timestamp message imprint value.
        /// </summary>
        InvalidArchiveTimestamp = 29,

        /// <summary>
        /// The certificate key usage does not observe the signature policy
        /// requirements.
        /// </summary>
        InvalidKeyUsage = 30,

        /// <summary>
        /// Failed to parse an OCSP response (<code>BasicOCSPResp</code>).
        /// </summary>
        InvalidOcspResponse = 31,

        /// <summary>
        /// The certificate's issuer is not authorized to issue certificates for
        /// the specified purpose.
        /// </summary>
        UnauthorizedIssuer = 32,

        /// <summary>
        /// The certificate is trusted in another ICP-Brasil's root trust level.
        /// </summary>
        UnknownRootTrustStatus = 33,

        /// <summary>
        /// Failed to parse a TSL.
        /// </summary>
        InvalidTsl = 34,

        /// <summary>
        /// Failed to parse a CRL.
        /// </summary>
        InvalidCrl = 35,

        /// <summary>
        /// The certificated used to sign a TSL is valid.
        /// </summary>
        CertificateIssuerValid = 36,

        /// <summary>
        /// The certificated used to sign a TSL is not valid yet, valid no more or
        /// revoked.
        /// </summary>
        CertificateIssuerInvalid = 37,

        /// <summary>
        /// The certificate validation failed.
        /// </summary>
        CertificateValidationFailed = 38
    }
}
