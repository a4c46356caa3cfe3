/*
 * Builds the list of signer descriptions for a PAdES document. Each signature is described from
 * structured field-name data, from the document's flow history, or from its certificate. A first
 * pass either resolves simple electronic signers at once or queues each signer with optional
 * field-name data. A second pass parses the flow actions for all queued names together and turns
 * each pair into a SignerDto, falling back to the certificate when the field data yields nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melsano.Pki;
using Melsano.Pki.Pades;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services.IdentifierHandlers;

namespace Melsano.Signer.Site.Services;

public partial class SignatureService
{
    
    /// <summary>
    /// Signers resolved in the first pass are appended before all queued ones, so the result need
    /// not follow signature order.
    /// </summary>
    public async Task<List<SignerDto>> getSignersFromDocumentAsync(PadesSignature signature, List<FlowAction> docFlowActions,
        SignatureTypeValidationContext validationContext, Dictionary<PadesSignerInfo, ValidationResults> validation)
    {
        var signers = new List<SignerDto>();

        var signersWithFieldNames = new List<(PadesSignerInfo, CustomSignatureFieldNameDto?)>();
        // Sorted by UpdateDate ascending; stays null when docFlowActions is null.
        var fieldFlows = docFlowActions?.OrderBy(fa => fa.UpdateDate).ToList();

        var electronicPolicy = electronicPadesPolicySpec;

        foreach (var signer in signature.Signers)
        {
            CustomSignatureFieldNameDto? customSigFieldName = null;

            if (validationContext.AllowElectronicSignature)
            {
                // Field names are parsed only when advanced electronic signatures are allowed, and
                // a parsed name skips the flow lookup.
                customSigFieldName = validationContext.AllowAdvancedElectronicSignature 
                    ? CustomSignatureFieldNameDto.TryParse(signer.SignatureFieldName, logger) 
                    : null;

                if (customSigFieldName != null)
                {
	                signersWithFieldNames.Add((signer, customSigFieldName));
	                continue;
                }
    
                var electronicSigner = getSignerFromImportedDocument(signer.SignatureFieldName, fieldFlows);
                // A flow match not marked electronic leaves the field name null.
                customSigFieldName = electronicSigner?.IsElectronic == true
	                ? CustomSignatureFieldNameDto.CreateElectronicSelfSignedCertificate(
		                electronicSigner.Id, electronicSigner.UserId)
	                : null;

                if (electronicSigner == null && validationContext.AllowSimpleElectronicSignature)
                {
					// Passed as a delegate, so no validation runs at this point.
					var validateFunc = () => signature.ValidateSignature(signer, electronicPolicy);
					var documentAdvSigners =
						await getDocumentSignatureFieldNameSignersAsync(signer.SignatureFieldName, signer.Signer.SignatureValue,
                            docFlowActions, validateFunc);

	                // Matching document signers replace this signer entirely, and it never reaches
	                // the second pass.
	                if (documentAdvSigners.Any())
	                {
		                signers.AddRange(documentAdvSigners);
						continue;
	                }
				}
            }

            signersWithFieldNames.Add((signer, customSigFieldName));
        }

        // Null entries are included, so the list stays aligned with the queued signers.
        var signaturesFlows = await getParsedFlowActionsAsync(signersWithFieldNames
	        .ConvertAll(s => s.Item2), docFlowActions);
        foreach (var s in signersWithFieldNames)
        {
	        var signer = s.Item1;
	        var customSigFieldName = s.Item2;
	        var signatureValidation = customSigFieldName is not null 
		        ? signature.ValidateSignature(signer, electronicPolicy)
		        : null; 
	        
	        var parsedSigner = await getSignerFromFieldNameDataAsync(customSigFieldName, signer.Signer.SignatureValue, signaturesFlows, signatureValidation);
            
            if (parsedSigner == null)
            {
                // Fallback to certificate data: validation must hold an entry for this signer
                // unless the dictionary itself is null, because the indexer throws on a missing
                // key.
                var signerIdentifierHandler = identifierHandlerProvider.GetHandlerOfType(signer.Signer?.SigningCertificate?.GetIdentifierType());

                // Timestamp signers are named by certificate subject, while others get a converted
                // signing time and the handler for their identifier type.
                if (signer.IsTsp)
                {
                    parsedSigner = new SignerDto(
	                    signer.Signer.SigningCertificate.SubjectDisplayName, 
                        signer, 
                        mc.ToModel(validation?[signer]), 
                        true);
                }
                else
                {
                    parsedSigner = new SignerDto(
                        signer,
                        timeService.GetDate(signer.SigningTime),
                        mc.ToModel(validation?[signer]),
                        signerIdentifierHandler);
                }
            }
            
            signers.Add(parsedSigner);
        }
        
        return signers;
    }
}
