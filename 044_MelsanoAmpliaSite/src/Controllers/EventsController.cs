using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melsano.Amplia.Api;
using Melsano.Amplia.Site.Business;
using Melsano.Amplia.Site.Services;
using Melsano.Amplia.Site.Entities;
using Melsano.Spa.Api.Events;
using Microsoft.AspNetCore.Mvc;
using Melsano.Spa.Engine.Classes;
using Melsano.Spa.Engine.Authorization;
using Microsoft.AspNetCore.Authorization;
using Melsano.Spa.Engine.Entities;

namespace Melsano.Amplia.Site.Controllers;

/// <summary>
/// Controller for retrieving information about events.
/// </summary>
[DocumentedApi]
[Route("api/events")]
public class EventsController : BusinessController
{
    /// <summary>
    /// Used only to load keys. Signing keys are not fetched through the business layer.
    /// </summary>
    private readonly KeyService keyService;
    private readonly IAuthorizationService authService;
    private readonly ModelConverter modelConverter;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="businessService">The business layer service.</param>
    /// <param name="keyService">The key service.</param>
    /// <param name="authService">Injected authorization service.</param>
    /// <param name="modelConverter">The model converter service.</param>
    public EventsController(BusinessService businessService, KeyService keyService,
        IAuthorizationService authService, ModelConverter modelConverter) : base(businessService)
    {
        this.keyService = keyService;
        this.authService = authService;
        this.modelConverter = modelConverter;
    }

    /// <summary>
    /// Gets events about a order.
    /// </summary>
    /// <param name="orderId">Order Identifier.</param>
    /// <returns>Order events</returns>
    [HttpGet("/api/orders/{orderId}/events")]
    public async Task<IEnumerable<EventModel<EventTypes, EntityTypes>>> GetOrderEvents(Guid orderId)
    {
        // The item is loaded before the permission check because the check is made against the
        // loaded entity, not the raw id.
        var order = await this.BusinessService.GetOrderAsync(orderId);
        // The history is read only after this call returns. It must stay ahead of the event query,
        // so a denied caller never triggers the read.
        await this.authService.RequirePermissionAsync(this.User, order, Permissions.ReadAction);

        var events = await this.BusinessService.GetOrderEventsAsync(order);

        // Select is deferred, so each event is converted while the response is serialized, not
        // inside this method.
        return events.Select(e => this.modelConverter.ToModel(e));
    }

    /// <summary>
    /// Gets events about a certificate.
    /// </summary>
    /// <param name="certId">Certificate Identifier.</param>
    /// <returns>Certificate events</returns>
    [HttpGet("/api/certificates/{certId}/events")]
    public async Task<IEnumerable<EventModel<EventTypes, EntityTypes>>> GetCertificateEvents(Guid certId)
    {
        var cert = await this.BusinessService.GetCertificateAsync(certId);
        await this.authService.RequirePermissionAsync(this.User, cert, Permissions.ReadAction);

        var events = await this.BusinessService.GetCertificateEventsAsync(cert);

        return events.Select(e => this.modelConverter.ToModel(e));
    }

    /// <summary>
    /// Gets events about a key.
    /// </summary>
    /// <param name="keyId">Key Identifier.</param>
    /// <returns>Key events</returns>
    [HttpGet("/api/keys/{keyId}/events")]
    public async Task<IEnumerable<EventModel<EventTypes, EntityTypes>>> GetKeyEvents([FromRoute] Guid keyId)
    {
        // Unlike the other endpoints, the key comes from the key service. The permission check and
        // the event query then work on that instance.
        var key = await this.keyService.GetKeyAsync(keyId);
        await this.authService.RequirePermissionAsync(this.User, key, Permissions.ReadAction);

        var events = await this.BusinessService.GetKeyEventsAsync(key);

        return events.Select(e => this.modelConverter.ToModel(e));
    }

    /// <summary>
    /// Gets events about a CA.
    /// </summary>
    /// <param name="caId">CA Identifier.</param>
    /// <returns>CA events</returns>
    [HttpGet("/api/cas/{caId}/events")]
    public async Task<IEnumerable<EventModel<EventTypes, EntityTypes>>> GetCAEvents([FromRoute] Guid caId)
    {
        var ca = await this.BusinessService.GetCAAsync(caId);
        await this.authService.RequirePermissionAsync(this.User, ca, Permissions.ReadAction);

        var events = await this.BusinessService.GetCAEventsAsync(ca);

        return events.Select(e => this.modelConverter.ToModel(e));
    }

    /// <summary>
    /// Gets events about a CA certificate.
    /// </summary>
    /// <param name="caCertId">CA Certificate Identifier.</param>
    /// <returns>CA certificate events</returns>
    [HttpGet("/api/ca-certificates/{caCertId}/events")]
    public async Task<IEnumerable<EventModel<EventTypes, EntityTypes>>> GetCACertificateEvents([FromRoute] Guid caCertId)
    {
        // A CA certificate is loaded with the same lookup as an ordinary certificate. Only the
        // event query below treats it as a CA certificate.
        var caCert = await this.BusinessService.GetCertificateAsync(caCertId);
        // Read permission is checked on the certificate itself, the same way as in the certificate
        // endpoint.
        await this.authService.RequirePermissionAsync(this.User, caCert, Permissions.ReadAction);

        // This uses the CA-certificate event query rather than the certificate one, so the two
        // routes can return different histories for the same id.
        var events = await this.BusinessService.GetCACertificateEventsAsync(caCert);

        return events.Select(e => this.modelConverter.ToModel(e));
    }

    /// <summary>
    /// Gets events about a template.
    /// </summary>
    /// <param name="templateId">Template Identifier.</param>
    /// <returns>Template events</returns>
    [HttpGet("/api/templates/{templateId}/events")]
    public async Task<IEnumerable<EventModel<EventTypes, EntityTypes>>> GetTemplateEvents([FromRoute] Guid templateId)
    {
        var template = await this.BusinessService.GetTemplateAsync(templateId);
        await this.authService.RequirePermissionAsync(this.User, template, Permissions.ReadAction);

        var events = await this.BusinessService.GetTemplateEventsAsync(template);

        return events.Select(e => this.modelConverter.ToModel(e));
    }
}
