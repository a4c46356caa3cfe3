/*
 * Implements a key store on an HSM in which each partition is an HSM user that logs in with the
 * partition PIN. Administrative work (creating, deleting and locking partitions, reading the
 * clock) opens a short-lived session with the configured master credentials and disconnects it in
 * a finally block. Partition and root connections instead hand their open session to the nested
 * CSP, which owns it until disposed. OTP seeds are kept as blobs inside a JSON protected state
 * that the caller passes in and back. HSM error codes are translated into the key store's own
 * exception types.
 */
using Dinamo.Hsm;
using ILogger = Microsoft.Extensions.Logging.ILogger;
using Melsano.Amplia.Site.Classes;
using Melsano.Pki;
using Melsano.Pki.Dinamo;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;

namespace Melsano.Amplia.Site.KeyStores.Dinamo;

public class DinamoKeyStore : BaseKeyStore<DinamoKeyStoreConfig>
{
    /// <summary>
    /// generateUserId builds partition user ids from this alphabet, passing UserIdMaxLength as the
    /// length argument.
    /// </summary>
    private const string UserIdAlphabet = "abcdefghijklmnopqrstuvwxyz0123456789";
    private const int UserIdMaxLength = 15;

    /// <summary>
    /// Each connection resolves its own DinamoService through this provider (see createService).
    /// </summary>
    private readonly IServiceProvider serviceProvider;
    /// <summary>
    /// Holds the cached HSM date together with the stopwatch started when that date was read.
    /// </summary>
    private readonly IMemoryCache memoryCache;
    private readonly ILogger<DinamoKeyStore> logger;

    public DinamoKeyStore(IServiceProvider serviceProvider, IMemoryCache memoryCache, ILogger<DinamoKeyStore> logger)
    {
        this.serviceProvider = serviceProvider;
        this.memoryCache = memoryCache;
        this.logger = logger;
    }

    public override bool SupportsPartitioning => true;

    public override bool SupportsKeyDeletion => true;

    public override bool SupportsPartitionDeletion => true;

    public override bool SupportsGetDate => true;

    public override bool SupportsGetPartitionLockStatus => true;

    public override bool SupportsSetPartitionLockStatus => true;

    public override HashAlgorithmName OtpDigestAlgorithm => HashAlgorithmName.SHA1;

    public override int OtpCodeSize => 6;

    public override int? MaxPinSize => 16;

    /// <summary>
    /// The root CSP gets a null partition name and a master session, so its key operations run as
    /// the configured administrative user; disposing the CSP disconnects that session.
    /// </summary>
    public override async Task<IKeyStoreCsp> ConnectRootAsync()
    {
        var service = await connectMasterAsync();
        return new DinamoKeyStoreCsp(this, null, service, logger);
    }

    /// <summary>
    /// The HSM user is created under the master session before any partition info exists; error
    /// code 5177 is surfaced as a PIN validation failure, and the master session is disconnected
    /// whether or not creation succeeded.
    /// </summary>
    public override async Task<IKeyStorePartitionInfo> CreatePartitionAsync(string pin)
    {
        var userId = generateUserId();
        var service = await connectMasterAsync();
        try
        {
            service.CreateUser(userId, pin);
        }
        catch (DinamoException ex) when (ex.ErrorCode == 5177)
        {
            throw new KeyStorePinValidationFailedException(ex.Message, Name, ex);
        }
        finally
        {
            service.Disconnect();
        }
        // A non-null empty dictionary is stored so GenerateOtpSeedAsync can add seeds to it
        // directly.
        var state = new PartitionState { OtpBlobs = new Dictionary<string, byte[]>() };
        return new KeyStorePartitionInfo(userId, state.Serialize());
    }

    public override async Task DeletePartitionAsync(IKeyStorePartitionInfo partitionInfo)
    {
        var service = await connectMasterAsync();
        try
        {
            // The partition name is the HSM user id produced by CreatePartitionAsync; error code
            // 5020 is reported as a missing partition.
            service.RemoveUser(partitionInfo.Name);
        }
        catch (DinamoException ex) when (ex.ErrorCode == 5020)
        {
            throw new KeyStorePartitionNotFoundException(partitionInfo.Name, Name, ex);
        }
        finally
        {
            service.Disconnect();
        }
    }

    /// <summary>
    /// The OTP check runs before any HSM login, so a PIN-only request against a partition that has
    /// seeds is refused without reaching the HSM; bypassOtp skips the check, and a state with null
    /// or empty OtpBlobs never triggers it.
    /// </summary>
    public override async Task<IKeyStoreCsp> ConnectPartitionPinAsync(IKeyStorePartitionInfo partitionInfo, string pin, bool bypassOtp = false, bool isLastAttempt = false)
    {
        var state = PartitionState.Deserialize(partitionInfo.ProtectedState);
        if (!bypassOtp && state.OtpBlobs != null && state.OtpBlobs.Any())
        {
            throw new KeyStoreOtpRequiredException($"The key store {Name}'s partition {partitionInfo.Name} requires PIN and OTP for authentication, but only a PIN was provided", Name, null);
        }
        var service = await connectPartitionPinAsync(partitionInfo.Name, pin, isLastAttempt);
        return new DinamoKeyStoreCsp(this, partitionInfo.Name, service, logger);
    }

    /// <summary>
    /// The seed name must exist in the protected state before the PIN login is tried. After the
    /// login, the OTP is checked against the stored blob, with verificationWindow passed as the
    /// check's flag. On success the CSP takes ownership of the session; on a wrong OTP or any
    /// exception the session is disconnected before rethrowing, so the failed attempt leaves no
    /// open connection.
    /// </summary>
    public override async Task<IKeyStoreCsp> ConnectPartitionPinOtpAsync(IKeyStorePartitionInfo partitionInfo, string pin, string otpSeedName, string otpValue, int stepSeconds, int verificationWindow, bool isLastAttempt = false)
    {
        var state = PartitionState.Deserialize(partitionInfo.ProtectedState);
        if (state.OtpBlobs == null || !state.OtpBlobs.TryGetValue(otpSeedName, out var otpBlob))
        {
            throw new KeyStoreNoSuchOtpSeedException($"The key store {Name}'s partition {partitionInfo.Name} does not have a seed by name {otpSeedName}", Name, null);
        }
        var service = await connectPartitionPinAsync(partitionInfo.Name, pin, isLastAttempt);
        try
        {
            if (!service.OATHCheck(otpSeedName, otpValue, otpBlob, verificationWindow))
            {
                throw new KeyStoreIncorrectOtpValueException(Name, null);
            }
            return new DinamoKeyStoreCsp(this, partitionInfo.Name, service, logger);
        }
        catch
        {
            service.Disconnect();
            throw;
        }
    }

    public override async Task<IKeyStoreCsp> ConnectPartitionTokenAsync(IKeyStorePartitionInfo partitionInfo, string token)
    {
        var service = await connectPartitionTokenAsync(partitionInfo.Name, token);
        return new DinamoKeyStoreCsp(this, partitionInfo.Name, service, logger);
    }

    /// <summary>
    /// Adds the time elapsed since the cached HSM date was read, so the value keeps moving between
    /// refreshes without another round trip: a date T read 30 seconds ago is returned as T + 30 s.
    /// </summary>
    public override async Task<DateTimeOffset> GetDateAsync()
    {
        var (date, stopwatch) = await getCachedDateAsync();
        return date + stopwatch.Elapsed;
    }

    private async Task<(DateTimeOffset Date, Stopwatch Stopwatch)> getCachedDateAsync()
    {
        // The cache key includes the type and config name, so stores with different configs keep
        // separate dates. The entry lives for Config.DateCacheDuration.
        return await memoryCache.GetOrCreateAsync<(DateTimeOffset, Stopwatch)>(GetType().FullName + ":Date:" + Config.Name, async entry =>
        {
            DateTime hsmDate;
            var service = await connectMasterAsync();
            try
            {
                hsmDate = service.GetHSMDate();
            }
            finally
            {
                service.Disconnect();
            }
            entry.SetAbsoluteExpiration(Config.DateCacheDuration);
            // The HSM date is taken as UTC (zero offset), and the stopwatch starts only after the
            // read and disconnect have completed.
            return (new DateTimeOffset(hsmDate, TimeSpan.Zero), Stopwatch.StartNew());
        });
    }

    public override Task<KeyStorePartitionLockStatus> GetPartitionLockStatusAsync(IKeyStorePartitionInfo partitionInfo)
    {
        return getPartitionLockStatusAsync(partitionInfo.Name);
    }

    /// <summary>
    /// Reads the blocked flag and the failed-login count under one master session; error code 5020
    /// becomes a missing-partition exception. The public lock query, the last-attempt pre-check and
    /// the token-rejection diagnostics all use this method.
    /// </summary>
    private async Task<KeyStorePartitionLockStatus> getPartitionLockStatusAsync(string userId)
    {
        var service = await connectMasterAsync();
        try
        {
            return new KeyStorePartitionLockStatus(service.IsUserBlocked(userId), service.GetUserInvalidLoginAttempts(userId));
        }
        catch (DinamoException ex) when (ex.ErrorCode == 5020)
        {
            throw new KeyStorePartitionNotFoundException(userId, Name, ex);
        }
        finally
        {
            service.Disconnect();
        }
    }

    public override async Task SetPartitionLockStatusAsync(IKeyStorePartitionInfo partitionInfo, bool newLockValue)
    {
        var service = await connectMasterAsync();
        try
        {
            service.BlockUser(partitionInfo.Name, newLockValue);
        }
        catch (DinamoException ex) when (ex.ErrorCode == 5020)
        {
            throw new KeyStorePartitionNotFoundException(partitionInfo.Name, Name, ex);
        }
        finally
        {
            service.Disconnect();
        }
    }

    /// <summary>
    /// Task.Yield returns control to the caller before the blocking Connect runs in the
    /// continuation. The caller owns the returned session and must call Disconnect.
    /// </summary>
    private async Task<DinamoService> connectMasterAsync()
    {
        await Task.Yield();
        var service = createService();
        service.Connect(Config.Address, Config.User, Config.Password);
        return service;
    }

    /// <summary>
    /// On the last attempt the lock status is read first, so an already locked partition is
    /// reported as locked without spending a login. Error code 5002 always means an incorrect PIN.
    /// Code 5120 is an incorrect PIN on the last attempt, because the pre-check just found the
    /// partition unlocked; on other attempts it is a locked partition. For example,
    /// isLastAttempt=false with 5120 fails the first filter and is thrown as locked.
    /// </summary>
    private async Task<DinamoService> connectPartitionPinAsync(string userId, string pin, bool isLastAttempt)
    {
        await Task.Yield();
        if (isLastAttempt && (await getPartitionLockStatusAsync(userId)).IsLocked)
        {
            throw new KeyStorePartitionLockedException("The partition is already locked on the last attempt", Name, null);
        }
        try
        {
            var service = createService();
            service.Connect(Config.Address, userId, pin);
            return service;
        }
        catch (DinamoException ex) when (ex.ErrorCode == 5002 || isLastAttempt && ex.ErrorCode == 5120)
        {
            throw new KeyStoreIncorrectPinException(Name, null, ex);
        }
        catch (DinamoException ex) when (ex.ErrorCode == 5120)
        {
            throw new KeyStorePartitionLockedException("The partition is locked", Name, ex);
        }
    }

    /// <summary>
    /// Only error code 5002 is translated; the lock state is then fetched best-effort for the log
    /// and the exception, and other errors propagate unchanged.
    /// </summary>
    private async Task<DinamoService> connectPartitionTokenAsync(string userId, string authToken)
    {
        await Task.Yield();
        try
        {
            var service = createService();
            service.ConnectToken(Config.Address, userId, authToken);
            return service;
        }
        catch (DinamoException ex) when (ex.ErrorCode == 5002)
        {
            var lockStatus = await tryGetPartitionLockStatusAsync(userId);
            logger.LogWarning(EventIds.HsmAuthTokenRejected, "Authentication token rejected for user {UserId} (locked: {IsBlocked}, failed attempts: {InvalidLoginAttempts})", userId, lockStatus?.IsLocked, lockStatus?.FailedAttempts);
            throw new KeyStoreBadAuthenticationTokenException(Name, userId, lockStatus?.IsLocked, lockStatus?.FailedAttempts, ex);
        }
    }

    /// <summary>
    /// Returns null on any failure so that a problem while collecting diagnostics never replaces
    /// the token-rejection exception; callers read the result through null-conditional access.
    /// </summary>
    private async Task<KeyStorePartitionLockStatus> tryGetPartitionLockStatusAsync(string userId)
    {
        try
        {
            return await getPartitionLockStatusAsync(userId);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error fetching lock status of partition {UserId}", userId);
            return null;
        }
    }

    private DinamoService createService()
    {
        return serviceProvider.GetRequiredService<DinamoService>();
    }

    /// <summary>
    /// A new SecureRandom is created for each id.
    /// </summary>
    private static string generateUserId()
    {
        return new SecureRandom().NextPassword(UserIdAlphabet, UserIdMaxLength);
    }

    /// <summary>
    /// OtpBlobs maps each seed name to the OTP blob the HSM issued for it. A default instance
    /// serializes with a null map, so readers check for null before using it.
    /// </summary>
    private class PartitionState
    {
        public Dictionary<string, byte[]> OtpBlobs { get; set; }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static PartitionState Deserialize(string state)
        {
            return JsonConvert.DeserializeObject<PartitionState>(state);
        }
    }

    /// <summary>
    /// Wraps one open HSM session that the CSP owns until Dispose; the partition name is null for
    /// the root CSP.
    /// </summary>
    private class DinamoKeyStoreCsp : BaseKeyStoreCsp<DinamoKeyParameters>
    {
        private readonly DinamoKeyStore keyStore;
        private readonly DinamoService client;
        private readonly ILogger logger;

        public DinamoKeyStoreCsp(DinamoKeyStore keyStore, string partitionName, DinamoService client, ILogger logger) : base(keyStore.Name, partitionName)
        {
            this.keyStore = keyStore;
            this.client = client;
            this.logger = logger;
        }

        /// <summary>
        /// The key id is the requested name passed through Util.RemovePunctuation, and the key is
        /// generated as non-exportable. Its public key is read back and stored encoded in the
        /// parameters, so GetPublicKeyAsync can answer without the HSM.
        /// </summary>
        protected override Task<DinamoKeyParameters> CreateRSAKeyAsync(string name, int size)
        {
            var keyId = getKeyId(name);
            client.GenerateKey(keyId, PkiDinamoUtil.GetRsaAlgorithm(size), false);
            var publicKey = getPublicKey(keyId).GetEncodedValue();
            return Task.FromResult(new DinamoKeyParameters { Id = keyId, PublicKey = publicKey });
        }

        /// <summary>
        /// Uses the encoded public key stored at creation when present; otherwise it reads the key
        /// from the HSM by id.
        /// </summary>
        protected override Task<PublicKey> GetPublicKeyAsync(DinamoKeyParameters keyParams)
        {
            return Task.FromResult(keyParams.PublicKey != null ? PublicKey.Decode(keyParams.PublicKey) : getPublicKey(keyParams.Id));
        }

        protected override Task<byte[]> SignHashAsync(DinamoKeyParameters keyParams, byte[] hash, HashAlgorithmName hashAlgorithm, CancellationToken cancellationToken)
        {
            var dinamoHashAlgorithm = PkiDinamoUtil.GetHashAlgorithm(DigestAlgorithm.GetInstanceByHashAlgorithmName(hashAlgorithm));
            // The .NET hash name is mapped to the HSM hash algorithm through DigestAlgorithm. The
            // flag argument is 0 when Config.UseLegacyOperations is set and 2 otherwise.
            return Task.FromResult(client.SignHash(keyParams.Id, hash, dinamoHashAlgorithm, keyStore.Config.UseLegacyOperations ? 0 : 2));
        }

        /// <summary>
        /// Only the root CSP may sign with a legacy PIN. It opens a temporary login to the key's
        /// own partition (keyParams.UserId), using a default state whose null OtpBlobs bypasses the
        /// OTP check, and delegates the signature to that CSP. The using declaration disconnects
        /// the temporary session afterwards.
        /// </summary>
        protected override async Task<byte[]> SignHashAsync(DinamoKeyParameters keyParams, byte[] hash, HashAlgorithmName hashAlgorithm, string legacyPin, CancellationToken cancellationToken)
        {
            if (!IsRootPartition)
            {
                throw new InvalidOperationException();
            }
            using var csp = await keyStore.ConnectPartitionPinAsync(new KeyStorePartitionInfo(keyParams.UserId, new PartitionState().Serialize()), legacyPin, false, false);
            return await csp.SignHashAsync(keyParams, hash, hashAlgorithm, null, default);
        }

        public override async Task<(string value, TimeSpan lifetime)> IssueAuthenticationTokenAsync(TimeSpan proposedLifetime)
        {
            // The token expiry is computed from the HSM clock (the cached date plus elapsed time)
            // rather than the local clock, and the proposed lifetime is returned unchanged.
            var now = await keyStore.GetDateAsync();
            var token = client.IssueAToken(now.UtcDateTime + proposedLifetime);
            return (token, proposedLifetime);
        }

        /// <summary>
        /// The seed name is a GUID without hyphens (32 hex characters). A non-exportable,
        /// non-temporary AES-256 key is generated under that name and a TOTP blob is issued from
        /// it; stepSeconds is narrowed to short, so it must fit in 16 bits. The seed value is read
        /// back for the caller. The blob is added to the state, which is written back into
        /// partitionInfo.ProtectedState; later PIN+OTP logins find the seed only if this updated
        /// state is what gets passed back.
        /// </summary>
        public override async Task<(string otpSeedName, byte[] seedValue)> GenerateOtpSeedAsync(IKeyStorePartitionInfo partitionInfo, int stepSeconds)
        {
            await Task.Yield();
            var state = PartitionState.Deserialize(partitionInfo.ProtectedState);
            var seedName = Guid.NewGuid().ToString().Replace("-", "");
            client.GenerateKey(seedName, DinamoClient.KEY_ALG.ALG_AES_256, false, false);
            var otpBlob = client.OATHIssueGenerateTOTP(seedName, (short)stepSeconds);
            var seed = client.OATHGetKey(seedName, otpBlob);
            state.OtpBlobs.Add(seedName, otpBlob);
            partitionInfo.ProtectedState = state.Serialize();
            return (seedName, seed);
        }

        public override async Task ChangePinAsync(IKeyStorePartitionInfo partitionInfo, string oldPin, string newPin)
        {
            await Task.Yield();
            // Changes the password of the user this CSP's session is logged in as.
            client.ChangeUserPassword(newPin);
        }

        /// <summary>
        /// Error code 5004 from the removal is reported as a missing key, with the key parameters
        /// attached.
        /// </summary>
        protected override async Task DeleteKeyAsync(DinamoKeyParameters keyParams)
        {
            await Task.Yield();
            try
            {
                client.RemoveObject(keyParams.Id);
            }
            catch (DinamoException ex) when (ex.ErrorCode == 5004)
            {
                throw new KeyStoreKeyNotFoundException("Unable to open key with Id " + keyParams.Id + " on key store " + KeyStoreName, KeyStoreName, keyParams, ex);
            }
        }

        /// <summary>
        /// Exports the key's public RSA blob, parses it as an ASN.1 RSAPublicKey structure and
        /// copies the modulus and exponent as unsigned big-endian bytes, which drops any leading
        /// sign byte, into RSAParameters.
        /// </summary>
        private PublicKey getPublicKey(string keyId)
        {
            var keyHandle = client.GetUserKey(keyId);
            var encodedKey = client.ExportKey(keyHandle, IntPtr.Zero, DinamoClient.BLOB_TYPE.RSA_FULL_PUBLIC);
            var asn1Object = new Asn1InputStream(encodedKey).ReadObject();
            var rsaKey = RsaPublicKeyStructure.GetInstance(asn1Object);
            var rsaParameters = new RSAParameters
            {
                Exponent = rsaKey.PublicExponent.ToByteArrayUnsigned(),
                Modulus = rsaKey.Modulus.ToByteArrayUnsigned(),
            };
            return new RSAPublicKey(rsaParameters);
        }

        private string getKeyId(string name)
        {
            return Util.RemovePunctuation(name);
        }

        /// <summary>
        /// The base class is disposed first, then the owned HSM session is disconnected.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            client.Disconnect();
        }
    }
}
