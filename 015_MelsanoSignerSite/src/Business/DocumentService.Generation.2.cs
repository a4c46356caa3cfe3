/*
 * Validates CSV data files for bulk document generation and starts a background generation run.
 * ValidateGenerationFileAsync reads a CSV upload and checks each row's flow data and template
 * field values, returning per-row error lists instead of throwing. CreateDocumentGenerationAsync
 * checks permissions, organization, folder, tags and template recipients, and merges request-level
 * flow data into each CSV row through getFlowDataFromCsvAsync. It then saves a pending
 * DocumentGeneration and enqueues the job that creates the documents. All checks add to the shared
 * business.ValidationErrors, so callers must read or clear it in the right order.
 */
using System.ComponentModel.DataAnnotations;
using System.Security.Claims;
using Hangfire;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Attributes;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Observers;
using Melsano.Signer.Api.Templates;
using Melsano.Signer.Site.Business.Util;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Authorization;
using UploadModel = Melsano.Signer.Api.UploadModel;

namespace Melsano.Signer.Site.Business;

public partial class DocumentService
{
	/// <summary>
	/// Checks one CSV row and records errors under keys prefixed with that row's zero-based
	/// position. The email and filename checks add errors rather than throwing.
	/// </summary>
	private async Task validateGenerationCsvFlowDataItemAsync(int index, List<FlowActionCreateModel> flowActions, List<ObserverCreateModel> observers, List<string> notifiedEmails, string filename,
		bool requireFilename, SignatureTypes signatureType = default, Guid? securityContextId = null, Guid? subscriptionId = null)
	{
		// For example, index 2 gives "files[2]", so an email problem is stored under
		// "files[2].NotifiedEmails".
		var modelName = $"files[{index}]";
		await flowActionService.ValidateFlowActionsAsync(flowActions, observers, false, modelName: modelName, signatureType: signatureType,
			securityContextId: securityContextId, subscriptionId: subscriptionId);

		//Validate notifiedEmails
		var result = new EmailAddressListAttribute().GetValidationResult(notifiedEmails, new ValidationContext(this));
		// Any failed result records one generic message for the row, not the attribute's own error
		// text.
		if (result != ValidationResult.Success)
			business.AddModelError(modelName + ".NotifiedEmails", "The emails are not valid");
		// The filename is only checked when the caller asks for it; getFlowDataFromCsvAsync
		// defaults requireFilename to false.
		if (requireFilename)
			//Validate filename
			if (string.IsNullOrEmpty(filename))
				business.AddModelError(modelName + ".Filename", "The filename is required");
	}

	/// <summary>
	/// Returns a report instead of failing: any ApiException raised inside becomes GeneralError.
	/// Other exception types still propagate.
	/// </summary>
	public async Task<DocumentGenerationValidationModel> ValidateGenerationFileAsync(UploadModel upload, bool requireFilename, Guid? templateId = null)
	{
		try
		{
			// The content type must match "text/csv" exactly; the resulting ApiException is turned
			// into GeneralError by the catch below.
			if (upload.ContentType != "text/csv")
				throw exception.Api(ErrorCodes.InvalidSignatureFile);

			// Without a template id both collections are empty, so the template field and
			// recipient checks in the loop are skipped.
			var template = templateId.HasValue ? await templateRepository.SelectByIdAsync(templateId.Value) : null;
			var definedByFieldsRecipients = template?.TemplateRecipientsDefinedByKeys ?? new List<TemplateRecipientModel>();
			var fieldsDictionary = template?.FieldsDictionary ?? new Dictionary<string, TemplateField>();

			var data = await pdfFormService.ReadCsvDataAsync(upload, true);
			// csvFlowData is read by the same row position as data.Entries.
			var csvFlowData = CsvUtilities.GetFlowDataFromCsv(data.Entries, logger);
			var model = new DocumentGenerationValidationModel
			{
				Headers = data.Headers,
				Result = []
			};

			for (var i = 0; i < data.Entries.Count; i++)
			{
				var entryInformation = new EntryInformationValidation()
				{
					EntryNumber = i + 1,
					IsValid = true,
					Information = CsvUtilities.GetInformationFromHeaders(data.Headers, data.Entries[i])
				};

				var tempFlowActions = csvFlowData[i].FlowActions;
				if (tempFlowActions.Count > 0)
					model.HasFlowData = true;

				// No signature type, security context or subscription is passed here, so the
				// defaults apply.
				await validateGenerationCsvFlowDataItemAsync(i, tempFlowActions, csvFlowData[i].Observers, csvFlowData[i].NotifiedEmails, csvFlowData[i].Filename, requireFilename);

				if (fieldsDictionary.Any())
					templateValidationService.ValidateFieldValues($"files[{i}]", fieldsDictionary!, data.Entries[i],
						assignValuesToRecipients: true, validateMissingFields: true);

				if (definedByFieldsRecipients.Any())
					await templateValidationService.ValidateAndCreateParticipantsFromDefinedByFieldsRecipientsAsync($"files[{i}]", template, data.Entries[i],
						definedByFieldsRecipients);

				// Because the shared error store is cleared after every row, these keys belong
				// only to the current row. Errors already present before the loop would be counted
				// against the first row.
				if (business.ValidationErrors.Keys.Count > 0)
				{
					entryInformation.IsValid = false;
					entryInformation.Errors = new List<string>();
					foreach (var key in business.ValidationErrors.Keys)
					{
						var values = business.ValidationErrors[key];
						values.ForEach(v => { entryInformation.Errors.Add(key.IncrementIndexes() + ": " + v); });
					}

					// Counts messages rather than keys; for example, two keys with one and two
					// messages add 3.
					model.TotalErrors += entryInformation.Errors.Count;
				}

				business.ValidationErrors.Clear();
				model.Result.Add(entryInformation);
			}

			model.IsValid = model.TotalErrors == 0;
			return model;
		}
		catch (ApiException e)
		{
			return new DocumentGenerationValidationModel
			{
				IsValid = false,
				GeneralError = new Melsano.Signer.Api.ErrorModel()
				{
					Code = e.ErrorCode,
					CodeStr = e.ErrorCode.ToString(),
					Details = e.Details,
					Message = e.ErrorMessage
				}
			};
		}
	}

	/// <summary>
	/// Returns (false, null) when no CSV row carries flow data. Otherwise every merged row is
	/// validated, and the method throws CsvMissingFlowActions if a merged row has no flow action.
	/// </summary>
	private async Task<(bool hasFlowData, List<CsvFlowDataDto>? csvFlowData)> getFlowDataFromCsvAsync(UploadModel dataFile, CreateDocumentDetails request, bool removeMarksUploadId = true,
		bool requireFilename = false)
	{
		// Fills null lists on the request itself so the concatenations below never see null.
		request.Observers ??= new List<ObserverCreateModel>();
		request.NotifiedEmails ??= new List<string>();
		request.FlowActions ??= new List<FlowActionCreateModel>();

		if (removeMarksUploadId)
			//Remove marks UploadId for process csv if not defined
			request.FlowActions.ForEach(fa => fa.PrePositionedMarks?.ForEach(m => m.UploadId = null));

		var tempData = await pdfFormService.ReadCsvAsync(dataFile, true);

		var csvFlowData = CsvUtilities.GetFlowDataFromCsv(tempData, logger);
		if (csvFlowData.Any(d => d.HasData))
		{
			for (var i = 0; i < csvFlowData.Count; i++)
			{
				// Request-level items come first, then the row's own; for example, 1 request
				// action plus 2 row actions gives 3. The merged lists are only validated; the
				// returned csvFlowData keeps the row-only lists.
				var flowActions = request.FlowActions.Concat(csvFlowData[i].FlowActions).ToList();
				var observers = request.Observers.Concat(csvFlowData[i].Observers).ToList();
				var notifiedEmails = request.NotifiedEmails.Concat(csvFlowData[i].NotifiedEmails).ToList();
				if (flowActions.Count < 1)
					throw exception.Api(ErrorCodes.CsvMissingFlowActions);

				await validateGenerationCsvFlowDataItemAsync(i, flowActions, observers, notifiedEmails, csvFlowData[i].Filename, requireFilename, request.SignatureType,
					request.SecurityContextId, request.OrganizationId);
			}

			return (true, csvFlowData);
		}
		else return (false, null);
	}

	/// <summary>
	/// All checks run and errors are enforced before anything is saved or enqueued.
	/// </summary>
	public async Task<DocumentGeneration> CreateDocumentGenerationAsync(GenerateDocumentsRequest request, ClaimsPrincipal claims)
	{
		await requireRootPermissionIfUserAsync(claims, Permissions.SendNewDocument);
		//Validate if the document is from an application
		if (business.CurrentAgent is Application application && application.SubscriptionId is not null)
			request.OrganizationId = application.SubscriptionId;

		request.OrganizationId ??= (await subscriptionService.GetOrInferOrganizationAsync(request.OrganizationId)).Id;
		validateExpirationDate(request);

		var (sub, folder) = await folderService.GetOrCreateFolderToAddDocAsync(request.OrganizationId, request.FolderId, claims, request.NewFolderName);
		await validateTagRequirementAsync(sub, request.Tags, request.Overrides);
		validateFolderRequirement(sub, folder, request.Overrides);

		var hasDefinedByFieldsParticipants = false;
		if (request.TemplateId is not null)
		{
			var template = await templateRepository.SelectByIdAsync(request.TemplateId.Value);
			await authService.RequirePermissionAsync(claims, template, Permissions.ManageTemplate);

			var definedByFieldsRecipients = template?.TemplateRecipientsDefinedByKeys;
			hasDefinedByFieldsParticipants = definedByFieldsRecipients?.Any() == true;

			// Predefined recipients are added to request.FlowActions before the CSV merge, so they
			// count toward the flow-action checks below.
			templateService.AddTemplatePredefinedRecipientsToFlow(template!, request.FlowActions);

			if (hasDefinedByFieldsParticipants)
			{
				// The CSV is read here only to create the field-defined participants, with errors
				// keyed per row as "files[i]".
				var readData = await pdfFormService.ReadCsvDataAsync(request.DataFile);
				var csvEntries = readData.Entries;
				for (var i = 0; i < csvEntries.Count; i++)
					await templateValidationService.ValidateAndCreateParticipantsFromDefinedByFieldsRecipientsAsync($"files[{i}]", template!, csvEntries[i],
						definedByFieldsRecipients);
			}

			templateValidationService.LoadAndValidateFlowPostdefinedRecipients(request.FlowActions, template);
		}

		var data = await getFlowDataFromCsvAsync(request.DataFile, request);
		if (!data.hasFlowData)
		{
			// Without CSV flow data, the request needs its own flow actions unless the template
			// defines recipients by fields.
			if (request.FlowActions.Count < 1)
			{
				if (!hasDefinedByFieldsParticipants)
					throw exception.Api(ErrorCodes.MissingPropertyFlowActions);
			}
			else
			{
				await flowActionService.ValidateFlowActionsAsync(request.FlowActions, request.Observers, false, request.Type, null, null, false, null, false, false,
					request.SignatureType, request.SecurityContextId, request.OrganizationId, false);
			}
		}

		if (request.Attachments != null)
			fileValidatorService.ValidateAttachmentFiles(nameof(request.Attachments), request.Attachments);

		// Errors collected by every check above are enforced at this point, before any record is
		// created.
		business.EnsureValidModel();

		// Starts as Pending with all counts at zero. The document total is not derived from the
		// CSV here.
		var generation = new DocumentGeneration
		{
			Id = Guid.NewGuid(),
			AgentId = business.CurrentAgent!.Id,
			CompletedCount = 0,
			InitializedCount = 0,
			TotalDocumentsCount = 0,
			Status = DocumentBatchStatus.Pending,
			SubscriptionId = sub.Id,
			FolderId = folder?.Id,
			DateStartedUtc = DateTime.UtcNow
		};

		await dbContext.DocumentGenerations.AddAsync(generation);
		// Saved before enqueuing, so the record exists when the job receives generation.Id.
		await dbContext.SaveChangesAsync();

		// Hangfire serializes the whole request, including the data file, as a job argument.
		jobScheduler.Enqueue<IGenerateDocumentsJob>(j => j.RunAsync(request, generation.Id, JobCancellationToken.Null));

		// Folder accesses are updated only when a folder was created from a new name rather than
		// chosen by id.
		if (request.NewFolderName is not null && request.FolderId is null)
			jobScheduler.Enqueue<IUpdateUsersAccessJob>(j => j.RunUpdateFolderAccesses(folder!.Id, JobCancellationToken.Null));

		return generation;
	}
}
