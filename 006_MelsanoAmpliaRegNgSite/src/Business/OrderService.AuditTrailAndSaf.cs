/*
 * Manages several order tasks: temporary blobs (video conference images, agreement previews, audit
 * trail PDFs), the SAF validation step and its reports, status changes, the start of ADSS
 * certificate issuing, ADSS session user changes and cancellation. Generated files share one
 * pattern: the content is written to a new Guid in the Temp blob folder, and a download link
 * carrying that Guid is returned. A matching Get method later reads the file back by that id.
 * Methods that change the order usually add an event through entitiesRepository, and most then
 * persist through UpdateAndSaveOrderAsync.
 */
using Melsano.Spa.Engine.Services;
using Melsano.Abstractions;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Api.Orders.Adss;
using Melsano.AmpliaRegNg.Api.Saf;
using Melsano.AmpliaRegNg.Api.Webhooks;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.AmpliaRegNg.Site.Services.Ascertia;
using Melsano.AmpliaRegNg.Site.Services.DocumentGeneration;
using Melsano.AmpliaRegNg.Site.Services.Flavours;
using System.Security.Cryptography.X509Certificates;
using iTextSharp.text.pdf.security;
using Melsano.Pki;
using Grant.Id.Api.Models;
using Grant.Id.Client;
using Melsano.Commons.BlobStorage;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Entities;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;

namespace Melsano.AmpliaRegNg.Site.Business
{

    public partial class OrderService : IOrderService
    {

        /// <summary>
        /// Keys the image by the video conference id, the same key
        /// GetLatestUploadedImageDataUrlAsync reads, so that method only finds the image stored
        /// under that id.
        /// </summary>
        public async Task UploadVideoConferenceImageAsync(VideoConference videoConference, FileContentModel request)
        {            
            // Runs before the blob write, so an order that is not editable leaves storage
            // untouched.
            EnsureOrderDataIsEditable(videoConference.Order);            
            await blobStorage.PutAsync(BlobStorageFolders.Temp, videoConference.Id, request.Content);
            // Clearing ActionStep is persisted only by the SaveChangesAsync below, after the
            // upload has succeeded.
            videoConference.ActionStep = null;                       
            
            await dbContext.SaveChangesAsync();
        }

        public async Task<Api.VideoConference.LatestUploadedImageDataResponse> GetLatestUploadedImageDataUrlAsync(VideoConference videoConference)
        {            
            byte[] imageBytes = await blobStorage.GetIfExistsAsync(BlobStorageFolders.Temp, videoConference.Id);            
            // Returns null, not an error, when nothing has been uploaded yet under this conference
            // id.
            if (imageBytes == null)
            {
                return null;
            }

            string base64 = Convert.ToBase64String(imageBytes);

            // Produces a string shaped like "data:<mime type>;base64,<content>", with the mime
            // type detected from the image bytes rather than taken from the upload.
            string imageDataUrl = $"data:{Classes.Util.GetImageMimeTypeByBytes(imageBytes)};base64,{base64}";

            return new Api.VideoConference.LatestUploadedImageDataResponse { ImageDataUrl = imageDataUrl };
        }

        /// <summary>
        /// Reads whatever Temp blob has the given id; it does no check that the blob is a zip.
        /// </summary>
        public async Task<Stream> GetZipFileAsync(Guid id)
        {
            return await blobStorage.OpenReadAsync(BlobStorageFolders.Temp, id);
        }

        /// <summary>
        /// The agreement as it will read, generated to a temporary file in the request's culture and handed out
        /// by a download link the pending-agreement endpoint serves.
        /// </summary>
        public async Task<AgreementPreviewResponse> GenerateAgreementPreviewAsync(Order order, Microsoft.AspNetCore.Http.HttpContext httpContext)
        {
            // A fresh Guid per call gives every preview its own Temp blob, so two previews of one
            // order never overwrite each other.
            var blobId = Guid.NewGuid();

            // The preview prints the holder's issue key 1, which the agreement acceptance requires: an order
            // without one yet (a presential one; video identification, online issuance and pre-approved
            // orders get theirs earlier) is given it here, once.
            if (!orderConfig.Value.DisableIssueKey1 && string.IsNullOrEmpty(order.ProtectedIssueKey1))
            {
                order.SetIssueKey1(dataProtectionProvider, issueKeyGenerator.Generate());
                // The key is saved before the document is generated, so it stays on the order even
                // if generation below fails.
                await UpdateAndSaveOrderAsync(order);
            }

            // Disposing the write stream at the end of the using block finishes the blob before
            // the link to it is returned.
            using (var stream = await blobStorage.OpenWriteAsync(BlobStorageFolders.Temp, blobId))
            {
                await documentGenerator.GenerateAgreementPreviewAsync(order, stream);
            }

            return new AgreementPreviewResponse
            {
                Url = accessTicketProvider.GetDownloadLink($"/api/pending-agreements/{blobId}"),
            };
        }

        /// <summary>
        /// Writes the audit trail PDF to a new Temp blob and describes it as a file. The name joins
        /// the configured prefix with the order number: with prefix "Trail" and order 123 it gives
        /// "Trail-123.pdf".
        /// </summary>
        public async Task<GenerateAuditTrailResponse> GenerateAuditTrailFileAsync(Order order)
        {
            // gera a trilha 
            var blobId = Guid.NewGuid();

            using (var stream = await blobStorage.OpenWriteAsync(BlobStorageFolders.Temp, blobId))
            {
                await GenerateAuditTrailAsync(order, stream);
            }            

            // retorna o response
            return new GenerateAuditTrailResponse
            {
                File = new FileModel
                {
                    Id = blobId,
                    Location = accessTicketProvider.GetDownloadLink($"/api/orders/{order.Number}/audit-trail/{blobId}"),
                    Name = $"{fileNames.Value.AuditTrail}-{order.Number}.pdf",
                    ContentType = System.Net.Mime.MediaTypeNames.Application.Pdf
                }
            };
        }

        /// <summary>
        /// Looks up only the blob id in Temp; the order number in the download route is not used
        /// here.
        /// </summary>
        public async Task<Stream> GetAuditTrailFileAsync(Guid id)
        {
            return await blobStorage.OpenReadAsync(BlobStorageFolders.Temp, id);
        }

        /// <summary>
        /// Gera o pdf da Trilha de Auditoria para uma ordem
        /// </summary>
        public async Task GenerateAuditTrailAsync(Site.Entities.Order order, Stream outStream)
        {
            // lista de eventos deste fluxo
            var events = await dbContext.Events.Include(e => e.Agent)
                .Where(e => e.EntityId == order.Id)
                .OrderBy(e => e.DateUtc)
                .ToListAsync();
            // Deferred projection over the loaded list; the Contains below turns it into an IN
            // list of these ids in the query.
            var eventIds = events.Select(e => e.Id);      
            
            // Keyed by EventId: events without data get no entry, and two data rows for one event
            // would make ToDictionaryAsync throw.
            var eventDatas = await dbContext.EventData
                .Include(ed => ed.Device)
                .Where(ed => eventIds.Contains(ed.EventId))
                .ToDictionaryAsync(ed => ed.EventId);

            // buscar do banco os eventos + dados agrupado para passar separado
            var auditModel = await eventAnonymizationService.ToAuditTrailModelAsync(order, events);

            // envia para o documentGenerator
            await documentGenerator.GenerateAuditTrailAsync(order, auditModel, eventDatas, outStream);
        }

        public async Task GenerateSafReportByOrderDataAsync(Order order, Stream buffer)
        {                       
            // Fails with SafSearchNotFound unless a by-order-data search was stored for this
            // order.
            if (!order.SafSearchByOrderDataStorageId.HasValue)
            {
                throw new ApiException(ErrorCodes.SafSearchNotFound, $"The order {order.Id} doesn't have any SAF queries by order data");
            }

            await safService.GenerateReportByOrderDataAsync(buffer, order);
        }

        public async Task GenerateSafReportByQueryAsync(Order order, Stream buffer)
        {
            
            // Same guard as above, but for the by-query search storage id.
            if (!order.SafSearchByQueryStorageId.HasValue)
            {
                throw new ApiException(ErrorCodes.SafSearchNotFound, $"The order {order.Id} doesn't have any SAF queries");
            }

            await safService.GenerateReportByQueryAsync(buffer, order);            
        }

        public async Task UpdateOrderSafStepAsync(Order order, OrderSafValidationStepRequest request)
        {
            EnsureOrderDataIsEditable(order);

            // The step can be recorded only once; RedoSafStepAsync removes the mark so it can be
            // recorded again.
            if (order.CompletedValidationSteps.Contains(OrderValidationSteps.SafStep))
            {
                //Não é possível repetir o passo do SAF
                throw new ApiException(ErrorCodes.SafDuplicateStepNotAllowed, "SAF step already concluded");
            }

            // A suspected result needs face biometrics. The error is collected here, and
            // EnsureValidModel below acts on all collected errors.
            if (request.Suspected && request.FaceBiometrics == null)
            {
                business.AddModelError(nameof(request.FaceBiometrics), "FaceBiometrics is required for suspect orders");
            }

            business.EnsureValidModel();
            
            if (request.Suspected)
            {
                //Copiar o arquivo de UPLOAD para SuspectedFaceBiometrics
                var blobId = Guid.NewGuid();
                
                // The uploaded file is copied under a new id, and the event data points to that
                // copy rather than to the upload.
                await blobStorage.CopyAsync(BlobStorageFolders.Uploads, request.FaceBiometrics.Id, BlobStorageFolders.OrderSuspectedFaceBiometrics, blobId);
                order.Suspected = true;
                entitiesRepository.AddEvent(requestContext.Agent, EventTypes.MarkedAsSuspect, order, null, new EventData
                {
                    SuspectedFaceBiometricsBlobId = blobId,
                    SuspectedFaceBiometricsMimeType = request.FaceBiometrics.ContentType
                });

                // Rewrites the whole stored query document with Suspect set to true; orders
                // without a stored query skip this.
                if (order.SafSearchByQueryStorageId.HasValue)
                {
                    var fileContent = await blobStorage.GetStringAsync(BlobStorageFolders.SafSearchByQuery, order.SafSearchByQueryStorageId.Value);
                    var safQuery = JsonConvert.DeserializeObject<SafSearchByQuery>(fileContent);

                    safQuery.Suspect = true; //Faz a atualização

                    await blobStorage.PutAsync(BlobStorageFolders.SafSearchByQuery, order.SafSearchByQueryStorageId.Value, Constants.DefaultBlobEncoding.GetBytes(JsonConvert.SerializeObject(safQuery)));
                }
            }
            else
            {
                // Only an event is added; order.Suspected is not changed on this path.
                entitiesRepository.AddEvent(requestContext.Agent, EventTypes.UnmarkAsSuspect, order);
            }

            // Evaluated before SetCompletedValidationStep, so it sees the order with the SAF step
            // still open.
            var shouldValidateAfterStep = isSafPendingBeforeVideoConference(order);

            order.SetCompletedValidationStep(OrderValidationSteps.SafStep);

            if (shouldValidateAfterStep)
            {
                // The notification runs before the order is saved below.
                await notifyVideoConferenceAllowedIfReadyAsync(order);
            }

            await UpdateAndSaveOrderAsync(order);
        }

        /// <summary>
        /// Does nothing when the SAF step is not completed; when it is, only orders not marked
        /// suspected may redo it.
        /// </summary>
        public async Task RedoSafStepAsync(Order order)
        {
            EnsureOrderDataIsEditable(order);            

            if (order.CompletedValidationSteps.Contains(OrderValidationSteps.SafStep))
            {
                if (order.Suspected)
                {
                    throw new ApiException(ErrorCodes.OrderSuspected, $"Cannot redo SAF for suspected orders");
                }
                else
                {
                    order.RemoveCompletedValidationStep(OrderValidationSteps.SafStep);
                    entitiesRepository.AddEvent(requestContext.Agent, EventTypes.RedoSafStepRequested, order);
                    await UpdateAndSaveOrderAsync(order);
                }
            }
        }

        /// <summary>
        /// Sets the ignore flag and records the caller's reason in the event, with no editable
        /// check in this method.
        /// </summary>
        public async Task UnflagAutomaticSafSuspectAsync(Site.Entities.Order order, Api.Orders.UnflagAutomaticSafSuspectRequest request)
        {
            order.IgnoreAutomaticSafMatch = true;

            entitiesRepository.AddEvent(requestContext.Agent, EventTypes.UnflaggedAutomaticSafSuspect, order, request.Reason);

            await UpdateAndSaveOrderAsync(order);
        }

        public async Task SetStatusAsync(Order order, OrderStatus newStatus, bool creation = false, OrderStatusTransitionDescDto transitionDesc = null)
        {
            // On creation there is no previous status, so null is passed on instead of the order's
            // current value.
            var previousStatus = creation ? null : (OrderStatus?)order.Status;
            order.Status = newStatus;

            await UpdateOrderStatusAsync(previousStatus, newStatus, order, transitionDesc);
        }

        public async Task<StartAdssCertificateIssuingResponse> StartAdssCertificateIssuingAsync(Order order, StartAdssCertificateIssuingRequest request, IssuePreparationSession session)
        {
            var mappedRequest = new PublicStartCertificateIssuingRequest
            {
                State = request.State
            };

            // Validation runs before the request has a CSR; the CSR is set only after the ADSS key
            // pair is obtained.
            validateStartCertificateIssuing(order, mappedRequest);

            // The CSR for this flow comes from the ADSS key pair, so an order with a pre-uploaded
            // CSR is refused.
            if (order.CsrPreUploaded)
            {
                throw new Melsano.AmpliaRegNg.Site.Classes.ApiException(ErrorCodes.AdssBlockedByOrderCsr, "Unable to start as order already has a pre-uploaded CSR set");
            }

            // On ADSS, register user (if needed) and/or validate pin face and pin register code
            var authFailure = await adssService.RegisterUserOrCheckAuthenticationAsync(session.AdssUserId, request.Pin, session.AdssUserId, order.Holder.Phone);

            // On a registration or authentication failure the response carries only Failure; no
            // key pair is fetched and issuing does not start.
            if (authFailure != null)
            {
                return new StartAdssCertificateIssuingResponse { Failure = authFailure.Value };
            }

            // Get or generate the ADSS key pair
            var (adssKeyId, adssCsr) = await adssService.GetOrCreateKeyPairAsync(session.AdssUserId, flavourService.GetDefaultAdssKeyId(order), request.Pin);
            // The ADSS key id goes to performStartCertificateIssuingAsync separately, while the
            // CSR travels in the mapped request.
            mappedRequest.Csr = adssCsr;

            // Start the issuing
            var startCertificateIssuingResponse = await performStartCertificateIssuingAsync(order, mappedRequest, session.AdssUserId, adssKeyId);

            return new StartAdssCertificateIssuingResponse
            {
                AgreementUrl = startCertificateIssuingResponse.AgreementUrl,
                State = startCertificateIssuingResponse.State,
                ExpiresIn = startCertificateIssuingResponse.ExpiresIn
            };
        }

        /// <summary> Change the ADSS user from the issue preparation session. </summary>
        public async Task<ChangeIssuingSessionAdssUserResponse> ChangeIssuingSessionAdssUserAsync(IssuePreparationSession session,string newAdssUserId)
        {
            // Check ADSS Registration only (no register/get credentials on Grant)
            AdssUserRegistrationModel userRegistration = await adssService.CheckUserRegistrationAsync(newAdssUserId);

            (var newSession, var newState) = apiSessionProvider.CreateIssuePreparationSession(session.OrderNumber, session.KeyMediaType, userRegistration.UserId);

            // A new session is created for the same order and key media type; the response returns
            // its state and the milliseconds until it expires.
            return new ChangeIssuingSessionAdssUserResponse
            {
                State = newState,
                UserRegistration = userRegistration,
                ExpiresIn = timeProvider.GetMillisecondsUntil(newSession.ExpiresOn)
            };
        }

        /// <summary>
        /// Cancela uma ordem
        /// </summary>
        /// <exception cref="ApiException" />
        
        public async Task CancelAsync(Order order, OrderCancelRequest request)
        {
            // Orders that CanCancel rejects fail with CannotCancelOrder before any change is made.
            if (!order.CanCancel)
            {
                throw new ApiException(ErrorCodes.CannotCancelOrder, $"Cannot cancel order {order.Id}");
            }

            var transitionDesc = new OrderStatusTransitionDescDto
            {
                Description = request.Description
            };

            // The status changes first. The event, the Brazil-specific cancel and the save follow,
            // and a single UpdateAndSaveOrderAsync at the end persists them together.
            await SetStatusAsync(order, OrderStatus.Canceled, false, transitionDesc);
            entitiesRepository.AddEvent(requestContext.Agent, EventTypes.OrderCanceledByApi, order, request.Description);

            // Only BrazilOrder instances make this extra cancel call.
            if (order is BrazilOrder brazilOrder)
            {
                // Ignorar o response, pois não iremos persistí-lo.
                await CancelNorletraPSBioTcnAsync(brazilOrder, null, false);
            }

            await UpdateAndSaveOrderAsync(order);
        }
    }
}
