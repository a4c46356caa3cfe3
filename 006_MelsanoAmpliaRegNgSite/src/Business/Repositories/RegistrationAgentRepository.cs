/*
 * Reads registration agents from the EF Core context, loading their user, registration authority
 * and related data for searches and single lookups. QueryWithParams builds one filtered, ordered
 * query. SelectPaginatedAsync counts and pages that query, and SelectByParamsAsync loads it in
 * full. Lookups by user and registration authority pair share a private base query: the "Required"
 * variants throw when nothing is found, and the "Active" variants add an activity filter. Lookups
 * by id load the full navigation set and throw ApiException when the agent is missing or inactive.
 */
using System;
using System.Threading.Tasks;
using Melsano.Spa.Api;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Melsano.Spa.Engine;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.RegistrationAgents;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.AmpliaRegNg.Site.Classes;
using System.Collections.Generic;
using System.Linq.Expressions;
using Melsano.Spa.Engine.Entities;

namespace Melsano.AmpliaRegNg.Site.Business.Repositories;

public partial class RegistrationAgentRepository
{
    private readonly AppDbContext dbContext;
    private readonly ModelConverter mc;

    public RegistrationAgentRepository(AppDbContext dbContext, ModelConverter mc)
    {
        this.dbContext = dbContext;
        this.mc = mc;
    }

    public async Task<PaginatedSearchResponse<RegistrationAgentInfo>> SelectPaginatedAsync(RegistrationAgentSearchParams searchParams, Authority? authority)
    {
        var query = QueryWithParams(searchParams, authority);

        // The count runs on the filtered query before paging, so it is the total number of
        // matches, not the page size; this takes a separate database round trip.
        var count = await query.CountAsync();
        // Paging follows the order set by QueryWithParams; for example Offset 20 with Limit 10
        // returns matches 21 to 30.
        var list = await query
            .Skip(searchParams.Offset)
            .Take(searchParams.Limit)
            .ToListAsync();
        var listInfo = list.Select(rau => mc.ToInfo(rau));

        return new PaginatedSearchResponse<RegistrationAgentInfo>(listInfo, count);
    }
    
    /// <summary>
    /// Each filter is added only when its parameter is set, so empty search params return every
    /// agent, limited only by authority when one is given.
    /// </summary>
    public IQueryable<RegistrationAgent> QueryWithParams(RegistrationAgentSearchParams searchParams, 
        Authority? authority)
    {
        var query = dbContext.RegistrationAgents
            .Include(rau => rau.User)
            .Include(rau => rau.RegistrationAuthority)
            .Include(rau => rau.RegistrationAuthority.CertificationAuthority)
            .Include(rau => rau.ServicePlace)
            .AsQueryable();

        // A null authority adds no authority restriction at all.
        if (authority != null)
        {
            query = query.WithAuthority(authority);
        }
        
        if (!string.IsNullOrEmpty(searchParams.Name))
        {
            // The search term goes through DbNormalize before a substring match against
            // NormalizedName.
            query = query.Where(rau => rau.User.NormalizedName.Contains(searchParams.Name.DbNormalize()));
        }
        if (!string.IsNullOrEmpty(searchParams.Identifier))
        {
            query = query.Where(rau => rau.User.NormalizedIdentifier.Contains(searchParams.Identifier.DbNormalize()));
        }

        if (searchParams.StartDate != null)
        {
            // StartDate is inclusive and EndDate exclusive, and both are compared as UTC DateTime
            // values taken from the offset values.
            query = query.Where(rau => rau.CreationDateUtc >= searchParams.StartDate.Value.UtcDateTime);
        }
        if (searchParams.EndDate != null)
        {
            query = query.Where(rau => rau.CreationDateUtc < searchParams.EndDate.Value.UtcDateTime);
        }

        // The pattern requires a non-null list with at least one element, so an empty status list
        // means no status filter.
        if (searchParams.Status is { Count: > 0 })
        {
            // The codes sequence is used by Contains inside the query expression, where it is
            // matched against StatusCode.
            var statusCodes = searchParams.Status.Select(it => it.GetCode());
            query = query.Where(rau => statusCodes.Contains(rau.StatusCode));
        }

        if (searchParams.IssueType != null)
        {
            // Any IssueType value other than these two cases adds no filter.
            switch (searchParams.IssueType)
            {
                case IssueTypes.Presential:
                    query = query.Where(q => q.AllowPresentialIssue);
                    break;
                case IssueTypes.VideoConference:
                    query = query.Where(q => q.AllowVideoConferenceIssue);
                    break;
            }
        }

        if (searchParams.ServicePlaceId != null)
        {
            query = query.Where(rau => rau.ServicePlaceId == searchParams.ServicePlaceId);
        }
        
        if (searchParams.FraudPrevention != null)
        {
            query = query.Where(rau => rau.FraudPrevention == searchParams.FraudPrevention.Value);
        }

        // Ordering is always by normalized user name, with searchParams.Order passed to the
        // two-argument OrderBy extension.
        return query.OrderBy(rau => rau.User.NormalizedName, searchParams.Order);
    }
    
    public async Task<List<RegistrationAgent>> SelectByParamsAsync(RegistrationAgentSearchParams searchParams, Authority? authority)
    {
        // This also loads ReportTransactions and returns every match, with no paging.
        return await QueryWithParams(searchParams, authority).Include(rau => rau.ReportTransactions).ToListAsync();
    }

    /// <summary>
    /// The base query loads User and RegistrationAuthority but not ServicePlace or
    /// CertificationAuthority.
    /// </summary>
    private IQueryable<RegistrationAgent> queryByUserAndSubscription(Guid userId, Guid registrationAuthorityId)
        => dbContext.RegistrationAgents
            .Include(rau => rau.User)
            .Include(rau => rau.RegistrationAuthority)
            .Where(rau => rau.UserId == userId && rau.RegistrationAuthorityId == registrationAuthorityId);

    public async Task<RegistrationAgent?> SelectByUserAndSubscriptionAsync(Guid userId, Guid registrationAuthorityId)
    {
        // The query has no ordering, so if several rows match, which one is returned is not fixed.
        return await queryByUserAndSubscription(userId, registrationAuthorityId).FirstOrDefaultAsync();
    }
    
    public async Task<RegistrationAgent> SelectRequiredByUserAndSubscriptionAsync(Guid userId, Guid registrationAuthorityId)
    {
        var agent = await SelectByUserAndSubscriptionAsync(userId, registrationAuthorityId);
        // When no row exists, this throws a general Exception rather than an ApiException.
        return agent ?? throw new Exception($"User {userId} is not registered as a registration agent on RA {registrationAuthorityId}");
    }

    public async Task<RegistrationAgent?> SelectActiveByUserAndSubscriptionAsync(Guid userId, Guid registrationAuthorityId)
    {
        // Here the activity check runs in the database through WhereIsActive, while
        // SelectActiveByIdAsync checks IsActive on the loaded entity.
        var agent = await queryByUserAndSubscription(userId, registrationAuthorityId)
            .WhereIsActive()
            .FirstOrDefaultAsync();
        return agent;
    }
    
    public async Task<RegistrationAgent> SelectRequiredActiveByUserAndSubscriptionAsync(Guid userId, Guid registrationAuthorityId)
    {
        var agent = await SelectActiveByUserAndSubscriptionAsync(userId, registrationAuthorityId);
        return agent ?? throw new ApiException(ErrorCodes.AgentNotActive, $"User {userId} has no active registration agent on RA {registrationAuthorityId}");
    }
    
    public async Task<RegistrationAgent> SelectByIdAsync(Guid registrationAgentId)
    {
        var ra = await dbContext.RegistrationAgents
            .Include(rau => rau.RegistrationAuthority)
            .ThenInclude(ra => ra.CertificationAuthority)
            .Include(rau => rau.User)
            .Include(rau => rau.ServicePlace)
            .Where(rau => rau.Id == registrationAgentId)
            .FirstOrDefaultAsync();
        return ra ?? throw new ApiException(ErrorCodes.AgentNotFound, "Registration agent not found");
    }
    
    public async Task<RegistrationAgent> SelectActiveByIdAsync(Guid registrationAgentId)
    {
        // A missing agent throws AgentNotFound before the activity check runs, so callers can tell
        // a missing agent from an inactive one by the error code.
        var ra = await SelectByIdAsync(registrationAgentId);
        if (!ra.IsActive)
        {
            throw new ApiException(ErrorCodes.AgentNotActive, "Registration agent is not active");
        }

        return ra;
    }
}
