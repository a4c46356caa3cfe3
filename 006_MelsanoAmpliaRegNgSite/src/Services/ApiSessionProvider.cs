using Melsano.Abstractions;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Orders;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Configuration;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.Pki;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;

namespace Melsano.AmpliaRegNg.Site.Services;

/// <summary>
/// Methods to deal with API sessions (issue preparation, issuing).
/// </summary>
public class ApiSessionProvider
{
    private readonly IDataProtectionProvider dataProtectionProvider;
    private readonly IOptions<OrderConfig> orderConfig;
    private readonly IOptions<IssuerConfig> issuerConfig;
    private readonly ITimeProvider timeProvider;
    private readonly ILogger<ApiSessionProvider> logger;

    /// <summary>
    /// Instantiates a <see cref="ApiSessionProvider"/>.
    /// </summary>
    /// <param name="dataProtectionProvider">ASP.NET data protection provider (injected).</param>
    /// <param name="orderConfig">Orders configuration parameters (injected).</param>
    /// <param name="timeProvider">Provider of <see cref="DateTime.Now"/> value.</param>
    public ApiSessionProvider(
        ILogger<ApiSessionProvider> logger,
        IDataProtectionProvider dataProtectionProvider,
        IOptions<OrderConfig> orderConfig,
        IOptions<IssuerConfig> issuerConfig,
        ITimeProvider timeProvider)
    {
        this.dataProtectionProvider = dataProtectionProvider;
        this.orderConfig = orderConfig;
        this.timeProvider = timeProvider;
        this.issuerConfig = issuerConfig;
        this.logger = logger;
    }

    #region IssuePreparationSession

    /// <summary>
    /// Creates an issue preparation session (encrypted for safe transportation).
    /// </summary>
    /// <param name="orderNumber">Order's number</param>
    /// <param name="keyMediaType">Order's key media type</param>
    /// <param name="adssUserId">Order's ADSS user id</param>
    /// <returns>Safe (encrypted) representation of the session and cleartext JSON representation of the session.</returns>
    public (IssuePreparationSession session, string token) CreateIssuePreparationSession(
        string orderNumber,
        KeyMediaTypes keyMediaType,
        string adssUserId = null)
    {
        // adssUserId may be null. The lifetime comes from IssuePreparationSessionExpiration.
        var session = completeSessionCreation(new IssuePreparationSession
        {
            OrderNumber = orderNumber,
            KeyMediaType = keyMediaType,
            AdssUserId = adssUserId,
        },
        DataProtectionPurposes.IssuePreparationSessionProtection,
        orderConfig.Value.IssuePreparationSessionExpiration);
        return session;
    }

    /// <summary>
    /// Validates an external state for an <see cref="IssuePreparationSession"/>.
    /// </summary>
    /// <param name="state">State to validate.</param>
    /// <param name="requiredKeyMediaType">Key media type which must be present in the session.</param>
    /// <param name="forbiddenKeyMediaType">Key media type which should not be present in the session.</param> 
    /// <returns>The <see cref="IssuePreparationSession"/> retrieved from the state.</returns>
    public IssuePreparationSession ValidateAndGetIssuePreparationSession(
        string state,
        KeyMediaTypes? requiredKeyMediaType = null,
        KeyMediaTypes? forbiddenKeyMediaType = null)
    {
        // Authenticity and expiry are checked first, so the media-type checks below only ever see
        // a genuine, unexpired session.
        var session = validateAndGet(
            state,
            DataProtectionPurposes.IssuePreparationSessionProtection,
            IssuePreparationSession.Deserialize);

        // The required and forbidden checks are independent and can be combined. A null argument
        // skips its check. Both failures throw InternalError, even though the token itself was
        // accepted.
        if (requiredKeyMediaType != null && session.KeyMediaType != requiredKeyMediaType.Value)
        {
            throw new ApiException(ErrorCodes.InternalError, $"Cannot complete this operation on order {session.OrderNumber} because KeyMediaType {session.KeyMediaType} is not {requiredKeyMediaType}");
        }

        if (forbiddenKeyMediaType != null && session.KeyMediaType == forbiddenKeyMediaType.Value)
        {
            throw new ApiException(ErrorCodes.InternalError, $"Cannot complete this operation on order {session.OrderNumber} because KeyMediaType {session.KeyMediaType} is {forbiddenKeyMediaType}");
        }

        return session;

    }
    #endregion IssuePreparationSession

    #region IssuingSession

    /// <summary>
    /// Creates an certificate issuing session (encrypted for safe transportation).
    /// </summary>
    /// <param name="orderNumber">Order's number</param>
    /// <param name="csr">Certificate Signing Request</param>
    /// <param name="pendingAgreementId">Pending agreement's Id</param>
    /// <param name="toSignHash">TBS Hash for digital signature (CAdES with external content, in Base64 format)</param>
    /// <param name="cryptoDeviceInfo">Optional information about the cryptographic device being used (only for immediate issuance).</param>
    /// <param name="adssUserId">Optional user ID to be set into the TelreTo signature certificate registration (only for online issuance).</param>
    /// <param name="adssKeyId">Optional key ID to be set into the TelreTo signature certificate registration (only for online issuance).</param>
    /// <returns>Safe (encrypted) representation of the session and cleartext JSON representation of the session.</returns>
    public (IssuingSession session, string token) CreateIssuingSession(
        string orderNumber,
        string csr,
        Guid pendingAgreementId,
        byte[] toSignHash,
        CryptoDeviceInfo? cryptoDeviceInfo = null,
        string adssUserId = null,
        string adssKeyId = null)
    {
        // When cryptoDeviceInfo is null, all four device fields stay null. The two ADSS ids are
        // optional and may also be null.
        var session = completeSessionCreation(new IssuingSession
        {
            OrderNumber = orderNumber,
            Csr = csr,
            PendingAgreementId = pendingAgreementId,
            CryptoDeviceProvider = cryptoDeviceInfo?.Provider,
            CryptoDeviceSerialNumber = cryptoDeviceInfo?.SerialNumber,
            CryptoDeviceManufacturer = cryptoDeviceInfo?.Manufacturer,
            CryptoDeviceModel = cryptoDeviceInfo?.Model,
            AdssUserId = adssUserId,
            AdssKeyId = adssKeyId,
            ToSignHash = toSignHash
        },
        DataProtectionPurposes.IssuingSessionProtection,
        orderConfig.Value.IssuingSessionExpiration);

        return session;
    }

    /// <summary>
    /// Validates an external state for an <see cref="IssuingSession"/>.
    /// </summary>
    /// <param name="state">State to validate.</param>
    /// <returns>The <see cref="IssuingSession"/> retrieved from the state.</returns>
    public IssuingSession ValidateAndGetIssuingSession(string state)
    {
        var session = validateAndGet(
            state,
            DataProtectionPurposes.IssuingSessionProtection,
            IssuingSession.Deserialize);
        return session;
    }
    #endregion IssuingSession


    #region Online Issuance Session

    /// <summary>
    /// Creates an certificate issuing session (encrypted for safe transportation).
    /// </summary>
    /// <param name="orderNumber">Order's number</param>
    /// <param name="csr">Certificate Signing Request</param>
    /// <param name="agreementTransferDataId">Bmd Registered agreement transfer data id</param>
    /// <param name="holderCertificateBlobId">Blob containing the holder certificate</param>
    /// <returns>Safe (encrypted) representation of the session and cleartext JSON representation of the session.</returns>
    public (OnlineIssuanceSession session, string token) CreateOnlineIssuanceSession(
        string orderNumber,
        string csr,
        Guid agreementTransferDataId,
        Guid holderCertificateBlobId)
    {
        // This shares IssuingSessionExpiration with IssuingSession but uses its own protection
        // purpose. Tokens from the two kinds therefore cannot be used in place of each other.
        var session = completeSessionCreation(new OnlineIssuanceSession
        {
            OrderNumber = orderNumber,
            Csr = csr,
            AgreementTransferDataId = agreementTransferDataId,
            HolderCertificateBlobId = holderCertificateBlobId
        },
        DataProtectionPurposes.OnlineIssuanceSessionProtection,
        orderConfig.Value.IssuingSessionExpiration);

        return session;
    }

    /// <summary>
    /// Validates an external state for an <see cref="OnlineIssuanceSession"/>.
    /// </summary>
    /// <param name="state">State to validate.</param>
    /// <returns>The <see cref="OnlineIssuanceSession"/> retrieved from the state.</returns>
    public OnlineIssuanceSession ValidateAndGetOnlineIssuanceSession(string state)
    {
        var session = validateAndGet(
            state,
            DataProtectionPurposes.OnlineIssuanceSessionProtection,
            OnlineIssuanceSession.Deserialize);
        return session;
    }
    #endregion Online Issuance Session


    #region Online Issuance Agreement Session

    /// <summary>
    /// Creates an online issuance agreement session (encrypted for safe transportation).
    /// </summary>
    /// <param name="orderNumber">Order's number</param>
    /// <param name="csr">Certificate Signing Request</param>
    /// <param name="signedAgreementId">Signed agreement blob id</param>
    /// <param name="agreementToSignHash">Agreement TBS Hash for digital signature (CAdES with external content, in Base64 format)</param>
    /// <param name="holderCertificateBlobId">Blob containing the holder certificate</param>
    /// <returns>Safe (encrypted) representation of the session and cleartext JSON representation of the session.</returns>
    public (OnlineIssuanceAgreementSession session, string token) CreateOnlineIssuanceAgreementSession(
        string orderNumber,
        string csr,
        Guid signedAgreementId,
        byte[] agreementToSignHash,
        Guid holderCertificateBlobId)
    {
        // This also uses IssuingSessionExpiration, with a purpose distinct from both issuing
        // session kinds.
        var session = completeSessionCreation(new OnlineIssuanceAgreementSession
        {
            OrderNumber = orderNumber,
            Csr = csr,
            SignedAgreementId = signedAgreementId,
            AgreementToSignHash = agreementToSignHash,
            HolderCertificateBlobId = holderCertificateBlobId
        },
        DataProtectionPurposes.OnlineIssuanceAgreementSessionProtection,
        orderConfig.Value.IssuingSessionExpiration);

        return session;
    }

    /// <summary>
    /// Validates an external state for an <see cref="OnlineIssuanceAgreementSession"/>.
    /// </summary>
    /// <param name="state">State to validate.</param>
    /// <returns>The <see cref="OnlineIssuanceAgreementSession"/> retrieved from the state.</returns>
    public OnlineIssuanceAgreementSession ValidateAndGetOnlineIssuanceAgreementSession(string state)
    {
        var session = validateAndGet(
            state,
            DataProtectionPurposes.OnlineIssuanceAgreementSessionProtection,
            OnlineIssuanceAgreementSession.Deserialize);
        return session;
    }
    #endregion Online Issuance Session


    #region ValidationSignatureSession

    /// <summary>
    /// Creates an validation signature digest session (encrypted for safe transportation).
    /// </summary>
    /// <param name="orderNumber">Order's number</param>
    /// <param name="agreementTransferDataId">Opt: Bmd Registered agreement transfer data id</param>
    /// <param name="dossierTransferDataId">Bmd dossier and agreement transfer data id</param>
    /// <returns>Safe (encrypted) representation of the session and cleartext JSON representation of the session.</returns>
       public (ValidationSignaturesSession session, string token) CreateValidationSignaturesSession(
        string orderNumber,
        Guid? agreementTransferDataId,
        Guid dossierTransferDataId
        )
    {
        // agreementTransferDataId may be null, while DossierTransferDataId is always set.
        var session = completeSessionCreation(new ValidationSignaturesSession
        {
            OrderNumber = orderNumber,
            AgreementTransferDataId = agreementTransferDataId,
            DossierTransferDataId = dossierTransferDataId,
        },
        DataProtectionPurposes.ValidationSignaturesSessionProtection,
        orderConfig.Value.ValidationSignatureSessionExpiration);
        return session;
    }

    /// <summary>
    /// Validates an external state for an <see cref="ValidationSignaturesSession"/>.
    /// </summary>
    /// <param name="state">State to validate.</param>
    /// <returns>The <see cref="ValidationSignaturesSession"/> retrieved from the state.</returns>
    public ValidationSignaturesSession ValidateAndGetValidationSignatureSession(string state)
    {
        var session = validateAndGet(
            state,
            DataProtectionPurposes.ValidationSignaturesSessionProtection,
            ValidationSignaturesSession.Deserialize);
        return session;
    }
    #endregion ValidationSignaturesSession

    #region ConfirmationSignatureSession

    /// <summary>
    /// Creates an confirmation signature digest session (encrypted for safe transportation).
    /// </summary>
    /// <param name="orderNumber">Order's number</param>
    /// <param name="agreementTransferDataId">Bmd Registered agreement transfer data id</param>
    /// <param name="dossierTransferDataId">Bmd dossier and agreement transfer data id</param>
    /// <param name="dossierRegerated">Dossier regerated</param>
    /// <returns>Safe (encrypted) representation of the session and cleartext JSON representation of the session.</returns>
    public (ConfirmationSignaturesSession session, string token) CreateConfirmationSignaturesSession(
        string orderNumber,
        Guid agreementTransferDataId,
        Guid dossierTransferDataId,
        bool dossierRegerated
        )
    {
        // The lifetime comes from ConfirmationSignatureSessionExpiration, independent of the
        // validation signatures session.
        var session = completeSessionCreation(new ConfirmationSignaturesSession
        {
            OrderNumber = orderNumber,
            AgreementTransferDataId = agreementTransferDataId,
            DossierTransferDataId = dossierTransferDataId,
            DossierRegerated = dossierRegerated
        },
        DataProtectionPurposes.ConfirmationSignaturesSessionProtection,
        orderConfig.Value.ConfirmationSignatureSessionExpiration);
        return session;
    }

    /// <summary>
    /// Validates an external state for a <see cref="ConfirmationSignaturesSession"/>.
    /// </summary>
    /// <param name="state">State to validate.</param>
    /// <returns>The <see cref="ConfirmationSignaturesSession"/> retrieved from the state.</returns>
    public ConfirmationSignaturesSession ValidateAndGetConfirmationSignatureSession(string state)
    {
        var session = validateAndGet(
            state,
            DataProtectionPurposes.ConfirmationSignaturesSessionProtection,
            ConfirmationSignaturesSession.Deserialize);
        return session;
    }

    #endregion ConfirmationSignaturesSession

    #region RevocationSession

    /// <summary>
    /// Creates an revocation session (encrypted for safe transportation).
    /// </summary>
    /// <param name="orderNumber">Order's number</param>
    /// <param name="pendingRequestLetterId">Transfer data id of the pending request letter</param>
    /// <returns>Safe (encrypted) representation of the session and cleartext JSON representation of the session.</returns>
    public (RevocationSession session, string token) CreateRevocationSession(string orderNumber, Guid pendingRequestLetterId)
    {
        // No validity is passed, so the lifetime is ApiSessionExpiration.
        var session = completeSessionCreation(new RevocationSession
        {
            OrderNumber = orderNumber,
            PendingRequestLetterId = pendingRequestLetterId
        },
        DataProtectionPurposes.RevocationSessionProtection);

        return session;
    }

    /// <summary>
    /// Validates an external state for an <see cref="RevocationSession"/>.
    /// </summary>
    /// <param name="state">State to validate.</param>
    /// <returns>The <see cref="RevocationSession"/> retrieved from the state.</returns>
    public RevocationSession ValidateAndGetRevocationSession(string state)
    {
        var session = validateAndGet(
            state,
            DataProtectionPurposes.RevocationSessionProtection,
            RevocationSession.Deserialize);
        return session;
    }
    #endregion RevocationSession


    #region AgentRevocation

    /// <summary>
    /// Creates an agent revocation session (encrypted for safe transportation).
    /// </summary>
    /// <param name="orderNumber">Order's number</param>
    /// <param name="request">Start operatorrevocation request</param>
    /// <param name="transferDataId">Agent revocation request letter transfer data id</param>
    /// <returns>Safe (encrypted) representation of the session and cleartext JSON representation of the session.</returns>
    public (AgentRevocationSession session, string token) CreateAgentRevocationSession(string orderNumber, StartAgentRevocationRequest request, Guid transferDataId)
    {
        // request must not be null; reading its members would throw NullReferenceException. No
        // validity is passed, so the lifetime is ApiSessionExpiration.
        var session = completeSessionCreation(new AgentRevocationSession
        {
            OrderNumber = orderNumber,
            Reason = request.Reason,
            Description = request.Description,
            ReasonDesc = request.ReasonDesc,
            Files = request.Files,
            TransferDataId = transferDataId
        },
        DataProtectionPurposes.AgentRevocationSessionProtection);

        return session;
    }

    /// <summary>
    /// Validates an external state for an <see cref="AgentRevocationSession"/>.
    /// </summary>
    /// <param name="state">State to validate.</param>
    /// <returns>The <see cref="AgentRevocationSession"/> retrieved from the state.</returns>
    public AgentRevocationSession ValidateAndGetAgentRevocationSession(string state)
    {
        var session = validateAndGet(
            state,
            DataProtectionPurposes.AgentRevocationSessionProtection,
            AgentRevocationSession.Deserialize);

        return session;
    }

    #endregion AgentRevocation


    #region DonwloadCertificate

    /// <summary>
    /// Creates an donwload certificate session (encrypted for safe transportation).
    /// </summary>
    /// <param name="orderNumber">Order's number</param>
    /// <returns>Safe (encrypted) representation of the session and cleartext JSON representation of the session.</returns>
    public (DownloadCertificateSession session, string token) CreateDownloadCertificateSession(string orderNumber)
    {

        // No validity is passed, so the lifetime is ApiSessionExpiration.
        var session = completeSessionCreation(new DownloadCertificateSession
        {
            OrderNumber = orderNumber
        },
        DataProtectionPurposes.DownloadCertificateSessionProtection);

        return session;
    }

    /// <summary>
    /// Validates an external state for a <see cref="DownloadCertificateSession"/>.
    /// </summary>
    /// <param name="state">State to validate.</param>
    /// <returns>The <see cref="DownloadCertificateSession"/> retrieved from the state.</returns>
    public DownloadCertificateSession ValidateAndGetDownloadCertificateSession(string state)
    {
        var session = validateAndGet(
            state,
            DataProtectionPurposes.DownloadCertificateSessionProtection,
            DownloadCertificateSession.Deserialize);
        return session;
    }

    #endregion DownloadCertificate


    #region Enroll

    /// <summary>
    /// The ExpiresOn set in the initializer is replaced in completeSessionCreation. No validity is
    /// passed, so the effective lifetime is ApiSessionExpiration.
    /// </summary>
    public (EnrollSession session, string token) CreateEnrollSession(string orderNumber)
    {
        var session = completeSessionCreation(new EnrollSession
        {
            OrderNumber = orderNumber,
            ExpiresOn = DateTimeOffset.UtcNow + TimeSpan.FromMinutes(30)
        },
        DataProtectionPurposes.EnrollSessionProtection);

        return session;
    }

    /// <summary>
    /// The token must match EnrollSessionProtection. Failures surface as ApiException, and expiry
    /// is checked against the value set at creation.
    /// </summary>
    public EnrollSession ValidateAndGetEnrollSession(string state)
    {
        var session = validateAndGet(
            state,
            DataProtectionPurposes.EnrollSessionProtection,
            EnrollSession.Deserialize);
        return session;
    }

    #endregion Enroll

    #region Verify

    /// <summary>
    /// As with CreateEnrollSession, the initializer's ExpiresOn is replaced, and the lifetime is
    /// ApiSessionExpiration.
    /// </summary>
    public (VerifySession session, string token) CreateVerifySession(string orderNumber)
    {
        var session = completeSessionCreation(new VerifySession
        {
            OrderNumber = orderNumber,
            ExpiresOn = DateTimeOffset.UtcNow + TimeSpan.FromMinutes(30)
        },
        DataProtectionPurposes.VerifySessionProtection);

        return session;
    }

    public VerifySession ValidateAndGetVerifySession(string state)
    {
        var session = validateAndGet(
            state,
            DataProtectionPurposes.VerifySessionProtection,
            VerifySession.Deserialize);
        return session;
    }

    #endregion Verify

    #region BioClientPublicLiveness3d

    /// <summary>
    /// This is keyed by order id rather than order number. The initializer's ExpiresOn is replaced,
    /// and the lifetime is ApiSessionExpiration.
    /// </summary>
    public (BioClientPublicLiveness3dSession session, string token) CreateBioClientPublicLiveness3dSession(Guid orderId)
    {
        var session = completeSessionCreation(new BioClientPublicLiveness3dSession
        {
            OrderId = orderId,
            ExpiresOn = DateTimeOffset.UtcNow + TimeSpan.FromMinutes(30)
        },
        DataProtectionPurposes.BioClientPublicLiveness3dProtection);

        return session;
    }

    public BioClientPublicLiveness3dSession ValidateAndGetBioClientPublicLiveness3dSession(string state)
    {
        var session = validateAndGet(
            state,
            DataProtectionPurposes.BioClientPublicLiveness3dProtection,
            BioClientPublicLiveness3dSession.Deserialize);
        return session;
    }

    #endregion

    #region PreValidationLiveness3d

    /// <summary>
    /// Both ids are bound into the token. With no validity given, the lifetime is
    /// ApiSessionExpiration.
    /// </summary>
    public (PreValidationLiveness3dSession session, string token) CreatePreValidationLiveness3dSession(
        Guid orderId,
        Guid livenessSessionId)
    {
        var session = completeSessionCreation(new PreValidationLiveness3dSession
        {
            OrderId = orderId,
            LivenessSessionId = livenessSessionId,
        },
        DataProtectionPurposes.PreValidationLiveness3dProtection);

        return session;
    }

    /// <summary>
    /// Both ids come back exactly as they were protected.
    /// </summary>
    public PreValidationLiveness3dSession ValidateAndGetPreValidationLiveness3dSession(string state)
    {
        var session = validateAndGet(
            state,
            DataProtectionPurposes.PreValidationLiveness3dProtection,
            PreValidationLiveness3dSession.Deserialize);
        return session;
    }

    #endregion PreValidationLiveness3d

    #region PreValidationReusableDocument

    /// <summary>
    /// The caller builds the whole session. Its ExpiresOn is assigned during creation, so any value
    /// already set is discarded. The lifetime is a fixed 15 minutes, independent of configuration.
    /// </summary>
    public (PreValidationReusableDocumentSession session, string token) CreatePreValidationReusableDocumentSession(PreValidationReusableDocumentSession session)
    {
        return completeSessionCreation(session, 
            DataProtectionPurposes.PreValidationReusableDocumentProtection,
            validity: TimeSpan.FromMinutes(15));
    }

    /// <summary>
    /// The 15-minute lifetime set at creation is enforced here like any other expiry.
    /// </summary>
    public PreValidationReusableDocumentSession ValidateAndGetPreValidationReusableDocumentSession(string state)
    {
        var session = validateAndGet(
            state,
            DataProtectionPurposes.PreValidationReusableDocumentProtection,
            PreValidationReusableDocumentSession.Deserialize);
        return session;
    }

    #endregion PreValidationReusableDocument

    #region BioClientLiveness3d

    /// <summary>
    /// This uses a purpose separate from the public liveness session, so the two tokens are not
    /// interchangeable. The initializer's ExpiresOn is replaced by ApiSessionExpiration.
    /// </summary>
    public (BioClientLiveness3dSession session, string token) CreateBioClientLiveness3dSession(Guid orderId)
    {
        var session = completeSessionCreation(new BioClientLiveness3dSession
        {
            OrderId = orderId,
            ExpiresOn = DateTimeOffset.UtcNow + TimeSpan.FromMinutes(30)
        },
        DataProtectionPurposes.BioClientLiveness3dProtection);

        return session;
    }

    public BioClientLiveness3dSession ValidateAndGetBioClientLiveness3dSession(string state)
    {
        var session = validateAndGet(
            state,
            DataProtectionPurposes.BioClientLiveness3dProtection,
            BioClientLiveness3dSession.Deserialize);
        return session;
    }

    #endregion

    #region Bio liveness3d cancellation

    /// <summary>
    /// This is keyed by videoconference id. The initializer's ExpiresOn is replaced, and the
    /// lifetime is ApiSessionExpiration.
    /// </summary>
    public (BioClientLiveness3dCancellationSession session, string token) CreateBioClientLiveness3dCancellationSession(Guid videoconferenceId)
    {
        var session = completeSessionCreation(new BioClientLiveness3dCancellationSession
        {
            VideoconferenceId = videoconferenceId,
            ExpiresOn = DateTimeOffset.UtcNow + TimeSpan.FromMinutes(30)
        },
        DataProtectionPurposes.BioClientLiveness3dCancellationProtection);

        return session;
    }

    public BioClientLiveness3dCancellationSession ValidateAndGetBioClientLiveness3dCancellationSession(string state)
    {
        var session = validateAndGet(
            state,
            DataProtectionPurposes.BioClientLiveness3dCancellationProtection,
            BioClientLiveness3dCancellationSession.Deserialize);
        return session;
    }

    #endregion

    #region AgentStartCertificateIssuingSession

    /// <summary>
    /// The initializer's ExpiresOn is replaced in completeSessionCreation, and the lifetime is
    /// ApiSessionExpiration.
    /// </summary>
    public (AgentStartCertificateIssuingSession session, string token) CreateAgentStartCertificateIssuingSession(string orderNumber)
    {
        var session = completeSessionCreation(new AgentStartCertificateIssuingSession
        {
            OrderNumber = orderNumber,
            ExpiresOn = DateTimeOffset.UtcNow + TimeSpan.FromMinutes(30)
        },
        DataProtectionPurposes.AgentStartCertificateIssuingProtection);

        return session;
    }

    public AgentStartCertificateIssuingSession ValidateAndGetAgentStartCertificateIssuingSession(string state)
    {
        var session = validateAndGet(
            state,
            DataProtectionPurposes.AgentStartCertificateIssuingProtection,
            AgentStartCertificateIssuingSession.Deserialize);
        return session;
    }

    #endregion

    #region AgentPrepareCertificateIssuingSession

    /// <summary>
    /// This has its own purpose, distinct from the start-issuing session. The initializer's
    /// ExpiresOn is replaced by ApiSessionExpiration.
    /// </summary>
    public (AgentPrepareCertificateIssuingSession session, string token) CreateAgentPrepareCertificateIssuingSession(string orderNumber)
    {
        var session = completeSessionCreation(new AgentPrepareCertificateIssuingSession
        {
            OrderNumber = orderNumber,
            ExpiresOn = DateTimeOffset.UtcNow + TimeSpan.FromMinutes(30)
        },
        DataProtectionPurposes.AgentPrepareCertificateIssuingProtection);

        return session;
    }

    public AgentPrepareCertificateIssuingSession ValidateAndGetAgentPrepareCertificateIssuingSession(string state)
    {
        var session = validateAndGet(
            state,
            DataProtectionPurposes.AgentPrepareCertificateIssuingProtection,
            AgentPrepareCertificateIssuingSession.Deserialize);
        return session;
    }

    #endregion

    #region NorletraBio service start verify session

    /// <summary>
    /// The body part type and registration agent id are bound into the token. The initializer's
    /// ExpiresOn is replaced by ApiSessionExpiration.
    /// </summary>
    public (NorletraBioServiceStartVerifySession session, string token) CreateNorletraBioServiceStartVerifySession(
        Api.NorletraPSBio.BodyPartTypes bodyPartType,
        Guid registrationAgentId)
    {
        var session = completeSessionCreation(new NorletraBioServiceStartVerifySession
        {
            BodyPartType = bodyPartType,
            RegistrationAgentId = registrationAgentId,
            ExpiresOn = DateTimeOffset.UtcNow + TimeSpan.FromMinutes(30)
        },
        DataProtectionPurposes.NorletraBioServiceStartVerifyProtection);

        return session;
    }

    public NorletraBioServiceStartVerifySession ValidateAndGetNorletraBioServiceStartVerifySession(string state)
    {
        var session = validateAndGet(
            state,
            DataProtectionPurposes.NorletraBioServiceStartVerifyProtection,
            NorletraBioServiceStartVerifySession.Deserialize);
        return session;
    }

    #endregion

    #region RegistrationAgentCertificateAuthenticationStartSession

    /// <summary>
    /// The challenge travels inside the protected token and is returned unchanged by the matching
    /// ValidateAndGet method. The initializer's ExpiresOn is replaced by ApiSessionExpiration.
    /// </summary>
    public (RegistrationAgentCertificateAuthenticationStartSession session, string token) CreateRegistrationAgentCertificateAuthenticationStartSession(
        Guid registrationAgentId,
        byte[] challenge)
    {
        var session = completeSessionCreation(new RegistrationAgentCertificateAuthenticationStartSession
        {
            Challenge = challenge,
            RegistrationAgentId = registrationAgentId,
            ExpiresOn = DateTimeOffset.UtcNow + TimeSpan.FromMinutes(30)
        },
        DataProtectionPurposes.RegistrationAgentCertificateAuthenticationStartProtection);

        return session;
    }

    /// <summary>
    /// Any comparison against the returned challenge must follow this call, which has already
    /// checked authenticity and expiry.
    /// </summary>
    public RegistrationAgentCertificateAuthenticationStartSession ValidateAndGetRegistrationAgentCertificateAuthenticationStartSession(string state)
    {
        var session = validateAndGet(
            state,
            DataProtectionPurposes.RegistrationAgentCertificateAuthenticationStartProtection,
            RegistrationAgentCertificateAuthenticationStartSession.Deserialize);
        return session;
    }

    #endregion RegistrationAgentCertificateAuthenticationStartSession


    #region IssuerSession

    /// <summary>
    /// The order must not be null. Only its Id goes into the token, and TokenDuration from the
    /// issuer configuration sets the lifetime instead of the order configuration.
    /// </summary>
    public (IssuerSession session, string token) CreateIssuerSession(Order order)
    {
        var session = completeSessionCreation(new IssuerSession
        {
            OrderId = order.Id,
        },
        DataProtectionPurposes.IssuerSessionProtection,
        issuerConfig.Value.TokenDuration);

        return session;
    }
    #endregion IssuerSession

    #region VideoIdentificationSession

    /// <summary>
    /// The order must not be null. The initializer's ExpiresOn is replaced, and the lifetime is
    /// ApiSessionExpiration.
    /// </summary>
    public (VideoIdentificationSession session, string token) CreateVideoIdentificationSession(Order order)
    {
        var session = completeSessionCreation(new VideoIdentificationSession
        {
            OrderId = order.Id,
            ExpiresOn = DateTimeOffset.UtcNow + TimeSpan.FromMinutes(30)
        },
        DataProtectionPurposes.VideoIdentificationProtection);

        return session;
    }

    public VideoIdentificationSession ValidateAndGetVideoIdentificationSession(string state)
    {
        var session = validateAndGet(
            state,
            DataProtectionPurposes.VideoIdentificationProtection,
            VideoIdentificationSession.Deserialize);
        return session;
    }

    #endregion

    #region OtpSession

    /// <summary>
    /// Creates an OTP session (encrypted for safe transportation).
    /// </summary>
    /// <param name="order">Order of this session.</param>
    /// <param name="purpose">Purpose of this session.</param>
    /// <returns>Safe (encrypted) representation of the session and cleartext JSON representation of the session.</returns>
    public (OtpSession session, string token) CreateOtpSession(Order order, OtpPurposes purpose)
    {
        // The order must not be null. The token lifetime depends on the purpose, through
        // otpSessionValidity.
        var session = completeSessionCreation(
            new OtpSession
            {
                OrderId = order.Id,
                Purpose = purpose
            },
            DataProtectionPurposes.OtpProtection,
            otpSessionValidity(purpose)
        );

        return session;
    }

    /// <summary>
    /// Gets a validity from the session based on its purpose.
    /// </summary>
    /// <param name="purpose">Purpose of the OTP session.</param>
    /// <returns>Validity for the OTP session according to its purpose.</returns>
    private TimeSpan? otpSessionValidity(OtpPurposes purpose)
    {
        if (purpose == OtpPurposes.EmailValidation)
            return orderConfig.Value.HolderEmailValidationLinkValidity;

        return null;
    }

    /// <summary>
    /// Validates an external state for an <see cref="OtpSession"/>.
    /// </summary>
    /// <param name="state">State to validate.</param>
    /// <returns>The <see cref="OtpSession"/> retrieved from the state.</returns>
    public OtpSession ValidateAndGetOtpSession(string state)
    {
        // The purpose is not checked here; the caller must compare session.Purpose with the OTP
        // purpose it expects.
        var session = validateAndGet(
            state,
            DataProtectionPurposes.OtpProtection,
            OtpSession.Deserialize);
        return session;
    }

    #endregion OtpSession

    #region OtpSuccessSession

    /// <summary>
    /// Creates an OTP validation success session (encrypted for safe transportation).
    /// Mainly used as a provide of authorization after successful OTP code validation (sent via mail).
    /// </summary>
    /// <param name="order">Order of this session.</param>
    /// <param name="purpose">Purpose of this session.</param>
    /// <returns>Safe (encrypted) representation of the session and cleartext JSON representation of the session.</returns>
    public (OtpSuccessSession session, string token) CreateOtpSuccessSession(
        Order order, 
        OtpPurposes purpose,
        string normalizedDestination = null)
    {
        // No validity is passed, so a success session always lasts ApiSessionExpiration, whatever
        // its purpose. normalizedDestination may be null.
        var session = completeSessionCreation(
            new OtpSuccessSession
            {
                OrderId = order.Id,
                Purpose = purpose,
                NormalizedDestination = normalizedDestination
            },
            DataProtectionPurposes.OtpSuccessProtection
        );

        return session;
    }

    /// <summary>
    /// Validates an external state for an <see cref="OtpSuccessSession"/>.
    /// </summary>
    /// <param name="state">State to validate.</param>
    /// <returns>The <see cref="OtpSuccessSession"/> retrieved from the state.</returns>
    public OtpSuccessSession ValidateAndGetOtpSuccessSession(string state)
    {
        // The purpose and destination are not checked here; the caller must compare them with what
        // it expects.
        var session = validateAndGet(
            state,
            DataProtectionPurposes.OtpSuccessProtection,
            OtpSuccessSession.Deserialize);
        return session;
    }

    #endregion OtpSuccessSession

    #region EmailUnsubscribeSession

    /// <summary>
    /// Validates an e-mail unsubscribe token.
    /// </summary>
    /// <param name="token">Token to validate.</param>
    /// <returns>The <see cref="EmailUnsubscribeSession"/> retrieved from the token.</returns>
    public EmailUnsubscribeSession ValidateAndGetEmailUnsubscribeSession(string token)
    {
        // The token must have been protected with EmailUnsubscribeTokenProtection. A null or empty
        // token throws InvalidState, and an expired one throws SessionExpired.
        var session = validateAndGet(
            token,
            DataProtectionPurposes.EmailUnsubscribeTokenProtection,
            EmailUnsubscribeSession.Deserialize);
        return session;
    }

    #endregion EmailUnsubscribeSession

    private (TSession session, string token) completeSessionCreation<TSession>(
        TSession session,
        DataProtectionPurposes dataProtectionPurpose,
        TimeSpan? validity = null) where TSession : ApiSession
    {
        // ExpiresOn is always overwritten here, so any value a caller set in its object
        // initializer has no effect. The expiry comes only from validity or, when that is null,
        // from ApiSessionExpiration. For example, with Now at 10:00 and a validity of 20 minutes,
        // ExpiresOn becomes 10:20.
        session.ExpiresOn = timeProvider.Now + (validity ?? orderConfig.Value.ApiSessionExpiration);
        // Serialization must come after the ExpiresOn assignment so the expiry travels inside the
        // protected payload. Data Protection authenticates that payload, so a client cannot alter
        // the expiry without the token failing to unprotect.
        var token = dataProtectionProvider
            .CreateProtector(dataProtectionPurpose)
            .Protect(session.Serialize());
        // The first item is the unprotected session object for server-side use. The second is the
        // protected string that is handed out as token or state.
        return (session, token);
    }

    private TSession validateAndGet<TSession>(
        string state,
        DataProtectionPurposes dataProtectionPurpose,
        Func<string, TSession> deserializer) where TSession : ApiSession
    {
        // Null and empty states are rejected with InvalidState before any unprotection is
        // attempted.
        if (String.IsNullOrEmpty(state))
        {
            throw new ApiException(ErrorCodes.InvalidState, $"Invalid state");
        }

        // Unprotection has to come before the expiry check, because ExpiresOn can only be read
        // from the decrypted JSON.
        var json = dataProtectionProvider
            .CreateProtector(dataProtectionPurpose)
            .UnprotectExternal(state);
        var session = deserializer(json);
        // The comparison is strict. A session whose ExpiresOn equals Now is still accepted; one
        // tick later it throws SessionExpired. Callers always get a session or an exception, never
        // null, from this path.
        if (timeProvider.Now > session.ExpiresOn)
        {
            throw new ApiException(ErrorCodes.SessionExpired, $"Session expired");
        }
        return session;
    }

    /// <summary>
    /// This is the non-throwing counterpart of validateAndGet. It has no explicit null or empty
    /// check. A token that fails to unprotect, or an expired session, returns false with session
    /// set to default. Exceptions thrown by the deserializer still propagate.
    /// </summary>
    private bool tryValidateAndGet<TSession>(
        string token,
        DataProtectionPurposes dataProtectionPurpose,
        Func<string, TSession> deserializer,
        out TSession session) where TSession : ApiSession
    {
        if (!dataProtectionProvider.CreateProtector(dataProtectionPurpose).TryUnprotectExternal(token, out var json))
        {
            // Only the session type is logged, at Debug level; the token itself is not written to
            // the log.
            logger.LogDebug("Rejected bad {ApiSessionType} token/state", typeof(TSession));
            session = default;
            return false;
        }

        session = deserializer(json);
        // This uses the same strict comparison as validateAndGet, so a session is still valid at
        // exactly ExpiresOn.
        if (timeProvider.Now > session.ExpiresOn)
        {
            logger.LogDebug("Rejected {ApiSessionType} token/state expired on {Expiration}", typeof(TSession), session.ExpiresOn);
            session = default;
            return false;
        }

        return true;
    }

    /// <summary>
    /// IssuerSession tokens are checked only through this non-throwing path. Failure shows up as a
    /// false result, not as an ApiException.
    /// </summary>
    public bool TryValidateAndGetIssuerSession(string token, out IssuerSession session)
    {
        return tryValidateAndGet(
            token,
            DataProtectionPurposes.IssuerSessionProtection,
            IssuerSession.Deserialize,
            out session);
    }
}
