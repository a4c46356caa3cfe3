/*
 * Runs a Serpro document validation as a fixed sequence, leaving the typed steps to derived
 * handlers. The subclass builds a request, the handler calls Serpro, and the subclass judges the
 * result, runs an optional post step and records an event. The raw result is saved to blob
 * storage, and the validation's status, details, blob id and completion date are set. A
 * SerproException thrown in any of these steps becomes a stored status through
 * HandleSerproException instead of failing the run. Shared helpers build the face payload, judge
 * face similarity against configured thresholds, and map Serpro violation codes to a failure or an
 * error.
 */
using Melsano.Abstractions;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Melsano.SerproClient;
using Melsano.SerproClient.Api;
using Melsano.SerproClient.Api.Result;
using Melsano.SerproClient.Api.Validation;
using Melsano.Spa.Api;

namespace Melsano.AmpliaRegNg.Site.Services.DocumentValidation.Handlers;

/// <summary>
/// Base class for Serpro-specific handlers that provides common Serpro integration patterns.
/// </summary>
public abstract class SerproHandlerBase<TRequest, TResult> : BaseDocumentValidationHandler
{
    /// <summary>
    /// Supplies the CompletedDate stamp written at the end of every run that does not throw past
    /// the catch.
    /// </summary>
    private readonly ITimeProvider _timeProvider;
    /// <summary>
    /// Holds the similarity thresholds, which ValidateFaceMatch reads on each call.
    /// </summary>
    private readonly IOptions<SerproConfig> _serproConfig;

    protected SerproHandlerBase(
        BlobStorage blobStorage,
        ILogger logger,
        FileNamesProvider fileNames,
        IStringLocalizer<ModelConverter> localizer,
        ITimeProvider timeProvider,
        IOptions<SerproConfig> serproConfig)
        : base(blobStorage, logger, fileNames, localizer)
    {
        _timeProvider = timeProvider;
        _serproConfig = serproConfig;
    }

    /// <summary>
    /// Build the typed request for Serpro service call.
    /// </summary>
    protected abstract Task<TRequest> BuildSerproRequestAsync(
        Entities.DocumentValidation documentValidation,
        BrazilOrder brazilOrder,
        BrazilHolder brazilHolder);

    /// <summary>
    /// Call the Serpro service and return the typed response.
    /// </summary>
    protected abstract Task<SerproResponse<TResult>> CallSerproServiceAsync(TRequest request);

    /// <summary>
    /// Optionally perform additional actions after Serpro validation result has been processed.
    /// Default implementation does nothing.
    /// </summary>
    protected virtual Task PerformPostValidationSerproResultAsync(BrazilOrder order, TResult result)
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Validate the Serpro result and determine document validation status.
    /// </summary>
    protected abstract DocumentValidationStatus ValidateSerproResult(
        BrazilOrder order,
        TResult result,
        out string validationMessage);

    /// <summary>
    /// Add validation event to the repository.
    /// </summary>
    protected abstract void AddValidationEventInternal(
        Entities.DocumentValidation documentValidation,
        object response,
        string details);

    protected override async Task ProcessValidationInternalAsync(Entities.DocumentValidation documentValidation)
    {
        // The cast assumes a Brazilian order; any other order type throws InvalidCastException
        // before Serpro is contacted.
        var brazilOrder = (BrazilOrder)documentValidation.Order;
        var brazilHolder = brazilOrder.TypedHolder;

        // The try covers request building, the service call and response processing, but it
        // catches only SerproException.
        try
        {
            // Build Serpro request (typed)
            var request = await BuildSerproRequestAsync(documentValidation, brazilOrder, brazilHolder);

            // Call Serpro service (typed)
            var response = await CallSerproServiceAsync(request);

            await ProcessSerproResponseAsync(documentValidation, response, brazilOrder);
        }
        catch (SerproException ex)
        {
            HandleSerproException(documentValidation, ex);
        }

        // This is reached after a normal run and after a handled SerproException. Any other
        // exception leaves CompletedDate unset.
        documentValidation.CompletedDate = _timeProvider.Now;
    }

    protected virtual async Task ProcessSerproResponseAsync(
        Entities.DocumentValidation documentValidation,
        SerproResponse<TResult> response,
        BrazilOrder brazilOrder)
    {
        Guid? dataBlobId = null;
        string details = null;

        DocumentValidationStatus status;
        // With no Result, validation, the post step and saving are all skipped, so DataBlobId ends
        // up null.
        if (response.Result == null)
        {
            brazilOrder.DataValidResponseType = DataValidResponseTypes.SystemError;
            status = DocumentValidationStatus.CompletedWithError;
            details = "Erro ao consultar o titular. Resposta vazia.";
        }
        else
        {
            // Validate result
            status = ValidateSerproResult(brazilOrder, response.Result, out details);

            // Perform optional post validation actions
            await PerformPostValidationSerproResultAsync(brazilOrder, response.Result);

            // Save validation result
            dataBlobId = await SaveValidationDataAsync(response.Result);
        }

        // These fields are written only after every step above has finished. If saving throws, the
        // validation keeps its previous values.
        documentValidation.Status = status;
        documentValidation.DataBlobId = dataBlobId;
        documentValidation.Details = details;
        // The event receives the whole response object, which derived handlers cast back to their
        // typed response.
        AddValidationEventInternal(documentValidation, response, details);
    }

    #region Common Serpro Methods

    /// <summary>
    /// Build face validation data for Serpro request.
    /// </summary>
    protected BiometryFaceLivenessValidation BuildFaceValidation(byte[] facialBiometric)
    {
        // The format comes from the image bytes themselves, not from a stored MIME type. Bytes
        // detected as anything other than PNG, JPEG or PDF throw NotSupportedException.
        var mimeType = Util.GetMimeTypeByBytes(facialBiometric);
        return new BiometryFaceLivenessValidation
        {
            Formato = MapToFaceFormat(mimeType),
            Base64 = facialBiometric,
        };
    }

    /// <summary>
    /// Map MIME type to Serpro BiometryFaceLivenessFormat.
    /// </summary>
    protected static BiometryFaceLivenessFormat MapToFaceFormat(string mimeType)
    {
        return mimeType switch
        {
            "image/png" => BiometryFaceLivenessFormat.PNG,
            "image/jpeg" => BiometryFaceLivenessFormat.JPEG,
            "application/pdf" => BiometryFaceLivenessFormat.PDF,
            _ => throw new NotSupportedException(),
        };
    }

    /// <summary>
    /// Validate face match from Serpro result.
    /// </summary>
    protected DocumentValidationStatus ValidateFaceMatch(
        BrazilOrder order,
        FaceLivenessResult biometrics,
        out string validationMessage)
    {
        // The message stays null on the success and warning paths.
        validationMessage = null;

        // Check error code
        if (biometrics.CodigoRetorno != null)
        {
            // A return code takes precedence over availability and similarity. Its status and
            // response type follow the same mapping the QR check uses.
            var violation = biometrics.CodigoRetorno.Value;
            var violationDesc = violation.GetDescription();
            validationMessage = "Biometria facial: " + violationDesc;

            var status = DetermineStatusFromViolationCode(violation);

            if (status == DocumentValidationStatus.CompletedWithFailure)
                order.DataValidResponseType = DataValidResponseTypes.NameNotConfirmed;
            else if (status == DocumentValidationStatus.CompletedWithError)
                order.DataValidResponseType = DataValidResponseTypes.SystemError;

            return status;
        }

        // Check face available
        if (!biometrics.Disponivel)
        {
            order.DataValidResponseType = DataValidResponseTypes.NotFound;
            validationMessage = "Biometria facial não disponível para comparação";
            return DocumentValidationStatus.CompletedWithError;
        }

        // Check similarity
        if (biometrics.Similaridade.Value < _serproConfig.Value.DatavalidMinSimilarity)
        {
            // The confirmation threshold is optional. When it is null, every score below the
            // minimum fails.
            if (_serproConfig.Value.DatavalidMinConfirmationSimilarity != null &&
                biometrics.Similaridade.Value >= _serproConfig.Value.DatavalidMinConfirmationSimilarity.Value)
            {
                order.DataValidResponseType = DataValidResponseTypes.StatusOk;
                return DocumentValidationStatus.CompletedWithWarning;
            }

            order.DataValidResponseType = DataValidResponseTypes.NameNotConfirmed;
            validationMessage = $"Biometria facial não confere (similaridade: {biometrics.Similaridade.Value:F2}%, mínimo: {_serproConfig.Value.DatavalidMinSimilarity:F2}%)";
            return DocumentValidationStatus.CompletedWithFailure;
        }

        order.DataValidResponseType = DataValidResponseTypes.Success;
        return DocumentValidationStatus.CompletedWithSuccess;
    }

    protected void HandleSerproException(Entities.DocumentValidation documentValidation, SerproException ex)
    {
        // Defaults to an error that carries the exception message, used when no violation is
        // attached.
        var status = DocumentValidationStatus.CompletedWithError;
        var details = "Erro ao comunicar com o serviço Serpro: " + ex.Message;

        if (ex.Violation != null)
        {
            // A violation replaces the status and sets the details to the bare code description
            // without the prefix. The order's response type and DataBlobId are left untouched.
            status = DetermineStatusFromViolationCode(ex.Violation.Code);
            details = ex.Violation.Code.GetDescription();
        }

        documentValidation.Status = status;
        documentValidation.Details = details;
        // Passes a null response, so the event carries no result fields.
        AddValidationEventInternal(documentValidation, null, details);

        Logger.LogWarning(
            "Serpro validation failed for order {OrderId} with violation: {Violation}",
            documentValidation.OrderId, details);
    }

    protected static DocumentValidationStatus DetermineStatusFromViolationCode(ViolationCode code)
    {
        // Lists ten codes that count as a failure of the holder's data; every other code is an
        // error. This mapping never returns success or a warning.
        return code switch
        {
            ViolationCode.CPFNotAssociatedNameOrBorndate => DocumentValidationStatus.CompletedWithFailure,
            ViolationCode.PictureReferenceUnavailable => DocumentValidationStatus.CompletedWithFailure,
            ViolationCode.BlurScore => DocumentValidationStatus.CompletedWithFailure,
            ViolationCode.CNHNotFoundInRequestedSystem => DocumentValidationStatus.CompletedWithFailure,
            ViolationCode.ActiveProviderOrIOERROR => DocumentValidationStatus.CompletedWithFailure,
            ViolationCode.PictureMediumIsSeriouslyImpaired => DocumentValidationStatus.CompletedWithFailure,
            ViolationCode.QRCodeReferencedInformationIsSeriouslyImpaired => DocumentValidationStatus.CompletedWithFailure,
            ViolationCode.OriginDocumentSituationDifferentOfRegular => DocumentValidationStatus.CompletedWithFailure,
            ViolationCode.DocumentWithoutRestrictions => DocumentValidationStatus.CompletedWithFailure,
            ViolationCode.CategoryNotEnabled => DocumentValidationStatus.CompletedWithFailure,
            _ => DocumentValidationStatus.CompletedWithError,
        };
    }


    #endregion
}
