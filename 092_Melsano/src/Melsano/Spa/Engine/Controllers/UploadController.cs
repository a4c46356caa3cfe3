/*
 * Exposes HTTP endpoints under api/uploads that pass file uploads to IUploadService, stream stored
 * files back from blob storage, check proposed uploads against the mime type service and issue
 * captcha tickets. The upload, segmented-upload-ticket and inspection actions each have a form
 * under public/ marked AllowAnonymous. Each of those public forms first calls
 * ensurePublicUploadEnabled, which throws when the PublicUploadEnabled option is off. The public
 * upload also validates a captcha ticket and passes the value that check returns to the upload
 * service, where the authenticated upload passes the caller's sub claim instead.
 * GenerateCaptchaTicket issues captcha tickets only after a captcha response has been verified.
 */
using Melsano.Commons.BlobStorage;
using Melsano.Spa.Api;
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Api.Subscriptions;
using Melsano.Spa.Api.Users;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Business;
using Melsano.Spa.Engine.Classes;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.ParentIntegration;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Spa.Engine.Controllers;

/// <summary>
/// The anonymous actions sit under the public/ prefix of this route, and Download is guarded by
/// AuthorizeByAccessTicket rather than by a public variant.
/// </summary>
[ApiController]
[Route("api/uploads")]
/// <summary>
/// Provides API methods for uploading and downloading files as blobs.
/// </summary>
public class UploadController<TBusinessService, TEntitiesRepository, TAppDbContext, TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache, TModelConverter, TParentIntegrationHelper, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionData, TSubscriptionModel, TUserData, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions, TBlobStorageFolders> : Controller
    where TBusinessService: class, IBusinessService<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionData, TSubscriptionModel, TUserData, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TRoles, TRootRoles, TPermissions>
    where TEntitiesRepository: EngineEntitiesRepository<TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TAppDbContext : EngineDbContext<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TRoleAuthorizationService: EngineRoleAuthorizationService<TSubscriptionMapper, TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TEntityTypes, TRoles, TRootRoles, TPermissions> 
    where TSubscriptionMapper: EngineSubscriptionMapper<TSubscription, TAgent, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEntityTypes, TRoles, TRootRoles>
    where TSubscriptionCache: EngineSubscriptionCache<TEntitiesRepository, TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TModelConverter: EngineModelConverter<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionModel, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TParentIntegrationHelper : EngineParentIntegrationHelper<TEntitiesRepository, TAppDbContext, TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionModel, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions>
    where TSubscription : EngineSubscription, ISubscription
    where TAgent : class, IAgent<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>
    where TUser : class, TAgent, IUser<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TApplication : class, TAgent, IApplication<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TSubscriptionAccess : EngineSubscriptionAccess<TSubscription, TRoles>, new()
    where TApplicationKey : EngineApplicationKey<TSubscription, TAgent, TApplication, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TSubscriptionData : class
    where TSubscriptionModel : EngineSubscriptionModel, new()
    where TUserData : EngineUserData<TAuthorizationData, TRootAuthorizationData, TRoles, TRootRoles>
    where TUserModel : EngineUserModel<TSubscriptionAccessModel, TRootRoles>, new()
    where TAuthorizationData : EngineAuthorizationData<TRoles>, new()
    where TRootAuthorizationData : EngineRootAuthorizationData<TRootRoles>, new()
    where TSubscriptionAccessModel : EngineSubscriptionAccessModel<TRoles>, new()
    where TSubscriptionAccessDetailedModel : TSubscriptionAccessModel, ISubscriptionAccessDetailedModel<TSubscriptionModel>, new()
{
    private readonly IBlobStorage<TBlobStorageFolders> blobStorage;
    private readonly IUploadService uploadService;
    // Supplies PublicUploadEnabled, the switch read by ensurePublicUploadEnabled on every public
    // action except captcha ticket generation.
    private readonly IOptions<MelsanoSpaOptions> spaOptions;
    private readonly IMimeTypeService mimeTypeService;
    private readonly IOptions<GeneralConfig> generalConfig;
    // Verifies captcha responses in GenerateCaptchaTicket and captcha tickets in PublicUpload; the
    // provider below only issues tickets.
    private readonly ICaptchaService captchaService;
    private readonly ICaptchaTicketProvider captchaTicketProvider;
    private readonly ILogger<UploadController<TBusinessService, TEntitiesRepository, TAppDbContext, TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache, TModelConverter, TParentIntegrationHelper, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionData, TSubscriptionModel, TUserData, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions, TBlobStorageFolders>> logger;

    /// <summary>
    /// Creates a new instance of the uploads controller.
    /// </summary>
    /// <param name="blobStorage">The Melsano implementation of the blob storage service</param>
    /// <param name="uploadService">The upload service that the uploads controller will use</param>
    /// <param name="spaOptions">The options that tell how the files must be stored in the blob storage</param>
    /// <param name="mimeTypeService">The service used for retrieving mime type of file</param>
    /// <param name="generalConfig">The subscription and user strategies config</param>
    public UploadController(IBlobStorage<TBlobStorageFolders> blobStorage, IUploadService uploadService, IOptions<MelsanoSpaOptions> spaOptions, 
        IMimeTypeService mimeTypeService, IOptions<GeneralConfig> generalConfig, ICaptchaService captchaService, ICaptchaTicketProvider captchaTicketProvider, ILogger<UploadController<TBusinessService, TEntitiesRepository, TAppDbContext, TRoleAuthorizationService, TSubscriptionMapper, TSubscriptionCache, TModelConverter, TParentIntegrationHelper, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TSubscriptionData, TSubscriptionModel, TUserData, TUserModel, TAuthorizationData, TRootAuthorizationData, TSubscriptionAccessModel, TSubscriptionAccessDetailedModel, TEventTypes, TEntityTypes, TErrorCodes, TRoles, TRootRoles, TPermissions, TBlobStorageFolders>> logger)
    {
        this.blobStorage = blobStorage;
        this.uploadService = uploadService;
        this.spaOptions = spaOptions;
        this.mimeTypeService = mimeTypeService;
        this.generalConfig = generalConfig;
        this.captchaService = captchaService;
        this.captchaTicketProvider = captchaTicketProvider;
        this.logger = logger;
    }

    [HttpPost]
    [DisableFormValueModelBinding]
    public async Task<IActionResult> Upload(string ticket = null)
    {
        // The request itself is handed to the upload service, so the file content is taken from it
        // there rather than from bound action parameters. The third argument is the sub claim
        // value, or null when the principal carries no such claim. The optional ticket is
        // forwarded unchanged.
        var fileModel = await uploadService.UploadAsync(Request, ticket, User.FindFirst("sub")?.Value);
        return Ok(fileModel);
    }

    [HttpPost("public")]
    [AllowAnonymous]
    [DisableFormValueModelBinding]
    public async Task<IActionResult> PublicUpload(string ticket = null)
    {
        // Checking the feature switch first means a disabled application rejects the call before
        // any captcha validation is done.
        ensurePublicUploadEnabled();
        // The returned value takes the place that the sub claim fills in the authenticated Upload,
        // so anonymous uploads are attributed to it.
        var dynamicTenant = captchaService.EnsureValidTicket();
        var fileModel = await uploadService.UploadAsync(Request, ticket, dynamicTenant);
        return Ok(fileModel);
    }

    [HttpGet("{id}")]
    [ResponseCache(Duration = 900)]
    [AuthorizeByAccessTicket]
    public async Task<IActionResult> Download(Guid id, string contentType)
    {
        // The shared Uploads folder value is converted into the application's own folder enum
        // before lookup, and the id is the blob name within that folder.
        var stream = await blobStorage.OpenReadAsync(EnumConversion.TransformEnum<CommonBlobStorageFolders, TBlobStorageFolders>(CommonBlobStorageFolders.Uploads), id);
        // The content type comes from the query string and is honoured only when it is non-blank
        // and allowed by the mime type service. For example, an allowed image/png is echoed back,
        // while an empty or disallowed value falls back to application/octet-stream.
        var responseContentType = !string.IsNullOrWhiteSpace(contentType) && mimeTypeService.IsAllowed(contentType)
            ? contentType
            : "application/octet-stream";
        // Tells browsers not to guess a different type from the bytes, so the chosen content type
        // is the one applied.
        Response.Headers["X-Content-Type-Options"] = "nosniff";
        return File(stream, responseContentType);
    }

    [HttpPost("segmented-upload-ticket")]
    public async Task<IActionResult> StartSegmentedUpload()
    {
        // The ticket is returned as a JSON body.
        var ticket = await uploadService.StartSegmentedUploadAsync();
        return new JsonResult(ticket);
    }

    // Throws an ApiException with the ActionDisabled code, cast to the application's error code
    // type, when public upload is switched off. It returns normally otherwise.
    private void ensurePublicUploadEnabled()
    {
        if (!spaOptions.Value.PublicUploadEnabled)
        {
            throw new ApiException<TErrorCodes>(CommonErrorCodes.ActionDisabled.Cast<TErrorCodes>(), "Public upload is currently disabled in this application");
        }
    }

    [HttpPost("public/segmented-upload-ticket")]
    [AllowAnonymous]
    public async Task<IActionResult> StartPublicSegmentedUpload()
    {
        // Unlike PublicUpload, this anonymous path checks only the feature switch and no captcha
        // ticket before a segmented upload is started.
        ensurePublicUploadEnabled();
        var ticket = await uploadService.StartSegmentedUploadAsync();
        return new JsonResult(ticket);
    }

    private List<UploadInspectionResultModel> inspectUploads(List<UploadInspectionModel> uploads)
    {
        // A null or empty request yields an empty list rather than an error.
        if (uploads == null || uploads.Count < 1)
        {
            return new List<UploadInspectionResultModel>();
        }

        // ConvertAll keeps input order, so result i describes upload i. For each upload it checks
        // whether the content type is allowed and whether the file name's extension fits that
        // content type.
        return uploads.ConvertAll(u => new UploadInspectionResultModel
        {
            IsContentTypeValid = mimeTypeService.IsAllowed(u.ContentType),
            IsExtensionValid = mimeTypeService.IsFilenameExtensionValid(u.ContentType, u.Name)
        });
    }

    [HttpPost("inspection")]
    public List<UploadInspectionResultModel> Inspect(List<UploadInspectionModel> uploads)
    {
        return inspectUploads(uploads);
    }

    [HttpPost("public/inspection")]
    [AllowAnonymous]
    public List<UploadInspectionResultModel> PublicInspect(List<UploadInspectionModel> uploads)
    {
        // Apart from the feature switch, this behaves exactly like Inspect.
        ensurePublicUploadEnabled();
        return inspectUploads(uploads);
    }

    [HttpPost("public/captcha-ticket")]
    [AllowAnonymous]
    public async Task<CaptchaTicketModel> GenerateCaptchaTicket(CaptchaTicketRequest request)
    {
        // The captcha response is verified before a ticket is issued, so a failed check means no
        // ticket is produced.
        await captchaService.EnsureValidResponseAsync(request.Captcha);
        var (ticket, expirationDate) = captchaTicketProvider.Issue();
        return new CaptchaTicketModel
        {
            Ticket = ticket,
            ExpirationDate = expirationDate,
            SecondsToExpire = (int)(expirationDate - DateTimeOffset.Now).TotalSeconds
        };
    }
}
