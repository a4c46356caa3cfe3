/*
 * Builds the evidence record for a signature, reads stored evidence and event details back from
 * blob storage, and handles refusing a document. Evidence combines client geolocation with
 * server-side request data and at most one authentication path. That path is chosen by priority
 * from the logged-in agent or the flow action ticket. RefuseAsync refuses through the caller's
 * pending flow action when one is given; otherwise it requires refusal permission on the document.
 * Both routes then delegate to RefuseDocumentAsync.
 */
using Melsano.Commons.BlobStorage;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Documents;
using Melsano.Signer.Api.Refusal;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Classes.Dto.FlowActionDto;
using Melsano.Signer.Site.Classes.Dto;
using Melsano.Signer.Site.Entities;
using Melsano.Spa.Engine.Authorization;
using System;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using TicketPhoneAuthenticationType = Melsano.Signer.Site.Classes.Dto.FlowActionDto.TicketPhoneAuthenticationType;

namespace Melsano.Signer.Site.Business
{
    public partial class DocumentService
    {
        public async Task<SignatureEvidencesModel> GetSignatureEvidencesModelAsync(
            Api.Signature.SignatureEvidencesFromClientModel? clientEvidences, string ipAddress,
            FlowActionTicket? ticket, User? user,
            FlowAction flowAction)
        {
            // Only geolocation is taken from the client-supplied evidences, which may be null; IP
            // address and user agent come from the server side.
            var serverEvidences = new SignatureEvidencesModel()
            {
                Version = signatureEvidencesVersionService.GetVersion(),
                Geolocation = clientEvidences?.Geolocation,
                IpAddress = ipAddress,
                UserAgent = RequestUserAgent.Get(httpContextAccessor.HttpContext),
            };

            {
                //verificar usuário do sistema
                if (ticket is null && business.AgentIfAny() is User loggedUser)
                {
                    // The first matching branch wins. A logged-in account counts only when there
                    // is no ticket, and a ticket email outranks an application id and then a
                    // phone. If nothing matches, no authentication type is added.
                    serverEvidences.AuthenticationTypes.Add(AuthenticationTypes.Account);
                    serverEvidences.AccountVerifiedEmail = loggedUser.EmailAddress;
                }
                //verificar email listado no grupo de assinaturas
                else if (ticket?.RecipientEmail is not null)
                {
                    serverEvidences.AuthenticationTypes.Add(AuthenticationTypes.TicketEmail);
                    serverEvidences.AuthenticatedEmail = ticket.RecipientEmail;
                }
                else if (ticket?.RequesterApplicationId is not null)
                {
                    //registrar login com app
                    serverEvidences.AuthenticationTypes.Add(AuthenticationTypes.Api);
                    // The application is looked up only for tickets requested by an API
                    // application, so its id and name can be recorded.
                    var application = await business.GetApplicationAsync(ticket.RequesterApplicationId.Value);
                    serverEvidences.AuthenticatedApplication = new AuthenticatedApplicationModel()
                    {
                        Id = application.Id,
                        Name = application.Name
                    };
                }
                else if (ticket?.RecipientPhone is not null && ticket.PhoneAuthenticationType is not null)
                {
                    // Any phone authentication type other than SMS is recorded as a WhatsApp code.
                    serverEvidences.AuthenticationTypes.Add(ticket.PhoneAuthenticationType.Value == TicketPhoneAuthenticationType.SMS
                       ? AuthenticationTypes.PhoneSmsCode
                       : AuthenticationTypes.PhoneWhatsAppCode);
                    serverEvidences.AuthenticatedPhoneNumber = ticket.RecipientPhone;
                }
            }

            // Signer identification is added whenever a user is supplied, whichever authentication
            // branch ran above.
            if (user is not null)
            {
                await setSignerIdentificationAsync(serverEvidences, user, flowAction);
            }
            return serverEvidences;
        }

        public async Task<(byte[] document, string contentType, string fileName)> GetSignatureDocumentEvidencesModelAsync(
            Guid evidencesStorageId)
        {
            // A missing blob becomes an API error carrying the requested id.
            var evidencesModelJsonBytes = await blobStorage.GetIfExistsAsync(BlobStorageFolders.SignatureEvidences, evidencesStorageId.ToString());
            if (evidencesModelJsonBytes is null) throw exception.Api(ErrorCodes.SignReportEvidencesNotFound, new { evidencesStorageId });

            var evidencesModel = SignatureEvidencesModel.Deserialize(evidencesModelJsonBytes);
            // The stored bytes are returned unchanged; they are deserialized only to name the
            // file. When Timestamp is null the name becomes "evidence_.json".
            return (evidencesModelJsonBytes, "application/json", $"evidence_{evidencesModel.Timestamp?.UtcDateTime:yyyy-MM-dd-HH-mm}.json");
        }

        public async Task<DocumentEventDetailsModel> GetDocumentEventDetailsAsync(Guid documentId,
            int eventId)
        {
            // First throws if no event matches the document and event id.
            var eventDto = (await eventRepository.SelectByDocumentAsync(documentId, eventId)).First();
            eventDto.Deconstruct(out var @event, out var description);

            // Details is a pipe-separated list. The first segment starting with "jsonBlobId:" has
            // that 11-character prefix cut off, so "a|jsonBlobId:abc" yields "abc".
            var detailsJsonBlobId = @event.Details?.Split("|", StringSplitOptions.RemoveEmptyEntries)
                .FirstOrDefault(s => s.StartsWith("jsonBlobId:"))?[11..];

            // Events without a blob reference return null even though the return type is
            // non-nullable.
            if (detailsJsonBlobId is null) return null!;

            // Only information and flow edits have typed detail blobs; other event types pass a
            // null source to the mapper.
            var detailsSource = @event.Type switch
            {
                EventTypes.DocumentEditedInformation => (object)(await jsonService.GetIfExistsAsync<DocumentEventInformationEditedDetailsModel>(
                    BlobStorageFolders.EventDetails, detailsJsonBlobId))!,
                EventTypes.DocumentEditedFlow => (await jsonService.GetIfExistsAsync<DocumentEventFlowEditedDetailsModel>(
                    BlobStorageFolders.EventDetails, detailsJsonBlobId))!,
                _ => null,
            };

            return mc.ToModel(@event, description, detailsSource)!;
        }

        public async Task RefuseAsync(RefusalRequest request, Entities.Document document, ClaimsPrincipal claims)
        {
            var currentAgent = business.CurrentAgent;
            FlowAction? flowAction = null;
            Guid? ruleUserId = null;

            if (request.FlowActionId.HasValue)
            {
                // The flow action must belong to this document and still be pending for the
                // current user before any refusal.
                flowAction = flowActionRepository.GetDocumentFlowActionById(document, request.FlowActionId.Value);
                flowActionService.ValidateIsPendingForUser(flowAction, business.UserAgent());
                // The rule entry is matched by the current agent's id, and First throws if the
                // agent is not listed. Other flow action kinds leave ruleUserId null.
                ruleUserId = flowAction switch
                {
                    SignRule signRule => signRule.SignRuleUsers.First(u => u.UserId == currentAgent.Id).Id,
                    ApproverRule approverRule => approverRule.ApproverRuleUsers.First(u => u.UserId == currentAgent.Id).Id,
                    _ => null,
                };
            }
            else
            {
                // Without a flow action, refusing requires the document's refuse permission
                // instead.
                await authService.RequirePermissionAsync(claims, document, Permissions.RefuseDocument);
            }

            await RefuseDocumentAsync(ruleUserId, flowAction, document, currentAgent, request.Reason, false);
        }
    }
}
