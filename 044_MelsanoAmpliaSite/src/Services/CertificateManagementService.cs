/*
 * Runs the life cycle of certificates whose private keys stay in a key store, with each step tied
 * to a session object that the caller keeps and hands back. Issuance takes three steps:
 * PrepareIssueAsync starts the issuing service and builds the session, GenerateKeyAsync creates
 * the key, an OTP client and a device-signed CSR, and stores the agreement hash, and
 * CompleteIssueAsync authenticates, signs that hash and saves the returned certificate. Signing
 * in, by PIN or PUK plus OTP or by SMS code plus PIN or PUK, yields an operation session holding a
 * key store token. SignHashesAsync, ChangePinPukAsync, StartSmsAuthNumberChangeAsync and
 * CreateOtpClientAsync reconnect with that token. Listing and certificate-file retrieval read the
 * stored entities and blobs.
 */
using System.Collections.Specialized;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Keys;
using Melsano.Amplia.Api.ManagedCertificates;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Configuration;
using Melsano.Amplia.Site.Entities;
using Melsano.Amplia.Site.Jobs;
using Melsano.Amplia.Site.KeyStores;
using Melsano.Amplia.Site.Services.CertificateIssuing;
using Melsano.Commons.BlobStorage;
using Melsano.Commons.SmsSender;
using Melsano.Pki;
using Melsano.Pki.Issuer;
using Melsano.Spa.Api;
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.Services;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using OtpNet;
using RT.Comb;
using Melsano.Abstractions;
using NameModel = Melsano.Pki.Issuer.NameModel;

namespace Melsano.Amplia.Site.Services;

/// <summary>
/// Public methods both read and update fields on the session objects they receive, such as KeyId,
/// AgreementHash, CodeConfirmed and ExpiresOn, so the caller must keep the updated instance for the
/// next step.
/// </summary>
public class CertificateManagementService
{
    /// <summary>
    /// The 32 symbols are the lowercase letters without 'l' and 'o' plus the digits 2 to 9, so none
    /// can be mistaken for '1' or '0'.
    /// </summary>
    private const string PukAlphabet = "abcdefghijkmnpqrstuvwxyz23456789";

    private readonly RequestContext context;
    private readonly EntitiesRepository entitiesRepository;
    private readonly KeyService keyService;
    private readonly ICertificateIssuingService certificateIssuingService;
    private readonly IOptions<GeneralConfig> generalConfig;
    private readonly IOptions<CertificateManagementConfig> certificateManagementConfig;
    private readonly IKeyStoreConfigurationProvider keyStoreConfigurationProvider;
    private readonly IKeyStoreProvider keyStoreProvider;
    private readonly IKeyCsrStore keyCsrStore;
    private readonly ModelConverter modelConverter;
    private readonly BlobStorage blobStorage;
    private readonly ILogger<CertificateManagementService> logger;
    private readonly ISmsFormatter smsFormatter;
    private readonly NotificationService notificationService;
    private readonly IAccessTicketProvider accessTicketProvider;
    private readonly ICombProvider combProvider;
    private readonly ITimeProvider timeProvider;
    /// <summary>
    /// Built on first use, only when a PUK or confirmation code is generated, and then reused for
    /// the life of this service instance.
    /// </summary>
    private readonly Lazy<SecureRandom> secureRandom = new(() => new SecureRandom());

    public CertificateManagementService(
        RequestContext context,
        EntitiesRepository entitiesRepository,
        KeyService keyService,
        ICertificateIssuingService certificateIssuingService,
        IOptions<GeneralConfig> generalConfig,
        IOptions<CertificateManagementConfig> certificateManagementConfig,
        IKeyStoreConfigurationProvider keyStoreConfigurationProvider,
        IKeyStoreProvider keyStoreProvider,
        IKeyCsrStore keyCsrStore,
        ModelConverter modelConverter,
        BlobStorage blobStorage,
        ILogger<CertificateManagementService> logger,
        ISmsFormatter smsFormatter,
        NotificationService notificationService,
        IAccessTicketProvider accessTicketProvider,
        ICombProvider combProvider,
        ITimeProvider timeProvider)
    {
        this.context = context;
        this.entitiesRepository = entitiesRepository;
        this.keyService = keyService;
        this.certificateIssuingService = certificateIssuingService;
        this.generalConfig = generalConfig;
        this.certificateManagementConfig = certificateManagementConfig;
        this.keyStoreConfigurationProvider = keyStoreConfigurationProvider;
        this.keyStoreProvider = keyStoreProvider;
        this.keyCsrStore = keyCsrStore;
        this.modelConverter = modelConverter;
        this.blobStorage = blobStorage;
        this.logger = logger;
        this.smsFormatter = smsFormatter;
        this.notificationService = notificationService;
        this.accessTicketProvider = accessTicketProvider;
        this.combProvider = combProvider;
        this.timeProvider = timeProvider;
    }

    /// <summary>
    /// Step one of issuance; a null session in the result means the issuing service refused to
    /// start.
    /// </summary>
    public async Task<(StartIssueManagedCertificateResponse, ManagedCertificateIssueSession?)> PrepareIssueAsync(
        StartIssueManagedCertificateRequest request)
    {
        // Runs before the null-forgiving read of RequestSubscription when the session is built
        // below.
        context.EnsureNormalSubscriptionSpecified();

        var startIssueResult = await certificateIssuingService.StartIssueAsync(request);

        var keyPinPolicy = keyService.GetKeyStorePinPolicy(certificateManagementConfig.Value.KeyStore);
        var pukPolicy = certificateManagementConfig.Value.PukPolicy.ToModel();
        // The response is built before the success check, so a failed start still returns the
        // converted result and both password policies, paired with a null session.
        var response = modelConverter.ToModel(startIssueResult, keyPinPolicy, pukPolicy);

        if (!startIssueResult.Success) return (response, null);

        // ManagedCertificateId is fixed here as a COMB guid and reused later as the key name
        // suffix, the blob id and the ManagedCertificate entity id.
        var session = new ManagedCertificateIssueSession()
        {
            SubscriptionId = context.RequestSubscription!.Value.NormalSubscriptionId,
            IssuingServiceSession = startIssueResult.Session,
            KeySize = startIssueResult.KeySize,
            OrderNumber = request.OrderNumber,
            CertificateType = startIssueResult.CertificateType,
            SubjectIdentifier = startIssueResult.SubjectIdentifier,
            SubjectDisplayName = startIssueResult.SubjectDisplayName,
            SubjectMobileNumber = startIssueResult.SubjectMobileNumber,
            Metadata = startIssueResult.Metadata?.ToDictionary() ?? [],

            ManagedCertificateId = combProvider.Create(),
            ExpiresOn = timeProvider.Now + certificateManagementConfig.Value.IssueSessionTimeout
        };

        return (response, session);
    }

    /// <summary>
    /// Step two of issuance; needs a session from PrepareIssueAsync and leaves KeyId and
    /// AgreementHash set on it for CompleteIssueAsync.
    /// </summary>
    public async Task<GenerateManagedCertificateKeyResponse2> GenerateKeyAsync(
        ManagedCertificateIssueSession session,
        GenerateManagedCertificateKeyRequest request)
    {
        var keyStore = getKeyStore();

        // A null or empty PUK means the service picks one; it is returned only this once, in
        // GeneratedPuk.
        var generatePuk = string.IsNullOrEmpty(request.Puk);
        var puk = generatePuk ? generateRandomPuk() : request.Puk;

        // For example, a session id of 0a1b... gives the key name "MC-0a1b...".
        var keyRequest = new CreateKeyRequest()
        {
            KeyType = KeyTypes.ManagedCertificateToBeIssued,
            KeyStore = keyStore.Name,
            Name = $"MC-{session.ManagedCertificateId}"
        };

        // The callback fills the new key's entity before it is stored: the SMS number comes from
        // the issue session, the SMS lock starts fresh, and the key is linked to the certificate
        // id and order number it is meant for.
        var key = await keyService.GenerateKeyAsync(keyRequest, request.Pin, puk, f =>
        {
            f.Partition.SmsAuthNumber = session.SubjectMobileNumber;
            f.Partition.SmsLock = new();

            f.ManagedCertificateToBeIssuedId = session.ManagedCertificateId;
            f.ManagedCertificateToBeIssuedOrderNumber = session.OrderNumber;
        });

        // CompleteIssueAsync loads the key through this id.
        session.KeyId = key.Id;

        // Store the key information in the issuing service session
        await certificateIssuingService.SetKeyInfoAsync(session.IssuingServiceSession, key.PartitionId, key.Id);

        // Disposed when the method returns, so the OTP seed and the CSR signature below must both
        // come through this one connection.
        using var csp = await keyStore.ConnectPartitionPinAsync(key.Partition, request.Pin, false, false);

        // Adds an OTP client entity; it is persisted by the SaveChangesAsync call further down.
        var (otpClient, otpSeed) = await createOtpClientAsync(keyStore, csp, key.Partition);

        // Get the public key and generate a CSR
        var publicKey = await keyService.GetPublicKeyAsync(key);
        // The issuing service may set any CSR field first; the fallback subject is used only if it
        // left Subject null.
        var csrGen = new CsrGenerator()
        {
            PublicKey = publicKey
        };
        certificateIssuingService.CustomizeCsrGeneration(session.IssuingServiceSession, csrGen);
        csrGen.Subject ??= tryGenerateCsrSubject(session);

        // Sign the CSR with the key in the secure key device
        var csrToSignHash = csrGen.GetToSignHash();
        var csrToSignHashSignature = await csp.SignHashAsync(key.GetKeyStoreParameters(), csrToSignHash.Value,
            csrToSignHash.Algorithm.HashAlgorithmName);
        csrGen.SetPrecomputedSignature(csrToSignHash, csrToSignHashSignature);

        // Generate the CSR with the signature
        var csr = csrGen.GenerateCsr(true);

        // Generate the agreement, saving the returned CSR
        var getAgreementResult = await certificateIssuingService.GetAgreementAsync(session.IssuingServiceSession, csr);
        // If the issuing service supplies no hash, one is computed over the agreement content with
        // the digest recommended for this public key, so AgreementHash is always set.
        if (getAgreementResult.Hash == null)
        {
            var recommendedDigest = CryptoUtil.GetRecommendedDigestAlgorithm(publicKey);
            getAgreementResult.Hash = new DigestAlgorithmAndValue(recommendedDigest,
                recommendedDigest.ComputeHash(getAgreementResult.Content));
        }

        // CompleteIssueAsync signs exactly this hash as proof of acceptance.
        session.AgreementHash = modelConverter.ToModel(getAgreementResult.Hash);

        // Persists the key changes and the new OTP client together.
        await entitiesRepository.SaveChangesAsync();

        // Schedule cleanup job
        CleanupIssueSessionJob.Schedule(session);

        // The OTP seed returned here comes straight from the key store and is not stored on the
        // entity.
        var response = new GenerateManagedCertificateKeyResponse2()
        {
            Agreement = new()
            {
                ContentType = getAgreementResult.ContentType,
                Content = getAgreementResult.Content
            },
            GeneratedOtpClient = await getGeneratedOtpClientAsync(keyStore, otpClient, otpSeed),
            GeneratedPuk = generatePuk ? puk : null
        };

        return response;
    }

    /// <summary>
    /// Returns null instead of throwing, so a name that cannot be built does not stop key
    /// generation.
    /// </summary>
    private Name? tryGenerateCsrSubject(ManagedCertificateIssueSession session)
    {
        try
        {
            // NameGenerator does not support special characters so we use commonly accepted alternative characters instead
            var csrSubject = NameGenerator.GenerateFromModel(new NameModel()
            {
                CommonName = $"{session.SubjectDisplayName}:{session.SubjectIdentifier}"
            }, NameGeneratorTypePolicies.OnlyLatin);
            return csrSubject;
        }
        catch (Exception e)
        {
            logger.LogWarning(e, "Error generating CSR name, proceeding with undefined name");
            return null;
        }
    }

    /// <summary>
    /// Adds the entity without saving; each caller calls SaveChangesAsync itself. Code size and
    /// digest come from the key store, and the step length from configuration.
    /// </summary>
    private async Task<(OtpClient otpClient, byte[] otpSeed)> createOtpClientAsync(IKeyStore keyStore,
        IKeyStoreCsp csp, KeyStorePartition partition)
    {
        var stepSeconds = certificateManagementConfig.Value.OtpAuth.NewClientsStepSeconds;
        var (otpName, otpSeed) = await csp.GenerateOtpSeedAsync(partition, stepSeconds);

        var otpClient = new OtpClient()
        {
            Id = combProvider.Create(),
            DateCreated = timeProvider.Now,
            Partition = partition,
            Name = otpName,
            StepSeconds = stepSeconds,
            CodeSize = keyStore.OtpCodeSize,
            DigestAlgorithm = keyStore.OtpDigestAlgorithm,
            Lock = new()
        };
        entitiesRepository.AddEntity(otpClient);

        return (otpClient, otpSeed);
    }

    /// <summary>
    /// Hands timeProvider to the key store so it can supply the date used for OTP; callers pass
    /// this date to OTP apps for time alignment.
    /// </summary>
    public async Task<DateTimeOffset> GetOtpDateAsync(OtpClient otpClient)
    {
        var keyStore = keyStoreProvider.GetKeyStore(otpClient.Partition.KeyStore);
        var date = await keyStore.GetDateOrDefaultAsync(timeProvider);

        return date;
    }

    /// <summary>
    /// Final issuance step; needs KeyId and AgreementHash from GenerateKeyAsync, otherwise the key
    /// lookup or the AgreementHash access below fails.
    /// </summary>
    public async Task<(ManagedCertificate managedCertificate, PendingSignatureModel pendingSignature)>
        CompleteIssueAsync(
            ManagedCertificateIssueSession session,
            OtpAuthenticationRequest request)
    {
        var key = await entitiesRepository.GetRequiredKeyAsync(session.KeyId);
        var publicKey = await keyService.GetPublicKeyAsync(key);

        byte[] issueTokenSignature;
        try
        {
            // Needs PIN or PUK together with a valid OTP from the client created during key
            // generation.
            using var csp = await keyService.ConnectKeyStorePartitionPinOtpAsync(
                key.Partition, new PinOrPuk(request.Pin, request.Puk), request.OtpClientId, request.OtpValue);

            // Save entity changes for this key pin/puk authentication success
            await entitiesRepository.SaveChangesAsync();

            // Signing the stored agreement hash with the new key is the token handed to the
            // issuing service.
            issueTokenSignature = await csp.SignHashAsync(key.GetKeyStoreParameters(),
                session.AgreementHash!.Value, session.AgreementHash.Algorithm.ToPki().HashAlgorithmName);
        }
        catch (KeyStorePartitionAuthenticationException ex)
        {
            // An authentication failure becomes an API error carrying the failure kind in its
            // details; any other exception passes through unchanged.
            throw new ApiException(ErrorCodes.ManagedCertificateAuthenticationFailed,
                $"Managed certificate authentication failed: {ex.Failure}",
                details: new
                {
                    ManagedCertificateAuthenticationFailures = ex.Failure
                },
                innerException: ex);
        }

        var result = await certificateIssuingService.CompleteIssueAsync(session.IssuingServiceSession,
            issueTokenSignature);

        // Decoded here to check the key and to read the expiry date.
        var certObj = PKCertificate.Decode(result.Certificate);

        // A certificate bound to another public key is rejected before anything is stored.
        if (!certObj.SubjectPublicKey.IsEquivalent(publicKey))
            throw new Exception(
                $"The public key of the certificate returned by the issuing service does not match the key {key.Name} ({key.Id})\nPublic key expected:\n{publicKey.GetPemEncoded()}\nPublic key received:\n{certObj.SubjectPublicKey.GetPemEncoded()}");

        // Save the certificate blob only if the entity is not already saved
        if (result.Entity == null)
            await blobStorage.PutAsync(BlobStorageFolders.ManagedCertificates, session.ManagedCertificateId,
                result.Certificate);

        // When result.Entity is null, the bytes were stored under ManagedCertificateId in the
        // ManagedCertificates folder just above; GetPKCertificateAsync reads from there when
        // CertificateId is not set.
        var managedCertificate = new ManagedCertificate()
        {
            Id = session.ManagedCertificateId,
            Key = key,
            Certificate = result.Entity,
            DateCreated = timeProvider.Now,
            OrderNumber = session.OrderNumber,
            CertificateType = session.CertificateType,
            SubjectIdentifier = session.SubjectIdentifier,
            SubjectDisplayName = session.SubjectDisplayName,
            Metadata = session.Metadata,
            DateExpires = certObj.ValidityEnd
        };

        entitiesRepository.AddEntity(managedCertificate);
        await entitiesRepository.SaveChangesAsync();

        // PendingSignature comes from the issuing service unchanged.
        return (managedCertificate, result.PendingSignature);
    }

    /// <summary>
    /// Throws ManagedCertificateNotFound in place of a null result, so callers can use the result
    /// directly.
    /// </summary>
    public async Task<ManagedCertificate> GetCertificateAsync(Guid id)
    {
        var mc = await entitiesRepository.GetManagedCertificateAsync(id);
        if (mc is null)
            throw new ApiException(ErrorCodes.ManagedCertificateNotFound, $"Managed certificate not found: {id}");

        return mc;
    }

    /// <summary>
    /// The PIN policy depends on the key store holding the key's partition, while the PUK policy is
    /// global configuration.
    /// </summary>
    public PasswordPoliciesModel GetPasswordPolicies(ManagedCertificate managedCertificate)
    {
        return new PasswordPoliciesModel()
        {
            PinPolicy = keyService.GetKeyStorePinPolicy(managedCertificate.Key.Partition.KeyStore),
            PukPolicy = certificateManagementConfig.Value.PukPolicy.ToModel()
        };
    }

    /// <summary>
    /// Same as the OtpClient overload but finds the key store through the certificate's key.
    /// </summary>
    public async Task<DateTimeOffset> GetOtpDateAsync(ManagedCertificate managedCertificate)
    {
        var keyStore = keyStoreProvider.GetKeyStore(managedCertificate.Key.Partition.KeyStore);
        var date = await keyStore.GetDateOrDefaultAsync(timeProvider);

        return date;
    }

    public Task<(ManagedCertificateAuthenticationResponse resp, ManagedCertificateOperationSession?)>
        SignInWithOtpAsync(
            ManagedCertificate managedCertificate,
            OtpAuthenticationRequest request)
    {
        // The connect call is deferred into a delegate so signInAsync can run it inside its try
        // block and record the outcome.
        return signInAsync(managedCertificate, request.ProposedSessionLifetime, () =>
            keyService.ConnectKeyStorePartitionPinOtpAsync(
                managedCertificate.Key.Partition,
                new (request.Pin, request.Puk),
                request.OtpClientId,
                request.OtpValue));
    }

    /// <summary>
    /// Shared by OTP and SMS sign-in. Only KeyStorePartitionAuthenticationException is caught: it
    /// logs a login-failure event and returns Failure and LockState with a null session, while any
    /// other exception propagates.
    /// </summary>
    private async Task<(ManagedCertificateAuthenticationResponse resp, ManagedCertificateOperationSession?)>
        signInAsync(
            ManagedCertificate managedCertificate,
            TimeSpan? requestProposedSessionLifetime,
            Func<Task<IKeyStoreCsp>> connectAsync)
    {
        IKeyStoreCsp csp;
        try
        {
            csp = await connectAsync();

            // The success event is saved before any token is issued.
            entitiesRepository.AddEvent(context.Agent, EventTypes.ManagedCertificateLogin, managedCertificate.Key);
            await entitiesRepository.SaveChangesAsync();
        }
        catch (KeyStorePartitionAuthenticationException ex)
        {
            entitiesRepository.AddEvent(context.Agent, EventTypes.ManagedCertificateLoginFailure, managedCertificate.Key);
            await entitiesRepository.SaveChangesAsync();
            return (new ManagedCertificateAuthenticationResponse()
            {
                Failure = ex.Failure,
                LockState = ex.LockState != null ? modelConverter.ToModel(ex.LockState) : null
            }, null);
        }

        // The proposed lifetime is only a request; the session expiry uses the lifetime the key
        // store actually grants.
        var expiresIn = requestProposedSessionLifetime ?? certificateManagementConfig.Value.DefaultOperationSessionTimeout;
        var (csptoken, tokenLifetime) = await csp.IssueAuthenticationTokenAsync(expiresIn);

        var session = new ManagedCertificateOperationSession()
        {
            ManagedCertificateId = managedCertificate.Id,
            KeyStoreToken = csptoken,
            ExpiresOn = timeProvider.Now + tokenLifetime
        };
        var response = new ManagedCertificateAuthenticationResponse()
        {
            Success = true,
            SessionLifetime = tokenLifetime
        };
        // The connection is released once the token exists; later operations reconnect with
        // KeyStoreToken.
        csp.Dispose();

        return (response, session);
    }

    /// <summary>
    /// Throws when SMS auth is locked, otherwise sends a new code to the key partition's SMS
    /// number.
    /// </summary>
    public async Task<ManagedCertificateAuthenticationSession> StartSmsAuthenticationAsync(
        ManagedCertificate managedCertificate,
        string appHashString)
    {
        // When UnlocksOn is null the message says the lock is permanent, otherwise it shows the
        // unlock time.
        if (managedCertificate.Key.Partition.SmsLock.CheckLocked(timeProvider,
                certificateManagementConfig.Value.SmsAuth, out var lockState))
        {
            throw new ApiException(ErrorCodes.SmsAuthenticationPermanentlyLocked,
                $"SMS authentication is locked {(lockState.UnlocksOn.HasValue ? $"until {lockState.UnlocksOn:u}" : "permanently")}");
        }

        // The code lives only in the returned session, which the caller must keep for
        // SubmitAuthenticationCodeAsync.
        var session = new ManagedCertificateAuthenticationSession()
        {
            ManagedCertificateId = managedCertificate.Id,
            Code = generateRandomConfirmationCode(),
            ExpiresOn = timeProvider.Now + certificateManagementConfig.Value.AuthenticationSessionTimeout
        };

        var smsBody = smsFormatter.FormatManagedCertificateAuthentication(session.Code, appHashString);
        await notificationService.SendSmsMessageAsync(
            new SmsMessage(managedCertificate.Key.Partition.SmsAuthNumber, smsBody));

        // Persists whatever state CheckLocked may have changed on the SMS lock.
        await entitiesRepository.SaveChangesAsync();

        return session;
    }

    /// <summary>
    /// The lock check comes before the code comparison, so while locked even a correct code returns
    /// Locked.
    /// </summary>
    public async Task<ConfirmSmsAuthenticationResponse> SubmitAuthenticationCodeAsync(
        ManagedCertificateAuthenticationSession session,
        string code)
    {
        var managedCertificate = await entitiesRepository.GetRequiredManagedCertificateAsync(session.ManagedCertificateId);

        if (managedCertificate.Key.Partition.SmsLock.CheckLocked(timeProvider,
                certificateManagementConfig.Value.SmsAuth, out var lockState))
        {
            return new ConfirmSmsAuthenticationResponse()
            {
                Failure = ConfirmSmsAuthenticationFailures.Locked,
                LockState = modelConverter.ToModel(lockState)
            };
        }

        // An exact, case-sensitive string match against the code sent by SMS.
        if (code == session.Code)
        {
            // The result is saved before the session is marked confirmed.
            managedCertificate.Key.Partition.SmsLock.RegisterSuccess();
            await entitiesRepository.SaveChangesAsync();

            // Marking the session confirmed lets CompleteSmsAuthenticationAsync go on; the expiry
            // restarts from now.
            session.CodeConfirmed = true;
            session.ExpiresOn = timeProvider.Now + certificateManagementConfig.Value.AuthenticationSessionTimeout;
            return new ConfirmSmsAuthenticationResponse()
            {
                Success = true
            };
        }

        // RegisterFailure updates the lock counters and reports the new lock state, which goes
        // back in the response.
        managedCertificate.Key.Partition.SmsLock.RegisterFailure(timeProvider,
            certificateManagementConfig.Value.SmsAuth, out lockState);
        await entitiesRepository.SaveChangesAsync();
        return new ConfirmSmsAuthenticationResponse()
        {
            Failure = ConfirmSmsAuthenticationFailures.WrongCode,
            LockState = modelConverter.ToModel(lockState)
        };
    }

    /// <summary>
    /// SMS path to an operation session; after code confirmation the PIN or PUK is still needed to
    /// reach the key store partition.
    /// </summary>
    public async Task<(ManagedCertificateAuthenticationResponse, ManagedCertificateOperationSession?)> CompleteSmsAuthenticationAsync(
        ManagedCertificateAuthenticationSession session,
        CompleteSmsAuthenticationRequest request)
    {
        var pinOrPuk = new PinOrPuk(request.Pin, request.Puk);

        // Ensure the SMS issue session passed SMS code confirmation
        if (!session.CodeConfirmed)
            throw new ApiException(ErrorCodes.InvalidState,
                "The issue session must pass SMS code confirmation");

        var managedCertificate = await entitiesRepository.GetRequiredManagedCertificateAsync(session.ManagedCertificateId);

        // Sign in the user
        var result = await signInAsync(managedCertificate, request.ProposedSessionLifetime, () =>
            keyService.ConnectKeyStorePartitionPinAsync(
                managedCertificate.Key.Partition,
                pinOrPuk,
                true));

        return result;
    }

    /// <summary>
    /// Signatures come back in input order, one per hash, each using the hash's own algorithm.
    /// </summary>
    public async Task<List<byte[]>> SignHashesAsync(
        ManagedCertificateOperationSession session,
        IEnumerable<DigestAlgorithmAndValue> hashes)
    {
        var managedCertificate = await entitiesRepository.GetRequiredManagedCertificateAsync(session.ManagedCertificateId);

        var keyParams = managedCertificate.Key.GetKeyStoreParameters();

        var keyStore = keyStoreProvider.GetKeyStore(managedCertificate.Key.Partition.KeyStore);

        // The key store token from sign-in authenticates this connection instead of a PIN.
        using var csp = await keyStore.ConnectPartitionTokenAsync(managedCertificate.Key.Partition, session.KeyStoreToken);
        var signedHashes = new List<byte[]>();
        foreach (var hash in hashes)
        {
            var signedHash = await csp.SignHashAsync(keyParams, hash.Value, hash.Algorithm.HashAlgorithmName);
            signedHashes.Add(signedHash);
        }
        return signedHashes;
    }

    /// <summary>
    /// Returns the new PUK only when the service generated it, and null when the caller supplied
    /// one.
    /// </summary>
    public async Task<string?> ChangePinPukAsync(
        ManagedCertificateOperationSession session,
        PinOrPuk oldPinOrPuk,
        string newPin,
        string? newPuk)
    {
        var generatePuk = string.IsNullOrEmpty(newPuk);
        // After this line newPuk is non-null, which the null-forgiving operator below depends on.
        if (generatePuk) newPuk = generateRandomPuk();

        var managedCertificate = await entitiesRepository.GetRequiredManagedCertificateAsync(session.ManagedCertificateId);

        var keyStore = keyStoreProvider.GetKeyStore(managedCertificate.Key.Partition.KeyStore);
        using var csp = await keyStore.ConnectPartitionTokenAsync(managedCertificate.Key.Partition, session.KeyStoreToken);

        await keyService.ChangeKeyStorePartitionPinAsync(keyStore, csp, managedCertificate.Key.Partition, oldPinOrPuk,
            newPin, newPuk!);

        return generatePuk ? newPuk : null;
    }

    /// <summary>
    /// The code goes to the new number, proving the user has it; the partition number itself
    /// changes only in ConfirmSmsAuthNumberChangeAsync.
    /// </summary>
    public async Task<ManagedCertificateSmsAuthNumberChangeSession> StartSmsAuthNumberChangeAsync(
        ManagedCertificateOperationSession operationSession,
        string newSmsAuthNumber,
        string appHashString)
    {
        // Copies the key store token so the confirm step carries the sign-in it was started under.
        var numberChangeSession = new ManagedCertificateSmsAuthNumberChangeSession()
        {
            ManagedCertificateId = operationSession.ManagedCertificateId,
            KeyStoreToken = operationSession.KeyStoreToken,
            Code = generateRandomConfirmationCode(),
            NewNumber = newSmsAuthNumber,
            ExpiresOn = timeProvider.Now + certificateManagementConfig.Value.SmsAuthNumberChangeSessionTimeout
        };

        var smsBody = smsFormatter.FormatNumberOwnershipVerification(numberChangeSession.Code, appHashString);

        await notificationService.SendSmsMessageAsync(new SmsMessage(newSmsAuthNumber, smsBody));

        return numberChangeSession;
    }

    public async Task<ConfirmSmsAuthNumberChangeResponse> ConfirmSmsAuthNumberChangeAsync(
        ManagedCertificateSmsAuthNumberChangeSession session,
        string code)
    {
        // A wrong code returns WrongCode and leaves all stored state unchanged.
        if (code == session.Code)
        {
            var managedCertificate = await entitiesRepository.GetRequiredManagedCertificateAsync(session.ManagedCertificateId);

            await keyService.ChangeKeyStorePartitionSmsAuthNumberAsync(
                managedCertificate.Key.Partition,
                session.NewNumber);
            return new ConfirmSmsAuthNumberChangeResponse()
            {
                Success = true
            };
        }

        return new ConfirmSmsAuthNumberChangeResponse()
        {
            Failure = ConfirmSmsAuthNumberChangeFailures.WrongCode
        };
    }

    /// <summary>
    /// Adds another OTP client to an existing certificate's partition, using the operation session
    /// token.
    /// </summary>
    public async Task<GeneratedOtpClient> CreateOtpClientAsync(ManagedCertificateOperationSession session)
    {
        var managedCertificate = await entitiesRepository.GetRequiredManagedCertificateAsync(session.ManagedCertificateId);
        var keyStore = keyStoreProvider.GetKeyStore(managedCertificate.Key.Partition.KeyStore);
        using var csp = await keyStore.ConnectPartitionTokenAsync(managedCertificate.Key.Partition, session.KeyStoreToken);

        var (otpClient, otpSeed) = await createOtpClientAsync(keyStore, csp, managedCertificate.Key.Partition);
        // Saved before the response is built, so the returned client id already exists in storage.
        await entitiesRepository.SaveChangesAsync();

        var otpResponse = await getGeneratedOtpClientAsync(keyStore, otpClient, otpSeed);

        return otpResponse;
    }

    /// <summary>
    /// Looks up the key store named in configuration; new issuances always go there.
    /// </summary>
    private IKeyStore getKeyStore()
    {
        return keyStoreProvider.FindKeyStore(certificateManagementConfig.Value.KeyStore);
    }

    private string generateRandomPuk()
    {
        // With the 32-symbol alphabet, a length of n gives 32^n possible PUKs, for example 2^40
        // when n is 8.
        return secureRandom.Value.NextPassword(PukAlphabet, certificateManagementConfig.Value.PukGenerationLength);
    }

    private string generateRandomConfirmationCode()
    {
        var codeSize = certificateManagementConfig.Value.SmsAuth.CodeSize;
        // Despite its name, min is the upper bound 10^codeSize and min / 10 the lower bound: for
        // codeSize 6 the bounds passed are 100000 and 1000000, so the code has no leading zero.
        var min = (int)Math.Pow(10, codeSize);
        return secureRandom.Value.Next(min / 10, min).ToString();
    }

    /// <summary>
    /// Packs what an OTP app needs to register the client: the seed, both raw and in Base32, the
    /// key store's current date, step, digest and code size.
    /// </summary>
    private async Task<GeneratedOtpClient> getGeneratedOtpClientAsync(IKeyStore keyStore, OtpClient otpClient,
        byte[] seed)
    {
        var keyStoreDate = await keyStore.GetDateOrDefaultAsync(timeProvider);

        return new GeneratedOtpClient()
        {
            Id = otpClient.Id,
            Seed = seed,
            SeedBase32 = Base32Encoding.ToString(seed).Replace("=", ""),
            CurrentDate = keyStoreDate,
            StepSeconds = otpClient.StepSeconds,
            DigestAlgorithm = modelConverter.ToModel(otpClient.DigestAlgorithm),
            CodeSize = otpClient.CodeSize
        };
    }

    /// <summary>
    /// Root subscriptions see every certificate; others see only those whose key belongs to their
    /// normal subscription.
    /// </summary>
    public async Task<PaginatedSearchResponse<ManagedCertificateSummary>> ListCertificateAsync(
        PaginatedSearchParams searchParams)
    {
        // Key is included because both the subscription filter and the summary conversion read it.
        var query = entitiesRepository.ManagedCertificates.Include(c => c.Key).AsQueryable();

        if (!context.RequestSubscription!.Value.IsRoot)
            query = query.Where(c => c.Key.SubscriptionId == context.RequestSubscription!.Value.NormalSubscriptionId);

        // An empty Q applies no text filter; otherwise it matches a substring of either the
        // display name or the identifier.
        if (!string.IsNullOrEmpty(searchParams.Q))
            query = query.Where(c =>
                c.SubjectDisplayName.Contains(searchParams.Q) || c.SubjectIdentifier.Contains(searchParams.Q));

        query = query.OrderBy(c => c.DateCreatedUtc, searchParams.Order);

        // The total is counted on the filtered query before Skip and Take, so it reflects every
        // match, not one page.
        var count = await query.CountAsync();

        var certificates = await query
            .Skip(searchParams.Offset)
            .Take(searchParams.Limit)
            .ToListAsync();

        var result = certificates.Select(modelConverter.ToSummary);

        return new PaginatedSearchResponse<ManagedCertificateSummary>(result, count);
    }

    /// <summary>
    /// Certificates linked to a certificate entity are read from the Certificates folder by
    /// CertificateId; others from ManagedCertificates by the managed certificate's own id, as
    /// stored in CompleteIssueAsync.
    /// </summary>
    public async Task<PKCertificate> GetPKCertificateAsync(ManagedCertificate cert)
    {
        byte[] certBytes;
        if (cert.CertificateId != null)
        {
            certBytes = await blobStorage.GetAsync(BlobStorageFolders.Certificates, cert.CertificateId.Value);
        }
        else
        {
            certBytes = await blobStorage.GetAsync(BlobStorageFolders.ManagedCertificates, cert.Id);
        }

        return PKCertificate.Decode(certBytes);
    }

    public async Task<(byte[] Content, string ContentType, string ContentFileName)> GetCertificateFileAsync(
        ManagedCertificate cert)
    {
        var pki = await GetPKCertificateAsync(cert);
        var fileName = Util.GetCertificateFileName(pki);

        // Returns the encoded certificate bytes with the media type for a DER-encoded X.509
        // certificate.
        return (pki.EncodedValue, "application/pkix-cert", fileName);
    }
}
