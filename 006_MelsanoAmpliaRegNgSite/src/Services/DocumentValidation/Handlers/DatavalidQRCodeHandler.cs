/*
 * Validates a Brazilian holder through Serpro by sending their CPF, name, birth date, a facial
 * image and a stored QR code document in one request, then turns the answer into a document
 * validation status. SerproHandlerBase drives the flow and calls back into this class in order:
 * build the request, call the service, judge the result, record whether the holder has a CNH, and
 * log an event. The face check comes from the shared ValidateFaceMatch. The QR code part is judged
 * only after the face passes or warns. Both steps write their outcome to the order's
 * DataValidResponseType.
 */
using Melsano.Abstractions;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Business.Repositories;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services.DocumentValidation.Report;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Melsano.SerproClient;
using Melsano.SerproClient.Api;
using Melsano.SerproClient.Api.PfFacialQRCodeV4;
using Melsano.SerproClient.Api.PFFacialQRCodeV4;
using Melsano.SerproClient.Api.Validation;
using Melsano.SerproClient.Api.Result;
using Melsano.Spa.Api;

namespace Melsano.AmpliaRegNg.Site.Services.DocumentValidation.Handlers;

public class DatavalidQRCodeHandler : SerproHandlerBase<PFFacialQRCodeV4Input, PFFacialQRCodeResult>
{
    private readonly ISerproService _serproService;
    private readonly RequestContext _requestContext;
    private readonly EntitiesRepository _entitiesRepository;
    private readonly DataValidReportGenerator _reportGenerator;
    private readonly OrderTransactionService _orderTransactionService;

    public DatavalidQRCodeHandler(
        BlobStorage blobStorage,
        ISerproService serproService,
        IOptions<SerproConfig> serproConfig,
        RequestContext requestContext,
        EntitiesRepository entitiesRepository,
        DataValidReportGenerator reportGenerator,
        ILogger<DatavalidQRCodeHandler> logger,
        FileNamesProvider fileNames,
        IStringLocalizer<ModelConverter> localizer,
        ITimeProvider timeProvider,
        OrderTransactionService orderTransactionService)
        : base(blobStorage, logger, fileNames, localizer, timeProvider, serproConfig)
    {
        _serproService = serproService;
        _requestContext = requestContext;
        _entitiesRepository = entitiesRepository;
        _reportGenerator = reportGenerator;
        _orderTransactionService = orderTransactionService;
    }

    public override DocumentValidationTypes Type => DocumentValidationTypes.DatavalidQRCodeSerpro;

    /// <summary>
    /// Status checks are not offered but report generation is; reports are produced by the injected
    /// DataValidReportGenerator through GenerateReportInternalAsync.
    /// </summary>
    public override bool SupportsStatusCheck => false;

    public override bool SupportsReportGeneration => true;

    #region SerproHandlerBase Implementation

    protected override async Task<PFFacialQRCodeV4Input> BuildSerproRequestAsync(
        Entities.DocumentValidation documentValidation,
        BrazilOrder brazilOrder,
        BrazilHolder brazilHolder)
    {
        // Get QR Code content
        byte[] qrcodeContent = await GetDocumentContentAsync(documentValidation.DocumentQRCodeId);

        // Get facial biometrics
        byte[] facialBiometric = await GetFacialBiometricAsync(documentValidation);

        // The QR code is sent with Essencial = false. Its format comes from the stored QR
        // document's MIME type, and DocumentQRCode is read with the null-forgiving operator, so it
        // must be loaded on the validation.
        var request = new PFFacialQRCodeV4Input
        {
            Cpf = brazilHolder.Cpf,
            Validacao = new PFFacialQRCodeValidation
            {
                Nome = brazilHolder.FullName,
                DataNascimento = brazilHolder.BirthDate,
                BiometriaFacial = BuildFaceValidation(facialBiometric),
                QRCode = new QRCodeValidation
                {
                    Essencial = false,
                    Formato = MapToQRCodeFormat(documentValidation.DocumentQRCode!.MimeType),
                    Base64 = qrcodeContent
                }
            }
        };

        // Add document origin validation if available
        if (brazilHolder.IdentificationType == BrazilIdentificationTypes.CNH)
        {
            // Origin document fields are filled only for CNH holders; for other identification
            // types the request goes out without them.
            request.Validacao.TipoDocumentoOrigem = TipoDocumento.CNH;
            request.Validacao.NumeroDocumentoOrigem = brazilHolder.Identification;
            request.Validacao.OrgaoExpedidorDocumentoOrigem = brazilHolder.IdentificationExpediter;
            request.Validacao.UfExpedidorDocumentoOrigem = brazilHolder.IdentificationFederativeUnit;
        }

        return request;
    }

    protected override Task<SerproResponse<PFFacialQRCodeResult>> CallSerproServiceAsync(
        PFFacialQRCodeV4Input request)
    {
        // Passes the typed request straight to the V4 facial QR code endpoint. A SerproException
        // thrown here is caught by the base class.
        return _serproService.ValidatePfFacialQRCodeV4Async(request);
    }

    protected override DocumentValidationStatus ValidateSerproResult(
        BrazilOrder order,
        PFFacialQRCodeResult result,
        out string validationMessage)
    {
        // The base ProcessSerproResponseAsync already handles a null Result with the same message
        // and response type before it calls this method.
        if (result == null)
        {
            validationMessage = "Erro ao consultar o titular. Resposta vazia.";
            order.DataValidResponseType = DataValidResponseTypes.SystemError;
            return DocumentValidationStatus.CompletedWithError;
        }

        // Check CNH existence
        if (result.CNHExiste == false)
        {
            validationMessage = "CPF não encontrado na base do Renach";
            order.DataValidResponseType = DataValidResponseTypes.NotFound;
            return DocumentValidationStatus.CompletedWithFailure;
        }

        // Validate face match with FaceLivenessResult
        var statusFromFace = ValidateFaceMatch(order, result.BiometriaFacial, out validationMessage);

        // Check QR code validation
        if (statusFromFace == DocumentValidationStatus.CompletedWithSuccess ||
            statusFromFace == DocumentValidationStatus.CompletedWithWarning)
        {
            // The QR code is examined only when the face check passed or warned; any other face
            // status is returned as is. A QR return code ends as CompletedWithFailure when it maps
            // to a failure, else as CompletedWithError, and replaces the face message. The mapped
            // status also selects the response type.
            if (result.QRCode.CodigoRetorno != null)
            {
                // DetermineStatusFromViolationCode only yields CompletedWithFailure or
                // CompletedWithError, so every unlisted code lands on SystemError. For example,
                // QRCodeReferencedInformationIsSeriouslyImpaired gives NameNotConfirmed and
                // CompletedWithFailure.
                var violation = result.QRCode.CodigoRetorno.Value;
                var violationDesc = violation.GetDescription();
                validationMessage = "QR Code: " + violationDesc;

                var violationStatus = DetermineStatusFromViolationCode(violation);

                if (violationStatus == DocumentValidationStatus.CompletedWithFailure)
                    order.DataValidResponseType = DataValidResponseTypes.NameNotConfirmed;
                else if (violationStatus == DocumentValidationStatus.CompletedWithError)
                    order.DataValidResponseType = DataValidResponseTypes.SystemError;

                return violationStatus == DocumentValidationStatus.CompletedWithFailure
                    ? violationStatus
                    : DocumentValidationStatus.CompletedWithError;
            }

            // The name similarity must equal exactly 1f. Any other value fails with
            // NameNotConfirmed, even when the face matched.
            if (result.QRCode.NomeSimilaridade != 1f)
            {
                order.DataValidResponseType = DataValidResponseTypes.NameNotConfirmed;
                validationMessage = "QR Code: Nome não confere";
                return DocumentValidationStatus.CompletedWithFailure;
            }

            // A face warning survives a clean QR check. It keeps the StatusOk response type and
            // the null message left by ValidateFaceMatch.
            if (statusFromFace == DocumentValidationStatus.CompletedWithWarning)
                return statusFromFace;

            // Success is reached only when the face and the QR code both passed without a warning.
            order.DataValidResponseType = DataValidResponseTypes.Success;
            return DocumentValidationStatus.CompletedWithSuccess;
        }

        return statusFromFace;
    }

    protected override Task PerformPostValidationSerproResultAsync(BrazilOrder order, PFFacialQRCodeResult result)
    {
        if (result != null)
        {
            // Runs after ValidateSerproResult. A null CNHExiste is stored as false.
            order.HolderHasCnh = result.CNHExiste ?? false;
        }
        return Task.CompletedTask;
    }

    protected override async Task GenerateReportInternalAsync(
        Stream outStream,
        Entities.DocumentValidation documentValidation,
        string validationData)
    {
        await _reportGenerator.GenerateReportAsync(outStream, documentValidation, validationData);
    }

    protected override void AddValidationEventInternal(
        Entities.DocumentValidation documentValidation,
        object response,
        string details)
    {
        // Response is null when the base HandleSerproException calls this, so every face field in
        // the event is null. QRCodeValidationSuccess compares a nullable bool with false. It is
        // true only when a QR result exists without a return code, and false when there is no
        // response.
        var serproResponse = response as SerproResponse<PFFacialQRCodeResult>;
        _entitiesRepository.AddEvent(
            _requestContext.Agent, EventTypes.DatavalidValidationResult,
            documentValidation.Order, details,
            new EventData
            {
                FaceValidationResponseAvailable = serproResponse?.Result?.BiometriaFacial?.Disponivel,
                FaceValidationProbability = serproResponse?.Result?.BiometriaFacial?.Probabilidade?.ToString(),
                FaceValidationSimilarity = serproResponse?.Result?.BiometriaFacial?.Similaridade,
                QRCodeValidationSuccess = serproResponse?.Result?.QRCode?.CodigoRetorno.HasValue == false,
                QRCodeValidationNameSimilarity = serproResponse?.Result?.QRCode?.NomeSimilaridade,
            });

        // One order transaction of this subtype, with the value 1, is added each time an event is
        // written, including after a SerproException.
        _orderTransactionService.AddOrderTransaction(documentValidation.Order, OrderTransactionSubtype.DatavalidGenerateReport, 1);
    }

    #endregion

    private QRCodeValidationFormat MapToQRCodeFormat(string mimeType)
    {
        // Accepts four MIME types, one more than the face format mapping. Any other type throws
        // NotSupportedException during request building. That is not a SerproException, so the
        // base catch lets it escape and CompletedDate stays unset.
        return mimeType switch
        {
            "image/png" => QRCodeValidationFormat.PNG,
            "image/jpeg" => QRCodeValidationFormat.JPEG,
            "application/pdf" => QRCodeValidationFormat.PDF,
            "text/plain" => QRCodeValidationFormat.TXT,
            _ => throw new NotSupportedException(),
        };
    }
}
