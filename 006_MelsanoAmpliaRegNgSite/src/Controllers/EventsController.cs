/*
 * Serves read-only HTTP endpoints that return the event history of one entity of each of several
 * kinds, plus the data of a single event and a biometric file tied to an event. Each history
 * endpoint follows the same three steps: load the entity by id through its repository, await the
 * ViewEvents permission check for the current User against that entity, then fetch its events from
 * the shared entities repository and convert them to API models. The entities repository and the
 * authorization service are used by every endpoint except the last, which performs no explicit
 * permission call and relies on its access-ticket attribute instead.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Business;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Spa.Api;
using Melsano.Spa.Api.Events;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Authorization;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Melsano.AmpliaRegNg.Site.Controllers;


/// <summary>
/// Every action below declares a route template starting with "/", which ASP.NET Core treats as
/// absolute, so these actions are not placed under the "api/events" prefix given here.
/// </summary>
[Route("api/events")]
public class EventsController : ControllerBase
{
	private readonly ModelConverter mc;
	private readonly IAuthorizationService authService;
	/// <summary>
	/// Each entity repository below is used by exactly one endpoint, to load the entity whose
	/// history is requested; entitiesRepository serves all of them for the event queries
	/// themselves.
	/// </summary>
	private readonly OrderRepository orderRepository;
	private readonly RegistrationAuthorityRepository registrationAuthorityRepository;
	private readonly CertificationAuthorityRepository certificationAuthorityRepository;
	private readonly ServicePlaceRepository servicePlaceRepository;
	private readonly RegistrationAgentRepository registrationAgentRepository;
	private readonly EntitiesRepository entitiesRepository;
	private readonly DeviceRepository deviceRepository;
	private readonly CertificateTypeRepository certificateTypeRepository;
	private readonly HolderTypeRepository holderTypeRepository;
	private readonly CustomerAccountRepository customerAccountRepository;
	private readonly OrderService orderService;
	private readonly EventAnonymizationService eventAnonymizationService;

	public EventsController(
		ModelConverter mc,
		IAuthorizationService authService,
		OrderRepository orderRepository,
		RegistrationAuthorityRepository registrationAuthorityRepository,
		CertificationAuthorityRepository certificationAuthorityRepository,
		ServicePlaceRepository servicePlaceRepository,
		RegistrationAgentRepository registrationAgentRepository,
		EntitiesRepository entitiesRepository,
		DeviceRepository deviceRepository,
		CertificateTypeRepository certificateTypeRepository,
		HolderTypeRepository holderTypeRepository,
		CustomerAccountRepository customerAccountRepository,
		OrderService orderService,
		EventAnonymizationService eventAnonymizationService
		)
		{
		this.mc = mc;
		this.authService = authService;
		this.orderRepository = orderRepository;
		this.registrationAuthorityRepository = registrationAuthorityRepository;
		this.certificationAuthorityRepository = certificationAuthorityRepository;
		this.servicePlaceRepository = servicePlaceRepository;
		this.registrationAgentRepository = registrationAgentRepository;
		this.entitiesRepository = entitiesRepository;
		this.deviceRepository = deviceRepository;
		this.certificateTypeRepository = certificateTypeRepository;
		this.holderTypeRepository = holderTypeRepository;
		this.customerAccountRepository = customerAccountRepository;
		this.orderService = orderService;
		this.eventAnonymizationService = eventAnonymizationService;

		}

	/// <summary>
	/// The permission check is awaited before the event query, so events are only read once the
	/// check has completed for the loaded order.
	/// </summary>
	[HttpGet("/api/orders/{id}/events")]
	public async Task<IEnumerable<EventModel>> GetOrderEvents(Guid id)
	{
		var order = await orderRepository.RequiredSelectByIdAsync(id);
		await authService.RequirePermissionAsync(User, order, Permissions.ViewEvents);

		var events = await entitiesRepository.GetEntityEventsAsync(order);

		// Order events alone are converted through the anonymization service, asynchronously, and
		// come back as the non-generic EventModel rather than the typed model the other endpoints
		// return.
		return await eventAnonymizationService.ToModelsAsync(events);
	}

	[HttpGet("/api/registration-authorities/{id}/events")]
	public async Task<IEnumerable<EventModel<EventTypes, EntityTypes>>> GetRegistrationAuthorityEvents(Guid id)
	{
		var registrationAuthority = await registrationAuthorityRepository.SelectRequiredByIdAsync(id);
		await authService.RequirePermissionAsync(User, registrationAuthority, Permissions.ViewEvents);

		var events = await entitiesRepository.GetEntityEventsAsync(registrationAuthority);

		// Select is deferred, so the conversion of each event runs only when the response is
		// serialized, not inside this method.
		return events.Select(mc.ToModel);
	}

	[HttpGet("/api/certification-authorities/{id}/events")]
	public async Task<IEnumerable<EventModel<EventTypes, EntityTypes>>> GetCertificationAuthorityEvents(Guid id)
	{
		// SelectByIdAsync is used here without the null fallback applied to service places and
		// registration agents.
		var certificationAuthority = await certificationAuthorityRepository.SelectByIdAsync(id);
		await authService.RequirePermissionAsync(User, certificationAuthority, Permissions.ViewEvents);

		var events = await entitiesRepository.GetEntityEventsAsync(certificationAuthority);

		return events.Select(mc.ToModel);
	}

	[HttpGet("/api/service-places/{id}/events")]
	public async Task<IEnumerable<EventModel<EventTypes, EntityTypes>>> GetServicePlaceEvents(Guid id)
	{
		// A missing service place becomes an ApiException carrying ServicePlaceNotFound and the id
		// in its message, raised before any permission check.
		var servicePlace = await servicePlaceRepository.SelectByIdAsync(id) ?? throw new Classes.ApiException(ErrorCodes.ServicePlaceNotFound, $"Service place {id} not found");
		await authService.RequirePermissionAsync(User, servicePlace, Permissions.ViewEvents);

		var events = await entitiesRepository.GetEntityEventsAsync(servicePlace);

		return events.Select(mc.ToModel);
	}

	[HttpGet("/api/registration-agents/{id}/events")]
	public async Task<IEnumerable<EventModel<EventTypes, EntityTypes>>> GetRegistrationAgentEvents(Guid id)
	{
		// Same not-found handling as for service places, with RegistrationAgentNotFound as the
		// error code.
		var registrationAgent = await registrationAgentRepository.SelectByIdAsync(id) ?? throw new Classes.ApiException(ErrorCodes.RegistrationAgentNotFound, $"Registration agent {id} not found");
		await authService.RequirePermissionAsync(User, registrationAgent, Permissions.ViewEvents);

		var events = await entitiesRepository.GetEntityEventsAsync(registrationAgent);

		return events.Select(mc.ToModel);
	}

	[HttpGet("/api/devices/{id}/events")]
	public async Task<IEnumerable<EventModel<EventTypes, EntityTypes>>> GetDeviceEvents(Guid id)
	{
		var device = await deviceRepository.GetRequiredAsync(id);
		await authService.RequirePermissionAsync(User, device, Permissions.ViewEvents);

		var events = await entitiesRepository.GetEntityEventsAsync(device);

		return events.Select(mc.ToModel);
	}

	[HttpGet("/api/certificate-types/{id}/events")]
	public async Task<IEnumerable<EventModel<EventTypes, EntityTypes>>> GetCertificateTypesEvents(Guid id)
	{
		var certificateType = await certificateTypeRepository.SelectSimpleByIdRequiredAsync(id);
		await authService.RequirePermissionAsync(User, certificateType, Permissions.ViewEvents);

		var events = await entitiesRepository.GetEntityEventsAsync(certificateType);

		return events.Select(mc.ToModel);
	}

	[HttpGet("/api/holder-types/{id}/events")]
	public async Task<IEnumerable<EventModel<EventTypes, EntityTypes>>> GetHolderTypesEvents(Guid id)
	{
		var holderType = await holderTypeRepository.SelectSimpleByIdRequiredAsync(id);
		await authService.RequirePermissionAsync(User, holderType, Permissions.ViewEvents);

		var events = await entitiesRepository.GetEntityEventsAsync(holderType);

		return events.Select(mc.ToModel);
	}

	[HttpGet("/api/customer-accounts/{id}/events")]
	public async Task<IEnumerable<EventModel<EventTypes, EntityTypes>>> GetCustomerAccountEvents(Guid id)
	{
		var customerAccount = await customerAccountRepository.SelectRequiredByIdAsync(id);
		await authService.RequirePermissionAsync(User, customerAccount, Permissions.ViewEvents);

		var events = await entitiesRepository.GetEntityEventsAsync(customerAccount);

		return events.Select(mc.ToModel);
	}

	/// <summary>
	/// Events are addressed by an integer id here, unlike the Guid ids of the entities above.
	/// </summary>
	[HttpGet("/api/events/{id}/data")]
	public async Task<EventDataModel> GetEventData(int id)
	{
		var event_data = await entitiesRepository.GetEventDataAsync(id);
		// The permission is checked against the subscription specifier of the event's parent Event
		// rather than a loaded entity, and only when data was found.
		if (event_data != null) await authService.RequirePermissionAsync(User, event_data.Event.SubscriptionSpecifier, Permissions.ViewEvents);
		// When no data exists for the id, no permission check runs and null is returned instead of
		// a model.
		return event_data == null ? null : mc.ToModel(event_data);
	}

	[HttpGet("/api/events/{id}/data/suspected-face-biometrics")]
	[AuthorizeByAccessTicket]
	public async Task<IActionResult> GetSuspectedFaceBiometrics(int id, [FromQuery] bool preview = true)
	{
		// No User permission call is made here; the event data is passed straight to the order
		// service, which supplies the stream, file name and content type.
		EventData event_data = await entitiesRepository.GetEventDataAsync(id);

		var (stream, fileName, contentType) = await orderService.GetSuspectedFaceBiometricsAsync(event_data);

		// With preview true, the default, File is called without a download name, so the content
		// is served inline; with preview false the file name is passed, which makes ASP.NET Core
		// send it as an attachment with that name.
		if(preview)
		{
			return File(stream, contentType);
		}
		else
		{
			return File(stream, contentType, fileName);
		}
	}
}
