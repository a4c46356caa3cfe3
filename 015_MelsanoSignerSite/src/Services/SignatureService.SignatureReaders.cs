/*
 * Turns the signatures of a PAdES file or of a list of XML signatures into SignerDto entries. Each
 * signature is first matched against workflow data: a field name or data-object description parsed
 * as CustomSignatureFieldNameDto is resolved against flow actions, then the simple-signature
 * lookup over the document's flow actions is tried. Only when neither yields a signer is a
 * SignerDto built from the certificate and its validation results. Validation against the
 * electronic policy is wrapped in delegates so the simple-signature lookup can run it on demand.
 */
using Melsano.Pki;
using Melsano.Pki.Pades;
using Melsano.Pki.Xml;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Services
{
	public partial class SignatureService
	{
		/// <summary>
		/// Loads the flow actions named by non-default field name entries and adds them to the
		/// document's flow actions.
		/// </summary>
		private async Task<List<FlowAction>> getParsedFlowActionsAsync(List<CustomSignatureFieldNameDto> fieldNameDataList, List<FlowAction> docFlowActions)
		{
			var flowActions = docFlowActions ?? new List<FlowAction>();
			// Null and default-signature entries add no id. For example, entries [null, default,
			// id 7] query only id 7.
			var ids = fieldNameDataList.FindAll(s => s != null && !s.IsDefaultSignature).ConvertAll(s => s.FlowActionId);

			if (ids.Count > 0)
			{
				var parsedFlowActions = flowActions;

				// The cast-based includes load the User of Signer actions and the users of
				// SignRule actions. Other action types come back without them.
				var resultParsedFlowActions = await this.dbContext.FlowActions
					.Where(fa => ids.Contains(fa.Id))
					.Include(fa => (fa as Entities.Signer).User)
					.Include(fa => (fa as SignRule).SignRuleUsers).ThenInclude(sru => sru.User)
					.ToListAsync();

				// parsedFlowActions is the same list object as docFlowActions when one is
				// supplied, so the caller's list grows as well.
				parsedFlowActions.AddRange(resultParsedFlowActions);
			}

			return flowActions;
		}

		/// <summary>
		/// Only the window of signers from offset on is processed. With offset 2 and n 3, the third
		/// to fifth signers are read.
		/// </summary>
		public async Task<List<SignerDto>> getSignersFromPadesSignatureAsync(MemoryStream signedFile, int offset, int n, IPadesPolicyMapperBySignerInfo policy, SignatureTypeValidationContext validationContext, List<FlowAction> parsedFlowActions, List<FlowAction> docFlowActions)
		{
			var signature = OpenPadesSignature(signedFile);

			var signers = new List<SignerDto>();

			var electronicPolicy = electronicPadesPolicySpec;

			foreach (var signatureInfo in signature.Signers.Skip(offset).Take(n))
			{
				var signerValidationResults = signature.ValidateSignature(signatureInfo, policy);

				var fieldNameData = validationContext.AllowAdvancedElectronicSignature ?
								CustomSignatureFieldNameDto.TryParse(signatureInfo.SignatureFieldName, null) : null;

				Func<ValidationResults> getValidationResults = () =>
					signature.ValidateSignature(signatureInfo, electronicPolicy);

				// Electronic-policy results are computed here only when a field name parsed.
				// Otherwise the delegate is handed to the simple lookup.
				var flowActionValidationResults = fieldNameData != null ? getValidationResults() : null;
				var signerDto = await getSignerFromFieldNameDataAsync(fieldNameData, signatureInfo.Signer.SignatureValue, parsedFlowActions, flowActionValidationResults);

				if (signerDto == null)
				{
					var identifierHandler = this.identifierHandlerProvider.GetHandlerOfType(signatureInfo.Signer?.SigningCertificate?.GetIdentifierType());

					if (validationContext.AllowSimpleElectronicSignature)
					{
						// One signature can yield several signers. The continue skips the
						// certificate-based fallback for it.
						var siSigners = await getDocumentSignatureFieldNameSignersAsync(signatureInfo.SignatureFieldName, signatureInfo.Signer.SignatureValue, docFlowActions, getValidationResults);

						if (siSigners.Any())
						{
							signers.AddRange(siSigners);

							continue;
						}
					}

					// The fallback reports the results under the caller-supplied policy, not the
					// electronic one.
					signerDto = new SignerDto(signatureInfo, this.timeService.GetDate(signatureInfo.SigningTime), this.mc.ToModel(signerValidationResults), identifierHandler);
				}

				signers.Add(signerDto);
			}

			return signers;
		}

		public async Task<List<SignerDto>> getSignersFromXmlSignatureAsync(List<(XmlSignature, ValidationResults)> xmlSigners, SignatureTypeValidationContext validationContext, List<FlowAction> docFlowActions)
		{
			var signers = new List<SignerDto>();

			var electronicPolicy = Pki.Xml.XmlPolicySpec.GetXadesBasic(TrustArbitrators.PkiBrazil, false);

			// Each ignored validation type is switched off on this policy before any XML signature
			// is checked with it.
			electronicSignatureIgnoredValidationTypes.ForEach(vit => electronicPolicy.SkipValidationItem(vit));

			var xmlSignatures = new List<((XmlSignature, ValidationResults) xmlSignature, CustomSignatureFieldNameDto fieldNameDto)>();

			foreach (var signer in xmlSigners)
			{
				string customData = signer.Item1.DataObjectFormat?.Description;

				CustomSignatureFieldNameDto fieldNameData = null;

				if (validationContext.AllowElectronicSignature)
				{
					try
					{
						// Parse throws on bad input. The exception is logged and the signature
						// falls through as unmatched.
						fieldNameData = validationContext.AllowAdvancedElectronicSignature ? CustomSignatureFieldNameDto.Parse(customData) : null;
					}
					catch (Exception e)
					{
						this.logger.LogWarning(e, "Could not parse custom data object format into signers");
					}

					if (fieldNameData == null && validationContext.AllowSimpleElectronicSignature)
					{
						Func<ValidationResults> getValidationResults = () => electronicPolicy.Validate(signer.Item1);

						var siSigners = await getDocumentSignatureFieldNameSignersAsync(customData, signer.Item1.SignatureValue, docFlowActions, getValidationResults);

						if (siSigners.Any())
						{
							signers.AddRange(siSigners);

							continue;
						}
					}
				}
				// Signatures without parsed field name data are queued too, so they reach the
				// fallback in the second pass.
				xmlSignatures.Add((signer, fieldNameData));
			}

			// Resolving after the first pass runs a single database query for all queued
			// signatures.
			var parsedFlowActions = await getParsedFlowActionsAsync(xmlSignatures.ConvertAll(s => s.Item2), docFlowActions);

			// Signers from the simple lookup were already added, so they precede these in the
			// returned list.
			foreach (var (xmlSignature, fieldNameData) in xmlSignatures)
			{
				var signerValidationResults = fieldNameData != null ?
					xmlSignature.Item1.Validate(electronicPolicy) : null;

				var signerDto = await getSignerFromFieldNameDataAsync(fieldNameData, xmlSignature.Item1.SignatureValue, parsedFlowActions, signerValidationResults);

				if (signerDto == null)
				{
					var identifierHandler = this.identifierHandlerProvider.GetHandlerOfType(xmlSignature.Item1?.SigningCertificate?.GetIdentifierType());

					// The fallback uses the validation results that came paired with the XML
					// signature.
					signerDto = new SignerDto(xmlSignature.Item1, this.timeService.GetDate(xmlSignature.Item1.SigningTime), this.mc.ToModel(xmlSignature.Item2), identifierHandler);
				}

				signers.Add(signerDto);
			}

			return signers;
		}
	}

}
