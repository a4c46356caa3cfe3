/*
 * Authenticates a user against a managed certificate held by an external certificate-management
 * service, either by SMS in three steps or by OTP in one call. The SMS path needs its calls in
 * order: StartSmsAuthenticationAsync returns a service session and the managed certificate id,
 * CheckSmsCodeAsync verifies the code, and CompleteSmsAuthenticationAsync submits the PIN or PUK.
 * Both completion paths cap the requested session lifetime at a configured limit for the
 * certificate's identifier type before calling the service. Failed results become exceptions: API
 * errors for recognised reasons, chosen by factor type (SMS, OTP, PIN or PUK) and lock state, or a
 * plain Exception otherwise.
 */
using Melsano.Psc.Api;
using Melsano.Psc.Site.Business.Repositories;
using Melsano.Psc.Site.Classes;
using Melsano.Psc.Site.Configuration;
using Melsano.Psc.Site.Entities;
using Melsano.Psc.Site.Services;
using Melsano.Amplia.Api.ManagedCertificates;
using Melsano.Amplia.Client;
using Melsano.Amplia.Client.CertificateManagement;

using Microsoft.Extensions.Options;

namespace Melsano.Psc.Site.Business;

public class AuthenticationService
{
    #region Variables

    private readonly BusinessService businessService;
    private readonly AppDbContext dbContext;
    private readonly ExceptionBuilder exception;
    private readonly CertificateRepository certificateRepository;
    private readonly IAmpliaCertificateManagementService certificateManagementService;
    /// <summary>
    /// Kept as IOptions and read through .Value on each use, unlike the mobile app config, which is
    /// unwrapped once in the constructor.
    /// </summary>
    private readonly IOptions<LifetimesConfig> lifetimesConfig;
    private readonly IOptions<AccessTokenLifetimeLimits> accessTokenLifetimeLimits;
    private readonly MobileAppConfig mobileAppConfig;

    #endregion

    public AuthenticationService(BusinessService businessService, AppDbContext dbContext, ExceptionBuilder exception, CertificateRepository certificateRepository, IAmpliaCertificateManagementService certificateManagementService, IOptions<MobileAppConfig> mobileAppConfig, IOptions<LifetimesConfig> lifetimesConfig, IOptions<AccessTokenLifetimeLimits> accessTokenLifetimeLimits)
    {
        this.businessService = businessService;
        this.dbContext = dbContext;
        this.exception = exception;
        this.certificateRepository = certificateRepository;
        this.certificateManagementService = certificateManagementService;
        this.lifetimesConfig = lifetimesConfig;
        this.accessTokenLifetimeLimits = accessTokenLifetimeLimits;
        this.mobileAppConfig = mobileAppConfig.Value;
    }

    /// <summary>
    /// Inicia a autenticação através do SMS via Amplia.
    /// 
    /// Gera um ManagedCertificateAuthenticationSession, para ser utilizado pelo cliente no próximo passo da autenticação (confirmação do SMS).
    /// </summary>
    /// <param name="signatureForSmsAutofill">Assinatura do app, para API de leitura/preenchimento do SMS (Apple e Android apenas)</param>
    public async Task<(ManagedCertificateAuthenticationSession AmpliaAuthenticationSession, Guid ManagedCertificateId)> StartSmsAuthenticationAsync(Guid certificateId, string? signatureForSmsAutofill)
    {
        // Turns the local certificate id into the managed certificate id that the external service
        // knows.
        var certificate = await certificateRepository.SelectByIdAsync(certificateId);

        // The autofill signature is passed through as given, including null.
        var session = await certificateManagementService.StartSmsAuthenticationAsync(certificate.ManagedCertificateId, signatureForSmsAutofill);

        // Retornamos também o MC ID pois o vinculamos à nossa sessão de autenticação durante tal processo
        return (session, certificate.ManagedCertificateId);
    }

    /// <summary>
    /// Confirma o código SMS informado pelo usuário
    /// </summary>
    /// <returns>Resultado da execução. Em caso de falha com uma das mensagens esperadas (código inválido ou aguardar), iremos emitir uma exceção para Api</returns>
    public async Task<ConfirmSmsAuthenticationResult> CheckSmsCodeAsync(ManagedCertificateAuthenticationSession session, string code)
    {
        var result = await certificateManagementService.SubmitAuthenticationCodeAsync(session, code);

        // InvalidCode is reported with the attempts remaining, or as max attempts reached if the
        // lock state is already locked. Locked gets the blocked-tool error, and any other reason
        // gets a plain Exception naming the failure.
        if (!result.Success)
        {
            throw result.Failure switch
            {
                ConfirmSmsAuthenticationFailures.InvalidCode => handleWrongValueError(result.LockState, ManagedCertificateAuthenticationTypes.SmsConfirm),
                ConfirmSmsAuthenticationFailures.Locked => handleLockedError(result.LockState, ManagedCertificateAuthenticationTypes.SmsConfirm),
                _ => new Exception($"Error with SMS code check. Reason: {result.Failure}")
            };
        }

        // Only a successful result gets here. The caller must keep the same session to pass to
        // CompleteSmsAuthenticationAsync.
        return result;
    }

    /// <summary>
    /// Conclui a autenticação do SMS.
    /// 
    /// IMPORTANTE: chamar somente após o CheckSmsCodeAsync ter confirmado o código. Se o usuário confirmar um SMS aqui, sem antes
    /// ter chamado o CheckSmsCodeAsync, o comportamento NÃO é definido.
    /// </summary>
    public async Task<(ManagedCertificateSession AmpliaUserSession, TimeSpan Expires)> CompleteSmsAuthenticationAsync(SmsAuthenticationSessionData smsAuthSession, ManagedCertificateAuthenticationSession session, string pinOrPukValue, bool isPuk, TimeSpan? requestedLifetime = null)
    {
        // isPuk decides how the value is sent and also which error family (PIN or PUK) is used if
        // the attempt fails.
        var pinOrPuk = isPuk ? PinOrPuk.FromPuk(pinOrPukValue) : PinOrPuk.FromPin(pinOrPukValue);
        // The certificate is found again through the managed certificate id stored in the SMS
        // session data from the first step, so the lifetime cap uses that certificate's identifier
        // type.
        var certificate = await certificateRepository.SelectByManagedCertificateIdRequiredAsync(smsAuthSession.ManagedCertificateId);
        var lifetime = getProperLifetime(requestedLifetime, certificate);
        var result = await certificateManagementService.CompleteSmsAuthenticationAsync(session, pinOrPuk, lifetime);
        // Throws on any failure. usesSms only changes the wording of the generic message for
        // unrecognised failures.
        ensureAuthenticationResultSuccess(result, usesSms: true, isPuk);

        // The null-forgiving operators rely on the service filling Session and SessionLifetime on
        // success. Expires is the lifetime the service reports, not the locally computed one.
        return (result.Session!, result.SessionLifetime!.Value);
    }

    /// <summary>
    /// Single-step OTP sign-in: the caller supplies the certificate entity directly, so no
    /// repository lookup happens here.
    /// </summary>
    public async Task<(ManagedCertificateSession AmpliaUserSession, TimeSpan Expires)> AuthenticateWithOtpAsync(Entities.Certificate certificate, Guid otpClientId, string otpValue, string pinOrPukValue, bool isPuk, TimeSpan? requestedLifetime = null)
    {
        var pinOrPuk = isPuk ? PinOrPuk.FromPuk(pinOrPukValue) : PinOrPuk.FromPin(pinOrPukValue);

        var lifetime = getProperLifetime(requestedLifetime, certificate);

        var result = await certificateManagementService.SignInOtp(certificate.ManagedCertificateId, otpClientId, otpValue, pinOrPuk, lifetime);

        ensureAuthenticationResultSuccess(result, usesSms: false, isPuk);

        return (result.Session!, result.SessionLifetime!.Value);
    }

    /// <summary>
    /// Uses the requested lifetime, or the configured default access token lifetime when none is
    /// given, and then lowers it to the limit for the certificate's identifier type. For example,
    /// if the request is null, the default is 8 h and the limit is 1 h, the result is 1 h; a
    /// request of 30 min with the same limit stays 30 min.
    /// </summary>
    private TimeSpan getProperLifetime(TimeSpan? requestedLifetime, Entities.Certificate certificate)
    {
        var lifetime = requestedLifetime ?? lifetimesConfig.Value.DefaultAccessToken;

        // Validamos se há algum limite de sessão para o cert, com base no seu tipo de identificador (cpf, cnpj...)
        var certificateIdType = IdentifierUtils.ParseIdentifierType(certificate.SubjectIdentifier);

        // Throws NotImplementedException for an identifier type the switch does not map.
        var accessTokenLimitForIdentifierType = getAccessTokenLimitForIdentifierType(certificateIdType);

        // A limit only ever shortens the lifetime. When the two values are equal, the lifetime is
        // kept unchanged.
        if (accessTokenLimitForIdentifierType < lifetime)
        {
            lifetime = accessTokenLimitForIdentifierType;
        }

        return lifetime;
    }

    /// <summary>
    /// Each type reads its own limit and falls back to Default when that limit is null. Cnpj reads
    /// its own value without a fallback.
    /// </summary>
    private TimeSpan getAccessTokenLimitForIdentifierType(IdentifierTypes type)
    {
        return type switch
        {
            IdentifierTypes.Cpf => accessTokenLifetimeLimits.Value.Cpf ?? accessTokenLifetimeLimits.Value.Default,
            IdentifierTypes.Cnpj => accessTokenLifetimeLimits.Value.Cnpj,
            IdentifierTypes.Ci => accessTokenLifetimeLimits.Value.CI ?? accessTokenLifetimeLimits.Value.Default,
            IdentifierTypes.Pass => accessTokenLifetimeLimits.Value.Pas ?? accessTokenLifetimeLimits.Value.Default,
            IdentifierTypes.Ruc => accessTokenLifetimeLimits.Value.Ruc ?? accessTokenLifetimeLimits.Value.Default,
            IdentifierTypes.OutraNumeracao => accessTokenLifetimeLimits.Value.UserId ?? accessTokenLifetimeLimits.Value.Default,
            _ => throw new NotImplementedException()
        };
    }

    /// <summary>
    /// WrongValue and Locked are reported as PIN or PUK errors depending on usesPuk. Both
    /// certificate-invalidated reasons are always reported with OTP error codes, whatever factor
    /// was used.
    /// </summary>
    private void ensureAuthenticationResultSuccess(AuthenticationResult res, bool usesSms = false, bool usesPuk = false)
    {
        if (res.Success)
        {
            return;
        }

        var lockStateType = usesPuk ? ManagedCertificateAuthenticationTypes.Puk : ManagedCertificateAuthenticationTypes.Pin;

        Exception ex = res.Failure switch
        {
            ManagedCertificateAuthenticationFailures.WrongValue => handleWrongValueError(res.LockState, lockStateType),
            ManagedCertificateAuthenticationFailures.Locked => handleLockedError(res.LockState, lockStateType),
            ManagedCertificateAuthenticationFailures.CertificateInvalidated => handleWrongValueError(res.LockState, ManagedCertificateAuthenticationTypes.Otp),
            ManagedCertificateAuthenticationFailures.CertificateInvalidatedAndLocked => handleLockedError(res.LockState, ManagedCertificateAuthenticationTypes.Otp),
            _ => new Exception($"Error with {(usesSms ? "SMS" : "OTP")} authentication. Reason: {res.Failure}")
        };

        throw ex;
    }

    /// <summary>
    /// Returns the exception rather than throwing it, so callers can use it inside a throw
    /// expression. A wrong value that leaves the factor locked is reported as max attempts reached
    /// instead of showing the attempts remaining.
    /// </summary>
    private Exception handleWrongValueError(AuthenticationLockState lockState, ManagedCertificateAuthenticationTypes lockStateType)
    {
        if (lockState.IsLocked)
        {
            return handleMaxAttemptsReachedError(lockState, lockStateType);
        }

        return lockStateType switch
        {
            ManagedCertificateAuthenticationTypes.SmsConfirm => exception.Api(ErrorCodes.Authentication_SMS_código_informado_não_confere, new { Remaining = lockState.AttemptsRemaining }),
            ManagedCertificateAuthenticationTypes.Otp => exception.Api(ErrorCodes.OTP_código_informado_não_confere, new { Remaining = lockState.AttemptsRemaining }),
            ManagedCertificateAuthenticationTypes.Pin => exception.Api(ErrorCodes.Pin_informado_não_confere, new { Remaining = lockState.AttemptsRemaining }),
            ManagedCertificateAuthenticationTypes.Puk => exception.Api(ErrorCodes.Puk_informado_não_confere, new { Remaining = lockState.AttemptsRemaining }),
            _ => new Exception($"Invalid ManagedCertificateAuthenticationTypes value: {lockStateType}.")
        };
    }

    /// <summary>
    /// For each factor, uses the "wait until x" code carrying UnlocksOn when the service gives an
    /// unlock time, and the plain max-attempts code otherwise.
    /// </summary>
    private Exception handleMaxAttemptsReachedError(AuthenticationLockState lockState, ManagedCertificateAuthenticationTypes lockStateType)
    {
        return lockStateType switch
        {
            ManagedCertificateAuthenticationTypes.SmsConfirm => (lockState.UnlocksOn != null) ? exception.Api(ErrorCodes.Authentication_SMS_atingiu_número_máximo_tentativas_aguarde_até_x, new { Until = lockState.UnlocksOn }) : exception.Api(ErrorCodes.Authentication_SMS_atingiu_número_máximo_tentativas),
            ManagedCertificateAuthenticationTypes.Otp => (lockState.UnlocksOn != null) ? exception.Api(ErrorCodes.OTP_atingiu_número_máximo_tentativas_aguarde_até_x, new { Until = lockState.UnlocksOn }) : exception.Api(ErrorCodes.OTP_atingiu_número_máximo_tentativas),
            ManagedCertificateAuthenticationTypes.Pin => (lockState.UnlocksOn != null) ? exception.Api(ErrorCodes.Pin_atingiu_número_máximo_de_tentativas_erradas_aguarde_até_x, new { Until = lockState.UnlocksOn }) : exception.Api(ErrorCodes.Pin_atingiu_número_máximo_de_tentativas_erradas),
            ManagedCertificateAuthenticationTypes.Puk => (lockState.UnlocksOn != null) ? exception.Api(ErrorCodes.Puk_atingiu_número_máximo_de_tentativas_erradas_aguarde_até_x, new { Until = lockState.UnlocksOn }) : exception.Api(ErrorCodes.Puk_atingiu_número_máximo_de_tentativas_erradas),
            _ => new Exception($"Invalid ManagedCertificateAuthenticationTypes value: {lockStateType}.")
        };
    }

    /// <summary>
    /// Used for results whose reason is Locked. It picks the "tool blocked" codes, with the unlock
    /// time when UnlocksOn is set, in the same way as the max-attempts mapping.
    /// </summary>
    private Exception handleLockedError(AuthenticationLockState lockState, ManagedCertificateAuthenticationTypes lockStateType)
    {
        return lockStateType switch
        {
            ManagedCertificateAuthenticationTypes.SmsConfirm => (lockState.UnlocksOn != null) ? exception.Api(ErrorCodes.Authentication_SMS_número_máximo_tentativas_atingido_ferramenta_bloqueada_até_x, new { Until = lockState.UnlocksOn }) : exception.Api(ErrorCodes.Authentication_SMS_número_máximo_tentativas_atingido_ferramenta_bloqueada),
            ManagedCertificateAuthenticationTypes.Otp => (lockState.UnlocksOn != null) ? exception.Api(ErrorCodes.OTP_atingiu_número_máximo_tentativas_ferramenta_bloqueada_até_x, new { Until = lockState.UnlocksOn }) : exception.Api(ErrorCodes.OTP_atingiu_número_máximo_tentativas_ferramenta_bloqueada),
            ManagedCertificateAuthenticationTypes.Pin => (lockState.UnlocksOn != null) ? exception.Api(ErrorCodes.Pin_número_máximo_de_tentativas_errada_ferramenta_bloqueada_tente_novamente_em_x, new { Until = lockState.UnlocksOn }) : exception.Api(ErrorCodes.Pin_número_máximo_de_tentativas_errada_ferramenta_bloqueada),
            ManagedCertificateAuthenticationTypes.Puk => (lockState.UnlocksOn != null) ? exception.Api(ErrorCodes.Puk_número_máximo_de_tentativas_errada_está_bloqueada_tente_novamente_em_x, new { Until = lockState.UnlocksOn }) : exception.Api(ErrorCodes.Puk_número_máximo_de_tentativas_errada_está_bloqueada),
            _ => new Exception($"Invalid ManagedCertificateAuthenticationTypes value: {lockStateType}.")
        };
    }
}
