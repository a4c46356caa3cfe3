/*
 * Builds the signer list shown for a document's XML or PAdES signatures, with one method per
 * signature format, each in two passes. The first pass sorts each signature. It either yields
 * electronic signers at once by matching the signature's field name against the document's flow
 * actions, or it is queued with an optional custom field descriptor. Flow actions are then parsed
 * once for all queued descriptors. The second pass turns each queued signature into an electronic
 * signer when the descriptor resolves, or into a certificate-based signer otherwise.
 */
using Melsano.Pki;
using Melsano.Pki.Cades;
using Melsano.Pki.Pades;
using Melsano.Pki.Xml;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Services
{
    public partial class SignatureService
    {
        public async Task<List<SignerDto>> GetSignersFromPresentationXmlSignatures(List<(XmlSignature, ValidationResults)> xmlSigners, SignatureTypeValidationContext validationContext, List<FlowAction> docFlowActions)
        {
            var retValue = new List<SignerDto>();
            var customSigners = new List<((XmlSignature, ValidationResults) signer, CustomSignatureFieldNameDto cs)>();
            // A fresh policy is built on each call, so adding the entries of
            // electronicSignatureIgnoredValidationTypes to its NotAcceptedValidationItems does not
            // build up across calls.
            var electronicPolicy = XmlPolicySpec.GetXadesBasic(Pki.TrustArbitrators.PkiBrazil, false);
            electronicSignatureIgnoredValidationTypes.ForEach(v =>
            {
                electronicPolicy.NotAcceptedValidationItems.Add(v);
            });
            foreach(var signer in xmlSigners)
            {
                var fieldName = signer.Item1.DataObjectFormat?.Description;
                CustomSignatureFieldNameDto customField = null;
                if (validationContext.AllowElectronicSignature)
                {
                    try
                    {
                        // Parse can throw on a malformed description; the catch logs it and leaves
                        // customField null, so the signature falls through to the simple
                        // electronic lookup.
                        customField = validationContext.AllowAdvancedElectronicSignature ? CustomSignatureFieldNameDto.Parse(fieldName) : null;
                    }
                    catch(Exception ex)
                    {
                        logger.LogWarning(ex, "Could not parse custom data object format into signers");
                    }
                    if(customField == null && validationContext.AllowSimpleElectronicSignature)
                    {
                        // Validation is passed as a delegate rather than a result, so it is not
                        // run here.
                        var result = await this.getDocumentSignatureFieldNameSignersAsync(fieldName, signer.Item1.SignatureValue, docFlowActions, () => signer.Item1.Validate(electronicPolicy));
                        if (result.Any())
                        {
                            retValue.AddRange(result);
                            // Skipping the queue keeps the signature from being added a second
                            // time in the second pass; such signers therefore come before all
                            // queued ones in the result.
                            continue;
                        }
                    }
                }
                customSigners.Add((signer, customField));
            }
            // One call covers every queued entry, including those whose descriptor is null.
            var parsedFlowActions = await this.getParsedFlowActionsAsync(customSigners.ConvertAll(s => s.cs), docFlowActions);

            foreach(var item in customSigners)
            {
                var signer = item.signer;
                var customField = item.cs;
                // Only signatures with a descriptor are checked against the electronic policy; for
                // the rest, null is passed along.
                var validation = customField != null ? signer.Item1.Validate(electronicPolicy) : null;
                var elecSigner = await this.getSignerFromFieldNameDataAsync(customField, signer.Item1.SignatureValue, parsedFlowActions, validation);
                if(elecSigner == null)
                {
                    // Fallback: the identifier handler is picked from the signing certificate's
                    // identifier type and used to build a certificate-based signer with the
                    // caller's validation results.
                    var handler = identifierHandlerProvider.GetHandlerOfType(signer.Item1?.SigningCertificate?.GetIdentifierType());
                    elecSigner = new SignerDto(signer.Item1, timeService.GetDate(signer.Item1.SigningTime), mc.ToModel(signer.Item2), handler);
                }
                retValue.Add(elecSigner);
            }

            return retValue;
        }

        public async Task<List<SignerDto>> GetSignersFromPresentationSignature(PadesSignature signature, Dictionary<PadesSignerInfo, ValidationResults> validation, SignatureTypeValidationContext validationContext, List<FlowAction> docFlowActions)
        {
            var retValue = new List<SignerDto>();
            // Uses the shared PAdES electronic policy field instead of building one per call.
            var electronicPolicy = electronicPadesPolicySpec;
            // Null input stays null; otherwise the flow actions are ordered by UpdateDate for the
            // imported-document lookup.
            var flowActions = docFlowActions?.OrderBy(fa => fa.UpdateDate)?.ToList();
            var tspSignerList = new List<(PadesSignerInfo signer, CustomSignatureFieldNameDto cs)>();
            foreach (var signer in signature.Signers)
            {
                CustomSignatureFieldNameDto customField = null;
                if (validationContext.AllowElectronicSignature)
                {
                    // TryParse logs its own failures and returns null, so no try/catch is needed
                    // here, unlike the XML path.
                    customField = validationContext.AllowAdvancedElectronicSignature ? CustomSignatureFieldNameDto.TryParse(signer.SignatureFieldName, logger) : null;
                    if (customField == null)
                    {
                        var electronicSigner = getSignerFromImportedDocument(signer.SignatureFieldName, flowActions);
                        // An imported-document entry marked electronic becomes a self-signed
                        // descriptor built from its Id and UserId; a non-electronic entry leaves
                        // customField null.
                        customField = (electronicSigner?.IsElectronic ?? false)
                            ? CustomSignatureFieldNameDto.CreateElectronicSelfSignedCertificate(electronicSigner.Id, electronicSigner.UserId)
                            : null;
                        // The simple lookup runs only when no imported entry was found at all. A
                        // non-electronic match skips it and falls to the certificate path.
                        if(electronicSigner == null && validationContext.AllowSimpleElectronicSignature)
                        {
                            var result = await this.getDocumentSignatureFieldNameSignersAsync(signer.SignatureFieldName, signer.Signer.SignatureValue, docFlowActions, () => signature.ValidateSignature(signer, electronicPolicy));
                            if (result.Any())
                            {
                                retValue.AddRange(result);
                                continue;
                            }
                        }
                    }
                }
                tspSignerList.Add((signer, customField));
            }
            var parsedFlowActions = await this.getParsedFlowActionsAsync(tspSignerList.ConvertAll(s => s.cs), docFlowActions);

            foreach (var item in tspSignerList)
            {
                var signer = item.signer;
                var customField = item.cs;
                var electronicValidation = customField != null ? signature.ValidateSignature(signer, electronicPolicy) : null;
                var elecSigner = await this.getSignerFromFieldNameDataAsync(customField, signer.Signer.SignatureValue, parsedFlowActions, electronicValidation);
                if (elecSigner == null)
                {
                    var handler = identifierHandlerProvider.GetHandlerOfType(signer.Signer?.SigningCertificate?.GetIdentifierType());
                    // Timestamp signers are built from the certificate's subject display name,
                    // without the identifier handler or signing time.
                    if (signer.IsTsp)
                    {
                        // Validation results come from the caller's dictionary, keyed by this
                        // signer info.
                        elecSigner = new SignerDto(signer.Signer.SigningCertificate.SubjectDisplayName, signer, mc.ToModel(validation?[signer]), true);
                    }
                    else
                    {
                        elecSigner = new SignerDto(signer, timeService.GetDate(signer.SigningTime), mc.ToModel(validation?[signer]), handler);
                    }
                }
                retValue.Add(elecSigner);
            }
            return retValue;
        }
    }
}
