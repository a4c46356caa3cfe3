/*
 * Manages keys held in external key stores, together with the database records that describe them.
 * Generation, registration and import all end in testKeyStoreParametersAsync, which connects to
 * the store, shows the key works and yields a CSR, and then in addKeyAsync, which persists the key
 * in one save. PIN-protected keys live in their own key store partitions, and PIN, PUK and OTP
 * failures are counted in lock objects on the partition; connection attempts go through a shared
 * helper that applies those locks. Usage operations, soft deletion, purge approval followed by
 * background purge jobs, and CPF-based IDN derivation with a protected cache cover the rest of the
 * lifecycle, mostly scoped to the request's normal subscription.
 */
using Melsano.Amplia.Api;
using Melsano.Amplia.Api.Keys;
using Melsano.Amplia.Api.ManagedCertificates;
using Melsano.Amplia.Api.Users;
using Melsano.Amplia.Site.Classes;
using Melsano.Amplia.Site.Configuration;
using Melsano.Amplia.Site.Entities;
using Melsano.Amplia.Site.Jobs;
using Melsano.Amplia.Site.KeyStores;
using Melsano.Commons.BlobStorage;
using Melsano.Pki;
using Melsano.Pki.Cades;
using Melsano.Pki.Pkcs11;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Authorization;
using Melsano.Spa.Engine.Entities;
using Melsano.Spa.Engine.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using static Melsano.Amplia.Site.KeyStores.IKeyStoreCsp;
using Melsano.Abstractions;
using Certificate = Melsano.Amplia.Site.Entities.Certificate;

namespace Melsano.Amplia.Site.Services;


public class KeyService {

    /// <summary>
    /// Length in bytes of the key that protectPartitionPin derives from a PUK to encrypt the
    /// partition PIN.
    /// </summary>
    private const int PinProtectionKeyByteLength = 32;
    /// <summary>
    /// Length of the substitute string that recoverPin returns when the PUK-derived key cannot be
    /// rederived; it is the first 8 characters of a Base64 HMAC.
    /// </summary>
    private const int UnsuccessfulRecoveredPinLength = 8;
    /// <summary>
    /// A CPF is left-padded with zeros up to this many characters before it is cached or hashed, so
    /// "123" and "00000000123" map to the same cache row and the same IDN.
    /// </summary>
    private const int TotalCpfCharacterCount = 11;
    /// <summary>
    /// Used both to encode the PIN before encryption and to decode it in recoverPin; a different
    /// encoding on either side would turn stored protected PINs with non-ASCII characters into
    /// different strings.
    /// </summary>
    private static readonly Encoding PinCharacterEncoding = Encoding.UTF8;


    /// <summary>
    /// Supplies the request's subscription, used to scope queries and new entities, and the agent
    /// recorded on events.
    /// </summary>
    private readonly RequestContext requestContext;
    private readonly EntitiesRepository entitiesRepository;
    private readonly ModelConverter modelConverter;
    private readonly IOptions<AmpliaConfig> ampliaConfig;
    private readonly IOptions<CertificateManagementConfig> certificateManagementConfig;
    private readonly IKeyCsrStore keyCsrStore;
    private readonly ICertificateStore certificateStore;
    private readonly ICACertificateStore caCertificateStore;
    private readonly ILogger<KeyService> logger;
    private readonly IKeyStoreProvider keyStoreProvider;
    private readonly IKeyStoreConfigurationProvider keyStoreConfigurationProvider;
    private readonly IRepeatablePasswordKeyDerivator passwordKeyDerivator;
    private readonly ISymmetricEncryptor symmetricEncryptor;
    /// <summary>
    /// Source of the Guid ids for new keys, partitions and cached IDNs.
    /// </summary>
    private readonly RT.Comb.ICombProvider combProvider;
    private readonly ITimeProvider timeProvider;
    private readonly IJobScheduler jobScheduler;
    private readonly IAuthorizationService authService;
    private readonly IDataProtectionProvider dataProtectionProvider;


    public KeyService(
        RequestContext requestContext,
        EntitiesRepository entitiesRepository,
        ModelConverter modelConverter,
        IOptions<AmpliaConfig> ampliaConfig,
        IOptions<CertificateManagementConfig> certificateManagementConfig,
        IKeyCsrStore keyCsrStore,
        ICertificateStore certificateStore,
        ICACertificateStore caCertificateStore,
        ILogger<KeyService> logger,
        IKeyStoreProvider keyStoreProvider,
        IKeyStoreConfigurationProvider keyStoreConfigurationProvider,
        IRepeatablePasswordKeyDerivator passwordKeyDerivator,
        ISymmetricEncryptor symmetricEncryptor,
        RT.Comb.ICombProvider combProvider,
        ITimeProvider timeProvider,
        IJobScheduler jobScheduler,
        IAuthorizationService authService,
        IDataProtectionProvider dataProtectionProvider) {
        this.requestContext = requestContext;
        this.entitiesRepository = entitiesRepository;
        this.modelConverter = modelConverter;
        this.ampliaConfig = ampliaConfig;
        this.certificateManagementConfig = certificateManagementConfig;
        this.keyCsrStore = keyCsrStore;
        this.certificateStore = certificateStore;
        this.caCertificateStore = caCertificateStore;
        this.logger = logger;
        this.keyStoreProvider = keyStoreProvider;
        this.keyStoreConfigurationProvider = keyStoreConfigurationProvider;
        this.passwordKeyDerivator = passwordKeyDerivator;
        this.symmetricEncryptor = symmetricEncryptor;
        this.combProvider = combProvider;
        this.timeProvider = timeProvider;
        this.jobScheduler = jobScheduler;
        this.authService = authService;
        this.dataProtectionProvider = dataProtectionProvider;
    }

    /// <summary>
    /// Loads every key visible to the request, with its associated CA, and converts each to a
    /// summary; unlike the paginated variant it applies no order, offset or limit.
    /// </summary>
    public async Task<List<KeySummary>> GetKeysAsync() {
        var keys = await getKeysQuery().ToListAsync();
        return keys.ConvertAll(k => modelConverter.ToSummary(k, k.AssociatedCA));
    }

    /// <summary>
    /// The total count is taken from the filtered query before ordering and paging, so it reports
    /// all matching keys while the list holds at most Limit items starting at Offset.
    /// </summary>
    public async Task<PaginatedSearchResponse<KeySummary>> GetKeysPaginatedAsync(PaginatedSearchParams searchParams) {
        var query = getKeysQuery();
        var count = await query.CountAsync();
        var keys = await query
            .OrderBy(k => k.Name, searchParams.Order)
            .Skip(searchParams.Offset)
            .Take(searchParams.Limit)
            .ToListAsync();
        return new(keys.ConvertAll(k => modelConverter.ToSummary(k, k.AssociatedCA)), count);
    }

    /* - keys can be purged only if they were deleted
     * - keys can be purged only if the controlled key store support key deletion, and the keys belong to the root partition 
     * OR the controlled key store supports partition deletion and its keys belong to a key store partition.
     * - keys can be purged only if they have not been approved for deletion yet 
     * */
    public async Task<PaginatedSearchResponse<KeyPurgeConfirmationSummary>> GetPurgeConfirmationKeysAsync(PaginatedSearchParams searchParams) {
        // Every configured key store is resolved by name; the two name sequences below are lazy
        // and are used inside the query predicate.
        IEnumerable<IKeyStore> keyStores = keyStoreConfigurationProvider.GetKeyStoreNames()
            .Select(n => keyStoreProvider.GetKeyStore(n));

        IEnumerable<string> keyStoresSupportingKeyDeletion = keyStores.Where(k => k.SupportsKeyDeletion).Select(k => k.Name);
        IEnumerable<string> keyStoresSupportingPartitionDeletion = keyStores.Where(k => k.SupportsPartitionDeletion).Select(k => k.Name);

        // A deleted key that has not yet been approved qualifies when it sits in the root
        // partition (empty partition name) of a store that can delete keys, or in a named
        // partition of a store that can delete partitions. includeDeleted is passed as true
        // because this listing is only about deleted keys.
        var query = getKeysQuery(
            k => k.DateDeletedUtc.HasValue && !k.PurgeApproverId.HasValue
            && ((string.IsNullOrEmpty(k.Partition.Name) && keyStoresSupportingKeyDeletion.Contains(k.Partition.KeyStore))
            || (!string.IsNullOrEmpty(k.Partition.Name) && keyStoresSupportingPartitionDeletion.Contains(k.Partition.KeyStore))),
            true);
        var count = await query.CountAsync();
        var keys = await query
            .OrderBy(k => k.DateDeletedUtc, searchParams.Order)
            .Skip(searchParams.Offset)
            .Take(searchParams.Limit)
            .ToListAsync();
        // Ordered by deletion date rather than by name as in the other listings.
        return new(keys.Select(k => modelConverter.ToPurgeConfirmationSummary(k, k.AssociatedCA)), count);
    }

    /// <summary>
    /// Builds the shared key query: the repository's base set with or without deleted keys, the
    /// associated CA loaded eagerly so summaries can use it, the optional predicate, and a filter
    /// to the normal subscription when the request carries a subscription. Without a request
    /// subscription no subscription filter is applied, so keys of every subscription are returned.
    /// </summary>
    private IQueryable<SigningKey> getKeysQuery(System.Linq.Expressions.Expression<Func<SigningKey, bool>> predicate = null, bool includeDeleted = false) {
        IQueryable<SigningKey> query = entitiesRepository.GetKeysQuery(includeDeleted)
            .Include(k => k.AssociatedCA)
            .AsQueryable();

        if (predicate != null) {
            query = query.Where(predicate);
        }

        if (requestContext.RequestSubscription.HasValue) {
            // Runs before NormalSubscriptionId is read in the filter below.
            requestContext.EnsureNormalSubscriptionSpecified();
            query = query.Where(i => i.SubscriptionId == requestContext.RequestSubscription.Value.NormalSubscriptionId);
        }

        return query;
    }

    public async Task<SigningKey> GetKeyAsync(Guid id) {
        // The key is looked up without deleted keys, and IsDeleted is also checked here, so a
        // deleted key always ends in KeyIsDeleted rather than being returned.
        var key = await entitiesRepository.GetKeyAsync(id, includeDeleted: false)
               ?? throw new ApiException(ErrorCodes.KeyNotFound, $"Signing key not found: {id}");
        if (key.IsDeleted) {
            throw new ApiException(ErrorCodes.KeyIsDeleted, $"The key was deleted: {id}");
        }
        return key;
    }

    /// <summary>
    /// The public key is read from the CSR stored for the key, not from the key store, so no
    /// connection or PIN is needed; AES keys are created without a CSR by
    /// testKeyStoreParametersAsync.
    /// </summary>
    public async Task<PublicKey> GetPublicKeyAsync(SigningKey key) {
        var csr = await keyCsrStore.GetCsrAsync(key);
        return csr.SubjectPublicKey;
    }

    public PasswordPolicyModel GetKeyStorePinPolicy(string keyStoreName) => GetKeyStorePinPolicy(keyStoreProvider.FindKeyStore(keyStoreName));
    /// <summary>
    /// A store without a configured PIN policy gets a default PasswordPolicyConfig; the store's
    /// MaxPinSize is passed to ToModel along with the policy.
    /// </summary>
    public PasswordPolicyModel GetKeyStorePinPolicy(IKeyStore keyStore) => (keyStore.Config.PinPolicy ?? new PasswordPolicyConfig()).ToModel(keyStore.MaxPinSize);



    /// <summary>
    /// Generates a new key inside a key store and registers it. PIN support, name and algorithm
    /// parameters are validated before anything is created; then the partition is chosen, the key
    /// is created over a CSP connection, tested by testKeyStoreParametersAsync and saved by
    /// addKeyAsync. beforeAddEntity lets the caller adjust the entity before it is tracked.
    /// </summary>
    public async Task<SigningKey> GenerateKeyAsync(
        CreateKeyRequest request,
        string pin = null,
        string puk = null,
        Action<SigningKey> beforeAddEntity = null) {

        // Must pass before NormalSubscriptionId is read below.
        requestContext.EnsureNormalSubscriptionSpecified();

        IKeyStore keyStore = keyStoreProvider.FindKeyStore(request.KeyStore);
        KeyStoreConfig keyStoreConfig = keyStore.Config;

        // A non-empty PIN means the key goes into a new partition of its own protected by that
        // PIN, which needs a store that supports partitioning.
        bool isPinProtected = !string.IsNullOrEmpty(pin);
        if (isPinProtected && !keyStore.SupportsPartitioning) {
            throw new ApiException(ErrorCodes.KeyStoreNotSupportsPartition, "The key store " + keyStore.Name + " does not support PIN protection");
        }

        // Names are unique among non-deleted keys of the subscription; a clash fails here before
        // any partition or key material is created.
        await checkKeyNameAvailabilityAsync(requestContext.RequestSubscription.Value.NormalSubscriptionId, request.Name);

        string keyDetails;
        // The algorithm branches only pick parameters and capture them in this delegate; it runs
        // later, once the CSP connection is open, and receives the new key id as a string.
        Func<IKeyStoreCsp, string, Task<KeyStoreParameters>> genKeyAsync;
        if (request.KeyType == KeyTypes.RSA) {
            int keySize;
            // Without an explicit size, the configured default is used if the store supports it,
            // otherwise the first supported size at least as large, in the store's list order.
            // Example: default 2048 with supported sizes [4096, 3072] gives 4096; supported [1024]
            // alone throws.
            var defaultKeySize = ampliaConfig.Value.DefaultKeySize;
            if (request.Size.HasValue) {
                // An explicit size must be in the store's supported list; there is no fallback for
                // it.
                if (!keyStoreConfig.EffectiveSupportedKeySizes.Contains(request.Size.Value))
                    throw new ApiException(ErrorCodes.KeySizeNotSupported, $"Key size not supported: {request.Size}. The supported key sizes are {string.Join(", ", keyStoreConfig.EffectiveSupportedKeySizes)}");
                keySize = request.Size.Value;
            } else {
                if (keyStoreConfig.EffectiveSupportedKeySizes.Contains(defaultKeySize)) {
                    keySize = defaultKeySize;
                } else if (keyStoreConfig.EffectiveSupportedKeySizes.Any(s => s >= defaultKeySize)) {
                    keySize = keyStoreConfig.EffectiveSupportedKeySizes.First(s => s >= defaultKeySize);
                } else {
                    throw new Exception($"Key store {keyStore.Name} does not support the default key size of {defaultKeySize} nor any superior size");
                }
            }
            keyDetails = $"{keySize} bits";
            genKeyAsync = (csp, kid) => csp.CreateRSAKeyAsync(kid, keySize);
        } else if (request.KeyType == KeyTypes.EC) {

            // EC keys need a store with at least one supported curve and an explicit curve from
            // that list; there is no default curve.
            if (!keyStoreConfig.EffectiveSupportedCurves.Any())
                throw new ApiException(ErrorCodes.KeyStoreNotSupportsCurves, $"The keystore does not support elliptic curves");

            if (string.IsNullOrEmpty(request.Curve))
                throw new ApiException(ErrorCodes.KeyCurveRequired, $"You must specify the EC curve");

            if (!keyStoreConfig.EffectiveSupportedCurves.Contains(request.Curve))
                throw new ApiException(ErrorCodes.KeyCurveNotSupported, $"EC curve not supported: {request.Curve}. The supported curves are {string.Join(", ", keyStoreConfig.EffectiveSupportedCurves)}");

            keyDetails = $"curve " + request.Curve;
            genKeyAsync = (csp, kid) => csp.CreateECKeyAsync(kid, request.Curve);

        } else if (request.KeyType == KeyTypes.AES) {
            // AES size defaults to 256 bits and, unlike RSA, is not checked against the store's
            // supported sizes here.
            int keySize = request.Size ?? 256;
            keyDetails = $"{keySize} bits";
            genKeyAsync = (csp, kid) => csp.CreateAesKey(kid, keySize);
        } else {
            throw new ApiException(ErrorCodes.BadKeyType, $"Bad key type: {request.KeyType}");
        }

        KeyStorePartition keyStorePartition;
        // A PIN-protected key gets a freshly created partition; otherwise keys share the store's
        // root partition, fetched or created on demand. A partition from
        // CreateKeyStorePartitionAsync is only added, not saved, so it reaches the database with
        // the save in addKeyAsync.
        if (isPinProtected) {
            keyStorePartition = await CreateKeyStorePartitionAsync(keyStore, requestContext.RequestSubscription.Value.NormalSubscriptionId, pin, puk);
        } else {
            keyStorePartition = await entitiesRepository.GetOrCreateRootPartitionAsync(keyStore.Name);
        }

        // The same id becomes the entity id and, as a string, the identifier handed to the store.
        var keyId = combProvider.Create();
        KeyStoreParameters keyParams;
        // The new partition is opened with the PIN just set, without bypassing OTP and not as a
        // last attempt; lock counters play no part on this path. The connection is disposed before
        // the test below, which opens its own.
        using (var csp = isPinProtected
                ? await keyStore.ConnectPartitionPinAsync(keyStorePartition, pin, bypassOtp: false, isLastAttempt: false)
                : await keyStore.ConnectRootAsync()) {

            keyParams = await genKeyAsync.Invoke(csp, keyId.ToString());
        }
        (KeyStoreParameters normalizedKeyStoreParams, KeyInfo keyInfo, string csr) = await testKeyStoreParametersAsync(keyStore, keyStorePartition, keyParams, pin: pin);
        return await addKeyAsync(keyId, request.Name, keyStorePartition, normalizedKeyStoreParams, keyInfo, csr, $"Key generated ({keyDetails})", beforeAddEntity);
    }

    public Task<KeyStorePartition> CreateKeyStorePartitionAsync(string keyStoreName, Guid subscriptionId, string pin, string puk = null)
        => CreateKeyStorePartitionAsync(keyStoreProvider.FindKeyStore(keyStoreName), subscriptionId, pin, puk);

    /// <summary>
    /// Creates a partition in the store protected by the PIN and tracks its entity without saving.
    /// Both secrets are validated against their policies before the store is touched; a PIN the
    /// store itself rejects becomes a KeyStorePinValidationFailed API error carrying the store's
    /// message.
    /// </summary>
    public async Task<KeyStorePartition> CreateKeyStorePartitionAsync(IKeyStore keyStore, Guid subscriptionId, string pin, string puk = null) {

        checkPin(pin, keyStore);
        if (!string.IsNullOrEmpty(puk)) {
            checkPuk(puk);
        }

        IKeyStorePartitionInfo keyStorePartitionInfo;
        try {
            keyStorePartitionInfo = await keyStore.CreatePartitionAsync(pin);
        } catch (KeyStorePinValidationFailedException ex) {
            throw new ApiException(ErrorCodes.KeyStorePinValidationFailed, ex.ValidationError, innerException: ex);
        }

        // The partition starts with a fresh PIN lock; its name and protected state come from the
        // store.
        KeyStorePartition keyStorePartition = new KeyStorePartition {
            Id = combProvider.Create(),
            SubscriptionId = subscriptionId,
            KeyStore = keyStore.Name,
            DateCreated = timeProvider.Now,
            Name = keyStorePartitionInfo.Name,
            ProtectedState = keyStorePartitionInfo.ProtectedState,
            PinLock = new AuthenticationLock()
        };

        // Only with a PUK is the PIN kept encrypted under a PUK-derived key and a PUK lock
        // created; a partition made without a PUK has no stored PIN and a null PukLock.
        if (!string.IsNullOrEmpty(puk)) {
            protectPartitionPin(keyStorePartition, pin, puk);
            keyStorePartition.PukLock = new AuthenticationLock();
        }

        entitiesRepository.AddEntity(keyStorePartition);

        return keyStorePartition;
    }

    /// <summary>
    /// Derives a 32-byte key from the PUK, encrypts the UTF-8 PIN with it and stores the ciphertext
    /// together with the derivation parameters, which recoverPin needs to derive the same key again
    /// from the PUK.
    /// </summary>
    private void protectPartitionPin(KeyStorePartition partition, string pin, string puk) {
        var keyDerivResult = passwordKeyDerivator.DeriveKey(puk, PinProtectionKeyByteLength);
        partition.ProtectedPin = symmetricEncryptor.Encrypt(PinCharacterEncoding.GetBytes(pin), keyDerivResult.Key);
        partition.PinProtectionKeyDerivationParams = keyDerivResult.KeyDerivationParams;
    }

    /// <summary>
    /// Resolves the partition's key store by name and delegates to the overload below.
    /// </summary>
    public async Task<IKeyStoreCsp> ConnectKeyStorePartitionPinOtpAsync(KeyStorePartition partition, PinOrPuk pinOrPuk, Guid otpClientId, string otpValue) {

        IKeyStore keyStore = keyStoreProvider.GetKeyStore(partition.KeyStore);

        return await ConnectKeyStorePartitionPinOtpAsync(keyStore, partition, pinOrPuk, otpClientId, otpValue);
    }

    /// <summary>
    /// Connects to a partition with a PIN or PUK plus an OTP value. Order: OTP client ownership,
    /// OTP lock, then the shared PIN/PUK connection; the value is checked against recent use only
    /// after the store accepted it. On success the OTP lock is reset and the used value is
    /// recorded, but nothing is saved here, so those changes and the PIN lock reset wait for the
    /// caller's save.
    /// </summary>
    public async Task<IKeyStoreCsp> ConnectKeyStorePartitionPinOtpAsync(IKeyStore keyStore, KeyStorePartition partition, PinOrPuk pinOrPuk, Guid otpClientId, string otpValue) {

        OtpClient otpClient = await GetOtpClientAsync(otpClientId);
        if (otpClient.PartitionId != partition.Id) {
            throw new ApiException(ErrorCodes.OtpNotLinkedTo, $"The otp client {otpClientId} is not associated with this partition");
        }

        // A locked OTP client fails before the PIN is tried, so no PIN attempt is spent while the
        // OTP lock holds.
        if (otpClient.Lock.CheckLocked(timeProvider, certificateManagementConfig.Value.OtpAuth, out AuthenticationLockState otpLockState)) {
            throw new KeyStorePartitionAuthenticationException(ManagedCertificateAuthenticationFailures.OtpLock, otpLockState);
        }

        IKeyStoreCsp csp;
        try {
            csp = await connectKeyStorePartitionPinAndOrOtpAsync(partition, pinOrPuk,
                (pin, isLastAttempt) => keyStore.ConnectPartitionPinOtpAsync(partition, pin, otpClient.Name, otpValue, otpClient.StepSeconds, certificateManagementConfig.Value.OtpAuth.VerificationWindow, isLastAttempt)
            );
        } catch (KeyStoreIncorrectOtpValueException ex) {
            // An incorrect OTP counts against the OTP lock and is saved at once, so the failure is
            // kept even though the method then throws.
            otpClient.Lock.RegisterFailure(timeProvider, certificateManagementConfig.Value.OtpAuth, out otpLockState);
            await entitiesRepository.SaveChangesAsync();
            throw new KeyStorePartitionAuthenticationException(ManagedCertificateAuthenticationFailures.Otp, otpLockState, ex);
        }

        // Replay check: an OTP value already recorded for this client fails the connection.
        if (await entitiesRepository.CheckOtpUsedRecentlyAsync(otpClientId, otpValue)) {
            throw new KeyStorePartitionAuthenticationException(ManagedCertificateAuthenticationFailures.OtpReplay);
        }

        otpClient.Lock.RegisterSuccess();
        // The value is kept for StepSeconds × (2 × VerificationWindow + 2) seconds. Example:
        // StepSeconds 30 and VerificationWindow 1 give 30 × (1 × 2 + 2) = 120 seconds.
        entitiesRepository.AddEntity(new UsedOtp {
            OtpClientId = otpClientId,
            Value = otpValue,
            KeepUntil = timeProvider.Now.AddSeconds((otpClient.StepSeconds * ((certificateManagementConfig.Value.OtpAuth.VerificationWindow * 2) + 2)))
        });
        return csp;
    }

    /// <summary>
    /// Shared PIN/PUK connection logic for the PIN-only and PIN+OTP paths: it checks the lock of
    /// the supplied secret, turns a PUK into the PIN, runs the supplied connect function and maps
    /// store exceptions to KeyStorePartitionAuthenticationException with the resulting lock state.
    /// On success it resets the PIN lock, and the PUK lock too when a PUK was used, without saving.
    /// </summary>
    private async Task<IKeyStoreCsp> connectKeyStorePartitionPinAndOrOtpAsync(KeyStorePartition partition, PinOrPuk pinOrPuk, Func<string, bool, Task<IKeyStoreCsp>> connectFuncAsync) {

        if (partition.GetPinOrPukLock(pinOrPuk).CheckLocked(timeProvider, certificateManagementConfig.Value.GetPinOrPukAuth(pinOrPuk), out AuthenticationLockState pinOrPukLockState)) {
            throw new KeyStorePartitionAuthenticationException(ManagedCertificateAuthenticationFailures.PinOrPukLock, pinOrPukLockState);
        }

        // Preventive unlock needs both the configuration flag and a store that can set a
        // partition's lock status.
        bool isPreventivePartitionUnlockOn = certificateManagementConfig.Value.EnablePreventivePartitionUnlock
            && keyStoreProvider.GetKeyStore(partition.KeyStore).SupportsSetPartitionLockStatus;

        // Attempts left count PIN and PUK failures together against the sum of both limits.
        // Example: PIN max 5, PUK max 3, 2 PIN failures and no PUK lock give 8 − 2 = 6;
        // isLastAttempt is true only when exactly 1 remains.
        int remainingAttempts = certificateManagementConfig.Value.PinAuth.MaxFailedAttempts + certificateManagementConfig.Value.PukAuth.MaxFailedAttempts
            - (partition.PinLock.FailedAttempts + (partition.PukLock?.FailedAttempts ?? 0));
        bool hasRemainingAttempts = remainingAttempts > 0;
        bool isLastAttempt = remainingAttempts == 1;

        // With a PUK the PIN is recovered from the partition's protected copy, so the store is
        // always connected with a PIN.
        var pin = pinOrPuk.IsPin ? pinOrPuk.Pin : recoverPin(partition, pinOrPuk.Puk!);

        IKeyStoreCsp csp;
        KeyStoreIncorrectPinException wrongPinEx;

        try {
            csp = await connectFuncAsync(pin, isLastAttempt);
        } catch (KeyStoreIncorrectPinException ex) {
            // A wrong PIN is counted against the lock of the secret actually supplied (PIN or
            // PUK), saved, and reported with the new lock state.
            wrongPinEx = ex; // .net is not allowing to access this exception in the outer catch
            var lockState = await registerIncorrectPinOrPukAsync(partition, pinOrPuk, isLastAttempt, isPreventivePartitionUnlockOn);
            throw new KeyStorePartitionAuthenticationException(ManagedCertificateAuthenticationFailures.PinOrPuk, lockState, wrongPinEx);
        } catch (KeyStorePartitionLockedException lockEx) when (isPreventivePartitionUnlockOn && hasRemainingAttempts) {

            // if we are here, we have some problem, since, if we are preventive, the amplia must unlock the partition when the last auth attemp has failed
            // in these cases, we try to unlock the partition and try again (works on eToken, probably not in smartcards due to the PIN card retry counter lock)

            logger.LogWarning(EventIds.KeyStorePartitionUndulyLocked, lockEx, "Partition {Name} is already locked but user still has {remainingAttempts} PinOrPuk attempts", partition.Name, remainingAttempts);
            try {
                var hasUnlocked = await tryToSetPartitionLockStatusAsync(partition, false);
                if (!hasUnlocked) {
                    throw new InvalidOperationException("Unable to retry the connection since partition unlock was not successful");
                }
                csp = await connectFuncAsync(pin, isLastAttempt);
            } catch (KeyStoreIncorrectPinException ex2) {
                wrongPinEx = ex2; // .net is not allowing to access this exception in the outer catch
                var lockState = await registerIncorrectPinOrPukAsync(partition, pinOrPuk, isLastAttempt, isPreventivePartitionUnlockOn);
                throw new KeyStorePartitionAuthenticationException(ManagedCertificateAuthenticationFailures.PinOrPuk, lockState, wrongPinEx);
            } catch (Exception ex3) {
                throw new KeyStorePartitionAuthenticationException(ManagedCertificateAuthenticationFailures.PinOrPukLock, new AuthenticationLockState(true, 0, default), new AggregateException(lockEx, ex3));
            }
        } catch (KeyStorePartitionLockedException lockEx2) {
            // Without preventive unlock, or with no attempts left, a store-side lock is reported
            // as locked with zero remaining attempts and no failure is counted.
            throw new KeyStorePartitionAuthenticationException(ManagedCertificateAuthenticationFailures.PinOrPukLock, new AuthenticationLockState(true, 0, default), lockEx2);
        }

        // Success clears the PIN failures; a successful PUK also clears PUK failures, which
        // restarts the combined count above.
        partition.PinLock.RegisterSuccess();
        if (pinOrPuk.IsPuk) {
            partition.PukLock.RegisterSuccess();
        }

        return csp;
    }


    /// <summary>
    /// Counts a failed PIN or PUK attempt and saves it. On the last combined attempt with
    /// preventive unlock enabled, the partition is first locked in the store; if that lock fails it
    /// is only logged by tryToSetPartitionLockStatusAsync and the failure is still counted.
    /// </summary>
    private async Task<AuthenticationLockState> registerIncorrectPinOrPukAsync(KeyStorePartition partition, PinOrPuk pinOrPuk, bool isLastAttempt, bool isPreventivePartitionUnlockOn) {
        if (isLastAttempt && isPreventivePartitionUnlockOn) {
            await tryToSetPartitionLockStatusAsync(partition, true);
        }

        partition.GetPinOrPukLock(pinOrPuk).RegisterFailure(timeProvider, certificateManagementConfig.Value.GetPinOrPukAuth(pinOrPuk), out var pinOrPukLockState);
        await entitiesRepository.SaveChangesAsync();

        return pinOrPukLockState;
    }

    /// <summary>
    /// Sets the store-side lock status of the partition and reports whether it worked; every
    /// exception is logged as a warning and turned into false, leaving callers to decide what a
    /// failure means.
    /// </summary>
    private async Task<bool> tryToSetPartitionLockStatusAsync(KeyStorePartition partition, bool newValue) {
        try {
            IKeyStore keyStore = keyStoreProvider.GetKeyStore(partition.KeyStore);

            await keyStore.SetPartitionLockStatusAsync(partition, newValue);
            return true;
        } catch (Exception ex) {
            logger.LogWarning(EventIds.KeyStorePartitionSetLockStatusFailed, ex, "Failed to set lock status of partition {Name} to {newValue}", partition.Name, newValue);
            return false;
        }
    }

    /// <summary>
    /// Resolves the partition's store by name and delegates to the overload below.
    /// </summary>
    public async Task<IKeyStoreCsp> ConnectKeyStorePartitionPinAsync(KeyStorePartition partition, PinOrPuk pinOrPuk, bool bypassOtp = false) {
        IKeyStore keyStore = keyStoreProvider.GetKeyStore(partition.KeyStore);

        return await ConnectKeyStorePartitionPinAsync(keyStore, partition, pinOrPuk, bypassOtp);
    }

    /// <summary>
    /// PIN-only connection through the shared helper; bypassOtp is passed to the store on each
    /// attempt, including the retry after an unlock.
    /// </summary>
    public async Task<IKeyStoreCsp> ConnectKeyStorePartitionPinAsync(IKeyStore keyStore, KeyStorePartition partition, PinOrPuk pinOrPuk, bool bypassOtp = false) {
        return await connectKeyStorePartitionPinAndOrOtpAsync(partition, pinOrPuk, (pin, isLastAttempt) => keyStore.ConnectPartitionPinAsync(partition, pin, bypassOtp, isLastAttempt));
    }

    /// <summary>
    /// Rebuilds the partition PIN from a PUK by rederiving the protection key with the stored
    /// parameters and decrypting. When rederivation reports failure no exception is thrown; instead
    /// an 8-character string is built from an HMAC-SHA256 of the PUK keyed with the protected PIN
    /// bytes, and callers pass it to the store as the PIN like any other.
    /// </summary>
    private string recoverPin(KeyStorePartition partition, string puk) {
        if (passwordKeyDerivator.TryRederiveKey(puk, partition.PinProtectionKeyDerivationParams, out var pinEncryptionKey)) {
            return PinCharacterEncoding.GetString(symmetricEncryptor.Decrypt(partition.ProtectedPin, pinEncryptionKey));
        } else {
            using (var hmac = new HMACSHA256(partition.ProtectedPin)) {
                return Convert.ToBase64String(hmac.ComputeHash(PinCharacterEncoding.GetBytes(puk))).Substring(0, UnsuccessfulRecoveredPinLength);
            }
        }
    }

    /// <summary>
    /// Changes a partition's PIN, and optionally its PUK, over a CSP the caller has already
    /// connected.
    /// </summary>
    public async Task ChangeKeyStorePartitionPinAsync(
        IKeyStore keyStore, IKeyStoreCsp csp, KeyStorePartition partition,
        PinOrPuk oldPinOrPuk, string newPin, string newPuk) {

        // Both new secrets are validated against their policies before anything changes.
        checkPin(newPin, keyStore);
        if (!string.IsNullOrEmpty(newPuk)) {
            checkPuk(newPuk);
        }

        // Must run before the protection below is replaced, since recoverPin decrypts the
        // partition's current ProtectedPin with its current derivation parameters.
        var oldPin = oldPinOrPuk.IsPin ? oldPinOrPuk.Pin : recoverPin(partition, oldPinOrPuk.Puk!);

        // A new PUK re-encrypts the new PIN; without one, the stored protected PIN and its
        // parameters are cleared, leaving PUK recovery no stored PIN to decrypt.
        if (!string.IsNullOrEmpty(newPuk)) {
            protectPartitionPin(partition, newPin, newPuk);
        } else {
            partition.ProtectedPin = null;
            partition.PinProtectionKeyDerivationParams = null;
        }

        // The store's PIN changes before the database is saved; if the save then fails the store
        // already holds the new PIN while the partition record does not reflect it, and the
        // failure is logged as a warning and rethrown.
        await csp.ChangePinAsync(partition, oldPin, newPin);

        try {
            await entitiesRepository.SaveChangesAsync();
        } catch (Exception ex) {
            logger.LogWarning(ex, $"Failed to update key store partition {partition.Id}'s PIN protection after changing its PIN on the corresponding key store");
            throw;
        }
    }


    /// <summary>
    /// Replaces the SMS number and starts a fresh SMS lock, so failures counted against the
    /// previous number do not carry over; a save failure is logged and rethrown.
    /// </summary>
    public async Task ChangeKeyStorePartitionSmsAuthNumberAsync(KeyStorePartition partition, string newSmsAuthNumber) {
        partition.SmsAuthNumber = newSmsAuthNumber;
        partition.SmsLock = new AuthenticationLock();
        try {
            await entitiesRepository.SaveChangesAsync();
        } catch (Exception ex) {
            logger.LogWarning(ex, $"Failed to update key store partition {partition.Id}'s SMS auth number");
            throw;
        }
    }

    /// <summary>
    /// Registers a key that already exists in a store, described by caller-supplied parameters. It
    /// always uses the store's root partition, and any failure while testing the parameters is
    /// logged and reported as KeyStoreParametersTestFailed with the exception text.
    /// </summary>
    public async Task<SigningKey> RegisterKeyAsync(string name, KeyParametersModel parametersModel) {
        requestContext.EnsureNormalSubscriptionSpecified();
        await checkKeyNameAvailabilityAsync(requestContext.RequestSubscription.Value.NormalSubscriptionId, name);

        KeyStoreParameters keyStoreParams = decodeKeyStoreParameters(parametersModel.KeyStoreParameters);
        IKeyStore keyStore = keyStoreProvider.FindKeyStore(parametersModel.KeyStore);

        var keyStorePartition = await entitiesRepository.GetOrCreateRootPartitionAsync(keyStore.Name);

        KeyStoreParameters normalizedKeyStoreParams;
        KeyInfo keyInfo;
        string csr;

        try {
            (normalizedKeyStoreParams, keyInfo, csr) = await testKeyStoreParametersAsync(keyStore, keyStorePartition, keyStoreParams);
        } catch (Exception ex) {
            logger.LogError(EventIds.KeyStoreParametersTestFailed, ex, $"Key store parameters failed validation");
            throw new ApiException(ErrorCodes.KeyStoreParametersTestFailed, $"Key store parameters failed validation: {ex}");
        }

        return await addKeyAsync(combProvider.Create(), name, keyStorePartition, normalizedKeyStoreParams, keyInfo, csr, "Registered existing key");
    }

    /// <summary>
    /// Imports an RSA private key from PKCS#8 given as PEM or Base64, decrypted with the password
    /// when one is supplied. Decoding and parsing errors become distinct API errors; a PKCS#8
    /// holding a non-RSA key fails to parse with CryptographicException and so reports
    /// ImportedKeyInvalidFormat. The parsed RSA object is handed to the store through
    /// importKeyAsync.
    /// </summary>
    public async Task<SigningKey> ImportPkcs8KeyAsync(ImportPkcs8KeyRequest request, string pin = null, string puk = null) {
        byte[] pkcs8;
        try {
            pkcs8 = Util.DecodePemOrBase64(request.Pkcs8);
        } catch (Exception ex) {
            throw new ApiException(ErrorCodes.ImportedKeyIsNotPem, $"The given string is not a valid PEM or Base64 string", innerException: ex);
        }
        var rsa = RSA.Create();
        try {
            if (string.IsNullOrEmpty(request.Password)) {
                rsa.ImportPkcs8PrivateKey(pkcs8, out _);
            } else {
                rsa.ImportEncryptedPkcs8PrivateKey(request.Password, pkcs8, out _);
            }
        } catch (CryptographicException ex) {
            throw new ApiException(ErrorCodes.ImportedKeyInvalidFormat, ex.Message, innerException: ex);
        }

        return await importKeyAsync(request.Name, request.KeyStore, (csp, kid) => csp.ImportKeyAsync(kid, rsa), pin, puk);
    }

    /// <summary>
    /// Same steps as GenerateKeyAsync after algorithm selection: PIN-support and name checks,
    /// partition choice, store call over a CSP connection, parameter test and save; only the store
    /// action differs, supplied by the caller.
    /// </summary>
    private async Task<SigningKey> importKeyAsync(string name, string keyStoreName, Func<IKeyStoreCsp, string, Task<KeyStoreParameters>> importActionAsync, string pin = null, string puk = null) {

        requestContext.EnsureNormalSubscriptionSpecified();
        IKeyStore keyStore = keyStoreProvider.FindKeyStore(keyStoreName);

        bool isPinProtected = !string.IsNullOrEmpty(pin);
        if (isPinProtected && !keyStore.SupportsPartitioning) {
            throw new ApiException(ErrorCodes.KeyStoreNotSupportsPartition, "The key store " + keyStore.Name + " does not support PIN protection");
        }

        await checkKeyNameAvailabilityAsync(requestContext.RequestSubscription.Value.NormalSubscriptionId, name);

        KeyStorePartition keyStorePartition = isPinProtected
            ? await CreateKeyStorePartitionAsync(keyStore, requestContext.RequestSubscription.Value.NormalSubscriptionId, pin, puk)
            : await entitiesRepository.GetOrCreateRootPartitionAsync(keyStore.Name);

        var keyId = combProvider.Create();
        KeyStoreParameters keyParams;
        using (var csp = isPinProtected
                ? await keyStore.ConnectPartitionPinAsync(keyStorePartition, pin, bypassOtp: false, isLastAttempt: false)
                : await keyStore.ConnectRootAsync()) {

            keyParams = await importActionAsync(csp, keyId.ToString());
        }
        (KeyStoreParameters normalizedKeyStoreParams, KeyInfo keyInfo, string csr) = await testKeyStoreParametersAsync(keyStore, keyStorePartition, keyParams, pin: pin);
        return await addKeyAsync(keyId, name, keyStorePartition, normalizedKeyStoreParams, keyInfo, csr, $"Key imported");
    }

    /// <summary>
    /// Imports raw AES key material into the store's root partition; no PIN is passed, so the key
    /// cannot be PIN-protected.
    /// </summary>
    public async Task<SigningKey> ImportAesKeyAsync(ImportAesKeyRequest request) {
        return await importKeyAsync(request.Name, request.KeyStore, (csp, kid) => csp.ImportAesKeyAsync(kid, request.Key));
    }

    /// <summary>
    /// Builds the key entity from the tested parameters and key info, lets the caller adjust it,
    /// tracks it with a KeyCreated event and stores the CSR when there is one, then saves
    /// everything tracked in a single call, including a partition added earlier in the same
    /// request.
    /// </summary>
    private async Task<SigningKey> addKeyAsync(
        Guid id,
        string name,
        KeyStorePartition partition,
        KeyStoreParameters parameters,
        KeyInfo keyInfo,
        string csr,
        string createEventDetails,
        Action<SigningKey> beforeAddEntity = null) {

        var key = new SigningKey {
            Id = id,
            SubscriptionId = requestContext.RequestSubscription.Value.NormalSubscriptionId,
            Name = name,
            Partition = partition,
            Type = keyInfo.Type,
            Size = keyInfo.Size,
        };
        key.SetKeyStoreParameters(parameters);

        beforeAddEntity?.Invoke(key);

        entitiesRepository.AddEntity(key);
        entitiesRepository.AddEvent(requestContext.Agent, EventTypes.KeyCreated, key, createEventDetails);

        // AES keys come back from the test with a null CSR and so get no CSR record.
        if (!string.IsNullOrEmpty(csr)) {
            key.SetCsrInfo(await keyCsrStore.PutAsync(key, csr));
        }

        await entitiesRepository.SaveChangesAsync();

        return key;
    }

    /// <summary>
    /// Returns an indented JSON sample of the parameter type registered for typeStr, built from a
    /// default instance; an unknown type name becomes BadKeyStoreType.
    /// </summary>
    public Task<string> GetExampleKeyStoreParametersAsync(string typeStr) {

        Type type;
        try {
            type = KeyStoreParameters.GetKeyStoreParameterType(typeStr);
        } catch (FormatException ex) {
            throw new ApiException(ErrorCodes.BadKeyStoreType, "Invalid key store: " + ex.Message);
        }

        // The parameter type needs a public parameterless constructor; the sample shows only
        // default values.
        var keyStoreParams = Activator.CreateInstance(type) as KeyStoreParameters;

        // instead of creating a mirror structure to leave a model example that could not be properly serialized by System.Text.Json
        // we are serializing with Newtonsoft.Json (in short, Json.Net)
        var json = JsonConvert.SerializeObject(keyStoreParams, Formatting.Indented);
        return Task.FromResult(json);
    }

    /// <summary>
    /// Points an existing key at new parameters in the store's root partition. The key's CA
    /// certificate, or else its first issued certificate, is passed to the test, which rejects
    /// parameters whose public key differs from that certificate's. Type, size and CSR are then
    /// refreshed from the test result.
    /// </summary>
    public async Task<SigningKey> UpdateKeyStoreParametersAsync(SigningKey key, KeyParametersModel parametersModel) {
        KeyStoreParameters keyStoreParams = decodeKeyStoreParameters(parametersModel.KeyStoreParameters);
        IKeyStore keyStore = keyStoreProvider.FindKeyStore(parametersModel.KeyStore);
        var keyStorePartition = await entitiesRepository.GetOrCreateRootPartitionAsync(keyStore.Name);
        PKCertificate? existingCert = null;

        // Only one certificate is compared: the CA certificate when a CA is associated, else the
        // first of the key's certificates in the order the repository returns them; a key with
        // neither is tested without comparison.
        var ca = await entitiesRepository.GetCAAssociatedToKeyAsync(key);
        if (ca != null) {
            existingCert = await caCertificateStore.GetPKCertificateAsync(ca);
        } else {
            var certificates = await entitiesRepository.GetCertificatesOfKeyAsync(key);
            var cert = certificates.FirstOrDefault();
            if (cert != null) {
                existingCert = await certificateStore.GetPKCertificateAsync(cert);
            }
        }

        KeyStoreParameters normalizedKeyStoreParams;
        KeyInfo keyInfo;
        string csr;

        try {
            (normalizedKeyStoreParams, keyInfo, csr) = await testKeyStoreParametersAsync(keyStore, keyStorePartition, keyStoreParams, existingCert);
        } catch (Exception ex) {
            logger.LogError(EventIds.KeyStoreParametersTestFailed, ex, $"Key store parameters failed validation");
            throw new ApiException(ErrorCodes.KeyStoreParametersTestFailed, $"Key store parameters failed validation: {ex}");
        }

        // The key moves to the root partition of the named store, whatever partition it was in
        // before.
        key.Partition = keyStorePartition;
        key.SetKeyStoreParameters(normalizedKeyStoreParams);

        entitiesRepository.AddEvent(requestContext.Agent, EventTypes.KeyParametersUpdated, key);

        key.Type = keyInfo.Type;
        key.Size = keyInfo.Size;
        key.SetCsrInfo(await keyCsrStore.PutAsync(key, csr));

        await entitiesRepository.SaveChangesAsync();
        return key;
    }

    /// <summary>
    /// Turns a parameter format error into a BadKeyStoreParameters API error; other exceptions pass
    /// through unchanged.
    /// </summary>
    private KeyStoreParameters decodeKeyStoreParameters(object value) {
        try {
            return KeyStoreParameters.Decode(value);
        } catch (FormatException ex) {
            throw new ApiException(ErrorCodes.BadKeyStoreParameters, "Invalid key store parameters: " + ex.Message);
        }
    }

    /// <summary>
    /// Shows that parameters refer to a usable key: connects to the partition (root when no PIN),
    /// normalizes the parameters, reads the key type and exercises the key. Public key algorithms
    /// must sign a CSR over their own public key, and when a certificate is given its subject key
    /// must match; AES keys must decrypt what they encrypt; any other type is rejected. Callers
    /// store the normalized parameters.
    /// </summary>
    private async Task<(KeyStoreParameters normalizedKeyStoreParams, KeyInfo keyInfo, string csr)> testKeyStoreParametersAsync(
        IKeyStore keyStore, KeyStorePartition partition, KeyStoreParameters keyStoreParams, PKCertificate certificate = null, string pin = null) {
        // legacyPin is produced by the connection and passed on to the signing call below.
        using var csp = await keyStore.ConnectRootOrPartitionAsync(partition, pin, out var legacyPin);
        var normalizedKeyStoreParams = await csp.NormalizeParametersAsync(keyStoreParams);

        KeyInfo keyInfo = await csp.GetKeyInfoAsync(normalizedKeyStoreParams);
        string csr;
        if (keyInfo.Type.IsPublicKeyAlgorithm()) {
            PublicKey key = await csp.GetPublicKeyAsync(normalizedKeyStoreParams);
            if (certificate != null && !key.IsEquivalent(certificate.SubjectPublicKey)) {
                throw new Exception($"The new key parameters are incompatible with existing certificates issued with it");
            }
            // The CSR has no subject set here; its signature by the key itself is what shows the
            // store can sign with that key.
            var csrGen = new CsrGenerator { PublicKey = key };
            var toSignHash = csrGen.GetToSignHash();
            byte[] signature = await csp.SignHashAsync(normalizedKeyStoreParams, toSignHash.Value, toSignHash.Algorithm.HashAlgorithmName, legacyPin: legacyPin);
            csrGen.SetPrecomputedSignature(toSignHash, signature);
            csr = csrGen.Generate(includeHeaders: true);
        } else if (keyInfo.Type == KeyTypes.AES) {
            // A random 16-byte plaintext is encrypted and decrypted with a 16-byte zero IV; only
            // equality after the round trip is checked.
            var plaintext = Guid.NewGuid().ToByteArray();
            var iv = new byte[16];
            var cipher = await csp.EncryptAesAsync(normalizedKeyStoreParams, plaintext, iv);
            var decrypted = await csp.DecryptAesAsync(normalizedKeyStoreParams, cipher, iv);
            if (!decrypted.SequenceEqual(plaintext)) {
                throw new Exception("Encryption/decryption test failed");
            }
            csr = null;
        } else {
            throw new NotSupportedException($"Unsupported key type: {keyInfo.Type}");
        }

        return (normalizedKeyStoreParams, keyInfo, csr);
    }

    /// <summary>
    /// Only the name can change. A null name leaves the key untouched and nothing is saved; an
    /// empty name is rejected. Availability is checked only when the new name differs ignoring
    /// case, so a case-only rename skips the check but is still saved with a KeyUpdated event.
    /// </summary>
    public async Task<SigningKey> UpdateKeyAsync(SigningKey key, UpdateKeyRequest request) {
        bool somethingChanged = false;

        if (request.Name != null) {
            if (string.IsNullOrEmpty(request.Name)) {
                throw new ApiException(ErrorCodes.ValidationError, "The key name cannot be empty");
            }
            if (!request.Name.Equals(key.Name, StringComparison.OrdinalIgnoreCase)) {
                await checkKeyNameAvailabilityAsync(key.SubscriptionId, request.Name);
            }
            key.Name = request.Name;
            somethingChanged = true;
        }

        if (somethingChanged) {
            entitiesRepository.AddEvent(requestContext.Agent, EventTypes.KeyUpdated, key);
            await entitiesRepository.SaveChangesAsync();
        }
        return key;
    }

    public async Task<byte[]> SignHashAsync(SigningKey key, string pin, byte[] hash, DigestAlgorithm digestAlgorithm) {
        // The hash length must equal the digest's length, e.g. 32 bytes for SHA-256, before any
        // store connection is made.
        if (hash.Length != digestAlgorithm.ByteLength) {
            throw new ApiException(ErrorCodes.ValidationError, $"The given hash is {hash.Length} bytes long, but a {digestAlgorithm.Name} hash should have {digestAlgorithm.ByteLength} bytes");
        }

        return await performKeyUsageOperationAsync(key, pin, new SignatureOperation(hash, digestAlgorithm));
    }

    /// <summary>
    /// Common path for key operations: a PIN-protected key needs a PIN, then the key's store is
    /// connected at its partition or root, the operation runs with the stored parameters, and the
    /// use is either recorded as an event and saved or, when usage events are disabled, only
    /// logged.
    /// </summary>
    private async Task<TResult> performKeyUsageOperationAsync<TResult>(SigningKey key, string pin, IKeyUsageOperation<TResult> operation) {

        if (key.IsPinProtected && string.IsNullOrEmpty(pin)) {
            throw new ApiException(ErrorCodes.KeyIsPinProtected, $"The key {key.Name} ({key.Id}) is PIN protected");
        }

        IKeyStore keyStore = keyStoreProvider.GetKeyStore(key.Partition.KeyStore);
        using var csp = await keyStore.ConnectRootOrPartitionAsync(key.Partition, pin, out var legacyPin);

        var result = await operation.PerformOperationAsync(csp, key.GetKeyStoreParameters(), legacyPin);

        if (ampliaConfig.Value.RegisterKeyUsageEvents) {
            entitiesRepository.AddEvent(requestContext.Agent, operation.EventType, key, operation.EventDetails);
            await entitiesRepository.SaveChangesAsync();
        } else {
            logger.LogInformation(operation.EventId, "Key {KeyId} used for {OperationName} ({EventDetails}) and no event was registered", key.Id, operation.Name, operation.EventDetails);
        }

        return result;
    }


    /// <summary>
    /// Builds a CAdES signature over data with the given certificate and the policy from
    /// GetPkiBrazilAdrBasica. The signer yields the bytes to sign, which are hashed with the
    /// signer's chosen digest and signed through SignHashAsync, so the use is recorded like a plain
    /// hash signature; the signer then assembles the final signature bytes.
    /// </summary>
    public async Task<byte[]> SignCadesAsync(SigningKey key, string pin, byte[] data, byte[] certificate) {

        // The PIN check runs here too, so a missing PIN fails before the signer is set up.
        if (key.IsPinProtected && string.IsNullOrEmpty(pin)) {
            throw new ApiException(ErrorCodes.KeyIsPinProtected, $"The key {key.Name} ({key.Id}) is PIN protected");
        }

        CadesSigner signer = new();
        signer.SetDataToSign(data);
        signer.SetSigningCertificate(PKCertificate.Decode(certificate));
        signer.SetPolicy(CadesPoliciesForGeneration.GetPkiBrazilAdrBasica());
        byte[] toSign = signer.GenerateToSignBytes(out SignatureAlgorithm algorithm);
        var hashSource = algorithm.DigestAlgorithm.ComputeHash(toSign);

        var signature = await SignHashAsync(key, pin, hashSource, algorithm.DigestAlgorithm);

        signer.SetPrecomputedSignature(signature, toSign);
        signer.ComputeSignature();
        return signer.GetSignature();
    }

    /// <summary>
    /// Encrypts with the public key from the stored CSR entirely locally: no store connection, no
    /// PIN and no usage event.
    /// </summary>
    public async Task<byte[]> EncryptAsync(SigningKey key, EncryptionAlgorithms algorithm, byte[] plaintext) {

        var keyPubKey = await GetPublicKeyAsync(key);
        return keyPubKey.GetEncryptionCsp().Encrypt(plaintext, CryptoUtil.GetEncryptionParameters(algorithm));
    }

    /// <summary>
    /// AES encryption in the store with the caller's IV; it goes through the common operation path,
    /// so PIN rules and usage events apply.
    /// </summary>
    public async Task<byte[]> EncryptAesAsync(SigningKey key, byte[] plaintext, byte[] iv, string pin) {

        if (!key.IsAes) {
            throw new ApiException(ErrorCodes.KeyIsNotAes, "Could not encrypt provided plaintext because key is not of type AES");
        }

        return await performKeyUsageOperationAsync(key, pin, new EncryptAesOperation(plaintext, iv));
    }

    /// <summary>
    /// Decryption with the key in the store through the common operation path.
    /// </summary>
    public async Task<byte[]> DecryptAsync(SigningKey key, string pin, CipherAlgorithmAndValueModel cipher) {
        return await performKeyUsageOperationAsync(key, pin, new DecryptOperation(cipher));
    }

    public async Task<byte[]> DecryptAesAsync(SigningKey key, SymmetricDecryptRequest request) {
        if (!key.IsAes) {
            throw new ApiException(ErrorCodes.KeyIsNotAes, "Could not decrypt provided cipher because key is not of type AES");
        }

        return await performKeyUsageOperationAsync(key, request.Pin, new DecryptAesOperation(request.Cipher, request.IV));
    }

    /// <summary>
    /// Decrypts several ciphers over one store connection and records them as a single operation
    /// event.
    /// </summary>
    public async Task<List<byte[]>> DecryptBatchAsync(SigningKey key, string pin, List<CipherAlgorithmAndValueModel> ciphers) {
        return await performKeyUsageOperationAsync(key, pin, new DecryptBatchOperation(ciphers, logger));
    }

    /// <summary>
    /// A key can be deleted unless its CA is active or has a certificate valid right now; a key
    /// without CA, or whose CA is inactive with no certificate or one not currently valid, can be
    /// deleted.
    /// </summary>
    public async Task<bool> GetCanDeleteKeyAsync(SigningKey key) {
        var ca = await entitiesRepository.GetCAAssociatedToKeyAsync(key);
        if (ca is not null) {

            if (ca.IsActive) {
                return false;
            }

            if (ca.CertificateId.HasValue) {
                Certificate caCert = await entitiesRepository.GetRequiredCertificateAsync(ca.CertificateId.Value);
                if (caCert.IsCurrentlyValid(timeProvider)) {
                    return false;
                }
            }
        }

        return true;
    }

    public async Task DeleteKeyAsync(SigningKey key, KeyDeletionReasons reason, bool saveChanges = true) {

        bool canDelete = await GetCanDeleteKeyAsync(key);
        if (!canDelete) {
            var ca = await entitiesRepository.GetCAAssociatedToKeyAsync(key);
            // The CA is fetched again only to name it in the error.
            throw new ApiException(ErrorCodes.CannotDeleteKeyOfActiveCA, $"Cannot delete key {key.Id} ({key.Name}) because the CA {ca.Id} ({ca.Name}) is associated with it and is still active or has a valid certificate");
        }

        // Soft-deletes the key: event, deletion date and reason. With saveChanges false nothing is
        // saved here or in the partition deletion, so the caller can batch this with other
        // changes.
        entitiesRepository.AddEvent(requestContext.Agent, EventTypes.KeyDeleted, key, $"Key name: {key.Name}\r\nReason: {reason}");
        key.DateDeleted = timeProvider.Now;
        key.DeletionReason = reason;

        var keyStorePartition = await entitiesRepository.GetRequiredKeyStorePartitionAsync(key.PartitionId, false, true);
        // For a partition whose only key is this one, All over the empty remainder is true, so the
        // partition is deleted with it.
        if (!keyStorePartition.IsRoot && keyStorePartition.Keys.Where(k => k.Id != key.Id).All(k => k.IsDeleted)) {
            // delete the partition as well (except if its the root partition)
            await DeleteKeyStorePartitionAsync(keyStorePartition, saveChanges: false);
        }

        if (saveChanges) {
            await entitiesRepository.SaveChangesAsync();
        }
    }

    public async Task DeleteKeyStorePartitionAsync(KeyStorePartition keyStorePartition, bool saveChanges = true) {
        // Marks a non-root partition and its OTP clients as deleted once all its keys are deleted;
        // a root partition or one with a live key throws a plain Exception. Keys and OTP clients
        // are loaded first so these checks see the full sets.
        if (keyStorePartition.IsRoot) {
            throw new Exception($"Key store partition {keyStorePartition.Id} cannot be deleted since its a root partition");
        }

        await entitiesRepository.LoadKeyStorePartitionKeysAsync(keyStorePartition);

        if (keyStorePartition.Keys.Any(k => !k.IsDeleted)) {
            throw new Exception($"Key store partition {keyStorePartition.Id} cannot be deleted since its keys have not been all deleted");
        }

        await entitiesRepository.LoadKeyStorePartitionOtpClientsAsync(keyStorePartition);
        await DeleteOtpClientsAsync(keyStorePartition.OtpClients, saveChanges: false);

        keyStorePartition.DateDeleted = timeProvider.Now;
        entitiesRepository.AddEvent(requestContext.Agent, EventTypes.KeyStorePartitionDeleted, keyStorePartition, null);

        if (saveChanges) {
            await entitiesRepository.SaveChangesAsync();
        }
    }

    /// <summary>
    /// Approve the purge of the keys identified by the <paramref name="keyIds"/> argument by the administrator that made the request represented by the <paramref name="user"/>.
    /// </summary>
    /// <param name="keyIds">The Ids of the keys to be purged.</param>
    /// <param name="user">The current user from the current request, that is required for checking permissions.</param>
    /// <exception cref="ApiException"></exception>
    public async Task ApproveKeyPurgeAsync(List<Guid> keyIds, ClaimsPrincipal user) {
        // The keys are loaded with deleted keys, since only deleted keys can be purged. Missing
        // ids fail the whole request before anything is saved.
        var keys = await entitiesRepository.GetKeysAsync(keyIds, includeDeleted: true);

        // Ensure that all the keys belongs to a key store
        // that supports deletion before logging
        foreach (var id in keyIds) {

            // Check for the existence of all the targeted keys.
            if (!keys.TryGetValue(id, out var key)) {
                throw new ApiException(ErrorCodes.KeyNotFound, $"Key not found: {id}");
            }

            // Ensure that the end-user has the required permission
            // to purge the key and fail fast in the case that he does not
            await authService.RequirePermissionAsync(user, key, Permissions.PurgeKeys);

            // The store check mirrors the purge listing: root-partition keys need key deletion
            // support, keys in other partitions need partition deletion support. A failure on any
            // key aborts before the save, though keys handled earlier already had their approver
            // set in memory.
            var keyStore = keyStoreProvider.GetKeyStore(key.Partition.KeyStore);
            if (key.Partition.IsRoot) {

                // In the root partition, the key store must support key deletion
                if (!keyStore.SupportsKeyDeletion) {
                    throw new ApiException(ErrorCodes.CannotPurgeDueKeyStoreNotSupportsDeletion, $"Cannot purge key {key.Id} on Root Key Store {keyStore.Name} since the key store does not support key deletion");
                }

            } else {

                // In any other case, it must support the deletion of the partitions.
                if (!keyStore.SupportsPartitionDeletion) {
                    throw new ApiException(ErrorCodes.CannotPurgeDueKeyStoreNotSupportsDeletion, $"Cannot purge key {key.Id} on Key Store {keyStore.Name} since the key store does not support partition deletion");
                }

            }

            // Add the log
            entitiesRepository.AddEvent(requestContext.Agent, EventTypes.KeyPurgLogged, key, $"Key name: {key.Name}");

            // Assign to the purgeApprover propert the current agent
            key.PurgeApprover = requestContext.Agent;
        }

        // All approvals are saved together before any job is enqueued.
        await entitiesRepository.SaveChangesAsync();

        // One job per key: root keys are purged one by one, while a key in another partition
        // enqueues a purge of its whole partition, so two approved keys in one partition enqueue
        // that partition twice.
        foreach (var key in keys.Values) {
            // Start background jobs to actually purge the key from the key store.
            // Notice that the jobs created here is for fire-and-forgot operations.
            if (key.Partition.IsRoot) {
                PurgeKeyJob.Enqueue(jobScheduler, key.Id);
            } else {
                PurgeKeyStorePartitionJob.Enqueue(jobScheduler, key.PartitionId);
            }
        }

    }

    /// <summary>
    /// Purge the key represented by the <paramref name="key"/> argument from the underlying key store.
    /// </summary>
    /// <param name="key">The key entity that is the subject of the purge.</param>
    /// <exception cref="InvalidOperationException"></exception>
    /// <exception cref="Exception"></exception>
    public async Task PurgeKeyAsync(SigningKey key) {
        // Preconditions, each a thrown exception: the key is soft-deleted, its purge is approved,
        // it sits in the root partition and its store can delete keys.
        if (!key.IsDeleted) {
            throw new InvalidOperationException($"The key {key.Name} ({key.Id}) is not deleted and therefore its deletion from the key store was aborted");
        }

        if (!key.PurgeApproverId.HasValue) {
            throw new InvalidOperationException($"The key {key.Name} ({key.Id}) has not been approved for deletion from the key store");
        }

        // Check if the key belongs to a partition
        if (!key.Partition.IsRoot) {
            throw new Exception($"Key {key.Id} cannot be purged since it is not from the root partition");
        }

        var keyStore = keyStoreProvider.GetKeyStore(key.Partition.KeyStore);

        // Check if the key store supports key deletion.
        if (!keyStore.SupportsKeyDeletion) {
            throw new Exception($"Key store {keyStore.Name} does not support deletion");
        }

        using var csp = await keyStore.ConnectRootAsync();

        // Initializes the key store parameters and calls the delete function specific of each key store.
        var keyParams = key.GetKeyStoreParameters();
        await csp.DeleteKeyAsync(keyParams);

        // The stored parameters were handed to the store's delete and are written back, so any
        // change the delete made to that object is persisted with the purge date.
        key.SetKeyStoreParameters(keyParams);
        key.DatePurged = timeProvider.Now;

        // Purge events are recorded with a null agent.
        entitiesRepository.AddEvent(null, EventTypes.KeyPurgeFinished, key);
        await entitiesRepository.SaveChangesAsync();
    }

    /// <summary>
    /// Purge the key store partition represented by the argument <paramref name="keyStorePartition"/> from the related key store.
    /// </summary>
    /// <param name="keyStorePartition">The key store partition entity that is the subject of the purge.</param>
    /// <exception cref="Exception"></exception>
    public async Task PurgeKeyStorePartitionAsync(KeyStorePartition keyStorePartition) {
        // Purges a non-root partition in the store once every key in it has an approved purge. A
        // partition not yet marked deleted is soft-deleted first, which saves and needs all its
        // keys deleted; then the store partition is removed and the partition and each of its keys
        // get purge dates and events in a final save.
        if (keyStorePartition.IsRoot) {
            throw new Exception($"Partition {keyStorePartition.Id} cannot be purged since its a root partition");
        }

        await entitiesRepository.LoadKeyStorePartitionKeysAsync(keyStorePartition);

        if (keyStorePartition.Keys.Any(k => k.PurgeApproverId == null)) {
            throw new Exception($"Partition {keyStorePartition.Id} cannot be purged since some of its keys have not been approved for purge");
        }

        var keyStore = keyStoreProvider.GetKeyStore(keyStorePartition.KeyStore);

        if (!keyStore.SupportsPartitionDeletion) {
            throw new Exception($"Key store {keyStore.Name} does not support deletion of partitions");
        }

        // mark as deleted if  it is still not
        if (!keyStorePartition.DateDeleted.HasValue) {
            await DeleteKeyStorePartitionAsync(keyStorePartition);
        }

        await keyStore.DeletePartitionAsync(keyStorePartition);

        keyStorePartition.DatePurged = timeProvider.Now;
        entitiesRepository.AddEvent(null, EventTypes.KeyStorePartitionPurgeFinished, keyStorePartition);

        foreach (var key in keyStorePartition.Keys) {
            key.DatePurged = timeProvider.Now;
            entitiesRepository.AddEvent(null, EventTypes.KeyPurgeFinished, key);
        }

        await entitiesRepository.SaveChangesAsync();
    }



    public void EnsureKeyIsNotDeleted(ManagedCertificate managedCertificate) {
        // Reads the managed certificate's Key navigation, so it must be loaded on the entity.
        if (managedCertificate.Key.IsDeleted) {
            throw new ApiException(ErrorCodes.KeyIsDeleted, $"Key for managed certificate {managedCertificate.Id} has been deleted.");
        }
    }

    /// <summary>
    /// Issues a new CSR for the key with the given subject and digest: the public key comes from
    /// the stored CSR, the hash is signed directly through the store without a partition
    /// connection, PIN or usage event, and the new CSR replaces the stored one and is saved.
    /// </summary>
    public async Task<(string csrEncoded, CsrInfo csrInfo)> UpdateKeyCsrAsync(SigningKey key, DigestAlgorithm? digestAlg, Name subject) {
        var publicKey = (await keyCsrStore.GetCsrAsync(key)).SubjectPublicKey;
        var csrGen = new CsrGenerator { PublicKey = publicKey, Subject = subject };
        var toSignHash = csrGen.GetToSignHash(digestAlg);

        IKeyStore keyStore = keyStoreProvider.GetKeyStore(key.Partition.KeyStore);
        var signature = await keyStore.SignHashAsync(key.GetKeyStoreParameters(), toSignHash.Value, toSignHash.Algorithm.HashAlgorithmName);
        csrGen.SetPrecomputedSignature(toSignHash, signature);
        var csr = csrGen.GenerateCsr(includeHeaders: true);
        var csrEncoded = csr.GetPemEncoded();
        key.SetCsrInfo(await keyCsrStore.PutAsync(key, csrEncoded));
        await entitiesRepository.SaveChangesAsync();

        var csrInfo = modelConverter.ToModel(csr);

        return (csrEncoded, csrInfo);
    }

    public async Task<bool> IsKeyNameAvailableAsync(string name) {
        requestContext.EnsureNormalSubscriptionSpecified();
        return await isKeyNameAvailableAsync(requestContext.RequestSubscription.Value.NormalSubscriptionId, name);
    }

    /// <summary>
    /// Deleted keys do not reserve their names; whether the comparison is case sensitive depends on
    /// how the database compares Name.
    /// </summary>
    private async Task<bool> isKeyNameAvailableAsync(Guid subscriptionId, string name) {
        var keyExists =
            await entitiesRepository.Keys
                .AnyAsync(a =>
                !a.DateDeletedUtc.HasValue &&
                a.SubscriptionId == subscriptionId &&
                a.Name == name);
        return !keyExists;
    }

    private async Task checkKeyNameAvailabilityAsync(Guid subscriptionId, string name) {
        if (!await isKeyNameAvailableAsync(subscriptionId, name)) {
            throw new ApiException(ErrorCodes.KeyNameAlreadyUsed, $"A key already exists with name '{name}' on subscription {subscriptionId}");
        }
    }



    public async Task<OtpClient> GetOtpClientAsync(Guid id) {
        // Fails with KeyStorePartitionOtpClientNotFound instead of returning null.
        OtpClient client = await entitiesRepository.GetOtpClientAsync(id)
            ?? throw new ApiException(ErrorCodes.KeyStorePartitionOtpClientNotFound, $"OTP client not found: {id}");

        return client;
    }

    /// <summary>
    /// Loads OTP clients by id within the request's subscription; ids that exist under another
    /// subscription count as missing, and every missing id is listed in a single error.
    /// </summary>
    public async Task<List<OtpClient>> GetSubscriptionOtpClientsAsync(List<Guid> ids) {
        requestContext.EnsureNormalSubscriptionSpecified();

        var clients = await entitiesRepository.OtpClients
            .Where(c => c.Partition.SubscriptionId == requestContext.RequestSubscription.Value.NormalSubscriptionId && ids.Contains(c.Id))
            .ToListAsync();

        var notFoundIds = ids.Where(i => !clients.Any(c => c.Id == i));
        if (notFoundIds.Any()) {
            throw new ApiException(ErrorCodes.KeyStorePartitionOtpClientNotFound, $"OTP clients not found: " + string.Join(", ", notFoundIds));
        }
        return clients;
    }

    /// <summary>
    /// Soft-deletes each client with an event; saveChanges false leaves the save to the caller, as
    /// DeleteKeyStorePartitionAsync does.
    /// </summary>
    public async Task DeleteOtpClientsAsync(List<OtpClient> otpClients, bool saveChanges = true) {

        foreach (var otpClient in otpClients) {
            otpClient.DateDeleted = timeProvider.Now;
            entitiesRepository.AddEvent(requestContext.Agent, EventTypes.KeyStorePartitionOtpClientDeleted, otpClient, null);
        }

        if (saveChanges) {
            await entitiesRepository.SaveChangesAsync();
        }
    }

    /// <summary>
    /// Returns the IDN for a CPF, derived with the given AES key. The padded CPF is looked up in a
    /// cache whose IDNs are stored under ASP.NET Core data protection; the cache is keyed by CPF
    /// alone, not by key. Each call records an event with the CPF as given and a masked IDN, noting
    /// whether the cache was used.
    /// </summary>
    public async Task<string> GetIdnAsync(SigningKey key, string cpf) {

        var completeCpf = completeCpfSize(cpf);
        var cachedIdn = await entitiesRepository.CachedIdns.FirstOrDefaultAsync(ci => ci.Cpf == completeCpf);
        if (cachedIdn != null) {
            var cachedIdnValue = createCachedIdnDataProtector().Unprotect(cachedIdn.ProtectedIdn);
            entitiesRepository.AddEvent(requestContext.Agent, EventTypes.HashedCpfRequested, key, $"CPF: {cpf}, IDN: {maskIdn(cachedIdnValue)}, Cached: true");
            await entitiesRepository.SaveChangesAsync();
            return cachedIdnValue;
        }

        string idn = await computeIdnAsync(key, completeCpf);
        var newCachedIdn = new CachedIdn {
            Id = combProvider.Create(),
            DateCreated = timeProvider.Now,
            Cpf = completeCpf,
            ProtectedIdn = createCachedIdnDataProtector().Protect(idn)
        };
        entitiesRepository.AddEntity(newCachedIdn);
        entitiesRepository.AddEvent(requestContext.Agent, EventTypes.HashedCpfRequested, key, $"CPF: {cpf}, IDN: {maskIdn(idn)}, Cached: false");
        // A unique violation on save detaches the new cache row and saves the remaining changes,
        // such as the event, again; the computed IDN is still returned.
        try {
            await entitiesRepository.SaveChangesAsync();
        } catch (Exception ex) when (ex.IsUniqueViolationSqlException()) {
            entitiesRepository.Context.Entry(newCachedIdn).State = EntityState.Detached;
            await entitiesRepository.SaveChangesAsync();
        }

        return idn;
    }

    /// <summary>
    /// IDN = Base64(SHA-256(c) followed by SHA-256(SHA-256(c))), where c is the AES encryption of
    /// the UTF-8 padded CPF with a 16-byte zero IV, so the same key and CPF give the same IDN each
    /// time, which is what lets it be cached. Two 32-byte hashes give 64 bytes, an 88-character
    /// Base64 string.
    /// </summary>
    private async Task<string> computeIdnAsync(SigningKey key, string completeCpf) {
        using var sha256 = SHA256.Create();
        // A null PIN is passed, so a PIN-protected key fails here with KeyIsPinProtected.
        var encrypted = await EncryptAesAsync(key, Encoding.UTF8.GetBytes(completeCpf), new byte[16], null);
        var hash1 = sha256.ComputeHash(encrypted);
        var hash2 = sha256.ComputeHash(hash1);
        var idnBytes = new byte[hash1.Length + hash2.Length];
        Buffer.BlockCopy(hash1, 0, idnBytes, 0, hash1.Length);
        Buffer.BlockCopy(hash2, 0, idnBytes, hash1.Length, hash2.Length);
        return Convert.ToBase64String(idnBytes);
    }

    /// <summary>
    /// Left-pads with zeros to 11 characters, e.g. "12345678" becomes "00012345678"; an
    /// 11-character CPF is unchanged. A longer CPF gives a negative count, which
    /// StringBuilder.Insert rejects with ArgumentOutOfRangeException.
    /// </summary>
    private string completeCpfSize(string cpf) {
        var strBuilder = new StringBuilder(cpf);
        strBuilder.Insert(0, "0", TotalCpfCharacterCount - cpf.Length);
        return strBuilder.ToString();
    }

    /// <summary>
    /// Keeps the first and last four characters for event details, so an 88-character IDN shows 8
    /// of its characters around "...". Values of 8 characters or fewer become "***", since four
    /// plus four would show them whole.
    /// </summary>
    private string maskIdn(string idn) {
        if (idn.Length <= 8) {
            return "***";
        }
        return idn.Substring(0, 4) + "..." + idn.Substring(idn.Length - 4);
    }

    private IDataProtector createCachedIdnDataProtector() {
        // The same purpose string must be used to protect and to unprotect cached IDNs; a
        // different purpose cannot unprotect rows already stored.
        return dataProtectionProvider.CreateProtector(DataProtectionPurposes.CachedIdnProtection);
    }

    /// <summary>
    /// PINs are checked against the store's policy, PUKs against the single PUK policy from the
    /// certificate management configuration.
    /// </summary>
    private void checkPin(string password, IKeyStore keyStore) {
        checkPassword(password, GetKeyStorePinPolicy(keyStore), "PIN", ErrorCodes.KeyStorePinValidationFailed);
    }

    private void checkPuk(string password) {
        checkPassword(password, certificateManagementConfig.Value.PukPolicy.ToModel(), "PUK", ErrorCodes.KeyStorePukValidationFailed);
    }

    private void checkPassword(string password, PasswordPolicyModel policy, string passwordName, ErrorCodes validationErrorCode) {
        var pinError = getPasswordValidationError(password, policy, passwordName);
        if (pinError != null) {
            throw new ApiException(validationErrorCode, pinError);
        }
    }

    /// <summary>
    /// Returns the message of the first broken rule, in order: minimum length, maximum length,
    /// uppercase, lowercase, digits, special characters; null when all pass. Zero minimums and a
    /// missing maximum disable those rules, and anything not a letter or digit, spaces included,
    /// counts as special. Example: minimum 6 and "abc1" gives "The PIN must have at least 6
    /// characters". Null arguments throw ArgumentNullException.
    /// </summary>
    private string getPasswordValidationError(string password, PasswordPolicyModel policy, string passwordName) {

        if (password == null) throw new ArgumentNullException(nameof(password));
        if (policy == null) throw new ArgumentNullException(nameof(policy));

        if (policy.MinLength > 0 && password.Length < policy.MinLength) {
            return $"The {passwordName} must have at least {policy.MinLength} characters";
        }
        if (policy.MaxLength.HasValue) {
            if (password.Length > policy.MaxLength.Value) {
                return $"The {passwordName} cannot exceed {policy.MaxLength} characters";
            }
        }
        if (policy.MinUppercaseLetters > 0) {
            if (password.Count(c => char.IsUpper(c)) < policy.MinUppercaseLetters) {
                return $"The {passwordName} must have at least {policy.MinUppercaseLetters} uppercase letters";
            }
        }
        if (policy.MinLowercaseLetters > 0) {
            if (password.Count(c => char.IsLower(c)) < policy.MinLowercaseLetters) {
                return $"The {passwordName} must have at least {policy.MinLowercaseLetters} lowercase letters";
            }
        }
        if (policy.MinDigits > 0) {
            if (password.Count(c => char.IsDigit(c)) < policy.MinDigits) {
                return $"The {passwordName} must have at least {policy.MinDigits} digits";
            }
        }
        if (policy.MinSpecialCaracters > 0) {
            if (password.Count(c => !char.IsLetterOrDigit(c)) < policy.MinSpecialCaracters) {
                return $"The {passwordName} must have at least {policy.MinSpecialCaracters} special characters";
            }
        }

        return null;
    }

}
