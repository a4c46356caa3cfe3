/*
 * Checks a user's selfie against a remote facial-biometrics service before signing and returns
 * either an evidence object or an API exception. ValidateSelfieAsync first checks the identifier
 * and the image. When configured, it also loads a stored biometric consent. It then records a
 * transaction and calls getValidationResponseAsync, which picks the endpoint by the configured API
 * version; for V5 it first obtains a PGCC hash and maps the V5 answer onto the common
 * ValidationResponse. Failures from that call are sorted into API error codes, and violation codes
 * decide the log level. On success the identifier's stored status is updated before CPF
 * availability, biometry availability and the probability threshold are checked, in that order.
 */
using Melsano.Datavalid.Api;
using Melsano.Datavalid.Api.Validation;
using Melsano.Datavalid.Api.Validation.V5;
using Melsano.PgccService;
using Melsano.Datavalid.Client;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Signature;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Classes;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Melsano.Spa.Engine.Services;
using System.ComponentModel;
using Microsoft.Extensions.Logging;
using SixLabors.ImageSharp;
using System.Reflection;
using System.Runtime.Serialization;
using static Melsano.Signer.Api.ErrorCodes;
using static Melsano.Signer.Site.Classes.Constants.Selfie;

namespace Melsano.Signer.Site.Services
{
    /// <summary>
    /// Holds no state of its own between calls apart from the injected collaborators; each public
    /// call works from the configuration snapshot it reads at its start.
    /// </summary>
    public class DatavalidValidationService
    {
        private readonly IDatavalidService datavalidService;
        private readonly DatavalidIdentifierRepository datavalidIdentifierRepository;
        private readonly TransactionService transactionService;
        private readonly ILogger<DatavalidValidationService> logger;
        private readonly AppDbContext dbContext;
        private readonly ExceptionBuilder exception;
        private readonly ICustomizableAssetLoader customizableAssetLoader;
        /// <summary>
        /// Each method reads datavalidConfig.Value once into a local and uses that snapshot for
        /// every decision in the call, so the version used for dispatch and the version checked in
        /// the error handling come from the same read.
        /// </summary>
        private readonly IOptions<DatavalidConfig> datavalidConfig;
        /// <summary>
        /// Used only on the V5 path to obtain the PGCC hash, and for its ProviderType, which is
        /// logged and copied into the returned evidence.
        /// </summary>
        private readonly IPgccService pgccService;
        /// <summary>
        /// Supplies the stored consent when the configuration requires one, and decides whether a
        /// consent should be discarded after a refusal.
        /// </summary>
        private readonly BiometricConsentService biometricConsentService;

        public DatavalidValidationService(IDatavalidService datavalidService,
            DatavalidIdentifierRepository datavalidIdentifierRepository,
            TransactionService transactionService,
            ILogger<DatavalidValidationService> logger,
            AppDbContext dbContext,
            ExceptionBuilder exception,
            ICustomizableAssetLoader customizableAssetLoader,
            IOptions<DatavalidConfig> datavalidConfig,
            IPgccService pgccService,
            BiometricConsentService biometricConsentService)
        {
            this.datavalidService = datavalidService;
            this.datavalidIdentifierRepository = datavalidIdentifierRepository;
            this.transactionService = transactionService;
            this.logger = logger;
            this.dbContext = dbContext;
            this.exception = exception;
            this.customizableAssetLoader = customizableAssetLoader;
            this.datavalidConfig = datavalidConfig;
            this.pgccService = pgccService;
            this.biometricConsentService = biometricConsentService;
        }

        /// <summary>
        /// Calls the facial validation of the configured API version. The V5 branch also reports
        /// the PGCC hash id, the PGCC external reference id and an unrecognized probability.
        /// </summary>
        private async Task<(ValidationResponse Response, string PgccHashId, string PgccExternalReferenceId, string UnrecognizedProbabilidade)> getValidationResponseAsync (string identifier, byte[] selfie, FaceAnswerFormats format, Guid subscriptionId, Guid? flowActionId = null, string pgccExternalReferenceId = null, BiometricConsent consent = null, CancellationToken ct = default)
        {
            // The request tag prefers the flow action id, then the subscription id, then none. For
            // example, with AddFlowActionIdAsRequestTag true but no flowActionId, and
            // AddSubscriptionIdAsRequestTag true, the subscription id is sent.
            DatavalidConfig options = datavalidConfig.Value;
            string requestTag = options.AddFlowActionIdAsRequestTag && flowActionId.HasValue
                ? flowActionId.ToString()
                : options.AddSubscriptionIdAsRequestTag ? subscriptionId.ToString() : null;

            ValidationResponse response;
            switch (options.ApiVersion)
            {
                case DatavalidApiVersions.v5:
                    // V5 returns its own tuple directly. Tuple conversion is positional, so its
                    // OperationId and ExternalReferenceId land in PgccHashId and
                    // PgccExternalReferenceId.
                    return await GetValidationResponseV5Async(identifier, selfie, format, requestTag, ct, pgccExternalReferenceId, consent);
                case DatavalidApiVersions.v3:
                    ValidationRequestV3 validationRequestV3 = new ValidationRequestV3
                    {
                        BiometriaFace = new Melsano.Datavalid.Api.Validation.RequestFields.FaceAnswer { Base64 = selfie, Formato = format }
                    };
                    // UseFacialOnlyValidation switches between the face-only endpoint and the full
                    // validation endpoint. The same request object is sent either way.
                    response = options.UseFacialOnlyValidation
                        ? await datavalidService.ValidateFaceV3Async(identifier, validationRequestV3, requestTag)
                        : await datavalidService.ValidateV3Async(identifier, validationRequestV3, requestTag);
                    break;
                // Covers every version other than v5 and v3. The older request carries only the
                // raw image bytes, so the detected format is not sent.
                default:
                    ValidationRequest validationRequest = new ValidationRequest { BiometriaFace = selfie };
                    response = options.UseFacialOnlyValidation
                        ? await datavalidService.ValidateFaceAsync(identifier, validationRequest, requestTag)
                        : await datavalidService.ValidateAsync(identifier, validationRequest, requestTag);
                    break;
            }
            // The non-V5 branches produce no PGCC data, so the caller's hash id stays null and its
            // returned PgccProviderType is null as well.
            return (response, null, null, null);
        }

        /// <summary>
        /// V5 flow: obtains the PGCC hash that authorizes the query in Senatran, then calls the
        /// V5 endpoint and maps its answer to the common validation response.
        /// </summary>
        internal async Task<(ValidationResponse Response, string OperationId, string ExternalReferenceId, string UnrecognizedProbabilidade)> GetValidationResponseV5Async(string identifier, byte[] selfie, FaceAnswerFormats format, string requestTag, CancellationToken ct = default, string externalReferenceId = null, BiometricConsent consent = null)
        {
            DatavalidConfig options = datavalidConfig.Value;
            // A fresh reference id is generated only when the caller passes none.
            // ValidateSelfieAsync always passes one for V5, so the id it logs and returns is the
            // one sent to the PGCC provider.
            externalReferenceId ??= Guid.NewGuid().ToString();
            // The optional consenting CNPJ decides the user type: null gives Direct and any value
            // gives Indirect. The same value is repeated in the Senatran privacy block below.
            string anuenteCnpj = options.CnpjAnuenteOrNull;

            GetHashResult hashResult = await pgccService.GetHashAsync(new GetHashRequest
            {
                Cpf = identifier,
                UseCaseId = options.UseCaseId,
                AnuenteCnpj = anuenteCnpj,
                UserType = anuenteCnpj is null ? UserTypes.Direct : UserTypes.Indirect,
                ConsentId = consent?.ConsentId,
                ExternalReferenceId = externalReferenceId
            }, ct);
            // A null result, or a missing Hash or Id, stops the call before Datavalid is reached,
            // because the hash is the Senatran token and the Id is returned as the operation id.
            if (string.IsNullOrEmpty(hashResult?.Hash) || string.IsNullOrEmpty(hashResult.Id))
            {
                logger.LogError("PGCC provider {PgccProviderType} returned no hash or hash id (ExternalReferenceId: {ExternalReferenceId})", pgccService.ProviderType, externalReferenceId);
                throw exception.Api(DATAVALID_PGCC_HASH_ERROR);
            }

            // The PGCC hash becomes the Senatran token and RfbTemplateId selects the RFB
            // processing template. The DV2xx and DV3xx rejections described below concern these
            // two inputs.
            ValidationResponseV5 responseV5 = await datavalidService.ValidateV5Async(new ValidationRequestV5
            {
                Cpf = identifier,
                Privacidade = new Melsano.Datavalid.Api.Validation.V5.RequestFields.PrivacyCompoundInputV5
                {
                    Rfb = new Melsano.Datavalid.Api.Validation.V5.RequestFields.PrivacyRfbInputV5
                    {
                        IdTemplate = options.RfbTemplateId
                    },
                    Senatran = new Melsano.Datavalid.Api.Validation.V5.RequestFields.PrivacySenatranInputV5
                    {
                        Token = hashResult.Hash,
                        CnpjAnuente = anuenteCnpj
                    }
                },
                Validacao = new Melsano.Datavalid.Api.Validation.V5.RequestFields.PessoaFisicaValidationV5
                {
                    BiometriaFacial = new Melsano.Datavalid.Api.Validation.V5.RequestFields.BiometryFaceLivenessValidationV5
                    {
                        Formato = format,
                        Base64 = selfie
                    }
                }
            }, requestTag);

            // The V5 probability arrives as text. For example, a known text parses to its enum
            // value, while an unknown non-empty text leaves parsedProbabilidade null and is kept
            // verbatim as unrecognizedProbabilidade. A null or empty text makes both null, so the
            // caller later fails it on the signing threshold rather than as unrecognized.
            string probabilidade = responseV5.BiometriaFacial?.Probabilidade;
            Probabilidade? parsedProbabilidade = ParseProbabilidade(probabilidade);
            string unrecognizedProbabilidade = parsedProbabilidade is null && !string.IsNullOrEmpty(probabilidade) ? probabilidade : null;

            // CpfDisponivel is true unless RfbExiste is explicitly false, so a missing RfbExiste
            // counts as available. Disponivel is true only when the answer says true explicitly.
            ValidationResponse response = new ValidationResponse
            {
                CpfDisponivel = responseV5.RfbExiste != false,
                BiometriaFace = new Melsano.Datavalid.Api.Validation.ResponseFields.BiometriaFacial
                {
                    Disponivel = responseV5.BiometriaFacial?.Disponivel == true,
                    Probabilidade = parsedProbabilidade,
                    Similaridade = responseV5.BiometriaFacial?.Similaridade
                }
            };
            // The hash's Id, not the hash itself, is returned as the operation id.
            return (response, hashResult.Id, externalReferenceId, unrecognizedProbabilidade);
        }

        /// <summary>
        /// True when the violation code is a query rejection (DV2xx or DV3xx).
        /// </summary>
        internal static bool IsQueryRejection (Violation violation)
        {
            // A null code is never a rejection. For example, "DV207" and "DV300" match, while
            // "DV150" does not.
            return violation.Code != null
                && (violation.Code.StartsWith("DV2", StringComparison.Ordinal) || violation.Code.StartsWith("DV3", StringComparison.Ordinal));
        }

        /// <summary>
        /// Resolves a query rejection code into an actionable reason, when one is known.
        /// </summary>
        internal static string DescribeQueryRejection (string code)
            => queryRejectionDetails.TryGetValue(code, out string detail) ? detail : "no description known for this code";

        /// <summary>
        /// Violations that all concern the signer are logged as warnings; anything else,
        /// including an empty set of violations, is logged as an error.
        /// </summary>
        internal static LogLevel GetViolationLogLevel (IReadOnlyCollection<Violation> violations)
            => violations.Count > 0 && violations.All(isSignerSideViolation) ? LogLevel.Warning : LogLevel.Error;

        /// <summary>
        /// Codes DV0xx and DV1xx, except DV15x, are treated as concerning the signer.
        /// </summary>
        private static bool isSignerSideViolation (Violation violation)
        {
            // For example, "DV012" and "DV104" concern the signer, but "DV151" and any other code
            // beginning with "DV15" do not. A null code never does.
            string code = violation.Code;
            return code != null
                && (code.StartsWith("DV0", StringComparison.Ordinal) || code.StartsWith("DV1", StringComparison.Ordinal))
                && !code.StartsWith("DV15", StringComparison.Ordinal);
        }

        /// <summary>
        /// Uses the violation's message, falling back to the description of its code and then
        /// to the code itself.
        /// </summary>
        internal static string GetViolationMessage (Violation violation)
        {
            // A message that is only whitespace counts as missing and falls through to the code's
            // description.
            if (!string.IsNullOrWhiteSpace(violation.Message))
                return violation.Message;
            if (violation.CodeEnum is not { } code)
                return violation.Code;
            // Looks up the ViolationCode enum field with the same name as CodeEnum and reads its
            // Description attribute. Without a field or an attribute, the raw code is used
            // instead.
            return typeof(ViolationCode).GetField(code.ToString())?.GetCustomAttribute<DescriptionAttribute>()?.Description
                ?? violation.Code;
        }

        /// <summary>
        /// Keyed by each member's EnumMember value when it has one, otherwise by its name, and
        /// matched case-insensitively. Two members with the same text would make ToDictionary throw
        /// when the class is first used.
        /// </summary>
        private static readonly Dictionary<string, Probabilidade> probabilidadeByText = Enum.GetValues<Probabilidade>()
            .ToDictionary(p => typeof(Probabilidade).GetField(p.ToString())?.GetCustomAttribute<EnumMemberAttribute>()?.Value ?? p.ToString(), StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Explanations of the query rejection codes, pointing at the configuration to correct.
        /// </summary>
        private static readonly Dictionary<string, string> queryRejectionDetails = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["DV200"] = "the RFB processing template (Datavalid:RfbTemplateId) has consent as its legal basis, which Signer does not support (collection method detail missing)",
            ["DV201"] = "the RFB processing template (Datavalid:RfbTemplateId) has consent as its legal basis, which Signer does not support (empty consented metadata list)",
            ["DV202"] = "the RFB processing template (Datavalid:RfbTemplateId) has consent as its legal basis, which Signer does not support (sharing information missing)",
            ["DV203"] = "the RFB processing template (Datavalid:RfbTemplateId) has an invalid metadata list for its legal basis",
            ["DV204"] = "the RFB processing template (Datavalid:RfbTemplateId) has invalid sharing information",
            ["DV205"] = "the RFB processing template (Datavalid:RfbTemplateId) has consent as its legal basis, which Signer does not support (CPF missing from the consent list)",
            ["DV206"] = "the RFB processing template (Datavalid:RfbTemplateId) has metadata that is invalid for the facial validation service",
            ["DV207"] = "the RFB processing template (Datavalid:RfbTemplateId) does not exist for the Datavalid credentials",
            ["DV208"] = "the RFB processing template (Datavalid:RfbTemplateId) is not compatible with facial biometrics validation",
            ["DV209"] = "the RFB processing template (Datavalid:RfbTemplateId) has consent as its legal basis, which Signer does not support (consent collection date and method expected)",
            ["DV210"] = "the RFB processing template (Datavalid:RfbTemplateId) has no legal basis for common data and must be replaced by one that has it",
            ["DV211"] = "the RFB processing template (Datavalid:RfbTemplateId) lacks the legal basis for sensitive data that facial biometrics requires and must be replaced by one that has it",
            ["DV212"] = "the RFB processing template (Datavalid:RfbTemplateId) does not authorize, in its consent, the queried data",
            ["DV213"] = "the legal basis of the RFB processing template (Datavalid:RfbTemplateId) does not cover all the queried data",
            ["DV300"] = "Senatran did not accept the query authorization (PGCC hash); check the use case (Datavalid:UseCaseId) and the consenting CNPJ (Datavalid:CnpjAnuente)",
            ["DV301"] = "the consenting CNPJ (Datavalid:CnpjAnuente) is the client's own CNPJ and must be left empty for direct access"
        };

        /// <summary>
        /// Surrounding whitespace is trimmed before lookup. Null or unknown text yields null rather
        /// than an exception.
        /// </summary>
        internal static Probabilidade? ParseProbabilidade(string value)
            => value != null && probabilidadeByText.TryGetValue(value.Trim(), out Probabilidade probabilidade) ? probabilidade : null;
        /// <summary>
        /// Validates the selfie of the user, throwing an exception if it fails.
        /// </summary>
        public async Task<DatavalidSelfieValidationResponse> ValidateSelfieAsync(byte[] selfie, User user, Document doc, Guid? flowActionId = null, CancellationToken ct = default)
        {
            ValidationResponse validationResponse = null;
            string pgccHashId = null;
            string unrecognizedProbabilidade = null;
            
            // Checked before the image is inspected, so a missing identifier is reported even when
            // the selfie is also invalid.
            if (string.IsNullOrEmpty(user.Identifier))
            {
                throw exception.Api(DATAVALID_IDENTIFIER_REQUIRED);
            }

            DatavalidConfig options = datavalidConfig.Value;
            // The image is validated before the consent lookup and before the transaction is
            // created, so a bad selfie leaves no transaction behind.
            FaceAnswerFormats format = validateSelfieImageAndGetFormat(selfie);
            BiometricConsent consent = null;
            // Consent is looked up only when the configuration requires it. Otherwise consent
            // stays null, which later skips every consent-discard check and omits the consent
            // evidence.
            if (options.RequiresConsent)
            {
                consent = await biometricConsentService.SelectValidAsync(user.Identifier);
                if (consent == null)
                {
                    this.logger.LogWarning("No valid biometric consent stored for user {UserId} validating a selfie for document {DocumentId}",
                        user.Id, doc.Id);
                    throw exception.Api(Melsano.Signer.Api.ErrorCodes.DATAVALID_VALIDATION_142);
                }
            }

            // Runs after the local checks and before the remote call, so it happens for every
            // attempt that reaches the service, whether validation then succeeds or fails.
            await this.transactionService.CreateDatavalidAsync(doc, user);

            // Generated here rather than inside the V5 call so that the error logs below and the
            // returned evidence carry the same reference id as the PGCC request.
            string pgccExternalReferenceId = options.ApiVersion == DatavalidApiVersions.v5 ? Guid.NewGuid().ToString() : null;
            try
            {
                var map = await getValidationResponseAsync(user.Identifier, selfie, format, doc.SubscriptionId, flowActionId, pgccExternalReferenceId, consent, ct);
                validationResponse = map.Response;
                pgccHashId = map.PgccHashId;
                unrecognizedProbabilidade = map.UnrecognizedProbabilidade;
            }
            catch (OperationCanceledException) when (ct.IsCancellationRequested)
            {
                // The caller cancelled the request: propagate without logging.
                throw;
            }
            catch (Melsano.Signer.Site.Classes.ApiException)
            {
                // ApiException instances pass through as they are, so the general catch below does
                // not replace their error code with the generic one.
                throw;
            }
            catch (PgccServiceGetHashException pgccEx)
            {
                // Without a consent this short-circuits to false. With one, the consent service
                // decides whether it is no longer active and discards it. In that case the user
                // gets the consent error instead of the generic PGCC error.
                bool consentNoLongerActive = consent != null
                    && await biometricConsentService.DiscardIfNoLongerActiveAsync(consent, ct);
                if (consentNoLongerActive)
                {
                    this.logger.LogWarning(pgccEx, "PGCC hash refused for document {DocumentId} user {UserId} because the biometric consent is no longer active (OperationId: {OperationId}, ExternalReferenceId: {ExternalReferenceId})",
                        doc.Id, user.Id, pgccEx.OperationId, pgccEx.Request?.ExternalReferenceId);
                    throw exception.Api(Melsano.Signer.Api.ErrorCodes.DATAVALID_VALIDATION_142);
                }
                this.logger.LogError(pgccEx, "Error getting PGCC hash for document {DocumentId} user {UserId} (OperationId: {OperationId}, ExternalReferenceId: {ExternalReferenceId})",
                    doc.Id, user.Id, pgccEx.OperationId, pgccEx.Request?.ExternalReferenceId);
                throw exception.Api(DATAVALID_PGCC_HASH_ERROR);
            }
            catch (DatavalidException datavalidEx)
            {
                // Null entries and violations without a code are dropped, and a null Violations
                // collection becomes an empty list. The codes text is then, for example, "DV101,
                // DV102".
                var violations = datavalidEx.Violations?.Where(v => !string.IsNullOrEmpty(v?.Code)).ToList() ?? new List<Violation>();
                string codes = string.Join(", ", violations.Select(v => v.Code));
                // An error that carries no usable code is reported as the generic failure, since
                // no violation message can be shown.
                if (violations.Count == 0)
                {
                    this.logger.LogError("Datavalid {ApiVersion} answered HTTP {StatusCode} ({ExceptionType}) without a violation code validating selfie for document {DocumentId} user {UserId} (PGCC ExternalReferenceId: {ExternalReferenceId})",
                        options.ApiVersion, (int)datavalidEx.StatusCode, datavalidEx.GetType().Name, doc.Id, user.Id, pgccExternalReferenceId);
                    throw exception.Api(DATAVALID_VALIDATION_32);
                }
                // Query rejections are treated as instance configuration problems only on V5. For
                // example, DV207 with any consent logs the configuration detail and throws error
                // 130 with the codes.
                if (options.ApiVersion == DatavalidApiVersions.v5 && violations.Any(IsQueryRejection))
                {
                    // Only DV3xx codes, which concern the Senatran authorization, trigger the
                    // consent check. For example, DV300 with a consent that is no longer active
                    // gives the consent error, while DV300 with no consent falls through to error
                    // 130.
                    bool consentNoLongerActive = consent != null && violations.Any(v => v.Code.StartsWith("DV3", StringComparison.Ordinal))
                        && await biometricConsentService.DiscardIfNoLongerActiveAsync(consent, ct);
                    if (consentNoLongerActive)
                    {
                        this.logger.LogWarning("Datavalid V5 rejected the query for document {DocumentId} user {UserId} with {ViolationCodes} because the biometric consent is no longer active (PGCC ExternalReferenceId: {ExternalReferenceId})",
                            doc.Id, user.Id, codes, pgccExternalReferenceId);
                        throw exception.Api(Melsano.Signer.Api.ErrorCodes.DATAVALID_VALIDATION_142);
                    }
                    this.logger.LogError("Datavalid V5 rejected the query for document {DocumentId} user {UserId} because of the instance configuration: {ViolationDetails} (PGCC ExternalReferenceId: {ExternalReferenceId})",
                        doc.Id, user.Id, string.Join("; ", violations.Select(v => $"{v.Code}: {DescribeQueryRejection(v.Code)}")), pgccExternalReferenceId);
                    throw exception.Api(DATAVALID_VALIDATION_130, new { codes });
                }

                // The log level is Warning when every remaining code concerns the signer, for
                // example DV101 alone, and Error otherwise, for example DV101 together with DV150.
                this.logger.Log(GetViolationLogLevel(violations), "Datavalid {ApiVersion} answered HTTP {StatusCode} validating selfie for document {DocumentId} user {UserId} (violation codes: {ViolationCodes}, PGCC ExternalReferenceId: {ExternalReferenceId})",
                    options.ApiVersion, (int)datavalidEx.StatusCode, doc.Id, user.Id, codes, pgccExternalReferenceId);

                // Pending tracked changes on the shared context are saved only on this violation
                // path before throwing; the other error paths throw without saving.
                await this.dbContext.SaveChangesAsync();

                // The signer-facing messages are joined with ", ", each taken from the violation's
                // message, its code description or the code.
                throw exception.Api(Melsano.Signer.Api.ErrorCodes.DATAVALID_VALIDATION_30, new { messages = string.Join(", ", violations.Select(GetViolationMessage)) });
            }
            catch (FormatException formatEx)
            {
                // The service answered with something that is not a readable Datavalid response.
                this.logger.LogError("Unreadable Datavalid {ApiVersion} response ({InnerExceptionType}) validating selfie for document {DocumentId} user {UserId} (PGCC ExternalReferenceId: {ExternalReferenceId})",
                    options.ApiVersion, formatEx.InnerException?.GetType().Name, doc.Id, user.Id, pgccExternalReferenceId);
                // The inner exception's type name is logged to show why the response could not be
                // read. The user gets the generic failure code.
                throw exception.Api(DATAVALID_VALIDATION_32);
            }
            catch (Exception ex)
            {
                // Any other failure is logged with its exception and reported under the same
                // generic code as an unreadable response.
                logger.LogError(ex, "Error validating selfie for document {DocumentId} user {UserId} (PGCC ExternalReferenceId: {ExternalReferenceId})", doc.Id, user.Id, pgccExternalReferenceId);
                throw exception.Api(DATAVALID_VALIDATION_32);
            }

            // The stored status is updated before the outcome checks below, so it records CPF and
            // biometry availability even when the selfie is then rejected.
            await updateDatavalidIdentifierAsync(user.Identifier, validationResponse);

            // A probability text that could not be parsed fails the validation even though the
            // identifier status may already be saved as Checked.
            if (unrecognizedProbabilidade != null)
            {
                logger.LogError("Unrecognized Datavalid V5 face probability {Probabilidade} for document {DocumentId} user {UserId}", unrecognizedProbabilidade, doc.Id, user.Id);
                throw exception.Api(DATAVALID_VALIDATION_32);
            }
            // The three checks run in order: unknown CPF gives 21, missing facial biometrics gives
            // 22, and a missing or insufficient probability gives 31.
            if (!validationResponse.CpfDisponivel)
            {
                this.logger.LogWarning("Datavalid does not know the CPF of user {UserId} validating a selfie for document {DocumentId}",
                    user.Id, doc.Id);
                throw exception.Api(DATAVALID_VALIDATION_21);
            }
            if (!validationResponse.BiometriaFace.Disponivel)
            {
                this.logger.LogWarning("Datavalid has no facial biometrics (CNH photo) for the CPF of user {UserId} validating a selfie for document {DocumentId}",
                    user.Id, doc.Id);
                throw exception.Api(DATAVALID_VALIDATION_22);
            }
            // A null probability, including one that the V5 answer left empty, fails just like a
            // value outside ThresholdToSign.
            if (validationResponse.BiometriaFace.Probabilidade is not { } probabilidade  || !ThresholdToSign.Contains(probabilidade))
            {
                this.logger.LogWarning("Selfie of user {UserId} for document {DocumentId} did not reach the signing threshold (probability: {Probabilidade})",
                    user.Id, doc.Id, validationResponse.BiometriaFace.Probabilidade);
                throw exception.Api(DATAVALID_VALIDATION_31);
            }

            // Available is always true here because the checks above passed. PgccProviderType is
            // set only when a hash id exists, which happens only on the V5 path.
            return new DatavalidSelfieValidationResponse
            {
                Available = validationResponse.BiometriaFace.Disponivel,
                Probability = convertToProbability(validationResponse.BiometriaFace.Probabilidade),
                Similarity = validationResponse.BiometriaFace.Similaridade,
                PgccHashId = pgccHashId,
                PgccExternalReferenceId = pgccExternalReferenceId,
                PgccProviderType = pgccHashId != null ? this.pgccService.ProviderType : null,
                BiometricConsent = consent == null ? null : new BiometricConsentEvidenceModel
                {
                    Id = consent.ConsentId,
                    RequestedAt = consent.RequestedAt,
                    AnsweredAt = consent.AnsweredAt,
                    ExpiresAt = consent.ExpiresAt,
                    TextHash = consent.TextHash
                }
            };
        }

        /// <summary>
        /// Checks run in a fixed order: a missing or empty array gives 20, width or height under
        /// 250 pixels gives 110, and a MIME type outside AcceptableSelfieMimeTypes gives 111. A
        /// small image in an unaccepted format is therefore reported as too small.
        /// </summary>
        private FaceAnswerFormats validateSelfieImageAndGetFormat(byte[] face)
        {
            if (face == null || face.Length == 0)
            {
                throw exception.Api(Melsano.Signer.Api.ErrorCodes.DATAVALID_VALIDATION_20);
            }
            (Image image, string mimeType) = ImageUtil.GetImageInfoAndMimeType(face);
            // The decoded image is disposed as soon as its size is read. Only the MIME type is
            // used afterwards.
            using (image)
            {
                if (image.Width < 250 || image.Height < 250)
                {
                    throw exception.Api(Melsano.Signer.Api.ErrorCodes.DATAVALID_VALIDATION_110);
                }
            }
            if (AcceptableSelfieMimeTypes.Contains(mimeType))
            {
                return ToFaceAnswerFormat(mimeType);
            }
            throw exception.Api(Melsano.Signer.Api.ErrorCodes.DATAVALID_VALIDATION_111);
        }

        internal static FaceAnswerFormats ToFaceAnswerFormat(string mimeType)
        {
            // Only the exact text "image/png" maps to PNG; every other accepted type is sent as
            // JPG.
            return mimeType == "image/png" ? FaceAnswerFormats.PNG : FaceAnswerFormats.JPG;
        }

        /// <summary>
        /// Null maps to null. Baixa and any value not listed map to Low. ValidateSelfieAsync calls
        /// this only after the threshold check has passed.
        /// </summary>
        private static Melsano.Signer.Api.Probability? convertToProbability(Probabilidade? probabilidade)
        {
            if (probabilidade is null)
            {
                return null;
            }
            switch(probabilidade.Value)
            {
                case Probabilidade.Conclusiva:
                    return Melsano.Signer.Api.Probability.Conclusive;
                case Probabilidade.Alta:
                    return Melsano.Signer.Api.Probability.High;
                case Probabilidade.Media:
                    return Melsano.Signer.Api.Probability.Medium;
                case Probabilidade.Baixa:
                default:
                    return Melsano.Signer.Api.Probability.Low;
            }
        }

        private async Task<DatavalidIdentifier> updateDatavalidIdentifierAsync(string identifier, ValidationResponse validationResponse)
        {
            // Reuses the stored record for the identifier, or creates one when none exists, so
            // repeated validations of the same CPF update a single record.
            DatavalidIdentifier datavalidIdentifier = await datavalidIdentifierRepository.SelectByIdentifierAsync(identifier) ?? 
                await datavalidIdentifierRepository.CreateAsync(identifier);

            // The first failing condition decides the status. For example, an unknown CPF whose
            // biometry is also unavailable is stored as NotFound, not BiometryNotAvailable.
            DatavalidIdentifierStatus status;
            if (!validationResponse.CpfDisponivel)
            {
                status = DatavalidIdentifierStatus.NotFound;
            }
            else if (!validationResponse.BiometriaFace.Disponivel)
            {
                status = DatavalidIdentifierStatus.BiometryNotAvailable;
            }
            else
            {
                status = DatavalidIdentifierStatus.Checked;
            }

            await datavalidIdentifierRepository.UpdateStatusAsync(datavalidIdentifier, status);
            return datavalidIdentifier;
        }
    }
}
