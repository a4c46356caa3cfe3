/*
 * Turns a webhook event into the payload object sent to subscribers, or into null when the event
 * cannot be described. BuildAsync dispatches on the event type. Batch types read a serialized list
 * of document ids from blob storage and load those documents in rounds. Single-document types load
 * one document by id and pass it, with the event's user, flow action or refusal, to
 * ModelConverter. A missing id, document, user, flow action, refusal or expiration date yields
 * null instead of an exception. BuildSample is static and builds fixed placeholder payloads
 * without touching storage or repositories.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Webhooks;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;

namespace Melsano.Signer.Site.Business;

public class WebhookEventFactory
{
    private readonly DocumentRepository documentRepository;
    private readonly UserRepository userRepository;
    private readonly DocumentService documentService;
    private readonly ModelConverter modelConverter;
    private readonly BlobStorage blobStorage; 
    /// <summary>
    /// Supplies the page size read on every round of LoadBatchDocumentsAsync.
    /// </summary>
    private readonly IOptions<BatchesConfig> batchesConfig; 

    public WebhookEventFactory(DocumentRepository documentRepository, UserRepository userRepository, DocumentService documentService, ModelConverter mc, BlobStorage blobStorage, IOptions<BatchesConfig> batchesConfig)
    {
        this.documentRepository = documentRepository;
        this.userRepository = userRepository;
        this.documentService = documentService;
        modelConverter = mc;
        this.blobStorage = blobStorage;
        this.batchesConfig = batchesConfig;
    }

    /// <summary>
    /// Null means there is nothing to send: either the type has no builder or the data it needs is
    /// missing. Callers must check for it. The event type is copied onto the model unchanged.
    /// </summary>
    public async Task<WebhookModel?> BuildAsync(WebhookEventArgs args, CancellationToken ct = default)
    {
        object? data = await buildDataAsync(args, ct);
        return data is null ? null : new WebhookModel
        {
            Type = args.Type,
            Data = data
        };
    }

    private async Task<object?> buildDataAsync(WebhookEventArgs args, CancellationToken ct)
    {
        switch (args.Type)
        {
            // batches webhooks
            case WebhookTypes.WhenDocumentsCreated:
            // Batch types skip the DocumentId check because their documents are located through
            // ArgsBlobStorageId, not a single id.
            case WebhookTypes.WhenDocumentsDeleted:
                return await buildBatchDataAsync(args, ct);

            // single document webhooks
            default:
                // Without a document id, or when no document matches it, every single-document
                // type returns null before reaching its builder.
                if (args.DocumentId == null) return null;
                var document = await documentRepository.SelectByIdAsync(args.DocumentId.Value);
                return document == null ? null : await buildDocumentDataAsync(args, document);
        }
    }

    /// <summary>build data for batch webhooks</summary>
    private async Task<object?> buildBatchDataAsync(WebhookEventArgs args, CancellationToken ct)
    {
        switch (args.Type)
        {
            // when documents created
            case WebhookTypes.WhenDocumentsCreated:
                {
                    var documents = await LoadBatchDocumentsAsync(BlobStorageFolders.DocumentsCreatedIdsJson, args.ArgsBlobStorageId, ct);
                    return modelConverter.ToDocumentCreatedModel(documents);
                }

            // when documents deleted
            case WebhookTypes.WhenDocumentsDeleted:
                {
                    // A deletion batch needs its action for the payload. Without one the method
                    // returns null before any blob is read.
                    if (args.DeletedAction is null) return null;
                    // The same ArgsBlobStorageId is looked up under a different folder than for
                    // creation events, so the two cases cannot share a folder constant.
                    var documents = await LoadBatchDocumentsAsync(BlobStorageFolders.JobArgumentsJson, args.ArgsBlobStorageId, ct); //important: JobArgumentsJson
                    return modelConverter.ToDocumentDeletedModel(documents, args.DeletedAction.Value);
                }

            default:
                return null;
        }
    }

    /// <summary>build data for single document webhooks</summary>
    private async Task<object?> buildDocumentDataAsync(WebhookEventArgs args, Document document)
    {
        switch (args.Type)
        {
            // when document concluded
            case WebhookTypes.WhenDocumentConcluded:
                return modelConverter.ToDocumentConcludedModel(document);

            // when document canceled
            case WebhookTypes.WhenDocumentCanceled:
                return modelConverter.ToDocumentCanceledModel(document);
            
            // when document paused
            case WebhookTypes.WhenDocumentPaused:
                return modelConverter.ToDocumentPausedModel(document);

            // when document expired
            case WebhookTypes.WhenDocumentExpired:
                // An expired payload is only produced for documents that carry an expiration date.
                // Otherwise the event yields null.
                return document.ExpirationDate.HasValue
                    ? modelConverter.ToDocumentExpiredModel(document)
                    : null;

            // when document refused
            case WebhookTypes.WhenDocumentRefused:
                {
                    // The refusal is chosen from the document using the event's FlowActionId and
                    // RuleUserId. When none matches, no webhook is built.
                    var refusal = documentService.GetRefusal(document, args.FlowActionId, args.RuleUserId);
                    if (refusal == null) return null;
                    return modelConverter.ToDocumentRefusedModel(document, refusal);
                }

            // when document resumed
            case WebhookTypes.WhenDocumentResumed:
            {
                // Unlike approval and signing, a resumed payload is still built when the user is
                // null, because the UserId was absent or no user was found. In that case null is
                // passed to the converter.
                var resumedByUser = await selectUserAsync(args);
                return modelConverter.ToDocumentResumedModel(document, resumedByUser);
            }
            
            // when flow action approved/signed
            case WebhookTypes.WhenDocumentApproved:
            case WebhookTypes.WhenDocumentSigned:
                return await buildFlowActionDataAsync(args, document);

            default:
                return null;
        }
    }

    private async Task<object?> buildFlowActionDataAsync(WebhookEventArgs args, Document document)
    {
        // locate flow action
        var flowAction = document.FlowActions.FirstOrDefault(fa => fa.Id == args.FlowActionId);
        // The user lookup runs even when no flow action matched. The result is discarded by the
        // check below.
        var user = await selectUserAsync(args);

        // Both the flow action, matched by id among the document's FlowActions, and the acting
        // user must exist. If either is missing, nothing is sent.
        if (flowAction == null || user == null) return null;

        // Only WhenDocumentSigned produces a signed model. Every other type that reaches this
        // method gets the approval model, and the dispatcher only routes Approved here besides
        // Signed.
        return args.Type != WebhookTypes.WhenDocumentSigned
            ? modelConverter.ToDocumentApprovedModel(document, flowAction, user)
            : modelConverter.ToDocumentSignedModel(document, flowAction, user);
    }

    /// <summary>
    /// A missing UserId short-circuits to null without querying the repository.
    /// </summary>
    private async Task<User?> selectUserAsync(WebhookEventArgs args) 
        => args.UserId == null ? null : await userRepository.SelectByIdAsync(args.UserId.Value);

    /// <summary>
    /// Reads the job-argument blob for the given folder and id, then deserializes it. It then
    /// repeatedly asks the arguments for the next slice of ids and loads those documents, until no
    /// ids are pending. The documents are returned in the order the rounds fetched them.
    /// </summary>
    public async Task<List<Document>> LoadBatchDocumentsAsync(BlobStorageFolders argsFolder, string argsBlobStorageId, CancellationToken ct)
    {
        var blob = await blobStorage.GetAsync(argsFolder, argsBlobStorageId);
        var args = MultipleDocumentsJobArguments.Deserialize(blob);

        var documents = new List<Document>();

        while (args.HasPendingDocuments())
        {
            // Cancellation is checked before each round. If it throws, the documents gathered so
            // far are discarded with the exception.
            ct.ThrowIfCancellationRequested();
            var docIds = args.GetDocumentIdsToProcess(batchesConfig.Value.NumberDocumentsPerDocumentsCreatedWebhookRound);

            documents.AddRange(await documentRepository.SelectByIdsAsync(docIds, ct: ct));
            // The offset advances by the number of ids requested, not by the number of documents
            // found. Ids without a matching row therefore do not stall the loop or get re-read.
            args.OffsetDocuments(docIds.Count);
        }

        return documents;
    }

    /// <summary>Build a sample payload for a given webhook type.</summary>
    public static object? BuildSample(WebhookTypes type, Subscription subscription)
    {
        // All sample ids are Guid.Empty and the timestamps are relative to the current UTC time.
        // Only the organization block reflects real data, taken from the subscription.
        var now = DateTimeOffset.UtcNow;
        var documentInfo = new DocumentInformationModel
        {
            Id = Guid.Empty,
            Name = "Sample document.pdf",
            CreationDate = now.AddHours(-1),
            UpdateDate = now,
            Organization = new Api.Organizations.OrganizationInfoModel
            {
                Id = subscription.Id,
                Name = subscription.Name,
                Identifier = subscription.Identifier,
            },
            CreatedBy = new Api.Documents.CreatorModel { Id = Guid.Empty, Name = "Sample User" },
        };

        var userInfo = new Api.FlowActions.FlowActionUpdatedModel
        {
            FlowActionId = Guid.Empty,
            Date = now,
            UserId = Guid.Empty,
            Name = "Sample Signer",
            Identifier = "00000000000",
            EmailAddress = "signer@example.com",
        };

        var sampleUser = new Api.Users.AgentDisplayModel { Id = Guid.Empty, Name = "Sample User" };

        // Each known type wraps the same documentInfo. The batch types put it in a one-element
        // list. Any other type returns null, matching what BuildAsync does for unsupported events.
        return type switch
        {
            WebhookTypes.WhenDocumentConcluded => new DocumentConcludedModel(documentInfo),
            WebhookTypes.WhenDocumentSigned => new DocumentSignedModel(documentInfo) { Signature = new Api.FlowActions.SignatureModel(userInfo) },
            WebhookTypes.WhenDocumentApproved => new DocumentApprovedModel(documentInfo) { Approval = new Api.FlowActions.ApprovalModel(userInfo) },
            WebhookTypes.WhenDocumentRefused => new DocumentRefusedModel(documentInfo) { Refusal = new Api.Refusal.RefusalModel(userInfo) { Reason = "Sample refusal reason" } },
            WebhookTypes.WhenDocumentCanceled => new DocumentCanceledModel(documentInfo) { CanceledBy = sampleUser, Reason = "Sample cancellation reason" },
            WebhookTypes.WhenDocumentPaused => new DocumentPausedModel(documentInfo) { PausedBy = sampleUser, Reason = "Sample pause reason" },
            WebhookTypes.WhenDocumentResumed => new DocumentResumedModel(documentInfo) { ResumedBy = sampleUser },
            WebhookTypes.WhenDocumentExpired => new DocumentExpiredModel(documentInfo) { ExpirationDate = now, ExpirationDateWithoutTime = now.ToString("yyyy-MM-dd") },
            WebhookTypes.WhenDocumentsCreated => new DocumentsCreatedModel { Documents = [documentInfo] },
            WebhookTypes.WhenDocumentsDeleted => new DocumentsDeletedModel { Action = Api.Webhooks.DocumentsDeletedAction.ConcludedAndSigned, Documents = [documentInfo] },
            _ => null,
        };
    }
}
