using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.NorletraPSBio;
using Melsano.AmpliaRegNg.Api.DocumentValidation;
using Melsano.AmpliaRegNg.Api.Holders;
using Melsano.AmpliaRegNg.Api.Otps;
using Melsano.AmpliaRegNg.Api.Reports;
using Melsano.AmpliaRegNg.Api.VideoConference;
using Melsano.AmpliaRegNg.Api.Webhooks;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.AmpliaRegNg.Site.Services.NorletraPSBio;
using Melsano.AmpliaRegNg.Site.Services.DocumentValidation;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Orders;
using Melsano.Commons.BlobStorage;
using Melsano.TelreTo.Api;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ErrorCodes = Melsano.AmpliaRegNg.Api.ErrorCodes;
using EventTypes = Melsano.AmpliaRegNg.Api.EventTypes;
using OrderStatus = Melsano.AmpliaRegNg.Api.OrderStatus;

namespace Melsano.AmpliaRegNg.Site.Business;

public partial class OrderService : IOrderService
{
    public JoinVideoConferenceResponse JoinVideoConference(Order order, string videoConferenceNumber)
    {
        // This must run first: it throws when ActiveVideoConference is null, which the next line
        // dereferences.
        checkVideoConferenceActive(order, videoConferenceNumber);

        if (!order.ActiveVideoConference.UserHasAccepted)
        {
            throw new ApiException(ErrorCodes.OrderHasNoTermsAccepted, "Cannot join video conference without accepting it's terms");
        }

        var response = new JoinVideoConferenceResponse
                       {
                           VideoConferenceInfo = getVideoConferenceInfo(false, Guid.NewGuid(), order.ActiveVideoConference, order.Holder.Name, false),
                           AuthorityName = order.RegistrationAuthority.Name,
                           AgentName = order.ValidationAgent.Name,
                           AuthorityEmail = order.RegistrationAuthority.EmailAddress,
                           AuthorityPhone = order.RegistrationAuthority.FormattedPhone,
                           HolderName = order.Holder.Name,
                           HolderIdentifier = order.Holder.Identifier,
                           ActionTicket = accessTicketProvider.GetDownloadLink($"/api/video-conference/{order.ActiveVideoConferenceId.Value}/action"),
                           UploadImageTicket = accessTicketProvider.GetDownloadLink($"/api/video-conference/{order.ActiveVideoConferenceId.Value}/upload")
                       };

        return response;
    }

    private void checkVideoConferenceActive(Entities.Order order, string videoConferenceNumber)
    {
        if (order.ActiveVideoConference == null)
        {
            throw new ApiException(ErrorCodes.OrderHasNoVideoConferenceData, $"Order {order.Id} has no video conference data");
        }

        // A number from any conference other than the active one is reported as expired.
        if (order.GetActiveVideoConferenceNumber() != videoConferenceNumber)
        {
            throw new ApiException(ErrorCodes.OrderVideoConferenceExpired, $"The video conference {videoConferenceNumber} has expired");
        }
    }


    public async Task<AcceptVideoConferenceTermsResponse> AcceptVideoConferenceTermsAsync(Order order, string videoConferenceNumber, ValidateSuccessOtpRequest request)
    {
        EnsureOrderDataIsEditable(order);

        //check otp
        ensureValidOtpSucessSession(order, OtpPurposes.AcceptVideoConferenceTerms, request.State);

        // The editability and OTP checks come before the conference check, and the acceptance date
        // is set only after all three pass.
        checkVideoConferenceActive(order, videoConferenceNumber);

        // JoinVideoConference refuses entry while UserHasAccepted is false.
        order.ActiveVideoConference.UserAcceptanceDate = timeProvider.Now;

        await UpdateAndSaveOrderAsync(order);

        return new AcceptVideoConferenceTermsResponse
        {
            JoinAccessTicket = accessTicketProvider.Issue($"/api/orders/{order.Number}/video-conference/{order.GetActiveVideoConferenceNumber()}/join")
        };
    }

    private async Task<(GetOperationResponse, CpfExistsWithSourceResponse)> processSimilarPSBioEnrollAndGetOperationAsync(BrazilOrder brazilOrder)
    {
        // Similar is processed before the operation is fetched, so the operation read next is
        // expected to be Enroll or Verify. That is why Similar below is treated as an internal
        // error and not an ApiException.
        await processPSBioSimilarEnrollAsync(brazilOrder);

        return await norletraPSBioService.GetOperationAsync(brazilOrder);
    }

    private async Task<AppBiometricBaseResponse> runFaceOnlyPSBioTransactionAsync(Order order, byte[] face, string icaoJustification)
    {
        var brazilOrder = ensureBrazilOrder(order);

        var (operationResponse, cpfExistsWithSourceResponse) = await processSimilarPSBioEnrollAndGetOperationAsync(brazilOrder);

        // A null response means there is no CPF data to persist, so the save is skipped.
        if (cpfExistsWithSourceResponse != null)
        {
            await SaveCpfExistsDataAsync(brazilOrder, cpfExistsWithSourceResponse);
        }

        var biometricsData = buildFaceOnlyBiometricsData(face, icaoJustification);

        //after obtaining the operation perform it's business execution
        AppBiometricBaseResponse appResponse = operationResponse.Operation switch
                                               {
                                                   BiometricCollectionOperationTypes.Enroll => await NorletraPSBioEnrollAsync(order, biometricsData, false, false),
                                                   BiometricCollectionOperationTypes.Verify => await NorletraPSBioVerifyAsync(order, biometricsData, false, false),
                                                   BiometricCollectionOperationTypes.Similar => throw new InvalidOperationException($"Unexpected {nameof(BiometricCollectionOperationTypes)} {operationResponse.Operation} for the face biometrics of order {order.Id}"), //unexpected operation since Similar has been processed before
                                                   _                                        => throw new ApiException(ErrorCodes.FunctionalityDeclined, $"Received unexpected {nameof(BiometricCollectionOperationTypes)} {operationResponse.Operation} for the face biometrics of order {order.Id}")
                                               };

        return appResponse;
    }

    public async Task<SubmitPhotoResponse> SubmitVideoConferencePhotoAsync(User user, Order order, FaceContentModel request)
    {
        EnsureOrderDataIsEditable(order);

        if (order.ActiveVideoConference == null)
        {
            throw new ApiException(ErrorCodes.OrderHasNoVideoConferenceData, $"Order {order.Id} has no video conference data");
        }

        // The face-only PSBio transaction runs only for Modern certificates with the biometrics
        // step and DAT collection. In every other case the photo is stored directly.
        if (order.Type.Format == CertificateFormats.Modern
         && order.Type.BiometricsStepEnabled
         && orderConfig.Value.BiometricCollectionType == BiometricCollectionTypes.DAT)
        {
            var appResult = await runFaceOnlyPSBioTransactionAsync(order, request.Content, request.IcaoJustification);

            //stop if biometricsResponse wasn't successfull
            if (!appResult.Success)
            {
                // On failure the photo is not stored and validations are not redefined. Any CPF
                // data saved by the transaction stays.
                return new SubmitPhotoResponse { Failure = appResult.Failure, LowQualityBodyParts = appResult.LowQualityBodyParts };
            }
        }

        // Cria entidade HolderFile e salva no banco
        var holderFile = new HolderFile
                         {
                             Id = combProvider.Create(),
                             Holder = order.Holder,
                             FileName = fileNames.Value.VideoConferencePhoto + Util.GetExtension(request.MimeType),
                             MimeType = request.MimeType,
                             Type = HolderFileTypes.VideoConferencePhoto.ToString(),
                             CreationDate = timeProvider.Now,
                         };

        // This only tracks the entity. If the blob upload below throws, the HolderFile is not
        // saved by this method.
        await dbContext.HolderFiles.AddAsync(holderFile);

        //obtém o id do arquivo pra usar como chave do armazenamento
        await blobStorage.PutAsync(BlobStorageFolders.HolderFiles, holderFile.Id, request.Content);

        await UpdateAndSaveOrderAsync(order);

        //after checking whole information and attachments, validation can start
        await documentValidationService.DefineAndSaveOrderValidationsAsync(order, hasBiometricChanges: true);

        return new SubmitPhotoResponse();
    }

    public async Task<(Stream fileStream, string fileName, string mimeType)> GetLegacyLivenessImageAsync(Guid id)
    {
        // The open stream is handed to the caller, who must dispose it.
        var fileStream = await blobStorage.OpenReadAsync(BlobStorageFolders.LivenessImages, id);
        return (fileStream, fileNames.Value.LivenessImage + ".jpeg", "image/jpeg");
    }

    private async Task<Melsano.TelreTo.Api.Bio.Sessions.BioSessionResultDataModel> validateAndGetRestBioResultAsync(Guid livenessSessionId)
    {
        var sessionResult = await restBioService.GetSessionResultDataAsync(livenessSessionId);

        // A missing FaceData or FaceImage is rejected here, so callers can read FaceData.FaceImage
        // without null checks.
        if (sessionResult.FaceData?.FaceImage == null)
        {
            throw new ApiException(ErrorCodes.NoLivenessImageInLivenessSession, $"Liveness session {livenessSessionId} does not contains a liveness image");
        }

        return sessionResult;
    }

    public async Task<(byte[] fileContent, string fileName, string mimeType)> GetLivenessImageAsync(Guid id)
    {
        var sessionResult = await validateAndGetRestBioResultAsync(id);

        return (sessionResult.FaceData.FaceImage.Content, fileNames.Value.LivenessImage + ".jpeg", "image/jpeg");
    }

    public async Task<(Stream fileStream, string fileName, string mimeType)> GetLegacyLivenessTrailAsync(Order order)
    {
        if (!order.LivenessTrailStorageId.HasValue)
        {
            throw new ApiException(ErrorCodes.NoLivenessTrail, $"Order {order.Id} does not have a liveness trail");
        }

        var fileStream = await blobStorage.OpenReadAsync(BlobStorageFolders.LivenessTrail, order.LivenessTrailStorageId.Value);

        return (fileStream, fileNames.Value.LegacyLivenessTrail + ".zip", "application/zip");
    }

    public async Task<(Stream fileStream, string fileName, string mimeType)> GetLivenessTrailAsync(Order order)
    {
        if (!order.LivenessSessionId.HasValue)
        {
            throw new ApiException(ErrorCodes.NoLivenessTrail, $"Order {order.Id} does not have a liveness trail");
        }

        var reportStream = await restBioService.OpenResultReportAsync(order.LivenessSessionId.Value);
        return (reportStream, fileNames.Value.LivenessTrail + ".pdf", "application/pdf");
    }

    public async Task<FileContentModel> GetLastLivenessImageContentAsync(Order order)
    {
        if (!order.LivenessSessionId.HasValue)
        {
            throw new ApiException(ErrorCodes.OrderHasNoLivenessImage, $"Order {order.Id} does not have a liveness image");
        }

        var sessionResult = await validateAndGetRestBioResultAsync(order.LivenessSessionId.Value);

        return new FileContentModel
               {
                   Content = sessionResult.FaceData.FaceImage.Content,
                   MimeType = sessionResult.FaceData.FaceImage.ContentType
               };
    }

    public VideoConferenceHolderActionModel GetVideoConferenceHolderAction(VideoConference videoConference)
    {
        // ActionStep is nullable and holds one value, so at most one of these two flags is true.
        // Null means no pending holder action.
        var requiresAgreementAcceptance = videoConference.ActionStep.HasValue && videoConference.ActionStep.Value == VideoConferenceActionSteps.AgreementAcceptanceRequired;
        var requiresLiveness = videoConference.ActionStep.HasValue && videoConference.ActionStep.Value == VideoConferenceActionSteps.LivenessRequired;

        return new VideoConferenceHolderActionModel
               {
                   ActionStep = videoConference.ActionStep,
                   Agreement = requiresAgreementAcceptance
                                   ? new FileModel
                                     {
                                         Location = accessTicketProvider.GetDownloadLink($"/api/pending-agreements/{videoConference.AgreementPreviewStorageId.Value}"),
                                         ContentType = "application/pdf",
                                         Name = fileNames.Value.Agreement
                                     }
                                   : null,
                   IssueKey1 = !orderConfig.Value.DisableIssueKey1 && requiresAgreementAcceptance ? videoConference.Order.GetIssueKey1(dataProtectionProvider) : null,
                   AcceptAgreementTicket = requiresAgreementAcceptance ? accessTicketProvider.GetDownloadLink($"/api/video-conference/{videoConference.Id}/agreement-acceptance") : null,
                   LivenessAccessState = requiresLiveness ? apiSessionProvider.CreateBioClientPublicLiveness3dSession(videoConference.OrderId).Item2 : null,
                   LivenessCancellationAccessState = requiresLiveness ? apiSessionProvider.CreateBioClientLiveness3dCancellationSession(videoConference.Id).Item2 : null
               };
    }

    public void ValidateVideoconferenceLiveness(Order order, bool livenessStepRequired = true)
    {
        if (!order.ActiveVideoConferenceId.HasValue)
        {
            throw new ApiException(ErrorCodes.OrderHasNoVideoConferenceData, $"Order {order.Id} does not have a active videoconference");
        }

        // The id is set but the navigation is null, so the order was loaded without including its
        // video conference. This throws a plain Exception, not an ApiException.
        if (order.ActiveVideoConference == null)
        {
            throw new Exception("Order does have a active videoconference but it was not included");
        }

        if (livenessStepRequired && order.ActiveVideoConference.ActionStep != VideoConferenceActionSteps.LivenessRequired)
        {
            var errorCode = ErrorCodes.VideoConferenceNotWaitingLiveness;
            throw new ApiException(errorCode, $"Videoconference {order.ActiveVideoConferenceId.Value} is not waiting liveness");
        }
    }

    /// <summary>
    /// Only FacialDocument and Video issues perform liveness.
    /// </summary>
    private static bool performsOrderLiveness(Order order) => order.IssueType == IssueTypes.FacialDocument || order.IssueType == IssueTypes.Video;

    /// <summary>
    /// Liveness blocks only when it is enabled, applies to the issue type, and was neither bypassed
    /// nor succeeded. With liveness disabled, nothing is pending.
    /// </summary>
    private bool isLivenessPending(Order order) => orderConfig.Value.LivenessEnabled
                                                && performsOrderLiveness(order)
                                                && !order.LivenessBypassed
                                                && !order.LivenessSucceeded;

    public void ValidateLivenessSucceededOrBypassed(Order order)
    {
        if (isLivenessPending(order))
        {
            throw new ApiException(ErrorCodes.LivenessNotCompleted, $"Order {order.Id} does not have succeeded on liveness neither has bypassed it");
        }
    }

    public void ValidateLivenessOperationMoment(Order order)
    {
        // Unlike the pending check, a disabled or inapplicable liveness is rejected here instead
        // of passing silently.
        if (!orderConfig.Value.LivenessEnabled || !performsOrderLiveness(order))
        {
            throw new ApiException(ErrorCodes.FunctionalityDeclined, $"Liveness is not applicable for order {order.Id}");
        }

        // Liveness operations are accepted only while the order is PendingHolder or
        // PendingVideoConference.
        if (order.Status != OrderStatus.PendingHolder && order.Status != OrderStatus.PendingVideoConference)
        {
            throw new ApiException(ErrorCodes.OrderStatusInvalid, $"Cannot perform liveness operations on order {order.Id} with status {order.Status}");
        }
    }

    public void ValidateVideoConferenceFaceAuthenticationMoment(Order order)
    {
        EnsureOrderDataIsEditable(order);

        if (!order.RequiresVideoConferenceFaceAuthentication)
        {
            throw new ApiException(ErrorCodes.FunctionalityDeclined, $"Face authentication is not applicable for order {order.Id}");
        }

        // Passing false requires a loaded active video conference but does not require its
        // ActionStep to be LivenessRequired.
        ValidateVideoconferenceLiveness(order, false);

        // This reuses the not-waiting-liveness error code for a face that is already
        // authenticated.
        if (order.FaceAuthenticationSucceeded)
        {
            throw new ApiException(ErrorCodes.VideoConferenceNotWaitingLiveness, $"The holder's face of order {order.Id} was already authenticated in the current video conference");
        }
    }

    public int GetFaceAuthenticationAttemptsRemaining(Order order) => order.GetFaceAuthenticationAttemptsRemaining(orderConfig.Value.VideoConferenceFaceAuthenticationMaxAttempts);

    private static void resetFaceAuthentication(Order order)
    {
        order.FaceAuthenticationSessionId = null;
        order.FaceAuthenticationSucceeded = false;
        order.FaceAuthenticationDate = null;
    }

    public async Task ReleaseFaceAuthenticationAttemptsAsync(Order order)
    {
        EnsureOrderDataIsEditable(order);

        if (!order.RequiresVideoConferenceFaceAuthentication)
        {
            throw new ApiException(ErrorCodes.FunctionalityDeclined, $"Face authentication is not applicable for order {order.Id}");
        }

        // Copies the current attempt count into the released count, so the two are equal right
        // after a release. Attempts made so far are marked as released rather than erased, and
        // FaceAuthenticationCount keeps its value.
        order.FaceAuthenticationReleasedCount = order.FaceAuthenticationCount;

        entitiesRepository.AddEvent(requestContext.Agent, EventTypes.OrderFaceAuthenticationAttemptsLimitReleased, order);
        await UpdateAndSaveOrderAsync(order);
    }

    public async Task<(Stream fileStream, string fileName, string mimeType)> GetFaceAuthenticationTrailAsync(Order order)
    {
        if (!order.FaceAuthenticationSessionId.HasValue)
        {
            throw new ApiException(ErrorCodes.FunctionalityDeclined, $"Order {order.Id} does not have a face authentication trail");
        }

        var reportStream = await restBioService.OpenResultReportAsync(order.FaceAuthenticationSessionId.Value);
        return (reportStream, fileNames.Value.FaceAuthenticationTrail + ".pdf", "application/pdf");
    }

    public async Task<(Stream fileStream, string fileName, string mimeType)> GetPreValidationDocumentCaptureTrailAsync(Order order)
    {
        if (!order.PreValidationDocumentMatchSessionId.HasValue)
        {
            throw new ApiException(ErrorCodes.FunctionalityDeclined, $"Order {order.Id} does not have a pre-validation document capture trail");
        }

        var reportStream = await restBioService.OpenResultReportAsync(order.PreValidationDocumentMatchSessionId.Value);
        return (reportStream, fileNames.Value.PreValidationDocumentCaptureTrail + ".pdf", "application/pdf");
    }

    public async Task BypassLivenessAsync(Order order)
    {
        ValidateLivenessOperationMoment(order);

        // Bypass is allowed only after the configured number of failed tries. For example, with
        // LivenessTriesBeforeBypass = 3, counts 0 to 2 are refused and 3 or more pass. A setting
        // of 0 allows bypass at once.
        if (order.LivenessCount < orderConfig.Value.LivenessTriesBeforeBypass)
        {
            throw new ApiException(ErrorCodes.FunctionalityDeclined,
                                   $"Order {order.Id} cannot bypass liveness before {orderConfig.Value.LivenessTriesBeforeBypass} attempts (current: {order.LivenessCount})");
        }

        if (order.IssueType == IssueTypes.Video)
        {
            ValidateVideoconferenceLiveness(order, false);

            // The null-forgiving operator holds because the call above throws when
            // ActiveVideoConference is null. Clearing ActionStep also stops
            // GetVideoConferenceHolderAction from issuing liveness sessions.
            order.ActiveVideoConference!.ActionStep = null; //not waiting for anything anymore
        }

        order.LivenessBypassed = true;
        order.LivenessSucceeded = false; //set to true only by the liveness tentative
        order.LivenessDate = null; //date is only pertinent to a success attempt

        entitiesRepository.AddEvent(requestContext.Agent, EventTypes.OrderLivenessBypass, order);

        await dbContext.SaveChangesAsync();
    }

    public async Task VideoConferenceAcceptAgreementAsync(VideoConference videoConference)
    {
        EnsureOrderDataIsEditable(videoConference.Order);

        videoConference.AgreementAcceptanceDate = timeProvider.Now;
        // Clearing ActionStep leaves no agreement, acceptance ticket or liveness state for the
        // holder action.
        videoConference.ActionStep = null;

        await UpdateAndSaveOrderAsync(videoConference.Order);
    }

#if APP_WEBHOOK_EVENTS // another version's handler (app webhook pending events this site lacks); the Jitsi upload webhook calls OnVideoconferenceUploadedAsync (OrderService.VideoConferenceUploadAndCsr)
    public async Task VideoConfereceUploadedWebhookAsync(VideoConferenceUploadedRequest request)
    {
        var appEventModel = new Api.Webhooks.AppEventModel
                            {
                                EventId = Guid.NewGuid(),
                                EventName = EventNames.VideoConferenceUploaded,
                                RequestId = request.VideoConferenceId,
                                UrlKey = null,
                                Data = new JRaw(JsonConvert.SerializeObject(request, JsonSettings.SnakeCasing))
                            };

        // The event is only queued as pending here. Nothing is sent from this method.
        await dbContext.WebhookPendingEvents.AddAsync(new WebhookPendingEvent(appEventModel));

        await dbContext.SaveChangesAsync();
    }
#endif

    /// <summary>
    /// The query is returned unexecuted and without ordering, so callers decide which order counts
    /// as latest.
    /// </summary>
    private IQueryable<Order> getLatestSimilarOrderBaseInformationQuery(Order order, bool applySelfOrdersFilter = true)
    {
        var holderInformationStepFlag = OrderValidationSteps.HolderInformation.ToFlag();

        var orderQuery = dbContext.Orders
                                  .Include(o => o.Holder)
                                  .Include(o => o.RegistrationAuthority)
                                  .Where(o => o.Id != order.Id    //other orders than current one
                                           && !o.Holder.IsPristine //are orders with holder that has CPF or CNPJ defined
                                           && (o.CompletedValidationStepsFlags & holderInformationStepFlag) != 0 //where the completed steps includes Holder Information step
                                           && o.RegistrationAuthority.Id == order.RegistrationAuthority.Id); //and belongs to the same RA Office of the current one

        // The self-orders filter applies only when the caller asks for it and the app setting
        // enables it.
        if (applySelfOrdersFilter && appConfig.Value.EnableSelfOrdersFilter)
        {
            var user = requestContext.GetUserAgent();

            orderQuery = orderQuery.WithSelfOrderFilter(user);
        }

        return orderQuery;
    }
}
