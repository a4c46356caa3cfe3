/*
 * Returns, as an API model, the personal subscription for the user named by subject, obtained
 * through the business service's get-or-create call.
 */
using Melsano.Amplia.Api.Subscriptions;
using Melsano.Amplia.Site.Authorization;
using Melsano.Amplia.Site.Business;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.KeyStores;
using Melsano.Amplia.Site.Services;
using Melsano.Spa.Engine.Classes;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.Amplia.Site.Controllers;

/// <summary>
/// No class-level route is declared; the single action carries an absolute path.
/// </summary>
[DocumentedApi]
public class SubscriptionsController : BusinessController
{
    readonly ModelConverter modelConverter;
    readonly IAuthorizationService authService;
    readonly IKeyStoreProvider keyStoreProvider;

    public SubscriptionsController(
        BusinessService businessService,
        ModelConverter modelConverter,
        IAuthorizationService authService,
        IKeyStoreProvider keyStoreProvider
    ) : base(businessService)
    {
        this.modelConverter = modelConverter;
        this.authService = authService;
        this.keyStoreProvider = keyStoreProvider;
    }

    /// <summary>
    /// Exposed as PUT on the user's personal-subscription path; access is gated by GET_OWN_USER.
    /// </summary>
    [RequirePermission(Api.Permissions.GET_OWN_USER, true)]
    [HttpPut("/api/users/subject/{subject}/personal-subscription")]
    public async Task<SubscriptionModel> GetOrCreatePersonal(string subject)
    {
        // The subject from the route goes straight to the business service, and the returned
        // entity is converted for the response.
        var personalSubscription = await BusinessService.GetOrCreatePersonalSubscriptionAsync(subject);
        return modelConverter.ToModel(personalSubscription);
    }
}
