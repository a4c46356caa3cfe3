/*
 * Signs an uploaded file with a certificate obtained through a cloud signature session, and
 * records completed signatures on documents that already have a signing flow. For a fast
 * signature, TspFastSignatureAsync checks permission and picks the folder. It then calls
 * tspSignFileAsync, which gets the certificate, runs the upload through processUploadedFileAsync
 * (normalization, optional watermark and validation stamp), signs it and saves. A document is then
 * built from the result. completeDocumentSignatureAsync writes signature data onto a Signer or
 * SignRule and advances the flow. It replaces the signed CMS blob and saves everything in one
 * SaveChangesAsync call, then queues background jobs for cleanup, notifications and webhooks.
 */
using Hangfire;
using Melsano.Pki;
using Melsano.PdfService.Api;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Site.Business.Util;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Classes.Json;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Services;
using Melsano.Signer.Site.Services.WorkingFiles;
using Melsano.Spa.Engine;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System;
using System.Buffers.Text;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Mime;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Melsano.Commons.TrustArbitrator.Pki;
using Document = Melsano.Signer.Site.Entities.Document;
using DocumentMark = Melsano.Signer.Site.Entities.DocumentMark;
using File = System.IO.File;
using ErrorCodes = Melsano.Signer.Api.ErrorCodes;

namespace Melsano.Signer.Site.Business
{
	public partial class DocumentService
	{
		/// <summary>
		/// Returns the signed bytes, the signature mark placed on the file, the document key and
		/// the cloud session handle from the certificate lookup. The caller reads a null handle as
		/// no session to report back.
		/// </summary>
		private async Task<(MemoryStream SignedFile, DocumentMarkDto SignatureMark, string DocKey, CloudSignatureSessionHandle OpenedHandle)> 
			tspSignFileAsync(SignatureFileModel file, int? userTimeZoneOffset, string code, string state, string encodedSession, string title = null, Subscription subscription = null, 
							 string provider = null, bool keepSessionActive = false, string clientSessionId = null, string clientSessionKey = null, bool viaCloudhub = false)
		{
			var user = business.UserAgent();

			var sessionEnabled = subscriptionService.CheckCloudSignatureSessionEnabled(subscription);
			var sessionDurationMinutes = subscriptionService.GetCloudSignatureSessionDurationMinutes(subscription);

			// The session settings read from the subscription are passed along so the certificate
			// lookup can open or keep a session.
			var signerCertAndInfo = await signatureService.GetTspCertificateAsync(
				code, state, encodedSession, subscription?.Id, user?.Id, provider,
				sessionEnabled, keepSessionActive, sessionDurationMinutes, clientSessionId, clientSessionKey, viaCloudhub);
			var certificateWithKey = signerCertAndInfo.certificate;
			var openedHandle = signerCertAndInfo.openedSession;

			// No signer list is passed, so processUploadedFileAsync builds a single signer from
			// the current user.
			var (f, docKey) = await processUploadedFileAsync(file, subscriptionId: subscription?.Id);
			// The signature mark computed here is handed to the signing call so the signature
			// lands at that mark.
			var (w, signatureMark, _) = await setSignaturesAndAuthenticationMarksAsync(f, user, file);

			var completedSignature = await signatureService.SignFileWithCertificateAsync(w, file.ContentType, true, signatureMark, certificateWithKey,
													user, userTimeZoneOffset, false, null, null, null, null, title, null,
													signatureImageUpload: file.SignatureImage, signatureType: getDefaultFastSignatureType(), subscription: subscription);

			// Persists entities tracked during the preceding steps before the caller creates the
			// document from the signed file.
			await dbContext.SaveChangesAsync();

			return (completedSignature.SignedFile, signatureMark, docKey, openedHandle);
		}

		/// <summary>
		/// Writes a simplified manifest when the configuration asks for it or a notary type is
		/// given, otherwise a validation stamp, into output. In both cases it then copies the
		/// upload blob into the original-documents folder under docKey. Returns the flag reported
		/// by the writer.
		/// </summary>
		private async Task<bool> addValidationStampAsync(WorkingFile input, Stream output, FileUploadModel file, string docKey,
														List<SignerDto> signers, List<SignRuleDto> rules,
														List<Api.Documents.DocumentTagData> tags = null, NotaryTypes? notaryType = null,
														ValidationStampDto validationStamp = null, Guid? subscriptionId = null)
		{
			bool modified;
			if (validationStampConfig.Value.AddSimplifiedManifest || notaryType != null)
			{
				modified = await documentManifestService.WriteSimplifiedManifestAsync(input.OpenRead(), output, docKey, signers, rules, notaryType, validationStamp, subscriptionId);
			} else {
				modified = await documentMarkService.AddValidationStampAsync(input.OpenRead(), output, docKey, tags, notaryType, validationStamp);
			}

			await blobStorage.CopyAsync(BlobStorageFolders.Uploads, file.Id, BlobStorageFolders.OriginalDocuments, docKey);

			return modified;
		}

		/// <summary>
		/// Same choice as the WorkingFile overload, but each writer returns a stream that may be a
		/// new object rather than the one passed in. The caller must therefore compare references
		/// before disposing anything.
		/// </summary>
		private async Task<Stream> addValidationStampAsync(MemoryStream fileStream, FileUploadModel file, string docKey,
															List<SignerDto> signers, List<SignRuleDto> rules,
															List<Api.Documents.DocumentTagData> tags = null, NotaryTypes? notaryType = null,
															ValidationStampDto validationStamp = null, Guid? subscriptionId = null)
		{
			if (validationStampConfig.Value.AddSimplifiedManifest || notaryType != null)
			{
				fileStream = await documentManifestService.WriteSimplifiedManifestAsync(fileStream, docKey, signers, rules, notaryType, validationStamp, subscriptionId);
			} else {
				fileStream = await documentMarkService.AddValidationStampAsync(fileStream, docKey, tags, notaryType, validationStamp);
			}

			await blobStorage.CopyAsync(BlobStorageFolders.Uploads, file.Id, BlobStorageFolders.OriginalDocuments, docKey);

			return fileStream;
		}


		private async Task<(MemoryStream File, string DocKey)> processUploadedFileAsync(FileUploadModel upload, List<SignerDto> signers = null, List<SignRuleDto> rules = null, Guid? subscriptionId = null)
		{
			// An upload key is reused with punctuation removed. Without one, a new code is
			// generated, and that becomes the document key used for blob names.
			var docKey = !string.IsNullOrEmpty(upload.Key)
						? EngineUtil.RemovePunctuation(upload.Key)
						: CodeGenerator.Generate();

			var signerList = signers ?? new List<SignerDto>(1)
			{
				new SignerDto(business.UserAgent(), false, false, identifierScopeConfig.GetDefaultIdentifierType())
			};

			// Only an exact match with the PDF media type counts as PDF, and the watermark and the
			// validation stamp are applied only to PDFs.
			var isPdf = upload.ContentType == MediaTypeNames.Application.Pdf;
			MemoryStream file = await documentMarkService.GetNormalizedOrOriginalBytesAsync(upload, isPdf);

			if (homologationWatermarkConfig.Value.Enabled && isPdf)
			{
				// The watermark service returns the stream that replaces file for all later steps.
				file = homologationWatermarkService.WriteOnUpload(file, upload.Name);
			}

			if (validationStampConfig.Value.Enabled && isPdf)
			{
				var stampModel = await documentMarkService.GetValidationStampConfigAsync(subscriptionId);

				Stream ms = await addValidationStampAsync(file, upload, docKey, signerList, rules, subscriptionId: subscriptionId, validationStamp: stampModel);
				// When the stamp step produced a different stream, the old one is disposed and the
				// result is turned into a MemoryStream if it is not one already.
				if (!ReferenceEquals(ms, file))
				{
					file.Dispose();
					file = ms as MemoryStream ?? ms.ToMemoryStream();
				}
				// Rewinds so the caller's reads start at the beginning of the stamped content.
				file.Position = 0;
			}

			return (file, docKey);
		}

		/// <summary>
		/// The permission check runs before the try block, so its failure propagates instead of
		/// becoming a failed response. Inside the try, only ValidationException is turned into
		/// Success = false, and any other exception propagates.
		/// </summary>
		public async Task<CompleteFastSignatureResponse> TspFastSignatureAsync(TspFastSignatureRequest request, ClaimsPrincipal claims)
		{
			await requireRootPermissionIfUserAsync(claims, Permissions.SignWithThisOrganization);
			try
			{
				var (subscription, folder) = await folderService.GetOrCreateFolderToAddDocAsync(request.OrganizationId, request.FolderId, claims, request.NewFolderName);

				var (signedFile, signatureMark, docKey, openedHandle) = await tspSignFileAsync(
					request.File,
					request.UserTimeZoneOffset,
					request.Code,
					request.State,
					request.EncodedSession,
					request.Title,
					subscription,
					request.Provider,
					request.KeepSessionActive,
					request.SessionId,
					request.SessionKey,
					request.ViaCloudhub
				);

				var marks = new List<DocumentMarkDto>();
				// A null signature mark leaves the mark list empty instead of adding a null entry.
				if (signatureMark != null)
				{
					marks.Add(signatureMark);
				}

				var doc = await CreateDocFromFastSignatureAsync(signedFile, request.File, subscription, folder, request.FolderId, request.NewFolderName, claims, marks, docKey, request.NotifiedEmails, request.NotifiedEmailsData, request.Title);
				// Queues the document's notifications that are still Pending once the document
				// exists.
				enqueueNotSentNotifications(doc);

				var response = new CompleteFastSignatureResponse()
				{
					Success = true,
					DocumentId = doc.Id,
					CloudSignatureSession = openedHandle == null ? null : new CloudSignatureSessionHandleModel
					{
						SessionId = openedHandle.SessionId,
						Key = openedHandle.Key,
						ExpiresAtUtc = openedHandle.ExpiresAtUtc,
						DurationMinutes = subscriptionService.GetCloudSignatureSessionDurationMinutes(subscription)
					}
				};

				return response;
			}
			catch (ValidationException exception)
			{
				return new CompleteFastSignatureResponse()
				{
					Success = false,
					ValidationResults = mc.ToModel(exception.ValidationResults)
				};
			}
		}

		/// <summary>
		/// Records one completed action on doc and advances its flow. Evidences are stored first,
		/// then the Signer or SignRule is updated and a transaction is created. Marks, flow state
		/// and the signed file are updated next, then a single save commits the changes, and
		/// background jobs follow only after that save succeeds.
		/// </summary>
		private async Task completeDocumentSignatureAsync(Document doc, FlowAction flowAction, CompletedDocumentSignatureDto completedSignature, Entities.User user,
														 string certThumbprint, SignatureEvidencesModel evidences = null, bool disableNotifications = false,
														 bool? disablePendingActionNotifications = null, List<DocumentMarkDto> marks = null, bool signedViaTelrivik = false)
		{
			string evidencesStorageId = null;
			string evidencesSha256 = null;

			// Evidences go to blob storage before the database save, so their id and hash can be
			// stored on the action.
			if (evidences != null)
			{
				(evidencesStorageId, evidencesSha256) = await SaveEvidencesFileAsync(evidences);
			}

			switch (flowAction)
			{
				case Entities.Signer signer:
					{
						if (completedSignature != null)
						{
							// Timestamp-type signatures keep no certificate thumbprint.
							signer.SigningCertificateThumbprint = completedSignature.ElectronicSignatureType == ElectronicSignatureTypes.Timestamp ? null : certThumbprint;
							signer.SignatureHash = completedSignature.SignatureHash;
							signer.SignatureFieldName = completedSignature.SignatureFieldName;
							signer.ElectronicSignatureType = completedSignature.ElectronicSignatureType;
						} else {
							// Without a completed signature the action is recorded as a simple
							// electronic signature with no hash or field name.
							signer.ElectronicSignatureType = ElectronicSignatureTypes.Simple;
						}

						signer.EvidencesStorageId = evidencesStorageId;
						signer.EvidencesSha256 = evidencesSha256;
						signer.SignedViaTelrivik = signedViaTelrivik;

						if (signer.IsElectronic)
						{
							await transactionService.CreateEletronicSignatureAsync(doc, signer);
						} else {
							await transactionService.CreateSignatureAsync(doc, signer);
						}
					}
					break;
				case SignRule signRule:
					{
						// First throws when the user is not among the rule's users, so only a
						// member of the rule can complete it.
						var signRuleUser = signRule.SignRuleUsers.First(sru => sru.UserId == user.Id);

						if (completedSignature != null)
						{
							signRuleUser.SigningCertificateThumbprint = completedSignature.ElectronicSignatureType == ElectronicSignatureTypes.Timestamp ? null : certThumbprint;
							signRuleUser.SignatureHash = completedSignature.SignatureHash;
							signRuleUser.SignatureFieldName = completedSignature.SignatureFieldName;
							signRuleUser.ElectronicSignatureType = completedSignature.ElectronicSignatureType;
						} else {
							signRuleUser.ElectronicSignatureType = ElectronicSignatureTypes.Simple;
						}

						signRuleUser.EvidencesStorageId = evidencesStorageId;
						signRuleUser.EvidencesSha256 = evidencesSha256;
						signRuleUser.SignedViaTelrivik = signedViaTelrivik;

						if (signRuleUser.IsElectronic)
						{
							await transactionService.CreateEletronicSignatureAsync(doc, signRuleUser);
						} else {
							await transactionService.CreateSignatureAsync(doc, signRuleUser);
						}

						break;
					}
				// Any other flow action type, for example an approver, is rejected here.
				default:
					throw new NotSupportedException($"Unsupported type: {flowAction.GetType()}");
			}

			// Marks changed by the signing step take precedence over the marks passed by the
			// caller.
			var marksToApply = completedSignature?.ChangedMarks ?? marks;
			applyChangesToDocumentMarks(doc, marksToApply);

			// The previous CMS id is captured before the signed document is updated, so a replaced
			// blob can be detected after saving.
			var oldCMSStorageId = doc.SignedDocument.CMSStorageId;
			await flowActionService.CompleteAsync(doc, flowAction, user, disableNotifications);

			await updateDocumentFlowAsync(doc, user, disableNotifications, disablePendingActionNotifications);
			if (completedSignature != null)
			{
				await signedDocumentService.UpdateAsync(doc.SignedDocument, completedSignature.SignedFile);

				// The signature sheet is frozen only for the first signed version, when no CMS
				// blob existed before.
				if (oldCMSStorageId == null)
				{
					await signatureSheetService.FreezeAsync(doc, completedSignature.SignedFile);
				}
			}

			try
			{
				await dbContext.SaveChangesAsync();
			}
			catch (Exception ex)
			{
				// If the save fails after a new CMS blob was written, that new blob is queued for
				// deletion and the old one is kept.
				if (doc.SignedDocument.CMSStorageId != oldCMSStorageId)
				{
					jobScheduler.Enqueue<IDeleteBlobJob>(j => j.RunAsync(BlobStorageFolders.CMS, doc.SignedDocument.CMSStorageId, JobCancellationToken.Null));
				}

				// A concurrency or deadlock failure becomes an API error telling the client to
				// sign again, and other failures are rethrown unchanged.
				if (isConcurrentSignatureConflict(ex))
				{
					logger.LogWarning(ex, "The signature of document {DocumentId} by user {UserId} lost a concurrent write on save and must be redone", doc.Id, user.Id);
					throw exception.Api(ErrorCodes.ConcurrentSignatureMustBeRedone);
				}
				throw;
			}

			// The old CMS blob is deleted only after the new one has been committed.
			if (completedSignature != null && oldCMSStorageId != null)
			{
				jobScheduler.Enqueue<IDeleteBlobJob>(j => j.RunAsync(BlobStorageFolders.CMS, oldCMSStorageId, JobCancellationToken.Null));
			}

			// Cancel any outstanding TELRIVIK sessions for this signer now that the
			// signature has landed.
			if (completedSignature != null && telrivikConfig.Enabled)
			{
				jobScheduler.Enqueue<ICancelTelrivikSessionsJob>(j =>
					j.RunForDocumentAsync(doc.SubscriptionId, doc.Id, flowAction.Id, JobCancellationToken.Null));
			}

			await enqueueUpdateActionJobsAsync(doc, flowAction, user);

			if (completedSignature != null)
			{
				await userService.TryAddIdentifierToUserAsync(user, completedSignature);
			}
		}

		/// <summary>
		/// Walks the exception and every inner exception, so a conflict wrapped by the data layer
		/// is still detected. Either a DbUpdateConcurrencyException or a SqlException whose number
		/// equals SqlDeadlockErrorNumber counts.
		/// </summary>
		private static bool isConcurrentSignatureConflict(Exception ex)
		{
			for (var current = ex; current != null; current = current.InnerException)
			{
				if (current is DbUpdateConcurrencyException)
				{
					return true;
				}
				if (current is SqlException sql && sql.Number == SqlDeadlockErrorNumber)
				{
					return true;
				}
			}
			return false;
		}

		private async Task enqueueUpdateActionJobsAsync(Document doc, FlowAction flowAction, Entities.User user)
		{
			// Notarization is queued only when the document is concluded, has an external flow and
			// carries a notary type.
			if (doc.Status == DocumentStatus.Concluded && doc.HasExternalFlow && doc.NotaryType != null)
			{
				jobScheduler.Enqueue<INotarizeJob>(j => j.RunAsync(doc.Id, JobCancellationToken.Null));
			}

			enqueueNotSentNotifications(doc); 

			// Loads the subscription from the repository when the navigation property is not
			// loaded.
			var subscription = doc.Subscription ?? await subscriptionRepository.SelectByIdAsync(doc.SubscriptionId);
			var hasWebhooks = await webhookService.HasWebhooksAsync(subscription);

			if(hasWebhooks)
			{
				var webhooks = await webhookService.GetWebhooksAsync(subscription);

				if (flowAction != null)
				{
					// Signer and rule actions raise the signed webhook, and approver actions raise
					// the approved webhook. Other action types raise neither, though the concluded
					// webhook below can still fire.
					switch (flowAction)
					{
						case Entities.Signer:
						case SignRule:
							foreach (var webhook in webhooks.Where(w => w.Accepts(WebhookTypes.DocumentSigned)))
							{
								jobScheduler.Enqueue<IWebhookJob>(j => j.RunDocumentSignedAsync(doc.Id, flowAction.Id, user.Id, webhook.Id, JobCancellationToken.Null));
							}
							break;
						case Approver:
						case ApproverRule:
							foreach (var webhook in webhooks.Where(w => w.Accepts(WebhookTypes.DocumentApproved)))
							{
								jobScheduler.Enqueue<IWebhookJob>(j => j.RunDocumentApprovedAsync(doc.Id, flowAction.Id, user.Id, webhook.Id, JobCancellationToken.Null));
							}
							break;
					}
				}

				//Quando o documento estiver concluído com todas as suas ações, envia o webhook de documento concluído
				if (doc.IsConcluded)
				{
					processConcludedWebhook(webhooks, doc);
				}
			}
		}

		/// <summary>
		/// Queues one concluded job per webhook that accepts that event. A zero or negative delay
		/// setting runs it immediately, otherwise it is scheduled after that many seconds, for
		/// example a setting of 30 schedules it 30 seconds out.
		/// </summary>
		private void processConcludedWebhook(List<WebhookJson> webhooks, Document doc)
		{
			foreach (var webhook in webhooks.Where(w => w.Accepts(WebhookTypes.DocumentConcluded)))
			{
				System.Linq.Expressions.Expression<Func<IWebhookJob, Task>> job = j => j.RunDocumentConcludedAsync(doc.Id, webhook.Id, JobCancellationToken.Null);

				if (appGeneralConfig.DocumentConcludedWebhookDelayInSeconds <= 0)
				{
					jobScheduler.Enqueue<IWebhookJob>(job);
				}
				else 
				{ 
					jobScheduler.Schedule<IWebhookJob>(job, TimeSpan.FromSeconds(appGeneralConfig.DocumentConcludedWebhookDelayInSeconds));
				}
			}
		}


		private void enqueueNotSentNotifications(Document document)
		{
			// Only Pending notifications are queued, and their status is not changed here.
			var notificationsToSend = document.Notifications.Where(n => n.Status == NotificationStatus.Pending);
			foreach (var notification in notificationsToSend)
			{
				jobScheduler.Enqueue(notification);
			}
		}

		/// <summary>
		/// By default the evidence timestamp is overwritten with the current time before
		/// serializing, so the stored bytes and their hash include it.
		/// </summary>
		public async Task<(string EvidencesStorageId, string EvidencesSha256)> SaveEvidencesFileAsync(SignatureEvidencesModel evidences, bool updateTimestamp = true)
		{
			if (updateTimestamp)
			{
				evidences.Timestamp = timeService.GetDateNow();
			}

			var serializedEvidences = evidences.Serialize();

			var savedEvidences = await saveEvidencesFileAsync(serializedEvidences);

			return savedEvidences;
		}

		private async Task<(string EvidencesStorageId, string EvidencesSha256)> saveEvidencesFileAsync(byte[] evidences)
		{
			// A fresh GUID names each evidence blob, so repeated saves never overwrite one
			// another.
			var evidencesStorageId = System.Guid.NewGuid().ToString();

			await blobStorage.PutAsync(BlobStorageFolders.SignatureEvidences, evidencesStorageId, evidences);

			string evidencesSha256;
			using (var sha256 = SHA256.Create())
			{
				// The hash is taken over the same bytes that were stored, so the blob can later be
				// checked against it. The 32-byte SHA-256 digest becomes a 44-character Base64
				// string.
				var hash = sha256.ComputeHash(evidences);
				evidencesSha256 = Convert.ToBase64String(hash);
			}

			return (evidencesStorageId, evidencesSha256);
		}
	}
}
