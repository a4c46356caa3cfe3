/*
 * Signs a flow document with a certificate obtained from a trust service provider. The signer
 * comes from a ticket or is the current user. The document state and mark positions are checked,
 * and consent and evidence are gathered. Then the signature service supplies the certificate,
 * possibly opening or reusing a cloud signature session. The signing and completion steps follow,
 * and any session handle is returned to the caller.
 */
using Melsano.Pki;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Api.TrustServiceProviders;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using System;
using System.Linq;
using System.Threading.Tasks;
using FlowActionDto = Melsano.Signer.Site.Classes.Dto.FlowActionDto;

#pragma warning disable IDE0090
namespace Melsano.Signer.Site.Business
{
	public partial class DocumentService
	{
		/// <summary>
		/// Signs the document with a trust service provider certificate, either through a ticket or
		/// as the current user. Returns Success=false with validation results only for
		/// Melsano.Pki.ValidationException; every other failure propagates.
		/// </summary>
		public async Task<CompleteSignatureResponse> SignWithTspAsync(BaseTrustServiceProviderSignRequest request, string ipAddress, string code, string state, string encodedSession, bool viaCloudhub)
		{
			// Stays null outside the ticket path and is passed as null when the evidences are
			// built.
			FlowActionDto.FlowActionTicket ticket = null;
			User user;
			Document document;
			FlowAction flowAction;

			if (!String.IsNullOrEmpty(request.Ticket))
			{
				(document, flowAction, user, ticket) = await resolveTicketSignerAsync(request.Ticket, request.FlowActionId, request.Key, ipAddress);
			}
			else
			{
				user = business.UserAgent();
				// A missing DocumentId is looked up as Guid.Empty.
				document = await documentRepository.SelectByIdAsync(request.DocumentId ?? Guid.Empty, false, true);
				flowAction = document.FlowActions.FirstOrDefault(x => x.Id == request.FlowActionId);
			}

			// These state checks run before the provider is contacted, so a cancelled, expired or
			// paused document never reaches certificate retrieval.
			if (document.IsCanceled) throw exception.Api(ErrorCodes.DOCUMENT_IS_ALREADY_CANCELLED);
			if (document.IsExpired) throw exception.Api(ErrorCodes.DOCUMENT_IS_ALREADY_EXPIRED);
			if (document.IsPaused) throw exception.Api(ErrorCodes.DOCUMENT_IS_ALREADY_PAUSED);

			// Positions are normalized first, so the blocking check and the later signing both see
			// the same normalized positions.
			normalizeSignaturePositions(request);
			await RejectSignerPositionsIfBlockedAsync(document, request.SignaturePositions, request.SignatureInitialsPositions);

			var consentModel = await clickwrapConsentService.ResolveAndValidateAsync(
				document, user, isTicketContext: !String.IsNullOrEmpty(request.Ticket),
				signingPath: ClickwrapSigningPath.Certificate, request: request.Consent);

			// The evidence model is built first and then combined with the resolved consent.
			var evidencesModel = withConsent(
				await GetSignatureEvidencesModelAsync(request.Evidences, ipAddress, ticket, user, flowAction),
				consentModel);

			// Falls back to a repository lookup when the document was loaded without its
			// subscription.
			var subscription = document.Subscription
				?? await subscriptionRepository.SelectByIdAsync(document.SubscriptionId, false, false);

			var cloudSessionEnabled = subscriptionService.CheckCloudSignatureSessionEnabled(subscription);
			var cloudSessionDurationMinutes = subscriptionService.GetCloudSignatureSessionDurationMinutes(subscription);

			// A missing KeepSessionActive flag counts as false.
			var keepSessionActive = (request as TrustServiceProviderSignRequest)?.KeepSessionActive == true
				|| (request as TrustServiceProviderSessionSignRequest)?.KeepSessionActive == true;
			// Only this request type carries a session id and key; for other request types both
			// arguments are null.
			var activeSessionRequest = request as TrustServiceProviderActiveSessionSignRequest;

			(PKCertificateWithKey certificateWithKey, bool sessionOpened, DateTime? originalAuthenticationDateUtc, CloudSignatureSessionHandle cloudSignatureSessionHandle) =
				await signatureService.GetTspCertificateAsync(
					code,
					state,
					encodedSession,
					subscription?.Id,
					user?.Id,
					request.Provider,
					cloudSessionEnabled,
					keepSessionActive,
					cloudSessionDurationMinutes,
					activeSessionRequest?.SessionId,
					activeSessionRequest?.SessionKey,
					viaCloudhub);

			// If temporary access was issued, only that event is recorded, even when a session was
			// also opened.
			if (originalAuthenticationDateUtc.HasValue)
			{
				await business.AddEventAsync(
					EventTypes.TRUST_SERVICE_PROVIDER_TEMPORARY_ACCESS_ISSUED,
					document,
					user,
					$"OriginalAuthenticationDateUtc={originalAuthenticationDateUtc:o}");
			}
			else if (sessionOpened)
			{
				await business.AddEventAsync(
					EventTypes.TRUST_SERVICE_PROVIDER_SESSION_OPENED,
					document,
					user,
					null);
			}

			// Validation needs the provider's certificate, so it can only run after retrieval, and
			// it runs before any mark check or signing.
			ValidateStartSignature(document, flowAction, certificateWithKey.Certificate, user);

			// A non-empty encoded session tells the mark check that the browser has returned from
			// the provider.
			await checkIfMarksHaveBeenPositionedAsync(request, document, flowAction, browserReturned: !String.IsNullOrEmpty(encodedSession));

			// Only signing and completion are covered here, so validation failures in earlier
			// steps propagate instead of producing a failed response.
			try
			{
				var signaturePayload = await SignDocWithCertificateAsync(
					document,
					flowAction.Id,
					request.SignaturePositions,
					request.SignatureInitialsPositions,
					certificateWithKey,
					user,
					request.UserTimeZoneOffset,
					initialsImage: request.InitialsImage,
					signatureImageUpload: request.SignatureImage);

				var certificate = (Melsano.Pki.Certificate)certificateWithKey.Certificate;
				// The Base64 form of the certificate's SHA-256 thumbprint is recorded with the
				// completed signature.
				var signingThumbprint = Convert.ToBase64String(certificate.ThumbprintSHA256);

				// Recorded before completion runs, so a ValidationException during completion
				// still leaves this event logged.
				await business.AddEventAsync(EventTypes.USER_SIGNED, document, user, $"Document signed using TSP certificate by {user.Name} (ActionId: {flowAction.Id})");

				await completeDocumentSignatureAsync(
					document,
					flowAction,
					signaturePayload,
					user,
					signingThumbprint,
					evidencesModel);
			}
			catch (Melsano.Pki.ValidationException e)
			{
				return new CompleteSignatureResponse()
				{
					Success = false,
					ValidationResults = mc.ToModel(e.ValidationResults)
				};
			}

			// DurationMinutes is taken from the subscription setting, not from the handle.
			return new CompleteSignatureResponse()
			{
				Success = true,
				CloudSignatureSession = cloudSignatureSessionHandle == null
					? null
					: new CloudSignatureSessionHandleModel
					{
						SessionId = cloudSignatureSessionHandle.SessionId,
						Key = cloudSignatureSessionHandle.Key,
						ExpiresAtUtc = cloudSignatureSessionHandle.ExpiresAtUtc,
						DurationMinutes = cloudSessionDurationMinutes
					}
			};
		}
	}
}
