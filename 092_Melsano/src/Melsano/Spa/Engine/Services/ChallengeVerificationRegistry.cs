/*
 * Records which challenge nonces have already been verified, so that a nonce can be accepted only
 * once. Only a digest of each nonce is stored, in the VerifiedChallenges table of the injected
 * database context. GetHasBeenVerifiedAsync checks and records in one call.
 * PeekHasBeenVerifiedAsync only checks.
 */
using Melsano.Spa.Api.Authorization;
using Melsano.Spa.Engine.Entities;
using Microsoft.EntityFrameworkCore;

namespace Melsano.Spa.Engine.Services;

public class ChallengeVerificationRegistry<TEntitiesRepository,
    TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    (TAppDbContext dbContext) : IChallengeVerificationRegistry
    where TEntitiesRepository : EngineEntitiesRepository<TAppDbContext, TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TAppDbContext : EngineDbContext<TSubscription, TAgent, TUser, TApplication, TSubscriptionAccess, TApplicationKey, TAuthorizationData, TRootAuthorizationData, TEventTypes, TEntityTypes, TRoles, TRootRoles>
    where TSubscription : EngineSubscription, ISubscription
    where TAgent : class, IAgent<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>
    where TUser : class, TAgent, IUser<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TApplication : class, TAgent, IApplication<TSubscription, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TSubscriptionAccess : EngineSubscriptionAccess<TSubscription, TRoles>, new()
    where TApplicationKey : EngineApplicationKey<TSubscription, TAgent, TApplication, TSubscriptionAccess, TEntityTypes, TRoles, TRootRoles>, new()
    where TAuthorizationData : EngineAuthorizationData<TRoles>, new()
    where TRootAuthorizationData : EngineRootAuthorizationData<TRootRoles>, new()
{
    public async Task<bool> GetHasBeenVerifiedAsync(byte[] nonce)
    {
        // The lookup and the stored row use the digest, so the raw nonce bytes are never written
        // to the database.
        var nonceDigest = EngineUtil.ComputeContentDigest(nonce);
        // The first call for a given nonce returns false and stores it. Every later call with the
        // same bytes returns true.
        if (await dbContext.VerifiedChallenges.AnyAsync(c => c.NonceDigest == nonceDigest))
            return true;
        dbContext.VerifiedChallenges.Add(new VerifiedChallenge { DateVerified = DateTimeOffset.Now, NonceDigest = nonceDigest });
        // SaveChangesAsync saves every pending change tracked by this context, not only the new
        // VerifiedChallenge row.
        await dbContext.SaveChangesAsync();
        return false;
    }
    
    
    // This runs the same lookup as GetHasBeenVerifiedAsync but adds no row, so repeated calls
    // never change the result.
    public async Task<bool> PeekHasBeenVerifiedAsync(byte[] nonce)
    {
        var nonceDigest = EngineUtil.ComputeContentDigest(nonce);
        if (await dbContext.VerifiedChallenges.AnyAsync(c => c.NonceDigest == nonceDigest))
            return true;
        return false;
    }
}
