/*
 * Resets an order's pre-validation so the holder can capture the photo, the liveness session and
 * the document again, and checks whether a capture may start. The public entry points check the
 * order's state and then call one private routine. That routine removes the holder photo and the
 * pre-validation documents and clears the liveness, document and face-authentication fields. It
 * then drops the completed validation steps, records an event and saves the order. After the save
 * it enqueues an optional holder notification, redefines the document validations and deletes the
 * discarded blobs. Unless keepAttemptBudget is set, each released counter is raised to its current
 * count.
 */
using System.Security.Cryptography;
using Microsoft.EntityFrameworkCore;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.NorletraPSBio;
using Melsano.AmpliaRegNg.Api.Holders;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Site;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.AmpliaRegNg.Site.Services.DocumentValidation;
using Melsano.Commons.BlobStorage;
using Melsano.Pki;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.AmpliaRegNg.Site.Business
{
	public partial class OrderService : IOrderService
	{
		#region pre-validation attempts

		/// <summary>
		/// Clears the liveness session result fields. Unless the budget is kept,
		/// LivenessReleasedSessionCount is set equal to LivenessSessionCount, so an order with 3
		/// sessions used ends with a released count of 3.
		/// </summary>
		private void resetPreValidationLiveness(Order order, bool keepAttemptBudget = false)
		{
			order.LivenessSessionId = null;
			order.LivenessBioSubjectId = null;
			order.LivenessSucceeded = false;
			order.LivenessBypassed = false;
			order.LivenessDate = null;

			if (!keepAttemptBudget)
				order.LivenessReleasedSessionCount = order.LivenessSessionCount;
		}

		/// <summary>
		/// Only allowed while pre-validation is not yet concluded and after some attempts ran out.
		/// It resets without keeping the budget and sends the holder the link-access-failed
		/// notification.
		/// </summary>
		public async Task ReleasePreValidationAttemptsAsync(Order order)
		{
			if (order.CompletedValidationSteps.Contains(OrderValidationSteps.PreValidation))
				throw new ApiException(ErrorCodes.PreValidationNeedsResetWithInvite, $"Cannot release new pre-validation attempts for order {order.Id} with the pre-validation already concluded");

			// Throws only when both liveness and document attempts remain, so running out of
			// either kind is enough to allow the release.
			if (!HasExhaustedPreValidationLivenessAttempts(order) && !HasExhaustedPreValidationDocumentAttempts(order))
				throw new ApiException(ErrorCodes.PreValidationAttemptsNotExhausted, $"Cannot release new pre-validation attempts for order {order.Id} that still has attempts remaining");

			await resetPreValidationBiometricsAsync(order, false, EventTypes.OrderPreValidationFaceAuthenticationReset,
				(NotificationTypes.PreValidationLinkAccessFailed, EventTypes.PreValidationLinkAccessFailedNotified));
		}

		/// <summary>
		/// The opposite case of the release: pre-validation must already be concluded, and photo
		/// capture must still apply to the order.
		/// </summary>
		public async Task RequestPreValidationRedoAsync(Order order)
		{
			if (!order.CompletedValidationSteps.Contains(OrderValidationSteps.PreValidation))
				throw new ApiException(ErrorCodes.PreValidationNotConcluded, $"Cannot request the pre-validation redo of order {order.Id} before the pre-validation is concluded");

			if (!requiresPreValidationPhoto(order))
				throw new ApiException(ErrorCodes.PreValidationNotAvailable, $"The pre-validation holder photo capture is not available for order {order.Id}");

			await resetPreValidationBiometricsAsync(order, false, EventTypes.OrderPreValidationRedoRequested,
				(NotificationTypes.PreValidationRedoRequested, EventTypes.PreValidationRedoRequestNotified));
		}

		/// <summary>
		/// Reset for other callers that sends no holder notification. With keepAttemptBudget true,
		/// the released counters stay untouched.
		/// </summary>
		public Task ResetPreValidationBiometricsAsync(Order order, bool keepAttemptBudget)
		{
			return resetPreValidationBiometricsAsync(order, keepAttemptBudget, EventTypes.OrderPreValidationFaceAuthenticationReset, null);
		}

		private async Task resetPreValidationBiometricsAsync(Order order, bool keepAttemptBudget, EventTypes resetEventType,
			(NotificationTypes, EventTypes)? holderNotification)
		{
			// holder can only reset the validation while the order data is still editable
			EnsureOrderDataIsEditable(order);

			// With the budget kept and nothing captured yet (no liveness subject and no
			// HolderPhoto step), the method returns before any change, event or save.
			if (keepAttemptBudget && order.LivenessBioSubjectId == null && !order.CompletedValidationSteps.Contains(OrderValidationSteps.HolderPhoto))
				return;

			// A suspected order that already passed selfie validation cannot be reset, so the
			// photo it was validated with is kept.
			if (order.Suspected && order.CompletedValidationSteps.Contains(OrderValidationSteps.SelfieValidation))
				throw new ApiException(ErrorCodes.OrderFlaggedForManualValidation, $"Cannot reset the pre-validation of suspected order {order.Id}");

			// remove the captured photo from the holder
			var discardedPhotoId = await holderService.ReplaceHolderPhotoAsync(order.Holder, order.Number, null);

			// remove the pre-validation document from the holder
			var discardedDocumentIds = await holderService.RemovePreValidationDocumentsAsync(order.Holder);

			// All field and step changes below are made in memory and persisted together by the
			// single UpdateAndSaveOrderAsync call.
			resetPreValidationLiveness(order, keepAttemptBudget);
			ResetPreValidationDocument(order, keepAttemptBudget);
			order.PreValidationPhotoCaptured = false;
			resetFaceAuthentication(order);

			// Applies the same budget rule as liveness to the face-authentication counter.
			if (!keepAttemptBudget)
				order.FaceAuthenticationReleasedCount = order.FaceAuthenticationCount;

			// Brazil orders also reset this status here, so the one save below includes it.
			if (order is BrazilOrder brazilOrder)
				await ResetNorletraPSBioStatusAsync(brazilOrder, false, false); // do not update nor save order

			order.RemoveCompletedValidationStep(OrderValidationSteps.HolderPhoto);
			order.RemoveCompletedValidationStep(OrderValidationSteps.PreValidation);

			// the selfie validation done with the discarded holder photo no longer applies
			order.RemoveCompletedValidationStep(OrderValidationSteps.SelfieValidation);

			// reset previous facial biometrics validation
			order.RemoveCompletedValidationStep(OrderValidationSteps.FaceAuthentication);
			order.RemoveCompletedValidationStep(OrderValidationSteps.Liveness);

			// the pre-validation document validation done with the discarded document no longer applies
			if (discardedDocumentIds.Count > 0)
				order.RemoveCompletedValidationStep(OrderValidationSteps.DocumentValidation);

			entitiesRepository.AddEvent(requestContext.Agent, resetEventType, order);

			// The notification is built before the save but enqueued only after it. If the save
			// throws, no notification job is scheduled.
			var notification = holderNotification != null
				? createOrderNotification(order, holderNotification.Value.Item1, holderNotification.Value.Item2)
				: null;

			await UpdateAndSaveOrderAsync(order);

			notification?.Enqueue(jobScheduler);

			// Runs after the save, on the order whose validation steps were already removed.
			await documentValidationService.DefineAndSaveOrderValidationsAsync(order, true); // update document validations

			// Blob deletions come last, once the saved order no longer references the discarded
			// photo and documents.
			await discardReplacedPhotoBlobsAsync(discardedPhotoId, null);

			await discardPreValidationDocumentBlobsAsync(discardedDocumentIds);
		}

		/// <summary>
		/// Deletes each blob on its own. A failure is logged and the loop goes on, so one failing
		/// delete neither stops the rest nor undoes the saved reset. An empty list does nothing.
		/// </summary>
		private async Task discardPreValidationDocumentBlobsAsync(List<Guid> documentIds)
		{
			foreach (var documentId in documentIds)
			{
				try
				{
					await blobStorage.DeleteIfExistsAsync(BlobStorageFolders.HolderFiles, documentId);
				}
				catch (Exception ex)
				{
					logger.LogError(ex, $"Failed to delete blob {documentId} from HolderFiles after resetting the pre-validation document");
				}
			}
		}

		/// <summary>
		/// The order computes the remaining count against the configured liveness maximum.
		/// </summary>
		private int getPreValidationLivenessAttemptsRemaining(Order order)
		{
			return order.GetPreValidationLivenessAttemptsRemaining(orderConfig.Value.PreValidationLivenessMaxAttempts);
		}

		/// <summary>
		/// Same as the liveness count, but against the configured document maximum.
		/// </summary>
		public int GetPreValidationDocumentAttemptsRemaining(Order order)
		{
			return order.GetPreValidationDocumentAttemptsRemaining(orderConfig.Value.PreValidationDocumentMaxAttempts);
		}

		/// <summary>
		/// Liveness capture check: first the general photo-capture rules, then the liveness feature
		/// flag.
		/// </summary>
		public void EnsureValidPreValidationLivenessState(Order order)
		{
			ensureValidPreValidationBiometricsState(order);

			ensureValidPreValidationLiveness(order);
		}

		private void ensureValidPreValidationBiometricsState(Order order)
		{
			// Only PendingValidation, Returned and PendingData allow a capture. Any other status
			// throws InvalidOrderUpdate.
			switch (order.Status)
			{
				case OrderStatus.PendingValidation:
				case OrderStatus.Returned:
				case OrderStatus.PendingData:
					break;
				default:
					throw new ApiException(ErrorCodes.InvalidOrderUpdate, $"Cannot capture the holder photo of order {order.Id} with status {order.Status}");
			}

			if (!order.Holder.EmailAddressVerified)
				throw new ApiException(ErrorCodes.PreValidationNotAvailable, $"Cannot capture the holder photo of order {order.Id} before the holder e-mail is verified");

			// Whether biometrics already count as captured depends on the configured biometric
			// collection type.
			if (isPreValidationHolderPhotoCaptured(order))
				throw new ApiException(ErrorCodes.PreValidationAlreadyCaptured, $"Cannot capture the holder photo of order {order.Id} that was already captured");

			if (!requiresPreValidationPhoto(order))
				throw new ApiException(ErrorCodes.PreValidationNotAvailable, $"The pre-validation holder photo capture is not available for order {order.Id}");
		}

		private void ensureValidPreValidationLiveness(Order order)
		{
			if (!orderConfig.Value.LivenessEnabled)
				throw new ApiException(ErrorCodes.LivenessNotAvailable, $"The pre-validation liveness is not available for order {order.Id}");
		}

		private bool isPreValidationHolderPhotoCaptured(Order order)
		{
			return order.HasCapturedHolderBiometrics(orderConfig.Value.BiometricCollectionType);
		}

		/// <summary>
		/// Combines the SAF flag, the holder e-mail validation flag and the collection type from
		/// configuration.
		/// </summary>
		private bool requiresPreValidationPhoto(Order order)
		{
			return order.RequiresPreValidationPhoto(safConfig.Value.Enabled, orderConfig.Value.HolderEmailValidationEnabled,
				orderConfig.Value.BiometricCollectionType);
		}

		/// <summary>
		/// Takes the same three configuration inputs as the photo check but asks the order about
		/// the document.
		/// </summary>
		private bool isPreValidationDocumentCaptureAvailable(Order order)
		{
			return order.RequiresPreValidationDocument(safConfig.Value.Enabled, orderConfig.Value.HolderEmailValidationEnabled,
				orderConfig.Value.BiometricCollectionType);
		}

		#endregion pre-validation attempts

		/// <summary>
		/// True only while a SAF selfie validation is still outstanding for an order that uses the
		/// pre-validation photo.
		/// </summary>
		private bool isSafPendingBeforeVideoConference(Order order)
		{
			// only when the pre-validation is available and the SAF is enabled; otherwise there isn't any pending SAF validation at this point
			return requiresPreValidationPhoto(order)
				&& safConfig.Value.Enabled
				&& !order.CompletedValidationSteps.Contains(OrderValidationSteps.SelfieValidation);
		}

		/// <summary>
		/// Encoded codes of the three notification types tied to the pre-validation link, including
		/// the two sent by the release and redo entry points.
		/// </summary>
		private static readonly List<string> preValidationLinkNotificationTypeCodes = new()
		{
			EnumEncoding.GetCode(NotificationTypes.PreValidationOpened),
			EnumEncoding.GetCode(NotificationTypes.PreValidationRedoRequested),
			EnumEncoding.GetCode(NotificationTypes.PreValidationLinkAccessFailed)
		};
	}
}
