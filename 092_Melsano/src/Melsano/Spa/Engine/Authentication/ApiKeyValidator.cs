/*
 * Checks an API key against stored application keys and returns the owning application's id, or
 * null for a malformed, unknown, hashless or mismatching key. The key is split into an id and a
 * secret part, the stored hash for that id is looked up, optionally through an in-memory cache,
 * and the secret is verified with the injected hasher. When the hasher reports that a rehash is
 * needed, the stored hash is replaced and saved, but a failure there is only logged and the key is
 * still accepted. Every rejection is logged at information level with the key id, never the
 * secret.
 */
using Melsano.Spa.Engine.Configuration;
using Melsano.Spa.Engine.Entities;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;


namespace Melsano.Spa.Engine.Authentication;

public class ApiKeyValidator<
    TEntitiesRepository,
    TAppDbContext,
    TSubscription,
    TAgent,
    TUser,
    TApplication,
    TSubscriptionAccess,
    TApplicationKey,
    TAuthorizationData,
    TRootAuthorizationData,
    TEventTypes,
    TEntityTypes,
    TRoles,
    TRootRoles
>
    : IApiKeyValidator
    where TEntitiesRepository : EngineEntitiesRepository<TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TAppDbContext : EngineDbContext<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TSubscription : EngineSubscription, ISubscription
    where TAgent : class, IAgent<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>
    where TUser : class, TAgent, IUser<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TApplication : class, TAgent, IApplication<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TSubscriptionAccess : EngineSubscriptionAccess<TSubscription, TRoles>, new()
    where TApplicationKey : EngineApplicationKey<TSubscription, TAgent, TApplication, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TAuthorizationData : Api.Authorization.EngineAuthorizationData<TRoles>, new()
    where TRootAuthorizationData : Api.Authorization.EngineRootAuthorizationData<TRootRoles>, new() {

    private TEntitiesRepository entitiesRepository;
    private IApiKeyHasher apiKeyHasher;
    private IMemoryCache memoryCache;
    private IOptions<GeneralConfig> generalConfig;

    private readonly ILogger logger;

    public ApiKeyValidator(
        ILogger<ApiKeyValidator<TEntitiesRepository, TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>> logger,
        TEntitiesRepository entitiesRepository,
        IApiKeyHasher apiKeyHasher,
        IMemoryCache memoryCache,
        IOptions<GeneralConfig> generalConfig) {

        this.entitiesRepository = entitiesRepository;
        this.apiKeyHasher = apiKeyHasher;
        this.memoryCache = memoryCache;
        this.generalConfig = generalConfig;
        this.logger = logger;
    }

    // Throws on a null key; an empty or malformed key yields null rather than an exception.
    public async Task<Guid?> ValidateAsync(string apiKey) {
        ArgumentNullException.ThrowIfNull(apiKey);

        // Parse the structured API key
        if (!StructuredApiKey.TryParse(apiKey, out var decodedKey)) {
            logger.LogInformation("Bad API key");
            return null;
        }

        // Find application key in database
        var (appId, keyHash) = await getApplicationKeyAsync(decodedKey.Id);
        if (appId == null) {
            logger.LogInformation("API key not found: {DecodedKeyId}", decodedKey.Id);
            return null;
        }
        // A row with an application but no hash cannot be verified, so it is rejected even though
        // the id exists.
        if (keyHash == null) {
            logger.LogInformation("Key has no hash: {DecodedKeyId} (public key?)", decodedKey.Id);
            return null;
        }

        // Verify key's authenticity
        var hashResult = apiKeyHasher.VerifyHashedKey(keyHash, decodedKey.SubKey);
        if (hashResult == PasswordVerificationResult.Failed) {
            logger.LogInformation("API key mismatch: {DecodedKeyId}", decodedKey.Id);
            return null;
        }

        // Check if we need to rehash the key
        if (hashResult == PasswordVerificationResult.SuccessRehashNeeded) {
            logger.LogDebug("Re-hashing API key: {DecodedKeyId}", decodedKey.Id);
            try {
                var entity = await entitiesRepository.GetRequiredApplicationKeyAsync(decodedKey.Id);
                entity.Hash = apiKeyHasher.HashKey(decodedKey.SubKey);
                await entitiesRepository.SaveChangesAsync();
            } catch (Exception ex) {
                logger.LogError(ex, "Error while re-hashing API key {ApiKeyId}", decodedKey.Id);
            }
        }

        return appId;
    }

    /// <summary>
    /// Gets the ApplicationId and Hash for the given key Id.
    /// This method is cached to reduce load on the database when caching is enabled.
    /// </summary>
    private async Task<(Guid? ApplicationId, string? Hash)> getApplicationKeyAsync(Guid id) {
        // A zero or negative duration turns caching off entirely and every call goes to the
        // database.
        var cacheDuration = generalConfig.Value.ApplicationKeyCacheDuration;

        if (cacheDuration <= TimeSpan.Zero) {
            return await fetchApplicationKeyAsync(id);
        }

        // The cache stores the Task, so concurrent callers for the same id share one fetch; a
        // faulted Task is removed so the next call fetches again. Misses are cached too, so a newly created
        // key can be rejected for up to the cache duration.
        try {
            // Cache entries are keyed per key id, e.g. "ApplicationKey:" followed by the Guid, and
            // expire a fixed duration after creation regardless of use.
            return await memoryCache.GetOrCreate(
                $"ApplicationKey:{id}",
                entry => {
                    entry.SetAbsoluteExpiration(cacheDuration);
                    return fetchApplicationKeyAsync(id);
                }
            );
        } catch {
            memoryCache.Remove($"ApplicationKey:{id}");
            throw;
        }
    }

    // Returns (null, null) when no key row has this id, which the caller reports as "not found".
    private async Task<(Guid? ApplicationId, string? Hash)> fetchApplicationKeyAsync(Guid id) {
        var key = await entitiesRepository.ApplicationKeys.FirstOrDefaultAsync(k => k.Id == id);
        return (key?.ApplicationId, key?.Hash);
    }
}
