/*
 * Completes a signature made with a trust service provider's cloud certificate and returns the
 * result, including any cloud signature session to reuse later. The signer and document come
 * either from an invitation ticket or from the current user and the requested document id. The
 * subscription decides whether a cloud signature session may be kept and for how long. The
 * certificate is then obtained, any session reuse is logged, the start and the mark positions are
 * checked, and the document is signed and completed. Validation failures raised during signing
 * come back as an unsuccessful response instead of an exception.
 */
using Hangfire;
using Melsano.Commons.BlobStorage.Abstractions;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.EmailTemplates;
using Melsano.Signer.Api.Mark;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Api.TrustServiceProviders;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Entities;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using TrustServices = Melsano.Pki.BrazilTrustServices;
using Melsano.Commons.EmailSender;
using Melsano.Commons.SmsSender;
using Melsano.Pki;
using Melsano.Datavalid.Api;
using Melsano.Commons.TrustArbitrator;
using System.Diagnostics.CodeAnalysis;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Integrations.Secullum.Dtos;
using Melsano.NFEio.Client;
using Melsano.Signer.Site.Exceptions;

namespace Melsano.Signer.Site.Business
{
    public partial class DocumentService
    {
        public async Task<Api.Signature.CompleteSignatureResponse> CompleteSignatureAsync(Api.TrustServiceProviders.BaseTrustServiceProviderSignRequest request, string ipAddress, string code, string state, string encodedSession)
        {
            Entities.User user;
            Entities.Document doc;
            Entities.FlowAction flowAction;
            if (!string.IsNullOrEmpty(request.Ticket))
            {
                // The request contains a ticket: this means the document is to be signed by someone previously invited to sign/approve
                // It can be an Entities.External or someone in an internal flow (Entities.User or a group of them)
                (doc, flowAction, user) = await resolveTicketSignerAsync(request.Ticket, request.FlowActionId, request.DocumentId, request.Key, ipAddress);
            }
            else
            {
                // No ticket: the document is to be signed by the owner or an authenticated user
                user = business.UserAgent();

                // A missing DocumentId is looked up as Guid.Empty. Deleted documents are excluded.
                doc = await documentRepository.SelectByIdAsync(request.DocumentId ?? Guid.Empty, includeDeleted: false);
                // Picks the first flow action whose agent is the current user. It is null when the
                // user has no action on this document.
                flowAction = doc.FlowActions.FirstOrDefault(fa => fa.AgentId == user.Id);
            }

            // Uses the subscription already loaded with the document and queries it by id only
            // when the navigation is null.
            var subscription = doc.Subscription ?? await subscriptionRepository.SelectByIdAsync(doc.SubscriptionId);
            var allowCloudSignatureSession = subscriptionService.CheckCloudSignatureSessionEnabled(subscription);
            var cloudSignatureSessionDurationMinutes = subscriptionService.GetCloudSignatureSessionDurationMinutes(subscription);

            // Only the TrustServiceProviderSignRequest subtype carries KeepSessionActive, so any
            // other request type signs with false.
            var keepSessionActive = (request as Api.TrustServiceProviders.TrustServiceProviderSignRequest)?.KeepSessionActive ?? false;
            // Null unless the request is the active-session subtype, in which case null SessionId
            // and SessionKey are passed to the certificate lookup.
            var activeSessionRequest = request as Api.TrustServiceProviders.TrustServiceProviderActiveSessionSignRequest;

            // The lookup returns four values: the certificate, whether an active session was
            // reused, the original SSO authentication time if an SSO session was reused, and the
            // session to hand back to the client, if any.
            var (certificate, sessionReused, originalAuthenticationDateUtc, cloudSignatureSession) =
                await signatureService.GetTspCertificateAsync(code, state, encodedSession,
                                                              subscription?.Id,
                                                              user?.Id,
                                                              request.Provider,
                                                              allowCloudSignatureSession,
                                                              keepSessionActive,
                                                              cloudSignatureSessionDurationMinutes,
                                                              activeSessionRequest?.SessionId,
                                                              activeSessionRequest?.SessionKey
                                                            );

            // Log an event if the SSO sessions and/or active sessions were reused
            if (originalAuthenticationDateUtc != null)
            {
                // SSO reuse takes precedence. When both an original authentication date and
                // sessionReused are set, only this event is logged. The date uses the round-trip
                // "o" format.
                await business.AddEventAsync(EventTypes.SignInReusedSso, doc, user, $"OriginalAuthenticationDateUtc={originalAuthenticationDateUtc:o}");
            }
            else if (sessionReused)
            {
                await business.AddEventAsync(EventTypes.SignInReusedActiveSession, doc, user);
            }

            // check if user can or can't sign
            ValidateStartSignature(doc, flowAction, certificate.Certificate, user);

            // check if document as needy signature
            normalizeSignaturePositions(request, SignatureTypes.Digital);
            // The last argument is true whenever an encoded session string was supplied.
            await checkIfMarksHaveBeenPositionedAsync(request, doc, flowAction, !string.IsNullOrEmpty(encodedSession));

            // Only ValidationException thrown inside this block becomes an unsuccessful response.
            // Anything thrown by the earlier steps, such as ticket resolution, the certificate
            // lookup or the start validation, reaches the caller.
            try
            {
                var docUserSig = await SignDocWithCertificateAsync(doc, flowAction.Id, request.SignaturePositions, request.SignatureInitialsPositions, certificate, user,
                    request.UserTimeZoneOffset, false, null, request.InitialsImage, true, request.SignatureImage);

                // A SHA-256 thumbprint is 32 bytes, so this is always a 44-character Base64
                // string.
                var thumbprint = Convert.ToBase64String(certificate.Certificate.ThumbprintSHA256);

                // Log an event that the document was signed using a TSP certificate.
                await business.AddEventAsync(EventTypes.SignedTspCert, doc, user, $"Document signed using TSP certificate by {user.Name} (ActionId: {flowAction.Id})");
                await completeDocumentSignatureAsync(doc, flowAction, docUserSig, user, thumbprint);

                // CloudSignatureSession is filled only when the certificate lookup produced a
                // session. Its duration echoes the subscription setting, not a value from the
                // session.
                return new Api.Signature.CompleteSignatureResponse
                {
                    Success = true,
                    CloudSignatureSession = cloudSignatureSession != null ? new()
                    {
                        SessionId = cloudSignatureSession.SessionId,
                        Key = cloudSignatureSession.Key,
                        ExpiresAtUtc = cloudSignatureSession.ExpiresAtUtc,
                        DurationMinutes = cloudSignatureSessionDurationMinutes
                    }
                    : null
                };
            }
            catch (ValidationException vex)
            {
                return new Api.Signature.CompleteSignatureResponse { Success = false, ValidationResults = mc.ToModel(vex.ValidationResults), };
            }
        }
    }
}
