/*
 * Reads certification authorities from AppDbContext for the API. It offers a filtered, paged
 * summary search and two by-id lookups that differ only in which related records they load. Both
 * lookups throw ApiException with CertificationAuthorityNotFound when no row matches, so callers
 * get either an entity or an error, never null.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Authorities;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Spa.Api;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.AmpliaRegNg.Site.Business.Repositories;

public class CertificationAuthorityRepository
{
    private readonly ModelConverter mc;
    private readonly AppDbContext dbContext;

    public CertificationAuthorityRepository(
        AppDbContext dbContext,
        ModelConverter mc
        )
    {
        this.dbContext = dbContext;
        this.mc = mc;
    }

    public async Task<PaginatedSearchResponse<AuthoritySummary>> SelectPaginatedAsync(AuthoritySearchParams searchParams)
    {
        var query = dbContext.CertificationAuthorities.WithFilter(searchParams);

        // The CNPJ filter is an exact match and is skipped for null or empty input, so an empty
        // value leaves only the WithFilter conditions in place.
        if (!string.IsNullOrEmpty(searchParams.Cnpj))
        {
            query = query.Where(ca => ca.Cnpj == searchParams.Cnpj);
        }

        // The count is taken before Skip and Take, so it covers all matches. With 35 matches,
        // Offset 20 and Limit 10, the page holds rows 21 to 30 and the count stays 35.
        var count = await query.CountAsync();

        var list = await query
            .Skip(searchParams.Offset)
            .Take(searchParams.Limit)
            .ToListAsync();

        var response = list
            .Select(ca => mc.ToSummary(ca));

        return new PaginatedSearchResponse<AuthoritySummary>(response, count);
    }

    public async Task<CertificationAuthority> SelectByIdAsync(Guid id)
    {
        // Eager-loads LegalRepresentant and Responsible, whereas SelectSimpleByIdAsync returns the
        // authority row alone.
        var entity = await dbContext.CertificationAuthorities
            .Include(ca => ca.LegalRepresentant)
            .Include(ca => ca.Responsible)
            .Where(ca => ca.Id == id)
            .FirstOrDefaultAsync();

        return entity ?? throw new ApiException(ErrorCodes.CertificationAuthorityNotFound, $"Certification authority '{id}' not found");
    }

    public async Task<CertificationAuthority> SelectSimpleByIdAsync(Guid id)
    {
        var entity = await dbContext.CertificationAuthorities
            .Where(ca => ca.Id == id)
            .FirstOrDefaultAsync();

        return entity ?? throw new ApiException(ErrorCodes.CertificationAuthorityNotFound, $"Certification authority '{id}' not found");
    }
}
