/*
 * Queries customer accounts in AppDbContext through a paged summary search, by-id lookups in
 * nullable and throwing forms, a check for linked orders, and a name-uniqueness test. Account
 * names are compared through the NormalizedName column against DbNormalize of the input, both in
 * the search and in the uniqueness test.
 */
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Spa.Engine;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Threading.Tasks;
using Melsano.AmpliaRegNg.Api;
using Melsano.Spa.Api;
using Melsano.AmpliaRegNg.Api.CustomerAccounts;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.Spa.Engine.Entities;

namespace Melsano.AmpliaRegNg.Site.Business.Repositories;

public class CustomerAccountRepository
{
    private readonly AppDbContext dbContext;
    private readonly ModelConverter mc;

    public CustomerAccountRepository(
        AppDbContext dbContext,
        ModelConverter mc
        )
    {
        this.dbContext = dbContext;
        this.mc = mc;
    }

    public async Task<PaginatedSearchResponse<CustomerAccountSummary>> SelectPaginatedAsync(CertificationAuthority? certificationAuthority, CustomerAccountSearchParams searchParams)
    {
        IQueryable<CustomerAccount> query = dbContext.CustomerAccounts.AsQueryable();

        // A null authority means no authority filter, so the search spans the accounts of every
        // certification authority.
        if (certificationAuthority != null)
        {
            query = query.Where(ca => ca.CertificationAuthorityId == certificationAuthority.Id);
        }

        if (!string.IsNullOrEmpty(searchParams.Name))
        {
            query = query.Where(ca => ca.NormalizedName.Contains(searchParams.Name.DbNormalize()));
        }

        if (searchParams.IsEnabled.HasValue)
        {
            // The request speaks of enabled while the column stores disabled, hence the negation.
            // IsEnabled true keeps rows with IsDisabled false, and a null IsEnabled keeps both.
            query = query.Where(ca => ca.IsDisabled == !searchParams.IsEnabled.Value);
        }

        query = query.OrderBy(o => o.NormalizedName, searchParams.Order);

        // The count is taken after all filters but before paging, so it is the total number of
        // matches rather than the page size.
        var count = await query.CountAsync();

        var list = await query
            .Skip(searchParams.Offset)
            .Take(searchParams.Limit)
            .ToListAsync();

        var response = list.Select(ca => mc.ToSummary(ca));

        return new PaginatedSearchResponse<CustomerAccountSummary>(response, count);
    }

    public Task<CustomerAccount?> SelectByIdAsync(Guid id)
    {
        return dbContext.CustomerAccounts.FirstOrDefaultAsync(ca => ca.Id == id);
    }

    public async Task<CustomerAccount> SelectRequiredByIdAsync(Guid id)
    {
        var customerAccount = await SelectByIdAsync(id);

        return customerAccount ?? throw new ApiException(ErrorCodes.CustomerAccountNotFound, $"Customer account {id} not found");
    }

    public async Task<bool> HasOrdersAsync(CustomerAccount customerAccount)
    {
        // Orders with no customer account are excluded by the HasValue test before the id
        // comparison.
        return await dbContext.Orders.AnyAsync(o => o.CustomerAccountId.HasValue && o.CustomerAccountId == customerAccount.Id);       
    }

    /// <summary>
    /// Names are unique per certification authority only. existingAccountId lets an account being
    /// renamed keep its current name. If account A is named "North" and the update passes A's id,
    /// A's own row is excluded and the method returns true, while any other account in the same
    /// authority named "North" still makes it false.
    /// </summary>
    public async Task<bool> IsNameAvailableAsync(Guid certificationAuthorityId, string name, Guid? existingAccountId = null)
    {
        IQueryable<CustomerAccount> query = dbContext.CustomerAccounts
            .Where(ca => ca.CertificationAuthorityId == certificationAuthorityId
                && ca.NormalizedName == name.DbNormalize());

        if (existingAccountId.HasValue)
        {
            query = query.Where(ca => ca.Id != existingAccountId);
        }

        var isConflicted = await query.AnyAsync();

        return !isConflicted;
    }
}
