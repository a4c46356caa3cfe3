/*
 * Serves certificate-order endpoints once for each certificate format: an abstract generic
 * controller holds every action, and each concrete subclass fixes the model types, the route and a
 * CertificateFormat attribute. Most actions first load the order or registration authority, then
 * check the caller's permission against that object through IAuthorizationService, and only then
 * hand the work to OrderService together with Format. Actions marked HasIssuerSession take the
 * order id from the caller's claims rather than from the route. The v2 actions repeat the checks
 * of their counterparts and differ only in calling the service's Failable methods and returning
 * their response.
 */
using Permissions = Melsano.AmpliaRegNg.Api.Permissions;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Addresses;
using Melsano.AmpliaRegNg.Api.Holders;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Site.Authorization;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.AmpliaRegNg.Site.Services.Formats;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Classes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using ErrorCodes = Melsano.AmpliaRegNg.Api.ErrorCodes;

namespace Melsano.AmpliaRegNg.Site.Controllers;

/// <summary>
/// Generic base for the per-format controllers: the type parameters tie request and response bodies
/// to one format's models, and the constraints require the create, holder-update, certificate and
/// pre-approved types to derive from the shared base parameter classes.
/// </summary>
public abstract class TypedOrdersController<
    TOrderParameters,
    THolderParameters,
    TOrderCreateParameters,
    THolderUpdateParameters,
    TAmpliaCertificateParameters,
    TCreatePreApprovedOrderParameters> : BusinessController
    where TOrderParameters : class
    where THolderParameters : class
    where TOrderCreateParameters : CreateOrderParameters
    where THolderUpdateParameters : UpdateHolderInformationParameters
    where TAmpliaCertificateParameters : CertificateParameters
    where TCreatePreApprovedOrderParameters : CreatePreApprovedOrderParameters
{
    /// <summary>
    /// Read from the concrete subclass on every access, since GetType() returns the runtime type;
    /// each subclass must carry CertificateFormatAttribute, because GetCustomAttribute returns null
    /// when it is absent and reading Format then throws a NullReferenceException.
    /// </summary>
    protected CertificateFormats Format => GetType().GetCustomAttribute<CertificateFormatAttribute>().Format;

    private readonly OrderService orderService;
    private readonly OrderRepository orderRepository;
    private readonly ScopedModelConverter scopedModelConverter;
    private readonly CertificateFormatServiceProvider certificateFormatServiceProvider;
    private readonly IAuthorizationService authorizationService;
    private readonly RegistrationAuthorityRepository registrationAuthorityRepository;
    private readonly RequestContext requestContext;
    private readonly ModelConverter mc;

    /// <summary>
    /// Every argument arrives from a subclass's primary constructor, which forwards it here;
    /// business goes to BusinessController and the rest are kept in fields for the actions.
    /// </summary>
    public TypedOrdersController(
        OrderService orderService,
        OrderRepository orderRepository,
        ScopedModelConverter scopedModelConverter,
        BusinessService business,
        CertificateFormatServiceProvider certificateFormatServiceProvider,
        IAuthorizationService authorizationService,
        RegistrationAuthorityRepository registrationAuthorityRepository,
        RequestContext requestContext,
        ModelConverter mc) : base(business)
    {
        this.orderService = orderService;
        this.orderRepository = orderRepository;
        this.scopedModelConverter = scopedModelConverter;
        this.authorizationService = authorizationService;
        this.registrationAuthorityRepository = registrationAuthorityRepository;
        this.requestContext = requestContext;
        this.mc = mc;
        this.certificateFormatServiceProvider = certificateFormatServiceProvider;
    }

    [DocumentedApi]
    [HttpPost]
    public async Task<OrderCreateResponse> Create(OrderCreateRequest<TOrderCreateParameters> request)
    {
        Entities.RegistrationAuthority? ra = null;

        // A registration authority named in the request takes precedence; otherwise the one
        // attached to the current request is used, looked up again by its Id through the
        // repository.
        if (request.RegistrationAuthority is not null)
        {
            ra = await registrationAuthorityRepository.SelectRequiredByReferenceAsync(request.RegistrationAuthority);
        }
        else
        {
            ra = await registrationAuthorityRepository.SelectRequiredByIdAsync((await requestContext.GetRegistrationAuthorityFromRequestAsync()).Id);
        }

        // Permissions are checked against the chosen authority, not globally: Orders_Create
        // always, Orders_Validate only when StartValidation is set, and the external video
        // permission only when UseApiIntegration is true. With VideoIdentification null, the ?.
        // yields null, null == true is false, and that check is skipped.
        await authorizationService.RequirePermissionAsync(User, ra, Permissions.Orders_Create);

        if (request.StartValidation)
        {
            await authorizationService.RequirePermissionAsync(User, ra, Permissions.Orders_Validate);
        }

        if (request.VideoIdentification?.UseApiIntegration == true)
        {
            await authorizationService.RequirePermissionAsync(User, ra, Permissions.UseVideoIdentification_External_OnRa);
        }

        // Format comes from the subclass attribute, so a request posted to api/ssl/orders is
        // created with CertificateFormats.Ssl.
        return await orderService.CreateAsync(ra, Format, request);
    }

    [DocumentedApi]
    [HttpPost("v2")]
    public async Task<OrderCreateFailableResponse> CreateV2(OrderCreateRequest<TOrderCreateParameters> request)
    {
        Entities.RegistrationAuthority? ra = null;

        if (request.RegistrationAuthority is not null)
        {
            ra = await registrationAuthorityRepository.SelectRequiredByReferenceAsync(request.RegistrationAuthority);
        }
        else
        {
            ra = await registrationAuthorityRepository.SelectRequiredByIdAsync((await requestContext.GetRegistrationAuthorityFromRequestAsync()).Id);
        }

        await authorizationService.RequirePermissionAsync(User, ra, Permissions.Orders_Create);

        if (request.StartValidation)
        {
            await authorizationService.RequirePermissionAsync(User, ra, Permissions.Orders_Validate);
        }

        if (request.VideoIdentification?.UseApiIntegration == true)
        {
            await authorizationService.RequirePermissionAsync(User, ra, Permissions.UseVideoIdentification_External_OnRa);
        }

        return await orderService.CreateFailableAsync(ra, Format, request);
    }

    [HttpGet("{number}")]
    public async Task<OrderModel<TOrderParameters, THolderParameters>> Get(string number)
    {
        // Permission is checked against the loaded order itself, so the lookup has to run first;
        // the authorization handler sees that order when deciding on Orders_ReadAttributes.
        Order order = await orderRepository.RequiredSelectByNumberAsync(number);

        await authorizationService.RequirePermissionAsync(User, order, Permissions.Orders_ReadAttributes);

        // Conversion receives User as well as the order, so the returned model is built for this
        // caller.
        return await scopedModelConverter.ToModelAsync<TOrderParameters, THolderParameters>(order, User);
    }

    [HttpGet("states")]
    public List<StateModel> GetStates()
    {
        // States come from the format's service and are sorted by Name with the default string
        // comparison; for names Bahia and Acre the list returns Acre then Bahia. The action
        // carries no permission attribute and makes no authorization call.
        return certificateFormatServiceProvider
            .GetService(Format)
            .States
            .Values
            .OrderBy(s => s.Name)
            .ToList();
    }

    [HttpPut("{number}/holder")]
    public async Task UpdateOrderHolder(string number, UpdateHolderInformationRequest<THolderUpdateParameters> request)
    {
        // The permission passed here is what distinguishes the holder-update actions:
        // Orders_Validate for validation, Orders_Create for pre-fill and the external video
        // permission for the video-identification update; each then calls the service with its
        // matching UpdateOrderHolderTypes value.
        Order order = await orderService.GetAndValidateCanUpdateOrderAsync(
            number,
            User,
            Permissions.Orders_Validate);

        await orderService.UpdateOrderHolderAsync<THolderUpdateParameters>(Format, order, request, UpdateOrderHolderTypes.Validation);
    }

    [HttpPut("v2/{number}/holder")]
    public async Task<UpdateOrderHolderFailableResponse> UpdateOrderHolderV2(string number, UpdateHolderInformationRequest<THolderUpdateParameters> request)
    {
        Order order = await orderService.GetAndValidateCanUpdateOrderAsync(
            number,
            User,
            Permissions.Orders_Validate);

        return await orderService.UpdateOrderHolderFailableAsync<THolderUpdateParameters>(Format, order, request, UpdateOrderHolderTypes.Validation);
    }

    /// <summary>
    /// Unlike the validation update, this action carries SkipRequiredValidation, and the service is
    /// told the update is a Prefill.
    /// </summary>
    [HttpPut("{number}/holder/pre-fill")]
    [SkipRequiredValidation]
    public async Task PreFillHolder(string number, UpdateHolderInformationRequest<THolderUpdateParameters> request)
    {
        Order order = await orderService.GetAndValidateCanUpdateOrderAsync(
            number,
            User,
            Permissions.Orders_Create);

        await orderService.UpdateOrderHolderAsync<THolderUpdateParameters>(Format, order, request, UpdateOrderHolderTypes.Prefill);
    }

    [HttpPut("{number}/video-identification/holder")]
    public async Task UpdateVideoIdentificationOrderHolder(string number, UpdateHolderInformationRequest<THolderUpdateParameters> request)
    {
        Order order = await orderService.GetAndValidateCanUpdateOrderAsync(
            number,
            User,
            Permissions.UseVideoIdentification_External_OnRa);

        await orderService.UpdateOrderHolderAsync<THolderUpdateParameters>(Format, order, request, UpdateOrderHolderTypes.PreVideoIdentification);
    }

    /// <summary>
    /// Permission here is checked by attribute, without loading an authority or order first, and
    /// Format is not passed to the service; the generic request type is the only format-specific
    /// input.
    /// </summary>
    [HttpPost("pre-approved")]
    [RequirePermission(Permissions.Orders_CreateAndApprove)]
    public async Task<CreatePreApprovedOrderResponse> CreatePreApprovedOrder(CreatePreApprovedOrderRequest2<TCreatePreApprovedOrderParameters> request)
    {
        return await orderService.CreatePreApprovedOrderAsync(request);
    }

    [HasIssuerSession]
    [HttpPost("issuer-identification")]
    public async Task<IssuerIdentificationResponse<TOrderParameters, THolderParameters>> IssuerIdentification()
    {
        var response = new IssuerIdentificationResponse<TOrderParameters, THolderParameters>();

        // The order id comes from the caller's claims rather than the route, so this action can
        // reach only the order its token names; a missing claim ends the request with
        // CitizenOrderIdClaimNotFoundInVideoIdentificationToken.
        Guid? orderId = User.GetOrderId();

        if (orderId is null)
        {
            throw new ApiException(ErrorCodes.CitizenOrderIdClaimNotFoundInVideoIdentificationToken, "Issuer token is not valid");
        }

        Entities.Order order = await orderRepository.RequiredSelectByIdAsync(orderId.Value);

        // requireAcceptedTerms is false here, while both self-update actions pass true for the
        // same argument, so this is the only issuer action that does not demand accepted terms.
        orderService.ValidateVideoIdentificationIssuerSession(order, requireAcceptedTerms: false);

        response.Order = await scopedModelConverter.ToModelAsync<TOrderParameters, THolderParameters>(order, User);
        // Built by the same expression as GetStates, so both return the states in the same order.
        response.States = certificateFormatServiceProvider
            .GetService(Format)
            .States
            .Values
            .OrderBy(s => s.Name)
            .ToList();
        response.HolderType = mc.ToModel(order.HolderType);
        response.UsingApiIntegration = order.VideoIdentificationUsingApiIntegration;

        return response;
    }

    [HasIssuerSession]
    [HttpPut("holder/self")]
    public async Task IssuerUpdateOrderHolder(UpdateHolderInformationRequest<THolderUpdateParameters> request)
    {
        Guid? orderId = User.GetOrderId();

        if (orderId is null)
        {
            throw new ApiException(ErrorCodes.CitizenOrderIdClaimNotFoundInVideoIdentificationToken, "Issuer token is not valid");
        }

        Entities.Order order = await orderRepository.RequiredSelectByIdAsync(orderId.Value);

        // The positional true is requireAcceptedTerms, so self-updates need accepted terms; the
        // service call takes no UpdateOrderHolderTypes value, unlike the route-based holder
        // updates.
        orderService.ValidateVideoIdentificationIssuerSession(order, true);

        await orderService.IssuerUpdateOrderHolderAsync(Format, order, request);
    }

    [HasIssuerSession]
    [HttpPut("v2/holder/self")]
    public async Task<IssuerUpdateOrderHolderFailableResponse> IssuerUpdateOrderHolderV2(UpdateHolderInformationRequest<THolderUpdateParameters> request)
    {
        Guid? orderId = User.GetOrderId();

        if (orderId is null)
        {
            throw new ApiException(ErrorCodes.CitizenOrderIdClaimNotFoundInVideoIdentificationToken, "Issuer token is not valid");
        }

        Entities.Order order = await orderRepository.RequiredSelectByIdAsync(orderId.Value);

        orderService.ValidateVideoIdentificationIssuerSession(order, true);

        return await orderService.IssuerUpdateOrderHolderFailableAsync(Format, order, request);
    }
}

/// <summary>
/// Binds the generic actions to CertificateFormats.PkiBrazil at api/brazil/orders; the constructor
/// only forwards its dependencies, and the CertificateFormat attribute on this class is what Format
/// reads.
/// </summary>
[CertificateFormat(CertificateFormats.PkiBrazil)]
[ApiController]
[Route("api/brazil/orders")]
public class BrazilOrdersController(
    OrderService orderService,
    OrderRepository orderRepository,
    ScopedModelConverter scopedModelConverter,
    BusinessService business,
    CertificateFormatServiceProvider certificateFormatServiceProvider,
    IAuthorizationService authorizationService,
    RegistrationAuthorityRepository registrationAuthorityRepository,
    RequestContext requestContext,
    ModelConverter mc) : TypedOrdersController
    <
        BrazilOrderParameters,
        BrazilHolderParameters,
        BrazilOrderCreateParameters,
        BrazilUpdateHolderParameters,
        PkiBrazilCertificateParameters,
        CreatePreApprovedOrderBrazilParameters
    >(
        orderService,
        orderRepository,
        scopedModelConverter,
        business,
        certificateFormatServiceProvider,
        authorizationService,
        registrationAuthorityRepository,
        requestContext,
        mc);

/// <summary>
/// Paraguay variant: the same dependencies are forwarded unchanged, with the Paraguay models and
/// CertificateFormats.Paraguay.
/// </summary>
[CertificateFormat(CertificateFormats.Paraguay)]
[ApiController]
[Route("api/paraguay/orders")]
public class ParaguayOrdersController(
    OrderService orderService,
    OrderRepository orderRepository,
    ScopedModelConverter scopedModelConverter,
    BusinessService business,
    CertificateFormatServiceProvider certificateFormatServiceProvider,
    IAuthorizationService authorizationService,
    RegistrationAuthorityRepository registrationAuthorityRepository,
    RequestContext requestContext,
    ModelConverter mc) : TypedOrdersController
    <
        ParaguayOrderParameters,
        ParaguayHolderParameters,
        ParaguayOrderCreateParameters,
        ParaguayUpdateHolderParameters,
        PkiParaguayCertificateParameters,
        CreatePreApprovedOrderParaguayParameters
    >(
        orderService,
        orderRepository,
        scopedModelConverter,
        business,
        certificateFormatServiceProvider,
        authorizationService,
        registrationAuthorityRepository,
        requestContext,
        mc);

/// <summary>
/// Cabo Verde variant, served at api/cabo-verde/orders with the CaboVerde models and format.
/// </summary>
[CertificateFormat(CertificateFormats.CaboVerde)]
[ApiController]
[Route("api/cabo-verde/orders")]
public class CaboVerdeOrdersController(
    OrderService orderService,
    OrderRepository orderRepository,
    ScopedModelConverter scopedModelConverter,
    BusinessService business,
    CertificateFormatServiceProvider certificateFormatServiceProvider,
    IAuthorizationService authorizationService,
    RegistrationAuthorityRepository registrationAuthorityRepository,
    RequestContext requestContext,
    ModelConverter mc) : TypedOrdersController
    <
        CaboVerdeOrderParameters,
        CaboVerdeHolderParameters,
        CaboVerdeOrderCreateParameters,
        CaboVerdeUpdateHolderParameters,
        PkiCaboVerdeCertificateParameters,
        CreatePreApprovedOrderCaboVerdeParameters
    >(
        orderService,
        orderRepository,
        scopedModelConverter,
        business,
        certificateFormatServiceProvider,
        authorizationService,
        registrationAuthorityRepository,
        requestContext,
        mc);

/// <summary>
/// SSL variant; adding another format means another subclass of this shape with its own attribute,
/// route and six model types.
/// </summary>
[CertificateFormat(CertificateFormats.Ssl)]
[ApiController]
[Route("api/ssl/orders")]
public class SslOrdersController(
    OrderService orderService,
    OrderRepository orderRepository,
    ScopedModelConverter scopedModelConverter,
    BusinessService business,
    CertificateFormatServiceProvider certificateFormatServiceProvider,
    IAuthorizationService authorizationService,
    RegistrationAuthorityRepository registrationAuthorityRepository,
    RequestContext requestContext,
    ModelConverter mc) : TypedOrdersController
    <
        SslOrderParameters,
        SslHolderParameters,
        SslOrderCreateParameters,
        SslUpdateHolderParameters,
        SslCertificateParameters,
        CreatePreApprovedOrderSslParameters
    >(
        orderService,
        orderRepository,
        scopedModelConverter,
        business,
        certificateFormatServiceProvider,
        authorizationService,
        registrationAuthorityRepository,
        requestContext,
        mc);
