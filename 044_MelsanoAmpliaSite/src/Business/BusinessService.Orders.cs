/*
 * Handles the order workflow of the business service: creating, updating, unlocking, loading,
 * soft-deleting orders and sending their issue links by email or SMS, plus a few subscription,
 * webhook and template helpers. Creation and the parameter-based update share one path: the two
 * private helpers resolve the CA and template and check that they belong to the subscription, the
 * template's rules are checked against the request, and the certificate formatter fills, validates
 * and derives the common fields. The results are then written onto the order entity, an event is
 * added and the repository saves. Orders with a CertificateId are rejected by the generic update,
 * delete and both send methods.
 */
using System.Security.Cryptography;
using Grant.Id.Api.Models;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Authorization;
using Melsano.Amplia.Api.CertificateFormatting;
using Melsano.Amplia.Api.Orders;
using Melsano.Amplia.Api.Subscriptions;
using Melsano.Amplia.Api.Users;
using Melsano.Amplia.Api.Webhooks;
using Melsano.Amplia.Site.CertificateFormatting;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Entities;
using Melsano.Amplia.Site.ParentIntegration;
using Melsano.Amplia.Site.Services;
using Melsano.Spa.Engine.Business;
using Melsano.Spa.Engine;
using Melsano.Pki;
using Melsano.Commons.SmsSender;
using UserModel = Melsano.Amplia.Api.Users.UserModel;

namespace Melsano.Amplia.Site.Business;

/// <summary>
/// Class to handle the business logic
/// </summary>
public partial class BusinessService : EngineBusinessService<EntitiesRepository, AppDbContext, RoleAuthorizationService, SubscriptionMapper, SubscriptionCache, MailFormatter, ModelConverter, ParentIntegrationHelper, Subscription, Agent, User, Entities.Application, SubscriptionAccess, ApplicationKey, SubscriptionData, SubscriptionModel, UserData, UserModel, AuthorizationData, RootAuthorizationData, SubscriptionAccessModel, SubscriptionAccessDetailedModel, EventTypes, EntityTypes, ErrorCodes, Roles, RootRoles, Permissions, BlobStorageFolders>
{
	/// <summary>
	/// Creates an order.
	/// </summary>
	/// <exception cref="ApiException">An error occurred while creating the order</exception>
	public async Task<Entities.Order> CreateOrderAsync(BaseCreateOrderRequest2 request, CertificateParameters certificateParams, Entities.User? subjectUser = null)
	{
		// Runs before anything else because RequestSubscription is dereferenced with ! further
		// down.
		EnsureNormalSubscriptionSpecified();

		// Turns a relative Validity into an absolute end when no explicit ValidityEnd was sent.
		// For example, with no ValidityStart and a Validity of 365 days, the end becomes now plus
		// 365 days. An explicit ValidityEnd is never overwritten, and with neither value set it
		// stays null.
		request.ValidityEnd ??= (request.Validity is not null) ? (request.ValidityStart ?? timeProvider.Now) + request.Validity.Value : null;

		// Uses the request's CAId, or else the agent's default CA; the helper throws if the CA's
		// key is from another subscription.
		Entities.CA ca = await getCAForOrderCreateOrUpdateAsync(request.CAId, RequestSubscription!.Value.NormalSubscriptionId);

		// Null here means no template: the request sent Guid.Empty, or it sent no id and the agent
		// has no default template.
		Entities.Template? template = await getTemplateForOrderCreateOrUpdateAsync(request.TemplateId, RequestSubscription!.Value.NormalSubscriptionId);

		CertificateKinds kind;
		CertificateFormats format;

		// Without a template the request alone decides the kind and the format comes from the
		// parameters, so both Kind and an end date are mandatory.
		if (template is null)
		{
			if (request.Kind is null)
				throw new ApiException(ErrorCodes.RequestOrderWithoutTemplateMissingKind, "To create an order without specifying a template, you must fill the Kind field");

			if (request.ValidityEnd is null)
				throw new ApiException(ErrorCodes.RequestOrderMissingValidityEnd, "To create an order without specifying a template, you must fill the ValidityEnd field");

			kind = request.Kind.Value;
			format = certificateParams.Format;
		}
		else
		{
			// With a template, its format and kind take over; a Kind in the request is accepted
			// only if it matches the template's kind.
			if (template.Format != certificateParams.Format)
				throw new ApiException(ErrorCodes.RequestOrderTemplateFormatMismatch, $"Cannot create an order for {certificateParams.Format} certificate based on template {template.Name} ({template.Id}) because it only issues {template.Format} certificates");

			if (request.Kind is not null && request.Kind.Value != template.Kind)
				throw new ApiException(ErrorCodes.RequestOrderCAKindMismatch, $"Cannot create an order for {request.Kind.Value} certificate based on template {template.Name} ({template.Id}) because it only issues {template.Kind} certificates");

			// This also catches an end that was derived from Validity above, since that sets
			// ValidityEnd too.
			if (request.ValidityEnd is not null && !template.AllowCustomValidity)
				throw new ApiException(ErrorCodes.RequestOrderForbidsCustomValidity, $"The template {template.Name} ({template.Id}) forbids the specification of a custom validity");

			// ValidityEnd stays null on the order in this case, so the template must carry a
			// default Validity.
			if (request.ValidityEnd is null)
			{
				if (template.Validity is null)
					throw new ApiException(ErrorCodes.RequestOrderMissingValidityEnd, $"The template {template.Name} ({template.Id}) does not specify a default validity, therefore you must fill the {nameof(BaseCreateOrderRequest2.ValidityEnd)} field");
			}

			kind = template.Kind;
			format = template.Format;
		}

		// Check if the kind of certificate of the requested CA is the same as the certificate data
		if (ca.Kind != kind)
			throw new ApiException(ErrorCodes.RequestOrderCAKindMismatch, $"Cannot create an order for {kind} certificate on CA {ca.Name} ({ca.Id}) because it only issues {ca.Kind} certificates");

		// A pending-approval order needs a start strictly after now; a start equal to the current
		// time is rejected.
		if (request.IssuePendingApproval)
		{
			if (request.ValidityStart == null)
				throw new ApiException(ErrorCodes.RequestOrderMissingValidityStartIssuePendingApproval, "The validity start must be specified to create an order for a certificate pending approval");

			if (timeProvider.Now >= request.ValidityStart)
				throw new ApiException(ErrorCodes.RequestOrderInvalidValidityStartIssuePendingApproval, "The validity start must necessarily be in the future to create an order for a certificate pending approval");
		}

		// The formatter is picked by the parameters' format, which equals format in both branches:
		// the template branch checked it and the other branch copied it.
		ICertificateFormatter formatter = certificateFormatterProvider.GetCertificateFormatter(certificateParams.Format);

		// The decoded certificate fills certificateParams in place before validation, so the
		// copied values still go through ValidateOrder.
		if (request.CopyFromCertificate is not null)
		{
			PKCertificate certificate = Util.DecodeExternalCertificate(request.CopyFromCertificate);
			formatter.FillFromCertificate(certificateParams, certificate);
		}

		TemplateParameters? templateParams = template?.GetParameters();

		// Only the normalized result is used from here on, both to derive the common fields and to
		// be stored on the order.
		var normalizedCertificateParams = formatter.ValidateOrder(certificateParams, templateParams);

		// The result is used directly, without await, as the source of the order's searchable
		// columns.
		var commonParameters = formatter.GetCommonParametersAsync(normalizedCertificateParams, templateParams);

		// Builds the new order under the request's normal subscription; a null ValidityStart or
		// ValidityEnd is stored as it is.
		var order = new Entities.Order
		{
			Id = combProvider.Create(),
			SubscriptionId = RequestSubscription!.Value.NormalSubscriptionId,
			DateCreated = timeProvider.Now,
			Kind = kind,
			Format = format,
			ValidityEnd = request.ValidityEnd,
			Alias = commonParameters.Alias,
			CertificateType = commonParameters.CertificateType,
			SubjectIdentifier = commonParameters.SubjectIdentifier,
			SubjectDisplayName = commonParameters.SubjectDisplayName,
			EmailAddress = commonParameters.EmailAddress,
			PhoneNumber = commonParameters.PhoneNumber,
			Keywords = Util.NormalizeKeywords(commonParameters.Keywords),
			CA = ca,
			Template = template,
			SubjectUser = subjectUser,
			ValidityStart = request.ValidityStart,
			IssuePendingApproval = request.IssuePendingApproval,
			SerialNumber = request.SerialNumber,
			DigestAlgorithm = request.DigestAlgorithm?.ToPki()
		};

		// Stores the normalized format-specific parameters on the order alongside the flat columns
		// set above.
		order.SetParameters(normalizedCertificateParams);

		// Set certificate policies
		var policies = new List<CertificatePolicyModel>();
		// The single-policy fields go first, then the Policies list. For example, PolicyOid A with
		// Policies [B, C] gives PolicyOid A and AdditionalPolicies [B, C], while no PolicyOid with
		// Policies [B] gives PolicyOid B and AdditionalPolicies unset.
		if (!String.IsNullOrEmpty(request.PolicyOid))
		{
			policies.Add(new CertificatePolicyModel
			{
				Oid = request.PolicyOid,
				StatementUrl = request.PolicyStatementUrl,
				UserNotices = request.PolicyUserNotices,
			});
		}

		if (request.Policies != null)
		{
			policies.AddRange(request.Policies);
		}

		if (policies.Any())
		{
			var firstPolicy = policies.First();
			order.PolicyOid = firstPolicy.Oid;
			order.PolicyStatementUrl = firstPolicy.StatementUrl;
			order.PolicyUserNotices = firstPolicy.UserNotices;

			// AdditionalPolicies is only assigned when there is more than one policy; otherwise it
			// keeps its initial value.
			if (policies.Count > 1)
			{
				order.AdditionalPolicies = policies.Skip(1).ToList();
			}
		}

		// The secret comes from a cryptographic generator and is hex-encoded, so its text is twice
		// Constants.OrderSecretBinaryLength characters long; SendIssueSmsAsync builds its link
		// from it.
		var rng = RandomNumberGenerator.Create();
		var secretBytes = new byte[Constants.OrderSecretBinaryLength];
		rng.GetBytes(secretBytes);
		order.Secret = Util.ConvertToHexString(secretBytes);

		// The entity and its OrderCreated event are both added before the single SaveChangesAsync,
		// so they are saved together.
		EntitiesRepository.AddEntity(order);

		addEvent(EventTypes.OrderCreated, order);

		await EntitiesRepository.SaveChangesAsync();

		return order;
	}
	
	/// <summary>
	/// Re-applies full certificate parameters to an unfulfilled order. The order's Format and Kind
	/// are fixed at creation, so the new CA, template and parameters must match them. With whatIf
	/// set, the method ends by throwing SimulationCompletedException instead of saving.
	/// </summary>
	public async Task UpdateOrderAsync<TParams>(Entities.Order order, UpdateOrderRequest<TParams> request, Entities.User? subjectUser = null, bool whatIf = false)
		where TParams : CertificateParameters
	{

		if (order.CertificateId is not null)
			throw new ApiException(ErrorCodes.OrderAlreadyFulfilled, $"The order {order.Id} ({order.Alias}) has already been fulfilled and therefore cannot be updated");

		// The format cannot change on update; the formatter chosen below relies on the order and
		// the parameters agreeing.
		if (order.Format != request.Parameters.Format)
			throw new ApiException(ErrorCodes.RequestOrderTemplateFormatMismatch, $"Cannot update order {order.Id} ({order.Alias}), originally created with format {order.Format}, with parameters of format {request.Parameters.Format}");

		Entities.CA ca = await getCAForOrderCreateOrUpdateAsync(request.CAId, order.SubscriptionId);

		if (ca.Kind != order.Kind)
			throw new ApiException(ErrorCodes.RequestOrderCAKindMismatch, $"Cannot change the CA of order {order.Id} ({order.Alias}), which is for a {order.Kind} certificate, to CA {ca.Name} ({ca.Id}) because it only issues {ca.Kind} certificates");


		// The same template rules as creation, except that the kind is taken from the existing
		// order rather than the request.
		Entities.Template? template = await getTemplateForOrderCreateOrUpdateAsync(request.TemplateId, order.SubscriptionId);
		if (template is null)
		{
			if (request.ValidityEnd is null)
				throw new ApiException(ErrorCodes.RequestOrderMissingValidityEnd, "To update an order without specifying a template, you must fill the ValidityEnd field");
		}
		else
		{
			if (template.Format != request.Parameters.Format)
				throw new ApiException(ErrorCodes.RequestOrderTemplateFormatMismatch, $"Cannot update an order for {request.Parameters.Format} certificate based on template {template.Name} ({template.Id}) because it only issues {template.Format} certificates");

			if (template.Kind != order.Kind)
				throw new ApiException(ErrorCodes.RequestOrderCAKindMismatch, $"Cannot update an order for {order.Kind} certificate based on template {template.Name} ({template.Id}) because it only issues {template.Kind} certificates");

			if (request.ValidityEnd is not null && !template.AllowCustomValidity)
				throw new ApiException(ErrorCodes.RequestOrderForbidsCustomValidity, $"The template {template.Name} ({template.Id}) forbids the specification of a custom validity");

			if (request.ValidityEnd is null)
			{
				if (template.Validity is null)
					throw new ApiException(ErrorCodes.RequestOrderMissingValidityEnd, $"The template {template.Name} ({template.Id}) does not specify a default validity, therefore you must fill the {nameof(BaseCreateOrderRequest2.ValidityEnd)} field");
			}
		}

		// Picked by order.Format, which equals request.Parameters.Format because of the check
		// above.
		ICertificateFormatter formatter = certificateFormatterProvider.GetCertificateFormatter(order.Format);

		if (request.CopyFromCertificate is not null)
		{
			PKCertificate certificate = Util.DecodeExternalCertificate(request.CopyFromCertificate);
			formatter.FillFromCertificate(request.Parameters, certificate);
		}

		TemplateParameters? templateParams = template?.GetParameters();

		CertificateParameters normalizedParams = formatter.ValidateOrder(request.Parameters, templateParams);

		CertificateCommonParameters commonParameters = formatter.GetCommonParametersAsync(normalizedParams, templateParams);

		// Replaces rather than merges: a null ValidityEnd or an omitted subjectUser clears the
		// stored value, and the same goes for the template.
		order.ValidityEnd = request.ValidityEnd;
		order.Alias = commonParameters.Alias;
		order.CertificateType = commonParameters.CertificateType;
		order.SubjectIdentifier = commonParameters.SubjectIdentifier;
		order.SubjectDisplayName = commonParameters.SubjectDisplayName;
		order.EmailAddress = commonParameters.EmailAddress;
		order.PhoneNumber = commonParameters.PhoneNumber;
		order.Keywords = Util.NormalizeKeywords(commonParameters.Keywords);
		order.CA = ca;
		order.Template = template;
		order.SubjectUser = subjectUser;

		order.SetParameters(normalizedParams);

		addEvent(EventTypes.OrderUpdated, order);

		// In simulation the tracked order has already been changed and the event added;
		// SimulateSaveChangesAsync runs and the exception always follows, so the real save below
		// is never reached.
		if  (whatIf)
		{
			await EntitiesRepository.SimulateSaveChangesAsync();
			throw new SimulationCompletedException();
		}

		await EntitiesRepository.SaveChangesAsync();
	}

	/// <summary>
	/// An explicit id goes through GetCAAsync, while the agent's default goes straight to
	/// GetRequiredCAAsync. Either CA must belong to the required subscription, checked through its
	/// key.
	/// </summary>
	private async Task<Entities.CA> getCAForOrderCreateOrUpdateAsync(Guid? caId, Guid requiredSubscriptionId)
	{
		Entities.CA ca;
		if (caId is not null)
		{
			ca = await GetCAAsync(caId.Value);
		}
		else if (Agent.DefaultCAId is not null)
		{
			ca = await EntitiesRepository.GetRequiredCAAsync(Agent.DefaultCAId.Value);
		}
		else
		{
			throw new ApiException(ErrorCodes.RequestOrderWithoutCANoDefaultCA, $"No CA was specified and the agent has no default CA configured");
		}

		if (ca.Key.SubscriptionId != requiredSubscriptionId)
			throw new ApiException(ErrorCodes.RequestOrderCANotFromSubscription, $"The CA {ca.Name} ({ca.Id}) is not from subscription {requiredSubscriptionId}");

		return ca;
	}

	private async Task<Entities.Template?> getTemplateForOrderCreateOrUpdateAsync(Guid? templateId, Guid requiredSubscriptionId)
	{
		// A non-empty id loads that template, which fails if it is missing or deleted. Guid.Empty
		// means "no template" and skips the agent default. Null falls back to the agent's default
		// template, or to null if there is none.
		var template = templateId switch
		{
			{ } id when id != Guid.Empty => await GetTemplateAsync(templateId.Value),
			{ } => null,
			_ => Agent.DefaultTemplateId is not null ? await EntitiesRepository.GetRequiredTemplateAsync(Agent.DefaultTemplateId.Value) : null
		};

		// A null template passes; only a template that was found is checked for ownership.
		if (template is not null && template.SubscriptionId != requiredSubscriptionId)
			throw new ApiException(ErrorCodes.RequestOrderCANotFromSubscription, $"The template {template.Name} ({template.Id}) is not from subscription {requiredSubscriptionId}");

		return template;
	}

	/// <summary>
	/// Partial edit: only the non-null fields of data are applied, and anything left null keeps its
	/// current value.
	/// </summary>
	public async Task<Entities.Order> UpdateOrderAsync(Entities.Order order, OrderData data)
	{
		// Update the order
		if (data.Name != null)
		{
			order.Alias = data.Name;
		}

		if (data.EmailAddress != null)
		{
			order.EmailAddress = data.EmailAddress;
		}

		if (data.PkiBrazil is not null)
		{
			// An order with no stored parameters gets a new empty PkiBrazil set; an order with
			// PkiBrazil parameters is edited in place; any other format throws.
			var parameters = order.GetParameters();

			switch (parameters)
			{
				case null:
					parameters = new PkiBrazilCertificateParameters();
					break;
				case { Format:CertificateFormats.PkiBrazil }:
					break;
				default:
					throw new ApiException(ErrorCodes.RequestOrderTemplateFormatMismatch, $"The operation cannot be performed because the order {order.Id} is not of certificate format {CertificateFormats.PkiBrazil} (actual order certificate format: {parameters.Format})");
			}

			var pkiBrazilCertificateParams = (PkiBrazilCertificateParameters)parameters;

			if (data.PkiBrazil.Cpf is not null)
				pkiBrazilCertificateParams.Cpf = data.PkiBrazil.Cpf;

			if (data.PkiBrazil.Cnpj is not null)
				pkiBrazilCertificateParams.Cnpj = data.PkiBrazil.Cnpj;

			if (data.PkiBrazil.CompanyName is not null)
				pkiBrazilCertificateParams.CompanyName = data.PkiBrazil.CompanyName;

			// BirthDate arrives as text and is parsed with Util.ParseDateStr before it is stored.
			if (data.PkiBrazil.BirthDate is not null)
				pkiBrazilCertificateParams.BirthDate = Util.ParseDateStr(data.PkiBrazil.BirthDate);

			if (data.PkiBrazil.OabUF is not null)
				pkiBrazilCertificateParams.OabUF = data.PkiBrazil.OabUF;

			if (data.PkiBrazil.OabNumero is not null)
				pkiBrazilCertificateParams.OabNumero = data.PkiBrazil.OabNumero;

			if (data.PkiBrazil.RGEmissor is not null)
				pkiBrazilCertificateParams.RGEmissor = data.PkiBrazil.RGEmissor;

			if (data.PkiBrazil.RGEmissorUF is not null)
				pkiBrazilCertificateParams.RGEmissorUF = data.PkiBrazil.RGEmissorUF;

			if (data.PkiBrazil.RGNumero is not null)
				pkiBrazilCertificateParams.RGNumero = data.PkiBrazil.RGNumero;

			// Writes the edited parameters back; this only happens when a PkiBrazil section was
			// sent.
			order.SetParameters(pkiBrazilCertificateParams);
		}

		addEvent(EventTypes.OrderUpdated, order);

		await EntitiesRepository.SaveChangesAsync();

		return order;
	}

	/// <summary>
	/// Updates an order to remove it from a locked state, which occurs after too many token confirmation failed attempts.
	/// </summary>
	public async Task<Entities.Order> UnlockOrderAsync(Entities.Order order)
	{
		// Clears the lock and zeroes every attempt counter, so the order starts over. No event is
		// added here, unlike the other update methods.
		order.IsLocked = false;
		order.IssueAttempts = 0;
		order.ConfirmAttempts = 0;
		order.ConfirmFailures = 0;

		await EntitiesRepository.SaveChangesAsync();

		return order;
	}

	/// <summary>
	/// Gets an order by its id.
	/// </summary>
	/// <exception cref="ApiException">The entity was not found, or is deleted</exception>
	public async Task<Entities.Order> GetOrderAsync(Guid id)
	{
		// Loaded with tracking, so changes made later by the update and delete methods are written
		// by their SaveChangesAsync calls.
		Entities.Order? order = await EntitiesRepository.GetOrderAsync(id, tracking: true);
		if (order == null)
			throw new ApiException(ErrorCodes.OrderNotFound, $"Order not found: {id}");

		// Deleted orders are reported with their deletion time in the universal sortable format.
		if (order.IsDeleted)
			throw new ApiException(ErrorCodes.OrderAlreadyDeleted, $"The order {order.Id} was deleted on {order.DateDeleted:u}");

		return order;
	}

	/// <summary>
	/// Soft delete: only DateDeleted is set, so GetOrderAsync rejects the order afterwards; the
	/// alias is passed along with the OrderDeleted event.
	/// </summary>
	public async Task DeleteOrderAsync(Entities.Order order)
	{
		if (order.CertificateId is not null)
			throw new ApiException(ErrorCodes.OrderAlreadyFulfilled, $"The order {order.Id} ({order.Alias}) has already been fulfilled and therefore cannot be deleted");

		order.DateDeleted = timeProvider.Now;
		addEvent(EventTypes.OrderDeleted, order, order.Alias);

		await EntitiesRepository.SaveChangesAsync();
	}
	
	/// <summary>
	/// Send an email to the user with a link to issue the certificate
	/// </summary>
	/// <exception cref="ApiException">The order was not found, or the request was invalid</exception>
	public async Task SendIssueEmailAsync(Entities.Order order)
	{
		// The checks run in order: fulfilled, email disabled, then missing address, so the first
		// failing one decides the error.
		if (order.CertificateId is not null)
			throw new ApiException(ErrorCodes.OrderAlreadyFulfilled, $"The order {order.Id} ({order.Alias}) has already been fulfilled");

		if (!EmailConfig.Value.Enabled)
			throw new ApiException(ErrorCodes.EmailSendingDisabled, $"Email sending is currently disabled");

		if (string.IsNullOrEmpty(order.EmailAddress))
		{
			throw new ApiException(ErrorCodes.OrderMissingEmailAddress, $"The order {order.Id} ({order.Alias}) does not have an email address registered");
		}

		// The mail body is built from the order; the subject line is a fixed Portuguese text.
		string message = MailFormatter.FormatCertificateIssue(order);

		await MailSender.SendAsync(order.EmailAddress, "Link para emissão do seu certificado digital", message, true, null);
	}

	/// <summary>
	/// Send an sms to the user phone number with a link to issue the certificate
	/// </summary>
	/// <exception cref="ApiException">The order was not found, or the request was invalid</exception>
	public async Task SendIssueSmsAsync(Entities.Order order, int smsAttemptNumber)
	{
		// The fulfillment and phone checks run before the SMS-enabled check, so an order without a
		// phone fails on that even when SMS is off.
		if (order.CertificateId is not null)
			throw new ApiException(ErrorCodes.OrderAlreadyFulfilled, $"The order {order.Id} ({order.Alias}) has already been fulfilled");

		if (string.IsNullOrEmpty(order.PhoneNumber))
			throw new ApiException(ErrorCodes.OrderMissingPhoneNumber, $"The order {order.Id} ({order.Alias}) does not have a telephone number registered");

		if (!notificationService.IsSmsEnabled())
			throw new ApiException(ErrorCodes.SmsSendingDisabled, "SMS sending is currently disabled");

		// The message carries only the order's secret; smsAttemptNumber is passed through
		// unchanged to the notification service.
		var message = smsFormatter.FormatIssueLink(order.Secret);
		await notificationService.SendSmsMessageAsync(new SmsMessage(order.PhoneNumber, message), smsAttemptNumber);
	}

	/// <summary>
	/// Gets the subscription of the current request.
	/// </summary>
	/// <exception cref="ApiException">No subscription for the request found</exception>
	public async Task<Entities.Subscription> GetRequestSubscriptionAsync()
	{
		EnsureNormalSubscriptionSpecified();

		// Reads the subscription identified by the request's normal subscription id, after the
		// same check used by CreateOrderAsync.
		Entities.Subscription subscription = await EntitiesRepository.GetRequiredSubscriptionAsync(RequestSubscription!.Value.NormalSubscriptionId);

		return subscription;
	}

	public async Task<WebhookSettings> UpdateWebhookSettingsAsync(WebhookSettingsModel webhookSettingsModel)
	{
		var subscription = await GetRequestSubscriptionAsync();

		// The settings are replaced as a whole with a new object, so any field missing from the
		// model is overwritten too.
		subscription.WebhookSettings = new WebhookSettings
		{
			Url = webhookSettingsModel.Url,
			AuthType = webhookSettingsModel.AuthType,
			Secret = webhookSettingsModel.Secret,
			Enabled = webhookSettingsModel.Enabled,
		};

		await EntitiesRepository.SaveChangesAsync();

		return subscription.WebhookSettings;
	}

	/// <summary>
	/// Gets the personal subscription of the specified user. The user will be created if it does not exist.
	/// </summary>
	public async Task<Subscription> GetOrCreatePersonalSubscriptionAsync(string subject)
	{
		// For a known user only the personal subscription is looked up. An unknown subject is
		// first fetched from the GrantId user service and added as a new user; it fails if GrantId
		// has no such user.
		User? user = await EntitiesRepository.GetUserBySubjectAsync(subject);

		Subscription? subscription;
		if (user is not null)
		{
			subscription = await EntitiesRepository.GetUserPersonalSubscriptionAsync(user.Id);
		}
		else
		{
			// Forces a new user to always get a new subscription below.
			subscription = null; // just to make sure no subscription is returned

			UserInfoModel userInfoModel = await this.GrantIdUserService.GetUserAsync(subject) ?? throw new ApiException(ErrorCodes.UserNotFoundInGrantId, $"No user was found with subject {subject}");

			user = new User
			{
				Id = combProvider.Create(),
				Subject = subject,
				Name = userInfoModel.Name,
				EmailAddress = userInfoModel.Email,
				Phone = userInfoModel.Phone,
			};

			// The CPF is read only when a claim name is configured; it takes the first claim with
			// that name, and stays null when there are no claims or none match.
			if (!string.IsNullOrEmpty(OidcConfig.Value.CpfClaim))
			{
				string cpfClaimName = OidcConfig.Value.CpfClaim;
				user.Cpf = userInfoModel.Claims?.FirstOrDefault(c => c.Name == cpfClaimName)?.Value;
			}

			await EntitiesRepository.AddEntityAsync(user);
		}

		// Covers both a new user and an existing user who has no personal subscription yet.
		if (subscription is null)
		{
			subscription = new Subscription
			{
				Id = combProvider.Create(),
				Owner = user
			};
			await EntitiesRepository.AddEntityAsync(subscription);
		}

		// One save commits the new user and subscription together; for a user who already has a
		// subscription, nothing new is added.
		await EntitiesRepository.SaveChangesAsync();

		return subscription;
	}

	/// <summary>
	/// Gets a template by its id.
	/// </summary>
	/// <exception cref="ApiException">The entity was not found, or is deleted</exception>
	public async Task<Entities.Template> GetTemplateAsync(Guid id)
	{
		// Throws when the template is missing or deleted, which is why the template helper's
		// explicit-id branch never returns null.
		Entities.Template? template = await EntitiesRepository.GetTemplateAsync(id);
		if (template == null)
			throw new ApiException(ErrorCodes.TemplateNotFound, $"Template not found: {id}");

		if (template.IsDeleted)
			throw new ApiException(ErrorCodes.TemplateDeleted, $"The template has been deleted: {id}");

		return template;
	}
}
