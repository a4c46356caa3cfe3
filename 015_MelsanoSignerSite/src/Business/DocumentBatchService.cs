using Hangfire;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Csc;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Jobs;
using Melsano.Signer.Site.Services;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Business;

/// <summary>
/// Document batches: restoration batches (deleted documents, or canceled/expired ones back to their flow) run by
/// the restoration batch job over the documents kept in the batch's arguments; the arguments and stored results
/// the electronic signature batch job reads; electronic signature batches created over a user's pending actions, their
/// signer's authentication steps and their start; certificate signature batches (the signer's certificate over
/// their pending actions) whose job prepares each document's hash and, once the signatures come back, completes them.
/// </summary>
public class DocumentBatchService(
    AppDbContext dbContext,
    BusinessService business,
    DocumentBatchRepository documentBatchRepository,
    JsonService jsonService,
    BlobStorage blobStorage,
    ITimeService timeService,
    IJobScheduler jobScheduler,
    DocumentRepository documentRepository,
    FlowActionService flowActionService,
    ModelConverter mc,
    ExceptionBuilder exception,
    DocumentService documentService,
    ElectronicSignatureAuthenticationService electronicSignatureAuthenticationService,
    FlowActionTicketProvider flowActionTicketProvider,
    UserRepository userRepository,
    BiometricConsentService biometricConsentService,
    DocumentUserRepository documentUserRepository,
    IOptions<BatchesConfig> batchesConfig)
{
    /// <summary>
    /// Creates the restoration batch of the current agent over the given documents (those of the organization, when
    /// one is given) and enqueues its job.
    /// </summary>
    public async Task<RestorationBatch> CreateRestorationBatchAsync(List<Guid> documentIds, DocumentRestorationTypes type, bool removeExpirationDate, Guid? subscriptionId = null)
    {
        var ids = documentIds.Distinct().ToList();
        if (subscriptionId != null)
        {
            var ofOrganization = (await dbContext.Documents.IgnoreQueryFilters()
                .Where(d => ids.Contains(d.Id) && d.SubscriptionId == subscriptionId).Select(d => d.Id).ToListAsync()).ToHashSet();
            ids = ids.FindAll(ofOrganization.Contains);
        }
        var arguments = new RestorationBatchArguments { Type = type, DocumentIds = ids, RemoveExpirationDate = removeExpirationDate };
        var batch = new RestorationBatch
        {
            Id = Guid.NewGuid(),
            AgentId = business.CurrentAgent.Id,
            TotalDocumentsCount = ids.Count,
            DateStarted = timeService.GetDateNow(),
            // The status the restoration batch job starts its work from.
            Status = DocumentBatchStatus.Processing,
            ArgumentsStorageId = await jsonService.UpdateAsync(BlobStorageFolders.JobArgumentsJson, null, arguments),
        };
        dbContext.RestorationBatches.Add(batch);
        await dbContext.SaveChangesAsync();

        jobScheduler.Enqueue<IRestorationBatchJob>(j => j.RunAsync(batch.Id, JobCancellationToken.Null));
        return batch;
    }

    public Task<RestorationBatchArguments> GetRestorationBatchArgumentsAsync(RestorationBatch batch)
        => jsonService.GetAsync<RestorationBatchArguments>(BlobStorageFolders.JobArgumentsJson, batch.ArgumentsStorageId);

    /// <summary>
    /// The results stored by the batch's earlier runs (none before its first finish).
    /// </summary>
    public Task<BatchStepResult<DocumentRestorationResultModel>> GetRestorationBatchResultsAsync(RestorationBatch batch)
        => readResultsAsync<DocumentRestorationResultModel>(batch, BlobStorageFolders.RestorationBatchResults, batch.ResultStorageId);

    /// <summary>
    /// The ongoing restoration batches holding any of the given documents, each with those of its documents that
    /// are in the given list and in the caller's scope.
    /// </summary>
    public async Task<List<BatchDocumentsModel>> GetOngoingRestorationsAsync(SubscriptionScope scope, List<Guid> documentIds)
    {
        var requested = documentIds ?? [];
        var inScope = await dbContext.Documents.IgnoreQueryFilters()
            .Where(d => requested.Contains(d.Id))
            .Select(d => new { d.Id, d.SubscriptionId })
            .ToListAsync();
        var visible = inScope.Where(d => scope.Contains(d.SubscriptionId)).Select(d => d.Id).ToHashSet();

        var models = new List<BatchDocumentsModel>();
        foreach (RestorationBatch batch in await documentBatchRepository.GetOngoingRestorationBatchesAsync())
        {
            var arguments = await GetRestorationBatchArgumentsAsync(batch);
            var ids = arguments.GetDocumentIds().Where(visible.Contains).ToList();
            if (ids.Count > 0)
                models.Add(new BatchDocumentsModel { BatchId = batch.Id, DocumentIds = ids });
        }
        return models;
    }

    /// <summary>
    /// An electronic signature batch of the signed-in user over the given pending actions (each document once). Each
    /// action must be the user's and signable electronically; the batch requires every authentication one of its
    /// actions requires, done once for the whole batch. Its documents are kept as the batch's arguments, which the
    /// authentication steps read before it starts.
    /// </summary>
    public Task<ElectronicSignatureBatch> CreateElectronicSignatureBatchAsync(CreateElectronicSignatureBatchRequest request, bool isPublic)
        => createElectronicSignatureBatchAsync(business.UserAgent(), request.Documents ?? [], isPublic);

    /// <summary>
    /// The public form: the batch of the batch ticket's user over the ticket's actions.
    /// </summary>
    public async Task<ElectronicSignatureBatch> CreatePublicElectronicSignatureBatchAsync(CreatePublicElectronicSignatureBatchRequest request)
    {
        var data = await flowActionTicketProvider.DecodeBatchAsync(request.Ticket, true);
        var user = await userRepository.SelectByIdAsync(data.UserId);
        var actions = (data.FlowActions ?? []).ConvertAll(a => new DocumentFlowActionModel { DocumentId = a.DocumentId, FlowActionId = a.FlowActionId });
        return await createElectronicSignatureBatchAsync(user, actions, true);
    }

    private async Task<ElectronicSignatureBatch> createElectronicSignatureBatchAsync(User user, List<DocumentFlowActionModel> actions, bool isPublic)
    {
        var batch = new ElectronicSignatureBatch
        {
            Id = Guid.NewGuid(),
            AgentId = user.Id,
            DateStarted = timeService.GetDateNow(),
            Status = DocumentBatchStatus.Created,
        };
        var documents = new List<ElectronicSignatureBatchDocument>();
        foreach (var item in actions.DistinctBy(d => d.DocumentId))
        {
            var doc = await documentRepository.SelectByIdAsync(item.DocumentId);
            var flowAction = doc.FlowActions.FirstOrDefault(fa => fa.Id == item.FlowActionId)
                ?? throw exception.Api(ErrorCodes.FlowActionNotFound);
            flowActionService.ValidateIsPendingForUser(flowAction, user);
            var required = await flowActionService.ValidateBasicElectronicSignatureDataAsync(flowAction, user, doc);
            batch.RequireSms |= required.RequireSms;
            batch.RequireWhatsapp |= required.RequireWhatsapp;
            batch.RequireAuthenticatorApp |= required.RequireAuthenticatorApp;
            batch.RequireSelfie |= required.RequireSelfie;
            batch.RequireDatavalid |= required.RequireDatavalid;
            batch.RequirePix |= required.RequirePix;
            batch.RequireLiveness |= required.RequireLiveness;
            batch.RequireIdScan |= required.RequireIdScan;
            documents.Add(new ElectronicSignatureBatchDocument { DocumentId = doc.Id, FlowActionId = flowAction.Id });
        }

        batch.Documents = documents;
        batch.TotalDocumentsCount = documents.Count;
        batch.ArgumentsStorageId = await jsonService.UpdateAsync(BlobStorageFolders.JobArgumentsJson, null,
            new ElectronicSignatureBatchArguments { Documents = documents, IsPublic = isPublic });
        dbContext.ElectronicSignatureBatches.Add(batch);
        await dbContext.SaveChangesAsync();
        return batch;
    }

    /// <summary>
    /// A certificate signature batch of the signed-in user over the given pending actions (or, with list
    /// parameters, over those the user can sign in the list), signed with the given certificate (and, when a
    /// CSC provider signs it, its provider and credential); the batch job prepares each document's hash.
    /// </summary>
    public async Task<SignatureBatch> CreateSignatureBatchAsync(CreateSignatureBatchRequest request, CscSignatureBatchArgumentsModel csc = null)
    {
        var actions = request.UseDocumentListParams
            ? (await GetBatchDocumentsByParamsAsync(request.DocumentListParams)).ConvertAll(d => new DocumentFlowActionModel { DocumentId = d.DocumentId, FlowActionId = d.FlowActionId })
            : request.Documents ?? [];
        return await createSignatureBatchAsync(business.UserAgent(), actions, request.Certificate, request.UserTimeZoneOffset, false, csc);
    }

    /// <summary>
    /// The public form: the batch of the batch ticket's user over the ticket's actions.
    /// </summary>
    public async Task<SignatureBatch> CreatePublicSignatureBatchAsync(CreatePublicSignatureBatchRequest request)
    {
        var data = await flowActionTicketProvider.DecodeBatchAsync(request.Ticket, true);
        var user = await userRepository.SelectByIdAsync(data.UserId);
        var actions = (data.FlowActions ?? []).ConvertAll(a => new DocumentFlowActionModel { DocumentId = a.DocumentId, FlowActionId = a.FlowActionId });
        return await createSignatureBatchAsync(user, actions, request.Certificate, request.UserTimeZoneOffset, true, null);
    }

    private async Task<SignatureBatch> createSignatureBatchAsync(User user, List<DocumentFlowActionModel> actions, byte[] certificate, int? userTimeZoneOffset, bool isPublic, CscSignatureBatchArgumentsModel csc)
    {
        var documents = new List<DocumentFlowActionModel>();
        foreach (var item in actions.DistinctBy(d => d.DocumentId))
        {
            var doc = await documentRepository.SelectByIdAsync(item.DocumentId);
            var flowAction = doc.FlowActions.FirstOrDefault(fa => fa.Id == item.FlowActionId)
                ?? throw exception.Api(ErrorCodes.FlowActionNotFound);
            flowActionService.ValidateIsPendingForUser(flowAction, user);
            documents.Add(new DocumentFlowActionModel { DocumentId = doc.Id, FlowActionId = flowAction.Id });
        }
        var batch = new SignatureBatch
        {
            Id = Guid.NewGuid(),
            AgentId = user.Id,
            DateStarted = timeService.GetDateNow(),
            // The status the batch job's start step prepares the documents from.
            Status = DocumentBatchStatus.Created,
            TotalDocumentsCount = documents.Count,
            ArgumentsStorageId = await jsonService.UpdateAsync(BlobStorageFolders.JobArgumentsJson, null, new SignatureBatchArguments
            {
                Documents = documents, Certificate = certificate, UserTimeZoneOffset = userTimeZoneOffset, IsPublic = isPublic, Csc = csc,
            }),
        };
        dbContext.SignatureBatches.Add(batch);
        await dbContext.SaveChangesAsync();

        jobScheduler.Enqueue<IBatchSignatureJob>(j => j.InitializeBatchAsync(batch.Id, JobCancellationToken.Null));
        return batch;
    }

    /// <summary>
    /// The documents of a list (its parameters) the signed-in user can sign now, each with the action they sign
    /// it by, up to a batch's size.
    /// </summary>
    public async Task<List<BatchDocumentList>> GetBatchDocumentsByParamsAsync(DocumentListParameters listParameters)
    {
        var max = batchesConfig.Value.MaxDocumentsInBatch;
        var rows = await documentUserRepository.SelectTopNByDocumentListParamsAsync(max, business.UserAgent().Id, listParameters);
        return rows.Where(du => du.IsPending && (du.SignerId ?? du.SignRuleId) != null)
            .DistinctBy(du => du.DocumentId)
            .Take(max)
            .Select(du => new BatchDocumentList { DocumentId = du.DocumentId, FlowActionId = (du.SignerId ?? du.SignRuleId).Value })
            .ToList();
    }

    /// <summary>
    /// The hashes the batch's start step prepared for the signer's key (none before it ran).
    /// </summary>
    public Task<BatchStepResult<StartSignatureResponse>> GetBatchToSignHashesAsync(SignatureBatch batch)
        => readResultsAsync<StartSignatureResponse>(batch, BlobStorageFolders.ToSignHashes, batch.ToSignHashesStorageId);

    /// <summary>
    /// Completes a certificate signature batch: the signatures of its prepared hashes, the evidences (of the
    /// caller's request) and the notification choice join its arguments and the batch job completes each document.
    /// </summary>
    public async Task StartSignatureCompletionAsync(SignatureBatch batch, CompleteBatchSignaturesRequest request, string ipAddress)
    {
        var arguments = await GetBatchArgumentsAsync(batch);
        var first = arguments.Documents[0];
        var doc = await documentRepository.SelectByIdAsync(first.DocumentId);
        arguments.Signatures = (request.Signatures ?? []).ConvertAll(s => new SignatureBatchDocumentSignature { DocumentId = s.DocumentId, Signature = s.Signature, Token = s.Token });
        arguments.Evidences = await documentService.GetSignatureEvidencesModelAsync(request.Evidences, ipAddress, null, batch.Agent as User,
            doc.FlowActions.First(fa => fa.Id == first.FlowActionId));
        arguments.SendNotifications = request.SendNotifications;
        await jsonService.UpdateAsync(BlobStorageFolders.JobArgumentsJson, batch.ArgumentsStorageId, arguments);

        // The status the batch job's completion step works from.
        batch.Status = DocumentBatchStatus.Initialized;
        await dbContext.SaveChangesAsync();
        jobScheduler.Enqueue<IBatchSignatureJob>(j => j.CompleteBatchAsync(batch.Id, JobCancellationToken.Null));
    }

    /// <summary>
    /// The documents (and, for a CSC provider's batch, the provider and credential) a certificate signature batch
    /// was created with.
    /// </summary>
    public async Task<SignatureBatchArgumentsModel> GetArgumentsModelAsync(SignatureBatch batch)
    {
        var arguments = await GetBatchArgumentsAsync(batch);
        return new SignatureBatchArgumentsModel { Documents = arguments.Documents, Csc = arguments.Csc };
    }

    /// <summary>
    /// The documents an electronic signature batch was created with.
    /// </summary>
    public async Task<ElectronicSignatureBatchArgumentsModel> GetArgumentsModelAsync(ElectronicSignatureBatch batch)
    {
        var arguments = await GetElectronicSignatureBatchArgumentsAsync(batch);
        return new ElectronicSignatureBatchArgumentsModel
        {
            Documents = arguments.Documents.ConvertAll(d => new DocumentFlowActionModel { DocumentId = d.DocumentId, FlowActionId = d.FlowActionId }),
        };
    }

    /// <summary>
    /// The batch with the authentications its signer must complete before starting it.
    /// </summary>
    public Task<DocumentBatchModel> GetElectronicSignatureBatchModelAsync(ElectronicSignatureBatch batch, string ticket)
        => Task.FromResult<DocumentBatchModel>(mc.ToModel(batch));

    /// <summary>
    /// Starts an electronic signature batch: its signer authenticates once for the whole batch (as the batch
    /// requires), the evidences and the signer's choices join the batch's arguments and the batch job signs each
    /// document.
    /// </summary>
    public async Task<ElectronicSignatureBatch> StartElectronicSignatureBatchAsync(Guid id, string ipAddress, BatchElectronicSignatureRequest request)
    {
        var batch = await documentBatchRepository.GetElectronicSignatureBatchAsync(id);
        var user = await electronicSignatureAuthenticationService.GetOrInitializeUserAsync(batch);
        var arguments = await GetElectronicSignatureBatchArgumentsAsync(batch);
        var first = arguments.Documents[0];
        var doc = await documentRepository.SelectByIdAsync(first.DocumentId);
        var flowAction = doc.FlowActions.First(fa => fa.Id == first.FlowActionId);

        var evidences = await documentService.ValidateElectronicSignatureBatchAndGenerateEvidencesAsync(batch, user, doc, flowAction, request, ipAddress, arguments.IsPublic);
        arguments.Evidences = evidences;
        arguments.Consent = evidences.Consent != null;
        arguments.SendNotifications = request.SendNotifications;
        arguments.UserTimeZoneOffset = request.UserTimeZoneOffset;
        await jsonService.UpdateAsync(BlobStorageFolders.JobArgumentsJson, batch.ArgumentsStorageId, arguments);

        // The status the batch job signs from.
        batch.Status = DocumentBatchStatus.Running;
        batch.DateStarted = timeService.GetDateNow();
        await dbContext.SaveChangesAsync();
        jobScheduler.Enqueue<IBatchElectronicSignatureJob>(j => j.RunAsync(batch.Id, JobCancellationToken.Null));
        return batch;
    }

    /// <summary>
    /// The batch signer's consent to the biometric checks the batch requires (Datavalid), once for all its documents.
    /// </summary>
    public async Task RegisterElectronicSignatureBatchBiometricConsentAsync(Guid id, BiometricConsentRegistrationRequest request, string ipAddress)
    {
        var batch = await documentBatchRepository.GetElectronicSignatureBatchAsync(id);
        var user = await electronicSignatureAuthenticationService.GetOrInitializeUserAsync(batch);
        var documents = new List<Document>();
        foreach (var documentId in batch.Documents.ConvertAll(d => d.DocumentId))
            documents.Add(await documentRepository.SelectByIdAsync(documentId));
        var arguments = await GetElectronicSignatureBatchArgumentsAsync(batch);
        var origin = new BiometricConsentRequestOrigin(IpAddress: ipAddress, LoggedUserId: business.AgentUserIdIfAny(), ByTicket: arguments.IsPublic);
        await biometricConsentService.RegisterAsync(user, batch.RequireDatavalid, request, BiometricConsentSourceTypes.DocumentBatch, batch.Id, documents, origin);
    }

    /// <summary>
    /// Cancels a batch: one not started yet is canceled at once; one its job is working on gets a cancel request,
    /// which its job settles as Canceled; a finished one stays as it is.
    /// </summary>
    public async Task CancelBatchAsync(DocumentBatch batch)
    {
        if (batch.Status is DocumentBatchStatus.Completed or DocumentBatchStatus.FinishedSuccessfully or DocumentBatchStatus.Canceled or DocumentBatchStatus.Failed)
            return;
        batch.Status = batch.Status == DocumentBatchStatus.Created ? DocumentBatchStatus.Canceled : DocumentBatchStatus.CancelRequested;
        await dbContext.SaveChangesAsync();
    }

    /// <summary>
    /// The ongoing batches holding any of the given documents, each with those of its documents that are in the list.
    /// </summary>
    public async Task<List<BatchDocumentsModel>> GetSignatureBatchesDocumentsAsync(List<DocumentBatch> ongoingBatches, List<Guid> documentIds)
    {
        var requested = (documentIds ?? []).ToHashSet();
        var models = new List<BatchDocumentsModel>();
        foreach (var batch in ongoingBatches)
        {
            var batchDocumentIds = batch switch
            {
                ElectronicSignatureBatch e => e.Documents.ConvertAll(d => d.DocumentId),
                SignatureBatch s when !string.IsNullOrEmpty(s.ArgumentsStorageId) => (await GetBatchArgumentsAsync(s)).GetDocumentIds(),
                RestorationBatch r when !string.IsNullOrEmpty(r.ArgumentsStorageId) => (await GetRestorationBatchArgumentsAsync(r)).GetDocumentIds(),
                _ => [],
            };
            var ids = batchDocumentIds.FindAll(requested.Contains);
            if (ids.Count > 0)
                models.Add(new BatchDocumentsModel { BatchId = batch.Id, DocumentIds = ids });
        }
        return models;
    }

    public async Task<SendAuthenticationCodeResponse> SendElectronicSignatureBatchAuthenticationCodeAsync(Guid id, bool resend, RecipientType recipientType)
    {
        var batch = await documentBatchRepository.GetElectronicSignatureBatchAsync(id);
        return await electronicSignatureAuthenticationService.SendElectronicSignatureBatchAuthenticationCodeAsync(batch, resend, recipientType, await GetElectronicSignatureBatchArgumentsAsync(batch));
    }

    public async Task<ElectronicSignaturePixAuthenticationResponse> GenerateElectronicSignatureBatchPixAuthenticationAsync(Guid id)
    {
        var batch = await documentBatchRepository.GetElectronicSignatureBatchAsync(id);
        return await electronicSignatureAuthenticationService.GenerateElectronicSignatureBatchPixAuthenticationAsync(batch, await GetElectronicSignatureBatchArgumentsAsync(batch));
    }

    public async Task<ElectronicSignatureStartBioSessionResponse> GenerateElectronicSignatureBatchBioSessionAsync(Guid id, BatchElectronicSignatureStartBioSessionRequest request)
    {
        var batch = await documentBatchRepository.GetElectronicSignatureBatchAsync(id);
        return await electronicSignatureAuthenticationService.GenerateElectronicSignatureBatchBioSessionAsync(batch, await GetElectronicSignatureBatchArgumentsAsync(batch), request.SessionType);
    }

    /// <summary>
    /// The arguments an electronic signature batch was started with (documents, evidences, notification choice).
    /// </summary>
    public Task<ElectronicSignatureBatchArguments> GetElectronicSignatureBatchArgumentsAsync(ElectronicSignatureBatch batch)
        => jsonService.GetAsync<ElectronicSignatureBatchArguments>(BlobStorageFolders.JobArgumentsJson, batch.ArgumentsStorageId);

    /// <summary>
    /// The results stored by the batch's earlier rounds (none before its first round ends).
    /// </summary>
    public Task<BatchStepResult<BatchItemResultModel>> GetElectronicSignatureBatchResultsAsync(ElectronicSignatureBatch batch)
        => readResultsAsync<BatchItemResultModel>(batch, BlobStorageFolders.ElectronicSignatureBatchResults, batch.ResultStorageId);

    /// <summary>
    /// The arguments a certificate signature batch was created with (and, once its signatures came back, completed with).
    /// </summary>
    public Task<SignatureBatchArguments> GetBatchArgumentsAsync(SignatureBatch batch)
        => jsonService.GetAsync<SignatureBatchArguments>(BlobStorageFolders.JobArgumentsJson, batch.ArgumentsStorageId);

    /// <summary>
    /// The completion responses the batch's earlier runs stored. Each response is kept whole in the one blob, so
    /// the job's merge (fetchAllContent false) and the completed documents' page (true) read the same.
    /// </summary>
    public Task<BatchStepResult<CompleteSignatureResponse>> GetBatchCompletedDocumentsAsync(SignatureBatch batch, bool fetchAllContent)
        => readResultsAsync<CompleteSignatureResponse>(batch, BlobStorageFolders.CompleteSignatureResponses, batch.CompletedSignaturesStorageId);

    /// <summary>
    /// A batch's step results kept in the folder under the id (none while no id is kept yet).
    /// </summary>
    private async Task<BatchStepResult<T>> readResultsAsync<T>(DocumentBatch batch, BlobStorageFolders folder, string storageId)
    {
        if (string.IsNullOrEmpty(storageId))
            return new BatchStepResult<T>();
        using var stream = await blobStorage.OpenReadAsync(folder, storageId);
        return batch.Deserialize<BatchStepResult<T>>(stream);
    }
}
