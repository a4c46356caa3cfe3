/*
 * Manages saved document flow templates. Each flow is a database row plus its actions and
 * observers, which are kept as JSON in blob storage and found through DataJsonStorageId. Create
 * and update validate the flow data first, write the JSON blob, record an event and then save. A
 * replaced or deleted blob is removed only after SaveChangesAsync returns, so a failed save leaves
 * the row pointing at a blob that still exists. GetDetailsAsync reads the JSON back and fills in
 * each participant's identifier list before converting it to the details model.
 */
using Melsano.Signer.Api;
using Melsano.Signer.Api.DocumentFlows;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Api.Observers;
using Melsano.Signer.Api.Users;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Business;

public class DocumentFlowService
{
    private readonly BusinessService business;
    private readonly UserRepository userRepository;
    private readonly AppDbContext dbContext;
    private readonly ModelConverter mc;
    private readonly BlobStorage blobStorage;
    private readonly JsonService jsonService;
    private readonly ExceptionBuilder exception;
    private readonly FlowActionService flowActionService;
    private readonly ILogger<DocumentFlowService> logger;
    private readonly IOptions<AppGeneralConfig> appGeneralConfig;
    private readonly IdentifierScopeConfig identifierScopeConfig;

    public DocumentFlowService(
        BusinessService business,
        AppDbContext dbContext,
        ModelConverter mc,
        BlobStorage blobStorage,
        JsonService jsonService,
        ExceptionBuilder exception,
        FlowActionService flowActionService,
        ILogger<DocumentFlowService> logger,
        UserRepository userRepository,
        IOptions<AppGeneralConfig> appGeneralConfig,
        IOptions<IdentifierScopeConfig> identifierScopeConfig)
    {
        this.business = business;
        this.dbContext = dbContext;
        this.mc = mc;
        this.blobStorage = blobStorage;
        this.jsonService = jsonService;
        this.exception = exception;
        this.flowActionService = flowActionService;
        this.logger = logger;
        this.userRepository = userRepository;
        this.appGeneralConfig = appGeneralConfig;
        // The identifier scope settings are unwrapped once here and kept for the life of this
        // instance.
        this.identifierScopeConfig = identifierScopeConfig.Value;
    }

    /// <summary>
    /// Changes the caller's object: a null observer list becomes an empty one, so the empty list is
    /// what gets validated and later serialized.
    /// </summary>
    private async Task validateFlowInformationAsync(DocumentFlowInformation info, Guid? subscriptionId = null)
    {
        if (info.Observers == null)
            info.Observers = new List<ObserverCreateModel>();

        // An empty flow is rejected before any per-action validation runs.
        if (info.FlowActions.Count < 1)
            throw exception.Api(Api.ErrorCodes.DocumentFlowActionCountNotMet);

        // A flow names no file yet: XAdES options are checked against the files of the document it is applied to.
        await flowActionService.ValidateFlowActionsAsync(
            info.FlowActions, info.Observers, hasXadesSignature: true, subscriptionId: subscriptionId);

        business.EnsureValidModel();
    }

    public async Task<DocumentFlowDetailsModel> GetDetailsAsync(DocumentFlow df)
    {
        // A stored flow is expected to always have a JSON id, hence the null-forgiving operator.
        var flowData = await jsonService.GetDocumentFlowDataAsync(df.DataJsonStorageId!);

        foreach (var fa in flowData.FlowActions)
        {

            // When an action has a User, only that user is filled. RuleUsers are filled only when
            // User is null.
            if (fa.User != null || fa.RuleUsers != null)
            {
                if (fa.User != null)
                {
                    await fillIdentifiersAsync(fa.User);
                }
                else
                {
                    foreach (var ru in fa.RuleUsers!)
                    {
                        await fillIdentifiersAsync(ru);
                    }
                }
            }
        }

        foreach (var o in flowData.Observers)
        {
            if (o.User != null)
            {
                await fillIdentifiersAsync(o.User);
            }
        }

        return mc.ToModel(df, flowData);
    }

    /// <summary>
    /// Sets userModel.Identifiers in place. Models without an IdentifierType are left untouched.
    /// </summary>
    private async Task fillIdentifiersAsync(ParticipantUserModel userModel)
    {
        if (!userModel.IdentifierType.HasValue)
            return;

        // With no user Id, the list holds only the model's own identifier, and only when multiple
        // identifiers per user are enabled and the identifier is non-empty.
        if (!userModel.Id.HasValue)
        {
            if (!identifierScopeConfig.EnableMultipleIdentifiersPerUser ||
                string.IsNullOrEmpty(userModel.Identifier))
                return;
            userModel.Identifiers = new List<UserIdentifierModel>
            {
                new ()
                {
                    Type = userModel.IdentifierType.Value,
                    Value = userModel.Identifier,
                    IsGrant = false,
                }
            };
            return;
        }

        // The stored user is used without a null check, so the Id must refer to an existing user.
        var user = await userRepository.SelectByIdAsync(userModel.Id!.Value);
        userModel.Identifiers = user.Identifiers.ConvertAll(mc.ToModel);

        // The model's identifier takes precedence over the stored one of the same type. For
        // example, stored Email "x" with model Email "y" yields Email "y". A non-matching type is
        // appended as a non-grant entry instead.
        var identifier = userModel.Identifiers!.FirstOrDefault(i => i.Type == userModel.IdentifierType);
        if (identifier != null)
        {
            if (!string.IsNullOrEmpty(userModel.Identifier))
            {
                identifier.Value = userModel.Identifier;
            }
            return;
        }

        userModel.Identifiers.Add(new UserIdentifierModel
        {
            Type = userModel.IdentifierType.Value,
            Value = userModel.Identifier,
            IsGrant = false,
        });
    }

    public async Task<DocumentFlow> CreateAsync(DocumentFlowCreateRequest request, Guid subscriptionId, Guid agentId)
    {
        await validateFlowInformationAsync(request, subscriptionId: subscriptionId);

        // The JSON is written before the row is added, so the new entity already carries its blob
        // id. The two dates read the clock separately.
        var flow = new DocumentFlow()
        {
            Id = Guid.NewGuid(),
            CreationDate = DateTimeOffset.Now,
            UpdateDate = DateTimeOffset.Now,
            Name = request.Name,
            SubscriptionId = subscriptionId,
            CreatedById = agentId,
            DataJsonStorageId = await jsonService.UpdateDocumentFlowDataAsync(request),
        };

        await dbContext.AddAsync(flow);

        business.AddEvent(EventTypes.DocumentFlowCreated, flow);
        await dbContext.SaveChangesAsync();
        return flow;
    }

    public async Task UpdateAsync(DocumentFlow flow, DocumentFlowData request)
    {
        await validateFlowInformationAsync(request, subscriptionId: flow.SubscriptionId);

        flow.Name = request.Name;
        flow.UpdateDate = DateTimeOffset.Now;
        // The old id is kept so that its blob can be removed once the new reference is saved.
        var oldStorageId = flow.DataJsonStorageId;
        flow.DataJsonStorageId = await jsonService.UpdateDocumentFlowDataAsync(request);
        business.AddEvent(EventTypes.DocumentFlowUpdated, flow);
        await dbContext.SaveChangesAsync();
        await deleteJsonAsync(oldStorageId);
    }

    /// <summary>
    /// Null or empty ids are skipped. Delete errors are logged and not rethrown, so a leftover blob
    /// never fails a change that is already saved.
    /// </summary>
    private async Task deleteJsonAsync(string? storageId)
    {
        if (!string.IsNullOrEmpty(storageId))
        {
            try
            {
                await blobStorage.DeleteAsync(BlobStorageFolders.DocumentFlows, storageId);
            }
            catch (Exception e)
            {
                logger.LogError(e, $"Error deleting document flow JSON {storageId}");
            }
        }
    }

    public async Task DeleteAsync(DocumentFlow flow)
    {
        // Remove only marks the row; nothing is deleted until SaveChangesAsync, and the JSON blob
        // is removed after that.
        dbContext.Remove(flow);

        business.AddEvent(EventTypes.DocumentFlowDeleted, flow);

        await dbContext.SaveChangesAsync();
        await deleteJsonAsync(flow.DataJsonStorageId);
    }
}
