/*
 * Turns template field values into a generated upload and creates a document from it, imports
 * batches of externally created documents, and provides helpers for notifications, reading signers
 * from scanned files, rectifying participants and marking a document signed.
 * CreateFromTemplateAsync builds a request and lets
 * loadAndValidateTemplateDataToCreateDocumentAsync fill the template into upload storage and
 * replace request.Files. It then passes everything to CreateInternalAsync and updates the
 * template's creation counter. ImportDocumentsAsync checks permission once, creates each item
 * separately, records failures without stopping, and finally queues one contact-creation job for
 * the participants it gathered. The notification helpers merge per-user notifications into a
 * dictionary that the caller owns and passes in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Models;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Microsoft.Extensions.Logging;
using Melsano.Signer.Site.Configuration;
using Microsoft.EntityFrameworkCore;
using Hangfire;
using Melsano.Pki;
using System.IO;
using Melsano.Signer.Site.Extensions;
using Melsano.Signer.Site.Services;
using Melsano.Pki.Stores;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Site.Authorization;
using Microsoft.AspNetCore.Authorization;
using Melsano.Commons.Extensions;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Authorization;
using Melsano.Signer.Api.Users;
using System.Threading.Tasks;
using System.Security.Claims;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.Observers;
using Melsano.Signer.Api;
using Newtonsoft.Json;
using Melsano.Signer.Site.Jobs;
using Melsano.Commons.BlobStorage;
using Task = System.Threading.Tasks.Task;

namespace Melsano.Signer.Site.Business
{	
	/// <summary>
	/// Defines document business operations.
	/// </summary>
	public partial class DocumentService
	{
		/// <summary>
		/// Returns a dictionary with a single entry, keyed by the new upload id, that maps to the
		/// supplied field values. Values are built two ways: entryFieldValues is keyed by field Key
		/// and holds every template field, and it drives naming, filling and recipient creation;
		/// fileFieldValues holds only the supplied values, keyed by field Id.
		/// </summary>
		private async Task<Dictionary<string, List<TemplateFieldValueDto>>> loadAndValidateTemplateDataToCreateDocumentAsync(string model, Template template, CreateDocumentRequest request, Guid? subscriptionId = null)
        {
			// The template's signature type and security context override anything the caller set
			// on the request.
			request.SignatureType = template.SignatureType;
			request.SecurityContextId = template.SecurityContextId;

			var fileFieldValuesDictionary = new Dictionary<string, List<TemplateFieldValueDto>>();
			var tFields = template.TemplateFields;
			var entryFieldValues = new Dictionary<string, string>();
			var fileFieldValues = new List<TemplateFieldValueDto>();
			foreach (var f in tFields)
			{
				var fieldId = f.Id;
				// Missing values become an empty string so every template key is present. With
				// fields A and B and only A supplied, entryFieldValues is {A: value, B: ""}, while
				// fileFieldValues has one item.
				var val = string.Empty;
				if (request.TemplateFieldValues.ContainsKey(fieldId))
				{
					val = request.TemplateFieldValues[fieldId];
					fileFieldValues.Add(new TemplateFieldValueDto() { FieldId = fieldId, Value = val });
				}
				entryFieldValues[f.Key] = val;
			}

			// Validation receives the template fields keyed by Id, matching the Id keys of
			// request.TemplateFieldValues.
			templateValidationService.ValidateFieldValues(model, template.TemplateFields?.ToSafeDictionary(f => f.Id), request.TemplateFieldValues);
			// Predefined recipients are added first, then recipients derived from field values are
			// appended. validateCreateDocumentAsync therefore checks the complete flow.
			templateService.AddTemplatePredefinedRecipientsToFlow(template, request.FlowActions);

			var participants = await templateValidationService.ValidateAndCreateParticipantsFromDefinedByFieldsRecipientsAsync(model, template, entryFieldValues);
			if (participants.Any())
			{
				request.FlowActions.AddRange(participants);
			}
			await validateCreateDocumentAsync(request, subscriptionId);

			var documentName = templateService.GetDocumentName(template, entryFieldValues);
			// The first supplied file's display name is used only when the template has no
			// NameTemplate and the request has files; otherwise the name comes from the field
			// values.
			var fileUpload = createFileUploadModel(string.IsNullOrEmpty(template.NameTemplate) && request.Files != null && request.Files.Any() ? request.Files[0].DisplayName : documentName);

			// The template is read from the Templates folder, and the filled copy is written to
			// Uploads under the upload model's id.
			var templateBytes = await blobStorage.GetAsync(BlobStorageFolders.Templates, template.StorageId);
			var templateStream = new MemoryStream(templateBytes);

			try
			{
				using (var filledTemplateStream = await templateService.FillFieldsFileAsync(templateStream, entryFieldValues))
				{
					await blobStorage.PutAsync(BlobStorageFolders.Uploads, fileUpload.Id, filledTemplateStream);
				}
				// Replacing request.Files makes downstream creation use only the generated file.
				request.Files = new List<FileUploadModel>() { fileUpload };

				fileFieldValuesDictionary.Add(fileUpload.Id, fileFieldValues);

				return fileFieldValuesDictionary;
			}
			finally
			{
				// The source stream is disposed whether filling or upload succeeds or throws.
				templateStream?.Dispose();
			}
		}

		/// <summary>
		/// Processes the output of a template.
		/// </summary>
		public async Task<CreateDocumentsResponse> CreateFromTemplateAsync(Template template, Dictionary<Guid, string> values, Agent currentAgent)
		{
			var request = new CreateDocumentRequest()
			{
				OrganizationId = template.SubscriptionId,
				FlowActions = new List<FlowActionCreateModel>(),
				TemplateFieldValues = values,
				TemplateId = template.Id,
				ConvertToPdfA = template.ConvertToPdfA,
				PdfAProfile= template.PdfAProfile,
			};

			// The subscription id goes to validateCreateDocumentAsync, and the Values member name
			// is passed as the model name for validation.
			var fileFieldValuesDictionary = await loadAndValidateTemplateDataToCreateDocumentAsync(nameof(CreateDocumentRequest.Values), template, request, template.SubscriptionId);

			var sub = template.Subscription;
			// A folder is looked up only when the template has one; otherwise null is passed on.
			var folder = template.FolderId == null ? null : await folderRepository.SelectByIdAsync(template.FolderId.Value);


			// templateData, the template and the per-file field values let CreateInternalAsync
			// link the supplied values to the generated file.
			var response = await CreateInternalAsync(request, request.Files, request.XmlNamespaces, sub, folder, currentAgent, null, request.AreFilesScanned, request.Attachments, null, null, templateData: true, request.ParticipantsDataFile, template, fileFieldValuesDictionary);

			// The counter is updated only after creation returns, so a failed creation leaves it
			// unchanged.
			await templateService.UpdateTotalCreatedAsync(request.TemplateId.Value);

			return response;
		}

		/// <summary>
		/// Batch importation of documents from flow external to Signer application. 
		/// </summary>
		[Transaction]
		public async Task<ImportDocumentBatchResponse> ImportDocumentsAsync(ImportDocumentBatchRequest request, ClaimsPrincipal claims)
		{
			// Each item is created on its own, and a failure adds an entry to errors while the
			// loop continues. The response therefore splits the batch into imported documents and
			// failures.
			var results = new List<DocumentImportResultModel>();
			var errors = new List<DocumentImportFailureResultModel>();
			var application = business.ApplicationAgent();
			var subscriptionId = business.ApplicationSubscriptionId();

			// Configuration decides whether root-level permission is required or only permission
			// on the application's subscription.
			if (appGeneralConfig.EnforceRootPermissionToImportDocuments)
			{
				await authService.RequirePermissionAsync(claims, SubscriptionSpecifier.Root, Permissions.ModifyDocument);
			}
			else
			{
				await authService.RequirePermissionAsync(claims, new SubscriptionSpecifier(subscriptionId), Permissions.ModifyDocument);
			}

			// The subscription is resolved once, and its id is later assigned to every item,
			// overriding each item's own OrganizationId.
			Melsano.Signer.Site.Entities.Subscription subscription = await subscriptionService.GetOrInferOrganizationAsync(subscriptionId);

			var flowActionContacts = new List<FlowActionCreateModel>();
			var observerContacts = new List<ObserverCreateModel>();

			foreach (var details in request.DocumentsImportList)
			{
				// The first file's name labels both success and failure results and is null when
				// the item has no files.
				var name = details.Files.FirstOrDefault()?.Name;
				try
				{
					// Clearing model errors stops errors left by a previous item from failing this
					// one at EnsureValidModel.
					business.ClearModelErrors();
					// Cast produces a concrete list, and that same instance is validated and
					// stored back on the item.
					var flowActions = details.FlowActions.Cast<FlowActionCreateModel>().ToList();
					details.FlowActions = flowActions;
					// An XML signature is assumed only for XML content types when CAdES is not
					// forced.
					var isXSignature = (Classes.Constants.MimeTypes.Xml.Contains(details.SignedDocument.ContentType) && !details.ForceCadesSignature);

					await flowActionService.ValidateFlowActionsAsync(flowActions, details.Observers, isXSignature, details.Type);
					business.EnsureValidModel();

					details.OrganizationId = subscription.Id;
					var folder = await folderService.GetOrCreateFolderToAddDocAsync(subscription, details.FolderId, claims, details.NewFolderName);

					Melsano.Signer.Site.Entities.Agent systemOperator = null;

					// If a creator is given, that participant, found or created, becomes the
					// acting agent; otherwise the application agent is used.
					if (details.CreatedBy != null)
					{
						var createdByUser = await userService.FindOrCreateParticipantAsync(details.CreatedBy);
						systemOperator = createdByUser;
					}

					var response = await CreateInternalAsync(details, details.Files, details.XmlNamespaces, subscription, folder, systemOperator ?? application, null, false, details.Attachments, null, null, true);
					var result = response;

					// Contacts are collected only after creation succeeds, so failed items
					// contribute none.
					foreach (var flowActionData in details.FlowActions)
                    {
						flowActionContacts.Add(flowActionData);
					}
					observerContacts.AddRange(details.Observers);

					results.AddRange(result.Results.ConvertAll(r => new DocumentImportResultModel(details.SourceDocumentId, name, r)));
				}
				catch (Exception ex)
				{
					logger.LogError(ex, "Error importing document with source id " + details.SourceDocumentId);
					// The default error text is the full exception string, and validation failures
					// are replaced by their serialized error list.
					var error = ex.ToString();
					if (ex is ModelValidationException validationException)
                    {
						error = $"Request validation failed: {JsonConvert.SerializeObject(validationException.Errors)}";
						logger.LogError(error);
					}

					errors.Add(new DocumentImportFailureResultModel { SourceDocumentId = details.SourceDocumentId, Error = error, Name = name });

					//limpar lixo de memoria do ef gerado pelo foreach
					dbContext.DetachAllEntities();
				}
			}
            
            // Add flow participants as contacts
            addFlowParticipantsAsContacts(flowActionContacts, observerContacts);

			return new ImportDocumentBatchResponse()
			{
				Documents = results,
				DocumentsNotImported = errors
			};			
		}

		/// <summary>
		/// Performs the necessary operations to add participants as contacts.
		/// </summary>
		private void addFlowParticipantsAsContacts(List<FlowActionCreateModel> flowActions, List<ObserverCreateModel> observers) 
		{
			// Get the current agent.
			var currentAgent = business.CurrentAgent;

			// Filter flow participants with a user already associated.
			var participantsIds = flowActions
				.Where(f => f.User != null && f.User.Id.HasValue)
				.Select(f => f.User.Id.Value)
				.ToList();

			// Filter flow participants by rule users association with user already registered.
			participantsIds.AddRange(
				flowActions.Where(f => f.RuleUsers != null)
				.SelectMany(f => f.RuleUsers)
				.Where(sru => sru.Id.HasValue)
				.Select(sru => sru.Id.Value));

			//Filter observers with a user already associated.
			participantsIds.AddRange(
				observers
				.Where(o => o.User != null && o.User.Id.HasValue)
				.Select(o => o.User.Id.Value)
				);

			// Remove duplicates.
			participantsIds = participantsIds.Distinct().ToList();

			// Asynchronously generate contacts for users and this agent.
			jobScheduler.Enqueue<ICreateContactJob>(j => j.RunAsync(currentAgent.Id, participantsIds, Hangfire.JobCancellationToken.Null));

		}
		
		/// <summary>
		/// flowActionService marks the step pending and returns its notifications. Observers get
		/// DocumentNew notifications only when includeObservers is set and notifications are
		/// enabled. Everything is then merged into the shared dictionary.
		/// </summary>
		private void setStepPendingAndCreateNotifications(Document doc, int step, Dictionary<NotificationUserDto, ParticipantNotificationCollectionDto> notificationDict, bool disableNotifications, bool includeObservers = false)
		{
			var notList = flowActionService.SetStepPending(doc, step, disableNotifications);

			if (includeObservers && !disableNotifications)
            {
				doc.Observers.ForEach(o =>
				{
					var userObs = new NotificationUserDto(o);
					notList.Add(new ParticipantNotificationConfigDto()
					{
						User = userObs,
						Type = ParticipantNotificationType.DocumentNew,
						ObserverId = o.Id
					});
				});
			}

			updateNotificationDictionary(doc, notList, notificationDict);
		}

		/// <summary>
		/// Notifications are grouped per user, with the NotificationUserDto key's equality deciding
		/// grouping. Each new group is created with the configured maximum batch size.
		/// </summary>
		private void updateNotificationDictionary(Document doc, List<ParticipantNotificationConfigDto> notifications, Dictionary<NotificationUserDto, ParticipantNotificationCollectionDto> notificationDict)
		{
			foreach (var n in notifications)
			{
				NotificationUserDto user = n.User;

				if (!notificationDict.ContainsKey(user))
				{
					notificationDict.Add(user, new ParticipantNotificationCollectionDto(appGeneralConfig.MaximumItemsInBatchNotifications));
				}

				notificationDict[user].Add(new ParticipantNotificationDto
				{
					Doc = doc,
					FlowActionId = n.FlowActionId,
					RuleUserId = n.RuleUserId,
					ObserverId = n.ObserverId,
					Type = n.Type,
					RecipientType = n.RecipientType
				});
			}
		}

		/// <summary>
		/// Entries are keyed by file.Key, so a repeated key keeps the participant from the last
		/// file.
		/// </summary>
		private async Task<Dictionary<string, ParticipantUserModel>> buildSignerParticipantsDictionaryAsync(List<FileUploadModel> files)
		{
			var dictionary = new Dictionary<string, ParticipantUserModel>();
			foreach (var file in files)
			{
				dictionary[file.Key] = await getParticipantFromScannedFileAsync(file);
			}
			return dictionary;
		}

		/// <summary>
		/// Only signers whose validation results are valid count, and the first of them becomes the
		/// participant. A missing identifier type falls back to the configured default.
		/// </summary>
		private async Task<ParticipantUserModel> getParticipantFromScannedFileAsync(FileUploadModel file)
		{
			var signers = await signatureService.GetSignersAsync(BlobStorageFolders.Uploads, file.Id, file.ContentType);

			signers = signers.Where(s => s.ValidationResults.IsValid).ToList();

			if (signers == null || signers.Count < 1)
			{
				throw exception.Api(ErrorCodes.DocumentSignersNotFound, new { file = file.Key });
			}

			var participant = new ParticipantUserModel
			{
				Name = signers[0].SubjectName,
				Identifier = signers[0].Identifier,
				IdentifierType = signers[0].IdentifierType ?? identifierScopeConfig.GetDefaultIdentifierType(),
			};

			// The email of an existing grant user with this identifier is preferred over the
			// certificate's email, and an empty result raises an error.
			participant.Email = await userService.TryGetGrantUserEmailByIdentifierAsync(participant.IdentifierType.Value, participant.Identifier) ?? signers[0].EmailAddress;

			if (String.IsNullOrEmpty(participant.Email))
			{
				throw exception.Api(ErrorCodes.DocumentSignerEmailMismatch, new { signerIdentifier = participant.Identifier, file = file.Key });
			}

			return participant;
		}

		/// <summary>
		/// Group and percentage actions rectify each rule user; other actions rectify the action's
		/// user. usersDict must contain every referenced id, because the indexer throws for a
		/// missing key. Null results are skipped, and null lists count as empty.
		/// </summary>
		private async Task<List<RectifiedParticipantModel>> rectifyParticipantsByUserAsync(List<FlowActionCreateModel> flowAction, List<ObserverCreateModel> observers, Dictionary<Guid, Melsano.Signer.Site.Entities.User> usersDict)
		{
			List<RectifiedParticipantModel> rectifiedParticipants = new List<RectifiedParticipantModel>();

			foreach (var fa in flowAction ?? Enumerable.Empty<FlowActionCreateModel>())
			{
				if (fa.Type == FlowActionType.SignersGroup || fa.Type == FlowActionType.SignersPercentage)
				{
					foreach (var ru in fa.RuleUsers)
					{
						RectifiedParticipantModel p = await userService.RectifyParticipantAsync(usersDict[ru.Id.Value], ru, true);
						if (p != null)
						{
							rectifiedParticipants.Add(p);
						}
					}
				}
				else
				{
					RectifiedParticipantModel p = await userService.RectifyParticipantAsync(usersDict[fa.User.Id.Value], fa.User, true);
					if (p != null)
					{
						rectifiedParticipants.Add(p);
					}
				}
			}

            foreach (var observer in observers ?? Enumerable.Empty<ObserverCreateModel>())
            {
				RectifiedParticipantModel p = await userService.RectifyParticipantAsync(usersDict[observer.User.Id.Value], observer.User, true);
				if (p != null)
				{
					rectifiedParticipants.Add(p);
				}
			}

			return rectifiedParticipants;
		}

		/// <summary>
		/// Copies the upload blob into the CMS folder under a new random id, leaving the upload in
		/// place. It then sets Signed status, the current time and the CMS id on the entity.
		/// </summary>
		private async Task setSignedDocumentAndConcludedStatusAsync(Document doc, string uploadId)
		{
			var cmsBlobId = Guid.NewGuid().ToString();

			await blobStorage.CopyAsync(BlobStorageFolders.Uploads, uploadId, BlobStorageFolders.CMS, cmsBlobId);

			doc.Status = DocumentStatus.Signed;
			doc.SignedDocument.Date = DateTimeOffset.Now;
			doc.SignedDocument.CMSStorageId = cmsBlobId;
		}
	}
}
