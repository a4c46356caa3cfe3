/*
 * Fills in the CAdES-specific steps of the generic SignatureExplorer: opening a CAdES file from a
 * stream, listing signers with their certificates, timestamps and signing times, validating a
 * signer, and converting results into response and PDF models. Signers are identified by a SHA-512
 * digest of their raw signature value. Certificates and CRLs for B-Stamp checks are pooled from
 * both the per-signer collections and the signature-level collections. After the main work,
 * PostProcessAsync can store the encapsulated content encrypted and attach a short-lived download
 * link to the response.
 */
namespace Melsano.TelreTo.Site.Classes.SignatureExplorers
{
    using Melsano.BStamper.Api.Transactions;
    using Melsano.Pki;
    using Melsano.Pki.Cades;
    using Melsano.Pki.Pades;
    using Melsano.Pki.Stores;
    using Melsano.TelreTo.Api;
    using Melsano.TelreTo.Api.CadesSignature;
    using Melsano.TelreTo.Api.File;
    using Melsano.TelreTo.Site.Classes.Pdf;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    public class CadesSignatureExplorer : SignatureExplorer<OpenCadesSignatureRequestModel, CadesSignatureModel, CadesSignature, CadesSignerInfo, CadesValidationPolicyMapper>
    {
        public CadesSignatureExplorer(AppRequestContext requestContext) : base(requestContext)
        {
        }

        protected override string SignatureTypeName => "CAdES";

        protected override CadesValidationPolicyMapper CreatePolicyMapper()
        {
            return new CadesValidationPolicyMapper();
        }

        protected override CadesSignatureModel GetModel(CadesSignature signature, IEnumerable<SignatureStampInfo> bStamps)
        {
            return ModelConversions.ToModel(signature, bStamps);
        }

        protected override SignerValidationResults GetSignerAuditPackageModel(CadesSignerInfo signer, ValidationResults vr)
        {
            return ModelConversions.ToPdfModel(signer, vr);
        }

        protected override PKCertificate GetSignerCertificate(CadesSignerInfo signer)
        {
            return signer.SigningCertificate;
        }

        protected override IEnumerable<CadesSignerInfo> GetSigners(CadesSignature signature)
        {
            return signature.Signers;
        }

        protected override IEnumerable<CadesTimestamp> GetSignerTimestamps(CadesSignerInfo signer)
        {
            return signer.SignatureTimeStamps;
        }

        /// <summary>
        /// Parses the stream. When the request carries data hashes, each one is registered on the
        /// signature as an external data digest, which supplies digests of content not held in the
        /// file. A parse failure of type InvalidCadesSignatureException is rethrown as a
        /// TelreToException with code SigExplorerInvalidCadesSignature.
        /// </summary>
        protected override CadesSignature OpenSignature(System.IO.Stream stream, OpenCadesSignatureRequestModel request)
        {
            try
            {
                var sig = CadesSignature.Open(stream);
                if (request.DataHashes != null)
                {
                    foreach (var s in request.DataHashes.Select(s => s.ToObject()))
                    {
                        sig.SetExternalDataDigest(s.Algorithm, s.Value);
                    }
                }
                return sig;
            }
            catch (InvalidCadesSignatureException)
            {
                throw TelreToException.Create(ErrorCodes.SigExplorerInvalidCadesSignature, "The supplied CAdES file is not valid");
            }
        }

        /// <summary>
        /// The index is applied directly to response.Signers, so it must refer to the same position
        /// the model was built with; an index past the end of the collection throws.
        /// </summary>
        protected override void SetValidationResult(CadesSignatureModel response, int index, ValidationResultsModel vr)
        {
            response.Signers[index].ValidationResults = vr;
        }

        protected override ValidationResults ValidateSigner(CadesSignature signature, CadesSignerInfo signer, CadesValidationPolicyMapper policyMapper, ValidationContext validationContext)
        {
            return signature.ValidateSignature(signer, policyMapper, validationContext);
        }

        /// <summary>
        /// This overload validates against a reference date instead of a prepared
        /// ValidationContext, and passes null as the last argument to ValidateSignature.
        /// </summary>
        protected override ValidationResults ValidateSigner(CadesSignature signature, CadesSignerInfo signer, CadesValidationPolicyMapper policyMapper, DateTimeOffset? dateReference)
        {
            return signature.ValidateSignature(signer, policyMapper, dateReference, null);
        }

        /// <summary>
        /// Acts only when the signature actually contains encapsulated content and the request
        /// asked for it. The content is encrypted with a freshly generated key and stored as a
        /// blob, and the token is built from both the blob id and that key. The download link is
        /// issued for the same keep-alive period as the stored blob.
        /// </summary>
        protected override async Task PostProcessAsync(OpenCadesSignatureRequestModel request, CadesSignatureModel response, CadesSignature sig)
        {
            if (sig.HasEncapsulatedContent && request.ExtractEncapsulatedContent)
            {
                var blob = sig.GetEncapsulatedContent();
                var key = Crypto.GenerateKey();
                var storedBlob = await Global.Storage.StoreEncryptedAsync(DbContext, blob, key, new Site.Classes.BlobStorage.BlobCreationOptions
                {
                    KeepAlive = EncapsulatedContentKeepAlive,
                    MimeType = MimeType.P7s.Value,
                });
                var token = (new Token(storedBlob.Id, key)).Value;
                response.EncapsulatedContent = new FileModel
                {
                    BlobToken = token,
                    Url = Util.IssueDownloadLink(token, EncapsulatedContentKeepAlive)
                };
            }
        }

        /// <summary>
        /// One hour is used both as the stored blob's keep-alive and as the validity of the issued
        /// download link.
        /// </summary>
        private static readonly TimeSpan EncapsulatedContentKeepAlive = TimeSpan.FromHours(1);

        protected override IEnumerable<DigestAlgorithmAndValueModel> GetSignatureHashes(CadesSignature signature)
        {
            // Produces one entry per signer, in signer order, using the same
            // SHA-512-over-SignatureValue rule as GetSignatureHash, so the per-signer and
            // whole-signature hashes match each other.
            return signature.Signers.Select(s => new DigestAlgorithmAndValueModel { Algorithm = DigestAlgorithms.SHA512, Value = DigestAlgorithm.SHA512.ComputeHash(s.SignatureValue) });
        }

        protected override DigestAlgorithmAndValueModel GetSignatureHash(CadesSignerInfo signerInfo)
        {
            return new DigestAlgorithmAndValueModel { Algorithm = DigestAlgorithms.SHA512, Value = DigestAlgorithm.SHA512.ComputeHash(signerInfo.SignatureValue) };
        }

        protected override IEnumerable<PKCertificate> GetBStampCertificates(CadesSignature signature, IEnumerable<BStamper.Api.HashModel> certHashes)
        {
            // Combines every signer's CertificateValues with the signature-level Certificates,
            // then keeps only the certificates that FilterBStamped matches against certHashes;
            // duplicates are not removed here.
            var certs = signature.Signers.SelectMany(s => s.CertificateValues).ToList();
            certs.AddRange(signature.Certificates);
            return certs.FilterBStamped(certHashes);
        }

        protected override DateTimeOffset? GetSigningTime(CadesSignerInfo signerInfo)
        {
            return signerInfo.SigningTime;
        }

        protected override IEnumerable<Crl> GetBStampCrls(CadesSignature signature, IEnumerable<BStamper.Api.HashModel> crlHashes)
        {
            // Same pooling rule as for certificates: every signer's revocation CRLs plus the
            // signature-level CRLs, filtered against crlHashes.
            var crls = signature.Signers.SelectMany(s => s.RevocationValues.Crls).ToList();
            crls.AddRange(signature.Crls);
            return crls.FilterBStamped(crlHashes);
        }
    }
}
