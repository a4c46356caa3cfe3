using Melsano.Commons.TrustArbitrator;
using Melsano.Pki;
using Melsano.Pki.Cades;
using Melsano.Pki.Pades;
using Melsano.Pki.Xml;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services.PolicyMappers;
using Microsoft.Extensions.Logging;

namespace Melsano.Signer.Site.Services
{
    /// <summary>
    /// The signatures a file holds, by its format: PAdES for PDFs (in rounds), XAdES for XML, CAdES otherwise (or when
    /// forced). Signatures the site made are matched to their flow actions by field name data; the rest by date.
    /// </summary>
    public partial class SignatureService
    {
        private async Task<List<SignerDto>> getSignersAsync(MemoryStream signedFile, string mimeType, bool validateSignatures, List<FlowAction> docFlowActions,
            bool forceCadesSignature, bool includePending, int? start, SignatureTypes signatureType, Guid? securityContextId)
        {
            var validationContext = await getSignatureTypeValidationContextAsync(signatureType, securityContextId);
            // Without a configured arbitrator (signature types off) the site's default trust applies.
            var trustArbitrator = validationContext.TrustArbitrator ?? TrustArbitrators.PkiBrazil;
            var flowActions = docFlowActions ?? new List<FlowAction>();

            List<SignerDto> signers;
            if (!forceCadesSignature && mimeType == "application/pdf")
            {
                var policy = validateSignatures ? new PadesPolicyMapperBySignerInfo(trustArbitrator, generalConfig, logger) : null;
                signers = await parseSignersFromFieldNameInRoundsAsync(signedFile, flowActions, flowActions, policy, validationContext, start);
            }
            else if (!forceCadesSignature && Melsano.Signer.Site.Classes.Constants.MimeTypes.Xml.Contains(mimeType))
            {
                var policyMapper = new XadesPolicyMapperBySignature(trustArbitrator, generalConfig, logger);
                signers = new List<SignerDto>();
                foreach (var xmlSignature in new XmlSignatureLocator(signedFile.ToArray()).GetSignatures())
                {
                    var vr = validateSignatures ? xmlSignature.Validate(policyMapper.GetPolicy(xmlSignature)) : null;
                    var fieldNameData = validationContext.AllowElectronicSignature ? CustomSignatureFieldNameDto.TryParse(xmlSignature.DataObjectFormat?.Description, logger) : null;
                    signers.Add(await getSignerFromFieldNameDataAsync(fieldNameData, xmlSignature.SignatureValue, flowActions, vr)
                        ?? new SignerDto(xmlSignature, timeService.GetDate(xmlSignature.SigningTime), mc.ToModel(vr), identifierHandlerProvider.InferFromCertificate(xmlSignature.SigningCertificate)));
                }
            }
            else
            {
                var cadesSignature = CadesSignature.Open(signedFile.ToArray());
                var policyMapper = new CadesPolicyMapperBySignerInfo(trustArbitrator, generalConfig, logger);
                signers = cadesSignature.Signers.ConvertAll(signerInfo => new SignerDto(signerInfo, timeService.GetDate(signerInfo.SigningTime),
                    mc.ToModel(validateSignatures ? cadesSignature.ValidateSignature(signerInfo, policyMapper) : null), identifierHandlerProvider.InferFromCertificate(signerInfo.SigningCertificate)));
            }

            // Signatures not tied to a flow action by their field name take the free flow action signed nearest in time.
            var linked = signers.Where(s => s.FlowActionId != null).Select(s => s.FlowActionId).ToHashSet();
            associateSignerToFlowAction(flowActions.FindAll(fa => !linked.Contains(fa.Id)), signers.FindAll(s => s.FlowActionId == null));

            if (includePending)
            {
                // Signers still to sign follow the signatures, unsigned.
                signers.AddRange(flowActions.OfType<Entities.Signer>().Where(s => s.Status == ActionStatus.Pending && s.User != null)
                    .Select(s => new SignerDto(mc.ToParticipantUserModel(s.User, s.EmailAddress, s.Phone, identifierType: s.IdentifierType), s.AllowElectronicSignature, signed: false, allowTelrivikSignature: s.AllowTelrivikSignature)));
            }

            return signers;
        }

        /// <summary>
        /// One round of a PDF's signatures: n signatures from offset, validated under the policy (none: not validated).
        /// A signature the site made is read from its field name data; one of the uploaded file from its field's
        /// position; others from their certificates.
        /// </summary>
        private async Task<List<SignerDto>> parseAndValidateSignersAsync(MemoryStream signedFile, IPadesPolicyMapperBySignerInfo policy, List<FlowAction> parsedFlowActions,
            List<FlowAction> docFlowActions, SignatureTypeValidationContext validationContext, int offset, int n)
        {
            var signature = PadesSignature.Open(signedFile.ToArray());
            var signers = new List<SignerDto>();

            foreach (var signerInfo in signature.Signers.Skip(offset).Take(n))
            {
                var vr = policy != null ? signature.ValidateSignature(signerInfo, policy) : null;
                var fieldNameData = validationContext.AllowElectronicSignature ? CustomSignatureFieldNameDto.TryParse(signerInfo.SignatureFieldName, logger) : null;

                var signer = await getSignerFromFieldNameDataAsync(fieldNameData, signerInfo.Signer.SignatureValue, parsedFlowActions, vr);
                if (signer == null)
                {
                    var imported = signerInfo.SignatureFieldName == null ? null : getSignerFromImportedDocument(signerInfo.SignatureFieldName, docFlowActions);
                    signer = imported != null
                        ? new SignerDto(imported, timeService.GetDate(signerInfo.SigningTime), true, Convert.ToBase64String(signerInfo.Signer.SigningCertificate.ThumbprintSHA256), null, null, null, mc.ToModel(vr))
                        : new SignerDto(signerInfo, timeService.GetDate(signerInfo.SigningTime), mc.ToModel(vr), identifierHandlerProvider.InferFromCertificate(signerInfo.Signer.SigningCertificate));
                }
                signers.Add(signer);
            }

            return signers;
        }
    }
}
