/*
 * Reads registration authorities from the EF Core context. The paginated search is limited to one
 * certification authority, applies WithFilter and an optional exact Cnpj match, and counts before
 * paging. Single lookups by id or Cnpj share a base query that loads the certification authority,
 * legal representative and responsible. SelectRequiredByReferenceAsync chooses between them, and
 * SelectSimpleByIdAsync loads the bare entity. Every single lookup throws ApiException with
 * MissingRegistrationAuthority when nothing matches.
 */
using System;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using Melsano.Spa.Api;
using Melsano.AmpliaRegNg.Api.Authorities.RegistrationAuthorities;
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.AmpliaRegNg.Api.Authorities;

namespace Melsano.AmpliaRegNg.Site.Business.Repositories;

public class RegistrationAuthorityRepository
{
    private readonly AppDbContext dbContext;
    private readonly ModelConverter mc;

    public RegistrationAuthorityRepository(AppDbContext dbContext, ModelConverter mc)
    {
        this.dbContext = dbContext;
        this.mc = mc;
    }

    public async Task<PaginatedSearchResponse<RegistrationAuthoritySummary>> SelectPaginatedAsync(RegistrationAuthoritySearchParams searchParams)
    {
        // Results are restricted to the certification authority in searchParams before any other
        // filter is applied.
        var query = dbContext.RegistrationAuthorities
            .Where(ra => ra.CertificationAuthorityId == searchParams.CertificationAuthorityId)
            .WithFilter(searchParams);

        if (!string.IsNullOrEmpty(searchParams.Cnpj))
        {
            // This is exact equality with no normalization, so the Cnpj must match the stored
            // format exactly.
            query = query.Where(ra => ra.Cnpj == searchParams.Cnpj);
        }

        // The count covers all filtered rows, and paging is applied after it.
        var count = await query.CountAsync();
        var list = await query
            .Skip(searchParams.Offset)
            .Take(searchParams.Limit)
            .ToListAsync();
        var listInfo = list.Select(ra => mc.ToRegistrationAuthoritySummary(ra));

        return new PaginatedSearchResponse<RegistrationAuthoritySummary>(listInfo, count);
    }
    
    /// <summary>
    /// This loads the three navigations that the full lookups return.
    /// </summary>
    private IQueryable<RegistrationAuthority> getFullRegistrationAuthorities() =>
        dbContext.RegistrationAuthorities
            .Include(ra => ra.CertificationAuthority)
            .Include(ra => ra.LegalRepresentant)
            .Include(ra => ra.Responsible);

    public async Task<RegistrationAuthority> SelectRequiredByIdAsync(Guid id)
    {
        var ra = await getFullRegistrationAuthorities().Where(ra => ra.Id == id).FirstOrDefaultAsync();
        
        if (ra == null)
        {
            throw new ApiException(ErrorCodes.MissingRegistrationAuthority, $"Registration authority with id '{id}' not found");
        }

        return ra;
    }

    public async Task<RegistrationAuthority> SelectRequiredByIdentifierAsync(string identifier)
    {
        // The identifier is matched to Cnpj by plain equality.
        var ra = await getFullRegistrationAuthorities().Where(ra => ra.Cnpj == identifier).FirstOrDefaultAsync();

        if (ra == null)
        {
            throw new ApiException(ErrorCodes.MissingRegistrationAuthority, $"Registration authority with identifier '{identifier}' not found");
        }

        return ra;
    }

    public Task<RegistrationAuthority> SelectRequiredByReferenceAsync(AuthorityReference authority)
    {
        // Id takes precedence: a reference with both Id and OrganizationIdentifier set is looked
        // up by Id alone, and the identifier is used only when Id is null.
        if (authority.Id == null)
        {
            return SelectRequiredByIdentifierAsync(authority.OrganizationIdentifier);
        }
        
        // The task is returned directly without awaiting, so a not-found exception surfaces when
        // the caller awaits it.
        return SelectRequiredByIdAsync(authority.Id.Value);
    }
    
    public async Task<RegistrationAuthority> SelectSimpleByIdAsync(Guid id)
    {
        // This query has no Includes, so navigation properties are not loaded by it.
        var ra = await dbContext.RegistrationAuthorities.Where(ca => ca.Id == id).FirstOrDefaultAsync();
        
        if (ra == null)
        {
            throw new ApiException(ErrorCodes.MissingRegistrationAuthority, $"Registration authority '{id}' not found");
        }

        return ra;
    }
}
