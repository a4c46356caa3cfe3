using System.Diagnostics;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Melsano.Pki;
using Melsano.Pki.Pades;
using Melsano.Pki.Pdf;
using Melsano.Pki.Xml;
using Melsano.PdfService.Client;
using Melsano.PdfService.Client.Models;
using Melsano.PdfService.Client.Models.RequestParameters;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Pki;
using Microsoft.Extensions.Options;
using Melsano.Signer.Site.Configuration;
using static Melsano.Signer.Site.Classes.EventIds;
using Melsano.Datavalid.Client;
using Melsano.Signer.Site.Exceptions;
using Melsano.Commons.TrustArbitrator.Pki;

namespace Melsano.Signer.Site.Services
{
	public partial class SignatureService
	{
		/// <summary>
		/// Finishes a signature.
		/// </summary>
		public async Task<(CompleteSignatureResponse CompleteSignatureResponse, CompleteSignatureResponseDto responseDto)> CompleteSignatureAsync(
			string token,
			byte[] signature,
			string mimeType,
			bool forceCadesSignature = false,
			Entities.Subscription subscription = null,
			SignatureTypes signatureType = SignatureTypes.Default,
			Guid? securityContextId = null,
			bool? timestampEnabled = null,
			MemoryStream signedFile = null)
		{
			var data = await this.getSignatureProcessDataAsync(token);
			return await this.CompleteSignatureAsync(data, signature, mimeType,
				forceCadesSignature, subscription, signatureType, securityContextId, timestampEnabled, signedFile);
		}

		public async Task<(CompleteSignatureResponse CompleteSignatureResponse, CompleteSignatureResponseDto responseDto)> CompleteSignatureAsync(
			SignatureCallbackArgument data,
			byte[] signature,
			string mimeType,
			bool forceCadesSignature = false,
			Entities.Subscription subscription = null,
			SignatureTypes signatureType = SignatureTypes.Default,
			Guid? securityContextId = null,
			bool? timestampEnabled = null,
			MemoryStream signedFile = null)
		{
			CompleteSignatureResponseDto responseDto = null;
			// The trust arbitrator is resolved before the try block, so failures while resolving
			// it are not turned into the API errors below.
			var ta = await this.getTrustArbitratorAsync(signatureType, securityContextId);		
			try
			{
				// The PDF path is used only for "application/pdf" when CAdES is not forced.
				// Forcing CAdES overrides the XML check too, so an XML file with
				// forceCadesSignature set gets a CAdES signature.
				if (forceCadesSignature || mimeType != "application/pdf")
				{
					if (!forceCadesSignature && Classes.Constants.MimeTypes.Xml.Contains(mimeType))
					{
						responseDto = await this.completeXadesSignatureAsync(signature, data, subscription, ta, timestampEnabled);
					}
					else
					{
						responseDto = await this.completeCadesSignatureAsync(signature, data, subscription, ta, timestampEnabled);
					}
				}
				else
				{
					// When an already signed file is supplied, the raw signature bytes,
					// subscription, trust arbitrator and timestamp flag are all ignored.
					if (signedFile != null)
					{
						responseDto = await this.completePadesSignatureFromFileAsync(signedFile, data);
					}
					else
					{
						responseDto = await this.completePadesSignatureAsync(signature, data, subscription, ta, timestampEnabled);
					}
				}
			}
			catch (ValidationException ex)
			{
				this.logger.LogWarning(EventIds.ValidationFailed, ex, "A validation failed while completing a signature");
				// This throws an API error only for an InvalidCertificateForPolicy error under one
				// of the two homolog PKIs. In every other case the validation failure comes back
				// as an unsuccessful response carrying the validation results, and responseDto is
				// still null.
				this.tryThrowCustomValidationException(ex, data.Pki);
				return (new CompleteSignatureResponse
				{
					Success = false,
					ValidationResults = this.mc.ToModel(ex.ValidationResults)
				}, responseDto);
			}
            catch (TimestampException)
            {
				throw this.exception.Api(ErrorCodes.TsaFailureInBrazil);
			}
			catch (Exception ex) when (ex is PasswordProtectedPdfException or iTextSharp.text.pdf.BadPasswordException)
			{
				throw this.exception.Api(ErrorCodes.PdfPasswordProtected);
			}
			catch (Exception ex) when (ex.IsPkiComputeSignatureException())
			{
				this.logger.LogError(ex, "Error completing signature for flow action: {FlowAction}", data.FlowActionId);
				throw this.exception.Api(ErrorCodes.PkiComputeSignatureFailed);
			}
			catch (Exception ex) when (ex.IsWrongLastCertificateException())
			{
				this.logger.LogError(ex, "Wrong last certificate for signature for flow action: {FlowAction}", data.FlowActionId);
				throw this.exception.Api(ErrorCodes.WrongLastCertificateException);
			}
			return (new CompleteSignatureResponse
			{
				Success = true
			}, responseDto);
		}

		public async Task<MemoryStream> EditFileBeforeFirstSignatureAsync(Entities.Document doc, MemoryStream file, List<DocumentMarkDto> marksToBeStamped, PKCertificate certificate)
		{
			// The health note is added before the marks are stamped, and marksToBeStamped is
			// passed to it. Both steps replace the stream reference, so callers must use the
			// returned stream and not the one they passed in.
			if (doc.Type.IsHealthType() && !healthDocumentConfig.Value.DisableNote)
			{
				file = this.documentMarkService.AddHealthDocumentNote(file, doc.Key, certificate, marksToBeStamped);
			}

			if (marksToBeStamped.Any())
			{
				file = await this.documentMarkService.StampMarksAsync(file, marksToBeStamped, doc.Id);
			}
			return file;
		}

		private void tryThrowCustomValidationException(ValidationException ex, JsonStandardPkis? pki = null)
		{
            // When the PKI is null or any other value, this returns without throwing, and the
            // caller builds the failure response instead.
            if (ex.ValidationResults.Errors.Any(e => e.Type == ValidationItemTypes.InvalidCertificateForPolicy))
            {
				if (pki == JsonStandardPkis.HomologBrasil)    
                {
					throw exception.Api(ErrorCodes.HomologBrasilCertificateNotAllowed);
				}
				else if(pki == JsonStandardPkis.HomologCatalunha) 
                {
					throw exception.Api(ErrorCodes.HomologCatalunhaCertificateNotAllowed);
				}
			}

		}

		/// <summary>
		/// Checks the embedded signature(s) on the PDF and returns data about them.
		/// </summary>
		public async Task<List<SignerDto>> GetSignersAsync(BlobStorageFolders folder, string storageId, string mimeType, bool validateSignatures, List<Entities.FlowAction> docFlowActions = null, bool forceCadesSignature = false, int? start = null, SignatureTypes? signatureType = null, Guid? securityContextId = null)
		{
			using (var signedFile = await this.blobStorage.OpenReadAsync(folder, storageId))
			using (var fileStream = new MemoryStream())
			{
				// The blob is copied into a seekable in-memory stream and rewound, because the
				// signature parsers read it from position 0.
				await signedFile.CopyToAsync(fileStream);
				fileStream.Position = 0;
				// includePending is always false on this path, and a null signatureType becomes
				// the enum's default value.
				var signers = await this.getSignersAsync(fileStream, mimeType, validateSignatures, docFlowActions, forceCadesSignature, false, start: start, signatureType: signatureType.GetValueOrDefault(), securityContextId: securityContextId);
				return signers;
			}
		}

		/// <summary>
		/// Checks the embedded signature(s) on the PDF and returns data about them.
		/// </summary>
		public async Task<List<SignerDto>> GetSignersAsync(MemoryStream signedFile, string mimeType, bool validateSignatures, List<Entities.FlowAction> docFlowActions = null, bool forceCadesSignature = false, bool includePending = false, SignatureTypes? signatureType = null, Guid? securityContextId = null)
		{
			var signers = await this.getSignersAsync(signedFile, mimeType, validateSignatures, docFlowActions, forceCadesSignature, includePending, signatureType: signatureType.GetValueOrDefault(), securityContextId: securityContextId);
			return signers;
		}

		/// <summary>
		/// Try to associate every signer to a flowAction. If there are more signers than flow actions, signers are not assigned.
		/// </summary>
		private void associateSignerToFlowAction(List<Entities.FlowAction> docFlowActions, List<SignerDto> signers)
		{
			if (docFlowActions != null)
			{
				//Separate signed flow actions as validators
				var validators = docFlowActions.OfType<Entities.Signer>().Where(fa => fa.Status == ActionStatus.Signed).Select(s => (s.Id, SignRuleUserId: (Guid?)null, s.UpdateDate, s.Title, s.SignedViaTelrivik)).ToList();

				//Add signRuleUsers with signature that are not link with a flowAction
				validators.AddRange(docFlowActions.OfType<Entities.SignRule>().SelectMany(sr => sr.SignRuleUsers).Where(sru => sru.SignatureDate.HasValue).Select(sru => (sru.SignRuleId, (Guid?)sru.Id, sru.SignatureDate!.Value, sru.SignRule.Title, sru.SignedViaTelrivik)));

				/*
					as we parse flowActs to validators in a list of validators, signers in pdf are not always following the flow action order.
					Hence, we had to pick validators that are closer in date to signature order.
				*/
				foreach (var signer in signers.OrderByDescending(s => s.SigningTime)) //parse most recent signer first and remove from list as soon as we get a match, 
				{
					if (validators == null)
						break;

					// Once every validator is used up, the remaining signers stay unassigned. This
					// is the case the summary describes when there are more signers than flow
					// actions.
					if (validators.Count == 0)
						return;

					// Signers without a signing time are skipped and keep their ids unset, because
					// there is no date to compare.
					if (signer.SigningTime.HasValue)
					{
						// This picks the validator whose date is nearest to the signing time in
						// either direction. With signers at 10:00 and 10:05 and validators updated
						// at 10:01 and 10:06, the 10:05 signer is handled first and takes 10:06,
						// which leaves 10:01 for the 10:00 signer.
						var closestFlowAct = validators.OrderBy(ca => Math.Abs((ca.UpdateDate - signer.SigningTime.Value).Ticks)).FirstOrDefault();

						//Here it could not find any signer.
						if (!(closestFlowAct.Id == default && closestFlowAct.SignRuleUserId is null && closestFlowAct.UpdateDate == default && closestFlowAct.Title is null && !closestFlowAct.SignedViaTelrivik))
						{
							if (string.IsNullOrEmpty(signer.Title))
								signer.Title = closestFlowAct.Title;

							signer.FlowActionId = closestFlowAct.Id;
							signer.SignRuleUserId = closestFlowAct.SignRuleUserId;
							signer.SignedViaTelrivik = closestFlowAct.SignedViaTelrivik;

							// Each validator is removed once matched, so one flow action or
							// sign-rule user is never assigned to two signatures.
							validators.Remove(closestFlowAct);
						}
					}
				}
			}
		}

		/// <summary>
		/// Parse flowActions to flowActionInfo and change current and last signature position if it is the last signature
		/// </summary>
		private async Task<List<Entities.FlowAction>> getParsedFlowActionsAsync(List<CustomSignatureFieldNameDto> fieldNameDataList, List<Entities.FlowAction> docFlowActions)
		{
			List<Entities.FlowAction> flowActions = new List<Entities.FlowAction>(); 
			// When field-name data is present, validators are loaded from it. Otherwise only the
			// Signer flow actions of the document are used, and docFlowActions must not be null.
			if (fieldNameDataList != null)
				flowActions.AddRange(await GetValidatorsAsync(fieldNameDataList));
			else
				flowActions.AddRange(docFlowActions.OfType<Entities.Signer>());
			return flowActions;
		}

		/// <summary>
		/// Parse fieldname information to signer model
		/// </summary>
		private async Task<SignerDto> getSignerFromFieldNameDataAsync(CustomSignatureFieldNameDto fieldNameData, byte[] signature, List<Entities.FlowAction> flowActions, ValidationResults vr)
		{
			if (fieldNameData is not null)
			{
				var flowAction = flowActions.FirstOrDefault(fa => fa.Id == fieldNameData.FlowActionId);
				if (flowAction != null)
				{
					string signatureHash;
					using (var sha256 = SHA256.Create())
					{
						// The hash is Base64 of SHA-256 over the bytes passed as signature.
						// Callers pass the encoded certificate, so the result is compared against
						// hashes stored in that same form.
						var signatureHashBuffer = sha256.ComputeHash(signature);
						signatureHash = Convert.ToBase64String(signatureHashBuffer);
					}

					var vrModel = this.mc.ToModel(vr);
					//Check if there is any signer or signerUser with received information
					switch (flowAction)
					{
						case Entities.Signer signer:
							{
								// A Signer matches only when the stored signature hash matches
								// exactly. A sign-rule user matches on either the user id taken
								// from the field name or the hash.
								if (signer.SignatureHash == signatureHash)
								{
									var evidenceUserData = await this.flowActionService.GetEvidenceUserDataAsync(signer.EvidencesStorageId);
									return new SignerDto(signer, this.timeService.GetDate(signer.UpdateDate), true,
										signer.SigningCertificateThumbprint, signer.EvidencesStorageId, signer.EvidencesSha256,
										evidenceUserData, vrModel);
								}
								break;
							}
						case Entities.SignRule signRule:
							{
								var signRuleUser = signRule.SignRuleUsers.FirstOrDefault(a => a.UserId == fieldNameData.UserId || a.SignatureHash == signatureHash);
								if (signRuleUser != null)
								{
									var evidenceUserData = await this.flowActionService.GetEvidenceUserDataAsync(signRuleUser.EvidencesStorageId);
									return new SignerDto(signRuleUser, this.timeService.GetDate(signRuleUser.SignatureDate),
										true, signRuleUser.SigningCertificateThumbprint,
										signRuleUser.EvidencesStorageId, signRuleUser.EvidencesSha256,
										evidenceUserData, vrModel);
								}
								break;
							}
					}
				}

			}


			return null;
		}

		/// <summary>
		/// Get signer from a fieldName of an imported document
		/// </summary>
		private Entities.Signer getSignerFromImportedDocument(string signatureFieldName, List<Entities.FlowAction> orderedFlowActions)
		{
			var regexToNumberOnFieldName = "^\\D{3}\\s*(\\d+)";
			// Group 1 is the run of digits after a three-character non-digit prefix and optional
			// spaces, read as a 1-based position. For example "Sig 3" gives 3 and selects
			// orderedFlowActions[2].
			var match = Regex.Match(signatureFieldName, regexToNumberOnFieldName);

			if (match.Success && orderedFlowActions != null)
			{
				try
				{
					// A position past the end, a zero giving index -1, or digits too large for
					// Int32 all throw. The exception is logged below and the method returns null,
					// so a bad field name never fails the whole signer listing.
					return orderedFlowActions[Convert.ToInt32(match.Groups[1].Value) - 1] as Entities.Signer;
				}
                catch (Exception ex)
                {
                    this.logger.LogError(ex, $"Error retrieving imported document signer from fieldname: {signatureFieldName}");
                }

			}

			return null;
		}

		private async Task<List<SignerDto>> parseSignersFromFieldNameAsync(
			PadesSignature signature,
			Dictionary<PadesSignerInfo, ValidationResults> validation,
			List<Entities.FlowAction> docFlowActions,
			SignatureTypeValidationContext validationContext)
		{
			var signers = new List<SignerDto>();

			foreach (var signerInfo in signature.SignerInfos)
			{
				// The validation dictionary must contain every signer info in the signature,
				// otherwise the indexer throws KeyNotFoundException.
				var vr = validation[signerInfo];
				var fieldNameData = CustomSignatureFieldNameHelper.GetCustomFieldNameData(signerInfo.FieldName, validationContext);

				SignerDto signer = await getSignerFromFieldNameDataAsync(fieldNameData, signerInfo.Certificate.GetEncoded(), docFlowActions, vr);

				// If the PDF contains signatures of the original file and those signatures were not made by Signer, 
				// if will not be recognized by Signer using getSignerFromFieldNameAsync() method.
				// For this reason, the "signerImportedFromPdf" element is created.
				if (signer is null)
				{
					var s = this.getSignerFromImportedDocument(signerInfo.FieldName, docFlowActions);
					if (s != null)
					{
						/**
						 * In traditional flow SigningTime is retrieved from the certificate metadata
						 */
						string thumbprint;
						using (var sha256 = SHA256.Create())
						{
							sha256.TransformFinalBlock(signerInfo.Certificate.GetEncoded(), 0, signerInfo.Certificate.GetEncoded().Length);
							thumbprint = Convert.ToBase64String(sha256.Hash);
						}

						// For imported signatures, the time comes from the CMS signature
						// timestamp, and the evidence fields are left null.
						signer = new SignerDto(s, signerInfo.CmsSigner.SignatureTimestamp.Time, true, thumbprint, null, null, null, this.mc.ToModel(vr));
					}
				}

				if (signer is not null)
				{
					signers.Add(signer);
				}
			}

			return signers;
		}

        /// <summary>
		/// Checks the document signer(s) when using field name information
		/// </summary>
		private async Task<List<SignerDto>> parseSignersFromFieldNameInRoundsAsync(
			MemoryStream signedFile,
			List<Entities.FlowAction> parsedFlowActions,
			List<Entities.FlowAction> docFlowActions,
			IPadesPolicyMapperBySignerInfo policy,
			SignatureTypeValidationContext validationContext,
			int? start = null
		)
		{
			// Each round validates up to this many signatures starting at offset. Rounds continue
			// until one validates no signature, the time or count limit is reached, or offset reaches
			// 1000.
			var signaturesPerRound = this.generalConfig.Value.NumberSignaturesPerValidationRound;
			var signers = new List<SignerDto>();
			var offset = start ?? 0;

			var stopWatch = new Stopwatch();
			stopWatch.Start();

			int n;
			do
			{
				var (parsedSigners, validated) = await this.parseAndValidateSignersAsync(signedFile, policy, parsedFlowActions, docFlowActions, validationContext, offset: offset, n: signaturesPerRound);
				signers.AddRange(parsedSigners);
				// n counts the signatures that were validated, recognised or not, so the next round
				// starts after them and only a round that finds no more signatures ends the loop.
				n = validated;
				offset += n;

				// If a specific offset was passed, we don't want to ignore the stop validations on the loop, because we want to receive just the report related to that one signer
				// For that reason, we will stop the loop in that iteraction
				if (start.HasValue) 
				{
					// When an explicit start is given, only a single round runs.
					break;
				}

				// Stop the loop if we reached the configured quantity of signatures or spent a lot of time validating it
				if (stopWatch.Elapsed.TotalSeconds > this.generalConfig.Value.MaxEllapsedSecondsForRoundsValidation ||
					(this.generalConfig.Value.MaxTotalOfSignaturesForRoundsValidation > 0 && signers.Count >= this.generalConfig.Value.MaxTotalOfSignaturesForRoundsValidation))
				{
					break;
				}
			} while (n > 0 && offset < 1000); //Stop validation after 1000 signatures

			return signers;
		}

		/// <summary>
		/// Validates the document signer(s) when using field name information
		/// </summary>
		private async Task<(List<SignerDto> signers, int validated)> parseAndValidateSignersAsync(
			MemoryStream signedFile,
			IPadesPolicyMapperBySignerInfo policy,
			List<Entities.FlowAction> parsedFlowActions,
			List<Entities.FlowAction> docFlowActions,
			SignatureTypeValidationContext validationContext,
			int offset,
			int n
		)
		{
			var signers = new List<SignerDto>();

			// ValidateDocumentIntegrity takes the count first and then the offset.
			var validation = new PadesSignatureRangeValidator(signedFile, policy.GetSignaturePolicyIdentifier, policy.GetSignaturePolicyStore)
				.ValidateDocumentIntegrity(n, offset);

			for (int i = 0; i < validation.Count; i++)
			{
				var vr = validation[i].ValidationResults;
				var fieldNameData = CustomSignatureFieldNameHelper.GetCustomFieldNameData(validation[i].SignerInfo.FieldName, validationContext);

				SignerDto signer = await getSignerFromFieldNameDataAsync(fieldNameData, validation[i].SignerInfo.Certificate.GetEncoded(), parsedFlowActions, vr);

				// If the PDF contains signatures of the original file and those signatures were not made by Signer, 
				// if will not be recognized by Signer using getSignerFromFieldNameAsync() method.
				// For this reason, the "signerImportedFromPdf" element is created.
				if (signer is null)
				{
					var s = this.getSignerFromImportedDocument(validation[i].SignerInfo.FieldName, docFlowActions);
					if (s != null)
					{
						/**
						 * In traditional flow SigningTime is retrieved from the certificate metadata
						 */
						string thumbprint;
						using (var sha256 = SHA256.Create())
						{
							sha256.TransformFinalBlock(validation[i].SignerInfo.Certificate.GetEncoded(), 0, validation[i].SignerInfo.Certificate.GetEncoded().Length);
							thumbprint = Convert.ToBase64String(sha256.Hash);
						}

						signer = new SignerDto(s, validation[i].SignerInfo.CmsSigner.SignatureTimestamp.Time, true, thumbprint, null, null, null, this.mc.ToModel(vr));
					}
				}

				if (signer is not null)
				{
					signers.Add(signer);
				}
			}

			return (signers, validation.Count);
		}

		private async Task<List<SignerDto>> parseSignersFromDataObjectFormatAsync(List<(Melsano.Pki.Xml.XmlSignature item1, ValidationResults item2)> xmlSigners,
			List<Entities.FlowAction> docFlowActions,
			SignatureTypeValidationContext validationContext)
		{
			var signers = new List<SignerDto>();

			foreach (var signature in xmlSigners)
			{
				var vr = signature.item2;
				// Only the first DataObjectFormat is read. A signature without one has no field name data.
				var data = signature.item1.DataObjectFormats.FirstOrDefault()?.XmlNode?.InnerText;
				var hashResume = data is null ? null : CustomSignatureFieldNameHelper.GetCustomFieldNameData(data, validationContext);

				SignerDto signer = await this.getSignerFromFieldNameDataAsync(hashResume, signature.item1.EncodedCertificate, docFlowActions, vr);

				// If the file contains signatures of the original file and those signatures were not made by Signer, 
				// if will not be recognized by Signer using getSignerFromFieldNameAsync() method.
				// For this reason, the "signerImportedFromPdf" element is created.
				if (signer is null)
				{
					// For XML, the signature Id takes the place of the PDF field name when
					// matching by position.
					var s = this.getSignerFromImportedDocument(signature.item1.Id, docFlowActions);
					if (s != null)
					{
						string thumbprint = null;
						var sha256 = SHA256.Create();
						sha256.ComputeHash(signature.item1.EncodedCertificate);
						thumbprint = Convert.ToBase64String(sha256.Hash);

						signer = new SignerDto(s, signature.item1.SigningTime, true, thumbprint, null, null, null, this.mc.ToModel(vr));
					}
				}

				if (signer is not null)
				{
					signers.Add(signer);
				}
			}

			return signers;
		}
	}
}
