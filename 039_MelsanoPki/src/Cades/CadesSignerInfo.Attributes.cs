/*
 * Exposes each signed and unsigned attribute of the signer as a property that decodes it through
 * its own loader and caches the result. Every property goes through the shared get helper, which
 * keeps the outcome in the matching lazy field, so repeated reads return the stored value instead
 * of decoding the attribute again. The attribute certificates are reachable under two names that
 * share one cache.
 */
using System;
using System.Collections.Generic;

namespace Melsano.Pki.Cades {

    /// <summary>
    /// The signed and unsigned attributes of the signer, each decoded on first use.
    /// </summary>
    public partial class CadesSignerInfo {

        public CommitmentType CommitmentType => get(ref commitmentTypeAttribute, getCommitmentTypeAttribute);

        public string SigningDescription => get(ref signingDescriptionAttribute, getSigningDescriptionAttribute);

        public CmsContentType EncapsultedContentType => get(ref contentTypeAttribute, getContentTypeAttribute);

        /// <summary>
        /// The message digest attribute, or the value set while signing.
        /// </summary>
        public byte[] MessageDigest => messageDigest ?? get(ref messageDigestAttribute, getMessageDigestAttribute);

        public SigningCertificateAttribute SigningCertificateAttribute => get(ref signingCertificateAttribute, getSigningCertificateAttribute);

        public DigestAlgorithmAndValue SigningCertificateDigest => get(ref signingCertificateDigest, getSigningCertificateDigest);

        public CadesSignaturePolicyInfo SignaturePolicy => get(ref signaturePolicy, getSignaturePolicyAttribute);

        public DateTimeOffset? SigningTime => get(ref signingTimeAttribute, getSigningTimeAttribute);

        public List<CadesTimestamp> SignatureTimeStamps => get(ref signatureTimestampAttribute, getSignatureTimeStampAttribute);

        public List<AttributeCertificate> SignerAttributes => get(ref signerAttributeAttribute, getSignerAttributeAttribute);

        /// <summary>
        /// The attribute certificates of the signer attribute (roles and authorities), as other
        /// versions of the SDK name them: <see cref="SignerAttributes"/>.
        /// </summary>
        public List<AttributeCertificate> AttributeCertificates => SignerAttributes;

        public List<PKCertificate> CertificateValues => get(ref certValuesAttribute, getCertValuesAttribute);

        public RevocationValues RevocationValues => get(ref revocationValuesAttribute, getRevocationValuesAttribute);

        public List<CertificateReference> CompleteCertificateRefs => get(ref completeCertificateRefAttribute, getCompleteCertificateRefsAttribute);

        public CompleteRevocationReferences CompleteRevocationRefs => get(ref completeRevocationRefsAttribute, getCompleteRevocationRefsAttribute);

        public List<CadesTimestamp> CadesCTimestamps => get(ref cadesCTimestampAttribute, getCadesCTimestampAttribute);

        public List<CadesTimestamp> CertCrlTimestamp => get(ref certRCRLRefsTimestampAttribute, getCertCrlTimestampAttribute);

        public List<CadesTimestamp> ArchiveTimestamps => get(ref archiveTsAttribute, getArchiveTsAttribute);

        /// <summary>
        /// The field is passed by ref so the loaded value is stored in the instance's own field;
        /// load runs only while IsLoaded reports false, and after that the stored value is returned
        /// without calling load.
        /// </summary>
        private static T get<T>(ref LazyLoadedValue<T> field, Func<T> load) {
            if (!field.IsLoaded) {
                field.Value = load();
            }
            return field.Value;
        }
    }
}
