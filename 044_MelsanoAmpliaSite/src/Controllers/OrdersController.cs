/*
 * Serves the general order API: searching orders, creating them in v1 and v2 shapes, reading,
 * editing, unlocking and deleting them, sending issue notices, and handing out an order's secret
 * as JSON, QR code data or image, or an issue link. Orders are loaded and changed through
 * BusinessService and turned into API models by ModelConverter. Per-order actions first load the
 * order, then check a permission against that order, and only then act; list and create actions
 * declare a RequirePermission attribute instead. Secret-bearing responses need DownloadSecrets,
 * apart from the issue-qrcode route, which is marked AuthorizeByAccessTicket.
 */
using System.ComponentModel.DataAnnotations;
using Melsano.Abstractions;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Api.Notifications;
using Melsano.Amplia.Api.Orders;
using Melsano.Amplia.Api.Users;
using Melsano.Amplia.Site.Authorization;
using Melsano.Amplia.Site.Business;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Entities;
using Melsano.Amplia.Site.Services;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Classes;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;

namespace Melsano.Amplia.Site.Controllers;

[DocumentedApi]
[Route("api/orders")]
public class OrdersController : BusinessController
{
    /// <summary>
    /// The constructor also passes this instance to the base class; every action here uses this
    /// field directly.
    /// </summary>
    private readonly BusinessService businessService;
    private readonly IAuthorizationService auth;
    private readonly IQRCodeGenerator qrCodeGenerator;
    /// <summary>
    /// Supplies SiteUrl, the base against which GetIssueLink resolves its relative issue path.
    /// </summary>
    private readonly IOptions<GeneralConfig> generalConfig;
    private readonly ModelConverter modelConverter;
    private readonly IDownloadLinkProvider downloadLinkProvider;
    private readonly ITimeProvider timeProvider;

    public OrdersController(
        BusinessService businessService,
        IAuthorizationService auth,
        IQRCodeGenerator qrCodeGenerator,
        IOptions<GeneralConfig> generalConfig,
        ModelConverter modelConverter,
        IDownloadLinkProvider downloadLinkProvider,
        ITimeProvider timeProvider
    ) : base(businessService)
    {
        this.businessService = businessService;
        this.auth = auth;
        this.qrCodeGenerator = qrCodeGenerator;
        this.generalConfig = generalConfig;
        this.modelConverter = modelConverter;
        this.downloadLinkProvider = downloadLinkProvider;
        this.timeProvider = timeProvider;
    }

    [HttpGet]
    [RequirePermission(Permissions.ListSelfOrders)]
    public async Task<PaginatedSearchResponse<OrderSummary>> List(PaginatedSearchParams searchParams)
    {
        return await businessService.GetOrdersAsync(searchParams);
    }

    [HttpGet("pending-for-user")]
    [RequirePermission(Permissions.ListSelfOrders)]
    public async Task<PaginatedSearchResponse<OrderSummary>> ListPendingForUser
    (
        [Required] string subject,
        bool nolocked,
        KeyMedia? keyMedia,
        PaginatedSearchParams searchParams
    )
    {
        return await businessService.GetOrdersPendingForUserAsync(subject, nolocked, keyMedia, searchParams);
    }

    /// <summary>
    /// The leading slash roots this template at the site root, outside the api/orders prefix; the
    /// same holds for the other absolute routes below.
    /// </summary>
    [HttpGet("/api/grant-users/{userId}/cpf")]
    [RequirePermission(Permissions.ListGrantUsers)]
    public async Task<string?> GetGrantUserCpf(string userId)
    {
        return await businessService.GetGrantIdCpfAsync(userId);
    }

    [HttpGet("/api/users/check-email")]
    [RequirePermission(Permissions.ListGrantUsers)]
    public async Task<UserModel?> CheckUserEmail([FromQuery] string email)
    {
        // Asks for at most one matching user; a null list or an empty one both give null, so the
        // caller gets one user or nothing.
        var users = await businessService.ListTopGrantIdUsersAsync(email, 1);
        return users?.FirstOrDefault();
    }

    [HttpPost]
    [RequirePermission(Permissions.CreateOrders)]
    public async Task<OrderModel> Create([FromBody] CreateOrderRequest request)
    {
        var order = await businessService.CreateOrderAsync(request);
        return modelConverter.ToModel(order);
    }

    [HttpPost("/api/v2/orders")]
    [RequirePermission(Permissions.CreateOrders)]
    public async Task<OrderModel2> Create2([FromBody] CreateOrderRequest2 request)
    {
        CertificateParameters parameters;
        // Any decoding failure, whatever its type, is rethrown as an ApiException with code
        // CertificateParametersInvalid, the original message appended and the exception kept as
        // inner.
        try
        {
            parameters = CertificateParameters.Decode(request.Parameters);
        }
        catch (Exception ex)
        {
            throw new ApiException(ErrorCodes.CertificateParametersInvalid, "Bad certificate parameters: " + ex.Message, innerException: ex);
        }

        var order = await businessService.CreateOrderAsync(request, parameters, null);
        return modelConverter.ToModel2(order);
    }

    [HttpPost("create-user-order")]
    [RequirePermission(Permissions.CreateOrders)]
    public async Task<OrderModel> CreateUserOrder([FromBody] CreateUserOrderRequest request)
    {
        // A relative Validity fills in ValidityEnd only when no explicit end was sent: a Validity
        // of 30 days sent at noon becomes a ValidityEnd of noon 30 days later, while a request
        // carrying both keeps its own ValidityEnd.
        if (!request.ValidityEnd.HasValue && request.Validity.HasValue)
            request.ValidityEnd = timeProvider.Now + request.Validity.Value;

        var order = await businessService.CreateUserOrderAsync(request);
        return modelConverter.ToModel(order);
    }

    [HttpGet("{id}")]
    public async Task<OrderModel> Get(Guid id)
    {
        // The order is loaded before the check because the permission is evaluated against that
        // specific order, not only the caller.
        var order = await businessService.GetOrderAsync(id);
        await auth.RequirePermissionAsync(User, order, Permissions.ListSelfOrders);
        return modelConverter.ToModel(order);
    }

    [HttpGet("/api/v2/orders/{id}")]
    public async Task<OrderModel2> Get2(Guid id)
    {
        var order = await businessService.GetOrderAsync(id);
        await auth.RequirePermissionAsync(User, order, Permissions.ListSelfOrders);
        return modelConverter.ToModel2(order);
    }

    [HttpGet("{id}/secret")]
    public async Task<IActionResult> GetSecret(Guid id)
    {
        var order = await businessService.GetOrderAsync(id);
        var secret = await authorizeAndGetSecretAsync(order);
        return Json(secret);
    }

    [HttpGet("{id}/issue-qrcode-data")]
    public async Task<IActionResult> GetIssueQRCodeData(Guid id)
    {
        var order = await businessService.GetOrderAsync(id);
        var secret = await authorizeAndGetSecretAsync(order);
        var data = qrCodeGenerator.GenerateIssueCertificateCodeData(secret);
        return Json(data);
    }

    [HttpGet("{id}/issue-qrcode-image")]
    public async Task<IActionResult> GetIssueQRCodeImage(Guid id)
    {
        var order = await businessService.GetOrderAsync(id);
        var secret = await authorizeAndGetSecretAsync(order);
        var bytes = qrCodeGenerator.GenerateIssueCertificateCodeImage(secret);
        return File(bytes, "image/png");
    }

    [HttpGet("{id}/issue-qrcode-link")]
    public async Task<IActionResult> GetIssueQRCodeLink(Guid id)
    {
        // The DownloadSecrets check guards only the link itself; the link points at the
        // issue-qrcode route below.
        var order = await businessService.GetOrderAsync(id);
        await auth.RequirePermissionAsync(User, order, Permissions.DownloadSecrets);
        return downloadLinkProvider.GetDownloadLink($"/api/orders/{id}/issue-qrcode");
    }

    [HttpGet("{id}/issue-qrcode")]
    [AuthorizeByAccessTicket]
    public async Task<IActionResult> GetIssueQRCode(Guid id)
    {
        // This route makes no permission call of its own; authorization comes from the
        // AuthorizeByAccessTicket attribute, and the secret is read straight from the order.
        var order = await businessService.GetOrderAsync(id);
        var secret = order.Secret;
        var bytes = qrCodeGenerator.GenerateIssueCertificateCodeImage(secret);
        return File(bytes, "image/png");
    }

    [HttpGet("{id}/issue-link")]
    public async Task<IActionResult> GetIssueLink(Guid id, string? returnUrl)
    {
        var order = await businessService.GetOrderAsync(id);
        var secret = await authorizeAndGetSecretAsync(order);
        // The secret becomes the last path segment; returnUrl is URL-encoded so characters such as
        // & or ? in it stay inside the one query value.
        var path = "issue/" + secret;
        if (!string.IsNullOrEmpty(returnUrl))
            path += "?returnUrl=" + System.Net.WebUtility.UrlEncode(returnUrl);
        // Uri resolution replaces the base's last segment when SiteUrl has no trailing slash: a
        // base path of /app yields /issue/..., while /app/ yields /app/issue/....
        var uri = new Uri(new Uri(generalConfig.Value.SiteUrl), path);
        return Json(uri);
    }

    [HttpPut("{id}")]
    public async Task<OrderModel> Put(
        Guid id,
        [FromBody] OrderData data
    )
    {
        var order = await businessService.GetOrderAsync(id);
        // EditOrders is checked before the update, and the response reflects the order returned by
        // UpdateOrderAsync rather than the one loaded here.
        await auth.RequirePermissionAsync(User, order, Permissions.EditOrders);
        order = await businessService.UpdateOrderAsync(order, data);
        return modelConverter.ToModel(order);
    }

    [HttpPut("{id}/unlock-request")]
    public async Task<OrderModel2> Unlock(
        Guid id
    )
    {
        var order = await businessService.GetOrderAsync(id);
        await auth.RequirePermissionAsync(User, order, Permissions.EditOrders);
        // Same load, check and act sequence as Put, answered in the v2 model shape.
        order = await businessService.UnlockOrderAsync(order);
        return modelConverter.ToModel2(order);
    }

    [HttpPost("{id}/send-issue-email-request")]
    public async Task SendIssueEmail(Guid id)
    {
        var order = await businessService.GetOrderAsync(id);
        // Sending the issue email needs CreateOrders on the order, not EditOrders.
        await auth.RequirePermissionAsync(User, order, Permissions.CreateOrders);
        await businessService.SendIssueEmailAsync(order);
    }

    [HttpPost("{id}/send-issue-sms-request")]
    public Task SendIssueSms(Guid id)
    {
        // The v1 route takes no body, so it always sends as attempt number 0; the v2 route below
        // lets the caller pick the attempt.
        var request = new SendSmsRequest { AttemptNumber = 0 };
        return sendIssueSmsAsync(id, request);
    }

    [HttpPost("/api/v2/orders/{id}/send-issue-sms-request")]
    public Task SendIssueSms2(Guid id, [FromBody] SendSmsRequest request)
    {
        return sendIssueSmsAsync(id, request);
    }

    private async Task sendIssueSmsAsync(Guid id, SendSmsRequest request)
    {
        // Shared by both SMS routes so each performs the same CreateOrders check before the
        // attempt number reaches BusinessService.
        var order = await businessService.GetOrderAsync(id);
        await auth.RequirePermissionAsync(User, order, Permissions.CreateOrders);
        await businessService.SendIssueSmsAsync(order, request.AttemptNumber);
    }

    [HttpDelete("{id}")]
    public async Task Delete(Guid id)
    {
        var order = await businessService.GetOrderAsync(id);
        await auth.RequirePermissionAsync(User, order, Permissions.DeleteOrders);
        await businessService.DeleteOrderAsync(order);
    }

    private async Task<string> authorizeAndGetSecretAsync(Order order)
    {
        // The secret is returned only after the DownloadSecrets check against this order
        // completes.
        await auth.RequirePermissionAsync(User, order, Permissions.DownloadSecrets);
        return order.Secret;
    }
}
