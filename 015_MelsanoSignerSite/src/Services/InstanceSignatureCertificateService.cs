/*
 * Manages the certificate this instance signs with, which is either a managed entry or a
 * configured fallback PFX. A managed entry is a PFX uploaded by an administrator and stored as a
 * JSON blob together with its data-protected password, its public certificate, its key entry count
 * and who uploaded it and when. A setting names the active entry by its blob name, and
 * resolveActiveReferenceAsync turns that setting, or the configuration, into a reference. Readers
 * then use the entry's stored public part and count where they can, and otherwise load key
 * material through the shared cache. Replacing, reactivating and removing all change that setting,
 * record an audit event against the setting row, save, invalidate the cache and only then enqueue
 * the prepared notifications. Uploads, replacements and reactivations all pass through
 * validatePfx.
 */
using Melsano.Pki;
using Melsano.Pki.Stores;
using Melsano.Signer.Api;
using Melsano.Signer.Api.Certificates;
using Melsano.Signer.Site.Business;
using Melsano.Signer.Site.Business.Repositories;
using Melsano.Signer.Site.Classes;
using Melsano.Signer.Site.Configuration;
using Melsano.Signer.Site.Entities;
using Melsano.Signer.Site.Services.IdentifierHandlers;
using Melsano.Spa.Engine;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace Melsano.Signer.Site.Services;

public class InstanceSignatureCertificateService
{
    /// <summary>
    /// Protected passwords can only be unprotected by a protector created with this same purpose
    /// string. Changing it, or the names fed to nameof, makes every stored entry's password fail in
    /// unprotectPassword.
    /// </summary>
    private const string DataProtectionPurpose = $"{nameof(Melsano)}.{nameof(Signer)}.{nameof(Site)}.{nameof(Services)}.SignatureCertificateService.Password";
    /// <summary>
    /// 256 * 1024 = 262144 bytes. Both validatePfx and tryReadAttemptedCertificate check this
    /// before any parsing, and the TooLarge error reports it as 256 KiB.
    /// </summary>
    private const int MaxPfxSizeInBytes = 256 * 1024;
    /// <summary>
    /// Entry blob names have the shape prefix + GUID + ".json". getEntryGuid depends on exactly
    /// this shape when it cuts the GUID back out.
    /// </summary>
    private const string EntryBlobNamePrefix = "instance-signature-certificate-";
    /// <summary>
    /// Only RSA keys reach this check, since assertKeyIsAllowed rejects other algorithms first. A
    /// 1024-bit key is refused and 2048 bits or more passes.
    /// </summary>
    private const int MinRsaKeySizeInBits = 2048;
    /// <summary>
    /// Compared with whole days left, rounded down: 29.9 days left floors to 29 and warns, while
    /// exactly 30 days does not warn.
    /// </summary>
    private const int ExpiresSoonThresholdInDays = 30;

    private readonly IDataProtector dataProtector;
    private readonly BlobStorage blobStorage;
    private readonly SettingService settingService;
    private readonly SettingRepository settingRepository;
    private readonly BusinessService businessService;
    private readonly AppDbContext dbContext;
    private readonly ExceptionBuilder exception;
    private readonly IOptions<InstanceSignatureCertificateConfig> instanceSignatureCertificateConfig;
    private readonly IOptions<ElectronicSignatureConfig> electronicSignatureConfig;
    private readonly ITimeService timeService;
    private readonly ILogger<InstanceSignatureCertificateService> logger;
    private readonly InstanceSignatureCertificateCache cache;
    private readonly InstanceSignatureCertificateNotifier notifier;
    private readonly EventRepository eventRepository;
    private readonly IdentifierHandlerProvider identifierHandlerProvider;
    /// <summary>
    /// Memo of deserialized entries keyed by blob name. An entry is added on its first successful
    /// read and never removed here, so later reads in the same instance return the same object
    /// without touching blob storage. Replacements use fresh GUIDs, so a stale key is never reused.
    /// </summary>
    private readonly Dictionary<string, InstanceSignatureCertificateEntry> entriesById = [];   

    public InstanceSignatureCertificateService(
        IDataProtectionProvider dataProtectionProvider,
        BlobStorage blobStorage,
        SettingService settingService,
        SettingRepository settingRepository,
        BusinessService businessService,
        AppDbContext dbContext,
        ExceptionBuilder exception,
        IOptions<InstanceSignatureCertificateConfig> instanceSignatureCertificateConfig,
        IOptions<ElectronicSignatureConfig> electronicSignatureConfig,
        ITimeService timeService,
        ILogger<InstanceSignatureCertificateService> logger,
        InstanceSignatureCertificateCache cache,
        InstanceSignatureCertificateNotifier notifier,
        EventRepository eventRepository,
        IdentifierHandlerProvider identifierHandlerProvider)
    {
        // The protector is created once, and every protect and unprotect call in this class uses
        // it.
        dataProtector = dataProtectionProvider.CreateProtector(DataProtectionPurpose);
        this.blobStorage = blobStorage;
        this.settingService = settingService;
        this.settingRepository = settingRepository;
        this.businessService = businessService;
        this.dbContext = dbContext;
        this.exception = exception;
        this.instanceSignatureCertificateConfig = instanceSignatureCertificateConfig;
        this.electronicSignatureConfig = electronicSignatureConfig;
        this.timeService = timeService;
        this.logger = logger;
        this.cache = cache;
        this.notifier = notifier;
        this.eventRepository = eventRepository;
        this.identifierHandlerProvider = identifierHandlerProvider;
    }

    /// <summary>
    /// Returns null when neither a managed entry nor the fallback applies. For a managed entry it
    /// unprotects the stored password and includes the stored public certificate bytes. For the
    /// fallback it gives the blob location and the configured password, with Certificate left
    /// unset. A missing entry blob or an undecryptable password surfaces as the ApiException raised
    /// by getEntryAsync or unprotectPassword.
    /// </summary>
    public async Task<InstanceSignatureCertificateSource> ResolveActiveSourceAsync()
    {
        var reference = await resolveActiveReferenceAsync();
        if (reference == null)
        {
            return null;
        }

        if (reference.Source == InstanceSignatureCertificateSources.ManagedEntry)
        {
            var entry = await getEntryAsync(reference.BlobName);
            return new InstanceSignatureCertificateSource
            {
                Source = reference.Source,
                BlobFolder = reference.BlobFolder,
                BlobName = reference.BlobName,
                Password = unprotectPassword(entry.ProtectedPassword),
                Certificate = entry.Certificate
            };
        }

        return new InstanceSignatureCertificateSource
        {
            Source = reference.Source,
            BlobFolder = reference.BlobFolder,
            BlobName = reference.BlobName,
            Password = instanceSignatureCertificateConfig.Value.Password
        };
    }

    private async Task<InstanceSignatureCertificateReference> resolveActiveReferenceAsync()
    {
        // A file activated by an administrator takes precedence over the configured certificate
        var activeEntryId = await settingService.GetValueAsync<string>(Constants.Settings.InstanceSignatureCertificateEntryId);
        // The setting holds the entry's blob name, as written by replaceAsync, not the bare GUID,
        // so it is used directly as BlobName in the Certificates folder.
        if (!string.IsNullOrEmpty(activeEntryId))
        {
            return new InstanceSignatureCertificateReference(
                InstanceSignatureCertificateSources.ManagedEntry,
                BlobStorageFolders.Certificates,
                activeEntryId);
        }

        var configuredCertificate = instanceSignatureCertificateConfig.Value;
        // The configured certificate only counts when both the signature flag and IsEnabled hold.
        // If either is false and no entry is active, the result is null.
        if (electronicSignatureConfig.Value.UseSignatureCertificateAsSelfSignedCertificate && configuredCertificate.IsEnabled())
        {
            return new InstanceSignatureCertificateReference(
                InstanceSignatureCertificateSources.ConfigurationFallback,
                configuredCertificate.BlobFolder,
                configuredCertificate.BlobName);
        }

        return null;
    }

    /// <summary>
    /// True when the configuration supplies a certificate that is not being used. That happens
    /// either because the signature flag is off or because an active managed entry takes
    /// precedence. A disabled configuration always gives false.
    /// </summary>
    public async Task<bool> IsConfigurationCertificateIgnoredAsync()
    {
        if (!instanceSignatureCertificateConfig.Value.IsEnabled())
        {
            return false;
        }

        if (!electronicSignatureConfig.Value.UseSignatureCertificateAsSelfSignedCertificate)
        {
            return true;
        }

        var activeEntryId = await settingService.GetValueAsync<string>(Constants.Settings.InstanceSignatureCertificateEntryId);
        return !string.IsNullOrEmpty(activeEntryId);
    }

    /// <returns>The managed certificate, when one is active and can be used for signing</returns>
    public async Task<PKCertificateWithKey> GetManagedCertificateWithKeyAsync()
    {
        var keyMaterial = await getManagedKeyMaterialAsync();
        // The null-conditional covers the case where the cache hands back no key material.
        return keyMaterial?.CertificateWithKey;
    }

    private Task<InstanceSignatureCertificateKeyMaterial> getManagedKeyMaterialAsync()
    {
        // The resolver is passed as a delegate rather than awaited here, so the cache itself
        // decides when to resolve the reference and when to call loadKeyMaterialAsync.
        return cache.GetOrLoadAsync(resolveActiveReferenceAsync, loadKeyMaterialAsync);
    }

    /// <summary>
    /// Reads the PFX bytes and password for the reference's source, opens the store and takes the
    /// first certificate that has a private key. It only parses: the size, validity, key usage and
    /// trial-signature checks of validatePfx are not repeated here.
    /// </summary>
    private async Task<InstanceSignatureCertificateKeyMaterial> loadKeyMaterialAsync(InstanceSignatureCertificateReference reference)
    {
        byte[] pfxContent;
        string password;
        if (reference.Source == InstanceSignatureCertificateSources.ManagedEntry)
        {
            var entry = await getEntryAsync(reference.BlobName);
            pfxContent = entry.Pfx;
            password = unprotectPassword(entry.ProtectedPassword);
        }
        else
        {
            pfxContent = await getConfiguredPfxAsync(reference);
            password = instanceSignatureCertificateConfig.Value.Password;
        }

        var store = loadStore(pfxContent, password);
        var certificatesWithKey = store.GetCertificatesWithKey();
        if (certificatesWithKey.Count == 0)
        {
            // A PFX that opens but holds no certificate with a private key is reported as not
            // found, the same code validatePfx uses.
            throw exception.Api(ErrorCodes.InstanceSignatureCertificateNotFound);
        }

        return new InstanceSignatureCertificateKeyMaterial
        {
            CertificateWithKey = certificatesWithKey.First(),
            KeyEntryCount = certificatesWithKey.Count
        };
    }

    /// <summary>
    /// For a managed entry whose public part was stored, this decodes it without the password or
    /// the cache. The fallback source, and entries without a stored certificate, go through the
    /// cached key material instead.
    /// </summary>
    public async Task<PKCertificate> GetManagedCertificateAsync()
    {
        var reference = await resolveActiveReferenceAsync();
        if (reference == null)
        {
            return null;
        }

        // The public part is stored apart, so it can be read without loading the PFX
        if (reference.Source == InstanceSignatureCertificateSources.ManagedEntry)
        {
            var entry = await getEntryAsync(reference.BlobName);
            if (entry.Certificate != null)
            {
                return PKCertificate.Decode(entry.Certificate);
            }
        }

        var certificate = await GetManagedCertificateWithKeyAsync();
        return certificate?.Certificate;
    }

    /// <summary>
    /// Returns 0 when nothing is active, or when no key material comes back.
    /// </summary>
    public async Task<int> GetManagedKeyEntryCountAsync()
    {
        var reference = await resolveActiveReferenceAsync();
        if (reference == null)
        {
            return 0;
        }

        // The number of entries in a managed file is counted when it is uploaded
        if (reference.Source == InstanceSignatureCertificateSources.ManagedEntry)
        {
            var entry = await getEntryAsync(reference.BlobName);
            if (entry.KeyEntryCount.HasValue)
            {
                return entry.KeyEntryCount.Value;
            }
        }

        var keyMaterial = await getManagedKeyMaterialAsync();
        return keyMaterial?.KeyEntryCount ?? 0;
    }

    /// <summary>
    /// Only managed entries carry replacement data. The fallback or no certificate gives null, and
    /// an active entry whose blob is gone throws the Missing error.
    /// </summary>
    public async Task<InstanceSignatureCertificateReplacementInfo> GetActiveReplacementInfoAsync()
    {
        var activeEntryId = await settingService.GetValueAsync<string>(Constants.Settings.InstanceSignatureCertificateEntryId);
        if (string.IsNullOrEmpty(activeEntryId))
        {
            return null;
        }

        var entry = await getEntryAsync(activeEntryId);
        return new InstanceSignatureCertificateReplacementInfo
        {
            ReplacedAt = entry.ReplacedAt,
            ReplacedByAgentName = entry.ReplacedByAgentName
        };
    }

    /// <summary>
    /// Only ApiException failures are audited as rejected replacements; any other exception
    /// propagates unrecorded. The bare throw rethrows the original exception with its stack.
    /// </summary>
    public async Task<PKCertificate> ReplaceAsync(byte[] pfxContent, string password)
    {
        try
        {
            return await replaceAsync(pfxContent, password);
        }
        catch (ApiException ex)
        {
            await auditRejectedReplacementAsync(ex.ErrorCode, pfxContent, password);
            throw;
        }
    }

    /// <summary>
    /// Validation runs first, so an invalid upload writes nothing. The previous certificate is read
    /// before the setting changes so the audit names the outgoing one. Notifications are prepared
    /// before SaveChangesAsync but enqueued only after it and after the cache invalidation, so a
    /// failed save leaves them unsent.
    /// </summary>
    private async Task<PKCertificate> replaceAsync(byte[] pfxContent, string password)
    {
        var validated = validatePfx(pfxContent, password);
        var certificate = validated.CertificateWithKey.Certificate;

        var now = timeService.GetDateNow();
        // Reading the outgoing certificate never fails the replacement. An unreadable one is
        // recorded through the flag instead.
        var (previousCertificate, previousUnreadable) = await getActiveCertificateForAuditAsync();
        var agent = businessService.AgentIfAny();
        var entry = new InstanceSignatureCertificateEntry
        {
            Pfx = pfxContent,
            ProtectedPassword = protectPassword(password),
            Certificate = certificate.EncodedValue,
            KeyEntryCount = validated.KeyEntryCount,
            ReplacedAt = now,
            ReplacedByAgentId = agent?.Id,
            ReplacedByAgentName = agent?.Name
        };

        // A fresh GUID per upload leaves earlier entry blobs in storage, where
        // ReactivateEntryAsync can find them again by GUID.
        var entryId = Guid.NewGuid();
        var entryBlobName = getEntryBlobName(entryId);
        var entryContent = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(entry));
        // The blob is written before the setting points at it, so the setting is never set to an
        // entry that has not been stored.
        await blobStorage.PutAsync(BlobStorageFolders.Certificates, entryBlobName, entryContent);

        await settingService.SetSettingAsync(Constants.Settings.InstanceSignatureCertificateEntryId, entryBlobName);

        // A new certificate has its own expiration milestones
        await settingService.SetSettingAsync(Constants.Settings.InstanceSignatureCertificateNotifiedExpirationMilestone, null);

        // getEntryIdSettingRowId only looks at rows already tracked by the context and gives
        // Guid.Empty otherwise. ListHistoryAsync queries events by the real row id, so an event
        // filed under Guid.Empty is not listed there.
        businessService.AddEntityEvent(EventTypes.InstanceSignatureCertificateReplaced,
                                       EntityTypes.Setting,
                                       getEntryIdSettingRowId() ?? Guid.Empty,
                                           subscription: SubscriptionSpecifier.Root,
                                           InstanceSignatureCertificateAuditFormatter.FormatReplacement(
                                               InstanceSignatureCertificateAuditInfo.From(certificate),
                                               entryBlobName,
                                               previousCertificate == null ? null : InstanceSignatureCertificateAuditInfo.From(previousCertificate),
                                               previousUnreadable));

        var notifications = await notifier.AddChangeNotificationsAsync(InstanceSignatureCertificateChangeKinds.Replaced, certificate);

        await dbContext.SaveChangesAsync();

        // Invalidated after the save, so the next GetOrLoadAsync resolves and loads the new entry.
        cache.Invalidate();

        notifier.Enqueue(notifications);

        logger.LogInformation("Signature certificate replaced (thumbprint {Thumbprint}, expires {ValidityEnd})",
                              InstanceSignatureCertificateAuditFormatter.FormatThumbprint(certificate.ThumbprintSHA256),
                              certificate.ValidityEnd);

        return certificate;
    }

    /// <summary>
    /// Any failure, such as a missing blob, an undecryptable password or an unparsable PFX, becomes
    /// (null, true). That way a broken current certificate never blocks replacing, reactivating or
    /// removing it.
    /// </summary>
    private async Task<(PKCertificate Certificate, bool Unreadable)> getActiveCertificateForAuditAsync()
    {
        try
        {
            var certificate = await GetManagedCertificateAsync();
            return (certificate, Unreadable: false);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Could not read the signature certificate being replaced");
            return (null, Unreadable: true);
        }
    }

    /// <summary>
    /// Records the rejection with its own SaveChangesAsync, because the failed replacement never
    /// reached its own save. Any failure while recording is only logged, so ReplaceAsync still
    /// rethrows the original error.
    /// </summary>
    private async Task auditRejectedReplacementAsync(ErrorCodes errorCode, byte[] pfxContent, string password)
    {
        logger.LogWarning("Signature certificate replacement rejected with error {ErrorCode}", errorCode);

        try
        {
            // The setting row may not be tracked in this context, so this falls back to a
            // repository lookup.
            var settingRowId = await getEntryIdSettingRowIdFromStoreAsync();
            businessService.AddEntityEvent(
                EventTypes.InstanceSignatureCertificateReplacementRejected,
                EntityTypes.Setting,
                settingRowId ?? Guid.Empty,
                    subscription: SubscriptionSpecifier.Root,
                    InstanceSignatureCertificateAuditFormatter.FormatRejection(
                        errorCode.ToString(),
                        pfxContent?.Length ?? 0,
                        tryReadAttemptedCertificate(pfxContent, password)));

            await dbContext.SaveChangesAsync();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Could not record the rejected signature certificate replacement (error {ErrorCode})", errorCode);
        }
    }

    /// <returns>Only the public part of the PFX, or null when it cannot be read</returns>
    private static InstanceSignatureCertificateAuditInfo tryReadAttemptedCertificate(byte[] pfxContent, string password)
    {
        // Uses the same empty and size bounds as validatePfx, so an empty or oversized upload is
        // never parsed just to be audited.
        if (pfxContent == null || pfxContent.Length == 0 || pfxContent.Length > MaxPfxSizeInBytes)
        {
            return null;
        }

        try
        {
            var store = Pkcs12CertificateStore.Load(pfxContent, password);
            // FirstOrDefault, unlike validatePfx, lets a PFX without a key entry give null instead
            // of throwing. Any parse failure also ends in null.
            var certificate = store.GetCertificatesWithKey().FirstOrDefault()?.Certificate;
            return certificate == null ? null : InstanceSignatureCertificateAuditInfo.From(certificate);
        }
        catch (Exception)
        {
            return null;
        }
    }

    private Guid? getEntryIdSettingRowId()
    {
        // Searches only entities already tracked by the context and never queries the database.
        return dbContext.Settings.Local.FirstOrDefault(isEntryIdSettingRow)?.Id;
    }

    private async Task<Guid?> getEntryIdSettingRowIdFromStoreAsync()
    {
        var trackedRowId = getEntryIdSettingRowId();
        if (trackedRowId != null)
        {
            return trackedRowId;
        }

        // The repository lookup is by key alone, while the tracked search in isEntryIdSettingRow
        // also requires no agent and no subscription.
        var entryIdSetting = await settingRepository.SelectByKeyAsync(Constants.Settings.InstanceSignatureCertificateEntryId.Key);
        return entryIdSetting?.Id;
    }

    /// <summary>
    /// Matches the instance-wide copy of the active-entry setting: the right key with both AgentId
    /// and SubscriptionId null.
    /// </summary>
    private static bool isEntryIdSettingRow(Setting setting)
    {
        return setting.Key == Constants.Settings.InstanceSignatureCertificateEntryId.Key
            && setting.AgentId == null
            && setting.SubscriptionId == null;
    }

    private async Task<InstanceSignatureCertificateEntry> getEntryAsync(string entryId)
    {
        // Served from the memo when this instance has already read the entry.
        if (entriesById.TryGetValue(entryId, out var cachedEntry))
        {
            return cachedEntry;
        }

        var entryContent = await blobStorage.GetIfExistsAsync(BlobStorageFolders.Certificates, entryId);
        if (entryContent == null)
        {
            // A missing entry blob uses the same Missing code as a missing configured PFX, so
            // callers cannot tell the two apart by code.
            throw exception.Api(ErrorCodes.InstanceSignatureCertificateMissing);
        }

        // Only successfully read entries are memoized. A missing blob throws above and is retried
        // from storage on the next call.
        var entry = JsonConvert.DeserializeObject<InstanceSignatureCertificateEntry>(Encoding.UTF8.GetString(entryContent));
        entriesById[entryId] = entry;
        return entry;
    }

    private async Task<byte[]> getConfiguredPfxAsync(InstanceSignatureCertificateReference reference)
    {
        var pfxContent = await blobStorage.GetIfExistsAsync(reference.BlobFolder, reference.BlobName);
        if (pfxContent == null)
        {
            throw exception.Api(ErrorCodes.InstanceSignatureCertificateMissing);
        }

        return pfxContent;
    }

    /// <summary>
    /// Catch order matters here: IncorrectPinException must come before the general catch, or a
    /// wrong password would be reported as an invalid file.
    /// </summary>
    private Pkcs12CertificateStore loadStore(byte[] pfxContent, string password)
    {
        try
        {
            return Pkcs12CertificateStore.Load(pfxContent, password);
        }
        catch (IncorrectPinException ex)
        {
            throw exception.Api(ex, ErrorCodes.InstanceSignatureCertificateIncorrectPassword);
        }
        catch (Exception ex)
        {
            throw exception.Api(ex, ErrorCodes.InstanceSignatureCertificateInvalid);
        }
    }

    /// <summary>
    /// A key can pass CanSign and still fail to sign, so a trial SHA-256 signature over the UTF-8
    /// class name is made and then discarded.
    /// </summary>
    private void assertPrivateKeyIsUsable(PKCertificateWithKey certificateWithKey)
    {
        try
        {
            var signatureCsp = certificateWithKey.PrivateKey.GetSignatureCsp(DigestAlgorithm.SHA256);
            if (!signatureCsp.CanSign)
            {
                throw exception.Api(ErrorCodes.InstanceSignatureCertificatePrivateKeyNotUsable);
            }

            signatureCsp.SignData(Encoding.UTF8.GetBytes(nameof(InstanceSignatureCertificateService)));
        }
        catch (ApiException)
        {
            // Rethrows the NotUsable error raised above unchanged, so the general catch does not
            // wrap it a second time.
            throw;
        }
        catch (Exception ex)
        {
            throw exception.Api(ex, ErrorCodes.InstanceSignatureCertificatePrivateKeyNotUsable);
        }
    }

    /// <summary>
    /// Truncated to whole seconds: a recheck interval of 90.9 seconds reports 90.
    /// </summary>
    public int PropagationDelayInSeconds => (int)cache.RecheckInterval.TotalSeconds;

    /// <summary>
    /// Runs the full validatePfx checks, which throw on failure, and then adds warnings. Nothing is
    /// stored or activated.
    /// </summary>
    public InstanceSignatureCertificateValidationModel Validate(byte[] pfxContent, string password)
    {
        var validated = validatePfx(pfxContent, password);
        var certificate = validated.CertificateWithKey.Certificate;

        // Whole days rounded down: a ValidityEnd 10.6 days after now gives 10.
        var daysUntilExpiration = (int)Math.Floor((certificate.ValidityEnd - timeService.GetDateNow()).TotalDays);
        var warnings = new List<InstanceSignatureCertificateValidationWarnings>();
        if (daysUntilExpiration < ExpiresSoonThresholdInDays)
        {
            warnings.Add(InstanceSignatureCertificateValidationWarnings.ExpiresSoon);
        }

        if (validated.KeyEntryCount > 1)
        {
            // Only the first key entry is used, which may not be the one the administrator expects
            warnings.Add(InstanceSignatureCertificateValidationWarnings.MultipleKeyEntries);
        }

        return new InstanceSignatureCertificateValidationModel
        {
            Certificate = toCertificateInfoModel(certificate),
            DaysUntilExpiration = daysUntilExpiration,
            KeyEntryCount = validated.KeyEntryCount,
            Warnings = warnings
        };
    }

    /// <summary>
    /// Turns the GUID into a blob name, loads the entry and decodes its stored public part; the
    /// password is not needed. IsActive compares blob names with the setting, and holder data is
    /// best effort.
    /// </summary>
    public async Task<InstanceSignatureCertificateDetailsModel> GetEntryDetailsAsync(Guid entryGuid)
    {
        var entryId = getEntryBlobName(entryGuid);
        var entry = await getEntryAsync(entryId);
        var certificate = PKCertificate.Decode(entry.Certificate);

        var activeEntryId = await settingService.GetValueAsync<string>(Constants.Settings.InstanceSignatureCertificateEntryId);
        (string holderIdentifier, string companyIdentifier, string companyName) = getHolderData(certificate);

        return new InstanceSignatureCertificateDetailsModel
        {
            EntryId = entryGuid,
            SubjectDisplayName = certificate.SubjectDisplayName,
            SubjectName = certificate.SubjectName?.ToString(),
            IssuerDisplayName = certificate.IssuerDisplayName,
            SerialNumber = certificate.SerialNumber.ToString("X"),
            ThumbprintSha256 = InstanceSignatureCertificateAuditFormatter.FormatThumbprint(certificate.ThumbprintSHA256),
            ValidityStart = certificate.ValidityStart,
            ValidityEnd = certificate.ValidityEnd,
            HolderName = certificate.PkiBrazil?.Responsavel ?? certificate.SubjectDisplayName,
            HolderIdentifier = holderIdentifier,
            CompanyName = companyName,
            CompanyIdentifier = companyIdentifier,
            EmailAddress = certificate.EmailAddress,
            UploadDate = entry.ReplacedAt,
            UploadedByName = entry.ReplacedByAgentName,
            IsActive = entryId == activeEntryId,
            IsExpired = certificate.ValidityEnd <= timeService.GetDateNow(),
            PublicPartBase64 = Convert.ToBase64String(certificate.EncodedValue)
        };
    }

    /// <summary>
    /// The uploads and reactivations of managed entries, newest first, from the audit events of the active entry
    /// setting; each names its entry, the new certificate's thumbprint and whether that entry is the active one.
    /// </summary>
    public async Task<List<InstanceSignatureCertificateHistoryItemModel>> ListHistoryAsync()
    {
        // With no setting row there are no audit events to read, so the result is an empty list.
        var settingRowId = await getEntryIdSettingRowIdFromStoreAsync();
        if (settingRowId == null)
        {
            return [];
        }

        // Only upload and reactivation events are listed, not removals or rejected replacements.
        var events = await eventRepository.SelectByEntityAsync(EntityTypes.Setting, settingRowId.Value,
            [EventTypes.InstanceSignatureCertificateReplaced, EventTypes.InstanceSignatureCertificateReactivated]);
        var activeEntryId = await settingService.GetValueAsync<string>(Constants.Settings.InstanceSignatureCertificateEntryId);

        var items = new List<InstanceSignatureCertificateHistoryItemModel>();
        // Newest first. Events with the same date are ordered by Id, descending.
        foreach (var ev in events.OrderByDescending(e => e.Date).ThenByDescending(e => e.Id))
        {
            // Events whose details yield no entry id are skipped rather than listed with a blank
            // entry.
            var entryId = InstanceSignatureCertificateAuditFormatter.ParseEntryId(ev.Details);
            if (entryId == null)
            {
                continue;
            }

            DateTimeOffset? replacedAt = null;
            try
            {
                // Because of the entriesById memo, an entry that appears in several events is read
                // from storage at most once per instance.
                replacedAt = (await getEntryAsync(entryId)).ReplacedAt;
            }
            catch (Exception ex)
            {
                // An entry whose file is gone or unreadable is listed without its upload time.
                logger.LogInformation(ex, "Could not read the signature certificate entry {EntryId}", entryId);
            }

            // getEntryGuid throws a FormatException when the parsed id does not have the prefix +
            // GUID + ".json" shape. That call sits outside the try above.
            items.Add(new InstanceSignatureCertificateHistoryItemModel
            {
                Id = ev.Id,
                EntryId = getEntryGuid(entryId),
                Action = ev.Type == EventTypes.InstanceSignatureCertificateReactivated
                    ? InstanceSignatureCertificateHistoryActions.Reactivated
                    : InstanceSignatureCertificateHistoryActions.Uploaded,
                Date = ev.Date,
                AgentName = ev.AgentName,
                ThumbprintSha256 = InstanceSignatureCertificateAuditFormatter.ParseNewThumbprint(ev.Details),
                IsActive = entryId == activeEntryId,
                ReplacedAt = replacedAt,
            });
        }
        return items;
    }

    /// <summary>
    /// The identifier handler is inferred from the certificate itself. Any failure yields three
    /// nulls and is logged at information level, so the details view still renders.
    /// </summary>
    private (string HolderIdentifier, string CompanyIdentifier, string CompanyName) getHolderData(PKCertificate certificate)
    {
        try
        {
            var identifierHandler = identifierHandlerProvider.InferFromCertificate(certificate);
            (string companyIdentifier, string companyName) = identifierHandler.GetCompanyInfoFromPkCertificate(certificate);
            return (identifierHandler.GetIdentifierFromPkCertificate(certificate), companyIdentifier, companyName);
        }
        catch (Exception ex)
        {
            logger.LogInformation(ex, "Could not read holder data from the signature certificate {Thumbprint}",
                                  InstanceSignatureCertificateAuditFormatter.FormatThumbprint(certificate.ThumbprintSHA256));
            return (null, null, null);
        }
    }

    /// <summary>
    /// Rejects the active entry with AlreadyActive. It then re-validates the stored PFX against the
    /// current time, so an entry that has expired since upload is refused with Expired, and an
    /// undecryptable password with KeyRejected. The audit event and notifications are added before
    /// setActiveEntryAsync saves, and the notifications are enqueued after it.
    /// </summary>
    public async Task<PKCertificate> ReactivateEntryAsync(Guid entryGuid)
    {
        var entryId = getEntryBlobName(entryGuid);
        var activeEntryId = await settingService.GetValueAsync<string>(Constants.Settings.InstanceSignatureCertificateEntryId);
        if (entryId == activeEntryId)
        {
            throw exception.Api(ErrorCodes.InstanceSignatureCertificateAlreadyActive);
        }

        var entry = await getEntryAsync(entryId);
        var validated = validatePfx(entry.Pfx, unprotectPassword(entry.ProtectedPassword));
        var certificate = validated.CertificateWithKey.Certificate;

        // Read before setActiveEntryAsync changes the setting, so the audit names the certificate
        // being displaced.
        var (previousCertificate, previousUnreadable) = await getActiveCertificateForAuditAsync();
        businessService.AddEntityEvent(
            EventTypes.InstanceSignatureCertificateReactivated,
            EntityTypes.Setting,
            await getEntryIdSettingRowIdFromStoreAsync() ?? Guid.Empty,
            subscription: SubscriptionSpecifier.Root,
            InstanceSignatureCertificateAuditFormatter.FormatReplacement(
                InstanceSignatureCertificateAuditInfo.From(certificate),
                entryId,
                previousCertificate == null ? null : InstanceSignatureCertificateAuditInfo.From(previousCertificate),
                previousUnreadable));

        var notifications = await notifier.AddChangeNotificationsAsync(InstanceSignatureCertificateChangeKinds.Reactivated, certificate);

        await setActiveEntryAsync(entryId);

        notifier.Enqueue(notifications);

        logger.LogInformation("Signature certificate entry {EntryId} reactivated (thumbprint {Thumbprint}, expires {ValidityEnd})",
                              entryId,
                              InstanceSignatureCertificateAuditFormatter.FormatThumbprint(certificate.ThumbprintSHA256),
                              certificate.ValidityEnd);

        return certificate;
    }

    /// <summary>
    /// Does nothing when no entry is active. It records the removal with the blob name and clears
    /// the setting to null. Resolution then falls back to the configured certificate, if it is
    /// enabled and the flag is set, or to nothing. The entry blob stays in storage.
    /// </summary>
    public async Task RemoveActiveEntryAsync()
    {
        var activeEntryId = await settingService.GetValueAsync<string>(Constants.Settings.InstanceSignatureCertificateEntryId);
        if (string.IsNullOrEmpty(activeEntryId))
        {
            return;
        }

        var (removedCertificate, removedUnreadable) = await getActiveCertificateForAuditAsync();
        businessService.AddEntityEvent(
            EventTypes.InstanceSignatureCertificateRemoved,
            EntityTypes.Setting,
            await getEntryIdSettingRowIdFromStoreAsync() ?? Guid.Empty,
            subscription: SubscriptionSpecifier.Root,
            InstanceSignatureCertificateAuditFormatter.FormatRemoval(
                removedCertificate == null ? null : InstanceSignatureCertificateAuditInfo.From(removedCertificate),
                activeEntryId,
                removedUnreadable));

        var notifications = await notifier.AddChangeNotificationsAsync(InstanceSignatureCertificateChangeKinds.Removed);

        await setActiveEntryAsync(null);

        notifier.Enqueue(notifications);

        logger.LogInformation("Signature certificate entry {EntryId} is no longer in use", activeEntryId);
    }

    /// <returns>The active certificate, when its stored password can no longer be decrypted</returns>
    public async Task<PKCertificate> GetActiveCertificateIfPasswordCannotBeDecryptedAsync()
    {
        // Returns null when no managed entry is active or when the password still unprotects. Only
        // a CryptographicException, as Data Protection raises when the protecting key can no
        // longer be used, returns the stored public part. Other failures, such as a missing blob,
        // propagate.
        var activeEntryId = await settingService.GetValueAsync<string>(Constants.Settings.InstanceSignatureCertificateEntryId);
        if (string.IsNullOrEmpty(activeEntryId))
        {
            return null;
        }

        var entry = await getEntryAsync(activeEntryId);
        try
        {
            dataProtector.Unprotect(entry.ProtectedPassword);
            return null;
        }
        catch (CryptographicException)
        {
            return PKCertificate.Decode(entry.Certificate);
        }
    }

    /// <summary>
    /// Also clears the notified expiration milestone, as replaceAsync does. It saves and then
    /// invalidates the cache, so the cache never reloads from a setting that has not been saved.
    /// </summary>
    private async Task setActiveEntryAsync(string entryId)
    {
        await settingService.SetSettingAsync(Constants.Settings.InstanceSignatureCertificateEntryId, entryId);
        await settingService.SetSettingAsync(Constants.Settings.InstanceSignatureCertificateNotifiedExpirationMilestone, null);

        await dbContext.SaveChangesAsync();

        cache.Invalidate();
    }

    /// <summary>
    /// The GUID uses its default hyphenated form, 36 characters, giving a 72-character name: 31 for
    /// the prefix, 36 for the GUID and 5 for ".json".
    /// </summary>
    private static string getEntryBlobName(Guid entryGuid)
    {
        return $"{EntryBlobNamePrefix}{entryGuid}.json";
    }

    private Guid getEntryGuid(string entryId)
    {
        // The inverse of getEntryBlobName: for a 72-character name it takes the 36 characters
        // starting at index 31.
        var entryGuidText = entryId.Substring(EntryBlobNamePrefix.Length, entryId.Length - EntryBlobNamePrefix.Length - ".json".Length);
        return Guid.Parse(entryGuidText);
    }

    /// <summary>
    /// The summary used by Validate: identity, thumbprint and validity only, with no holder or
    /// upload data.
    /// </summary>
    private static InstanceSignatureCertificateInfoModel toCertificateInfoModel(PKCertificate certificate)
    {
        return new InstanceSignatureCertificateInfoModel
        {
            SubjectDisplayName = certificate.SubjectDisplayName,
            IssuerDisplayName = certificate.IssuerDisplayName,
            SerialNumber = certificate.SerialNumber.ToString("X"),
            ThumbprintSha256 = InstanceSignatureCertificateAuditFormatter.FormatThumbprint(certificate.ThumbprintSHA256),
            ValidityStart = certificate.ValidityStart,
            ValidityEnd = certificate.ValidityEnd
        };
    }

    /// <summary>
    /// The order of checks sets which error a caller sees first. Empty content gives Invalid and
    /// content over 256 KiB gives TooLarge; then the PFX is parsed, and no key entry gives
    /// NotFound. The validity window (start &lt;= now &lt; end) gives Expired, followed by the key
    /// usage and algorithm checks and finally the trial signature. Only the first key entry is
    /// checked; the rest are just counted.
    /// </summary>
    private ValidatedPfx validatePfx(byte[] pfxContent, string password)
    {
        if (pfxContent == null || pfxContent.Length == 0)
        {
            throw exception.Api(ErrorCodes.InstanceSignatureCertificateInvalid);
        }

        if (pfxContent.Length > MaxPfxSizeInBytes)
        {
            throw exception.Api(ErrorCodes.InstanceSignatureCertificateTooLarge, new { maxSizeInBytes = MaxPfxSizeInBytes, maxSizeInKiB = MaxPfxSizeInBytes / 1024 });
        }

        var store = loadStore(pfxContent, password);
        var certificatesWithKey = store.GetCertificatesWithKey();
        if (certificatesWithKey.Count == 0)
        {
            throw exception.Api(ErrorCodes.InstanceSignatureCertificateNotFound);
        }

        var certificateWithKey = certificatesWithKey.First();
        var certificate = certificateWithKey.Certificate;

        var now = timeService.GetDateNow();
        if (certificate.ValidityStart > now || certificate.ValidityEnd <= now)
        {
            throw exception.Api(ErrorCodes.InstanceSignatureCertificateExpired, new { validityStart = certificate.ValidityStart, validityEnd = certificate.ValidityEnd });
        }

        assertKeyIsAllowed(certificate);

        assertPrivateKeyIsUsable(certificateWithKey);

        return new ValidatedPfx
        {
            CertificateWithKey = certificateWithKey,
            KeyEntryCount = certificatesWithKey.Count
        };
    }

    /// <summary>
    /// The X509Certificate2 is built from the encoded public certificate only. It is disposed,
    /// along with the RSA key, at the end of the method.
    /// </summary>
    private void assertKeyIsAllowed(PKCertificate certificate)
    {
        using var x509Certificate = new X509Certificate2(certificate.EncodedValue);

        // Certificates that restrict the key usage to something other than signing and non-repudiation
        // cannot produce valid digital signatures
        var keyUsageExtension = x509Certificate.Extensions.OfType<X509KeyUsageExtension>().FirstOrDefault();
        // A missing key-usage extension passes. A present one must include NonRepudiation or
        // DigitalSignature: one that allows only KeyEncipherment is refused, and its flags are
        // included in the error.
        if (keyUsageExtension != null
            && (keyUsageExtension.KeyUsages & (X509KeyUsageFlags.NonRepudiation | X509KeyUsageFlags.DigitalSignature)) == 0)
        {
            throw exception.Api(ErrorCodes.InstanceSignatureCertificateKeyUsageNotAllowed, keyUsageExtension.KeyUsages.ToString());
        }

        using var rsaPublicKey = x509Certificate.GetRSAPublicKey();
        // GetRSAPublicKey gives null for non-RSA keys such as ECDSA. The error then names the key
        // algorithm's OID by friendly name, or by dotted value when it has none.
        if (rsaPublicKey == null)
        {
            throw exception.Api(ErrorCodes.InstanceSignatureCertificateKeyNotAllowed, x509Certificate.PublicKey.Oid.FriendlyName ?? x509Certificate.PublicKey.Oid.Value);
        }

        if (rsaPublicKey.KeySize < MinRsaKeySizeInBits)
        {
            throw exception.Api(ErrorCodes.InstanceSignatureCertificateKeyTooSmall, new { keySize = rsaPublicKey.KeySize, minKeySize = MinRsaKeySizeInBits });
        }
    }

    private string protectPassword(string password)
    {
        // A null password is stored as an empty string, so unprotecting it later returns "" rather
        // than null.
        return dataProtector.Protect(password ?? string.Empty);
    }

    private string unprotectPassword(string protectedPassword)
    {
        try
        {
            return dataProtector.Unprotect(protectedPassword);
        }
        catch (CryptographicException ex)
        {
            // Only decryption failures map to KeyRejected; any other exception propagates as it
            // is.
            throw exception.Api(ex, ErrorCodes.InstanceSignatureCertificateKeyRejected);
        }
    }

    /// <summary>
    /// Carries the first key entry that validatePfx checked, together with the total count, to
    /// Validate, replaceAsync and ReactivateEntryAsync.
    /// </summary>
    private class ValidatedPfx
    {
        public PKCertificateWithKey CertificateWithKey { get; set; }
        public int KeyEntryCount { get; set; }
    }
}
