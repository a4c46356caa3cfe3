using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.NorletraPSBio;
using Melsano.AmpliaRegNg.Api.Holders;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Jobs;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.AmpliaRegNg.Site.Services.NorletraPSBio;
using Melsano.AmpliaRegNg.Site.Services.Flavours;
using Melsano.AmpliaRegNg.Site.Services.DocumentValidation;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Melsano.Abstractions;
using Melsano.Commons.BlobStorage;
using RT.Comb;

namespace Melsano.AmpliaRegNg.Site.Business
{
	public partial class OrderService : IOrderService
	{
		public async Task<PreValidationStatusResponse> GetPreValidationStatusAsync(Order order, OtpPurposes purpose)
		{
			if (purpose != OtpPurposes.PreValidation)
			{
				throw new ApiException(ErrorCodes.Invalid, $"Session of order {order.Id} was not issued for the pre-validation");
			}
			var requiredSteps = order.RequiredValidationSteps(safConfig.Value.Enabled, orderConfig.Value.HolderEmailValidationEnabled)
				?? throw new ApiException(ErrorCodes.BadRequest, $"Unable to get required validation steps for order {order.Id}");
			if (!requiredSteps.Contains(OrderValidationSteps.PreValidation))
			{
				throw new ApiException(ErrorCodes.OrderNotRequireThisStep, $"Received request for pre-validation status for order {order.Id} without pre validation step");
			}
			var requiresPreValidationPhoto = this.requiresPreValidationPhoto(order);
			var documentCaptureAvailable = isPreValidationDocumentCaptureAvailable(order);
			var steps = new List<PreValidationSteps> { PreValidationSteps.HolderEmailAddress };
			if (requiresPreValidationPhoto)
			{
				steps.Add(PreValidationSteps.HolderPhoto);
			}
			if (documentCaptureAvailable)
			{
				steps.Add(PreValidationSteps.HolderDocument);
			}
			var photoCaptured = isPreValidationHolderPhotoCaptured(order);
			var statusResponse = await orderOtpService.GetStatusAsync(order, OtpPurposes.PreValidation);
			return new PreValidationStatusResponse
			{
				OrderNumber = order.Number,
				Steps = steps,
				HolderEmailAddressVerified = order.Holder.EmailAddressVerified,
				HolderEmailValidationOtpSent = statusResponse.Sent,
				HolderPhotoCaptured = photoCaptured,
				BiometricCollectionType = orderConfig.Value.BiometricCollectionType,
				LivenessRequired = requiresPreValidationPhoto && orderConfig.Value.LivenessEnabled,
				LivenessAttemptsRemaining = getPreValidationLivenessAttemptsRemaining(order),
				HolderDocumentCaptured = order.PreValidationDocumentCaptured,
				DocumentAttemptsRemaining = GetPreValidationDocumentAttemptsRemaining(order),
				DocumentFaceMatched = order.PreValidationDocumentFaceMatched,
				ExternalVideoConferenceUrl = order.ExternalVideoConferenceUrl
			};
		}

		public async Task<SubmitPhotoResponse> UpdateHolderPhotoFromPreValidationAsync(Order order, PublicUploadHolderPhotoRequest request)
		{
			EnsureValidPreValidationPhotoStep(order, request.State);

			return await submitPreValidationHolderPhotoAsync(order, new UploadHolderFileRequest
			{
				StorageId = request.StorageId,
				FileName = request.FileName,
				MimeType = request.MimeType,
				Type = nameof(HolderFileTypes.Face)
			}, false);
		}

		/// <summary>
		/// Submits the holder's photo captured through the pre-validation liveness. The image is taken server-side
		/// from the liveness session and follows the same path as an uploaded photo.
		/// </summary>
		public async Task<SubmitPhotoResponse> SubmitPreValidationLivenessPhotoAsync(Order order, Guid livenessSessionId,
			PublicSubmitPreValidationLivenessPhotoRequest request)
		{
			EnsureValidPreValidationLivenessState(order);
			// Only the last liveness session started for the order is accepted. Images from older
			// sessions are rejected even if those sessions succeeded.
			if (order.LivenessSessionId != livenessSessionId)
			{
				throw new ApiException(ErrorCodes.InvalidData, $"The liveness session of the submitted photo is not the last one started for order {order.Id}");
			}
			if (!order.LivenessSucceeded)
			{
				throw new ApiException(ErrorCodes.InvalidData, $"Cannot use the liveness image of order {order.Id} because the liveness did not succeed");
			}

			// The liveness image is stored in Uploads under a new COMB id so it can follow the
			// same path as a photo the holder uploaded.
			var (image, name, mimeType) = await GetLivenessImageAsync(livenessSessionId);

			var storageId = combProvider.Create();
			await blobStorage.PutAsync(BlobStorageFolders.Uploads, storageId, image);

			return await submitPreValidationHolderPhotoAsync(order, new UploadHolderFileRequest
			{
				StorageId = storageId,
				FileName = name,
				MimeType = mimeType,
				Type = nameof(HolderFileTypes.Face)
			}, true);
		}

		/// <summary>
		/// Runs the holder picture through the NorletraPSBio face transaction when that is the configured collection type
		/// and saves it as the holder photo.
		/// </summary>
		private async Task<SubmitPhotoResponse> submitPreValidationHolderPhotoAsync(Order order, UploadHolderFileRequest photoFileRequest, bool fromLiveness)
		{
			// Without NorletraPSBio the photo is saved with no quality evaluation.
			if (orderConfig.Value.BiometricCollectionType != BiometricCollectionTypes.NorletraPSBio)
			{
				return await UpdateHolderPhotoAsync(order, photoFileRequest, null, true);
			}

			var uploadedPhotoBytes = await blobStorage.GetAsync(BlobStorageFolders.Uploads, photoFileRequest.StorageId);

			AppBiometricBaseResponse biometricResponse;
			try
			{
				biometricResponse = await runFaceOnlyPSBioTransactionAsync(order, uploadedPhotoBytes,
					getPreValidationIcaoJustification(fromLiveness));
			}
			catch (ApiException ex) when (ex.ErrorCode == ErrorCodes.InvalidPresentedImage)
			{
				return new SubmitPhotoResponse
				{
					Failure = AppBiometricBaseFailures.BiometricEvaluationFailure,
					LowQualityBodyParts = new List<BodyPartTypes> { BodyPartTypes.Face }
				};
			}
			// On failure nothing is saved: the holder photo, the order and its validations stay as
			// they were.
			if (!biometricResponse.Success)
			{
				return new SubmitPhotoResponse
				{
					Failure = biometricResponse.Failure,
					LowQualityBodyParts = biometricResponse.LowQualityBodyParts
				};
			}

			return await savePreValidationNorletraPSBioPhotoAsync(order, photoFileRequest);
		}

		/// <summary>
		/// Computes only the quality evaluation of a pre-validation holder photo, without matching it against any face
		/// of the order.
		/// </summary>
		public async Task<EvaluateBiometricsResponse> EvaluatePreValidationPhotoAsync(Order order, byte[] face)
		{
			// Returns null when NorletraPSBio is not the collection type, so callers must handle a null
			// response.
			if (orderConfig.Value.BiometricCollectionType != BiometricCollectionTypes.NorletraPSBio)
			{
				return null;
			}

			try
			{
				// The justification is null because this only evaluates quality and nothing is
				// submitted.
				var request = buildFaceOnlyBiometricsData(face, null);
				return await norletraPSBioService.EvaluateBiometricsAsync(request.BodyParts);
			}
			catch (Exception ex)
			{
				logger.LogError(ex, "Failed to evaluate the pre-validation photo of order {OrderId}", order.Id);
				// Rethrown after logging so the caller still sees the original exception.
				throw;
			}
		}

		public bool PreValidationIcaoWarningsAreBlocking(bool fromLiveness)
		{
			// Warnings block only when no justification is filled in. That happens for every
			// non-liveness image, and for liveness images when the automatic fill is off.
			return getPreValidationIcaoJustification(fromLiveness) == null;
		}

		/// <summary>
		/// A capture taken through the liveness is automatically justified when so configured, so the holder does not
		/// have to dismiss the ICAO warnings. Other images never receive this justification.
		/// </summary>
		private string getPreValidationIcaoJustification(bool fromLiveness)
		{
			// Both conditions are required. An uploaded photo never gets the justification,
			// whatever the configuration.
			if (fromLiveness && appConfig.Value.AutomaticallyFillIcaoWarningsOnPreValidation)
			{
				return localizer["PreValidationLivenessIcaoJustification"];
			}
			return null;
		}

		private static BiometricsData buildFaceOnlyBiometricsData(byte[] face, string icaoJustification)
		{
			return new BiometricsData
			{
				BodyParts = new List<BodyPartData>
				{
					new BodyPartData
					{
						// The same bytes serve as both the data and the image of the face.
						Data = face,
						Img = face,
						BodyPart = BodyPartTypes.Face,
						Status = BodyPartStatus.Acquisitioned
					}
				},
				IcaoJustification = icaoJustification
			};
		}

		/// <summary>
		/// The order of steps matters. The notification is enqueued only after the order is saved,
		/// so the job sees the persisted state. The replaced photo's blobs are discarded last, so a
		/// failure in an earlier step leaves them in place.
		/// </summary>
		private async Task<SubmitPhotoResponse> savePreValidationNorletraPSBioPhotoAsync(Order order, UploadHolderFileRequest photoFileRequest)
		{
			var discardedPhotoId = await holderService.ReplaceHolderPhotoAsync(order.Holder, order.Number, photoFileRequest);
			order.PreValidationPhotoCaptured = true;
			var notification = await addHolderPhotoEventsAndGetNotificationAsync(order, null, true);
			await UpdateAndSaveOrderAsync(order);
			notification?.Enqueue(jobScheduler);
			await documentValidationService.DefineAndSaveOrderValidationsAsync(order, hasBiometricChanges: true);
			await discardReplacedPhotoBlobsAsync(discardedPhotoId, photoFileRequest.StorageId);
			return new SubmitPhotoResponse();
		}

		public void EnsureValidPreValidationPhotoStep(Order order, string state)
		{
			EnsureValidPreValidationSession(order, state);
			ensureValidPreValidationBiometricsState(order);
			// When liveness is enabled, this step always throws. The photo can then only come
			// through the liveness path.
			if (orderConfig.Value.LivenessEnabled)
			{
				throw new ApiException(ErrorCodes.PreValidationLivenessRequired,
					$"The holder photo of order {order.Id} must be captured through the pre-validation liveness");
			}
		}

		public void EnsureValidPreValidationLivenessStep(Order order, string state)
		{
			EnsureValidPreValidationSession(order, state);
			EnsureValidPreValidationLivenessState(order);
		}

		public void EnsureValidPreValidationDocumentStep(Order order, string state)
		{
			EnsureValidPreValidationSession(order, state);
			EnsureValidPreValidationDocumentState(order);
		}

		/// <summary>
		/// The holder document can be captured in the pre-validation only once, after the holder e-mail is verified
		/// and the holder photo is captured.
		/// </summary>
		public void EnsureValidPreValidationDocumentState(Order order)
		{
			// Only these three statuses allow the capture. Any other status means the order moved
			// on.
			if (order.Status != OrderStatus.WaitingEvidences
				&& order.Status != OrderStatus.WaitingSignatures
				&& order.Status != OrderStatus.Pending)
			{
				throw new ApiException(ErrorCodes.OrderStatusChanged, $"Cannot capture the holder document of order {order.Id} with status {order.Status}");
			}
			if (!order.Holder.EmailAddressVerified)
			{
				throw new ApiException(ErrorCodes.OrderNotAvailableForPublicAccess, $"Cannot capture the holder document of order {order.Id} before the holder e-mail is verified");
			}
			if (!isPreValidationDocumentCaptureAvailable(order))
			{
				throw new ApiException(ErrorCodes.OrderNotAvailableForPublicAccess, $"The pre-validation holder document capture is not available for order {order.Id}");
			}
			if (!isPreValidationHolderPhotoCaptured(order))
			{
				throw new ApiException(ErrorCodes.OrderNotAvailableForPublicAccess, $"Cannot capture the holder document of order {order.Id} before the holder photo is captured");
			}
			// A second capture is refused until ResetPreValidationDocument clears the flag.
			if (order.PreValidationDocumentCaptured)
			{
				throw new ApiException(ErrorCodes.OrderAlreadyValidated, $"Cannot capture the holder document of order {order.Id} that was already captured");
			}
		}

		/// <summary>
		/// Reports whether an order has already used every allowed liveness attempt.
		/// </summary>
		public bool HasExhaustedPreValidationLivenessAttempts(Order order)
		{
			// Uses <= 0 so a count that went past the budget also counts as exhausted.
			return getPreValidationLivenessAttemptsRemaining(order) <= 0;
		}

		/// <summary>
		/// Reports whether an order has already used every allowed document attempt.
		/// </summary>
		public bool HasExhaustedPreValidationDocumentAttempts(Order order)
		{
			return GetPreValidationDocumentAttemptsRemaining(order) <= 0;
		}

		/// <summary>
		/// Clears the document captured through the pre-validation. The attempt count is kept when requested.
		/// </summary>
		public void ResetPreValidationDocument(Order order, bool keepAttemptBudget)
		{
			order.PreValidationDocumentCaptured = false;
			order.PreValidationDocumentMatchSessionId = null;
			order.PreValidationDocumentFaceMatched = null;
			order.PreValidationDocumentMatchLevel = null;
			order.PreValidationDocumentDate = null;
			// Zeroing the match count gives the holder the full attempt budget again.
			if (!keepAttemptBudget)
			{
				order.PreValidationDocumentMatchCount = 0;
			}
		}

		public async Task ConcludePreValidationDocumentAsync(Order order)
		{
			order.PreValidationDocumentCaptured = true;
			order.PreValidationDocumentDate = timeProvider.Now;
			entitiesRepository.AddEvent(null, EventTypes.HolderValidatedConcludedByPreValidation, order);
			var notification = await completePreValidationIfConcludedAsync(order);
			await UpdateAndSaveOrderAsync(order);
			// Enqueued only after the save, for the same reason as in the photo path.
			notification?.Enqueue(jobScheduler);
			// The follow-up work runs only once the whole pre-validation is complete, not merely
			// when the document is captured.
			if (order.CompletedValidationSteps.Contains(OrderValidationSteps.PreValidation))
			{
				await queryCnpjEnterpriseAfterPreValidationCaptureAsync(order);
				await completeHolderDocumentsStepAfterPreValidationDocumentAsync(order);
				// When digital CNH data validation is enabled, the validations are defined as for
				// a regular order.
				await documentValidationService.DefineAndSaveOrderValidationsAsync(order, hasBiometricChanges: !orderConfig.Value.PreValidationDigitalCnhDataValidEnabled);
				await documentValidationService.RunOrderValidationsAsync(order);
			}
		}

		/// <summary>
		/// Chooses the holder files that let the holder document step be reused: the latest front side or digital CNH,
		/// together with the latest back side of the same subtype when one is needed.
		/// </summary>
		public async Task<(HolderFile front, HolderFile back, string holderTypeName)?> FindPreValidationReusableDocumentAsync(Order order)
		{
			var identificationFiles = await holderRepository.SelectDocumentsByOrderNumberAsync(order.Number);
			var foundDoc = findReusableIdentificationDocument(identificationFiles);
			if (foundDoc == null)
			{
				return null;
			}
			var (front, back) = foundDoc.Value;
			// HolderTypeId must be set here, because .Value throws when it is null.
			var holderType = await holderTypeService.GetAsync(order.HolderTypeId.Value);
			return (front, back, holderType.Name);
		}

		private static (HolderFile front, HolderFile back)? findReusableIdentificationDocument(
			List<HolderFile> identificationFiles)
		{
			// Fronts are tried newest first. A digital CNH needs no back side. A front without a
			// back of the same subtype is skipped in favour of an older front. For example, a new
			// RG front with no RG back, plus an older CNH front that has a CNH back, yields the
			// CNH pair.
			var frontCandidates = identificationFiles
				.Where(f => f.DocumentPart == DocumentParts.DocumentFrontSide || IsDigitalCnh(f))
				.OrderByDescending(f => f.CreationDateUtc);
			foreach (var front in frontCandidates)
			{
				if (IsDigitalCnh(front))
				{
					return (front, null);
				}
				var back = identificationFiles
					.Where(f => f.DocumentPart == DocumentParts.DocumentBackSide && f.Subtype == front.Subtype)
					.OrderByDescending(f => f.CreationDateUtc)
					.FirstOrDefault();
				if (back != null)
				{
					return (front, back);
				}
			}
			return null;
		}

		public static bool IsDigitalCnh(HolderFile file)
		{
			// Both the subtype and the part must match for a file to count as a digital CNH.
			return file.Subtype == HolderFileSubtypes.DigitalCnh
				&& file.DocumentPart == DocumentParts.DigitalCnh;
		}

		/// <summary>
		/// Completes the holder documents step when the identification document was confirmed in the pre-validation
		/// (both sides, or a digital CNH) and the holder files meet the holder type requirements.
		/// </summary>
		private async Task completeHolderDocumentsStepAfterPreValidationDocumentAsync(Order order)
		{
			// Nothing to do without a holder type, or when the step is already complete.
			if (!order.HolderTypeId.HasValue || order.CompletedValidationSteps.Contains(OrderValidationSteps.HolderDocuments))
			{
				return;
			}
			var holderType = await holderTypeService.GetFullAsync(order.HolderTypeId.Value);
			var files = await holderRepository.SelectDocumentsByOrderNumberAsync(order.Number);
			// Order file types are excluded, so only identification files are checked against the
			// requirements.
			var identificationFiles = files.Where(hd => !Constants.OrderFileTypes.Contains(hd.Type)).ToList();
			var fromPreValidation = identificationFiles.Where(hd => hd.FromPreValidation).ToList();
			// Both sides must come from the pre-validation. A front from the pre-validation with a
			// back from elsewhere does not count.
			var documentConfirmedInPreValidation = fromPreValidation.Any(hd => hd.DocumentPart == DocumentParts.DocumentFrontSide)
				&& fromPreValidation.Any(hd => hd.DocumentPart == DocumentParts.DocumentBackSide);
			if (!documentConfirmedInPreValidation
				&& !fromPreValidation.Any(IsDigitalCnh))
			{
				return;
			}

			var holderDocTypes = identificationFiles.Select(hd => (hd.Type, hd.Subtype, hd.DocumentPart)).ToList();
			// Required types are checked against all identification files, not only those from the
			// pre-validation.
			if (holderType.RequiredDocumentTypes.Any(t => !holderDocTypes.Select(d => d.Type).Contains(t)))
			{
				return;
			}
			// A subtype mismatch only leaves the step incomplete. It is not reported to the
			// caller.
			try
			{
				flavourService.ValidateRequiredHolderFileSubtypes(holderDocTypes, holderType);
			}
			catch (ApiException)
			{
				return;
			}

			order.SetCompletedValidationStep(OrderValidationSteps.HolderDocuments);
			// Saved only when the step was actually marked complete.
			await UpdateAndSaveOrderAsync(order);
		}

#if PRE_COLUMN_HOLDER_TYPES // another version's query on holder type tokens this site's holders lack; queryCnpjEnterpriseAfterPreValidationCaptureAsync (OrderService.CnpjEnterpriseAndStatus) is the one called
		/// <summary>
		/// Queries the enterprise data of the holder once the pre-validation document is concluded.
		/// </summary>
		private Task queryCnpjEnterpriseAfterPreValidationDocumentAsync(Order order)
		{
			var holder = order.Holder;
			if (holder.HolderTypeToken == Constants.CnpjTypeToken)
			{
				return queryCnpjEnterpriseAndUpdateHolderDataAsync(order, holder);
			}
			if (holder.HolderTypeToken == Constants.PreColumnTypeToken && holder.OnSetTypeId == ((long)PreHolderTypes.Unique).ToString())
			{
				return queryBrasilCnpjPreColumnEnterpriseAndUpdateHolderDataAsync(order, holder);
			}
			return Task.CompletedTask;
		}
#endif
	}
}
