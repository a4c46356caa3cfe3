using Hangfire;
using Melsano.PgccService;
using Melsano.Signer.Api;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Melsano.Signer.Site.Business;

/// <summary>
/// Records a signer's biometric consent locally and at the consent manager (GCC) through
/// IPgccService, and discards local consents the GCC no longer reports as active.
/// </summary>
public class BiometricConsentService
{
    private const string CollectionMethod = "APP_PROPRIO";

    private readonly BiometricConsentRepository _biometricConsentRepository;
    private readonly IPgccService _pgccService;
    private readonly IOptions<DatavalidConfig> _datavalidConfig;
    private readonly ExceptionBuilder _exception;
    private readonly ILogger<BiometricConsentService> _logger;
    private readonly ITimeService _timeService;
    private readonly RT.Comb.ICombProvider _combProvider;
    private readonly BusinessService _business;
    private readonly AppDbContext _dbContext;
    private readonly Microsoft.AspNetCore.Http.IHttpContextAccessor _httpContextAccessor;
    private readonly Melsano.TelreTo.Client.IRestBioService _restBioService;

    public BiometricConsentService(
        BiometricConsentRepository biometricConsentRepository,
        IPgccService pgccService,
        IOptions<DatavalidConfig> datavalidConfig,
        ExceptionBuilder exception,
        ILogger<BiometricConsentService> logger,
        ITimeService timeService,
        RT.Comb.ICombProvider combProvider,
        BusinessService business,
        AppDbContext dbContext,
        Microsoft.AspNetCore.Http.IHttpContextAccessor httpContextAccessor,
        Melsano.TelreTo.Client.IRestBioService restBioService)
    {
        _biometricConsentRepository = biometricConsentRepository;
        _pgccService = pgccService;
        _datavalidConfig = datavalidConfig;
        _exception = exception;
        _logger = logger;
        _timeService = timeService;
        _combProvider = combProvider;
        _business = business;
        _dbContext = dbContext;
        _httpContextAccessor = httpContextAccessor;
        _restBioService = restBioService;
    }

    /// <summary>
    /// Returns the biometric consent (if any) that is still valid, for the given CPF.
    /// </summary>
    public Task<BiometricConsent?> SelectValidAsync(string cpf)
    {
        var opts = _datavalidConfig.Value;
        // An empty CPF returns null without a query. The CPF is reduced to digits so formatted and
        // unformatted input find the same consent.
        return string.IsNullOrEmpty(cpf) ? Task.FromResult<BiometricConsent?>(null) : _biometricConsentRepository.SelectValidAsync(cpf.RemoveNonDigits(), opts.UseCaseId, opts.CnpjAnuenteOrNull);
    }

    /// <summary>
    /// Checks whether the user needs to accept the biometric data collection consent.
    /// </summary>
    public async Task<bool> IsRequiredForAsync(User? user)
    {
        // Returns false without a lookup when the configuration doesn't require consent or there
        // is no user.
        var required = _datavalidConfig.Value.RequiresConsent && user != null;
        if (required)
            required = await SelectValidAsync(user!.Identifier) == null;
        return required;
    }

    /// <summary>
    /// Registers the biometric consent of the user (only if the signature/validation of the document requires datavalid).
    /// </summary>
    public async Task RegisterAsync(User user, bool signatureRequiresDatavalid, Api.Signature.BiometricConsentRegistrationRequest? request,
        BiometricConsentSourceTypes sourceType, Guid sourceId, IReadOnlyCollection<Document> documents, BiometricConsentRequestOrigin origin,
        CancellationToken ct = default)
    {
        // Registration is refused unless both the document and the configuration require consent.
        if (!signatureRequiresDatavalid || !_datavalidConfig.Value.RequiresConsent)
            throw _exception.Api(ErrorCodes.BiometricConsentNotAccepted);
        if (string.IsNullOrEmpty(user.Identifier))
            throw _exception.Api(ErrorCodes.InvalidUserToValidateSignatures);

        // With a consent still valid, only acceptance events are recorded per document. No new
        // consent is created and the GCC isn't called.
        var active = await SelectValidAsync(user.Identifier);
        if (active != null)
        {
            await addAcceptanceEventsAsync(user, documents, origin);
            await _dbContext.SaveChangesAsync(ct);
            return;
        }

        var now = _timeService.GetUtcNow();
        // On this path, request and request.RequestedAt must be set.
        var consent = new BiometricConsent
        {
            Id = _combProvider.Create(),
            Cpf = user.Identifier.RemoveNonDigits(),
            UseCaseId = _datavalidConfig.Value.UseCaseId,
            AnuenteCnpj = _datavalidConfig.Value.CnpjAnuenteOrNull,
            RequestedAt = request!.RequestedAt!.Value < now ? request.RequestedAt.Value : now,
            AnsweredAt = now,
            ExpiresAt = now.AddDays(_datavalidConfig.Value.ConsentValidityDays),
            TextHash = request.TextHash,
            SourceType = sourceType,
            SourceId = sourceId,
            IpAddress = origin.IpAddress,
            UserAgent = RequestUserAgent.Get(_httpContextAccessor.HttpContext),
            AgentId = origin.LoggedUserId
        };

        // The GCC is called before the local insert, so a registration error throws and nothing is
        // stored locally. ConsentId stays null when the consent was only confirmed after an
        // uncertain outcome.
        consent.ConsentId = await registerAtTheConsentManagerAsync(consent, ct);
        await addAcceptanceEventsAsync(user, documents, origin);
        await _biometricConsentRepository.CreateAsync(consent);
    }

    /// <summary>
    /// The identification document a signer scanned in their ID-capture bio session (request.AuthenticationId), once their
    /// biometric consent holds. With a selfie session, its face image comes back too, for the selfie evidences.
    /// </summary>
    public async Task<IdDocumentScanResult> EnsureIdDocumentConsentAsync(User user, Api.Signature.BiometricConsentRegistrationRequest request, Guid? selfieSessionId, Document doc)
    {
        // The scan carries the signer's face: without a consent still valid, where the configuration requires one, it is refused.
        if (await IsRequiredForAsync(user))
            throw _exception.Api(ErrorCodes.BiometricConsentNotAccepted);

        var idScanSession = await selectCompletedBioSessionAsync(Melsano.TelreTo.Api.BioSessionTypes.IdentificationDocumentCapture, bs => bs.Id == request.AuthenticationId, user, request.FlowActionId);
        var docScanResult = (await _restBioService.GetSessionResultDataAsync(idScanSession.SessionId)).DocumentData;

        if (selfieSessionId == null)
            return new IdDocumentScanResult(CachedResultSource.IdDocumentScan, null, docScanResult);

        var selfieSession = await selectCompletedBioSessionAsync(Melsano.TelreTo.Api.BioSessionTypes.Liveness, bs => bs.SessionId == selfieSessionId, user, request.FlowActionId);
        var selfieResultData = await _restBioService.GetSessionResultDataAsync(selfieSession.SessionId);
        if (selfieResultData.FaceData?.FaceImage?.Content == null)
            throw _exception.Api(ErrorCodes.SELFIE_REQUIRED, null);

        _logger.LogInformation("Identification document scan of User {UserId} for Document {DocumentId} taken with selfie session {SelfieSessionId}", user.Id, doc.Id, selfieSessionId);
        var selfieModel = new Api.Signature.SelfieModel
        {
            FaceImageData = selfieResultData.FaceData.FaceImage.Content,
            FaceImageContentType = selfieResultData.FaceData.FaceImage.ContentType,
            DatavalidReferenceId = selfieSession.DatavalidReferenceId
        };
        return new IdDocumentScanResult(CachedResultSource.Selfie, selfieModel, docScanResult);
    }

    /// <summary>
    /// A bio session of the user for the flow action (none: a batch's), completed with success; else BIO_SESSION_MISSING.
    /// </summary>
    private async Task<ElectronicSignatureBioSession> selectCompletedBioSessionAsync(Melsano.TelreTo.Api.BioSessionTypes type, System.Linq.Expressions.Expression<Func<ElectronicSignatureBioSession, bool>> which, User user, Guid? flowActionId)
    {
        var typeCode = Melsano.Spa.Engine.EnumEncoding.GetCode(type);
        var session = await _dbContext.ElectronicSignatureBioSessions.Where(which)
            .Where(bs => bs.TypeCode == typeCode && bs.UserId == user.Id && bs.FlowActionId == flowActionId && (flowActionId != null || bs.ElectronicSignatureBatchId != null))
            .FirstOrDefaultAsync();
        if (session == null || !session.Success)
            throw _exception.Api(ErrorCodes.BIO_SESSION_MISSING, null);
        return session;
    }

    private async Task addAcceptanceEventsAsync(User user, IReadOnlyCollection<Document> documents, BiometricConsentRequestOrigin origin)
    {
        var details = string.IsNullOrEmpty(origin.IpAddress) ? null : "ip:" + origin.IpAddress;
        if (origin.ByTicket) details += "|ticket";
        // An empty collection records no events.
        foreach (var doc in documents)
            await _business.AddEventAsync(EventTypes.UserAgreedToTheBiometricConsent, doc, user, details);
    }

    private async Task<string?> registerAtTheConsentManagerAsync(BiometricConsent consent, CancellationToken ct)
    {
        try
        {
            var result = await _pgccService.RegisterConsentAsync(new RegisterConsentRequest
            {
                Cpf = consent.Cpf,
                UseCaseId = consent.UseCaseId,
                AnuenteCnpj = consent.AnuenteCnpj,
                RequestedAt = consent.RequestedAt,
                AnsweredAt = consent.AnsweredAt,
                ExpiresAt = consent.ExpiresAt,
                CollectionMethod = CollectionMethod,
                ExternalReferenceId = consent.Id.ToString()
            }, ct);
            return result.Id;
        }
        catch (PgccServiceRegisterConsentException ex)
        {
            _logger.LogError(ex, "Error registering biometric consent at PGCC provider {PgccProviderType} (OperationId: {OperationId}, BiometricConsentId: {BiometricConsentId}, OutcomeUnknown: {OutcomeUnknown})",
                ex.ProviderType, ex.OperationId, consent.Id, ex.OutcomeUnknown);

            //"Schrodinger" recovery: TCP timeout doesn't mean failure. The GCC may have registered and lost just the reply.
            if (ex.OutcomeUnknown && await isActiveAtTheConsentManagerAsync(consent, ct) == true)
            {
                _logger.LogWarning("Biometric consent confirmed active at the GCC after an uncertain registration (OperationId: {OperationId}, BiometricConsentId: {BiometricConsentId})",
                    ex.OperationId, consent.Id);
                return null; // Active at the GCC: carried forward without inventing a ConsentId
            }

            throw _exception.Api(ErrorCodes.BiometricConsentRegistrationError);
        }
    }

    /// <summary>
    /// Asks the GCC about the consent and, if it's not active anymore, removes the local copy (cancellation/expiration on the GCC).
    /// </summary>
    /// <returns>True if the consent is no longer active at the GCC and its local copy was discarded.</returns>
    public async Task<bool> DiscardIfNoLongerActiveAsync(BiometricConsent consent, CancellationToken ct = default)
    {
        // Both "active" and "couldn't verify" (null) keep the local copy. Only a definite "not
        // active" discards it, so a GCC outage never deletes consents.
        if (await isActiveAtTheConsentManagerAsync(consent, ct) != false)
            return false;

        _logger.LogWarning("Biometric consent no longer active at the GCC, discarding its copy (BiometricConsentId: {BiometricConsentId})", consent.Id);
        await _biometricConsentRepository.DiscardAsync(consent);
        return true;
    }

    /// <returns>True if active at the GCC, False if not, or null if it couldn't be verified (outage).</returns>
    private async Task<bool?> isActiveAtTheConsentManagerAsync(BiometricConsent consent, CancellationToken ct = default)
    {
        try
        {
            var status = await _pgccService.GetConsentStatusAsync(new GetConsentStatusRequest
            {
                Cpf = consent.Cpf,
                UseCaseId = consent.UseCaseId,
                AnuenteCnpj = consent.AnuenteCnpj,
                ConsentId = consent.ConsentId
            }, ct);
            // Any status other than Active counts as not active.
            return status.Status == ConsentStatus.Active;
        }
        catch (PgccServiceGetConsentStatusException ex)
        {
            _logger.LogError(ex, "Error getting biometric consent status at PGCC provider {PgccProviderType} (OperationId: {OperationId}, BiometricConsentId: {BiometricConsentId})",
                ex.ProviderType, ex.OperationId, consent.Id);
            // Only status-lookup exceptions become null. Any other exception propagates to the
            // caller.
            return null;
        }
    }
}

/// <summary>
/// What EnsureIdDocumentConsentAsync found: the scanned document, and where a selfie session was given, its selfie.
/// </summary>
public record IdDocumentScanResult(CachedResultSource ResultSource, Api.Signature.SelfieModel? SelfieModel, Melsano.TelreTo.Api.Bio.IdentificationDocuments.IdentificationDocumentData DocScanResult);
