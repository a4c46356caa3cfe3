/*
 * Manages document templates: creating them from an uploaded Word file or as a form, updating and
 * soft-deleting them, turning template files into PDF previews, and serving shareable forms that
 * create documents on submit. CreateAsync and UpdateAsync run every validation first, then call
 * EnsureValidModel, and only then change entities, blobs and recipient JSON. The whole write goes
 * through the shared AppDbContext and one SaveChangesAsync, so events queued on BusinessService
 * and any Application added by createApplicationAsync are saved with the template. Recipient lists
 * live outside the database in JSON keyed by TemplateRecipientsJsonStorageId, and every PDF
 * conversion goes through a Graph upload, download and delete round trip.
 */
namespace Melsano.Signer.Site.Business;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Api;
using Api.Documents;
using Api.FlowActions;
using Api.Templates;
using Api.Users;
using Classes;
using Classes.Json;
using Commons.BlobStorage;
using Configuration;
using Entities;
using Repositories;
using Services;
using Services.Graph;
using Services.IdentifierHandlers;
using Spa.Engine;
using Spa.Engine.Services;
using Jobs;

public class TemplateService
{
    private readonly TemplateRepository templateRepository;
    private readonly UserRepository userRepository;
    private readonly ModelConverter mc;
    private readonly AppDbContext dbContext;
    private readonly ITimeService timeService;
    private readonly ExceptionBuilder exception;
    private readonly BusinessService business;
    private readonly BlobStorage blobStorage;
    private readonly DocxService docxService;
    private readonly JsonService jsonService;
    private readonly TemplateValidationService templateValidationService;
    private readonly GraphService graphService;
    private readonly ILogger<TemplateService> logger;
    private readonly IAccessTicketProvider accessTicketProvider;
    private readonly DocumentRepository documentRepository;
    private readonly RoleAuthorizationService roleAuthorizationService;
    private readonly SubscriptionRepository subscriptionRepository;
    private readonly FileValidatorService fileValidatorService;
    private readonly IJobScheduler jobScheduler;
    private readonly IFlowActionTicketProvider flowActionTicketProvider;
    private readonly IdentifierHandlerProvider identifierHandlerProvider;
    /// <summary>
    /// Holds the options value read once in the constructor, not the IOptions wrapper, so later
    /// configuration reloads are not seen by this instance.
    /// </summary>
    private readonly IdentifierScopeConfig identifierScopeConfig;
    private readonly SubscriptionService subscriptionService;

    public TemplateService(
        TemplateRepository templateRepository,
        ModelConverter mc,
        AppDbContext appDbContext,
        ITimeService timeService,
        ExceptionBuilder exception,
        BusinessService business,
        BlobStorage blobStorage,
        DocxService docxService,
        JsonService jsonService,
        GraphService graphService,
        TemplateValidationService templateValidationService,
        IAccessTicketProvider accessTicketProvider,
        ILogger<TemplateService> logger,
        DocumentRepository documentRepository,
        RoleAuthorizationService roleAuthorizationService,
        SubscriptionRepository subscriptionRepository,
        FileValidatorService fileValidatorService,
        IJobScheduler jobScheduler,
        IFlowActionTicketProvider flowActionTicketProvider,
        UserRepository userRepository,
        IdentifierService identifierService,
        IdentifierHandlerProvider identifierHandlerProvider,
        IOptions<IdentifierScopeConfig> identifierScopeConfig,
        SubscriptionService subscriptionService
    )
    {
        this.templateRepository = templateRepository;
        this.mc = mc;
        this.dbContext = appDbContext;
        this.timeService = timeService;
        this.exception = exception;
        this.business = business;
        this.blobStorage = blobStorage;
        this.docxService = docxService;
        this.jsonService = jsonService;
        this.graphService = graphService;
        this.templateValidationService = templateValidationService;
        this.accessTicketProvider = accessTicketProvider;
        this.logger = logger;
        this.documentRepository = documentRepository;
        this.roleAuthorizationService = roleAuthorizationService;
        this.subscriptionRepository = subscriptionRepository;
        this.fileValidatorService = fileValidatorService;
        this.jobScheduler = jobScheduler;
        this.flowActionTicketProvider = flowActionTicketProvider;
        this.userRepository = userRepository;
        this.identifierHandlerProvider = identifierHandlerProvider;
        this.identifierScopeConfig = identifierScopeConfig.Value;
        this.subscriptionService = subscriptionService;
    }
    /// <summary>
    /// Form templates take their field list from the request as given. Other types read the field
    /// keys out of the uploaded docx and pass them to ValidateFields with the request fields, which
    /// returns the dictionary used for recipient validation.
    /// </summary>
    public async Task<Template> CreateAsync(TemplateCreateRequest request, Guid subscriptionId)
    {
        Dictionary<string, TemplateFieldData> fieldDictionary;
        if (request.FileType is TemplateFileTypes.Form)
        {
            // ToDictionary throws ArgumentException if two request fields share a Key; a null
            // field list becomes an empty dictionary.
            fieldDictionary = request.Fields?.ToDictionary(f => f.Key) ?? new Dictionary<string, TemplateFieldData>();
        }
        else
        {
            // GetFieldsFromFileAsync rejects anything that is not a docx content type, so a
            // non-form template must be uploaded as Word.
            var requestFields = await this.GetFieldsFromFileAsync(request.File);
            fieldDictionary = this.templateValidationService.ValidateFields(request.Fields, requestFields);
        }

        var subscription = await this.subscriptionRepository.SelectByIdAsync(subscriptionId);
        var folder = await this.templateValidationService.ValidateAndLoadTemplateFolderAsync(request, subscriptionId);

        // A missing folder is allowed unless the subscription requires one when documents are
        // created.
        if (folder == null && this.subscriptionService.CheckRequireFolderOnDocumentCreation(subscription))
        {
            throw this.exception.Api(ErrorCodes.FolderNotInformed);
        }

        await this.templateValidationService.ValidateRecipientsAsync(request, fieldDictionary);
        // File problems and a non-PDF preview are added as model errors rather than thrown, so
        // EnsureValidModel can act on all of them before anything is created.
        this.fileValidatorService.ValidateDocumentFiles("File", new List<UploadModel> { request.File });
        if (request.PreviewFile != null)
        {
            this.fileValidatorService.ValidateDocumentFiles("PreviewFile", new List<UploadModel> { request.PreviewFile });
            if (request.PreviewFile.ContentType != "application/pdf")
            {
                this.business.AddModelError("PreviewFile", "Only PDF preview files are supported");
            }
        }
        this.business.EnsureValidModel();

        var currentAgent = this.business.CurrentAgent;
        // The entity is built here but only joins the context at AddAsync below.
        var template = this.templateRepository.Create(request, subscription, folder, currentAgent);
        // May add an Application to the context; it is saved by the same SaveChangesAsync as the
        // template.
        await this.createApplicationAsync(template);

        await this.jsonService.UpdateTemplateRecipientsJsonAsync(template.TemplateRecipientsJsonStorageId, TemplateRecipientsJson.Create(request.Recipients));

        this.business.AddEvent(EventTypes.TemplateRecipientCreated, template);
        // The upload is copied, not moved, into the Templates folder under the template's
        // StorageId.
        await this.blobStorage.CopyAsync(BlobStorageFolders.Uploads, request.File.Id, BlobStorageFolders.Templates, template.StorageId.ToString());
        // Form templates have no file preview. Other types use the supplied PDF, or one generated
        // from the blob just copied into Templates.
        if (template.FileType != TemplateFileTypes.Form)
        {
            if (request.PreviewFile == null)
            {
                template.StoragePreviewId = await this.GenerateTemplatePreviewAsync(BlobStorageFolders.Templates, template.StorageId.ToString());
            }
            else
            {
                template.StoragePreviewId = Guid.NewGuid();
                await this.blobStorage.CopyAsync(BlobStorageFolders.Uploads, request.PreviewFile.Id, BlobStorageFolders.Templates, template.StoragePreviewId.ToString());
            }
        }
        // Blob copies and the recipient JSON are already written at this point, so the template
        // row is committed last.
        await this.dbContext.AddAsync(template);
        await this.dbContext.SaveChangesAsync();
        return template;
    }

    /// <summary>
    /// Runs only for share-link templates. When the repository finds no application for the
    /// template, it builds one scoped to the template's subscription, with no root roles and
    /// SignerUser in that subscription. It reads template.Subscription.Name, so that navigation
    /// must be set. The new entity is only added to the context, and the caller's SaveChangesAsync
    /// persists it.
    /// </summary>
    private async Task createApplicationAsync(Template template)
    {
        if (template.ShareLinkEnabled)
        {
            var subscriptionId = template.SubscriptionId;
            var app = await this.templateRepository.GetApplicationAsync(template);
            if (app == null)
            {

                var subscriptionSpecifier = new SubscriptionSpecifier(subscriptionId);
                var newApp = new Application
                {
                    Id = Guid.NewGuid(),
                    Name = template.Subscription.Name,
                    SubscriptionSpecifier = subscriptionSpecifier,
                    RootRoles = new List<RootRoles>(),
                    AppSubscriptions = new List<SubscriptionAccess>
                    {
                        new()
                        {
                            SubscriptionSpecifier = subscriptionSpecifier,
                            Roles = new List<Roles> { Roles.SignerUser }
                        }
                    }
                };

                this.business.AddEntityEvent(EventTypes.ApplicationCreated, EntityTypes.Application, newApp.Id, subscriptionSpecifier, $"Created for template: {template.Id}");
                this.dbContext.Applications.Add(newApp);
            }
        }
    }

    public async Task UpdateAsync(Guid id, TemplateUpdateRequest request)
    {
        var template = await this.templateRepository.SelectByIdAsync(id, false, true);
        var folder = await this.templateValidationService.ValidateAndLoadTemplateFolderAsync(request, template.SubscriptionId);
        // Fields are checked against the keys stored on the template, not against the file,
        // because an update carries no new file.
        var fieldDictionary = this.templateValidationService.ValidateFields(request.Fields, template.TemplateDefinedKeys);

        await this.templateValidationService.ValidateRecipientsAsync(request, fieldDictionary);
        this.business.EnsureValidModel();
        this.templateRepository.Update(template, request, folder);
        await this.createApplicationAsync(template);

        this.business.AddEvent(EventTypes.TemplateRecipientUpdated, template);

        // A null Fields list becomes an empty list, which on the next step removes every existing
        // field.
        var updatedFields = request.Fields?.ConvertAll(f => this.templateRepository.CreateField(f, template))
                                 ?? new List<TemplateField>();

        // Existing fields with no matching Id among the new ones are deleted. For example,
        // existing A, B, C and new A, D remove B and C.
        var deletedFields = template.TemplateFields.FindAll(f => updatedFields.All(uf => uf.Id != f.Id));
        template.TemplateFields = updatedFields;

        this.dbContext.RemoveRange(deletedFields);

        // Recipient JSON is written to a fresh storage id instead of overwriting, so the old blob
        // still holds the previous list until the database save succeeds.
        var oldRecipientStorageId = template.TemplateRecipientsJsonStorageId;
        template.TemplateRecipientsJsonStorageId = Guid.NewGuid().ToString();
        await this.jsonService.UpdateTemplateRecipientsJsonAsync(template.TemplateRecipientsJsonStorageId, TemplateRecipientsJson.Create(request.Recipients));

        await this.dbContext.SaveChangesAsync();

        // The old recipient blob is deleted by a background job only after the save; templates
        // that never had one skip this.
        if (!string.IsNullOrEmpty(oldRecipientStorageId))
        {
            this.jobScheduler.Enqueue<IDeleteBlobJob>(j => j.RunAsync(BlobStorageFolders.TemplateRecipients, oldRecipientStorageId, Hangfire.JobCancellationToken.Null));
        }
    }

    /// <summary>
    /// Soft delete: the row stays, flagged and timestamped, and the event is queued before the save
    /// that persists both.
    /// </summary>
    public async Task DeleteAsync(Template template)
    {
        template.IsDeleted = true;
        template.UpdateDate = this.timeService.GetDateNow();
        this.business.AddEvent(EventTypes.TemplateRecipientDeleted, template);
        await this.dbContext.SaveChangesAsync();
    }

    /// <summary>
    /// Reads the blob into a memory stream, converts it to PDF through Graph and stores the result
    /// in the same folder under a new Guid, which is returned. A missing source blob becomes
    /// TemplateNotFound; conversion and storage errors pass through unchanged.
    /// </summary>
    public async Task<Guid> GenerateTemplatePreviewAsync(BlobStorageFolders folder, string blobName)
    {
        try
        {
            var StoragePreviewId = Guid.NewGuid();
            using var stream = await this.blobStorage.OpenReadAsync(folder, blobName);
            using var templateStream = stream.ToMemoryStream();
            using var processedStream = await this.ConvertToPDFAsync(templateStream);
            await this.blobStorage.PutAsync(folder, StoragePreviewId, processedStream);
            return StoragePreviewId;
        }
        catch (BlobNotFoundException)
        {
            throw this.exception.Api(ErrorCodes.TemplateNotFound);
        }
    }

    /// <summary>
    /// Returns the set of field keys DocxService finds in the uploaded file.
    /// </summary>
    public async Task<HashSet<string>> GetFieldsFromFileAsync(UploadModel upload)
    {
        var fileType = upload.ContentType;
        try
        {
            if (fileType != "application/vnd.openxmlformats-officedocument.wordprocessingml.document")
            {
                // This exception is thrown inside the try, but only BlobNotFoundException is
                // caught, so InvalidFileType reaches the caller unchanged.
                throw this.exception.Api(ErrorCodes.InvalidFileType);
            }
            var docxStream = await this.blobStorage.GetStreamAsync(BlobStorageFolders.Uploads, upload.Id);
            return this.docxService.ReadFieldKeys(docxStream);
        }
        catch (BlobNotFoundException)
        {
            throw this.exception.Api(ErrorCodes.TemplateNotFound);
        }
    }

    /// <summary>
    /// Extracts fields and can also build a preview. The preview is stored in Uploads, the folder
    /// CreateAsync copies a PreviewFile from.
    /// </summary>
    public async Task<TemplateFileProcessResponse> ProcessTemplateFileAsync(UploadModel upload, bool generatePreview)
    {
        var fields = await this.GetFieldsFromFileAsync(upload);
        UploadModel? previewFile = null;
        string? previewLocation = null;
        if (generatePreview)
        {
            var storageId = await this.GenerateTemplatePreviewAsync(BlobStorageFolders.Uploads, upload.Id);
            // The name keeps the upload's base name with a .pdf extension, so "contract.docx"
            // becomes "contract.pdf".
            previewFile = new UploadModel
            {
                ContentType = "application/pdf",
                Id = storageId.ToString(),
                Name = Path.GetFileNameWithoutExtension(upload.Name) + ".pdf"
            };
            // Builds a ticketed download link to the new upload that passes the PDF content type
            // in the query string.
            previewLocation = this.accessTicketProvider.GetDownloadLink(
                        $"/api/uploads/{storageId}",
                        QueryString.Create("contentType", previewFile.ContentType)
                    );
        }
        return new TemplateFileProcessResponse
        {
            Fields = fields,
            PreviewFile = previewFile,
            PreviewLocation = previewLocation
        };
    }
    /// <summary>
    /// Replaces field keys in the docx with the given values, then converts the filled file to PDF.
    /// </summary>
    public async Task<MemoryStream> FillFieldsFileAsync(MemoryStream file, Dictionary<string, string> valuesDictionary)
    {
        var fieldsFilledFileContent = this.docxService.ReplaceKeysWithValues(file, valuesDictionary);
        return await this.ConvertToPDFAsync(fieldsFilledFileContent);
    }

    /// <summary>
    /// Uploads the stream to Graph under a random Guid name and downloads it back as PDF. Upload
    /// and download failures propagate to the caller.
    /// </summary>
    public async Task<MemoryStream> ConvertToPDFAsync(MemoryStream file)
    {
        var upload = await this.graphService.UploadItemAsync(file, $"{Guid.NewGuid()}");
        var download = await this.graphService.DownloadItemAsync(upload.Id, "pdf");
        // The remote copy is removed after download. A failed delete is only logged, so the
        // conversion still returns its PDF.
        try
        {
            await this.graphService.DeleteItemAsync(upload.Id);
        }
        catch (Exception ex)
        {
            this.logger.LogWarning(ex, "Error deleting " + upload.Id + " file in graph");
        }

        return download;
    }

    /// <summary>
    /// Maps each predefined recipient, with its user and sign-rule users, to a flow action and
    /// appends them after the actions already in the flow. A null recipient list or null sign-rule
    /// users add nothing.
    /// </summary>
    public void AddTemplatePredefinedRecipientsToFlow(Template template, List<FlowActionCreateModel> flow)
    {
        var predefinedActions = template.TemplatePredefinedRecipients
            ?.Select(r => this.mc.ToModel(r, this.mc.ToModel(r.User),
                r.SignRuleUsers?.Select(ru => this.mc.ToModel(ru)).ToList() ?? new List<ParticipantUserModel>(),
                r.PerformActionAfterCapture));

        if (predefinedActions?.Any() == true)
        {
            flow.AddRange(predefinedActions);
        }
    }

    /// <summary>
    /// Duplicate keys across fields collapse into one entry.
    /// </summary>
    public HashSet<string> GetFillableFieldKeys(Template template)
    {
        return template.TemplateFields
            .ConvertAll(f => f.Key)
            .ToHashSet();
    }

    /// <summary>
    /// Recounts all documents linked to the template and stores that total, so repeated calls give
    /// the same value instead of piling up increments.
    /// </summary>
    public async Task UpdateTotalCreatedAsync(Guid id)
    {
        var total = await this.subscriptionRepository.Documents()
            .Where(d => d.TemplateId == id)
            .CountAsync();
        await this.templateRepository.UpdateByIdAsync(id, t => t.TotalCreated = total);
    }

    #region Form
    public async Task<TemplateFormModel> GetFormByShareKeyAsync(Guid key)
    {
        var template = await this.templateRepository.SelectByShareKeyAsync(key);

        return await GetFormModelAsync(template);
    }

    /// <summary>
    /// Refuses templates whose share link is off, then loads recipients before mapping, because the
    /// form model is built from them. The form argument carries saved values when a stored form is
    /// shown.
    /// </summary>
    public async Task<TemplateFormModel> GetFormModelAsync(Template template, TemplateFormJson? form = null, bool canDelete = false)
    {
        if (!template.ShareLinkEnabled)
        {
            throw this.exception.Api(ErrorCodes.FormNotEnabled);
        }

        await this.templateRepository.LoadTemplateRecipientsAsync(template);

        return this.mc.ToFormModel(template, form, canDelete);
    }

    /// <summary>
    /// An unknown form id gives FormNotFound, and the delete flag comes from the caller's
    /// TemplateForm_Delete permission on the owning template.
    /// </summary>
    public async Task<TemplateFormModel> GetFormAsync(string id, ClaimsPrincipal claims)
    {
        var form = await this.jsonService.GetTemplateFormAsync(id)
            ?? throw this.exception.Api(ErrorCodes.FormNotFound);

        var template = await this.templateRepository.SelectByIdAsync(form.TemplateId);
        var canDelete = this.roleAuthorizationService.HasPermission(claims, Permissions.TemplateForm_Delete, template);

        return await GetFormModelAsync(template, form, canDelete);
    }

    /// <summary>
    /// Submits a form by creating a document from the template.
    /// Supports both public form submission (via Key) and saved form submission (via Id).
    /// </summary>
    /// <param name="request">Form submission request containing field values.</param>
    /// <param name="documentService">Document service for creating and managing documents.</param>
    /// <returns>Response containing the created document key and optional user ticket for immediate signing.</returns>
    public async Task<TemplateFormSubmitResponse> SubmitFormAsync(TemplateFormSubmitRequest request, DocumentService documentService)
    {
        Template template;
        TemplateFormJson? form = null;

        // The share-key path loads recipients explicitly. The saved-form path gets its template
        // from GetFormAndTemplateAsync, and later code reads TemplateRecipients from it.
        if (request.Key != null)
        {
            template = await this.templateRepository.SelectByShareKeyAsync(request.Key.Value);
            await this.templateRepository.LoadTemplateRecipientsAsync(template);
        }
        else if (!string.IsNullOrEmpty(request.Id))
        {
            var formAndTemplate = await this.templateRepository.GetFormAndTemplateAsync(request.Id);
            form = formAndTemplate.form;
            template = formAndTemplate.template;

        }
        else
        {
            throw this.exception.Api(ErrorCodes.FormNotFound);
        }

        if (!template.ShareLinkEnabled)
        {
            throw this.exception.Api(ErrorCodes.FormNotEnabled);
        }

        // Only the request's keys are validated. Saved form values then overwrite request values
        // with the same key, and saved keys missing from the request are added.
        this.templateValidationService.ValidateFieldIds(template, request.Values.Keys.ToList());

        if (form != null)
        {
            //replace values by saved form values
            foreach (var id in form.Values.Keys)
            {
                request.Values[id] = form.Values[id].Value;
            }
        }

        // The document's agent is the signed-in agent if there is one, otherwise the template's
        // Application (created by createApplicationAsync for share-link templates). Without
        // either, submission is refused.
        var agent = this.business.AgentIfAny()
            ?? await this.templateRepository.GetApplicationAsync(template)
            ?? throw this.exception.Api(ErrorCodes.FormNotAuthorized);

        var docsResponse = await documentService
            .CreateFromTemplateAsync(template, request.Values, agent);

        // if template is configured with an agent action with user recipients automatically call the document capture tree
        string? documentKey = null;
        string? ticket = null;
        // Only when some recipient acts right after capture does the response carry a key and
        // ticket; otherwise both stay null.
        if (template.TemplateRecipients.Any(r => r.PerformActionAfterCapture))
        {
            // Only the first created document is checked for a starting action.
            var documentId = docsResponse.Results.First().DocumentId;
            var doc = await this.documentRepository.SelectByIdAsync(documentId);
            // Picks the first running Signer action flagged as the template's starting action; the
            // ticket lets the agent act on it at once.
            var action = doc.FlowActions
                .Where(fa => fa.Status == ActionStatus.Running && fa is Entities.Signer && fa.TemplateStartingAction)
                .FirstOrDefault();

            if (action is not null)
            {
                ticket = await this.flowActionTicketProvider.IssueUserTicketAsync(action.Id, agent.Id);
                documentKey = doc.Key;
            }
            else
            {
                // No matching action is logged, not thrown, so the document remains created and
                // the response returns nulls.
                this.logger.LogError("Could not find pending action for template {templateId} in document {documentId}", template.Id, documentId);
            }
        }


        return new TemplateFormSubmitResponse
        {
            DocumentKey = documentKey,
            Ticket = ticket
        };
    }


    /// <summary>
    /// Validates the field ids, stores the values as form JSON and returns its id. The save
    /// persists the queued creation event.
    /// </summary>
    public async Task<string> CreateFormAsync(Template template, TemplateCreateFormRequest request)
    {
        if (!template.ShareLinkEnabled)
        {
            throw this.exception.Api(ErrorCodes.FormNotEnabled);
        }

        this.templateValidationService.ValidateFieldIds(template, request.Values.Keys.ToList());

        var id = await this.jsonService.SaveTemplateFormAsync(template.Id, request);
        this.business.AddEvent(EventTypes.TemplateFormCreated, template, id);

        await this.dbContext.SaveChangesAsync();

        return id;

    }

    /// <summary>
    /// The JSON is deleted before the event is queued and saved, so a failed save leaves the form
    /// already gone.
    /// </summary>
    public async Task DeleteFormAsync(string id, Template template)
    {
        await this.jsonService.DeleteTemplateFormAsync(id);
        this.business.AddEvent(EventTypes.TemplateFormDeleted, template, id);

        await this.dbContext.SaveChangesAsync();

    }
    #endregion

    /// <summary>
    /// Without a name template the template name is used. Otherwise each {key} is replaced with its
    /// value after RemoveBrackets. For example, "Offer {client}" with client = "North" gives "Offer
    /// North". Placeholders with no value stay as written, and the result goes through
    /// Truncate(200).
    /// </summary>
    public string GetDocumentName(Template template, Dictionary<string, string> valuesDictionary)
    {
        if (string.IsNullOrEmpty(template.NameTemplate))
        {
            return template.Name;
        }

        var nameTemplate = template.NameTemplate;
        foreach (var key in valuesDictionary.Keys)
        {
            nameTemplate = nameTemplate.Replace("{" + key + "}", valuesDictionary[key].RemoveBrackets());
        }

        return nameTemplate.Truncate(200);
    }

    /// <summary>
    /// Only the leading "{" is checked; null gives false.
    /// </summary>
    public static bool MatchKeyPrefix(string? keyString)
    {
        return keyString?.StartsWith("{") ?? false;
    }

    /// <summary>
    /// Strips the first and last characters without checking what they are, so "{total}" becomes
    /// "total". Strings of two characters or fewer give null. A null input fails the length
    /// comparison and returns null through the null-conditional slice.
    /// </summary>
    public static string? ExtractFieldKeyName(string? keyString)
    {
        if (keyString?.Length <= 2)
        {
            return null;
        }

        return keyString?[1..^1];
    }

    /// <summary>
    /// Runs only when multiple identifiers per user are enabled and recipients are present.
    /// </summary>
    public async Task FillRecipientIdentifiersAsync(Template template)
    {
        if (!this.identifierScopeConfig.EnableMultipleIdentifiersPerUser || template.TemplateRecipients == null)
        {
            return;
        }

        // Gathers each recipient's sign-rule users plus its main user (OfType drops a null User)
        // and keeps those with an Id. The lookup groups repeats of the same user, so one batch
        // query fills every occurrence.
        var recipientsWithId = template.TemplateRecipients
            .SelectMany(r => (r.SignRuleUsers ?? new()).Concat(new[] { r.User }.OfType<RecipientUserModel>()))
            .Where(u => u.Id.HasValue)
            .ToLookup(u => u.Id!.Value);

        if (!recipientsWithId.Any())
        {
            return;
        }

        var ids = recipientsWithId.Select(g => g.Key).ToHashSet();
        var users = await this.userRepository.SelectByIdsAsync(ids);

        // Recipients whose Id matches no stored user keep their models unchanged.
        foreach (var user in users)
        {
            foreach (var userModel in recipientsWithId[user.Id])
            {
                this.fillIdentifiers(userModel, user.Identifiers);
            }
        }
    }

    /// <summary>
    /// Replaces the model's identifier list with the user's stored identifiers. If the model names
    /// a main identifier and type, and a handler exists for that type, the main identifier is
    /// appended unless a stored one of that type already matches it under normalized comparison.
    /// IsGrant is set only when the type is the configured default.
    /// </summary>
    private void fillIdentifiers(RecipientUserModel userModel, List<Identifier> identifiers)
    {
        userModel.Identifiers = identifiers.Select(i => this.mc.ToModel(i)).ToList();

        if (string.IsNullOrEmpty(userModel.Identifier) || userModel.IdentifierType == null)
        {
            return;
        }

        var handler = this.identifierHandlerProvider.GetHandlerOfType(userModel.IdentifierType.Value);
        if (handler != null && !userModel.Identifiers.Any(i => i.Type == userModel.IdentifierType && handler.AreEqualNormalized(i.Value, userModel.Identifier)))
        {
            // add main identifier to the list if it isn't there already
            userModel.Identifiers.Add(new UserIdentifierModel
            {
                Type = userModel.IdentifierType.Value,
                Value = userModel.Identifier,
                IsGrant = (userModel.IdentifierType) == this.identifierScopeConfig.GetDefaultIdentifierType()

            });
        }
    }

}
