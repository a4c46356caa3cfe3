/*
 * Builds outgoing Acertpix analysis requests from a document validation and records failed calls
 * to the service on that validation. A subclass calls BuildRequestAsync<T> with its concrete
 * request type and sends the result. If the send throws AcertpixException, the subclass passes the
 * validation to HandleAcertpixException, which marks it as failed and then calls back into the
 * subclass's AddValidationEventInternal to record the event.
 */
using Melsano.Abstractions;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services.Acertpix;
using Melsano.AmpliaRegNg.Site.Services.Acertpix.Models;

namespace Melsano.AmpliaRegNg.Site.Services.DocumentValidation.Handlers;
using DocumentValidation = Melsano.AmpliaRegNg.Site.Entities.DocumentValidation;

/// <summary>
/// Base class for Acertpix documentoscopia handlers.
/// Contains shared logic for building requests, adding images, and handling exceptions.
/// </summary>
public abstract class AcertpixDocumentoscopiaBaseHandler : BaseDocumentValidationHandler
{
    /// <summary>
    /// Used only for the warning in HandleAcertpixException.
    /// </summary>
    private readonly ILogger<AcertpixDocumentoscopiaBaseHandler> _logger;
    /// <summary>
    /// Read through .Value on every BuildRequestAsync call, so the webhook URL and key come from
    /// the options as they stand when each request is built.
    /// </summary>
    private readonly IOptions<AcertpixConfig> _acertpixConfig;
    /// <summary>
    /// Provides the CompletedDate that is stamped when a failure is recorded.
    /// </summary>
    private readonly ITimeProvider _timeProvider;

    protected AcertpixDocumentoscopiaBaseHandler(
        BlobStorage blobStorage,
        ILogger<AcertpixDocumentoscopiaBaseHandler> logger,
        FileNamesProvider fileNames,
        IStringLocalizer<ModelConverter> localizer,
        IOptions<AcertpixConfig> acertpixConfig,
        ITimeProvider timeProvider)
        : base(blobStorage, logger, fileNames, localizer)
    {
        _logger = logger;
        _acertpixConfig = acertpixConfig;
        _timeProvider = timeProvider;
    }

    /// <summary>
    /// Builds the base request common to the Acertpix validations.
    /// </summary>
    protected async Task<T> BuildRequestAsync<T>(DocumentValidation documentValidation) where T : BaseAnaliseRequest, new()
    {
        // Only Brazil orders are accepted because the CPF is read from the Brazil holder. Any
        // other order type throws here, before any image is loaded.
        if (documentValidation.Order is not BrazilOrder brazilOrder)
            throw new NotSupportedException("Acertpix document validation only supports Brazil orders");

        // Chave is the validation Id as a string, and the status query uses the same string to
        // find this analysis later. When the webhook API key is null or empty, Headers stays null
        // and no X-Api-Key header is set.
        var request = new T
        {
            Chave = documentValidation.Id.ToString(),
            Cpf = brazilOrder.TypedHolder.Cpf,
            WebHook = new Webhook
            {
                Url = _acertpixConfig.Value.WebhookUrl,
                Headers = string.IsNullOrEmpty(_acertpixConfig.Value.WebhookApiKey) ? null :
                    new Dictionary<string, string> { { "X-Api-Key", _acertpixConfig.Value.WebhookApiKey! } }
            }
        };

        // Add images
        if (brazilOrder.IssueType == Api.IssueTypes.PortraitWithDocument)
            request.ImagemSelfie = await GetFacialBiometricAsync(documentValidation);

        // Each image is attached only when its reference is set, so a missing back or QR code
        // leaves that property unset. The selfie is attached only for the PortraitWithDocument
        // issue type.
        if (documentValidation.DocumentFrontId != null)
            request.ImagemFrente = await GetDocumentContentAsync(documentValidation.DocumentFrontId);

        if (documentValidation.DocumentBackId != null)
            request.ImagemVerso = await GetDocumentContentAsync(documentValidation.DocumentBackId);

        if (documentValidation.DocumentQRCodeId != null)
            request.ImagemQrCode = await GetDocumentContentAsync(documentValidation.DocumentQRCodeId);

        // Add options if needed
        if (documentValidation.RequiresExpertReview && request is EnviarAnaliseDTO analiseDTO)
        {
            // The expert-review option is set only when the built request is an EnviarAnaliseDTO.
            // For any other request type, RequiresExpertReview has no effect.
            analiseDTO.Opcoes = new Opcoes { RequerMesa = "sim" };
        }

        return request;
    }

    /// <summary>
    /// Handles Acertpix exceptions uniformly.
    /// </summary>
    protected void HandleAcertpixException(DocumentValidation documentValidation, Melsano.AmpliaRegNg.Site.Services.Acertpix.AcertpixException ex)
    {
        // The event text gets a prefixed message, while Details keeps only the bare exception
        // message. The status and CompletedDate are set before the event is added.
        var details = $"Erro ao comunicar com o serviço Acertpix: {ex.Message}";
        documentValidation.Status = Api.DocumentValidationStatus.Error;
        documentValidation.CompletedDate = _timeProvider.Now;
        documentValidation.Details = ex.Message;

        AddValidationEventInternal(documentValidation, null, details);
        _logger.LogWarning("{Type} validation failed for order {OrderId}: Messages={Messages}",
            documentValidation.Type, documentValidation.OrderId, ex.Message);
    }

    /// <summary>
    /// HandleAcertpixException passes null for response, so any implementation must accept a null
    /// response.
    /// </summary>
    protected abstract void AddValidationEventInternal(DocumentValidation documentValidation, ApiResponseBase response, string? details = null);
}
