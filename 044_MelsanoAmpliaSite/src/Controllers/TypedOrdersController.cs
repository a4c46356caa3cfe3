/*
 * Provides shared create, read, update and simulated-update endpoints for one certificate
 * parameter type; each concrete subclass supplies the type argument, a route prefix and a
 * CertificateFormat attribute. Requests carry strongly typed parameters, orders go through
 * BusinessService, and ModelConverter builds responses with the order's parameters cast back to
 * that type. Read and update actions load the order and check a permission against it before
 * acting.
 */
using System.Reflection;
using Melsano.Abstractions;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Api.Notifications;
using Melsano.Amplia.Api.Orders;
using Melsano.Amplia.Site.Authorization;
using Melsano.Amplia.Site.Business;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Entities;
using Melsano.Amplia.Site.Services;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Classes;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;

namespace Melsano.Amplia.Site.Controllers;

[DocumentedApi]
public abstract partial class TypedOrdersController<TParameters> : BusinessController
    where TParameters : CertificateParameters
{
    private readonly IAuthorizationService auth;
    private readonly ModelConverter modelConverter;
    private readonly ITimeProvider timeProvider;

    /// <summary>
    /// Services are resolved from the provider, so each subclass needs only one constructor
    /// argument.
    /// </summary>
    public TypedOrdersController(IServiceProvider serviceProvider) : base(serviceProvider.GetRequiredService<BusinessService>())
    {
        auth = serviceProvider.GetRequiredService<IAuthorizationService>();
        modelConverter = serviceProvider.GetRequiredService<ModelConverter>();
        timeProvider = serviceProvider.GetRequiredService<ITimeProvider>();
    }

    /// <summary>
    /// The attribute is read from the runtime type, so this reports the concrete subclass's format.
    /// </summary>
    protected CertificateFormats Format => GetType().GetCustomAttribute<CertificateFormatAttribute>().Format;

    /// <summary>
    /// The cast throws InvalidCastException when the stored parameters are of another type, such as
    /// an order of another format fetched through this route.
    /// </summary>
    private static TParameters getTypedParameters(Order order) => (TParameters)order.GetParameters();

    [HttpPost]
    [RequirePermission(Permissions.CreateOrders)]
    public async Task<OrderModel2<TParameters>> Create([FromBody] CreateOrderRequest2<TParameters> request)
    {
        var order = await BusinessService.CreateOrderAsync(request, request.Parameters, null);
        return modelConverter.ToModel2(order, getTypedParameters(order));
    }

    [HttpPut("{id}")]
    public Task<OrderModel2<TParameters>> Update(
        Guid id,
        [FromBody] UpdateOrderRequest<TParameters> request
    )
    {
        return updateAsync(id, request);
    }

    [HttpPut("{id}/simulation")]
    public async Task<IActionResult> SimulateUpdate(
        Guid id,
        [FromBody] UpdateOrderRequest<TParameters> request
    )
    {
        // Success is signalled by SimulationCompletedException and answered with 200; a normal
        // return is reported as AbnormalSimulationException, and other exceptions propagate.
        try
        {
            await updateAsync(id, request, whatIf: true);
        }
        catch (SimulationCompletedException)
        {
            return Ok();
        }

        throw new AbnormalSimulationException();
    }

    private async Task<OrderModel2<TParameters>> updateAsync(
        Guid id,
        UpdateOrderRequest<TParameters> request,
        bool whatIf = false
    )
    {
        Order order = await BusinessService.GetOrderAsync(id);
        await auth.RequirePermissionAsync(User, order, Permissions.EditOrders);

        if (!request.ValidityEnd.HasValue && request.Validity.HasValue)
            request.ValidityEnd = timeProvider.Now + request.Validity.Value;

        // Any return value is ignored; the response is built from the order object passed in.
        await BusinessService.UpdateOrderAsync(order, request, null, whatIf);
        return modelConverter.ToModel2(order, getTypedParameters(order));
    }

    [HttpGet("{id}")]
    public async Task<OrderModel2<TParameters>> Get(Guid id)
    {
        var order = await BusinessService.GetOrderAsync(id);
        await auth.RequirePermissionAsync(User, order, Permissions.ListSelfOrders);
        return modelConverter.ToModel2(order, getTypedParameters(order));
    }
}
