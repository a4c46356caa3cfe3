/*
 * Part of OrderService that handles the later validation steps of an order: document-validation
 * completion, the issuer's acceptance of video identification terms, cancelling and resetting the
 * biometric (NorletraPSBio) transaction, expert review requests, alert unflagging and the holder's
 * email pre-validation. Several flows are split across two calls: one call issues an OTP session
 * state, and a later call checks that state against the order, purpose and destination through
 * ensureValidOtpSucessSession before it changes anything. Changes are written through
 * UpdateAndSaveOrderAsync or dbContext. Notifications and jobs are enqueued only after that save
 * returns, so a save that throws schedules nothing.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.NorletraPSBio;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Api.Otps;
using Melsano.AmpliaRegNg.Api.Saf;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Jobs;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.AmpliaRegNg.Site.Services.NorletraPSBio;
using Melsano.AmpliaRegNg.Site.Services.DocumentValidation;
using Melsano.Spa.Engine.Configuration;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Claims;
using System.Threading.Tasks;
using Melsano.Abstractions;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Services;

namespace Melsano.AmpliaRegNg.Site.Business;

public partial class OrderService : IOrderService {
	/// <summary>
	/// Validates document validation step completion and updates the order if completed
	/// </summary>
	public async Task<CheckValidationStepCompletionResponse> CheckAndUpdateValidationStepCompletionAsync(Order order) {
		// The editability check runs before anything else, so it applies even when the order has
		// no document validations and the method returns early.
		EnsureOrderDataIsEditable(order);
		var documentValidations = order.DocumentValidations;
		if (documentValidations.Count == 0)
			return new() { Completed = false };

		// Because && binds tighter than ||, every AddressDocument validation is excluded, while an
		// IcpBrasil validation is excluded only when it has RequiresExpertReview set.
		var expertReviewValidations = documentValidations.Where(dv => dv.Type == DocumentValidationTypes.AddressDocument
			|| dv.Type == DocumentValidationTypes.IcpBrasil && dv.RequiresExpertReview);
		// Of the validations left, those needing manual approval are skipped too, and all the rest
		// must have a CompletedDate. All returns true on an empty set. For example, an incomplete
		// AddressDocument plus a completed selfie check counts as complete.
		var isComplete = documentValidations.Except(expertReviewValidations).Where(dv => !dv.RequiresManualApproval).All(dv => dv.CompletedDate != null);
		if (!isComplete) return new() { Completed = false };

		// The step is recorded and saved only the first time, so later calls still answer
		// Completed = true without another save.
		if (!order.CompletedValidationSteps.Contains(OrderValidationSteps.Documentoscopy)) {
			order.SetCompletedValidationStep(OrderValidationSteps.Documentoscopy);
			await UpdateAndSaveOrderAsync(order);
		}
		return new() { Completed = true };
	}

	/// <summary>
	/// Delegates straight to the repository. The query is returned unexecuted, so callers can still
	/// filter or page it.
	/// </summary>
	public IQueryable<Order> GetFromConfirmationQueue(bool startConfirmation, Authority authority = null) => orderRepository.GetFromConfirmationQueue(startConfirmation, authority);

	/// <summary>
	/// Returns null without checking anything when the session is optional and no OTP is configured
	/// for the purpose. Otherwise the state must be non-empty and must resolve to a session for the
	/// same order id and purpose. When expectedDestination is given, the session's normalized
	/// destination must equal it. Each mismatch throws ApiException with INVALID_OTP_SESSION.
	/// </summary>
	private OtpSuccessSession ensureValidOtpSucessSession(Order order, OtpPurposes purpose, string state, bool required = false, string expectedDestination = null) {
		if (!required && !otpConfig.Configured(purpose)) return null;
		if (string.IsNullOrEmpty(state)) throw new ApiException(ErrorCodes.INVALID_OTP_SESSION, "Invalid state");

		var session = apiSessionProvider.ValidateAndGetOtpSuccessSession(state);
		if (order.Id != session.OrderId) throw new ApiException(ErrorCodes.INVALID_OTP_SESSION, $"Invalid session for order {order.Id}");
		if (session.Purpose != purpose) throw new ApiException(ErrorCodes.INVALID_OTP_SESSION, $"Invalid session for purpose {purpose}");
		if (expectedDestination != null && session.NormalizedDestination != expectedDestination) throw new ApiException(ErrorCodes.INVALID_OTP_SESSION, $"Session of order {order.Id} was issued for another destination");

		return session;
	}


	public async Task IssuerAcceptVideoIdentificationTermsAsync(Order order, ValidateSuccessOtpRequest request) {
		// The returned session is discarded. The call is made only so that its checks can throw
		// before the terms are accepted.
		ensureValidOtpSucessSession(order, OtpPurposes.OrderIssuerValidation, request.State);
		await AcceptVideoIdentificationTermsAsync(order);
	}

	/// <summary>
	/// Updates <see cref="Order.IssuerAcceptedVideoIdentificationTerms"/> and adds event
	/// </summary>
	public async Task AcceptVideoIdentificationTermsAsync(Order order) {
		// The flag and the event are persisted together by the single save below.
		order.IssuerAcceptedVideoIdentificationTerms = true;
		entitiesRepository.AddEvent(requestContext.Agent, EventTypes.OrderIssuerAcceptedVideoIdentificationTerms, order);

		await UpdateAndSaveOrderAsync(order);
	}

	/// <summary>
	/// Counterpart of IssuerAcceptVideoIdentificationTermsAsync: the OtpState returned here is the
	/// state that call later checks for the OrderIssuerValidation purpose.
	/// </summary>
	public async Task<IssuerValidateTokenResponse> ValidateIssuerTokenAsync(ClaimsPrincipal user) {
		var orderId = user.GetOrderId();
		// A missing order id claim and an unknown order both give CouldNotParseRequest, so the
		// caller cannot tell the two cases apart.
		if (orderId is null) return new() {
			Failure = IssuerValidateTokenFailures.CouldNotParseRequest,
		};

		var order = await orderRepository.SelectByIdAsync(orderId.Value);
		if (order is null) return new() {
			Failure = IssuerValidateTokenFailures.CouldNotParseRequest,
		};

		// The OTP session is created only while the order waits for video identification.
		if (order.Status != OrderStatus.WAITING_VIDEOIDENTIFICATION) return new() {
			Failure = IssuerValidateTokenFailures.OrderNotInRightStep
		};

		var (_, otpState) = apiSessionProvider.CreateOtpSession(order, OtpPurposes.OrderIssuerValidation);

		return new() {
			CertificateFormat = order.CertificateFormat,
			OtpState = otpState,
		};
	}

	public async Task ResendVideoIdentificationNotificationAsync(Order order) {
		// Adds the notification and its event without saving. The save below persists both before
		// the job is queued.
		var notification = createOrderNotification(order, NotificationTypes.ResendVideoIdentificationInviteToHolder, EventTypes.VideoIdentificationInviteResent);

		await UpdateAndSaveOrderAsync(order);
		notification.Enqueue(jobScheduler);
	}

	/// <summary>
	/// Terms acceptance is checked by default. Passing false checks only the order status.
	/// </summary>
	public void ValidateVideoIdentificationIssuerSession(Order order, bool requireAcceptedTerms = true) {
		if (order.Status != OrderStatus.WAITING_VIDEOIDENTIFICATION) throw new ApiException(ErrorCodes.VIDEO_IDENTIFICATION_ORDER_NOT_WAITING_VIDEO_IDENTIFICATION, "Order " + order.Number + " is not in waiting video identification");
		if (requireAcceptedTerms && !order.IssuerAcceptedVideoIdentificationTerms) throw new ApiException(ErrorCodes.VIDEO_IDENTIFICATION_ISSUER_DID_NOT_ACCEPT_TERMS, "Issuer did not accept video identification terms");
	}

	/// <summary>
	/// Shared by both notification senders in this file. It saves nothing, so each caller must save
	/// before enqueuing the returned notification.
	/// </summary>
	private Notification createOrderNotification(Order order, NotificationTypes notificationType, EventTypes eventType) {
		var notification = notificationRepository.CreateOrderNotification(order, notificationType, null);
		entitiesRepository.AddEvent(requestContext.Agent, eventType, order);
		return notification;
	}

	public async Task<VideoIdentificationData> GetVideoIdentificationDataAsync(Order order) {
		// The blob id is the only marker that a video identification response exists. The stored
		// JSON string is read and deserialized on every call.
		if (order.VideoIdentificationResponseBlobId == null) throw new ApiException(ErrorCodes.VIDEO_IDENTIFICATION_DATA_NOT_AVAILABLE, $"Order {order.Id} does not have video identification response");
		var videoIdentificationResponseString = await blobStorage.GetStringAsync(BlobStorageFolders.videoIdentificationResponses, order.VideoIdentificationResponseBlobId!.Value);

		return VideoIdentificationDataJson.Deserialize(videoIdentificationResponseString);
	}

	public async Task<VideoIdentificationCompletedModel> GetVideoIdentificationCompletedModelAsync(Order order) {
		var response = await GetVideoIdentificationDataAsync(order);

		return new() {
			Number = order.Number,
			SessionId = response.SessionId,
			Success = response.Success,
			FaceLivenessStatus = response.FaceLivenessStatus,
			IdCaptureStatus = response.IdCaptureStatus,
			RecordingStatus = response.RecordingStatus,
			IdCaptureFields = response.IdCaptureFields,

		};
	}

	public async Task CancelNorletraPSBioTcnAsync(BrazilOrder brazilOrder, string forceTcn = null, bool forceCancelTcn = false) {
		// A non-empty forceTcn takes precedence over the TCN stored on the order. With neither
		// one, there is nothing to cancel.
		var tcn = !string.IsNullOrEmpty(forceTcn) ? forceTcn : brazilOrder.NorletraPSBioTcn;
		if (string.IsNullOrEmpty(tcn)) return;

		// Cancellation happens when forced, or when the order is not yet approved and the resolved
		// operation is createOrOverwriteEnrollment. Otherwise the TCN is left untouched.
		var shouldCancel = forceCancelTcn ||
			brazilOrder.ApprovalDate == null && brazilOrder.GetResolvedNorletraPSBioOperation() == NorletraPSBioOperationTypes.createOrOverwriteEnrollment;

		if (shouldCancel) {
			await norletraPSBioService.CancelTransactionAsync(tcn);
			entitiesRepository.AddEvent(requestContext.Agent, EventTypes.NorletraPSBioTransactionCancelled, brazilOrder, $"TCN: {tcn}");
			// This is set only after the remote cancel call returns. Nothing is saved here, so the
			// caller has to persist the flag and the event.
			brazilOrder.TcnCancellationStarted = true;
		}
	}

	public async Task ResetNorletraPSBioStatusAsync(BrazilOrder brazilOrder, bool saveChanges = true, bool forceCancelTcn = false) {
		// The cancellation has to run before NorletraPSBioTcn is cleared below, because it reads the
		// TCN from the order.
		await CancelNorletraPSBioTcnAsync(brazilOrder, forceCancelTcn: forceCancelTcn);

		// Every NorletraPSBio field set by an earlier check is cleared, so the next check starts
		// from an empty state.
		brazilOrder.NorletraPSBioIdn = null;
		brazilOrder.NorletraPSBioDataBlobId = null;
		brazilOrder.NorletraPSBioTcn = null;
		brazilOrder.NorletraPSBioStatus = null;
		brazilOrder.NorletraPSBioRelatedTransactionTcn = null;
		brazilOrder.NorletraPSBioRelatedTransactionStatus = null;
		brazilOrder.NorletraPSBioSource = null;

		// Removing the completed step makes the order require the NorletraPSBio validation again.
		brazilOrder.RemoveCompletedValidationStep(OrderValidationSteps.NorletraPSBio);
		// With saveChanges false, the caller can combine this reset with its own changes in one
		// save.
		if (saveChanges) await UpdateAndSaveOrderAsync(brazilOrder);
	}
	
	public async Task RequireExpertReviewValidationAsync(Order order, RequireExpertReviewValidationRequest request) {
		EnsureOrderDataIsEditable(order);
		var documentValidation = await documentValidationRepository.RequiredSelectByIdAsync(request.DocumentValidationId, DocumentValidationIncludes.Order);
		// Rejects a validation id that belongs to a different order, so one order cannot change
		// another order's validations.
		if (documentValidation.OrderId != order.Id) throw new ApiException(ErrorCodes.DOCUMENT_VALIDATION_BELONGS_TO_ORDER, "Document validation does not belong to this order");

		// The service returns the ids of the validations to run. They are queued only after the
		// final save below.
		var validationsToRun = documentValidationService.RequireExpertReviewValidation(order, documentValidation);

		await SetStatusAsync(order, OrderStatus.WAITING_EXPERT_REVIEW, false);
		// Status and validation changes are saved first. The order is then read again by number,
		// so OnResourceCompletedAsync works on the persisted state rather than the in-memory
		// instance.
		await dbContext.SaveChangesAsync();
		order = await orderRepository.RequiredSelectByNumberAsync(order.Number);
		var (holderNotification, agentNotification) = await OnResourceCompletedAsync(order);
		await UpdateAndSaveOrderAsync(order);

		foreach (var documentValidationId in validationsToRun) {
			DocumentValidationJob.Enqueue(jobScheduler, documentValidationId);
		}
		holderNotification?.Enqueue(jobScheduler);
		agentNotification?.Enqueue(jobScheduler);
	}

	/// <summary>
	/// A new blob id is created on every call, and the full response is stored as JSON. Nothing is
	/// saved to the database here, so the caller must persist the order, the event and the
	/// transaction.
	/// </summary>
	public async Task SaveCpfExistsDataAsync(BrazilOrder order, CpfExistsWithSourceResponse response) {
		order.NorletraPSBioSource = response.Source;

		order.NorletraPSBioCpfExistsDataBlobId = Guid.NewGuid();
		await blobStorage.PutStringAsync(BlobStorageFolders.NorletraPSBioData, order.NorletraPSBioCpfExistsDataBlobId.Value, Newtonsoft.Json.JsonConvert.SerializeObject(response));

		entitiesRepository.AddEvent(requestContext.Agent, EventTypes.NorletraPSBioCpfExists, order, response.ExtraInfo, new() {
			NorletraPSBioAgencyId = response.AgencyPsbioId,
			NorletraPSBioSource = response.Source,
			NorletraPSBioAgencyType = response.AgencyType
		});

		// Records a failed NorletraPSBio check transaction with quantity 1.
		orderTransactionService.AddOrderTransaction(order, OrderTransactionSubtype.FailedNorletraPSBioCheck, 1);
	}

	public async Task UnflagAlertAsync(Order order, UnflagAlertRequest request) {
		// When the order is not flagged, the call does nothing: no event is added and nothing is
		// saved.
		if (!order.Alert) return;
		order.Alert = false;

		entitiesRepository.AddEvent(requestContext.Agent, EventTypes.OrderAlertUnflagged, order, request.Description);
		await UpdateAndSaveOrderAsync(order);
	}

	public async Task<PaginatedSearchResponse<SafOccurrenceSummary>> ValidationSafListPaginatedAsync(ValidationSafListPaginatedSearchParams searchParams, Order order) {
		return await safService.ValidationListPaginatedAsync(searchParams, order);
	}

	/// <summary>
	/// The task is returned without await. The editability check therefore runs synchronously and
	/// throws before any validation starts.
	/// </summary>
	public Task ValidateDocumentsAsync(Order order) {
		EnsureOrderDataIsEditable(order);
		return documentValidationService.RunOrderValidationsAsync(order);
	}

	public async Task<OtpStatusResponse> GetHolderEmailValidationStatusAsync(Order order) {
		var status = await orderOtpService.GetStatusAsync(order, OtpPurposes.ValidateHolderEmail);
		// Adds invite data to the OTP status: whether a link email was ever sent, and how many
		// milliseconds remain before another one may be sent.
		var (invitationSent, canResendIn) = await getHolderEmailValidationInviteStateAsync(order);
		status.InvitationSent = invitationSent;
		status.CanResendIn = canResendIn;
		return status;
	}

	public async Task<SendOtpResponse> ResendHolderEmailValidationInviteAsync(Order order) {
		ensureValidOrderStatusForHolderEmailValidation(order);
		var (_, canResendIn) = await getHolderEmailValidationInviteStateAsync(order);
		// Resending is refused while the timeout from the last sent invite is still running, and
		// the remaining wait is reported.
		if (canResendIn > 0) return new() {
			Failure = SendOtpFailures.ShouldWait,
			CanResendIn = canResendIn,
		};

		var notification = createOrderNotification(order, NotificationTypes.SendPreValidationLinkToHolder, EventTypes.HolderEmailValidationSent);

		await UpdateAndSaveOrderAsync(order);
		notification.Enqueue(jobScheduler);

		// Since an invite was just queued, the full resend timeout in milliseconds is reported as
		// the wait.
		return new() {
			CanResendIn = (int)otpConfig.Get(OtpPurposes.ValidateHolderEmail).ResendTimeout.TotalMilliseconds,
		};
	}

	public PreValidationLinkResponse GetPreValidationLink(Order order) {
		ensureValidOrderStatusForHolderEmailValidation(order);
		// A link is issued only for a holder with an email address.
		if (string.IsNullOrEmpty(order.Holder.EmailAddress)) throw new ApiException(ErrorCodes.ORDER_HOLDER_EMAIL_VALIDATION_ORDER_HOLDER_DOES_NOT_HAVE_EMAIL, $"Cannot get the pre-validation link of order {order.Id} because the holder does not have email");

		return createPreValidationLink(order);
	}

	private PreValidationLinkResponse createPreValidationLink(Order order) {
		// Every call creates a new OTP session, so the link expires when that session does.
		var (otpSession, otpState) = apiSessionProvider.CreateOtpSession(order, OtpPurposes.ValidateHolderEmail);
		return new() {
			Url = Util.GetPreValidationLink(generalConfig.Value.GetSiteUri().ToString(), otpState),
			ExpiresOn = otpSession.ExpiresOn,
		};
	}

	public async Task<AcceptHolderEmailValidationResponse> AcceptHolderEmailValidationAsync(Order order, string state) {
		// required: true means the session is checked even when no OTP is configured for this
		// purpose. Matching the destination to the holder's current normalized email means a link
		// issued before an email change is rejected.
		ensureValidOtpSucessSession(order, OtpPurposes.ValidateHolderEmail, state, required: true, expectedDestination: order.Holder.NormalizedEmailAddress);

		// This early return comes after the session check but before the status check, so a
		// repeated call on an already verified email succeeds with no changes.
		if (order.Holder.EmailAddressVerified) return new(); // When progressing the state, it is possible that the front-end accidentaly tries to do it again

		ensureValidOrderStatusForHolderEmailValidation(order);

		var enableOneIdentifierPerEmail = appConfig.Value.EnableOneIdentifierPerEmail;
		// When one identifier per email is enforced, an unknown email is linked to the holder's
		// identifier. The link is persisted by the same save as the verification. An email already
		// linked to a different identifier ends the call with EmailAlreadyVerified, and nothing is
		// saved.
		if (enableOneIdentifierPerEmail) {
			var identifierEmailAddress = await identifierEmailAddressService.GetAsync(order.Holder.EmailAddress);
			if (identifierEmailAddress == null) identifierEmailAddressService.Create(order.Holder.Identifier, order.Holder.EmailAddress);
			else { // If the email is already associated with another identifier, the validation fails
				if (order.Holder.Identifier != identifierEmailAddress.Identifier) return new() {
					Failure = AcceptHolderEmailValidationFailures.EmailAlreadyVerified
				};
			}
		}

		order.Holder.EmailAddressVerified = true;
		order.Holder.EmailAddressVerificationDate = timeProvider.Now;
		entitiesRepository.AddEvent(null, EventTypes.HolderEmailAddressValidated, order, null, new EventData() {
			EmailAddress = order.Holder.EmailAddress
		});

		var notification = await completePreValidationIfConcludedAsync(order);

		// Catch unique violation and set fail
		try {
			await UpdateAndSaveOrderAsync(order);
		} catch (Exception ex) when (ex.IsUniqueViolationSqlException()) {
			return new() {
				Failure = AcceptHolderEmailValidationFailures.EmailAlreadyVerified,
			};
		}
		notification?.Enqueue(jobScheduler);

		return new();
	}

	private async Task<(bool invitationSent, int canResendIn)> getHolderEmailValidationInviteStateAsync(Order order) {
		// Takes the latest send time among the order's pre-validation link notifications.
		// Notifications with no EmailSentDateUtc are ignored, and when none was sent the result is
		// (false, 0).
		var sentTimeoutTime = await dbContext.Notifications.Where(n => n.OrderId == order.Id && preValidationLinkNotificationTypeCodes.Contains(n.TypeCode) && n.EmailSentDateUtc != null)
			.MaxAsync(n => n.EmailSentDateUtc);
		if (sentTimeoutTime == null) return (false, 0);

		// The stored time is treated as UTC. For example, with a sent time of 10:00, a five-minute
		// timeout and a current time of 10:03, the result is 120000 ms. From 10:05 on, Math.Max
		// keeps it at 0.
		var dateTimeOffset = new DateTimeOffset(sentTimeoutTime.Value, TimeSpan.Zero);
		var timeout = dateTimeOffset + otpConfig.Get(OtpPurposes.ValidateHolderEmail).ResendTimeout;
		return (true, Math.Max(0, timeProvider.GetMillisecondsUntil(timeout)));
	}

	private void ensureValidOrderStatusForHolderEmailValidation(Order order) {
		// The switch is used only for its throwing arm. Just three statuses allow holder email
		// validation.
		_ = order.Status switch {
			OrderStatus.WAITING_DOCUMENTOSCOPY => true,
			OrderStatus.WAITING_EXPIRATION => true,
			OrderStatus.APPROVED => true,
			_ => throw new ApiException(ErrorCodes.ORDER_CANNOT_CREATE_HOLDER_EMAIL_VALIDATION_INVALID_ORDER, $"Cannot send holder email validation of order {order.Id} with status {order.Status}")
		};

		// The step must be required under the current SAF and holder-email settings, and it must
		// not be completed yet.
		if (!order.RequiredValidationSteps(safConfig.Value.Enabled, orderConfig.Value.HolderEmailValidationEnabled).Contains(OrderValidationSteps.HolderEmailValidation)) throw new ApiException(ErrorCodes.ORDER_CANNOT_CREATE_HOLDER_EMAIL_VALIDATION_WITHOUT_VALIDATION_STEP, $"Cannot send holder email validation of order {order.Id} without the required validation step");
		if (order.CompletedValidationSteps.Contains(OrderValidationSteps.HolderEmailValidation)) throw new ApiException(ErrorCodes.ORDER_CANNOT_CREATE_HOLDER_EMAIL_VALIDATION_WITH_COMPLETED_VALIDATION_STEP, $"Cannot send holder email validation of order {order.Id} with the pre-validation already concluded");
	}

	/// <summary>
	/// Runs the same session checks that AcceptHolderEmailValidationAsync runs, so a state can be
	/// validated without accepting it.
	/// </summary>
	public void EnsureValidPreValidationSession(Order order, string state) => ensureValidOtpSucessSession(order, OtpPurposes.ValidateHolderEmail, state, required: true, expectedDestination: order.Holder.NormalizedEmailAddress);
}
