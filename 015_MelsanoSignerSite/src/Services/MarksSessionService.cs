/*
 * Creates, reads and updates short-lived marks sessions, which are stored JSON records keyed by a
 * new GUID and opened through an embed URL. Both create paths run the same validation: file
 * checks, per-action rules, upload existence in blob storage, organization lookup and a permission
 * check. Only then do they write the record through the JSON service. Reads and updates share one
 * loader that rejects missing or expired sessions. An update replaces whichever of the two payload
 * kinds, plain session request or document-creation request, the record already holds.
 */
using System.Net;
using System.Security.Claims;
using Melsano.Signer.Api;
using Melsano.Signer.Api.DocumentMark;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.FlowActions;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Json;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace Melsano.Signer.Site.Services;
public class MarksSessionService
{
    private readonly BusinessService business;
    private readonly DocumentService documentService;
    private readonly JsonService jsonService;
    private readonly ExceptionBuilder exception;
    private readonly FileValidatorService fileValidatorService;
    private readonly BlobStorage blobStorage;
    private readonly SubscriptionService subscriptionService;
    private readonly IAuthorizationService authService;
    private readonly IAccessTicketProvider accessTicketProvider;
    private readonly IOptions<GeneralConfig> generalConfig;
    private readonly IOptions<AppGeneralConfig> appGeneralConfig;
    private readonly ILogger<MarksSessionService> logger;

    public MarksSessionService(
        BusinessService business,
        DocumentService documentService,
        JsonService jsonService,
        ExceptionBuilder exception,
        FileValidatorService fileValidatorService,
        BlobStorage blobStorage,
        SubscriptionService subscriptionService,
        IAuthorizationService authService,
        IAccessTicketProvider accessTicketProvider,
        IOptions<GeneralConfig> generalConfig,
        IOptions<AppGeneralConfig> appGeneralConfig,
        ILogger<MarksSessionService> logger)
    {
        this.business = business;
        this.documentService = documentService;
        this.jsonService = jsonService;
        this.exception = exception;
        this.fileValidatorService = fileValidatorService;
        this.blobStorage = blobStorage;
        this.subscriptionService = subscriptionService;
        this.authService = authService;
        this.accessTicketProvider = accessTicketProvider;
        this.generalConfig = generalConfig;
        this.appGeneralConfig = appGeneralConfig;
        this.logger = logger;
    }

    /// <summary>
    /// Field errors from files and flow actions are collected first and raised together by
    /// EnsureValidModel. A request with bad fields therefore fails before any blob storage or
    /// permission call. The permission check comes last, so an unauthorized caller still pays for
    /// the upload lookups.
    /// </summary>
    private async Task<(Application application, Subscription subscription)> validateSessionDataAsync(
        MarksSessionCreateRequest request, ClaimsPrincipal claims)
    {
        fileValidatorService.ValidateDocumentFiles("Files", request.Files);

        if (request.IsEnvelope)
        {
            documentService.ValidateEnvelopeFiles("Files", request.Files);
        }

        const string fixedName = "FlowActions";
        for (int i = 0; i < request.FlowActions.Count; i++)
        {
            var fa = request.FlowActions[i];

            // A SignerEmail action with no user or an empty name records one error and uses
            // continue, so it never also gets the required-count error.
            if (fa.Type == Api.FlowActionType.SignerEmail)
            {
                if (fa.User == null || String.IsNullOrEmpty(fa.User.Name))
                {
                    business.AddIndexedModelError(fixedName, i, "User.Name", "The user name must be provided");
                    continue;
                }
            }

            // Applies to both multiple-CNPJ types. A null, 0 or negative count fails, while 2
            // passes.
            if ((fa.Type == Api.FlowActionType.SignerMultipleCnpjAnyoneCan
                || fa.Type == Api.FlowActionType.SignerMultipleCnpjAllNeed)
                && (fa.NumberRequiredActions == null || fa.NumberRequiredActions <= 0))
            {
                business.AddIndexedModelError(fixedName, i, nameof(fa.NumberRequiredActions), "The number of required signatures must be greater than zero");
            }
        }

        business.EnsureValidModel();

        // Checa se os ids dos documentos estão corretos. Evita misturar nomes de envelope com outros arquivos em upload direto p/ assinatura
        var notFoundIds = new List<Api.UploadModel>();
        // Every missing upload is gathered rather than stopping at the first one. The error then
        // lists all of them as name:id pairs joined by commas, e.g. "a.pdf:id1,b.pdf:id2".
        foreach (var file in request.Files)
        {
            var exists = await blobStorage.ExistsAsync(BlobStorageFolders.Uploads, file.Id);
            if (!exists)
            {
                notFoundIds.Add(file);
            }
        }

        if (notFoundIds.Count > 0)
        {
            var ids = String.Join(',', notFoundIds.Select(s => $"{s.Name}:{s.Id}"));
            throw exception.Api(ErrorCodes.UploadNotFound, new { Ids = ids });
        }

        var application = business.ApplicationAgent();

        var subscription = await subscriptionService.GetOrInferOrganizationAsync(request.OrganizationId);

        // Permission is checked against the resolved subscription, not against the raw
        // OrganizationId from the request.
        await authService.RequirePermissionAsync(claims, subscription, Permissions.Sessions_Create);

        return (application, subscription);
    }

    private async Task<MarksSessionCreateResponse> createSessionAsync(Guid id, MarksSessionJson json, Application application, Subscription subscription)
    {
        await jsonService.UpdateMarksSessionAsync(id, json);

        logger.LogInformation("Marks Session created: {SessionId} for Subscription {SubscriptionId} by Application {ApplicationId}", id, subscription.Id, application.Id);

        return new MarksSessionCreateResponse()
        {
            Id = id,
            EmbedUrl = new Uri(new Uri(generalConfig.Value.SiteUrl), $"position-marks/{id}?v=1").AbsoluteUri,
        };
    }

    public async Task<MarksSessionCreateResponse> CreateAsync(MarksSessionCreateRequest request, ClaimsPrincipal claims)
    {
        var (application, subscription) = await validateSessionDataAsync(request, claims);
        // The id is generated only after validation succeeds, so failed requests leave nothing
        // stored.
        var id = Guid.NewGuid();
        var json = MarksSessionJson.Create(request);
        return await createSessionAsync(id, json, application, subscription);
    }

    /// <summary>
    /// The document request is copied into a session request only so it can pass the shared
    /// validation. The stored JSON is built from the original document request, not from the
    /// converted copy.
    /// </summary>
    public async Task<MarksSessionCreateResponse> CreateFromDocumentAsync(CreateDocumentRequest request, ClaimsPrincipal claims)
    {
        var sessionRequest = new MarksSessionCreateRequest()
        {
            OrganizationId = request.OrganizationId,
            Files = request.Files.Cast<UploadModel>().ToList(),
            IsEnvelope = request.IsEnvelope,
            SignatureType = request.SignatureType,
            FlowActions = request.FlowActions.ConvertAll(fa => new FlowActionPositionModel()
            {
                Type = fa.Type,
                User = fa.User,
                SignatureInitialsMode = fa.SignatureInitialsMode,
                RuleName = fa.RuleName,
                NumberRequiredActions = fa.NumberRequiredActions,
                PrePositionedMarks = fa.PrePositionedMarks,
            }),
        };

        var (application, subscription) = await validateSessionDataAsync(sessionRequest, claims);
        var id = Guid.NewGuid();
        var json = MarksSessionJson.Create(request);
        return await createSessionAsync(id, json, application, subscription);
    }

    private async Task<MarksSessionJson> getAsync(Guid id)
    {
        var response = await jsonService.GetMarksSessionAsync(id);

        if (response == null)
            throw exception.Api(ErrorCodes.MarksSessionNotNotFound, null);

        // A session expires once its Date plus the configured minutes is earlier than now. For
        // example, a session created at 10:00 with a 30-minute setting is rejected after 10:30.
        // Both GetAsync and UpdateAsync rely on this check.
        if (response.Date.AddMinutes(appGeneralConfig.Value.MarksSessionExpirationInMinutes) < DateTimeOffset.Now)
            throw exception.Api(ErrorCodes.MarksSessionHasExpired, null);

        return response;
    }

    public async Task<MarksSessionModel> GetAsync(Guid id)
    {
        var json = await getAsync(id);

        var files = new List<UploadModel>();

        var model = new MarksSessionModel { Id = id };

        // A non-null CreateData marks a session created from a document request; otherwise
        // SessionData holds the payload. UpdateAsync branches the same way.
        if (json.CreateData != null)
        {
            model.Data = json.CreateData;
            files = json.CreateData.Files.Cast<UploadModel>().ToList();
        }
        else
        {
            model.Data = json.SessionData;
            files = json.SessionData.Files;
        }

        // Each file gets a ticketed download link for its upload path, with the content type
        // appended URL-encoded. For example, "application/pdf" becomes "application%2Fpdf".
        model.Files = files.ConvertAll(f => new UploadTicketModel
        {
            Id = f.Id,
            Location = accessTicketProvider.GetDownloadLink($"/api/uploads/{f.Id}") + "&contentType=" + WebUtility.UrlEncode(f.ContentType)
        });

        return model;
    }

    /// <summary>
    /// request.Data is turned back into text and deserialized into the type matching the existing
    /// payload, so a session keeps its kind. The whole payload is replaced, not merged with the
    /// stored one.
    /// </summary>
    public async Task UpdateAsync(Guid id, MarksSessionData request)
    {
        var json = await getAsync(id);

        if (json.CreateData != null)
        {
            json.CreateData = JsonConvert.DeserializeObject<CreateDocumentRequest>(request.Data.ToString());
        }
        else
        {
            json.SessionData = JsonConvert.DeserializeObject<MarksSessionCreateRequest>(request.Data.ToString());
        }

        await jsonService.UpdateMarksSessionAsync(id, json);
    }
}
