/*
 * Queries holder types belonging to a certification authority and looks up single holder types by
 * id or code. The "full" lookups start from selectFull, which eager-loads the allowed certificate
 * types and their CertificateType; the "simple" ones load the holder type row alone.
 * SelectFullByCodeAsync scopes its code lookup to the certification authority of the current
 * request subscription, resolved through SubscriptionCache: a registration authority maps to its
 * CertificationAuthorityId, a certification authority to its own Id. Code lookups compare the
 * DbNormalize form of the input with NormalizedCode.
 */
using Melsano.Spa.Engine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.HolderType;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Microsoft.EntityFrameworkCore;

namespace Melsano.AmpliaRegNg.Site.Business.Repositories;

public class HolderTypeRepository
{
    private readonly AppDbContext dbContext;
    private readonly RequestContext requestContext;
    private readonly SubscriptionCache subscriptionCache;

    public HolderTypeRepository(AppDbContext dbContext, RequestContext requestContext, SubscriptionCache subscriptionCache)
    {
        this.dbContext = dbContext;
        this.requestContext = requestContext;
        this.subscriptionCache = subscriptionCache;
    }

    public async Task<List<HolderType>> ListByCAAsync(CertificationAuthority certificationAuthority, HolderTypeListParameters searchParams = null)
    {
        IQueryable<HolderType> query = dbContext.HolderTypes.Where(ht => ht.CertificationAuthorityId == certificationAuthority.Id);

        if (searchParams != null)
        {
            if (!string.IsNullOrEmpty(searchParams.Name))
            {
                // This is a substring match on the normalized name; a null or empty Name skips the
                // filter entirely.
                query = query.Where(ht => ht.NormalizedName.Contains(searchParams.Name.DbNormalize()));
            }
            if (!string.IsNullOrEmpty(searchParams.Code))
            {
                query = query.Where(ht => ht.NormalizedCode.Contains(searchParams.Code.DbNormalize()));
            }

            // When IsDisabled is null, enabled and disabled types are both returned.
            if (searchParams.IsDisabled.HasValue)
            {
                query = query.Where(ht => ht.IsDisabled == searchParams.IsDisabled.Value);
            }
        }
        // Ordering by normalized name applies in every case, including when searchParams is null.
        query = query.OrderBy(ht => ht.NormalizedName);

        return await query.ToListAsync();
    }

    /// <summary>
    /// Shared base query for the "full" lookups, so both return the same related data.
    /// </summary>
    IQueryable<HolderType> selectFull()
    {
        return dbContext.HolderTypes
            .Include(ht => ht.AllowingCertificateTypes)
            .ThenInclude(act => act.CertificateType);
    }

    public Task<HolderType> SelectFullByIdAsync(Guid id)
    {
        return selectFull().Where(ht => ht.Id == id)
            .FirstOrDefaultAsync();
    }

    public async Task<HolderType> SelectFullByCodeAsync(string code)
    {
        // A missing or root subscription is rejected with SubscriptionInvalid before any query
        // runs, since the lookup needs a non-root subscription to find the authority to scope by.
        if (!requestContext.RequestSubscription.HasValue || requestContext.RequestSubscription.Value.IsRoot)
        {
            throw new ApiException(ErrorCodes.SubscriptionInvalid, "Request subscription is required for selecting holder type by code");
        }

        var query = selectFull()
            .Where(ht => ht.NormalizedCode == code.DbNormalize());

        // Any cached subscription that is neither a registration nor a certification authority
        // ends in an ArgumentException.
        switch (await subscriptionCache.GetAsync(requestContext.RequestSubscription.Value.NormalSubscriptionId))
        {
            case RegistrationAuthority ra:
                query = query.Where(ht => ht.CertificationAuthorityId == ra.CertificationAuthorityId);
                break;
            case CertificationAuthority ca:
                query = query.Where(ht => ht.CertificationAuthorityId == ca.Id);
                break;
            default:
                throw new ArgumentException("Invalid subscription");
        }

        // Unlike SelectSimpleByIdRequiredAsync, no match yields null here rather than an
        // exception.
        var holderType = await query.FirstOrDefaultAsync();
            
        return holderType;
    }

    public Task<HolderType> SelectSimpleByIdAsync(Guid id)
    {
        return dbContext.HolderTypes
            .Where(ht => ht.Id == id)
            .FirstOrDefaultAsync();
    }
    
    /// <summary>
    /// Throws a plain Exception, not an ApiException, when the id does not exist.
    /// </summary>
    public async Task<HolderType> SelectSimpleByIdRequiredAsync(Guid id)
    {
        return await SelectSimpleByIdAsync(id) 
               ?? throw new Exception($"Holder type not found: {id}");
    }
    
    public Task<HolderType> SelectSimpleByCodeAsync(string code, Guid certificationAuthorityId)
    {
        return dbContext.HolderTypes
            .Where(ht => ht.CertificationAuthorityId == certificationAuthorityId
                         && ht.NormalizedCode == code.DbNormalize())
            .OrderBy(ht => ht.IsDisabled ? 1 : 0)
            .FirstOrDefaultAsync();
    }
}
