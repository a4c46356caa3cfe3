/*
 * Fills in the PAdES-specific steps of the generic SignatureExplorer. Each PadesSignerInfo exposes
 * an embedded CMS signature (Signature) and its signer details (Signer), and most overrides reach
 * through to these. Certificates and CRLs for B-Stamp checks come from the signers plus the
 * document's DSS. Signature hashes use the first signer of each embedded signature.
 */
namespace Melsano.TelreTo.Site.Classes.SignatureExplorers
{
    using Melsano.Pki;
    using Melsano.Pki.Pades;
    using Melsano.TelreTo.Api;
    using Melsano.TelreTo.Api.CadesSignature;
    using Melsano.TelreTo.Api.PadesSignature;
    using Melsano.TelreTo.Api.Signature;
    using Melsano.TelreTo.Site.Classes;
    using NLog;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Melsano.TelreTo.Site.Classes.Pdf;

    public class PadesSignatureExplorer : SignatureExplorer<OpenSignatureRequestModel, PadesSignatureModel, PadesSignature, PadesSignerInfo, PadesValidationPolicyMapper>
    {
        public PadesSignatureExplorer(AppRequestContext requestContext) : base(requestContext)
        {
        }

        protected override string SignatureTypeName => "PAdES";

        protected override PadesValidationPolicyMapper CreatePolicyMapper()
        {
            return new PadesValidationPolicyMapper();
        }

        protected override IEnumerable<PKCertificate> GetBStampCertificates(PadesSignature signature, IEnumerable<BStamper.Api.HashModel> certHashes)
        {
            // Only each signer's signing certificate is taken from the signers, unlike the CAdES
            // explorer, which pools every certificate value; the DSS certificates are then
            // appended.
            var certs = signature.Signers.Select(s => s.Signer.SigningCertificate).ToList();
            certs.AddRange(signature.GetDss().Certificates);
            return certs.FilterBStamped(certHashes);
        }

        protected override IEnumerable<Crl> GetBStampCrls(PadesSignature signature, IEnumerable<BStamper.Api.HashModel> crlHashes)
        {
            // DSS CRLs come first, followed by the CRLs carried in each signer's embedded
            // signature.
            var crls = signature.GetDss().Crls.ToList();
            crls.AddRange(signature.Signers.SelectMany(s => s.Signature.Crls));
            return crls.FilterBStamped(crlHashes);
        }

        protected override PadesSignatureModel GetModel(PadesSignature signature, IEnumerable<BStamper.Api.Transactions.SignatureStampInfo> bStamps)
        {
            return ModelConversions.ToModel(signature, bStamps);
        }

        protected override DigestAlgorithmAndValueModel GetSignatureHash(PadesSignerInfo signerInfo)
        {
            // Hashes the SignatureValue of the first signer inside the embedded signature with
            // SHA-512; First() throws InvalidOperationException if that embedded signature has no
            // signers.
            return new DigestAlgorithmAndValueModel { Value = DigestAlgorithm.SHA512.ComputeHash(signerInfo.Signature.Signers.First().SignatureValue), Algorithm = DigestAlgorithms.SHA512 };
        }

        protected override IEnumerable<DigestAlgorithmAndValueModel> GetSignatureHashes(PadesSignature signature)
        {
            return signature.Signers.Select(s => new DigestAlgorithmAndValueModel { Algorithm = DigestAlgorithms.SHA512, Value = DigestAlgorithm.SHA512.ComputeHash(s.Signature.Signers.First().SignatureValue) });
        }

        protected override SignerValidationResults GetSignerAuditPackageModel(PadesSignerInfo signerInfo, ValidationResults vr)
        {
            // The PDF model is built from the inner Signer rather than from the PadesSignerInfo
            // wrapper itself.
            return ModelConversions.ToPdfModel(signerInfo.Signer, vr);
        }

        protected override PKCertificate GetSignerCertificate(PadesSignerInfo signerInfo)
        {
            return signerInfo.Signer.SigningCertificate;
        }

        protected override IEnumerable<PadesSignerInfo> GetSigners(PadesSignature signature)
        {
            return signature.Signers;
        }

        protected override IEnumerable<Pki.Cades.CadesTimestamp> GetSignerTimestamps(PadesSignerInfo signerInfo)
        {
            return signerInfo.Signer.SignatureTimeStamps;
        }

        protected override DateTimeOffset? GetSigningTime(PadesSignerInfo signerInfo)
        {
            return signerInfo.SigningTime;
        }

        /// <summary>
        /// The request is not consulted and no external digests are applied. Only
        /// InvalidPdfException is mapped, to a TelreToException with code
        /// SigExplorerInvalidPadesSignature.
        /// </summary>
        protected override PadesSignature OpenSignature(System.IO.Stream stream, OpenSignatureRequestModel request)
        {
            try
            {
                return PadesSignature.Open(stream);
            }
            catch (InvalidPdfException)
            {
                throw TelreToException.Create(ErrorCodes.SigExplorerInvalidPadesSignature, "The supplied PDF file is not valid");
            }
        }

        protected override void SetValidationResult(PadesSignatureModel response, int index, ValidationResultsModel vr)
        {
            response.Signers[index].ValidationResults = vr;
        }

        protected override ValidationResults ValidateSigner(PadesSignature signature, PadesSignerInfo signer, PadesValidationPolicyMapper policyMapper, ValidationContext validationContext)
        {
            return signature.ValidateSignature(signer, policyMapper, validationContext);
        }

        protected override ValidationResults ValidateSigner(PadesSignature signature, PadesSignerInfo signer, PadesValidationPolicyMapper policyMapper, DateTimeOffset? dateReference)
        {
            return signature.ValidateSignature(signer, policyMapper, dateReference);
        }

        private static Logger logger = LogManager.GetCurrentClassLogger();
    }
}
