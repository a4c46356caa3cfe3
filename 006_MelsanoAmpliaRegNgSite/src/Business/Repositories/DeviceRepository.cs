/*
 * Queries devices in AppDbContext, always scoped to one certification authority through each
 * device's registration authority. A shared filter builder feeds both a paged summary search,
 * ordered by creation time, and an unpaged list that loads related records. Lookups by CSR
 * thumbprint, certificate thumbprint or id go through getFullDevices. For the thumbprint lookups,
 * the argument is passed through Util.NormalizeThumbprint before it is compared with the stored
 * column. Depending on the method, a missing device surfaces as null, as ApiException or as a
 * plain Exception.
 */
using Melsano.AmpliaRegNg.Api;
using Melsano.AmpliaRegNg.Api.Devices;
using Melsano.AmpliaRegNg.Site.Classes;
using Melsano.AmpliaRegNg.Site.Entities;
using Melsano.AmpliaRegNg.Site.Services;
using Melsano.Spa.Api;
using Melsano.Spa.Engine;
using Melsano.Spa.Engine.Entities;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Melsano.AmpliaRegNg.Site.Business.Repositories;

public partial class DeviceRepository
{
    private readonly AppDbContext dbContext;
    private readonly ModelConverter mc;

    public DeviceRepository(
        AppDbContext dbContext,
        ModelConverter mc
        )
    {
        this.dbContext = dbContext;
        this.mc = mc;
    }

    /// <summary>
    /// The devices of the search's certification authority, narrowed by registration authority, service place,
    /// alias part and status when given.
    /// </summary>
    private IQueryable<Device> queryWithParams(DeviceSearchParams searchParams)
    {
        var query = dbContext.Devices
            .Where(d => d.RegistrationAuthority.CertificationAuthorityId == searchParams.CertificationAuthorityId);
        if (searchParams.RegistrationAuthorityId.HasValue)
            query = query.Where(d => d.RegistrationAuthorityId == searchParams.RegistrationAuthorityId.Value);
        if (searchParams.ServicePlaceId.HasValue)
            query = query.Where(d => d.ServicePlaceId == searchParams.ServicePlaceId.Value);
        if (!string.IsNullOrEmpty(searchParams.Alias))
        {
            // The search text is normalized before the query is built and is matched as a
            // substring of NormalizedAlias.
            var alias = searchParams.Alias.DbNormalize();
            query = query.Where(d => d.NormalizedAlias.Contains(alias));
        }
        if (searchParams.Status.HasValue)
        {
            // The status enum is turned into its stored code with EnumEncoding.GetCode, because
            // the column holds StatusCode rather than the enum value.
            var statusCode = EnumEncoding.GetCode(searchParams.Status.Value);
            query = query.Where(d => d.StatusCode == statusCode);
        }
        return query;
    }

    public async Task<PaginatedSearchResponse<DeviceSummary>> SelectPaginatedAsync(DeviceSearchParams searchParams)
    {
        var query = queryWithParams(searchParams);

        query = query.OrderBy(d => d.CreationDateUtc, searchParams.Order);

        // This is the total number of matches before Skip and Take, so the response carries the
        // full count alongside one page.
        var count = await query.CountAsync();

        var list = await query
            .Skip(searchParams.Offset)
            .Take(searchParams.Limit)
            .ToListAsync();

        var response = list.Select(mc.ToSummary);

        return new PaginatedSearchResponse<DeviceSummary>(response, count);
    }

    /// <summary>
    /// Returns every matching device without paging or ordering, with the registration authority,
    /// its certification authority and the service place loaded.
    /// </summary>
    public async Task<List<Device>> SelectByParamsAsync(DeviceSearchParams searchParams)
    {
        var query = queryWithParams(searchParams);

        var records = await query.Include(d => d.RegistrationAuthority)
            .ThenInclude(ra => ra!.CertificationAuthority)
            .Include(d => d.ServicePlace)
            .ToListAsync();

        return records;
    }

    /// <summary>
    /// Loads the registration authority and the registration agent with its user, but not the
    /// certification authority or the service place that getFullDevices adds.
    /// </summary>
    private IQueryable<Device> getSimpleDevices()
    {
        return dbContext.Devices
            .Include(rad => rad.RegistrationAuthority)
            .Include(rad => rad.RegistrationAgent).ThenInclude(ra => ra!.User)
            ;
    }

    private IQueryable<Device> getFullDevices()
    {
        return dbContext.Devices
            .Include(rad => rad.RegistrationAuthority).ThenInclude(ra => ra!.CertificationAuthority)
            .Include(rad => rad.RegistrationAgent).ThenInclude(ra => ra!.User)
            .Include(rad => rad.ServicePlace)
            ;
    }

    public async Task<Device> SelectByCsrThumbprintAsync(string csrThumbprint)
    {
        var device = await getFullDevices()
            .Where(rad => rad.CsrThumbprint == Util.NormalizeThumbprint(csrThumbprint))
            .FirstOrDefaultAsync();

        // Unlike the certificate-thumbprint lookup below, a missing CSR match throws ApiException
        // with DeviceNotFound instead of returning null.
        return device ?? throw new ApiException(ErrorCodes.DeviceNotFound, "Device not found");
    }

    public Task<Device?> SelectByCertificateThumbprintAsync(string certificateThumbprint)
    {
        return getFullDevices()
            .Where(rad => rad.CertificateThumbprint == Util.NormalizeThumbprint(certificateThumbprint))
            .FirstOrDefaultAsync();
    }

    public Task<Device?> GetAsync(Guid id)
    {
        return getFullDevices()
            .Where(rad => rad.Id == id)
            .FirstOrDefaultAsync();
    }

    public async Task<Device> GetRequiredAsync(Guid id)
    {
        var device = await this.GetAsync(id);

        // Throws a plain Exception rather than ApiException, so no DeviceNotFound error code
        // reaches the caller from this path.
        return device ?? throw new Exception($"Device not found: {id}");
    }
}
