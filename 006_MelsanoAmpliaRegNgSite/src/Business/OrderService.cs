/*
 * Validates an API order-creation request, builds the order through the service for its
 * certificate format, gives it a starting status, saves it and schedules any notification. Missing
 * request fields are first collected as model errors. They are checked together, and then a series
 * of ApiException guards compares the request with the certificate type, the holder type and the
 * application configuration. Only after every guard passes is an order created, initialised, added
 * to the database context and given its events. A switch then picks at most one notification. The
 * Brazil creation data is applied, the order is saved, the notification is enqueued and a response
 * carrying the id and number is built, with optional links.
 */
using Order = Melsano.AmpliaRegNg.Site.Entities.Order;
using System.Diagnostics.CodeAnalysis;
using System.Web;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Holders;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Api.Pep;
using Melsano.AmpliaRegNg.Api.Webhooks;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Jobs;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.AmpliaRegNg.Site.Services.Ascertia;
using Melsano.AmpliaRegNg.Site.Services.NorletraPSBio;
using Melsano.AmpliaRegNg.Site.Services.DocumentGeneration;
using Melsano.AmpliaRegNg.Site.Services.DocumentValidation;
using Melsano.AmpliaRegNg.Site.Services.Flavours;
using Melsano.Amplia.Api;
using Melsano.Amplia.Client;
using Melsano.AmpliaRegNg.Site.Services.Formats;
using Melsano.Commons.TrustArbitrator;
using Melsano.TelreTo.Api;
using Melsano.SafClient;
using Melsano.Audit.Client;
using Microsoft.AspNetCore.DataProtection;
using Grant.Id.Api;
using Melsano.Abstractions;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Options;
using Melsano.AmpliaRegNg.Site.Controllers;
using Melsano.PdfService.Client;
using Melsano.TelreTo.Client;
using Melsano.Spa.Api;
using Melsano.RestClient;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.EntityFrameworkCore;
using Microsoft.Net.Http.Headers;
using Melsano.Commons.BlobStorage;
using Melsano.Pki;
using Melsano.Pki.Cades;
using Melsano.Pki.Pades;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Services;
using Melsano.SerproClient;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Localization;
using ErrorCodes = Melsano.AmpliaRegNg.Api.ErrorCodes;
using EventTypes = Melsano.AmpliaRegNg.Api.EventTypes;
using OrderStatus = Melsano.AmpliaRegNg.Api.OrderStatus;

namespace Melsano.AmpliaRegNg.Site.Business
{
	public partial class OrderService : IOrderService
	{
		private readonly OrderRepository orderRepository;
		private readonly RegistrationAuthorityRepository registrationAuthorityRepository;
		private readonly BusinessService business;
		private readonly ModelConverter mc;
		private readonly AppDbContext dbContext;
		private readonly BlobStorage blobStorage;
		private readonly IAmpliaService ampliaService;
		private readonly CertificateTypeService certificateTypeService;
		private readonly HolderTypeService holderTypeService;
		private readonly HolderFileTypeService holderFileTypeService;
		private readonly HolderRepository holderRepository;
		private readonly HolderService holderService;
		private readonly IAccessTicketProvider accessTicketProvider;
		private readonly IDocumentGenerator documentGenerator;
		private readonly IDataProtectionProvider dataProtectionProvider;
		private readonly IOptions<OrderConfig> orderConfig;
		private readonly OrderQueueService orderQueue;
		private readonly IssueKeyGenerator issueKeyGenerator;
		private readonly IOptions<GeneralConfig> generalConfig;
		private readonly IOptions<AppGeneralConfig> appConfig;
		private readonly FileNamesProvider fileNames;
		private readonly NotificationRepository notificationRepository;
		private readonly ILogger<OrderService> logger;
		private readonly ApiSessionProvider apiSessionProvider;
		private readonly QuizService quizService;
		private readonly IOptions<JitsiConfig> jitsiConfig;
		private readonly RequestContext requestContext;
		private readonly EntitiesRepository entitiesRepository;
		private readonly UrlProvider urlProvider;
		private readonly IAuthorizationService authorizationService;
		private readonly CustomerAccountRepository customerAccountRepository;
		private readonly IOptions<SealCertificateConfig> sealCertificateConfig;
		private readonly ISerproService serproService;
		private readonly IAmpliaHelperService ampliaHelperService;
		private readonly IJobScheduler jobScheduler;
		private readonly ITimeProvider timeProvider;
		private readonly IHttpClientFactory httpClientFactory;
		private readonly ReportsService reportsService;
		private readonly INorletraPSBioService norletraPSBioService;
		private readonly IOptions<NorletraPSBioConfig> norletraPSBioConfig;
		private readonly IStringLocalizer<OrderService> localizer;
		private readonly ISerialNumberProvider serialNumberProvider;
		private readonly IOptions<RfbQueryConfig> rfbQueryConfig;
		private readonly OrderNumberProvider orderNumberProvider;
		private readonly CertificateFormatServiceProvider certificateFormatServiceProvider;
		private readonly RT.Comb.ICombProvider combProvider;
		private readonly AdssService adssService;
		private readonly IFlavourService flavourService;
		private readonly IServiceProvider serviceProvider;
		private readonly WebhookService webhookService;
		private readonly IOptions<SafConfig> safConfig;
		private readonly ISafService safService;
		private readonly RegistrationAgentRepository registrationAgentRepository;
		private readonly GeolocationService geolocationService;
		private readonly IOptions<AppAmpliaOptions> appAmpliaOptions;
		private readonly IRestBioService restBioService;
		private readonly DocumentValidationService documentValidationService;
		private readonly DocumentValidationRepository documentValidationRepository;
		private readonly IOptions<VideoIdentificationConfig> videoIdentificationConfig;
		private readonly ExternalBlobStorage externalBlobStorage;
		private readonly VideoconferenceRecordingRepository videoconferenceRecordingRepository;
		private readonly OrderValidationQueueService orderValidationQueue;
		/// <summary>
		/// Unlike the other configuration fields, this one is an IOptionsMonitor, whose
		/// CurrentValue follows configuration reloads instead of staying fixed for the instance's
		/// lifetime.
		/// </summary>
		private readonly IOptionsMonitor<OtpConfig> otpConfig;
		private readonly IOptions<GeolocationConfig> geolocationConfig;
		private readonly DeviceService deviceService;
		private readonly NorletraPSBioReportGenerator norletraPSBioReportGenerator;
		private readonly IOptions<AlertConfig> alertConfig;
		private readonly OrderTransactionService orderTransactionService;
		private readonly ITrustArbitratorService trustArbitratorService;
		private readonly IOrderOtpService orderOtpService;
		private readonly IdentifierEmailAddressService identifierEmailAddressService;
		private readonly IOptions<SerproOptions> serproOptions;
		private readonly PepService pepService;
		private readonly EventAnonymizationService eventAnonymizationService;

		/// <summary>
		/// Stores every injected dependency in its matching field and does nothing else: no null
		/// checks and no calls, so building the service has no side effects.
		/// </summary>
		public OrderService(OrderRepository orderRepository, RegistrationAuthorityRepository registrationAuthorityRepository, BusinessService business, ModelConverter mc, AppDbContext dbContext, BlobStorage blobStorage, IAmpliaService ampliaService,
			CertificateTypeService certificateTypeService, HolderTypeService holderTypeService, HolderFileTypeService holderFileTypeService, HolderRepository holderRepository, HolderService holderService, IAccessTicketProvider accessTicketProvider,
			IDocumentGenerator documentGenerator,IDataProtectionProvider dataProtectionProvider, IOptions<OrderConfig> orderConfig, OrderQueueService orderQueue, IssueKeyGenerator issueKeyGenerator, IOptions<GeneralConfig> generalConfig, IOptions<AppGeneralConfig> appConfig,
			FileNamesProvider fileNames, OrderNumberProvider orderNumberProvider, CertificateFormatServiceProvider certificateFormatServiceProvider, RT.Comb.ICombProvider combProvider,
			NotificationRepository notificationRepository, ILogger<OrderService> logger, ApiSessionProvider apiSessionProvider, QuizService quizService, IOptions<JitsiConfig> jitsiConfig, RequestContext requestContext, EntitiesRepository entitiesRepository, UrlProvider urlProvider, IAuthorizationService authorizationService,
			CustomerAccountRepository customerAccountRepository, IOptions<SealCertificateConfig> sealCertificateConfig, ISerproService serproService, IAmpliaHelperService ampliaHelperService, IJobScheduler jobScheduler, ITimeProvider timeProvider, IHttpClientFactory httpClientFactory,
			ReportsService reportsService, INorletraPSBioService norletraPSBioService, IOptions<NorletraPSBioConfig> norletraPSBioConfig, IStringLocalizer<OrderService> localizer, ISerialNumberProvider serialNumberProvider, 
			IOptions<RfbQueryConfig> rfbQueryConfig, AdssService adssService, IFlavourService flavourService, IServiceProvider serviceProvider,
			WebhookService webhookService, IOptions<SafConfig> safConfig, ISafService safService, RegistrationAgentRepository registrationAgentRepository, GeolocationService geolocationService, IOptions<AppAmpliaOptions> appAmpliaOptions, IRestBioService restBioService, 
			DocumentValidationService documentValidationService, DocumentValidationRepository documentValidationRepository, IOptions<VideoIdentificationConfig> videoIdentificationConfig, ExternalBlobStorage externalBlobStorage, VideoconferenceRecordingRepository videoconferenceRecordingRepository,
			OrderValidationQueueService orderValidationQueue, IOptionsMonitor<OtpConfig> otpConfig, IOptions<GeolocationConfig> geolocationConfig, DeviceService deviceService, NorletraPSBioReportGenerator norletraPSBioReportGenerator, IOptions<AlertConfig> alertConfig,
			OrderTransactionService orderTransactionService, ITrustArbitratorService trustArbitratorService, IOrderOtpService orderOtpService, IdentifierEmailAddressService identifierEmailAddressService, IOptions<SerproOptions> serproOptions, PepService pepService, EventAnonymizationService eventAnonymizationService)
		{
			this.orderRepository = orderRepository;
			this.registrationAuthorityRepository = registrationAuthorityRepository;
			this.business = business;
			this.mc = mc;
			this.dbContext = dbContext;
			this.blobStorage = blobStorage;
			this.ampliaService = ampliaService;
			this.certificateTypeService = certificateTypeService;
			this.holderTypeService = holderTypeService;
			this.holderFileTypeService = holderFileTypeService;
			this.holderRepository = holderRepository;
			this.holderService = holderService;
			this.accessTicketProvider = accessTicketProvider;
			this.documentGenerator = documentGenerator;
			this.dataProtectionProvider = dataProtectionProvider;
			this.orderConfig = orderConfig;
			this.orderQueue = orderQueue;
			this.issueKeyGenerator = issueKeyGenerator;
			this.generalConfig = generalConfig;
			this.appConfig = appConfig;
			this.fileNames = fileNames;
			this.orderNumberProvider = orderNumberProvider;
			this.certificateFormatServiceProvider = certificateFormatServiceProvider;
			this.combProvider = combProvider;
			this.notificationRepository = notificationRepository;
			this.logger = logger;
			this.apiSessionProvider = apiSessionProvider;
			this.quizService = quizService;
			this.jitsiConfig = jitsiConfig;
			this.requestContext = requestContext;
			this.entitiesRepository = entitiesRepository;
			this.urlProvider = urlProvider;
			this.authorizationService = authorizationService;
			this.customerAccountRepository = customerAccountRepository;
			this.sealCertificateConfig = sealCertificateConfig;
			this.serproService = serproService;
			this.ampliaHelperService = ampliaHelperService;
			this.jobScheduler = jobScheduler;
			this.timeProvider = timeProvider;
			this.httpClientFactory = httpClientFactory;
			this.reportsService = reportsService;
			this.norletraPSBioService = norletraPSBioService;
			this.norletraPSBioConfig = norletraPSBioConfig;
			this.localizer = localizer;
			this.serialNumberProvider = serialNumberProvider;
			this.rfbQueryConfig = rfbQueryConfig;
			this.adssService = adssService;
			this.flavourService = flavourService;
			this.serviceProvider = serviceProvider;
			this.webhookService = webhookService;
			this.safConfig = safConfig;
			this.safService = safService;
			this.registrationAgentRepository = registrationAgentRepository;
			this.geolocationService = geolocationService;
			this.appAmpliaOptions = appAmpliaOptions;
			this.restBioService = restBioService;
			this.documentValidationService = documentValidationService;
			this.documentValidationRepository = documentValidationRepository;
			this.videoIdentificationConfig = videoIdentificationConfig;
			this.externalBlobStorage = externalBlobStorage;
			this.videoconferenceRecordingRepository = videoconferenceRecordingRepository;
			this.orderValidationQueue = orderValidationQueue;
			this.otpConfig = otpConfig;
			this.geolocationConfig = geolocationConfig;
			this.deviceService = deviceService;
			this.norletraPSBioReportGenerator = norletraPSBioReportGenerator;
			this.alertConfig = alertConfig;
			this.orderTransactionService = orderTransactionService;
			this.trustArbitratorService = trustArbitratorService;
			this.orderOtpService = orderOtpService;
			this.identifierEmailAddressService = identifierEmailAddressService;
			this.serproOptions = serproOptions;
			this.pepService = pepService;
			this.eventAnonymizationService = eventAnonymizationService;
		}
		
		[SuppressMessage("ReSharper", "BadControlBracesIndent")]
		public async Task<OrderCreateResponse> CreateAsync<TParams>(RegistrationAuthority ra, CertificateFormats format, OrderCreateRequest<TParams> request)
			where TParams : CreateOrderParameters
		{
			// Fields missing for video identification are recorded through AddModelError instead
			// of being thrown at once. EnsureValidModel below is the single point where these
			// errors are checked, before any lookup or entity creation.
			if (request.IssueType == IssueTypes.VideoIdentification)
			{
				if (request.HolderType == null)
				{
					business.AddModelError(nameof(request.HolderType), "Holder type is required for issue type video identification");
				}

				if (request.Contact == null)
				{
					business.AddModelError(nameof(request.Contact), "Contact is required for issue type video identification");
				}		
			}
			// Online issuance needs a holder type, a contact and an address. All missing fields
			// are recorded at once, so a request lacking all three gets three model errors, not
			// one.
			if (request.IssueType == IssueTypes.OnlineIssuance)
			{
				if (request.HolderType == null)
				{
					business.AddModelError(nameof(request.HolderType), "Holder type is required for issue type online issuance");
				}				
				if (request.Contact == null)
				{
					business.AddModelError(nameof(request.Contact), "Contact is required for issue type online issuance");
				}
				if (request.Address == null)
				{
					business.AddModelError(nameof(request.Address), "Address is required for issue type online issuance");
				}
				// Online issuance rejects StartValidation as a model error, while video
				// identification rejects it later with an ApiException, so the two cases reach the
				// caller in different forms.
				if (request.StartValidation)
				{
					business.AddModelError(nameof(request.StartValidation), "Validation cannot be started for issue type online issuance");
				}			
			}
			business.EnsureValidModel();
			// Only agents of type User are subject to this switch. Any other agent kind goes on
			// whatever AllowUserCreateOrder holds.
			if (requestContext.Agent is User && !orderConfig.Value.AllowUserCreateOrder)
			{
				throw new ApiException(ErrorCodes.Disabled, "Order creation is disabled for users");
			}
			
			// The type is looked up within the RA's certification authority, and the result must
			// pass EnsureEnabled before any other check uses it.
			CertificateType type = (await certificateTypeService.GetAsync(request.CertificateType, ra.CertificationAuthority.Id)).EnsureEnabled();
			if (request.IssueType == IssueTypes.VideoConference && !type.AllowVideoConference)
			{
				throw new ApiException(ErrorCodes.CertificateTypeArgument,
					$"Certificate type {type.Name} ({type.Id}) does not allow video conference");
			}

			if (type.CertificationAuthorityId != ra.CertificationAuthorityId)
			{
				// double check anyway
				throw new ApiException(ErrorCodes.CertificateTypeNotFound,
					$"Certificate type {type.Name} ({type.Id}) is from CA {type.CertificationAuthorityId} but the RA {ra.Name} ({ra.Id}) is from CA {ra.CertificationAuthorityId}");
			}

			// The format comes from the caller separately from the type. A type whose Format is
			// Brazil therefore cannot be used in a request handled under a different format value.
			if (type.Format != format)
			{
				throw new ApiException(ErrorCodes.InvalidArgument,
					$"Certificate type {type.Name} ({type.Id}) mandates format {type.Format} but an order with format {format} was given");
			}

			// Unroutable is refused explicitly here, since no later branch handles it.
			if (request.IssueType == IssueTypes.Unroutable)
			{
				throw new ApiException(ErrorCodes.InvalidIssueTypeArgument, $"Invalid issue type {request.IssueType}");
			}

			// The type permission is checked before the global switch, so a type without video
			// identification reports the type error even when the feature is off everywhere.
			if (request.IssueType == IssueTypes.VideoIdentification && !type.AllowVideoIdentification)
			{
				throw new ApiException(ErrorCodes.CertificateTypeDoesNotAllowVideoIdentification,
					$"Certificate type {type.Name} ({type.Id}) does not allow video identification");
			}

			if (!videoIdentificationConfig.Value.Enabled && request.IssueType == IssueTypes.VideoIdentification)
			{
				throw new ApiException(ErrorCodes.VideoIdentificationNotEnabled, "Video identification is not enabled");
			}

			// For online issuance the application switch is checked before the type permission,
			// the reverse of the video identification order above.
			if (request.IssueType == IssueTypes.OnlineIssuance)
			{
				if (!appConfig.Value.OnlineIssuanceEnabled)
				{
					throw new ApiException(ErrorCodes.OnlineIssuanceNotEnabled, "Online issuance is not enabled");
				}
				
				if (!type.AllowOnlineIssuance)
				{
					throw new ApiException(ErrorCodes.CertificateTypeDoesNotAllowOnlineIssuance,
						$"Certificate type {type.Name} ({type.Id}) does not allow online issuance");
				}
			}

			if (request.StartValidation && request.IssueType == IssueTypes.VideoIdentification)
			{
				// video identification doesn't start validation upon creation 
				throw new ApiException(ErrorCodes.IssueTypeCannotStartValidation,
					$"Issue type {request.IssueType} does not allow to start validation");
			}

			// A video conference needs the Jitsi settings to be configured. This case reuses the
			// VideoIdentificationNotEnabled error code.
			if (!jitsiConfig.Value.IsConfigured() && request.IssueType == IssueTypes.VideoConference)
			{
				throw new ApiException(ErrorCodes.VideoIdentificationNotEnabled, "Video conference is not configured");
			}

			//check holder type validity before creating any other entity
			HolderType? holderType = null;
			// A holder type is optional here except for the issue types required above. When one
			// is given, it must be enabled in the RA's CA and allowed by the certificate type.
			if (request.HolderType != null)
			{
				holderType = (await holderTypeService.GetAsync(request.HolderType, ra.CertificationAuthority.Id)).EnsureEnabled();
				ensureHolderTypeIsAllowed(type, holderType);
			}

			// The requested validity is checked against the certificate type before any order
			// exists, so a rejected period leaves nothing behind.
			Period requestPeriod = new Period(request.Validity);
			ensureValidityIsAllowed(type, requestPeriod);

			// The context is null for every format except Brazil. It is passed only to
			// CreateOrderAsync before being read near the end, so any data it carries comes from
			// that call.
			var context = createOrderCreationContext(format);
			Order order = await certificateFormatServiceProvider.GetService(format).CreateOrderAsync(request.Parameters, type, context);
			// This check needs the built order, because it looks at the order the format service
			// produced, not at the raw request.
			await ensureIssueTypeAllowedForHolderAsync(order, request.IssueType);
			await initOrderAsync(order, request.Number, request.SaleNumber);
			order.ValidityPeriod = requestPeriod;

			order.PaymentType = request.PaymentType;
			order.IssueType = request.IssueType;
			// ExternalVideoConferenceUrl is kept only for video conference orders with a non-empty
			// value; for any other issue type it is silently ignored.
			if (request.IssueType == IssueTypes.VideoConference && !string.IsNullOrEmpty(request.ExternalVideoConferenceUrl)) 
			{
				order.ExternalVideoConferenceUrl = request.ExternalVideoConferenceUrl;
			}
			await fillContactsAsync(order, request.Contact, true);
			
			if (request.Address != null)
			{
				order.Holder.FillAddress(request.Address);
			}

			order.Holder.IsPristine = true;// created through api: initialize as pristine

			// StartValidation takes priority in this chain. It cannot clash with video
			// identification or online issuance, since both combinations were rejected earlier.
			// The user who starts validation becomes the validation agent, after the
			// self-operation check.
			if (request.StartValidation)
			{
				checkSelfOperation(order, requestContext.GetUserAgent());
				order.ValidationAgent = requestContext.GetUserAgent();
				await SetStatusAsync(order, OrderStatus.PendingValidation, true);
			}
			else if (request.IssueType == IssueTypes.VideoIdentification)
			{
				await SetStatusAsync(order, OrderStatus.WaitingVideoIdentification, true);
			}
			else if (request.IssueType == IssueTypes.OnlineIssuance)
			{
				// Online issuance orders get their issue keys filled right away. The returned
				// value is not used here.
				await SetStatusAsync(order, OrderStatus.WaitingOnlineIssuance, true);
				fillAndGetOrdersIssueKeys(order);
			}
			else
			{
				await SetStatusAsync(order, OrderStatus.Info, true);
			}

			order.Type = type;
			order.RegistrationAuthority = ra;

			// AddAsync only starts tracking the order in the EF Core context; nothing is written
			// until UpdateAndSaveOrderAsync runs below.
			await dbContext.Orders.AddAsync(order);
			entitiesRepository.AddEvent(requestContext.Agent, EventTypes.OrderCreated, order);

			// A ValidationRequested event is added next to OrderCreated only when validation
			// starts on creation.
			if (request.StartValidation)
			{
				entitiesRepository.AddEvent(requestContext.Agent, EventTypes.ValidationRequested, order);
			}

			if (holderType != null)
			{
				order.HolderType = holderType;
			}

			// The switch sets at most one notification. Issue types with no matching case, or
			// Token and VideoConference with holder email validation off, get none.
			Notification? notification = null;
			bool preValidationAvailable = false;
			
			switch (request.IssueType)
			{
				// The `is true` and `is not true` patterns treat a missing VideoIdentification
				// block or a null UseApiIntegration as false. Such a request falls into the email
				// notification branch, not the API integration branch.
				case IssueTypes.VideoIdentification when request.VideoIdentification?.UseApiIntegration is true:
					order.VideoIdentificationUsingApiIntegration = true;
					break;
				// Without API integration the holder is reached by a video identification email
				// instead of a link in the response.
				case IssueTypes.VideoIdentification when request.VideoIdentification?.UseApiIntegration is not true:
					notification = createOrderNotification(order, NotificationTypes.VideoIdentificationNotificationEmail, EventTypes.VideoIdentificationNotificationEmailRequested);
					break;
				case IssueTypes.OnlineIssuance:
					notification = createOrderNotification(order, NotificationTypes.OnlineIssuanceNotificationEmail, EventTypes.OnlineIssuanceNotificationEmailRequested);
					break;
				// The when clause applies to both Token and VideoConference. With the setting off,
				// neither gets a holder email validation instruction.
				case IssueTypes.Token or IssueTypes.VideoConference when orderConfig.Value.HolderEmailValidationEnabled:
				{
					// Without a holder email the instruction is skipped and only logged.
					// preValidationAvailable then stays false, so the response carries no
					// pre-validation link.
					if (string.IsNullOrEmpty(request.Contact?.EmailAddress))
					{
						logger.LogInformation(EventIds.HolderEmailValidationInstructionEmailSkipped, "Order create request for {OrderNumber} with holder email validation and without EmailAddress in the body. " +
						                                                                              "Instruction email will be skipped", order.Number);
					}
					else
					{
						notification = createOrderNotification(order, NotificationTypes.HolderEmailValidationInstruction, EventTypes.HolderEmailValidationInstructionRequested);
						preValidationAvailable = true;
					}

					break;
				}
			}

			// The cast assumes that the Brazil format service returned a BrazilOrder; any other
			// order type would throw InvalidCastException here.
			if (context is BrazilOrderCreationContext brazilContext)
			{
				await processBrazilOrderCreationDataAsync((BrazilOrder)order, brazilContext);
			}
			
			// The Brazil data is applied first, so its records and events are part of this single
			// save together with the order.
			await UpdateAndSaveOrderAsync(order);
			
			// The notification is enqueued only after UpdateAndSaveOrderAsync returns. If saving
			// throws, no notification job is scheduled.
			if (notification != null)
			{
				notification.Enqueue(jobScheduler);
			}
			
			OrderCreateResponse resp = new OrderCreateResponse()
			{
				Id = order.Id,
				Number = order.Number,
			};

			// With API integration the response carries a pre-authorized holder link built from
			// the site URI and the token of a newly created issuer session. The session's first
			// value is discarded.
			if (request.IssueType == IssueTypes.VideoIdentification && order.VideoIdentificationUsingApiIntegration)
			{
				(_, string contractedTenantToken) = apiSessionProvider.CreateIssuerSession(order);

				resp.VideoIdentification = new()
				{
					VideoIdentificationHolderPreAuthorizedUrl = Util.GetOrderVideoIdentificationLink(generalConfig.Value.GetSiteUri().ToString(), contractedTenantToken)
				};			
			}

			// This is only true when a holder email validation instruction was created above.
			if (preValidationAvailable)
			{
				resp.PreValidation = createPreValidationLink(order);
			}
			
			return resp;
		}

		/// <summary>
		/// Only the Brazil format gets a context object. Every other format passes null to
		/// CreateOrderAsync and skips the Brazil step in CreateAsync.
		/// </summary>
		private OrderCreationContext? createOrderCreationContext(CertificateFormats format)
		{
			return format switch
			{
				CertificateFormats.Brazil => new BrazilOrderCreationContext(),
				_ => null
			};
		}

		/// <summary>
		/// The two steps are independent. The CPF data is saved only when present, and the approval
		/// event is added only when RfbQueryApproved is set.
		/// </summary>
		private async Task processBrazilOrderCreationDataAsync(BrazilOrder order, BrazilOrderCreationContext context)
		{
			if (context.CpfExistsData != null)
			{
				await SaveCpfExistsDataAsync(order, context.CpfExistsData);
			}

			if (context.RfbQueryApproved)
			{
				entitiesRepository.AddEvent(requestContext.Agent, EventTypes.CpfQueryApproved, order);
			}
		}

		/// <summary>
		/// The agent defaults to null, and isSelfOperationDenied makes the decision. CreateAsync
		/// passes the current user agent, who would otherwise become the validation agent of the
		/// order.
		/// </summary>
		private void checkSelfOperation(Order order, Agent? agent = null)
		{
			if (isSelfOperationDenied(order, agent))
			{
				throw new ApiException(ErrorCodes.SelfOperationDenied, "Self operation denied (cannot act upon order for yourself)");
			}
		}
	}
}
