/*
 * Exposes HTTP endpoints to list, read, create and update service places, post an agenda action to
 * a place, and resolve an address to coordinates. Every action except the address lookup first
 * asks the authorization service for a permission and only then reaches the repository or a
 * service. Actions on an existing place load it first so the check runs against that place. List
 * and create check against a subscription built from the authority ids in the request. Write
 * actions pass the caller's user agent, taken from the business service, along to the service
 * layer.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.ServicePlaces;
using Melsano.AmpliaRegNg.Api.Subscriptions;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Melsano.AmpliaRegNg.Api.Addresses;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Authorization;

namespace Melsano.AmpliaRegNg.Site.Controllers;

[ApiController]
[Route("api/service-places")]
public class ServicePlacesController : BusinessController
{
    /// <summary>
    /// Used only to read the caller's user agent for write operations.
    /// </summary>
    private readonly BusinessService business;
    private readonly ServicePlaceRepository servicePlaceRepository;
    private readonly ServicePlaceService servicePlaceService;
    private readonly ModelConverter mc;
    private readonly SubscriptionService subscriptionService;
    private readonly IAuthorizationService authService;

    public ServicePlacesController( BusinessService business, ServicePlaceRepository servicePlaceRepository, ServicePlaceService servicePlaceService, ModelConverter mc, SubscriptionService subscriptionService, IAuthorizationService authService ) : base( business )
    {
        this.business = business;
        this.servicePlaceRepository = servicePlaceRepository;
        this.servicePlaceService = servicePlaceService;
        this.mc = mc;
        this.subscriptionService = subscriptionService;
        this.authService = authService;
    }

    [HttpGet]
    public async Task<Spa.Api.PaginatedSearchResponse<ServicePlacePaginatedSearchModel>> List( [FromQuery] ServicePlaceSearchParams searchParams )
    {
        // The registration authority takes precedence. For example, a search with only
        // CertificationAuthorityId set is checked against that certification authority.
        await authService.RequirePermissionAsync( User, new SubscriptionSpecifier( searchParams.RegistrationAuthorityId ?? searchParams.CertificationAuthorityId ), Permissions.AP10_ListarLocaisDeAtendimento );

        return await servicePlaceRepository.SelectPaginatedAsync( searchParams );
    }

    [HttpGet("{id}")]
    public async Task<ServicePlaceModel> Get( Guid id )
    {
        var servicePlace = await servicePlaceRepository.SelectByIdAsync( id );

        // Reading a single place needs the same listing permission as the paginated search.
        await authService.RequirePermissionAsync( User, servicePlace, Permissions.AP10_ListarLocaisDeAtendimento );

        return mc.ToModel( servicePlace );
    }

    [HttpPost]
    public async Task<ServicePlaceSummary> Create( ServicePlaceCreateRequest request )
    {
        await authService.RequirePermissionAsync( User, new SubscriptionSpecifier( request.RegistrationAuthorityId ), Permissions.AP11_CriarLocalDeAtendimento );

        return await servicePlaceService.CreateAsync( request, business.UserAgent() );
    }

    [HttpPut("{id}")]
    public async Task<ServicePlaceSummary> Update( Guid id, ServicePlaceBaseRequest request )
    {
        var servicePlace = await servicePlaceRepository.SelectByIdAsync( id );

        // Editing is gated by the create permission, AP11, not by a separate one.
        await authService.RequirePermissionAsync( User, servicePlace, Permissions.AP11_CriarLocalDeAtendimento );

        return await servicePlaceService.UpdateAsync( servicePlace, request, business.UserAgent() );
    }

    /// <summary>
    /// Ação disponível na agenda da AE
    /// </summary>
    /// <param name="id">Local de atendimento destino da ação</param>
    [HttpPost("{id}/action")]
    public async Task CreateAction( Guid id, SubscriptionActionRequest request )
    {
        // Loaded with the lighter SelectSimpleByIdAsync, unlike Get and Update. The same object is
        // used for the permission check and handed to the subscription service.
        var servicePlace = await servicePlaceRepository.SelectSimpleByIdAsync( id );

        // Creating an agenda action on a place requires the same permission as creating a place.
        await authService.RequirePermissionAsync( User, servicePlace, Permissions.AP11_CriarLocalDeAtendimento );

        await subscriptionService.CreateActionAsync( servicePlace, request, business.UserAgent() );
    }

    [HttpGet( "address-location" )]
    public async Task<GeoCoordinate> GetLocationAddress( [FromQuery] AddressLocationRequest request )
    {
        // The query parameters are passed straight to the service, which returns the coordinates.
        return await servicePlaceService.GetLocationAddressAsync( request );
    }
}
