using Melsano.Spa.Engine.Services;
using Melsano.Commons.BlobStorage;
using Melsano.Spa.Engine;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Authorization;
using RT.Comb;

namespace Melsano.AmpliaRegNg.Site.Business;

public partial class OrderService : IOrderService
{
    /// <summary>
    /// Determines whether the request could perform a "self-operation", 
    /// that is, an operation that requires different people to perform Subject and non-Subject actions.
    /// </summary>
    private bool isSelfOperationDenied(Order order, Agent? agent = null)
    {
        // With DenySelfOperations off, no order is ever treated as a self-operation.
        if (!appConfig.Value.DenySelfOperations)
        {
            return false;
        }

        // With no agent given, the agent of the current request is used.
        agent ??= requestContext.Agent;

        // Only relevant for users
        return agent is User user && order.Holder.Identifier.DbNormalize() == user.Identifier.DbNormalize();
    }

    /// <summary>
    /// Initializes the creation of a new order.
    /// </summary>
    private async Task initOrderAsync(Order order, string? number, string? saleNumber)
    {
        // These checks run before anything is assigned, so a rejected request leaves the order
        // untouched. If SaleNumberRequired is on while SaleNumberEnabled is off, every creation
        // fails: with a sale number on the first check, without one on the second.
        if (!orderConfig.Value.CustomNumbersEnabled && !string.IsNullOrEmpty(number))
        {
            throw new ApiException(ErrorCodes.OrderCustomNumbersNotAllowed, "Custom order numbers are not allowed");
        }

        if (!orderConfig.Value.SaleNumberEnabled && !string.IsNullOrEmpty(saleNumber))
        {
            throw new ApiException(ErrorCodes.OrderSaleNumberNotAllowed, "SaleNumber is not allowed");
        }

        if (orderConfig.Value.SaleNumberRequired && string.IsNullOrEmpty(saleNumber))
        {
            throw new ApiException(ErrorCodes.OrderSaleNumberRequired, "SaleNumber is required");
        }

        // The Id must be set before GetNextNumberAsync below, because the generated number is
        // requested for this Id.
        order.Id = combProvider.Create();
        order.SerialNumber = serialNumberProvider.Generate();
        order.CreatorId = requestContext.Agent.Id;
        order.CreationDate = timeProvider.Now;
        order.UpdateDate = timeProvider.Now;
        order.SubjectLock = new AuthenticationLock();
        // An empty sale number is stored as null, so only null means "no sale number".
        order.SaleNumber = !string.IsNullOrEmpty(saleNumber) ? saleNumber : null;
        // The holder gets its own Id, separate from the order's, and its own update date.
        order.Holder.Id = combProvider.Create();
        order.Holder.UpdateDate = timeProvider.Now;

        // Null and empty both mean "generate a number". Only a caller-supplied number is checked
        // against existing orders.
        if (string.IsNullOrEmpty(number))
        {
            order.Number = await orderNumberProvider.GetNextNumberAsync(order.Id);
        }
        else
        {
            // An existing order with the same number rejects the request, and the message carries
            // that order's Id.
            var existsOrder = await orderRepository.SelectSimpleByNumberAsync(number);
            if (existsOrder is not null)
            {
                throw new ApiException(ErrorCodes.OrderNumberAlreadyExists, $"Order number {number} already exists ({existsOrder.Id})");
            }

            order.Number = number;
        }
    }

    /// <summary>
    /// Creates a new order, without letting exceptions whose type has a defined failure for
    /// <see cref="OrderCreateFailures"/> to propagate.
    /// </summary>
    public async Task<OrderCreateFailableResponse> CreateFailableAsync<TParams>(
        RegistrationAuthority ra,
        Amplia.Api.CertificateFormats format,
        OrderCreateRequest<TParams> request) where TParams : CreateOrderParameters
    {
        try
        {
            var res = await CreateAsync(ra, format, request);
            return new OrderCreateFailableResponse(res);
        }
        catch (ApiException aex)
        {

            // Only these four error codes become a failure result. Any other ApiException is
            // rethrown with "throw;", which keeps the original stack. Exceptions of other types
            // are not caught at all.
            var failure = aex.ErrorCode switch
            {
                ErrorCodes.EnrollmentFailedWithRaAddress => OrderCreateFailures.EnrollmentFailedWithRaAddress,
                ErrorCodes.EnrollmentFailedWithCpfAddress => OrderCreateFailures.EnrollmentFailedWithCpfAddress,
                ErrorCodes.EnrollmentFailedInternal => OrderCreateFailures.EnrollmentFailedInternal,
                ErrorCodes.NotTheSameICPInPuboSubject => OrderCreateFailures.NotTheSameICPInPuboSubject,
                _ => (OrderCreateFailures?)null,
            };

            if (failure is null)
            {
                // Can't handle it
                throw;
            }
            else
            {
                return new OrderCreateFailableResponse
                {
                    Failure = failure,
                };
            }
        }
    }

    public async Task<PaginatedSearchResponse<OrderSummary>> ConfirmationListByTypeAsync(
        OrderConfirmationListParams searchParams,
        Authority? authority = null)
    {

        // Only these three filter types are served. Any other value falls through to the exception
        // below.
        switch (searchParams.Type)
        {
            case global::Melsano.AmpliaRegNg.Api.OrderFilterTypes.ConfirmationQueue:
                return await orderRepository.ListConfirmationQueueAsync(searchParams, authority);

            case global::Melsano.AmpliaRegNg.Api.OrderFilterTypes.ImminentDeadline:
                return await orderRepository.ListImminentDeadlineAsync(searchParams, authority);

            case global::Melsano.AmpliaRegNg.Api.OrderFilterTypes.DeadlineExpired:
                return await orderRepository.ListDeadlineExpiredAsync(searchParams, authority);
        }

        throw new ApiException(ErrorCodes.IndexerQueryTypeNotSupported, $"Order filter type {searchParams.Type} is not supported");
    }

    public async Task<PaginatedSearchResponse<OrderSummary>> ListWaitingVideoIdentificationValidationAsync(PaginatedSearchParams searchParams, Authority? authority = null)
    {
        return await orderRepository.ListWaitingVideoValidationAsync(searchParams, authority);
    }

    private void validateCanUpdateOrder(Order order, Guid userId)
    {
        // While an order is in validation or waiting for video validation, only its validation
        // agent may edit it. While it is in confirmation, only its confirmation agent may.
        if (order.Status == OrderStatus.InValidation || order.Status == OrderStatus.WaitingVideoIdentificationValidation)
        {
            if (order.ValidationAgentId != userId)
            {
                throw new ApiException(ErrorCodes.OrderInValidationByAnotherAgent, "Order in validation by another agent");
            }
        }

        if (order.Status == OrderStatus.InConfirmation)
        {
            if (order.ConfirmationAgentId != userId)
            {
                throw new ApiException(ErrorCodes.OrderInConfirmationByAnotherAgent, "Order in confirmation by another agent");
            }
        }

        // A closed status blocks every agent, including the one the order is assigned to.
        if (Constants.ClosedOrderStatus.Contains(order.Status))
        {
            throw new ApiException(ErrorCodes.OrderCannotBeEdited, "Order cannot be edited");
        }
    }

    public async Task<Order> GetAndValidateCanUpdateOrderAsync(string number, System.Security.Claims.ClaimsPrincipal user, Permissions requiredPermission)
    {
        var order = await orderRepository.RequiredSelectByNumberAsync(number);

        await ValidateCanUpdateOrderAsync(order, user, requiredPermission);

        return order;
    }

    public async Task ValidateCanUpdateOrderAsync(Order order, System.Security.Claims.ClaimsPrincipal user, Permissions requiredPermission)
    {
        // The self-operation and agent/status checks run before the permission check, so their
        // errors are raised before permissions are evaluated.
        checkSelfOperation(order);

        validateCanUpdateOrder(order, requestContext.Agent.Id);

        // Check if it has the required permission
        await authorizationService.RequirePermissionAsync(user, order, requiredPermission);
    }

    public void EnsureOrderDataIsEditable(Order order)
    {
        // IsDataLocked is checked on its own, apart from the agent and status rules in
        // validateCanUpdateOrder.
        if (order.IsDataLocked)
        {
            throw new ApiException(ErrorCodes.OrderCannotBeEdited, $"Order {order.Number} data cannot be changed because its status is {order.Status}");
        }
    }

    public async Task<(Stream stream, string fileName, string contentType)> GetPreviewRevocationRequestLetterFileAsync(Guid revocationId)
    {
        // Preview documents are read from the Temp folder by the Id the caller passes, so no order
        // is involved.
        var stream = await blobStorage.OpenReadAsync(BlobStorageFolders.Temp, revocationId);
        return (stream, fileNames.Value.RevocationRequestLetter, "application/pdf");
    }

    public async Task<(Stream stream, string fileName, string contentType)> GetPreviewAgreementFileAsync(Guid agreementId)
    {
        var stream = await blobStorage.OpenReadAsync(BlobStorageFolders.Temp, agreementId);
        return (stream, fileNames.Value.AgreementPreview, "application/pdf");
    }

    public async Task<(Stream stream, string fileName, string contentType)> GetPendingAgentRevokeDocumentFileAsync(Guid docId)
    {
        var stream = await blobStorage.OpenReadAsync(BlobStorageFolders.Temp, docId);
        // Pending and signed revocation documents use the same download name as the revocation
        // request letter.
        return (stream, fileNames.Value.RevocationRequestLetter, "application/pdf");
    }

    public async Task<(Stream stream, string fileName, string contentType)> GetPreviewDossierFileAsync(Guid dossierId)
    {
        var stream = await blobStorage.OpenReadAsync(BlobStorageFolders.Temp, dossierId);
        return (stream, fileNames.Value.Dossier, "application/pdf");
    }

    public async Task<(Stream stream, string fileName, string contentType)> GetDossierFileAsync(Order order)
    {
        if (!order.DossierStorageId.HasValue)
        {
            throw new ApiException(ErrorCodes.ResourceNotFound, $"The order {order.Id} doesn't have a dossier");
        }

        var stream = await blobStorage.OpenReadAsync(BlobStorageFolders.OrderDossier, order.DossierStorageId!.Value);
        return (stream, fileNames.Value.Dossier, "application/pdf");
    }

    public async Task<(Stream stream, string fileName, string contentType)> GetAdditionalDossierFileAsync(Order order)
    {
        if (!order.AdditionalDossierStorageId.HasValue)
        {
            throw new ApiException(ErrorCodes.ResourceNotFound, $"The order {order.Id} doesn't have an additional dossier");
        }

        var stream = await blobStorage.OpenReadAsync(BlobStorageFolders.OrderAdditionalDossier, order.AdditionalDossierStorageId!.Value);
        return (stream, fileNames.Value.AdditionalDossier + ".pdf", "application/pdf");
    }

    public async Task<(Stream stream, string fileName, string contentType)> GetVideoConferenceFileAsync(Order order)
    {
        var videoconferenceLocalPath = await videoconferenceRecordingRepository.GetOrCreateAsync(order);
        // FileShare.Read lets several downloads read the same local recording at once. The caller
        // owns the stream and must dispose it.
        var stream = new FileStream(videoconferenceLocalPath, FileMode.Open, FileAccess.Read, FileShare.Read);

        return (stream, fileNames.Value.VideoConference + ".mp4", "video/mp4");
    }

    public async Task<(Stream stream, string fileName, string contentType)> GetVideoIdentificationFileAsync(Order order)
    {
        if (order.VideoIdentificationBlobId is null)
        {
            throw new ApiException(ErrorCodes.VideoIdentificationValidationError, $"Order {order.Id} does not have a video identification blob");
        }

        var stream = await blobStorage.OpenReadAsync(BlobStorageFolders.VideoIdentifications, order.VideoIdentificationBlobId.Value);
        // The download name is built from the blob Id, not from a configured name.
        return (stream, order.VideoIdentificationBlobId.Value.ToString() + ".mp4", "video/mp4");
    }

    public async Task<(Stream stream, string fileName, string contentType)> GetVideoIdentificationReportAsync(Order order)
    {
        if (order.VideoIdentificationReportBlobId is null)
        {
            throw new ApiException(ErrorCodes.VideoIdentificationValidationError, $"Order {order.Id} does not have a video identification report blob");
        }

        var stream = await blobStorage.OpenReadAsync(BlobStorageFolders.VideoIdentificationReports, order.VideoIdentificationReportBlobId.Value);
        return (stream, order.VideoIdentificationReportBlobId.Value.ToString() + ".pdf", "application/pdf");
    }

    public async Task<(Stream stream, string fileName, string contentType)> GetVideoConferenceSubtitlesFileAsync(Order order)
    {
        // Failures here happen before the try, so they are not wrapped as
        // VideoIdentificationValidationError.
        var videoconferencePath = await videoconferenceRecordingRepository.GetOrCreateAsync(order);
        // A fresh GUID gives each request its own temp file, so concurrent requests don't
        // overwrite each other's subtitles.
        var srtFilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".srt");

        try
        {
            var srtContent = SrtFileService.GetSrtFileContent(order);

            // UTF8Encoding(false) writes no byte order mark, so the content starts directly with
            // the SRT text declared as utf-8.
            await File.WriteAllTextAsync(srtFilePath, srtContent, new System.Text.UTF8Encoding(false));

            var stream = new FileStream(srtFilePath, new FileStreamOptions
            {
                Mode = FileMode.Open,
                Access = FileAccess.Read,
                Share = FileShare.Read,
                Options = FileOptions.DeleteOnClose,
            });
            var fileStreamResult = (stream, fileNames.Value.VideoConference + ".srt", "text/plain; charset=utf-8");

            // Return the SRT file as text
            return fileStreamResult;
        }
        catch (Exception ex)
        {
            // Every failure in this block, including opening the stream, is reported as
            // VideoIdentificationValidationError. Its message carries the original message and
            // stack trace.
            var errorMessage = $"Error generating SRT file for order {order.Id}: {ex.Message}. Stack trace: {ex.StackTrace}";
            throw new ApiException(ErrorCodes.VideoIdentificationValidationError, errorMessage);
        }
    }

    public async Task<(Stream stream, string fileName, string contentType)> GetAgreementFileAsync(Order order)
    {
        if (order.AgreementStorageId is null)
        {
            throw new ApiException(ErrorCodes.OrderHasNoAgreement, $"The order {order.Id} doesn't have an agreement");
        }

        var stream = await blobStorage.OpenReadAsync(BlobStorageFolders.Agreements, order.AgreementStorageId!.Value);
        return (stream, fileNames.Value.Agreement, "application/pdf");
    }

    public async Task<(Stream stream, string fileName, string contentType)> GetSuspectedFaceBiometricsAsync(EventData eventData)
    {
        if (eventData is null)
        {
            throw new ApiException(ErrorCodes.EventDataNotFound, $"The EventData does not exists");
        }
        if (eventData.SuspectedFaceBiometricsBlobId is null)
        {
            throw new ApiException(ErrorCodes.EventDataSuspectedFaceBiometricsBlobNotFound, $"The EventData {eventData.EventId} does not have a suspected face biometrics");
        }

        var stream = await blobStorage.OpenReadAsync(BlobStorageFolders.OrderSuspectedFaceBiometrics, eventData.SuspectedFaceBiometricsBlobId!.Value);
        return (stream, eventData.SuspectedFaceBiometricsBlobId.Value.ToString() + Util.GetExtension(eventData.SuspectedFaceBiometricsMimeType), eventData.SuspectedFaceBiometricsMimeType);
    }

    public async Task<(Stream stream, string fileName, string contentType)> GetSignedValidationAgreementFileAsync(Order order)
    {
        if (order.SignedValidationAgreementStorageId is null)
        {
            throw new ApiException(ErrorCodes.OrderHasNoSignedValidationAgreement, $"The order {order.Id} doesn't have a validation signed agreement");
        }

        var stream = await blobStorage.OpenReadAsync(BlobStorageFolders.SignedValidationAgreements, order.SignedValidationAgreementStorageId!.Value);
        return (stream, fileNames.Value.SignedValidationAgreement, "application/pdf");
    }

    public async Task<(Stream stream, string fileName, string contentType)> GetAgreementSignatureAsync(Order order)
    {
        if (order.AgreementSignatureStorageId is null)
        {
            throw new ApiException(ErrorCodes.OrderHasNoAgreementSignature, $"Order {order.Id} does not have an agreement signature");
        }

        var stream = await blobStorage.OpenReadAsync(BlobStorageFolders.AgreementSignatures, order.AgreementSignatureStorageId!.Value);
        return (stream, fileNames.Value.AgreementSignature, "text/plain");
    }

    public async Task<(Stream stream, string fileName, string contentType)> GetSignedAgentRevokeDocumentFileAsync(Order order)
    {
        if (order.RevocationDocumentStorageId is null)
        {
            throw new ApiException(ErrorCodes.OrderHasNoRevocationDocument, $"Order {order.Id} does not have a revocation document");
        }

        var stream = await blobStorage.OpenReadAsync(BlobStorageFolders.AgentRevokeDocuments, order.RevocationDocumentStorageId!.Value);
        return (stream, fileNames.Value.RevocationRequestLetter, "application/pdf");
    }

    public async Task<(byte[] stream, string fileName, string contentType)> GetCertificateFileAsync(Order order)
    {
        if (order.AmpliaCertificateId is null)
        {
            throw new ApiException(ErrorCodes.OrderHasNoCertificate, "The order certificate has not been issued");
        }

        var certificate = await ampliaService.GetCertificateAsync(order.AmpliaCertificateId!.Value, true);

        // The name comes from order data, so it is sanitized before use as a download file name.
        return (certificate.Content, (getCertificateFileName(order) + ".cer").SanitizeFileName(), "application/pkix-cert");
    }

    public async Task SetCommentaryAsync(Order order, OrderCommentaryRequest request, User user)
    {
        order.Comment = request.Commentary;

        // The event is added before UpdateAndSaveOrderAsync, so the comment change and its event
        // go through the same call.
        entitiesRepository.AddEvent(user, EventTypes.IssueCommentSet, order);

        await UpdateAndSaveOrderAsync(order);
    }

    public async Task AcceptAgreementAsync(Order order, User user)
    {
        // The issue key is required unless DisableIssueKey1 is set. This is checked before the
        // status, so a missing key is reported first.
        if (!orderConfig.Value.DisableIssueKey1 && string.IsNullOrEmpty(order.ProtectedIssueKey1))
        {
            throw new ApiException(ErrorCodes.UnableToSignAgreement, "The order doesn't have the issue key");
        }

        // Only orders in validation or waiting for video validation can have their agreement
        // accepted.
        if (order.Status != OrderStatus.InValidation && order.Status != OrderStatus.WaitingVideoIdentificationValidation)
        {
            throw new ApiException(ErrorCodes.OrderInInvalidStatusToAcceptAgreement, $"Cannot accept agreement of order {order.Id} with status {order.Status}");
        }

        // The step is marked and the event added before the single save below.
        order.SetCompletedValidationStep(OrderValidationSteps.DocumentUpload);

        entitiesRepository.AddEvent(user, EventTypes.SubjectAgreementSigned, order);

        await UpdateAndSaveOrderAsync(order);
    }
}
